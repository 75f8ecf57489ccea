/*
 * Read-only resize, close, maximize and minimize flags plus width and height limits; only Width
 * and Height themselves can be set.
 */
namespace GarraLia.Common.Service
{
    public interface IDialogWindowController
    {
        bool CanResize { get; }
        bool CanClose { get; }
        bool CanMaximize { get; }
        bool CanMinimize { get; }
        double Width { get; set; }
        double MinWidth { get; }
        double MaxWidth { get; }
        double Height { get; set; }
        double MinHeight { get; }
        double MaxHeight { get; }

    }
}
