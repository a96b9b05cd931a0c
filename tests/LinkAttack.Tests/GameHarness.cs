using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using LinkPop;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace LinkAttack.Tests
{
    // The real Game1, stepped frame by frame at 60 frames a second, with the keyboard pressed by the test.
    public class TestGame : Game1
    {
        static readonly List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        TimeSpan total;
        public readonly string DataFolder;

        public TestGame(string dataFolder = null)
        {
            DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("linkattack").FullName;
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
            general.generalDevice = null;
            general.controllerInUse = general.player1 = general.player2 = PlayerIndex.One;
            general.unlockedLevels = general.unlockedBombLevels = general.unlockedLineLevels = general.unlockedNumberLevels = -1;
            general.audioEnabled = general.displayBackground = true;
            Guide.SimulateTrialMode = true;
            keys.Clear();
            VirtualControllers.Attach();
            RunOneFrame();
        }

        public void Frames(int count, bool draw = false)
        {
            for (int i = 0; i < count; i++)
            {
                TimeSpan elapsed = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);
                total += elapsed;
                GameTime gameTime = new GameTime(total, elapsed);
                Update(gameTime);
                if (draw || i == count - 1)
                    Draw(gameTime);
            }
        }

        public void Seconds(float seconds)
        {
            Frames((int)(seconds * 60));
        }

        // held for a quarter of a second, as a player would
        public void Press(params Keys[] presses)
        {
            foreach (Keys key in presses)
            {
                keys.Add(key);
                Frames(15);
                keys.Remove(key);
                Frames(15);
            }
        }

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
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        // from the intro, through the Start screen and the loading, to the main menu
        public void StartToMainMenu()
        {
            Seconds(5.5f);
            Press(Keys.Enter);
            for (int i = 0; i < 60 && (CurrentMode != Mode.Main_Menu || Field<HighScores>("highScores").loadMoreScores); i++)
                Frames(1);
        }
    }

    [CollectionDefinition("Game", DisableParallelization = true)]
    public class GameCollection
    {
    }
}
