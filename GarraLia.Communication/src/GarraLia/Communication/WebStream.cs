using System;
using System.IO;
using GarraLia.RemotingSharedLib;
using GarraLia.RemotingSharedLib.Exceptions;
using GarraLia.Utils.IO;
#if TRACE
using System.Diagnostics;
#endif
namespace GarraLia.Communication
{
    public class WebStream : Stream
    {
        Stream _BaseStream;
        long _TotalLength;
        
        bool _StopRead = false;
        bool _StopWrite = false;

        long _BytesRead;

        public event ProgressHandler OnReadProgress;
        public event ProgressHandler OnWriteProgress;

        public WebStream(Stream baseStream, long totalLength)
        {
            _BaseStream = baseStream;
            _TotalLength = totalLength;
        }

        public long Write(Stream sourceStream, long bps)
        {
            long total = 0;
            var pauseTimeOut = false;

            try
            {
                using (var dstStream = bps > 0 ? new SpeedLimiterStream(_BaseStream , bps) : _BaseStream)
                {
                    var progressPercentage = 0;
                    const int bufferSize = 1024;
                    var buffer = new byte[bufferSize];
                    var progressEventArgs = new ProgressEventArgs("OnWriteProgress", total, _TotalLength);
                    while (total < _TotalLength)
                    {
                        if (_StopWrite)
                            break;
                        var read = sourceStream.Read(buffer, 0, bufferSize);
                        total += read;
                        dstStream.Write(buffer, 0, read);

                        if (OnWriteProgress != null)
                        {
                            var prog = (int)(((double)total / _TotalLength) * 100);
                            if (prog > progressPercentage || total >= _TotalLength)
                            {
                                progressEventArgs.Target = _TotalLength;
                                progressEventArgs.Processed = total;
                                OnWriteProgress(progressEventArgs);
                                progressPercentage = prog;
                            }
                        }
                    }
                }
            }
            catch
            {
                if (!_StopWrite && !pauseTimeOut)
                    throw;
            }

            if (_StopWrite)
                throw new OperationCanceledException();

            if (pauseTimeOut)
                throw new PauseTimeOutException("Pause timed out");

            return total;
        }
		
        public override void Flush()
        {
            _BaseStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return _BaseStream.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            _BaseStream.SetLength(value);
        }

        public void Read(Stream fileStream)
        {
            var pauseTimeOut = false;
            try
            {
                var buffer = new byte[1024];
                int bytesRead;
                var progressEventArgs = new ProgressEventArgs("OnReadProgress", 0, _TotalLength);
                var progressPercentage = (int)progressEventArgs.PercentComplete;
                do
                {
                    if (_StopRead)
                    {
#if TRACE
                        Trace.WriteLine("WebStream reading stopped");
#endif
                        break;
                    }
                    bytesRead = Read(buffer, 0, buffer.Length);

                    if (bytesRead > 0)
                    {
                        fileStream.Write(buffer, 0, bytesRead);
                        fileStream.Flush();

                        progressEventArgs.Processed = _BytesRead;
                        if(_BytesRead == _TotalLength || (int)progressEventArgs.PercentComplete > progressPercentage)
                        {
                            progressPercentage = (int)progressEventArgs.PercentComplete;
                            if (OnReadProgress != null)
                            {
                                OnReadProgress(progressEventArgs);
                            }
                        }
                    }
                } while (bytesRead > 0);
            }
            catch (Exception)
            {
                if (!_StopRead && !pauseTimeOut)
                    throw;
            }

            if (_StopRead)
                throw new OperationCanceledException();

            if (pauseTimeOut)
                throw new PauseTimeOutException("Pause timed out");
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var readCount = _BaseStream.Read(buffer, offset, count);
            _BytesRead += readCount;
            return readCount;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _BaseStream.Write(buffer, offset, count);
        }

        public override bool CanRead
        {
            get { return _BaseStream.CanRead; }
        }

        public override bool CanSeek
        {
            get { return _BaseStream.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return _BaseStream.CanWrite; }
        }

        public override long Length
        {
            get
            {
                return _TotalLength;
            }
        }

        public override long Position
        {
            get
            {
                return _BaseStream.Position;
            }
            set
            {
                _BaseStream.Position = value;
            }
        }

        

        public void HttpProtocolProvider_onStopRead(object sender, EventArgs e)
        {
            _StopRead = true;
        }

        public void Stop(object sender, EventArgs e)
        {
            _StopWrite = true;
        }
    }
}
