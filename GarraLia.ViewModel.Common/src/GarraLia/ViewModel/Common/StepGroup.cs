namespace GarraLia.ViewModel.Common
{
  /// <summary>
  /// Groups and businesses diagnostics
  /// </summary>
  public enum StepGroup
  {
    InitAndCleanup = 0,
    SmallFile = 1,
    LargeFile = 2,
    Mtu = 3
  }
}
