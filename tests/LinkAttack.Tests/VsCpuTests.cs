/*
 * Plays the versus-computer mode. A helper picks the menu entry that starts it directly. One test
 * watches the computer move and fire on its own grid with a single controller present, and another
 * leaves the match untouched until someone loses. The shared Game collection keeps these tests
 * from running in parallel, which matters because one of them edits MonoGame's static gamepad
 * table.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using LinkPop;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace LinkAttack.Tests
{
    [Collection("Game")]
    public class VsCpuTests
    {
        static VsCPU StartVsCpu(TestGame game)
        {
            game.StartToMainMenu();
            for (int i = 0; i < 6; i++)
                game.Press(Keys.Down);
            game.Press(Keys.Z);
            Assert.Equal(Game1.Mode.Vs_CPU, game.CurrentMode);
            return game.Field<VsCPU>("vsCpu");
        }

        [Fact]
        public void TheComputerMovesAndFiresConnectorsOnItsOwnGrid()
        {
            using (TestGame game = new TestGame())
            {
                VsCPU vsCpu = StartVsCpu(game);

                // one controller is enough against the computer: the second is unplugged, as MonoGame keeps it
                IDictionary pads = (IDictionary)typeof(GamePad).GetField("Gamepads", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                object padTwo = pads[1];
                pads.Remove(1);
                bool moved = false, fired = false;
                try
                {
                    for (int second = 0; second < 30 && !(moved && fired); second++)
                    {
                        game.Seconds(1);
                        moved |= TestGame.Get<int>(vsCpu, "playerPosition2") != 0;
                        // A positive score also counts as firing, since a fired connector may
                        // already be gone from the grid when it is sampled.
                        fired |= vsCpu.grid2.Cast<PuzzleBlock>().Any(b => b != null && b.isConnector) || vsCpu.scoreTotalPlayerTwo > 0;
                    }
                    // The game must not have paused itself while the second pad was absent.
                    Assert.False(vsCpu.pause.show);
                }
                finally
                {
                    pads[1] = padTwo;
                }
                Assert.True(moved && fired);
                Assert.DoesNotContain(vsCpu.grid.Cast<PuzzleBlock>(), b => b != null && b.isConnector);

                game.Pause();
                game.Press(Keys.Down, Keys.Z); // Menu
                Assert.Equal(Game1.Mode.Main_Menu, game.CurrentMode);
            }
        }

        // the computer's search once ran off its grid where a column stood two shorter than the next
        [Fact]
        public void LeftAloneTheGameEndsWithAWinner()
        {
            using (TestGame game = new TestGame())
            {
                VsCPU vsCpu = StartVsCpu(game);
                for (int second = 0; second < 300 && !vsCpu.isGameOver; second++)
                    game.Seconds(1);
                Assert.True(vsCpu.isGameOver);
                Assert.Contains(vsCpu.causedGameOver, new[] { 1, 2 });
            }
        }
    }
}
