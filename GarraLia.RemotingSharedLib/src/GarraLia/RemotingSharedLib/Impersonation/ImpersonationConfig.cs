/*
 * Keeps credentials and path entries that point to them by Id, and finds the credentials for a
 * path. SetCredentials merges a credential by Id, then by domain and user name, and can rewrite
 * the caller's Id; SetCredentialsForPath with a credential relies on that, linking the path to the
 * Id left after the merge.
 */
using System.Collections.Generic;
using System.Linq;
using GarraLia.Utils.Extensions.Core;

namespace GarraLia.RemotingSharedLib.Impersonation
{
	public class ImpersonationConfig
	{
		public ImpersonationConfig()
		{
			Credentials = new List<ImpersonationCredentials>();
			Paths = new List<PathCredentials>();
		}

		public List<ImpersonationCredentials> Credentials { get; set; }

		public List<PathCredentials> Paths { get; set; }

		public ImpersonationCredentials FindCredentialsForPath(string path)
		{
			// The longest matching entry wins: if C:\Data and C:\Data\Sub both start the path
			// C:\Data\Sub\a.txt, C:\Data\Sub is used.
			var pathCredentials = Paths
				.Where(p => path.PathStartsWith(p.Path))
				.OrderByDescending(p => p.Path.Length)
				.FirstOrDefault();
			if (pathCredentials == null)
				return null;
			// Also null when no credentials carry that Id, as after RemoveCredentials, which
			// leaves path entries in place.
			return Credentials.FirstOrDefault(c => c.Id == pathCredentials.CredentialsId);
		}

		public void SetCredentials(ImpersonationCredentials cred)
		{
			var existingCred = Credentials.FirstOrDefault(c => c.Id == cred.Id);
			if (existingCred == null)
				existingCred = Credentials.FirstOrDefault(c => c.Domain == cred.Domain && c.UserName == cred.UserName);
			if (existingCred == null)
				Credentials.Add(cred);
			else
			{
				if (existingCred.Id == cred.Id)
				{
					existingCred.Domain = cred.Domain;
					existingCred.UserName = cred.UserName;
					existingCred.Password = cred.Password;
				}
				else
				{
					// Matched by domain and user only: the stored entry keeps its Id and the
					// caller's object takes it, so links made next point to the stored entry.
					existingCred.Password = cred.Password;
					cred.Id = existingCred.Id;
				}
			}
		}

		public void SetCredentialsForPath(PathCredentials pathCredentials)
		{
			var existingPath = Paths.FirstOrDefault(p => p.Path.PathEquals(pathCredentials.Path));
			if (existingPath != null)
				existingPath.CredentialsId = pathCredentials.CredentialsId;
			else
				Paths.Add(pathCredentials);
		}

		public void SetCredentialsForPath(string path, ImpersonationCredentials cred)
		{
			SetCredentials(cred);
			var existingPath = Paths.FirstOrDefault(p => p.Path.PathEquals(path));
			if (existingPath != null)
				existingPath.CredentialsId = cred.Id;
			else
				Paths.Add(new PathCredentials
		         	{
		         		Path = path,
		         		CredentialsId = cred.Id
		         	});
		}

		public void RemoveCredentials(ImpersonationCredentials cred)
		{
			var existingCred = Credentials.FirstOrDefault(c => c.Id == cred.Id);
			if (existingCred != null)
				Credentials.Remove(existingCred);
		}

		public void RemoveCredentialsForPath(PathCredentials pathCredentials)
		{
			var existingPath = Paths.FirstOrDefault(p => p.Path.PathEquals(pathCredentials.Path));
			if (existingPath != null)
				Paths.Remove(existingPath);
		}
	}
}
