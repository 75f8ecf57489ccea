/*
 * Wraps the AlphaFS directory API behind IDirectory and turns every incoming path into its long
 * form before calling AlphaFS. Every operation except GetDirectorySize runs inside
 * _impersonation.Execute, with the target path passed along as well. Exists and GetDirectories can
 * read a shadow-copy view instead of the live volume, and GetPath picks between the two from the
 * useVss flag.
 */
using GarraLia.RemotingSharedLib;
using GarraLia.ServiceCommon.Services;
using GarraLia.ServiceCommon.SystemIO;
using GarraLia.Utils.Extensions.Core;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using GarraLia.IOSystem.ShadowCopy;

namespace GarraLia.IOSystem.FileSystem
{
    internal class AlphaFsDirectory : IDirectory
    {
        private readonly IVssHelper _shadowCopy;
        private readonly IImpersonation _impersonation;

        public AlphaFsDirectory(IVssHelper shadowCopy, IImpersonation impersonation)
        {
            _shadowCopy = shadowCopy;
            _impersonation = impersonation;
        }

        /// <summary>
        /// Retries and the handling of a directory that is already gone are in InternalSafeDelete;
        /// this method only adds impersonation around it.
        /// </summary>
        public void Delete(string path, bool recursive, bool ignoreReadOnly = true)
        {
            _impersonation.Execute(() => InternalSafeDelete(path, recursive, ignoreReadOnly), path);
        }

        public void Move(string source, string destinaion)
        {
            _impersonation.Execute(() => Alphaleonis.Win32.Filesystem.Directory.Move(Alphaleonis.Win32.Filesystem.Path.GetLongPath(source), Alphaleonis.Win32.Filesystem.Path.GetLongPath(destinaion))
                                        , source);
        }

        public void CreateDirectory(string path)
        {
            _impersonation.Execute(() => Alphaleonis.Win32.Filesystem.Directory.CreateDirectory(Alphaleonis.Win32.Filesystem.Path.GetLongPath(path))
                                        , path);
        }

        /// <summary>
        /// Only this overload maps each result back through GetRegularPath; the filtered overloads
        /// return whatever AlphaFS produces for the long-form query path.
        /// </summary>
        public string[] GetFiles(string path)
        {
            return _impersonation.Execute(() => (from p in Alphaleonis.Win32.Filesystem.Directory.GetFiles(Alphaleonis.Win32.Filesystem.Path.GetLongPath(path))
                                                 select Alphaleonis.Win32.Filesystem.Path.GetRegularPath(p)).ToArray(), path);
        }

        public string[] GetFiles(string path, string filter)
        {
            return _impersonation.Execute(() => Alphaleonis.Win32.Filesystem.Directory.GetFiles(Alphaleonis.Win32.Filesystem.Path.GetLongPath(path), filter), path);
        }

        public string[] GetFiles(string path, string filter, SearchOption option)
        {
            return _impersonation.Execute(() => Alphaleonis.Win32.Filesystem.Directory.GetFiles(Alphaleonis.Win32.Filesystem.Path.GetLongPath(path), filter, option), path);
        }

        /// <summary>
        /// Access denial is rethrown so permission problems stay visible; every other exception,
        /// including one from building the shadow-copy path, is reported as the directory not
        /// existing.
        /// </summary>
        public bool Exists(bool useVss, string path)
        {
            try
            {
                return _impersonation.Execute(() => Alphaleonis.Win32.Filesystem.Directory.Exists(GetPath(useVss, path)), path);
            }
            catch (UnauthorizedAccessException)
            {
                throw;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sums the lengths of all files in the whole tree, subfolders included; it calls System.IO
        /// directly, without impersonation or long-path conversion.
        /// </summary>
        public long GetDirectorySize(string path)
        {
            return new DirectoryInfo(path).EnumerateFiles("*.*", SearchOption.AllDirectories).Sum(file => file.Length);
        }

        public string[] GetDirectories(bool useVss, string path, string filter)
        {
            string vssRoot, pathRoot;
            // Both roots are resolved before listing, so each returned entry can be translated
            // from the queried form (possibly inside the shadow copy) back through
            // AlphaFsPath.GetRegularPath and then normalized.
            FileSystemService.GetRoots(useVss, path, out pathRoot, out vssRoot);

            return _impersonation.Execute(() => Alphaleonis.Win32.Filesystem.Directory.GetDirectories(GetPath(useVss, path), filter), path)
                                                    .Select(p => AlphaFsPath.GetRegularPath(p, vssRoot, pathRoot).NormalizePath()).ToArray();
        }

        #region Private Methods

        private static void InternalSafeDelete(string path, bool recursive, bool ignoreReadOnly)
        {
            // Up to 10 attempts: the post-decrement test runs the body with i from 9 down to 0, so
            // the tenth failure sees i == 0 and rethrows; at most nine 50 ms pauses, 450 ms in
            // all.
            int i = 10;
            while (i-- > 0)
            {
                try
                {
                    // DirectoryNotFoundException derives from IOException, so it must be caught
                    // first; it then falls through to break, treating an already missing directory
                    // as deleted instead of retrying.
                    Alphaleonis.Win32.Filesystem.Directory.Delete(Alphaleonis.Win32.Filesystem.Path.GetLongPath(path), recursive, ignoreReadOnly);
                }
                catch (DirectoryNotFoundException) { }               
                catch (IOException)
                {
                    if (i == 0)
                    {
                        throw;
                    }
                    Thread.Sleep(50);
                    continue;
                }
                break;
            }
        }

        private string GetPath(bool useVss, string path)
        {
            // With useVss the static VssHelper builds the shadow-copy long path; otherwise the
            // live path is only converted to its long form.
            return useVss ? VssHelper.GetVssLongPath(path) : Alphaleonis.Win32.Filesystem.Path.GetLongPath(path);
        }
        #endregion
    }
}
