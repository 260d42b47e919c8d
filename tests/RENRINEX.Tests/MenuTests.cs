/*
 * Tests the main menu through GameHarness. Each test builds the game, ends the intro, presses keys
 * and runs frames, then reads private fields of RENRINEX_Game.CurrentLevel by reflection and
 * compares them as strings. Config and highscore files in the common application data folder are
 * kept with KeptFile, and game-folder files are moved aside with MissingFile. The assembly
 * disables test parallelization, so tests that change RENRINEX_Game's static settings put them
 * back in a finally block.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using IxveNix;
using Xunit;

namespace RENRINEX.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// Returns the field's ToString, so a bool field compares as "True" or "False".
        /// </summary>
        private static string Menu(string field)
        {
            return GameHarness.Get(RENRINEX_Game.CurrentLevel, field).ToString();
        }

        /// <summary>
        /// Space alone does not clear mIntro; the first test shows it reads False only after a
        /// frame follows the Space.
        /// </summary>
        private static void EndIntro(GameHarness game)
        {
            game.Press(Keys.Space);
            game.Frame(0.2f);
        }

        [Fact]
        public void SpaceEndsTheIntroAndThenStartsTheRace()
        {
            using (GameHarness game = new GameHarness())
            {
                // Three 0.1 s frames run while the intro is still showing.
                game.Frames(3, 0.1f);
                Assert.Equal("True", Menu("mIntro"));

                game.Press(Keys.Space);
                Assert.IsType<RENRINEX_MainMenu>(RENRINEX_Game.CurrentLevel);
                game.Frame(0.2f);
                Assert.Equal("False", Menu("mIntro"));
                Assert.Equal("START", Menu("mSelectedItem"));

                // Space on START replaces the menu with a RENRINEX_GameLevel, and one frame checks
                // that the new level runs.
                game.Press(Keys.Space);
                Assert.IsType<RENRINEX_GameLevel>(RENRINEX_Game.CurrentLevel);
                game.Frame(0.1f);
            }

            // A missing intro track shows its warning, and the intro runs and ends without it.
            using (MissingFile missing = new MissingFile("sound", "menue_intro.mp3"))
            using (GameHarness game = new GameHarness())
            {
                // The failed load happens inside the harness constructor, and the timer closes the
                // modal warning box there, so exactly one box has been counted by this point.
                Assert.Equal(1, missing.BoxesClosed);
                game.Frames(3, 0.1f);
                game.Press(Keys.Space);
                game.Frame(0.2f);
                Assert.Equal("False", Menu("mIntro"));
            }
        }

        [Fact]
        public void UpAndDownCycleTheBaseItemsAndExitClosesTheGame()
        {
            using (GameHarness game = new GameHarness())
            {
                EndIntro(game);
                // Down and S both move down; five presses from START pass the five base items and
                // wrap back to START.
                List<string> down = new List<string>();
                foreach (Keys key in new[] { Keys.Down, Keys.S, Keys.Down, Keys.S, Keys.Down })
                {
                    game.Press(key);
                    down.Add(Menu("mSelectedItem"));
                }
                Assert.Equal(new[] { "HIGHSCORE", "HELP", "SETTINGS", "EXIT", "START" }, down);

                List<string> up = new List<string>();
                foreach (Keys key in new[] { Keys.Up, Keys.W, Keys.Up, Keys.W, Keys.Up })
                {
                    game.Press(key);
                    up.Add(Menu("mSelectedItem"));
                }
                Assert.Equal(new[] { "EXIT", "SETTINGS", "HELP", "HIGHSCORE", "START" }, up);

                // Up from START wraps to EXIT, and Space on EXIT disposes the framework, so
                // RunFrame sees IsClosed and returns false.
                game.Press(Keys.Up);
                game.Press(Keys.Space);
                Assert.True(game.Framework.IsDisposed);
                Assert.True(game.Framework.Window.IsDisposed || !game.Framework.Window.Visible);
                Assert.False(game.Framework.RunFrame());
            }
        }

        [Fact]
        public void HighscoreScreenListsTheFileByScoreAndScrollsThroughIt()
        {
            using (KeptFile file = new KeptFile("renrinex_game_highscore.csv"))
            {
                // The file is written before the harness is built, so the menu reads it when it is
                // created. Each kept line has eight fields: name, score, five counts and a date.
                File.WriteAllLines(file.Path, new[]
                {
                    "bob;300;3;1;2;0;1;d1",
                    "neg;-50;0;1;0;0;0;d2",
                    "short;1;2",
                    "amy;900;9;0;4;1;2;d3",
                    "",
                    "tie;300;3;1;2;0;1;d4",
                    "zed;0;0;0;0;0;0;d5",
                });
                using (GameHarness game = new GameHarness())
                {
                    // The list is read straight after construction, before the intro ends.
                    List<RENRINEX_HighscoreInfo> list = (List<RENRINEX_HighscoreInfo>)GameHarness.Get(RENRINEX_Game.CurrentLevel, "mHighscoreList");
                    // Highest first, ties in file order, zero and negative scores ranked; short and
                    // blank lines are dropped.
                    Assert.Equal(new[] { "amy", "bob", "tie", "zed", "neg" }, list.Select(h => h.mName));
                    Assert.Equal(new object[] { 900, 9, 0, 4, 1, 2, "d3" },
                        new object[] { list[0].mScore, list[0].mGatesHit, list[0].mGatesMiss, list[0].mAsteroidKill, list[0].mAsteroidHit, list[0].mSymbols, list[0].mDate });

                    EndIntro(game);
                    game.Press(Keys.Down);
                    game.Press(Keys.Space);
                    Assert.Equal("HIGHSCORE", Menu("mCurrentScreen"));
                    Assert.Equal("BACK", Menu("mSelectedItem"));
                    // One full scroll cycle: (5 entries + 5 lead-in rows) * 2 s.
                    game.Frames(44, 0.5f);

                    // With the file gone, a freshly built menu gets an empty list.
                    File.Delete(file.Path);
                    Assert.Empty((List<RENRINEX_HighscoreInfo>)GameHarness.Get(new RENRINEX_MainMenu(), "mHighscoreList"));
                }
            }
        }

        [Fact]
        public void HelpOpensWithBackAndBackReturnsToTheBaseScreen()
        {
            using (GameHarness game = new GameHarness())
            {
                EndIntro(game);
                // Two Down presses from START select HELP, following the order checked in the
                // cycling test.
                game.Press(Keys.Down);
                game.Press(Keys.Down);
                game.Press(Keys.Space);
                Assert.Equal("HELP", Menu("mCurrentScreen"));
                Assert.Equal("BACK", Menu("mSelectedItem"));

                // Back is the help screen's only item.
                game.Press(Keys.Down);
                Assert.Equal("BACK", Menu("mSelectedItem"));
                // Frames run on the help screen to draw it before leaving.
                game.Frames(4, 0.5f);

                game.Press(Keys.Space);
                Assert.Equal("BASE", Menu("mCurrentScreen"));
                Assert.Equal("START", Menu("mSelectedItem"));
            }
        }

        [Fact]
        public void DetailSettingStepsWithinItsRangeIsStoredAndReadBack()
        {
            using (KeptFile file = new KeptFile("renrinex_game_config.csv"))
            using (GameHarness game = new GameHarness())
            {
                try
                {
                    RENRINEX_Game.DETAILMULT = 1.0f;
                    RENRINEX_Game.DECBTN = 3;
                    RENRINEX_Game.INCBTN = 4;
                    RENRINEX_Game.AFTBTN = 5;
                    EndIntro(game);
                    // Up twice from START selects EXIT and then SETTINGS.
                    game.Press(Keys.Up);
                    game.Press(Keys.Up);
                    game.Press(Keys.Space);
                    Assert.Equal("SETTINGS", Menu("mCurrentScreen"));
                    Assert.Equal("BACK", Menu("mSelectedItem"));
                    // Left on BACK must not change the detail level.
                    game.Press(Keys.Left);
                    Assert.Equal(1.0f, RENRINEX_Game.DETAILMULT);

                    game.Press(Keys.Down);
                    Assert.Equal("DETAIL", Menu("mSelectedItem"));
                    // 1.0 is the upper bound, so Right changes nothing. Three Lefts then step by
                    // 0.1 to 0.7, compared to four decimals because of float steps.
                    game.Press(Keys.Right);
                    Assert.Equal(1.0f, RENRINEX_Game.DETAILMULT);
                    for (int i = 0; i < 3; i++)
                        game.Press(Keys.Left);
                    Assert.Equal(0.7, RENRINEX_Game.DETAILMULT, 4);
                    // Nine more steps from 0.7 would pass zero, but the value stops at 0.1.
                    for (int i = 0; i < 9; i++)
                        game.Press(Keys.A);
                    Assert.Equal(0.1f, RENRINEX_Game.DETAILMULT);
                    game.Press(Keys.D);
                    Assert.Equal(0.2f, RENRINEX_Game.DETAILMULT);
                    Assert.Equal("0.2;3;4;5", File.ReadAllText(file.Path).Trim());

                    RENRINEX_Game.DETAILMULT = 1.0f;
                    RENRINEX_Game.DECBTN = 0;
                    RENRINEX_Game.INCBTN = 1;
                    RENRINEX_Game.AFTBTN = 2;
                    // A new RENRINEX_Game plus reset reads the config file back, restoring the
                    // values written above.
                    new RENRINEX_Game();
                    RENRINEX_Game.CurrentLevel.reset();
                    Assert.Equal(new[] { 0.2f, 3, 4, 5 }, new[] { RENRINEX_Game.DETAILMULT, RENRINEX_Game.DECBTN, RENRINEX_Game.INCBTN, RENRINEX_Game.AFTBTN });

                    // A line that reads only partly changes nothing.
                    RENRINEX_Game.DETAILMULT = 1.0f;
                    RENRINEX_Game.DECBTN = 0;
                    // "x" cannot be read, so DETAILMULT and DECBTN keep the values just set.
                    // INCBTN and AFTBTN keep 4 and 5 from the previous read.
                    File.WriteAllText(file.Path, "0.5;7;x;9\n");
                    new RENRINEX_Game();
                    RENRINEX_Game.CurrentLevel.reset();
                    Assert.Equal(new[] { 1.0f, 0, 4, 5 }, new[] { RENRINEX_Game.DETAILMULT, RENRINEX_Game.DECBTN, RENRINEX_Game.INCBTN, RENRINEX_Game.AFTBTN });
                    // One frame checks that the level still runs after the failed read.
                    game.Frame(0.1f);
                }
                finally
                {
                    // These fields are static and shared with the other tests, so the defaults are
                    // restored even when an assert fails.
                    RENRINEX_Game.DETAILMULT = 1.0f;
                    RENRINEX_Game.DECBTN = 0;
                    RENRINEX_Game.INCBTN = 1;
                    RENRINEX_Game.AFTBTN = 2;
                }
            }
        }

        [Fact]
        public void WindowSizeChangeResetsTheLevelToTheNewSize()
        {
            using (GameHarness game = new GameHarness())
            {
                EndIntro(game);
                RENRINEX_MenuLogo logo = (RENRINEX_MenuLogo)GameHarness.Get(RENRINEX_Game.CurrentLevel, "mLogo");
                // At the harness's 800x600 client size the logo sits at x = -60.
                Assert.Equal(-60f, logo.position.X, 3);

                // RunFrame's per-frame size check resets the device to 640x360 and raises
                // DeviceReset, and the game picks up the new size.
                game.Framework.Window.ClientSize = new Size(640, 360);
                Assert.True(game.Framework.RunFrame());
                Assert.Equal(640, Project.CurrentWindowWidth);
                Assert.Equal(360, Project.CurrentWindowHeight);
                // The reset places the START logo for the wider 16:9 aspect.
                Assert.Equal(-80f, logo.position.X, 3);
                // The HUD width follows the reset as well.
                Assert.Equal("640", GameHarness.Get(GameHarness.Get(RENRINEX_Game.CurrentLevel, "mHud"), "mWidth").ToString());
                game.Frame(0.1f);
            }
        }
    }
}
