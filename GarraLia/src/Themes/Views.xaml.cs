using System.Windows;
using System.Windows.Navigation;
using ElreLin.ViewModel.Models;

namespace ElreLin
{
    /// <summary>
    /// The views of the view models (Views.xaml). The sign-in browser hands its navigation events
    /// to the OAuthViewModel it shows.
    /// </summary>
    public partial class Views : ResourceDictionary
    {
        public Views()
        {
            InitializeComponent();
        }

        private void OnBrowserNavigating(object sender, NavigatingCancelEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as OAuthViewModel)?.OnBrowserNavigating(sender, e);
        }

        private void OnBrowserLoadCompleted(object sender, NavigationEventArgs e)
        {
            ((sender as FrameworkElement)?.DataContext as OAuthViewModel)?.OnBrowserLoadCompleted(sender, e);
        }
    }
}
