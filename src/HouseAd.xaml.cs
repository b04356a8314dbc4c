/*
 * Fallback ad that, when tapped, sends the device name, manufacturer and a trimmed anonymous user
 * ID to a web endpoint and then opens the app's marketplace page. The marketplace opens after the
 * request completes, whether or not it succeeded, or at once if starting the request throws.
 * Errors from opening the marketplace are ignored.
 */
using System;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Info;
using Microsoft.Phone.Tasks;

namespace ClickManiaApp
{
    public partial class HouseAd : UserControl
    {
        static readonly int ANIDLength = 32;
        static readonly int ANIDOffset = 2;

        public HouseAd()
        {
            InitializeComponent();
        }

        private void UserControl_Tap(object sender, GestureEventArgs e)
        {
            OpenMarketPlace();
        }

        private void textBlock1_Tap(object sender, GestureEventArgs e)
        {
            OpenMarketPlace();
        }

        public static string GetWindowsLiveAnonymousID()
        {
            string windowsLiveAnonymousID = String.Empty;
            object anidobj;
            // Takes the 32 characters that follow the first 2 of the ANID property. A missing
            // value, or one shorter than 34 characters, gives an empty string.
            if (UserExtendedProperties.TryGetValue("ANID", out anidobj) && (anidobj != null) && (anidobj.ToString().Length >= ANIDLength + ANIDOffset))
            {
                windowsLiveAnonymousID = anidobj.ToString().Substring(ANIDOffset, ANIDLength);
            }
            return windowsLiveAnonymousID;
        }

        void OpenMarketPlace()
        {
            try
            {
                // This text shows progress until the download completes and the label is set back.
                textBlock1.Text = "Please wait...";

                var wc = new WebClient();

                var device = DeviceStatus.DeviceName;
                var man = DeviceStatus.DeviceManufacturer;

                // Each value is escaped, so spaces or ampersands in a device name cannot break the
                // query.
                var url = "http://ads.example/clickmania/housead/?model=" + System.Uri.EscapeDataString(device) +
                              "&manufacturer=" + System.Uri.EscapeDataString(man) + "&user=" +
                              System.Uri.EscapeDataString(GetWindowsLiveAnonymousID());
                wc.DownloadStringAsync(new Uri(url));

                wc.DownloadStringCompleted += wc_DownloadStringCompleted;
            }
            catch (Exception e)
            {
                DoOpenMarketPlace();
            }

        }

        void wc_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            // The result and any error are not examined; only completion matters here.
            textBlock1.Text = "Buy ad free version";
            DoOpenMarketPlace();
        }

        private static void DoOpenMarketPlace()
        {
            try
            {
                var mp = new MarketplaceDetailTask { ContentIdentifier = "YOUR_MARKETPLACE_APP_ID", ContentType = MarketplaceContentType.Applications };
                mp.Show();
            }
            catch (Exception e)
            {
            }
        }
    }
}
