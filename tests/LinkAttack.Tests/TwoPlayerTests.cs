/*
 * Plays the two-player mode from the keyboard. A shared helper walks the menus into a match. The
 * tests then check that each player's keys act only on their own grid, that combos queue
 * punishments for the opponent, and that overfilling one grid gives the match to the other player.
 */
using System.Linq;
using System.Reflection;
using LinkPop;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace LinkAttack.Tests
{
    [Collection("Game")]
    public class TwoPlayerTests
    {
        /// <summary>
        /// Five Downs and Z pick the entry that opens player select, and Enter confirms it.
        /// blockAddAt is overwritten only after the 2.5-second wait, so the test's value stays in
        /// force from there on.
        /// </summary>
        static TwoPlayer StartTwoPlayer(TestGame game)
        {
            game.StartToMainMenu();
            for (int i = 0; i < 5; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Z);
            Assert.Equal(Game1.Mode.Player_Select, game.CurrentMode);
            game.Press(Keys.Enter);
            Assert.Equal(Game1.Mode.Two_Player, game.CurrentMode);
            TwoPlayer twoPlayer = game.Field<TwoPlayer>("twoPlayer");
            game.Seconds(2.5f);
            twoPlayer.blockAddAt = 1000;
            return twoPlayer;
        }

        [Fact]
        public void EachPlayerPlaysTheirOwnGridAndAComboSendsPunishmentsToTheOther()
        {
            using (TestGame game = new TestGame())
            {
                TwoPlayer twoPlayer = StartTwoPlayer(game);
                // Two P presses and one O must leave player two's cursor at position 1.
                game.Press(Keys.P, Keys.P, Keys.O);
                Assert.Equal(1, TestGame.Get<int>(twoPlayer, "playerPosition2"));
                game.Press(Keys.A);
                // A puts a connector on player two's grid only, and S then removes it.
                Assert.Contains(twoPlayer.grid2.Cast<PuzzleBlock>(), b => b != null && b.isConnector);
                Assert.DoesNotContain(twoPlayer.grid.Cast<PuzzleBlock>(), b => b != null && b.isConnector);
                game.Press(Keys.S);
                Assert.DoesNotContain(twoPlayer.grid2.Cast<PuzzleBlock>(), b => b != null && b.isConnector);

                // player one's combo (see the Stage Attack combo) punishes player two
                TestGame.SetGrid(twoPlayer, twoPlayer.grid, "RRR......", "BBR......", "BRB......");
                game.FireAcross(3);
                game.Seconds(2);
                Assert.NotEmpty(twoPlayer.punishments2);

                // a combo of six sends five blocks' worth: a three and a two, either way
                twoPlayer.punishments.Clear();
                twoPlayer.punishments2.Clear();
                typeof(PuzzleLink).GetField("multiplier", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(twoPlayer, 6);
                twoPlayer.multiplierPlayerTwo = 6;
                game.Frames(2);
                Assert.Equal(new[] { 3, 2 }, twoPlayer.punishments2);
                Assert.Equal(new[] { 3, 2 }, twoPlayer.punishments);
            }
        }

        [Fact]
        public void TheWinnerIsThePlayerWhoseBlocksStayedOnTheGrid()
        {
            using (TestGame game = new TestGame())
            {
                TwoPlayer twoPlayer = StartTwoPlayer(game);
                TestGame.SetGrid(twoPlayer, twoPlayer.grid2, Enumerable.Repeat("BRBRBRBRB", 10).ToArray());
                game.Press(Keys.D); // player two adds a line past the top of their grid
                Assert.True(twoPlayer.isGameOver);
                Assert.Equal("Player 1 WINS", twoPlayer.GameOverText);
            }
        }
    }
}
