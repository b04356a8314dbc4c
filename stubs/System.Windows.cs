// Stand-in for Silverlight's System.Windows on the phone: the application, the element tree's base types
// and the UI thread's dispatcher. Nothing is drawn or laid out: there is no renderer on the stand-in phone.
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Resources;
using System.Windows.Threading;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }

        public UIElement RootVisual { get; set; }

        public SilverlightHost Host { get; } = new SilverlightHost();

        public IList ApplicationLifetimeObjects { get; } = new List<object>();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            Xaml.Load(component, resourceLocator);
        }

        public static StreamResourceInfo GetResourceStream(Uri uriResource)
        {
            var stream = Open(uriResource.OriginalString);
            return stream == null ? null : new StreamResourceInfo(stream);
        }

        // Finds "/Assembly;component/path" or "/path" among the app's embedded files, regardless of case.
        internal static Stream Open(string path)
        {
            path = path.Split('?')[0].TrimStart('/');
            var component = path.IndexOf(";component/", StringComparison.OrdinalIgnoreCase);
            if (component >= 0)
            {
                path = path.Substring(component + ";component/".Length);
            }
            var assembly = Current.GetType().Assembly;
            var name = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => string.Equals(n.Replace('\\', '/'), path, StringComparison.OrdinalIgnoreCase));
            return name == null ? null : assembly.GetManifestResourceStream(name);
        }

        internal void OnUnhandledException(ApplicationUnhandledExceptionEventArgs e)
        {
            UnhandledException?.Invoke(this, e);
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled)
        {
            ExceptionObject = ex;
            Handled = handled;
        }

        public Exception ExceptionObject { get; set; }

        public bool Handled { get; set; }
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public enum Visibility
    {
        Visible,
        Collapsed
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right,
        Stretch
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom,
        Stretch
    }

    public enum TextAlignment
    {
        Center,
        Left,
        Right,
        Justify
    }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        public double Right { get; set; }

        public double Bottom { get; set; }
    }

    public class DependencyObject
    {
        /// <summary>
        /// Taken from the creating thread, so an element made off the UI thread gets a null
        /// Dispatcher here, where Silverlight throws on making one there.
        /// </summary>
        public Dispatcher Dispatcher { get; } = Dispatcher.Current;
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }

        public event EventHandler<GestureEventArgs> Tap;

        // Nothing is measured or arranged on the stand-in phone.
        public void UpdateLayout()
        {
        }

        internal virtual void OnTap()
        {
            Tap?.Invoke(this, new GestureEventArgs());
        }

        // This element and all below it, leaving out collapsed parts when visibleOnly is set.
        internal IEnumerable<UIElement> Tree(bool visibleOnly = false)
        {
            if (visibleOnly && Visibility == Visibility.Collapsed)
            {
                yield break;
            }
            yield return this;
            var children = this switch
            {
                Panel panel => panel.Children,
                Border border => new[] { border.Child },
                UserControl control => new[] { control.Content },
                ContentControl control => new[] { control.Content as UIElement },
                _ => Enumerable.Empty<UIElement>()
            };
            foreach (var child in children.Where(c => c != null).ToList())
            {
                foreach (var element in child.Tree(visibleOnly))
                {
                    yield return element;
                }
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        public string Name { get; set; }

        public double Width { get; set; } = double.NaN;

        public double Height { get; set; } = double.NaN;

        // No layout pass runs on the stand-in phone, so nothing has a measured size.
        public double ActualWidth => 0;

        public double ActualHeight => 0;

        public Thickness Margin { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }

        public object Tag { get; set; }

        public event EventHandler<RoutedEventArgs> Loaded;

        public object FindName(string name)
        {
            // Looks only at this element and those below it, collapsed ones included, and the
            // first one with the name wins; Silverlight looks the name up in the XAML namescope
            // instead.
            return Tree().OfType<FrameworkElement>().FirstOrDefault(e => e.Name == name);
        }

        internal void RaiseLoaded()
        {
            Loaded?.Invoke(this, new RoutedEventArgs());
        }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        /// <summary>
        /// Setting it shows no counter here, as nothing is drawn.
        /// </summary>
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Resources
{
    public class StreamResourceInfo
    {
        public StreamResourceInfo(Stream stream)
        {
            Stream = stream;
        }

        public Stream Stream { get; private set; }
    }
}

namespace System.Windows.Threading
{
    // The UI thread: navigation, page code and taps run on it, in the order they were queued.
    public class Dispatcher
    {
        [ThreadStatic]
        internal static Dispatcher Current;

        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
        private int _pending;
        private long _lastWork;
        private bool _stopped;

        internal Dispatcher()
        {
            var thread = new Thread(() =>
            {
                Current = this;
                SynchronizationContext.SetSynchronizationContext(new DispatcherSynchronizationContext(this));
                while (!_stopped)
                {
                    Run(_queue.Take());
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// Returns nothing, where Silverlight's BeginInvoke returns a DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            Interlocked.Increment(ref _pending);
            _queue.Add(a);
        }

        internal T Invoke<T>(Func<T> f)
        {
            var result = new TaskCompletionSource<T>();
            BeginInvoke(() => result.SetResult(f()));
            return result.Task.Result;
        }

        internal void Stop()
        {
            BeginInvoke(() => _stopped = true);
        }

        // Waits until nothing is queued, running or awaited, here or in the thread pool where the game's timers
        // run, and the thread has been quiet for a while (the timers queue work every 20 ms while a group shrinks).
        internal void Settle()
        {
            while (_pending > 0 || ThreadPool.PendingWorkItemCount > 0 || DateTime.UtcNow.Ticks - Interlocked.Read(ref _lastWork) < TimeSpan.TicksPerMillisecond * 150)
            {
                Thread.Sleep(10);
            }
        }

        private void Run(Action a)
        {
            try
            {
                a();
            }
            catch (Exception e)
            {
                var args = new ApplicationUnhandledExceptionEventArgs(e, false);
                Application.Current.OnUnhandledException(args);
                if (!args.Handled)
                {
                    throw;
                }
            }
            finally
            {
                Interlocked.Exchange(ref _lastWork, DateTime.UtcNow.Ticks);
                Interlocked.Decrement(ref _pending);
            }
        }

        // Posts to the UI thread, so that a WebClient's completion comes back on it; an operation that is
        // started and not yet completed keeps the dispatcher from settling.
        private class DispatcherSynchronizationContext : SynchronizationContext
        {
            private readonly Dispatcher _dispatcher;

            public DispatcherSynchronizationContext(Dispatcher dispatcher)
            {
                _dispatcher = dispatcher;
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                _dispatcher.BeginInvoke(() => d(state));
            }

            public override void OperationStarted()
            {
                Interlocked.Increment(ref _dispatcher._pending);
            }

            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref _dispatcher._pending);
            }
        }
    }
}
