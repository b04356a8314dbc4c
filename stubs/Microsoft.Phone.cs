// Stand-in for the phone's own library, Microsoft.Phone: the frame that holds the pages, the page, the
// application service, device facts and the marketplace task. There is no store and no signed-in user.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
    }

    public class PhoneApplicationFrame : ContentControl
    {
        internal static PhoneApplicationFrame Created;

        private readonly Stack<PhoneApplicationPage> _backStack = new Stack<PhoneApplicationPage>();

        // The phone navigates the frame that the app makes.
        public PhoneApplicationFrame()
        {
            Created = this;
        }

        public event EventHandler<NavigationEventArgs> Navigated;

        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        // As on the phone, the navigation happens once the caller has returned.
        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Load(source));
            return true;
        }

        // The back key: the previous page comes back; there is none on the first page.
        internal bool GoBack()
        {
            if (_backStack.Count < 2)
            {
                return false;
            }
            _backStack.Pop();
            Show(_backStack.Peek());
            return true;
        }

        private void Load(Uri source)
        {
            var xaml = Xaml.Read(source.OriginalString);
            if (xaml == null)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs());
                return;
            }
            var page = (PhoneApplicationPage)Activator.CreateInstance(Xaml.Type((string)xaml.Attribute(Xaml.X + "Class")));
            page.NavigationService = new NavigationService(this);
            var query = source.OriginalString.Split('?');
            foreach (var pair in query.Length > 1 ? query[1].Split('&') : new string[0])
            {
                var parts = pair.Split('=');
                page.NavigationContext.QueryString[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : "";
            }
            _backStack.Push(page);
            Show(page);
        }

        private void Show(PhoneApplicationPage page)
        {
            Content = page;
            var e = new NavigationEventArgs();
            Navigated?.Invoke(this, e);
            page.NavigatedTo(e);
            page.RaiseLoaded();
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode
    {
        Enabled,
        Disabled
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    // The stand-in phone never sends the game to the background, so Activated and Deactivated are not raised.
    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }

        /// <summary>
        /// Setting this changes nothing here. On the phone, Disabled keeps the screen from locking
        /// while the user is idle.
        /// </summary>
        public IdleDetectionMode UserIdleDetectionMode { get; set; }

        public event EventHandler<LaunchingEventArgs> Launching;

        public event EventHandler<ClosingEventArgs> Closing;

        public event EventHandler<ActivatedEventArgs> Activated;

        public event EventHandler<DeactivatedEventArgs> Deactivated;

        internal void Start()
        {
            Current = this;
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void Close()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        /// <summary>
        /// Both names are fixed here. On the phone they report the device's own model and maker.
        /// </summary>
        public static string DeviceName => "Stand-in phone";

        public static string DeviceManufacturer => "PhoneStandIn";
    }

    // Nobody is signed in on the stand-in phone, so it has no user's properties, the ANID among them.
    public static class UserExtendedProperties
    {
        public static bool TryGetValue(string propertyName, out object propertyValue)
        {
            propertyValue = null;
            return false;
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum MarketplaceContentType
    {
        Applications
    }

    // There is no store to open: Show reports what it was asked to show.
    public class MarketplaceDetailTask
    {
        public string ContentIdentifier { get; set; }

        public MarketplaceContentType ContentType { get; set; }

        public void Show()
        {
            Console.WriteLine("Marketplace: " + ContentType + " " + ContentIdentifier);
        }
    }
}
