using System;
using System.ComponentModel;

namespace GarraLia.Utils.Extensions.ComponentModel
{
  public static class ComponentModelExtensions
  {
    /// <summary>
    /// Calls the handler each time the named property of the source changes (also when all
    /// properties are reported changed, with a null or empty name). Disposing the result stops
    /// the watching.
    /// </summary>
    public static IDisposable WatchProperty(this INotifyPropertyChanged source, string propertyName,
      PropertyChangedEventHandler handler)
    {
      PropertyChangedEventHandler filter = (sender, e) =>
      {
        if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == propertyName)
          handler(sender, e);
      };
      source.PropertyChanged += filter;
      return new DisposableAction(() => source.PropertyChanged -= filter);
    }

    public static void DisposeIfNotNull(this IDisposable disposable)
    {
      if (disposable != null)
        disposable.Dispose();
    }
  }
}
