/*
 * Runs a game in which groups of touching same-colored balls are cleared from a board of ball
 * images. The board is stored as columns, and each column is a list filled from the bottom. A tap
 * finds the touching group of its color. Groups of two or more shrink over a timed animation and
 * are then removed, after which the columns collapse down and left, the score is updated and the
 * board is redrawn. Three thread-pool timers drive play: one takes a point off each second, one
 * counts down timed games and one steps the animation. The _ready flag blocks taps during an
 * animation or after a game ends, and best scores for quick and timed play are kept in isolated
 * storage settings.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;

namespace ClickManiaApp
{
    /// <summary>
    /// Chosen in OnNavigatedTo from the mode query value, with Quick as the default. Only Quick and
    /// Timed record a high score in StopGame.
    /// </summary>
    enum Mode
    {
        Quick,
        Timed,
        Levels
    }

    /// <summary>
    /// Holds the column and row of a ball. DrawGameNew stores one in each image's Tag so that a tap
    /// can find the ball's place in the board.
    /// </summary>
    class Coordinate
    {
        public Coordinate(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; private set; }

        public int Y { get; private set; }
    }

    /// <summary>
    /// Color is an index into the five loaded ball images, and two balls match when their indexes
    /// are equal.
    /// </summary>
    class Ball
    {
        public Ball(int color, Image img)
        {
            Color = color;
            Img = img;
        }

        public int Color {get;private set;}
        public Image Img { get; private set; }
        
    }

    /// <summary>
    /// GamePage for the ClickMania WP7 game.
    /// </summary>
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Pixel size of one ball cell. InitStandardGame builds a board of 8 columns by 12 rows of
        /// these cells.
        /// </summary>
        const int _imgsize = 56;
        int _level = 1;
        /// <summary>
        /// Length of a timed game in seconds. The countdown timer takes one off on each tick.
        /// </summary>
        int _timedGameTotalTime = 120;

        AddAds _ads = new AddAds();

        private bool _gameover;
        private int _score;

        private Timer _timer;
        private BitmapImage[] _ballImages;
        private Mode _mode;
        private int _time;
        private Timer _timedModeTimer;

        /// <summary>
        /// balls[x][y] is column x, row y, with rows counted from the bottom. Removing an item lets
        /// the balls above it drop, and an empty column is removed to close the gap.
        /// </summary>
        private List<List<Ball>> balls;
        /// <summary>
        /// The group found by the last valid tap. The animation steps and UpdateGameBalls share it,
        /// and UpdateGameBalls removes exactly these balls.
        /// </summary>
        private List<Ball> _ballsToDisappear;
        /// <summary>
        /// Number of animation steps. With 56-pixel balls, each step shrinks a ball by 56 / 10 = 5
        /// pixels.
        /// </summary>
        private int _totalrounds = 10;
        private Timer _animationTimer;
        /// <summary>
        /// True only while taps are accepted. It is cleared during the animation and by StopGame.
        /// </summary>
        private bool _ready;
        /// <summary>
        /// Remaining animation steps. The animation timer counts it down from _totalrounds, and
        /// DoMinimizeBalls reads it under the same lock.
        /// </summary>
        private int _round;

        // Constructor
        public MainPage()
        {
            InitializeComponent();

            // load in balls images.
            _ballImages = new BitmapImage[5];
            // Loads ball0.png through ball4.png. Each image's index is the color value that balls
            // use.
            for (int i = 0; i < _ballImages.Length; i++)
            {
                var myStream = Application.GetResourceStream(new Uri("/ClickManiaFreeApp;component/ball" + i + ".png", UriKind.Relative));
                _ballImages[i] = new BitmapImage();
                _ballImages[i].SetSource(myStream.Stream);
            }

            // create timer
            _timer = new Timer(TimerCallback);

            // hide new game button
            buttonNewGame.Visibility = Visibility.Collapsed;

            // Animation timer
            _animationTimer = new Timer(MinimizeBalls);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // read mode of game
            _mode = Mode.Quick;
            string mode;
            // Mode is compared in upper case, so "timed" and "TIMED" both match. A missing or
            // unknown value leaves Quick.
            if (NavigationContext.QueryString.TryGetValue("mode", out mode))
            {
                if (mode.ToUpper() == "QUICK")
                {
                    _mode = Mode.Quick;
                }
                else if (mode.ToUpper() == "TIMED")
                {
                    _mode = Mode.Timed;
                }
                else if (mode.ToUpper() == "LEVELS")
                {
                    _mode = Mode.Levels;
                }
                else
                {
                    _mode = Mode.Quick;
                }
            }

            // read type of game.
            string gametype;
            // Ads are added unless gametype is PAID in any letter case. They are also added when
            // gametype is absent.
            if (NavigationContext.QueryString.TryGetValue("gametype", out gametype))
            {
                if (gametype.ToUpper() != "PAID")
                {
                    _ads.DoAdd(LayoutRoot);
                }
            }
            else
            {
                _ads.DoAdd(LayoutRoot);
            }
        }
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Starts the first game through the same path as the New Game button, using the mode
            // read on navigation.
            buttonNewGame_Tap(null, null);
        }

        void TimerCountDown(object state)
        {
            // Runs on a timer thread once a second. The bar update is posted to the bar's
            // Dispatcher because the bar belongs to the UI thread.
            _time--;
            progressBartime.Dispatcher.BeginInvoke(UpdateTimerBar);

            // When time runs out, the game ends even if moves remain. The score is stored, the
            // board with GAME OVER is drawn on the UI thread, and the countdown timer that arrives
            // as the callback state is stopped and disposed.
            if (_time == 0)
            {
                _gameover = true;
                StopGame();
                Dispatcher.BeginInvoke(DrawGameNew);

                //Dispose timed callback time.
                Timer t = state as Timer;
                t.Change(0, 0);
                t.Dispose();
            }
        }

        void UpdateTimerBar()
        {
            progressBartime.Value = _time;
        }

        void TimerCallback(object state)
        {
            // The score loses one point per second of play, from InitGame until StopGame stops
            // this timer.
            _score--;
            Dispatcher.BeginInvoke(UpdateScore);

        }

        void UpdateScore()
        {
            TextBlockScore.Text = "Score: " + _score;
        }

        private void buttonNewGame_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            progressBartime.Visibility = Visibility.Collapsed;
            // Timed games show a bar that starts full at 120 and start a fresh countdown timer
            // that fires every second after a one-second delay.
            if (_mode == Mode.Timed)
            {
                progressBartime.Visibility = Visibility.Visible;
                progressBartime.Maximum = _timedGameTotalTime;
                progressBartime.Value = progressBartime.Maximum;
                _time = _timedGameTotalTime;
                _timedModeTimer = new Timer(TimerCountDown);
                _timedModeTimer.Change(1000, 1000);
            }
            _ready = true;
            // The score is reset here and not in InitGame, so successive boards in a timed game
            // keep adding to the same score.
            _score = 0;
            InitStandardGame();
        }

        private void InitStandardGame()
        {
            InitGame(8, 12);
        }

        private bool CheckGameover()
        {
            for (int x = 0; x < balls.Count; x++)
            {
                for (int y = 0; y < balls[x].Count; y++)
                {
                    // Any group of two or more means a move is left. An isolated ball gives a
                    // count of 0 from Getballs, and an empty board returns true.
                    if (Getballs(new Coordinate(x, y)).Count > 1)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private void InitGame(int x, int y)
        {
            var random = new Random((int) DateTime.Now.Ticks);
            balls = new List<List<Ball>>();
            for (int i = 0; i < x; i++)
            {
                if (balls.Count <= i)
                {
                    balls.Add(new List<Ball>());
                }
                for (int j = 0; j < y; j++)
                {
                    var color = random.Next(0, _ballImages.Length);
                    var img = new Image();
                    img.Source = _ballImages[color];
                    // Each image gets its tap handler once, here. DrawGameNew later supplies the
                    // Tag with the image's current place.
                    img.Tap += ball_TapNew;

                    Ball ball = new Ball(color, img);
                    balls[i].Add(ball);

                }
            }

            buttonNewGame.Visibility = Visibility.Collapsed;
            _gameover = false;
            _ready = true;

            DrawGameNew();
            // Starts the one-point-per-second penalty after a one-second delay.
            _timer.Change(1000, 1000);
        }

        void ball_TapNew(object sender, GestureEventArgs e)
        {
            // Taps are dropped while an animation runs or after the game has ended.
            if (!_ready) return;

            Image img = (Image)sender;
            Coordinate coord = img.Tag as Coordinate;

            _ballsToDisappear = Getballs(coord);
            // Groups smaller than two are ignored. Otherwise taps are blocked, and the animation
            // timer fires at once and then every 20 ms.
            if (_ballsToDisappear.Count > 1)
            {
                _ready = false;
                _round = _totalrounds;
                _animationTimer.Change(0, 20);
            }
        }

        private void MinimizeBalls(object state)
        {
            // The lock guards _round between this timer thread and DoMinimizeBalls on the UI
            // thread.
            lock (this)
            {
                if (_round < 0) return;

                _round--;
                Dispatcher.BeginInvoke(DoMinimizeBalls);
                // After the tenth step the timer is halted and the removal is queued behind the
                // last step on the UI thread, so it runs after the balls are hidden. It is skipped
                // if the countdown has already ended the game.
                if (_round == 0)
                {
                    _animationTimer.Change(Timeout.Infinite, Timeout.Infinite);
                    Dispatcher.BeginInvoke(() =>
                    {
                        if (!_gameover)
                        {
                            UpdateGameBalls();
                        }
                    });
                }
            }
        }

        void UpdateGameBalls()
        {
            // Removes the tapped group from every column, and Contains checks that a ball is in
            // the given column before removing it.
            for (int i = 0; i < balls.Count; i++)
            {
                foreach (Ball b in _ballsToDisappear)
                {
                    if (balls[i].Contains(b)) balls[i].Remove(b);
                }
            }

            // Walks backwards so that RemoveAt does not skip the column that moves into the freed
            // index. Removing an empty column shifts the columns to its right one place left.
            for (int i = balls.Count - 1; i >= 0; i--)
            {
                if (balls[i].Count == 0)
                {
                    balls.RemoveAt(i);
                }
            }


            // Each cleared ball is worth 10, so clearing 3 balls adds 30.
            _score += _ballsToDisappear.Count * 10;
            _gameover = CheckGameover();
            if (_gameover)
            {
                // At game end each remaining ball costs 5, so 4 balls left take 20 off before the
                // score is stored.
                _score -= GetTotalBallsLeft() * 5;
                StopGame();

                // A timed game goes on with a new board while the countdown keeps running.
                // StopGame has already saved the score reached so far.
                if (_mode == Mode.Timed)
                {
                    _gameover = false;
                    Dispatcher.BeginInvoke(InitStandardGame);
                }
            }

            DrawGameNew();

            _ready = true;
        }

        /// <summary>
        /// Stops the per-second penalty and keeps the higher of the stored and current score under
        /// a per-mode key. Levels games store none, and the keys match those read by the high
        /// scores page.
        /// </summary>
        private void StopGame()
        {
            _ready = false;

            // Disable old threads.
            _timer.Change(Timeout.Infinite, Timeout.Infinite);

            // Calculate highscore..
            if (_mode == Mode.Quick)
            {
                if (!IsolatedStorageSettings.ApplicationSettings.Contains("ClickManiaHighScoreQuick"))
                {
                    IsolatedStorageSettings.ApplicationSettings.Add("ClickManiaHighScoreQuick", _score);
                }
                else
                {
                    var hiscore = int.Parse(IsolatedStorageSettings.ApplicationSettings["ClickManiaHighScoreQuick"].ToString());
                    // The current score replaces the stored one only when it is strictly higher.
                    if (hiscore < _score)
                    {
                        IsolatedStorageSettings.ApplicationSettings["ClickManiaHighScoreQuick"] = _score;
                    }
                }
            }

            if (_mode == Mode.Timed)
            {
                if (!IsolatedStorageSettings.ApplicationSettings.Contains("ClickManiaHighScoreTimed"))
                {
                    IsolatedStorageSettings.ApplicationSettings.Add("ClickManiaHighScoreTimed", _score);
                }
                else
                {
                    var hiscore = int.Parse(IsolatedStorageSettings.ApplicationSettings["ClickManiaHighScoreTimed"].ToString());
                    if (hiscore < _score)
                    {
                        IsolatedStorageSettings.ApplicationSettings["ClickManiaHighScoreTimed"] = _score;
                    }
                }
            }
        }

        private int GetTotalBallsLeft()
        {
            int ballsLeft = 0;

            foreach (var list in balls)
            {
                ballsLeft += list.Count;
            }

            return ballsLeft;
        }

        /// <summary>
        /// Performs one animation step on the UI thread, reading _round under the lock shared with
        /// MinimizeBalls.
        /// </summary>
        private void DoMinimizeBalls()
        {

            lock (this)
            {
                if (_round > 0)
                {
                    foreach (var ball in _ballsToDisappear)
                    {
                        var prevMargin = ball.Img.Margin;
                        var resizeImg =
                            new Thickness(prevMargin.Left + (_imgsize / _totalrounds) / 2,
                                          ball.Img.Margin.Top + (_imgsize / _totalrounds) / 2, 0, 0);

                        // The size is the step times 5, so step 9 gives 45 pixels and step 1 gives
                        // 5. The margin moves 5 / 2 = 2 pixels right and down each step, so the
                        // ball shrinks toward its cell's center.
                        ball.Img.Width = (_imgsize / _totalrounds) * _round;
                        ball.Img.Height = (_imgsize / _totalrounds) * _round;
                        ball.Img.Margin = resizeImg;
                    }
                }
                else
                {
                    // At step 0 the group is hidden, and DrawGameNew later rebuilds the canvas
                    // without these balls.
                    foreach (var ball in _ballsToDisappear)
                    {
                        ball.Img.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Flood fill from pos that returns the touching same-color balls. The starting ball is
        /// added only when a neighbor leads back to it, so a lone ball gives an empty list.
        /// Matching balls at (0,0) and (1,0) give both: (1,0) is added first, and (0,0) is added
        /// from there.
        /// </summary>
        private List<Ball> Getballs(Coordinate pos)
        {
            var foundBalls = new List<Ball>();

            GetballsInternal(pos, foundBalls);

            return foundBalls;
        }

        private List<Ball> GetballsInternal(Coordinate pos, List<Ball> alreadyFound)
        {

            // Checks the four neighbors. The column-length checks handle shorter neighboring
            // columns, and the found list stops any ball from being visited twice.
            var color = balls[pos.X][pos.Y].Color;

            //Left
            if (pos.X > 0 && balls[pos.X-1].Count > pos.Y && color == balls[pos.X - 1][pos.Y].Color &&
                !alreadyFound.Contains(balls[pos.X - 1][pos.Y]))
            {
                alreadyFound.Add(balls[pos.X - 1][pos.Y]);
                GetballsInternal(new Coordinate(pos.X - 1, pos.Y), alreadyFound);
            }

            //Right
            if (pos.X < balls.Count - 1 && balls[pos.X+1].Count > pos.Y && color == balls[pos.X + 1][pos.Y].Color &&
                !alreadyFound.Contains(balls[pos.X + 1][pos.Y]))
            {
                alreadyFound.Add(balls[pos.X + 1][pos.Y]);
                GetballsInternal(new Coordinate(pos.X + 1, pos.Y), alreadyFound);
            }

            //Below
            if (pos.Y > 0 && color == balls[pos.X][pos.Y - 1].Color &&
                !alreadyFound.Contains(balls[pos.X][pos.Y - 1]))
            {
                alreadyFound.Add(balls[pos.X][pos.Y - 1]);
                GetballsInternal(new Coordinate(pos.X, pos.Y - 1), alreadyFound);
            }

            //Above
            if (pos.Y < balls[pos.X].Count - 1 && color == balls[pos.X][pos.Y + 1].Color &&
                !alreadyFound.Contains(balls[pos.X][pos.Y + 1]))
            {
                alreadyFound.Add(balls[pos.X][pos.Y + 1]);
                GetballsInternal(new Coordinate(pos.X, pos.Y + 1), alreadyFound);
            }

            return alreadyFound;
        }

        #region drawgame

        /// <summary>
        /// Rebuilds the canvas from the board. Column i is placed 56 * i from the left, and row y
        /// sits 56 * (y + 1) above the canvas bottom, so row 0 is at the bottom. Every image gets
        /// full size and a fresh Coordinate tag, which undoes the shrink and tracks balls that
        /// moved after removals.
        /// </summary>
        private void DrawGameNew()
        {
            canvas1.Children.Clear();
            for (var i = 0; i < balls.Count; i++)
            {
                for (var y = 0; y < balls[i].Count; y++)
                {
                    var top = canvas1.Height - (_imgsize * (y + 1));
                    var left = _imgsize * i;
                    var margin = new Thickness(left, top, 0, 0);

                    balls[i][y].Img.Width = _imgsize;
                    balls[i][y].Img.Height = _imgsize;
                    balls[i][y].Img.Margin = margin;
                    balls[i][y].Img.Tag = new Coordinate(i, y);

                    canvas1.Children.Add(balls[i][y].Img);
                }
            }

            if (_gameover)
            {
                var text = new TextBlock {Text = "GAME OVER", FontSize = 72, TextAlignment = TextAlignment.Center};
                // The text is centered using the ActualWidth and ActualHeight read after this
                // UpdateLayout call.
                text.UpdateLayout();
                var gameovertextMargin = new Thickness((canvas1.Width / 2) - (text.ActualWidth / 2),
                                                       (canvas1.Height / 2) - (text.ActualHeight / 2), 0, 0);
                text.Margin = gameovertextMargin;

                canvas1.Children.Add(text);

                // New Game is shown only on game over, and InitGame hides it again.
                buttonNewGame.Visibility = Visibility.Visible;
            }

            UpdateScore();
        }

        #endregion
    }
}
