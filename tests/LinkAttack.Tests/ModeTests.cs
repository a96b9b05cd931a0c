/*
 * Plays the first-column modes other than Stage Attack: Line Attack, Bomb Attack, Dice Attack and
 * Endless. Each is reached through TestGame.Play or the menu, then fields are set and grids laid
 * out so the mode stands just short of an event. One frame or key press then shows the event: a
 * stage won, a bomb exploding or disarmed, dice paying or losing chips, new colours and a faster
 * pace. Where a stage completes, three seconds and Z move the game to the next level, and the
 * matching unlocked-level count is checked.
 */
using System.Collections.Generic;
using System.Linq;
using LinkPop;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace LinkAttack.Tests
{
    [Collection("Game")]
    public class ModeTests
    {
        [Fact]
        public void LineAttackIsWonOnceTheLinesAreClearedBelowTheClearLineAndItsFourthStageUnlocksALevel()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                // Menu item 1 is Line Attack, entered at level two by Play's default.
                LineAttack lineAttack = game.Play<LineAttack>("lineAttack", 1);
                Assert.Equal(Game1.Mode.Line_Attack, game.CurrentMode);
                // Stage four, so that winning it unlocks a level, as checked at the end.
                lineAttack.stage = 4;
                TestGame.SetGrid(lineAttack, lineAttack.grid, "RBR......", "BRB......");
                lineAttack.linesServed = 11; // one past stage one's clear line of ten, with two lines still up
                game.Frames(1);
                Assert.False(lineAttack.isLevelComplete);
                // Two more lines served, with the same two rows still up, win the stage on the
                // next frame.
                lineAttack.linesServed = 13;
                game.Frames(1);
                Assert.True(lineAttack.isLevelComplete);

                game.Seconds(3);
                game.Press(Keys.Z);
                // Level two's fourth stage done: the level goes to 3, the stage returns to 1, and
                // unlockedLineLevels becomes 3.
                Assert.Equal(3, lineAttack.level);
                Assert.Equal(1, lineAttack.stage);
                Assert.Equal(3, general.unlockedLineLevels);
            }
        }

        // the sixth level's fourth stage unlocks a seventh level, past the level select's Level Six
        [Fact]
        public void LineAttacksLevelSelectWithSevenLevelsUnlockedStaysOnItsSix()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                // Trial is turned off, because the trial level select offers only two levels.
                Guide.SimulateTrialMode = false;
                general.unlockedLineLevels = 7;
                game.Press(Keys.Down, Keys.Z);
                LevelSelect levelSelect = game.Field<LevelSelect>("levelSelect");
                // Up from the first item goes to the last, index 5 or Level Six, even with seven
                // levels unlocked, and Down returns to index 0.
                game.Press(Keys.Up);
                Assert.Equal(5, TestGame.Get<int>(levelSelect, "selectedItem"));
                game.Press(Keys.Down);
                Assert.Equal(0, TestGame.Get<int>(levelSelect, "selectedItem"));
            }
        }

        [Fact]
        public void BombsCountDownWithEachLineAndExplodeCostingALifeUntilTheLastEndsTheGame()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                // Menu item 2 is Bomb Attack, at level two.
                BombAttack bombAttack = game.Play<BombAttack>("bombAttack", 2);
                Assert.Equal(Game1.Mode.bomb_Attack, game.CurrentMode);
                Assert.Equal(3, TestGame.Get<int>(bombAttack, "lives"));
                TestGame.SetGrid(bombAttack, bombAttack.grid, "RL.......");
                // A red at column 0 and a bomb at column 1 of the top row, with the bomb's count
                // set to 1.
                bombAttack.grid[1, 0].timeTillExplosion = 1;
                // C serves a line. The bomb is now one row further along, at [1,1], and its count
                // has dropped from 1 to 0 without costing a life.
                game.Press(Keys.C);
                Assert.Equal(0, bombAttack.grid[1, 1].timeTillExplosion);
                Assert.Equal(3, TestGame.Get<int>(bombAttack, "lives"));
                // The next line takes the count below zero: explosion particles appear and lives
                // fall from 3 to 2.
                game.Press(Keys.C);
                Assert.True(TestGame.AnyParticles(TestGame.Declared<ExplosionParticleSystem>(bombAttack, "explosion")));
                Assert.Equal(2, TestGame.Get<int>(bombAttack, "lives"));

                // One life left, so the next explosion ends the game.
                typeof(BombAttack).GetField("lives", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(bombAttack, 1);
                TestGame.SetGrid(bombAttack, bombAttack.grid, "L........");
                bombAttack.grid[0, 0].timeTillExplosion = 0;
                game.Press(Keys.C);
                Assert.True(bombAttack.isGameOver);
            }
        }

        [Fact]
        public void LinkingBombsDisarmsThemInSmokeAndTheStagesBombsDisarmedUnlockALevel()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                BombAttack bombAttack = game.Play<BombAttack>("bombAttack", 2);
                bombAttack.stage = 4;
                // Eight bombs are already counted, so the two in the grid bring the total to ten.
                typeof(BombAttack).GetField("bombsDisarmed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(bombAttack, 8);
                // Two bombs either side of a red. Three connectors link the two bombs.
                TestGame.SetGrid(bombAttack, bombAttack.grid, "LRL......");
                game.FireAcross(3);
                Assert.Equal(10, TestGame.Get<int>(bombAttack, "bombsDisarmed")); // all of stage four's
                Assert.True(TestGame.AnyParticles(TestGame.Declared<ExplosionSmokeParticleSystem>(bombAttack, "smoke")));
                Assert.True(bombAttack.isLevelComplete);

                game.Seconds(3);
                game.Press(Keys.Z);
                Assert.Equal(3, bombAttack.level);
                Assert.Equal(3, general.unlockedBombLevels);
            }
        }

        [Fact]
        public void LinkedDiceRollForChipsThatFallAndTheChipsNeededUnlockALevel()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                // Menu item 3 is Dice Attack, at level two.
                NumberAttack numberAttack = game.Play<NumberAttack>("numberAttack", 3);
                Assert.Equal(Game1.Mode.Dice_Attack, game.CurrentMode);
                numberAttack.stage = 6;
                numberAttack.diceChips = 340; // level two's sixth stage needs 350
                TestGame.SetGrid(numberAttack, numberAttack.grid, "3R4......"); // seven wins 25 chips
                // Connectors go under the 3 and the red. The Tap then fires the third, under the
                // 4, from column 2, where FireAcross left the player.
                game.FireAcross(2);
                game.Tap(Keys.Z);
                // 340 + 25 = 365, which passes the 350 needed, and the 25 chips won appear.
                Assert.Equal(365, numberAttack.diceChips);
                Assert.Equal(25, numberAttack.chips.Count);
                // Chip heights are read before and after ten frames: none moves up, and at least
                // one moves down the screen, its y grown.
                List<float> before = numberAttack.chips.ConvertAll(ChipY);
                game.Frames(10);
                Assert.All(numberAttack.chips.Select(ChipY).Zip(before), y => Assert.True(y.First >= y.Second));
                Assert.Contains(numberAttack.chips, c => ChipY(c) > before[numberAttack.chips.IndexOf(c)]);
                Assert.True(numberAttack.isLevelComplete);

                game.Seconds(3);
                game.Press(Keys.Z);
                Assert.Equal(3, numberAttack.level);
                // The next level starts again from zero chips.
                Assert.Equal(0, numberAttack.diceChips);
                Assert.Equal(3, general.unlockedNumberLevels);
            }
        }

        [Fact]
        public void DiceLostBelowNoChipsAreBustAndTheLostChipsRise()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                NumberAttack numberAttack = game.Play<NumberAttack>("numberAttack", 3);
                TestGame.SetGrid(numberAttack, numberAttack.grid, "1R1......"); // two loses 20 chips
                game.FireAcross(2);
                game.Tap(Keys.Z);
                // 0 − 20 = −20: below no chips, which counts as bust.
                Assert.Equal(-20, numberAttack.diceChips);
                List<float> before = numberAttack.chips.ConvertAll(ChipY);
                game.Frames(10);
                // Here no chip's y grows, because the lost chips rise.
                Assert.All(numberAttack.chips.Select(ChipY).Zip(before), y => Assert.True(y.First <= y.Second));
                Assert.True(numberAttack.isGameOver);
                Assert.Equal("Bust", numberAttack.GameOverText);
            }
        }

        /// <summary>
        /// Reads the chip's private position field by reflection.
        /// </summary>
        static float ChipY(PokerChip chip)
        {
            return TestGame.Get<Vector2>(chip, "position").Y;
        }

        [Fact]
        public void EndlessInTrialShowsThePurchaseScreen()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                // The fifth item of the first column is Endless. In trial it opens the purchase
                // screen, which keeps Endless as the mode to start.
                game.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Z);
                Assert.Equal(Game1.Mode.Purchase, game.CurrentMode);
                Assert.Equal(Game1.Mode.Endless, game.Field<PurchaseScreen>("purchase").startMode);
            }
        }

        [Fact]
        public void EndlessWithTheGameBoughtAddsColoursAndSpeedsUpAsLinesAreServed()
        {
            using (TestGame game = new TestGame())
            {
                game.StartToMainMenu();
                Guide.SimulateTrialMode = false;
                game.Press(Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.Z);
                Assert.Equal(Game1.Mode.Endless, game.CurrentMode);
                Endless endless = game.Field<Endless>("endless");
                // One frame sets the starting pace before it is read.
                game.Frames(1);
                float startingPace = endless.blockAddAt;
                List<Color> colours = TestGame.Declared<List<Color>>(endless, "colours");
                Assert.DoesNotContain(Color.Yellow, colours);

                endless.linesServed = 89; // yellow comes at 90 lines, in the fifth stage of twenty lines
                game.Seconds(3);
                // After the next line is served, the test expects yellow in play, stage five, and
                // a smaller blockAddAt than at the start.
                game.Press(Keys.C);
                Assert.Contains(Color.Yellow, TestGame.Declared<List<Color>>(endless, "colours"));
                Assert.Equal(5, endless.stage);
                Assert.True(endless.blockAddAt < startingPace);
            }
        }
    }
}
