/*
 * Walks the two-column main menu by keyboard and checks the mode each choice leads to. The Guide's
 * message boxes are checked through the text they print to the harness's Console. Quitting is
 * checked through the game's _shouldExit field, read by reflection.
 */
using LinkPop;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace LinkAttack.Tests
{
    [Collection("Game")]
    public class MenuTests
    {
        [Fact]
        public void MainMenuMovesThroughBothColumnsToTheHighScoresAndBGoesBackToTheStartScreen()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                // Right moves to the second column, whose first item opens the high scores.
                game.Press(Keys.Right, Keys.Z);
                Assert.Equal(Game1.Mode.High_Score, game.CurrentMode);
                // The three moves come to one step right, so the table index checked is 1.
                game.Press(Keys.Right, Keys.Right, Keys.Left);
                Assert.Equal(1, TestGame.Get<int>(game.Field<HighScores>("highScores"), "currentTable"));
                game.Press(Keys.X);
                Assert.Equal(Game1.Mode.Main_Menu, game.CurrentMode);
                game.Press(Keys.X);
                Assert.Equal(Game1.Mode.Start, game.CurrentMode);
            }
        }

        [Fact]
        public void QuitAsksTheGuideThenInTrialShowsThePurchaseScreenWhereAEndsTheGame()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                // The fourth item of the second column is Quit. After the Guide's question, in
                // trial, the purchase screen comes first, and the game is not yet ending.
                game.Press(Keys.Right, Keys.Down, Keys.Down, Keys.Down, Keys.Z);
                Assert.Contains("Are you sure?", game.Console.ToString());
                Assert.Equal(Game1.Mode.Purchase, game.CurrentMode);
                Assert.False(TestGame.Get<bool>(game, "_shouldExit"));
                // Z on the purchase screen sets _shouldExit.
                game.Press(Keys.Z);
                Assert.True(TestGame.Get<bool>(game, "_shouldExit"));
            }
        }

        [Fact]
        public void PurchaseScreenAsksForALiveAccountOnYAndBGoesBack()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                // The third item of the second column opens the purchase screen.
                game.Press(Keys.Right, Keys.Down, Keys.Down, Keys.Z);
                Assert.Equal(Game1.Mode.Purchase, game.CurrentMode);
                // Y prints the Guide's account message, and the purchase screen stays open.
                game.Press(Keys.Y);
                Assert.Contains("Live Account Required", game.Console.ToString());
                Assert.Equal(Game1.Mode.Purchase, game.CurrentMode);
                game.Press(Keys.X);
                Assert.Equal(Game1.Mode.Main_Menu, game.CurrentMode);
            }
        }

        [Fact]
        public void InstructionSelectTurnsTheChosenModesPagesBackAndForthAndComesBack()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                game.Press(Keys.Right, Keys.Down, Keys.Z);
                Assert.Equal(Game1.Mode.Instruction_Select, game.CurrentMode);
                // Down chooses the second mode in the instruction select.
                game.Press(Keys.Down);
                game.Tap(Keys.Z); // a Z still held would turn the first page too
                Assert.Equal(Game1.Mode.Instructions, game.CurrentMode);
                InstructionScreen instructions = game.Field<InstructionScreen>("instructions");
                // Two pages forward and one back leave the page index at 1.
                game.Press(Keys.Right, Keys.Right, Keys.Left);
                Assert.Equal(1, TestGame.Get<int>(instructions, "currentScreen"));
                // A tap, so that an X still held does not also leave the instruction select for
                // the main menu.
                game.Tap(Keys.X);
                Assert.Equal(Game1.Mode.Instruction_Select, game.CurrentMode);

                game.Tap(Keys.Z);
                // Opened from the instruction select, finishing the pages with Enter goes back
                // there and not into a game.
                game.Tap(Keys.Enter); // done
                Assert.Equal(Game1.Mode.Instruction_Select, game.CurrentMode);
                game.Press(Keys.X);
                Assert.Equal(Game1.Mode.Main_Menu, game.CurrentMode);
            }
        }
    }
}
