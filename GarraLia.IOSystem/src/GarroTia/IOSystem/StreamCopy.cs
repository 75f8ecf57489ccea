/*
 * Copies one stream into another in BufferSize chunks, checking for a stop request before each
 * read and reporting progress through one reused ProgressEventArgs.
 */
using System;
using System.IO;
using GarroTia.RemotingSharedLib;

namespace GarroTia.IOSystem
{
    public class StreamCopy
    {
        public string TargetName { get; set; }

        public long Target { get; set; }

        public int BufferSize { get; set; }

        public StreamCopy ()
        {
            // This is the default chunk size; a later change to BufferSize takes effect on the
            // next CopyStream call.
            BufferSize = 4096;
        }
		
        public void CopyStream (IProcessControl processControl, Stream sourceStream, Stream requestStream, ProgressHandler progressHandler)
        {
            long sentBytes = 0;
            var buffer = new byte[BufferSize];
            int progressPercent = 0;
            long fileSize;
            // A stream that cannot report its Length falls back to the caller-set Target as the
            // expected total.
            try {
                fileSize = sourceStream.Length;
            } catch {
                fileSize = Target;
            }
            var progressEventArgs = new ProgressEventArgs ("OnWriteProgress", sentBytes, fileSize) { TargetName = TargetName };

            int readSoFar;
            do {
                if (processControl != null)
                    processControl.CheckStopEvents (0);
                readSoFar = sourceStream.Read (buffer, 0, BufferSize);

                if (readSoFar > 0) {
                    sentBytes += readSoFar;

                    requestStream.Write (buffer, 0, readSoFar);

                    if (progressHandler != null) {
                        var newPercent = (int)((double)sentBytes / fileSize * 100);
                        // Progress fires only when the whole percentage rises or the total is
                        // reached. For example, with a 10000-byte file and 4096-byte chunks, the
                        // reads give 40, 81 and 100 percent, so there are three events.
                        if (newPercent > progressPercent || sentBytes >= fileSize) {
                            progressEventArgs.Target = fileSize;
                            // The value is clamped so that reading more bytes than expected never
                            // shows as going past the total.
                            progressEventArgs.Processed = Math.Min (sentBytes, fileSize);
                            progressHandler (this, progressEventArgs);
                            progressPercent = newPercent;
                        }
                    }
                }
            } while (readSoFar > 0);
        }
    }
}
