/*
 * Fills a 480 by 80 strip at the top of a given grid with an ad, falling back in a fixed chain: a
 * MobFox control first, then a Microsoft ad control when MobFox reports no ad, then the local
 * HouseAd control when that one reports an error. Each step removes the failed control from the
 * same grid before adding the next, so the strip holds one ad at a time. DoAdd must run first,
 * because both handlers use the grid it stores.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Advertising.Mobile.UI;
using MobFox.Ads;

namespace ClickManiaApp
{
    public class AddAds
    {
        private Microsoft.Advertising.Mobile.UI.AdControl _adControl;
        private MobFox.Ads.AdControl _mobAd;
        Grid _root;

        public void DoAdd(Grid root)
        {
            _root = root;

            _mobAd = new MobFox.Ads.AdControl
                {
                    Height = 80,
                    Width = 480,
                    VerticalAlignment = VerticalAlignment.Top,
                    PublisherID = "YOUR_MOBFOX_PUBLISHER_ID",
                    TestMode = false
                };

            _mobAd.NoAd += _mobAd_NoAd;

            _root.Children.Add(_mobAd);
        }

        void _adControl_ErrorOccurred(object sender, Microsoft.Advertising.AdErrorEventArgs e)
        {
            // This is the last step of the chain, so nothing replaces the house ad. It gets the
            // same size and top alignment as the controls it replaces.
            _root.Children.Remove(_adControl);

            var houseAd = new HouseAd();

            houseAd.Height = 80;
            houseAd.Width = 480;
            houseAd.VerticalAlignment = VerticalAlignment.Top;

            _root.Children.Add(houseAd);

        }

        void _mobAd_NoAd (object sender, NoAdEventArgs args)
        {
            _root.Children.Remove (_mobAd);
            _adControl = new Microsoft.Advertising.Mobile.UI.AdControl(
                // Use your application ID.
                "YOUR_APPLICATION_ID",
                // Use your ad unit ID.
                "YOUR_AD_UNIT_ID",
                false);

            _adControl.ErrorOccurred +=_adControl_ErrorOccurred;

            _adControl.Width = 480;
            _adControl.Height = 80;
            _adControl.HorizontalAlignment = HorizontalAlignment.Left;
            _adControl.VerticalAlignment = VerticalAlignment.Top;

            _adControl.Margin = new Thickness(0, 0, 0, 0);
            _adControl.CountryOrRegion = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            _root.Children.Add(_adControl);
        }
    } 
}
