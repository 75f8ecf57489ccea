using System.IO;
using System.Security.Cryptography;

namespace GarraLia.Utils.IO
{
  /// <summary>
  /// Passes reads and writes on to the base stream and feeds every byte to the hash algorithm.
  /// The hash is completed when the stream is disposed (then OnHashComplete is called); the base
  /// stream is disposed too unless leaveOpen is set.
  /// </summary>
  public class HashStream : Stream
  {
    private readonly Stream _baseStream;
    private readonly bool _leaveOpen;
    private bool _hashCompleted;

    public HashStream(Stream baseStream, HashAlgorithm algorithm, bool leaveOpen = false)
    {
      _baseStream = baseStream;
      Algorithm = algorithm;
      _leaveOpen = leaveOpen;
    }

    protected HashAlgorithm Algorithm { get; }

    public byte[] Hash => Algorithm.Hash;

    protected virtual void OnHashComplete()
    {
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
      var read = _baseStream.Read(buffer, offset, count);
      if (read > 0)
        Algorithm.TransformBlock(buffer, offset, read, null, 0);
      return read;
    }

    public override void Write(byte[] buffer, int offset, int count)
    {
      Algorithm.TransformBlock(buffer, offset, count, null, 0);
      _baseStream.Write(buffer, offset, count);
    }

    public override void Flush()
    {
      _baseStream.Flush();
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
      throw new System.NotSupportedException();
    }

    public override void SetLength(long value)
    {
      throw new System.NotSupportedException();
    }

    public override bool CanRead => _baseStream.CanRead;
    public override bool CanSeek => false;
    public override bool CanWrite => _baseStream.CanWrite;
    public override long Length => _baseStream.Length;

    public override long Position
    {
      get => _baseStream.Position;
      set => throw new System.NotSupportedException();
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && !_hashCompleted)
      {
        _hashCompleted = true;
        Algorithm.TransformFinalBlock(new byte[0], 0, 0);
        OnHashComplete();
      }
      if (disposing && !_leaveOpen)
        _baseStream.Dispose();
      base.Dispose(disposing);
    }
  }
}
