using System.Windows;
using GarraLia.Common.Behaviors;

namespace GarraLia.Common.Templates.Controls
{
    /// <summary>
    /// Window of the application shell and its dialogs. ModalPopupCount counts the modal dialogs
    /// open above it, so its template can dim the content while one is shown. The caption-button
    /// properties are WindowBehavior's, which applies them to the window style.
    /// </summary>
    public class GlassWindow : Window
    {
        public static readonly DependencyProperty ModalPopupCountProperty =
            DependencyProperty.Register("ModalPopupCount", typeof(int), typeof(GlassWindow), new PropertyMetadata(0));

        public static readonly DependencyProperty ShowCloseButtonProperty =
            WindowBehavior.ShowCloseButtonProperty.AddOwner(typeof(GlassWindow));

        public static readonly DependencyProperty ShowMinimizeButtonProperty =
            WindowBehavior.ShowMinimizeButtonProperty.AddOwner(typeof(GlassWindow));

        public static readonly DependencyProperty ShowMaximizeButtonProperty =
            WindowBehavior.ShowMaximizeButtonProperty.AddOwner(typeof(GlassWindow));

        public int ModalPopupCount
        {
            get { return (int)GetValue(ModalPopupCountProperty); }
            set { SetValue(ModalPopupCountProperty, value); }
        }
    }
}
