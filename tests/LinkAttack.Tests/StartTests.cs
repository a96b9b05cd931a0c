/*
 * Checks the opening sequence of a new game: intro at first, the start screen after 5.5 seconds
 * and still one second later without input, then the main menu within five frames of Enter.
 */
using LinkPop;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace LinkAttack.Tests
{
    [Collection("Game")]
    public class StartTests
    {
        [Fact]
        public void IntroThroughStartScreenToMainMenu()
        {
            using (TestGame game = new TestGame())
            {
                Assert.Equal(Game1.Mode.Intro_Screen, game.CurrentMode);
                game.Seconds(5.5f);
                Assert.Equal(Game1.Mode.Start, game.CurrentMode);
                game.Seconds(1);
                Assert.Equal(Game1.Mode.Start, game.CurrentMode);

                game.Press(Keys.Enter);
                game.Frames(5);
                Assert.Equal(Game1.Mode.Main_Menu, game.CurrentMode);
                Assert.False(game.Field<HighScores>("highScores").loadMoreScores);
            }
        }
    }
}
