/*
 * Shows the best quick and timed scores that the game page saved in isolated storage settings,
 * read under the same two keys.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using ClickManiaApp;

namespace ClickManiaApp
{
    public partial class HighScoresPage : PhoneApplicationPage
    {
        public HighScoresPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each score is shown only when its key exists. Otherwise the text block keeps its value
        /// from the markup.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (IsolatedStorageSettings.ApplicationSettings.Contains("ClickManiaHighScoreQuick"))
            {
                textBlockHighscoreQuick.Text = IsolatedStorageSettings.ApplicationSettings["ClickManiaHighScoreQuick"].ToString();
            }
            if (IsolatedStorageSettings.ApplicationSettings.Contains("ClickManiaHighScoreTimed"))
            {
                textBlockHighscoreTimed.Text = IsolatedStorageSettings.ApplicationSettings["ClickManiaHighScoreTimed"].ToString();
            }
        }
    }
}
