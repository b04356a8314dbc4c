// Stand-in for Silverlight's controls, pictures and page navigation on the phone: they hold what the game
// sets and reads; nothing is drawn.
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class Canvas : Panel
    {
    }

    public class Border : FrameworkElement
    {
        public UIElement Child { get; set; }
    }

    public class UserControl : FrameworkElement
    {
        public UIElement Content { get; set; }
    }

    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class Button : ContentControl
    {
        public event EventHandler<RoutedEventArgs> Click;

        internal override void OnTap()
        {
            base.OnTap();
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }

        public double FontSize { get; set; }

        public TextAlignment TextAlignment { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class ProgressBar : FrameworkElement
    {
        private double _value;

        public double Maximum { get; set; } = 100;

        // As on the phone, the value is kept between 0 and Maximum.
        public double Value
        {
            get { return _value; }
            set { _value = Math.Max(0, Math.Min(Maximum, value)); }
        }
    }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }

        public NavigationContext NavigationContext { get; } = new NavigationContext();

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e)
        {
            OnNavigatedTo(e);
        }
    }
}

namespace System.Windows.Media
{
    public class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        // The picture's bytes as read; the stand-in phone tells pictures apart by them.
        internal byte[] Data { get; private set; }

        public void SetSource(Stream streamSource)
        {
            var data = new MemoryStream();
            streamSource.CopyTo(data);
            Data = data.ToArray();
        }
    }
}

namespace System.Windows.Media.Animation
{
    // The game's files name this namespace in their using lines and use nothing in it; a namespace is seen
    // from another assembly only through a type.
    public class Storyboard
    {
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame _frame;

        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame)
        {
            _frame = frame;
        }

        public bool Navigate(Uri source)
        {
            return _frame.Navigate(source);
        }
    }
}
