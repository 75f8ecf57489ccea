using System;

namespace GarraLia.RemotingSharedLib
{
    /// <summary>
    /// Progress of one item: Processed out of Target. A Target of -1 means the total is unknown.
    /// </summary>
    [Serializable]
    public class ProgressEventArgs : EventArgs
    {
        [NonSerialized]
        private IMessage _client;

        public ProgressEventArgs(string name, long processed, long target)
        {
            Name = name;
            Processed = processed;
            Target = target;
            ContinueRunning = true;
        }

        public string Name { get; set; }

        public string TargetName { get; set; }

        public long Processed { get; set; }

        public long Target { get; set; }

        /// <summary>
        /// Id of the requester, so a client can tell its own progress from the progress others
        /// asked for.
        /// </summary>
        public string SourceID { get; set; }

        /// <summary>
        /// False on the last event of the operation.
        /// </summary>
        public bool ContinueRunning { get; set; }

        public ProgressState EventProgressState { get; set; }

        /// <summary>
        /// The client the progress goes to. It stays on the sending side: it is not serialized.
        /// </summary>
        public IMessage Client
        {
            get { return _client; }
            set { _client = value; }
        }

        /// <summary>
        /// Processed as a percentage of Target, 0 while the target is unknown or zero.
        /// </summary>
        public double PercentComplete
        {
            get { return Target > 0 ? Processed * 100.0 / Target : 0; }
        }
    }
}
