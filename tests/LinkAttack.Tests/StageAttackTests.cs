/*
 * Plays Stage Attack, the first main-menu item, as a real game through the harness. The grid is a
 * PuzzleBlock array indexed [column, row], and Blocks and Connectors count its filled cells by
 * isConnector, so a test can see what a volley removed. Most tests reach a level through Play, lay
 * out a grid with SetGrid, and fire with FireAcross or Press. They then read fields by reflection:
 * player position, multiplier, score, lines served and the pad's vibration.
 */
using System;
using System.Linq;
using System.Threading;
using LinkPop;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace LinkAttack.Tests
{
    [Collection("Game")]
    public class StageAttackTests
    {
        /// <summary>
        /// Cast walks every cell of the 2D array; null cells are empty and are not counted.
        /// </summary>
        static int Blocks(PuzzleBlock[,] grid)
        {
            return grid.Cast<PuzzleBlock>().Count(b => b != null && !b.isConnector);
        }

        static int Connectors(PuzzleBlock[,] grid)
        {
            return grid.Cast<PuzzleBlock>().Count(b => b != null && b.isConnector);
        }

        [Fact]
        public void TrialLevelSelectOffersTwoLevelsAndLevelOneShowsTheInstructionsThenTheQuoteAndReadyGo()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                // Z on the first item opens the level select.
                game.Press(Keys.Z);
                Assert.Equal(Game1.Mode.Level_Select, game.CurrentMode);
                LevelSelect levelSelect = game.Field<LevelSelect>("levelSelect");
                // In trial only two levels are offered, so a second Down goes from index 1 back to
                // 0.
                game.Press(Keys.Down);
                Assert.Equal(1, TestGame.Get<int>(levelSelect, "selectedItem"));
                game.Press(Keys.Down);
                Assert.Equal(0, TestGame.Get<int>(levelSelect, "selectedItem"));

                // A tap, so that Z is no longer held when the instructions open.
                game.Tap(Keys.Z);
                Assert.Equal(Game1.Mode.Instructions, game.CurrentMode);
                // Enter leaves the instructions for the game, where level one shows its quote
                // first.
                game.Tap(Keys.Enter);
                Assert.Equal(Game1.Mode.Stage_Attack, game.CurrentMode);
                PuzzleLink puzzle = game.Field<PuzzleLink>("puzzleLink");
                Assert.Equal(1, puzzle.level);
                Assert.True(puzzle.isLevelStartQuote);

                game.Tap(Keys.Z);
                Assert.False(puzzle.isLevelStartQuote);
                Assert.True(TestGame.Get<bool>(puzzle, "isLevelStart")); // READY, then GO
                // 2.5 seconds covers READY and GO; Play waits the same time.
                game.Seconds(2.5f);
                Assert.False(TestGame.Get<bool>(puzzle, "isLevelStart"));
                // Two steps right and one step left leave the player at column 1.
                game.Press(Keys.Right, Keys.Right, Keys.Left);
                Assert.Equal(1, TestGame.Get<int>(puzzle, "playerPosition"));
            }
        }

        [Fact]
        public void ConnectorsLinkTwoOrMoreGroupsOfTheirColourAndBreakConcrete()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                PuzzleLink puzzle = game.Play<PuzzleLink>("puzzleLink", 0);

                // one group only: the connectors stay, nothing goes; X takes the connectors away
                TestGame.SetGrid(puzzle, puzzle.grid, "BB.......");
                // The two blues make a single group, so the connectors join it to nothing.
                game.FireAcross(2);
                game.Seconds(1);
                Assert.Equal(2, Blocks(puzzle.grid));
                Assert.Equal(2, Connectors(puzzle.grid));
                Assert.Equal(0, puzzle.score);
                // X takes the connectors back.
                game.Press(Keys.X);
                Assert.Equal(0, Connectors(puzzle.grid));

                // fired at concrete first, nothing happens
                TestGame.SetGrid(puzzle, puzzle.grid, "C........");
                // Fired at concrete, no connector is placed.
                game.Press(Keys.Z);
                Assert.Equal(0, Connectors(puzzle.grid));

                // two groups linked vanish and score; concrete beside a connector breaks into a plain block, in smoke
                TestGame.SetGrid(puzzle, puzzle.grid, "BRB......", "...C.....");
                game.FireAcross(3);
                Assert.True(TestGame.AnyParticles(TestGame.Declared<ExplosionSmokeParticleSystem>(puzzle, "smoke")));
                game.Seconds(1);
                // Two blocks remain: the red, and the concrete now turned into a plain block.
                Assert.Equal(2, Blocks(puzzle.grid));
                Assert.DoesNotContain(puzzle.grid.Cast<PuzzleBlock>(), b => b != null && b.isConcrete);
                Assert.True(puzzle.score > 0);
            }
        }

        [Fact]
        public void ABlockDroppingOntoItsColourMakesACombo()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                PuzzleLink puzzle = game.Play<PuzzleLink>("puzzleLink", 0);
                // linking the blues drops the red under the middle one onto the red above it
                TestGame.SetGrid(puzzle, puzzle.grid, "RRR......", "BBR......", "BRB......");
                // FireAcross fires under columns 0 and 1, and the seven-frame Hold fires the third
                // connector under column 2.
                game.FireAcross(2);
                game.Hold(Keys.Z, 7);
                int multiplier = 1;
                // Reads the multiplier every frame for 120 frames, two seconds, and keeps the
                // highest value seen.
                for (int frame = 0; frame < 120; frame++)
                {
                    game.Frames(1);
                    multiplier = Math.Max(multiplier, TestGame.Declared<int>(puzzle, "multiplier"));
                }
                Assert.Equal(0, Blocks(puzzle.grid)); // the reds went in the combo
                // 2 means one combo on top of the first link.
                Assert.Equal(2, multiplier);
            }
        }

        [Fact]
        public void LinesComeOnCAndOnTheTimerAndPastTheTopEndTheGameWithRestart()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                PuzzleLink puzzle = game.Play<PuzzleLink>("puzzleLink", 0);
                int served = puzzle.linesServed;
                game.Press(Keys.C);
                Assert.Equal(served + 1, puzzle.linesServed);
                // With a line every half second, the 1.1 seconds add two or three lines to the one
                // from C, so 3 to 4 in all.
                puzzle.blockAddAt = 0.5f;
                game.Seconds(1.1f);
                Assert.InRange(puzzle.linesServed - served, 3, 4);

                puzzle.blockAddAt = 1000;
                // Ten full rows leave no room, so the line from C pushes past the top.
                TestGame.SetGrid(puzzle, puzzle.grid, Enumerable.Repeat("BRBRBRBRB", 10).ToArray());
                game.Press(Keys.C);
                Assert.True(puzzle.isGameOver);
                Thread.Sleep(2100); // Restart waits two seconds of the clock
                // Z chooses Restart, which brings back level two with its four starting lines.
                game.Press(Keys.Z);
                Assert.False(puzzle.isGameOver);
                Assert.Equal(2, puzzle.level);
                Assert.Equal(4, puzzle.currentLines());
            }
        }

        [Fact]
        public void WhiteBlocksComeAtTheStagesLineCountAndLinkedEndTheStage()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                PuzzleLink puzzle = game.Play<PuzzleLink>("puzzleLink", 0);
                puzzle.linesServed = 20; // stage one's white blocks come with the twentieth line
                game.Press(Keys.C);
                // The white blocks sit at columns 2 and 6 of the new top row.
                Assert.Equal(Color.White, puzzle.grid[2, 0].colour);
                Assert.Equal(Color.White, puzzle.grid[6, 0].colour);

                // A full red row, then white, red, white below it. Linking the two whites ends the
                // stage.
                TestGame.SetGrid(puzzle, puzzle.grid, "RRRRRRRRR", "WRW......");
                game.FireAcross(3);
                Assert.True(puzzle.isLevelComplete);
                // Four seconds later the stage is fully complete, and Z moves on to stage two.
                game.Seconds(4);
                Assert.True(puzzle.isLevelFullyComplete);
                game.Press(Keys.Z);
                Assert.Equal(2, puzzle.stage);
                Assert.False(puzzle.isLevelComplete);
            }
        }

        [Fact]
        public void PauseMenuReturnsToTheGameAndTurnsTheMusicOff()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                PuzzleLink puzzle = game.Play<PuzzleLink>("puzzleLink", 0);
                // Pause taps Escape, so that a held Escape does not close the menu it just opened.
                game.Pause();
                Assert.True(puzzle.pause.show);
                game.Press(Keys.Z); // Return To Game
                Assert.False(puzzle.pause.show);

                game.Pause();
                // Down twice and Z turn the music off; cue 0's volume drops to 0.
                game.Press(Keys.Down, Keys.Down, Keys.Z); // Music
                Assert.False(general.audioEnabled);
                Assert.Equal(0, puzzle.sound.getCue(0).GetVariable("volume"));
            }
        }

        [Fact]
        public void InTrialPastLevelTwoComesThePurchaseScreen()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                PuzzleLink puzzle = game.Play<PuzzleLink>("puzzleLink", 0);
                // Level three is past trial's two levels, so one frame brings up the purchase
                // screen.
                puzzle.level = 3;
                game.Frames(1);
                Assert.Equal(Game1.Mode.Purchase, game.CurrentMode);
                game.Press(Keys.X);
                Assert.Equal(Game1.Mode.Main_Menu, game.CurrentMode);
            }
        }

        [Fact]
        public void ThePadVibratesWhileBlocksAreInTheTopRowsAndStopsAfter()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                PuzzleLink puzzle = game.Play<PuzzleLink>("puzzleLink", 0);
                Assert.Equal(Vector2.Zero, VirtualControllers.Vibration(PlayerIndex.One));
                // Nine full rows put 0.5 on the pad's first motor within two frames.
                TestGame.SetGrid(puzzle, puzzle.grid, Enumerable.Repeat("BRBRBRBRB", 9).ToArray());
                game.Frames(2);
                Assert.Equal(0.5f, VirtualControllers.Vibration(PlayerIndex.One).X, 2);
                // With one row left, the vibration stops within half a second.
                TestGame.SetGrid(puzzle, puzzle.grid, "BRBRBRBRB");
                game.Seconds(0.5f);
                Assert.Equal(Vector2.Zero, VirtualControllers.Vibration(PlayerIndex.One));
                // Ten full rows put both motors at full.
                TestGame.SetGrid(puzzle, puzzle.grid, Enumerable.Repeat("BRBRBRBRB", 10).ToArray());
                game.Frames(2);
                Assert.Equal(new Vector2(1, 1), VirtualControllers.Vibration(PlayerIndex.One));
            }
        }
    }
}
