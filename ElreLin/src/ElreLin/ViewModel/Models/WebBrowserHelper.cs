/*
 * Defines a LinkSource attached property so XAML can bind a Uri to a WebBrowser. Each change sets
 * the browser's Source and hooks its Navigating and LoadCompleted events to static handlers. Those
 * handlers forward to the OAuthViewModel found in the browser's DataContext.
 */
namespace ElreLin.ViewModel.Models
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Navigation;

    public static class WebBrowserHelper
    {
        /// <summary>
        /// The default value is null; LinkSourcePropertyChanged runs on each change.
        /// </summary>
        public static readonly DependencyProperty LinkSourceProperty = DependencyProperty.RegisterAttached("LinkSource", typeof(Uri), typeof(WebBrowserHelper), new UIPropertyMetadata(null, LinkSourcePropertyChanged));

        public static Uri GetLinkSource(DependencyObject obj)
        {
            return (Uri)obj.GetValue(LinkSourceProperty);
        }

        public static void SetLinkSource(DependencyObject obj, Uri value)
        {
            obj.SetValue(LinkSourceProperty, value);
        }

        /// <summary>
        /// Acts only on WebBrowser targets; on other objects the value is stored but has no effect.
        /// </summary>
        public static void LinkSourcePropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            var webBrowser = o as WebBrowser;
            if (webBrowser != null)
            {
                webBrowser.Source = e.NewValue as Uri;

                // Removing before adding keeps one subscription per handler however often
                // LinkSource changes, since the same static methods compare equal.
                webBrowser.Navigating -= OnBrowserNavigating;
                webBrowser.LoadCompleted -= OnBrowserLoadCompleted;

                webBrowser.Navigating += OnBrowserNavigating;
                webBrowser.LoadCompleted += OnBrowserLoadCompleted;
            }
        }

        private static void OnBrowserLoadCompleted(object sender, NavigationEventArgs e)
        {
            var browser = sender as WebBrowser;
            if (browser != null)
            {
                // Any other DataContext, including null, leaves the event unhandled.
                var loginViewModel = browser.DataContext as OAuthViewModel;
                if (loginViewModel != null)
                {
                    loginViewModel.OnBrowserLoadCompleted(sender, e);
                }
            }
        }

        public static void OnBrowserNavigating(object sender, NavigatingCancelEventArgs e)
        {
            var browser = sender as WebBrowser;
            if (browser != null)
            {
                var loginViewModel = browser.DataContext as OAuthViewModel;
                if (loginViewModel != null)
                {
                    loginViewModel.OnBrowserNavigating(sender, e);
                }
            }
        }
    }
}
