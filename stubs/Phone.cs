// The stand-in phone itself: it starts a game as the phone does (the App made on the UI thread, Launching,
// the frame navigated to the manifest's start page), takes the player's taps and the back key, and shows
// the screen as text. It is not the phone's API; it only does the phone's part for example/ and the tests.
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneStandIn
{
    public class Phone
    {
        // The pictures seen so far, told apart by their bytes: the same picture, the same letter.
        private static readonly List<string> _pictures = new List<string>();

        private readonly Dispatcher _dispatcher = new Dispatcher();
        private Application _app;
        private PhoneApplicationFrame _frame;

        private Phone()
        {
        }

        public bool Running { get; private set; } = true;

        // The page on the screen.
        public object Page => _frame.Content;

        public static Phone Start<TApp>() where TApp : Application, new()
        {
            IsolatedStorageSettings.Reset();
            var phone = new Phone();
            phone._dispatcher.BeginInvoke(() =>
            {
                phone._app = new TApp();
                phone._frame = PhoneApplicationFrame.Created;
                // Only PhoneApplicationService objects are started here. The phone starts every
                // lifetime object that is an application service.
                foreach (var service in phone._app.ApplicationLifetimeObjects.OfType<PhoneApplicationService>())
                {
                    service.Start();
                }
                var startPage = XElement.Load(Application.Open("Properties/WMAppManifest.xml"))
                    .Descendants().First(e => e.Name.LocalName == "DefaultTask").Attribute("NavigationPage").Value;
                phone._frame.Navigate(new Uri("/" + startPage, UriKind.Relative));
            });
            phone._dispatcher.Settle();
            return phone;
        }

        // One line of input: "tap NAME", "tap CANVAS COLUMN ROW" or "back"; returns once its effects have settled.
        public void Input(string line)
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (!Running || words.Length == 0)
            {
                return;
            }
            _dispatcher.BeginInvoke(() =>
            {
                if (words[0] == "back")
                {
                    Back();
                }
                else if (words[0] == "tap" && words.Length == 2)
                {
                    Find<FrameworkElement>(words[1])?.OnTap();
                }
                else if (words[0] == "tap" && words.Length == 4)
                {
                    Cells(Find<Canvas>(words[1])).FirstOrDefault(c => c.Item1 == int.Parse(words[2]) && c.Item2 == int.Parse(words[3]))?.Item3.OnTap();
                }
                else
                {
                    Console.Error.WriteLine("Not understood: " + line);
                }
            });
            _dispatcher.Settle();
        }

        // The visible texts and button captions in order, the time bar's value, and each canvas's pictures
        // as rows from the top, a letter a picture and a dot for an empty cell.
        public string Screen()
        {
            return _dispatcher.Invoke(() =>
            {
                var lines = new List<string>();
                foreach (var element in ((UIElement)_frame.Content).Tree(true))
                {
                    switch (element)
                    {
                        case TextBlock text:
                            lines.Add(text.Text);
                            break;
                        case Button button:
                            lines.Add("[" + button.Content + "]");
                            break;
                        case ProgressBar bar:
                            lines.Add("Time: " + bar.Value);
                            break;
                        case Canvas canvas:
                            lines.AddRange(Rows(canvas));
                            break;
                    }
                }
                return string.Join(Environment.NewLine, lines);
            });
        }

        // Navigates the frame as a link into the app would, with the query it names.
        public void Navigate(string uri)
        {
            _dispatcher.BeginInvoke(() => _frame.Navigate(new Uri(uri, UriKind.Relative)));
            _dispatcher.Settle();
        }

        private void Back()
        {
            if (!_frame.GoBack())
            {
                PhoneApplicationService.Current.Close();
                IsolatedStorageSettings.ApplicationSettings.Save();
                Running = false;
                _dispatcher.Stop();
            }
        }

        private T Find<T>(string name) where T : FrameworkElement
        {
            var found = ((UIElement)_frame.Content).Tree(true).OfType<T>().FirstOrDefault(e => e.Name == name);
            if (found == null)
            {
                Console.Error.WriteLine("Nothing named " + name + " on the screen");
            }
            return found;
        }

        // The canvas's visible pictures with their column and row, in cells of the pictures' size.
        private static IEnumerable<Tuple<int, int, Image>> Cells(Canvas canvas)
        {
            return (canvas?.Children ?? new List<UIElement>()).OfType<Image>().Where(i => i.Visibility == Visibility.Visible)
                .Select(i => Tuple.Create((int)(i.Margin.Left / i.Width), (int)(i.Margin.Top / i.Height), i));
        }

        private static IEnumerable<string> Rows(Canvas canvas)
        {
            var cells = Cells(canvas).ToList();
            if (cells.Count == 0)
            {
                return Enumerable.Empty<string>();
            }
            var rows = Enumerable.Range(0, (int)(canvas.Height / cells[0].Item3.Height))
                .Select(r => Enumerable.Repeat('.', (int)(canvas.Width / cells[0].Item3.Width)).ToArray()).ToArray();
            foreach (var cell in cells)
            {
                var picture = Convert.ToBase64String(((BitmapImage)cell.Item3.Source).Data);
                if (!_pictures.Contains(picture))
                {
                    _pictures.Add(picture);
                }
                rows[cell.Item2][cell.Item1] = (char)('A' + _pictures.IndexOf(picture));
            }
            return rows.Select(r => new string(r));
        }
    }
}
