/*
 * A borderless, always-on-top, transparent splash window that is centred on screen and has no
 * taskbar entry, showing a message, a subtitle and a background image through its default style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ElreLin.Utils
{
    public class Splash:Window
    {
        static Splash()
        {
            // Default style is looked up under the Splash type, so the visuals come from a style
            // keyed on this class.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(Splash), new FrameworkPropertyMetadata(typeof(Splash)));
        }
        public static readonly DependencyProperty MessageProperty = 
            DependencyProperty.Register("Message", typeof(string), typeof(Splash));
        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }
        public static readonly DependencyProperty SubTitleProperty = 
            DependencyProperty.Register("SubTitle", typeof(string), typeof(Splash));
        public string SubTitle
        {
            get { return (string)GetValue(SubTitleProperty); }
            set { SetValue(SubTitleProperty, value); }
        }
        public static readonly DependencyProperty BackgroundImageProperty = 
            DependencyProperty.Register("BackgroundImage", typeof(ImageSource), typeof(Splash));
        public ImageSource BackgroundImage
        {
            get { return (ImageSource)GetValue(BackgroundImageProperty); }
            set 
            {
                SetValue(BackgroundImageProperty, value);
                // The window is resized to the image's Width and Height in device-independent
                // units; value must not be null. Only assignments through this wrapper resize the
                // window, because XAML and bindings set the dependency property directly.
                this.Width = value.Width;
                this.Height = value.Height;
            }
        }
        public Splash()
            : base()
        {
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStyle = WindowStyle.None;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Topmost = true;
            // WPF allows transparency only with WindowStyle.None and only before the window is
            // shown, so both are set in the constructor.
            AllowsTransparency = true;
            // The properties are registered without defaults and would start as null, so empty
            // strings are set here instead.
            Message = string.Empty;
            SubTitle = string.Empty;
            Title = string.Empty;
        }
    }
}
