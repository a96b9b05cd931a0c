/*
 * Each test starts a game on a new temporary data folder, changes what the game saves, and
 * disposes it. A second game is then started on the same folder to check what it reads back. The
 * score test plays two short Stage Attack games and compares the saved table, best first. The
 * settings test checks unlocked levels, music and background, and a sign-in that is turned down.
 * The last test writes a broken scores file before the start, and checks that the game stops at
 * the Start screen and leaves the file as it was.
 */
using System.Collections.Generic;
using System.IO;
using LinkPop;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace LinkAttack.Tests
{
    [Collection("Game")]
    public class HighScoreTests
    {
        [Fact]
        public void FinishedGamesScoresAreSavedAndReadBackBestFirstAtTheNextStart()
        {
            string folder;
            int[] best;
            using (TestGame game = new TestGame())
            {
                folder = game.DataFolder;
                game.StartToMainMenu();
                // Both files exist after the first start, before any game has been played.
                Assert.True(File.Exists(Path.Combine(folder, "LinkAttack", "highScoresStage_Attack")));
                Assert.True(File.Exists(Path.Combine(folder, "LinkAttack", "settingsForPlayer1")));

                List<int> played = new List<int>();
                // Each grid splits the blues with a red. The second grid links three blues instead
                // of two, and the test expects it to score more.
                foreach (string blues in new[] { "BRB......", "BBRB....." })
                {
                    PuzzleLink puzzle = game.Play<PuzzleLink>("puzzleLink", 0);
                    TestGame.SetGrid(puzzle, puzzle.grid, blues);
                    // FireAcross starts at column zero, so the row's length without its trailing
                    // dots is the number of columns to fire under: 3, then 4.
                    game.FireAcross(blues.TrimEnd('.').Length);
                    game.Seconds(2);
                    played.Add(puzzle.score);
                    game.Pause();
                    // From the pause menu, Down and then Z choose Menu. This ends the game, and
                    // its score lands in the table checked below.
                    game.Press(Keys.Down, Keys.Z); // Menu
                    Assert.Equal(Game1.Mode.Main_Menu, game.CurrentMode);
                }
                Assert.True(played[0] > 0 && played[1] > played[0]);
                // Best first, so the larger second score leads.
                best = new[] { played[1], played[0] };
                Assert.Equal(best, Scores(game.Field<HighScores>("highScores")));
            }

            using (TestGame game = new TestGame(folder))
            {
                game.StartToMainMenu();
                HighScores highScores = game.Field<HighScores>("highScores");
                Assert.Equal(best, Scores(highScores));
                Assert.Equal(best[0], highScores.getHighScoreForMode(Game1.Mode.Stage_Attack));
                Assert.Equal(0, highScores.getHighScoreForMode(Game1.Mode.Dice_Attack));
            }
        }

        static int[] Scores(HighScores highScores)
        {
            // Table zero is Stage Attack's, as its top score matching getHighScoreForMode for
            // Stage_Attack confirms.
            List<Score> stageAttack = TestGame.Get<List<Score>[]>(highScores, "scoreTables")[0];
            return stageAttack.ConvertAll(s => s.score).ToArray();
        }
    
        [Fact]
        public void UnlockedLevelsMusicAndBackgroundComeBackAtTheNextStart()
        {
            string folder;
            using (TestGame game = new TestGame())
            {
                folder = game.DataFolder;
                game.StartToMainMenu();
                PuzzleLink puzzle = game.Play<PuzzleLink>("puzzleLink", 0, 1);
                // The last stage of level one is marked complete, so Z after three seconds goes on
                // to level two and unlocks it.
                puzzle.stage = 6;
                puzzle.isLevelComplete = true;
                game.Seconds(3);
                game.Press(Keys.Z); // on to level two, unlocked
                Assert.Equal(2, puzzle.level);
                game.Pause();
                // Down, Down, Z turns Music off, and one more Down, Z turns Background off. The
                // second game reads both back.
                game.Press(Keys.Down, Keys.Down, Keys.Z, Keys.Down, Keys.Z); // Music off, Background off
            }

            using (TestGame game = new TestGame(folder))
            {
                game.StartToMainMenu();
                Assert.Equal(2, general.unlockedLevels);
                Assert.False(general.audioEnabled);
                Assert.False(general.displayBackground);

                // a player who turns the sign-in down is not asked again at each try
                SignedInGamer[] signedIn = TestGame.Get<SignedInGamer[]>(Gamer.SignedInGamers, "gamers");
                // The list is cleared both before and after the SettingManager is made, so its
                // Update finds no gamer. A count still at zero after Update shows it did not sign
                // one in again.
                System.Array.Clear(signedIn);
                SettingManager settings = new SettingManager(game);
                System.Array.Clear(signedIn); // turned down
                settings.Update(0);
                Assert.Equal(0, Gamer.SignedInGamers.Count);
            }
        }
    
        [Fact]
        public void ADamagedScoresFileSendsThePlayerBackToTheStartScreenAndIsKept()
        {
            string folder = System.IO.Directory.CreateTempSubdirectory("linkattack").FullName;
            string scores = Path.Combine(folder, "LinkAttack", "highScoresStage_Attack");
            Directory.CreateDirectory(Path.GetDirectoryName(scores));
            // A scores file cut off in the middle of its XML.
            File.WriteAllText(scores, "<ArrayOfScore><Score><score>ten");
            using (TestGame game = new TestGame(folder))
            {
                // StartToMainMenu asserts that the main menu is reached, so its steps are repeated
                // here by hand.
                game.Seconds(5.5f);
                game.Press(Keys.Enter);
                game.Frames(5);
                Assert.Equal(Game1.Mode.Start, game.CurrentMode);
                Assert.True(game.Field<HighScores>("highScores").madLoadingError);
                // The damaged file is left exactly as it was written.
                Assert.Equal("<ArrayOfScore><Score><score>ten", File.ReadAllText(scores));
            }
        }
    }
}
