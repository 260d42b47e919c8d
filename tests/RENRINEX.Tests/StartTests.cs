/*
 * Checks that a new game harness opens on the main menu in an 800 by 600 window, runs a frame, and
 * still shows the menu after three more frames.
 */
using IxveNix;
using Xunit;

namespace RENRINEX.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheMainMenuAndRunsFrames()
        {
            using (GameHarness game = new GameHarness())
            {
                Assert.IsType<RENRINEX_MainMenu>(RENRINEX_Game.CurrentLevel);
                Assert.Equal(800, Project.CurrentWindowWidth);
                Assert.Equal(600, Project.CurrentWindowHeight);
                Assert.True(game.Framework.RunFrame());
                game.Frames(3, 0.1f);
                // Confirms that the idle frames did not switch the level.
                Assert.IsType<RENRINEX_MainMenu>(RENRINEX_Game.CurrentLevel);
            }
        }
    }
}
