/*
 * Start menu page. The quick and timed buttons open the game page with a mode query value that
 * MainPage reads without regard to letter case. The button handled by buttonLevels_Click opens the
 * high scores page instead.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using ClickManiaApp;

namespace ClickManiaApp
{
    public partial class FrontPage : PhoneApplicationPage
    {
        public FrontPage()
        {
            InitializeComponent();
        }

        private void buttonQuick_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/ClickManiaPage.xaml?mode=quick", UriKind.Relative));
        }

        private void buttonTimed_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/ClickManiaPage.xaml?mode=timed", UriKind.Relative));
        }

        private void buttonLevels_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/HighscoresPage.xaml", UriKind.Relative));
        }
    }
}
