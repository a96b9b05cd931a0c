/*
 * Plays Stage Attack from the main menu with the last level's last stage marked complete, then
 * checks that the ending, the credits, the high scores and the main menu follow in that order.
 * Trial mode is turned off after Play, because in trial the purchase screen follows any level past
 * two.
 */
using LinkPop;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace LinkAttack.Tests
{
    [Collection("Game")]
    public class EndingTests
    {
        [Fact]
        public void StageAttacksLastLevelLeadsToTheEndingInSmokeThenTheCreditsAndTheHighScores()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                PuzzleLink puzzle = game.Play<PuzzleLink>("puzzleLink", 0);
                Guide.SimulateTrialMode = false;
                // Level six, stage six, marked complete: after four seconds Z moves on, and from
                // here it leads to the ending and not to a next level.
                puzzle.level = 6;
                puzzle.stage = 6;
                puzzle.isLevelComplete = true;
                game.Seconds(4);
                game.Press(Keys.Z);
                Assert.Equal(Game1.Mode.Ending, game.CurrentMode);

                Ending ending = game.Field<Ending>("ending");
                game.Seconds(15); // the general falls in smoke
                Assert.True(TestGame.AnyParticles(TestGame.Get<ExplosionSmokeParticleSystem>(ending, "smoke")));
                game.Press(Keys.X); // skip
                game.Seconds(1.5f);
                game.Press(Keys.Z);
                Assert.Equal(Game1.Mode.Credits, game.CurrentMode);
                // A tap, so that a Z still held after the credits does not also act on the high
                // score screen.
                game.Tap(Keys.Z);
                Assert.Equal(Game1.Mode.High_Score, game.CurrentMode);
                game.Press(Keys.X);
                Assert.Equal(Game1.Mode.Main_Menu, game.CurrentMode);
            }
        }
    }
}
