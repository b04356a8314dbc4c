using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Controls;
using ClickManiaFreeApp;
using PhoneStandIn;
using Xunit;

namespace ClickMania.Tests
{
    // The game as the phone starts it, tapped as a player would, each test with a settings folder of its own.
    public class GameTests
    {
        private static Phone Start(string storage = null)
        {
            // A call without a folder gets a new temporary directory, so tests share no settings;
            // passing the same folder twice lets the second start see what the first one saved.
            Environment.SetEnvironmentVariable("PHONE_STORAGE", storage ?? Directory.CreateTempSubdirectory().FullName);
            return Phone.Start<App>();
        }

        private static string[] Lines(Phone phone)
        {
            return phone.Screen().Split(Environment.NewLine);
        }

        private static string[] Board(Phone phone)
        {
            // A board row is exactly eight capitals or dots, a dot being an empty cell; lines such
            // as "Score: 0" or "GAME OVER" contain spaces or other characters and so never match.
            return Lines(phone).Where(l => Regex.IsMatch(l, "^[A-Z.]{8}$")).ToArray();
        }

        private static int Balls(string[] board)
        {
            return board.Sum(row => row.Count(char.IsLetter));
        }

        private static int Score(Phone phone)
        {
            // The first screen line is read as "Score: N", and N may be negative, so "Score: -2"
            // parses to -2.
            return int.Parse(Lines(phone)[0].Substring("Score: ".Length));
        }

        // The group at a cell by the game's rule: the same picture, left, right, above or below.
        private static HashSet<(int, int)> Group(string[] board, int column, int row)
        {
            var group = new HashSet<(int, int)>();
            var next = new Stack<(int, int)>(new[] { (column, row) });
            while (next.Count > 0)
            {
                var (c, r) = next.Pop();
                // A cell joins only when it lies on the board, holds the same character as the
                // start cell and is new to the set; Add returning false on a revisit is what ends
                // the fill.
                if (c >= 0 && r >= 0 && c < 8 && r < board.Length && board[r][c] == board[row][column] && group.Add((c, r)))
                {
                    next.Push((c + 1, r));
                    next.Push((c - 1, r));
                    next.Push((c, r + 1));
                    next.Push((c, r - 1));
                }
            }
            return group;
        }

        // A ball in a group, or a lone one; null when there is none.
        private static (int, int)? Find(string[] board, bool inGroup)
        {
            // Cells are scanned row by row, index i giving column i % 8 and row i / 8, so i = 13
            // is column 5, row 1; the comparison Count > 1 is tested first, then matched against
            // inGroup.
            return Enumerable.Range(0, board.Length * 8).Select(i => (i % 8, i / 8))
                .Where(p => board[p.Item2][p.Item1] != '.' && Group(board, p.Item1, p.Item2).Count > 1 == inGroup)
                .Select(p => ((int, int)?)p).FirstOrDefault();
        }

        private static void Tap(Phone phone, (int, int) cell)
        {
            // The command carries the board column, then the row.
            phone.Input("tap canvas1 " + cell.Item1 + " " + cell.Item2);
        }

        // Taps groups until none is left, or a new board has been dealt.
        private static void PlayOut(Phone phone)
        {
            for (var cell = Find(Board(phone), true); cell != null; cell = Find(Board(phone), true))
            {
                Tap(phone, cell.Value);
                // 96 balls is the full 8 by 12 board, so seeing that count again after a tap means
                // a new board was dealt, and play-out stops there.
                if (Balls(Board(phone)) == 96)
                {
                    return;
                }
            }
        }

        [Fact]
        public void StartsOnTheFrontPage()
        {
            Assert.Equal(new[] { "ClickMania", "[Quick game]", "[Timed game]", "[Highscores]" }, Lines(Start()));
        }

        [Fact]
        public void QuickGameDealsAFullBoardAndTheScoreFalls()
        {
            var phone = Start();
            phone.Input("tap buttonQuick");
            var board = Board(phone);

            Assert.Equal("Score: 0", Lines(phone)[0]);
            Assert.Equal(12, board.Length);
            Assert.Equal(96, Balls(board));
            // A full board has no dots, so five distinct characters means five kinds of picture.
            Assert.Equal(5, string.Concat(board).Distinct().Count());
            Assert.DoesNotContain(Lines(phone), l => l.StartsWith("Time") || l == "[New game]" || l == "GAME OVER");
            Thread.Sleep(2500);
            // After 2.5 seconds the quick game has lost two points, one per whole second.
            Assert.Equal(-2, Score(phone));
        }

