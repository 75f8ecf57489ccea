using GarraLia.Common.Templates.Controls;

namespace GarraLia.Common.Templates
{
    /// <summary>
    /// Window in which the dialog service shows a dialog view model; the shell closes every
    /// DialogWindow when access becomes restricted.
    /// </summary>
    public class DialogWindow : GlassWindow
    {
    }
}
