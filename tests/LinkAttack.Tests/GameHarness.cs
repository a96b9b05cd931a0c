using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LinkPop;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace LinkAttack.Tests
{
    // The real Game1, stepped frame by frame at 60 frames a second, with the keyboard pressed by the test.
    public class TestGame : Game1
    {
        // the keys held down, as MonoGame's platform keeps them for the game it made last
        static List<Keys> keys
        {
            // Reads a private MonoGame field. If MonoGame renames it, GetField gives null and this
            // throws NullReferenceException.
            get { return (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }
        TimeSpan total;
        public readonly string DataFolder;

        public TestGame(string dataFolder = null)
        {
            // Each game gets a new temp folder unless one is passed. Passing an earlier game's
            // folder reads back what that game saved.
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("linkattack").FullName;
            // Set before the first frame, so the game saves under DataFolder/LinkAttack, where the
            // tests look for its files.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            // general, the Guide and the held keys are static and outlive a game, so each test
            // resets them here.
            general.generalDevice = null;
            general.controllerInUse = general.player1 = general.player2 = PlayerIndex.One;
            general.unlockedLevels = general.unlockedBombLevels = general.unlockedLineLevels = general.unlockedNumberLevels = -1;
            general.audioEnabled = general.displayBackground = true;
            Guide.SimulateTrialMode = true;
            keys.Clear();
            // The Console field, initialised before this body runs, hides System.Console, hence
            // the full name.
            System.Console.SetOut(Console);
            VirtualControllers.Attach();
            // Lets MonoGame initialise and load the game; Frames then calls Update and Draw
            // directly.
            RunOneFrame();
        }

        // MonoGame shuts its sound system down with a game and would not start it again for the next one
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            FieldInfo state = typeof(SoundEffect).GetField("_systemState", BindingFlags.NonPublic | BindingFlags.Static);
            // Enum.ToObject because the field's enum type is not public; 0 is its zero value.
            state.SetValue(null, Enum.ToObject(state.FieldType, 0));
        }

        public void Frames(int count, bool draw = false)
        {
            for (int i = 0; i < count; i++)
            {
                // 10,000,000 / 60 truncates to 166,666 ticks, so 60 frames come to 9,999,960
                // ticks, just under a second.
                TimeSpan elapsed = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
                total += elapsed;
                GameTime gameTime = new GameTime(total, elapsed);
                Update(gameTime);
                // Draws only the last frame unless asked, so long waits mostly run Update alone.
                if (draw || i == count - 1)
                    Draw(gameTime);
            }
        }

        public void Seconds(float seconds)
        {
            // Truncates: 2.5 s is 150 frames, and anything under 1/60 s runs no frame at all.
            Frames((int)(seconds * 60));
        }

        // held for a quarter of a second, as a player would
        public void Press(params Keys[] presses)
        {
            foreach (Keys key in presses)
                Hold(key, 15);
        }

        // the screens read the keys every 0.1 s: a tap is read once, and is gone before the next screen reads it
        // (where a key still held would go on to act there, as an Escape held closes the pause menu it opened)
        public void Tap(params Keys[] taps)
        {
            foreach (Keys key in taps)
                Hold(key, 7);
        }

        public void Pause()
        {
            Tap(Keys.Escape);
        }

        public void Hold(Keys key, int frames)
        {
            keys.Add(key);
            Frames(frames);
            keys.Remove(key);
            // The 15 frames released let the screen see the key go up, so Press(Keys.Down,
            // Keys.Down) counts as two moves.
            Frames(15);
        }

        // what the game printed (the Guide's message boxes print theirs)
        public readonly StringWriter Console = new StringWriter();

        public Mode CurrentMode
        {
            get { return Get<Mode>(this, "currentMode"); }
        }

        public T Field<T>(string name)
        {
            return Get<T>(this, name);
        }

        public static T Get<T>(object target, string name)
        {
            // Walks up from the runtime type with DeclaredOnly, so private fields of base classes
            // are found. The nearest declaring type wins when names repeat.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        // from the main menu into a mode of the first column, at a level of its level select, past the quote and READY
        public T Play<T>(string field, int menuItem, int level = 2) where T : PuzzleLink
        {
            // menuItem counts Downs from the top of the first column; level counts from 1, so
            // level 2 is one Down.
            for (int i = 0; i < menuItem; i++)
                Press(Keys.Down);
            Press(Keys.Z);
            for (int i = 1; i < level; i++)
                Press(Keys.Down);
            Press(Keys.Z);
            // Some modes show their instructions first, and Enter passes them.
            if (CurrentMode == Mode.Instructions)
                Press(Keys.Enter);
            T puzzle = Field<T>(field);
            if (puzzle.isLevelStartQuote)
                Press(Keys.Z);
            // 2.5 s covers READY before the grid is laid out.
            Seconds(2.5f);
            puzzle.blockAddAt = 1000; // no line comes on the timer while the test lays out the grid
            return puzzle;
        }

        // a grid laid out row by row from the top (the player fires up from below): B blue, R red, G green,
        // W white, L a bomb, C concrete, 1 to 6 a die, . empty
        public static void SetGrid(PuzzleLink puzzle, PuzzleBlock[,] grid, params string[] rows)
        {
            // The grid is indexed [column, row], so character i of row j goes to grid[i, j]. Rows
            // not given stay empty.
            Array.Clear(grid);
            // The player goes back to column 0 with no connector colour, so FireAcross starts from
            // the left edge.
            typeof(PuzzleLink).GetField("playerPosition", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(puzzle, 0);
            typeof(PuzzleLink).GetField("currentConnectorColour", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(puzzle, null);
            for (int j = 0; j < rows.Length; j++)
            {
                for (int i = 0; i < rows[j].Length; i++)
                {
                    char c = rows[j][i];
                    if (c == '.')
                        continue;
                    // Any letter not listed, C included, is blue. Concrete is marked by
                    // isConcrete, not by colour.
                    Color colour = c == 'R' ? Color.Red : c == 'G' ? Color.Green : c == 'W' ? Color.White : c == 'L' ? Color.LightGray : char.IsDigit(c) ? Color.Ivory : Color.Blue;
                    grid[i, j] = new PuzzleBlock(puzzle.concreteTex, false, colour, Declared<SpriteFont>(puzzle, "fontForBombTimer"), Declared<Texture2D>(puzzle, "diceTex"), puzzle.concreteTex);
                    grid[i, j].bomb = c == 'L';
                    // Every block gets 3; tests that need another timer set it after.
                    grid[i, j].timeTillExplosion = 3;
                    grid[i, j].isConcrete = c == 'C';
                    grid[i, j].numberBlock = char.IsDigit(c);
                    grid[i, j].number = char.IsDigit(c) ? c - '0' : 0;
                }
            }
        }

        // a field as PuzzleLink itself declares it, where a mode has one of the same name
        public static T Declared<T>(PuzzleLink puzzle, string name)
        {
            return (T)typeof(PuzzleLink).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(puzzle);
        }

        // fires a connector under each column, left to right, from where the player stands at the start
        public void FireAcross(int columns)
        {
            for (int i = 0; i < columns; i++)
                Press(Keys.Z, Keys.Right);
        }

        public static bool AnyParticles(ParticleSystem particles)
        {
            return Array.Exists(Get<Particle[]>(particles, "particles"), p => p.Active);
        }

        // from the intro, through the Start screen and the loading, to the main menu
        public void StartToMainMenu()
        {
            Seconds(5.5f);
            Press(Keys.Enter);
            // Allows at most 60 frames (one second) for the menu and the score loading to finish.
            for (int i = 0; i < 60 && (CurrentMode != Mode.Main_Menu || Field<HighScores>("highScores").loadMoreScores); i++)
                Frames(1);
            Assert.Equal(Mode.Main_Menu, CurrentMode);
        }
    }

    /// <summary>
    /// The game tests share static state and the console's output, so they must run one at a time.
    /// </summary>
    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection
    {
    }
}
