using System;

namespace GarraLia.Utils
{
  /// <summary>
  /// An IDisposable whose Dispose does nothing, for a using block that has nothing to undo.
  /// </summary>
  public class DummyDisposable : IDisposable
  {
    public void Dispose()
    {
    }
  }
}
