using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace GarraLia.Utils.IO
{
  /// <summary>
  /// Passes reads and writes on to the base stream, sleeping when needed so that the bytes moved
  /// do not exceed the given bytes per second. Disposing it disposes the base stream.
  /// </summary>
  public class SpeedLimiterStream : Stream
  {
    private readonly Stream _baseStream;
    private readonly long _bytesPerSecond;
    private readonly Stopwatch _watch = Stopwatch.StartNew();
    private long _bytesMoved;

    public SpeedLimiterStream(Stream baseStream, long bytesPerSecond)
    {
      _baseStream = baseStream;
      _bytesPerSecond = bytesPerSecond;
    }

    private void Throttle(int count)
    {
      if (_bytesPerSecond <= 0 || count <= 0)
        return;
      _bytesMoved += count;
      var expectedMs = _bytesMoved * 1000 / _bytesPerSecond;
      var waitMs = expectedMs - _watch.ElapsedMilliseconds;
      if (waitMs > 0)
        Thread.Sleep(TimeSpan.FromMilliseconds(waitMs));
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      var read = _baseStream.Read(buffer, offset, count);
      Throttle(read);
      return read;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      Throttle(count);
      _baseStream.Write(buffer, offset, count);
    }

    public override void Flush()
    {
      _baseStream.Flush();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      return _baseStream.Seek(offset, origin);
    }

    public override void SetLength(long value)
    {
      _baseStream.SetLength(value);
    }

    public override bool CanRead => _baseStream.CanRead;
    public override bool CanSeek => _baseStream.CanSeek;
    public override bool CanWrite => _baseStream.CanWrite;
    public override long Length => _baseStream.Length;

    public override long Position
    {
      get => _baseStream.Position;
      set => _baseStream.Position = value;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
        _baseStream.Dispose();
      base.Dispose(disposing);
    }
  }
}