        [Fact]
        public void TappingAGroupClearsItAndALoneBallDoesNothing()
        {
            var phone = Start();
            phone.Input("tap buttonQuick");
            var board = Board(phone);
            var cell = Find(board, true).Value;
            var size = Group(board, cell.Item1, cell.Item2).Count;
            var score = Score(phone);

            Tap(phone, cell);
            Assert.Equal(96 - size, Balls(Board(phone)));
            // Each ball in the group is worth 10, and the range allows one point lost to the
            // clock, so a group of 3 from 0 gives 29 or 30.
            Assert.InRange(Score(phone), score + 10 * size - 1, score + 10 * size);

            board = Board(phone);
            score = Score(phone);
            var lone = Find(board, false);
            // A board may have no lone ball, and then this half is skipped.
            if (lone != null)
            {
                Tap(phone, lone.Value);
                Assert.Equal(board, Board(phone));
                Assert.InRange(Score(phone), score - 1, score);
            }
        }

        [Fact]
        public void QuickGamePlayedOutKeepsTheBestScoreFromOneRunToTheNext()
        {
            var storage = Directory.CreateTempSubdirectory().FullName;
            var phone = Start(storage);
            phone.Input("tap buttonLevels");
            Assert.Equal(new[] { "ClickMania", "Highscores", "Quick:", "-", "Timed:", "-" }, Lines(phone));
            phone.Input("back");
            phone.Input("tap buttonQuick");

            var scores = new List<int>();
            for (var game = 0; game < 2; game++)
            {
                PlayOut(phone);
                Assert.Null(Find(Board(phone), true));
                Assert.Contains("GAME OVER", Lines(phone));
                Assert.Contains("[New game]", Lines(phone));
                scores.Add(Score(phone));
                Thread.Sleep(1200);
                // Once the game is over the score no longer falls.
                Assert.Equal(scores[game], Score(phone));

                phone.Input("tap buttonNewGame");
                Assert.Equal("Score: 0", Lines(phone)[0]);
                Assert.Equal(96, Balls(Board(phone)));
                Assert.DoesNotContain("[New game]", Lines(phone));
            }
            phone.Input("back");
            phone.Input("back");
            Assert.False(phone.Running);

            phone = Start(storage);
            phone.Input("tap buttonLevels");
            // The title and "Highscores" lines are skipped; the quick entry must be the better of
            // the two games, and timed stays "-".
            Assert.Equal(new[] { "Quick:", scores.Max().ToString(), "Timed:", "-" }, Lines(phone).Skip(2));
        }

        [Fact]
        public void TimedGameRunsDownTheTimeBarAndDealsANewBoardAtTheSameScore()
        {
            var phone = Start();
            phone.Input("tap buttonTimed");
            Assert.Equal("Time: 120", Lines(phone).Single(l => l.StartsWith("Time")));
            Thread.Sleep(2500);
            Assert.Equal("Time: 118", Lines(phone).Single(l => l.StartsWith("Time")));

            PlayOut(phone);
            // The timed best is read back from the stored settings, and the score on the new board
            // may be one point lower.
            var kept = int.Parse(IsolatedStorageSettings.ApplicationSettings["ClickManiaHighScoreTimed"].ToString());
            Assert.Equal(96, Balls(Board(phone)));
            Assert.InRange(Score(phone), kept - 1, kept);
            Assert.DoesNotContain("GAME OVER", Lines(phone));
        }

        [Fact]
        public void FreeGameFallsBackToTheHouseAdWhichOpensTheMarketplace()
        {
            var phone = Start();
            phone.Input("tap buttonQuick");
            var root = (Grid)((UserControl)phone.Page).Content;
            // In the free game the ad is the third child of the page root, after the game panels.
            Assert.Equal(new[] { "StackPanel", "Grid", "HouseAd" }, root.Children.Select(c => c.GetType().Name));

            var console = new StringWriter();
            // Console output is captured because the marketplace launch shows up there.
            Console.SetOut(console);
            phone.Input("tap textBlock1");
            Assert.Contains("Marketplace: Applications YOUR_MARKETPLACE_APP_ID", console.ToString());
            Assert.Equal("Buy ad free version", Lines(phone).Last());
        }

        [Fact]
        public void PaidGameShowsNoAd()
        {
            var phone = Start();
            // The query selects quick mode and the paid type directly, skipping the front page.
            phone.Navigate("/ClickManiaPage.xaml?mode=quick&gametype=paid");
            var root = (Grid)((UserControl)phone.Page).Content;
            Assert.Equal(new[] { "StackPanel", "Grid" }, root.Children.Select(c => c.GetType().Name));
        }
    }
}
