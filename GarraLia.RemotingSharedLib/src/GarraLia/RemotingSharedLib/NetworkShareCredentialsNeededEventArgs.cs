using System;

namespace GarraLia.RemotingSharedLib
{
	/// <summary>
	///     Uses by clients to notify the client that a UNC path is encountered which
	///     requires authentication. It would be nice if we could just use the NetworkCredential
	///     class for this but because Remoting requires serializable classes for object passing
	///     it's better to have a seperate class.
	/// </summary>
	[Serializable]
	public class NetworkShareCredentialsNeededEventArgs : EventArgs
	{
		public NetworkShareCredentialsNeededEventArgs(string path) : this(path, null)
		{
		}

		public NetworkShareCredentialsNeededEventArgs(string path, string displayedPath)
		{
			Path = path;
			// A null displayed path falls back to the path, so DisplayedPath is null only when
			// path is null.
			DisplayedPath = displayedPath ?? path;
		}

		/// <summary>
		///     Path to the UNC network directory that needs the authentication data,
		///     use 'Username', 'Password' and 'Domain' to "Set" the credentials.
		/// </summary>
		public string Path { get; private set; }

		/// <summary>
		///     The path to display to the user. This may have environment variables
		///     replaced with actual values so the users can see the same values.
		///     It will be the same as path if there are no substituted environment variables.
		/// </summary>
		public string DisplayedPath { get; private set; }

		/// <summary>
		///     True if credentials now exist for the path.
		/// </summary>
		public bool Handled { get; set; }

		public string Username { get; set; }
		public string Password { get; set; }
		public string Domain { get; set; }

		/// <summary>
		///     The GUID of the already existing credentials that were found for this
		///     path. Can be null.
		/// </summary>
		public Guid? ExistingCredentialsId { get; set; }

		/// <summary>
		/// Copies everything except Path, which the target keeps as its own. DisplayedPath is
		/// overwritten, even if the target's constructor derived it from its path.
		/// </summary>
		public void CopyTo(NetworkShareCredentialsNeededEventArgs other)
		{
			other.DisplayedPath = DisplayedPath;
			other.Domain = Domain;
			other.Handled = Handled;
			other.Password = Password;
			other.Username = Username;
			other.ExistingCredentialsId = ExistingCredentialsId;
		}

		public NetworkShareCredentialsNeededEventArgs Copy()
		{
			// Path goes through the constructor because CopyTo leaves it unchanged on the target.
			var c = new NetworkShareCredentialsNeededEventArgs(Path);
			CopyTo(c);
			return c;
		}
	}
}
