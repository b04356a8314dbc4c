// Stand-ins for the MobFox and the Microsoft Advertising ad SDKs. Neither ad service is reached: once made,
// each control reports on the UI thread, through its own event, that it has no ad.
using System;
using System.Windows;

namespace MobFox.Ads
{
    public class NoAdEventArgs : EventArgs
    {
    }

    public class AdControl : FrameworkElement
    {
        public AdControl()
        {
            Dispatcher.BeginInvoke(() => NoAd?.Invoke(this, new NoAdEventArgs()));
        }

        public string PublisherID { get; set; }

        public bool TestMode { get; set; }

        public event EventHandler<NoAdEventArgs> NoAd;
    }
}

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs
    {
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    public class AdControl : FrameworkElement
    {
        public AdControl(string applicationId, string adUnitId, bool isAutoRefreshEnabled)
        {
            // Both ids are ignored here. The real control requests its ads with them.
            Dispatcher.BeginInvoke(() => ErrorOccurred?.Invoke(this, new AdErrorEventArgs()));
        }

        public string CountryOrRegion { get; set; }

        public event EventHandler<AdErrorEventArgs> ErrorOccurred;
    }
}
