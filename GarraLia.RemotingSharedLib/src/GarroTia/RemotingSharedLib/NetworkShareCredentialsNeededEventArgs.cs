/*
 * Carries a request for network share credentials: the raiser supplies the path, and handlers fill
 * in the username, password and domain, or an existing credentials id, and set Handled. Copy
 * builds a new instance from Path, then CopyTo overwrites the rest.
 */
using System;

namespace GarroTia.RemotingSharedLib
{
    [Serializable]
    public class NetworkShareCredentialsNeededEventArgs : EventArgs
    {
        public NetworkShareCredentialsNeededEventArgs(string path) : this(path, null)
        {
        }

        public NetworkShareCredentialsNeededEventArgs(string path, string displayedPath)
        {
            Path = path;
            // With no displayed path given, the real path is shown.
            DisplayedPath = displayedPath ?? path;
        }

        public string Path { get; private set; }

        public string DisplayedPath { get; private set; }

        public bool Handled { get; set; }

        public string Username { get; set; }

        public string Password { get; set; }

        public string Domain { get; set; }

        public Guid? ExistingCredentialsId { get; set; }

        /// <summary>
        /// Every property except Path is overwritten; the target keeps its own Path.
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
            // DisplayedPath first defaults to Path, then CopyTo replaces it with this instance's
            // value.
            var c = new NetworkShareCredentialsNeededEventArgs(Path);
            CopyTo(c);
            return c;
        }
    }
}
