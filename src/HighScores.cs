/*
 * Keeps a score table of up to ten entries, highest first, for each of five game modes, stores
 * each table as an XML file in a storage container, and shows one table at a time. Loading needs a
 * gamer signed in on general.controllerInUse and a connected storage device. The constructor tries
 * once; when that try cannot start or throws, later shouldPreLoad calls try again, and
 * loadMoreScores stays true until both these scores and the SettingManager's settings are loaded.
 * addScore inserts a score and writes that mode's file back at once, saving the settings with it.
 * Update pages between tables and returns the next game mode, and Draw renders the table Update
 * selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;

namespace LinkPop
{
    public class HighScores
    {
        // the modes that keep a high score table
        static readonly Game1.Mode[] modes = { Game1.Mode.Stage_Attack, Game1.Mode.Line_Attack, Game1.Mode.bomb_Attack, Game1.Mode.Dice_Attack, Game1.Mode.Endless };
        /// <summary>
        /// Every table is cut back to this many entries after each insert.
        /// </summary>
        const int tableSize = 10;

        /// <summary>
        /// One list per entry of modes, at the same index. Each stays null until loaded, and
        /// addScore, getHighScoreForMode and Draw all check for that.
        /// </summary>
        List<Score>[] scoreTables = new List<Score>[modes.Length];
        SettingManager settings;

        bool scoresLoaded = false;
        /// <summary>
        /// Set when a load try could not start or threw. A try handed to the device selector does
        /// not set it, because the selector reports back through LoadCallBack instead.
        /// </summary>
        bool doPreLoadFailed = false;
        /// <summary>
        /// Recomputed by checkLoaded; it turns false only once scores and settings are both loaded.
        /// </summary>
        public bool loadMoreScores = true;
        public bool cancelledDeviceSelector = false;
        public bool madLoadingError = false;
        /// <summary>
        /// Counts caught load failures, and also every shouldPreLoad call after which the settings
        /// are still not loaded.
        /// </summary>
        public int NoOfExceptions = 0;

        int currentTable = 0;
        /// <summary>
        /// Gates input polling to once every 0.1 s.
        /// </summary>
        float mButtonElapsed;
        /// <summary>
        /// Time the remembered key or button has been held. Past 0.7 s the memory is cleared, so a
        /// held press repeats.
        /// </summary>
        float mButtonHeldElapsed = 0;
        Keys lastKeyPressed = Keys.Z;
        public Buttons lastButtonPressed = Buttons.A;

        SpriteFont Font1;
        Texture2D background;
        Texture2D oldpaper;

        public HighScores(GraphicsDevice theDevice, ContentManager theLoader)
        {
            background = theLoader.Load<Texture2D>("intro");
            oldpaper = theLoader.Load<Texture2D>("oldpaper1");
            Font1 = theLoader.Load<SpriteFont>("h1");

            settings = new SettingManager(theDevice, theLoader);
            // Either loads at once, starts the device selector, or leaves doPreLoadFailed set for
            // shouldPreLoad to retry.
            doPreLoad();
        }

        public Setting getSetting
        {
            get { return settings.getSetting; }
        }

        private void doPreLoad()
        {
            try
            {
                // While the Guide is open, no sign-in or selector can be shown, so the try is
                // marked failed and repeated later.
                if (!Guide.IsVisible)
                {
                    // With nobody signed in on the playing controller, sign-in is offered unless
                    // settings' mightHaveCancelledDontAskUnlessThisIsFalse is set. The try is
                    // marked failed either way, so a later call retries once someone has signed
                    // in.
                    if (Gamer.SignedInGamers[general.controllerInUse] == null)
                    {
                        if (!settings.mightHaveCancelledDontAskUnlessThisIsFalse)
                            Guide.ShowSignIn(1, false);
                        doPreLoadFailed = true;
                    }
                    else if (general.generalDevice == null || general.generalDevice.IsConnected == false)
                    {
                        // No device has been chosen yet, or the chosen one is gone, so the player
                        // is asked to pick one. Loading continues in LoadCallBack.
                        Guide.BeginShowStorageDeviceSelector(LoadCallBack, null);
                    }
                    else
                    {
                        // Any file error thrown here lands in the catch below.
                        loadScores();
                    }
                }
                else
                {
                    doPreLoadFailed = true;
                }
            }
            catch
            {
                doPreLoadFailed = true;
                NoOfExceptions++;
            }
            // LoadCallBack does not call this itself, so when the selector finishes later,
            // loadMoreScores catches up on the next shouldPreLoad.
            checkLoaded();
        }

        public void LoadCallBack(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                // The device is stored in the shared general.generalDevice, which SerializeScores
                // later writes through.
                general.generalDevice = Guide.EndShowStorageDeviceSelector(result);
                if (general.generalDevice != null && general.generalDevice.IsConnected)
                {
                    try
                    {
                        loadScores();
                    }
                    catch
                    {
                        doPreLoadFailed = true; // the selector may call back on another thread: nothing may escape it
                        NoOfExceptions++;
                    }
                }
                else
                {
                    // doPreLoadFailed is left unchanged here, so shouldPreLoad does not reopen the
                    // selector after a cancel.
                    cancelledDeviceSelector = true;
                }
            }
        }

        private void loadScores()
        {
            // Each mode's file is "highScores" plus the mode's name, for example
            // highScoresStage_Attack, inside the "LinkAttack" container.
            using (StorageContainer container = general.generalDevice.OpenContainer("LinkAttack"))
            {
                for (int i = 0; i < modes.Length; i++)
                {
                    string path = Path.Combine(container.Path, "highScores" + modes[i]);
                    // A missing file starts an empty table and is written out at once, so the next
                    // load finds it.
                    if (!File.Exists(path))
                    {
                        scoreTables[i] = new List<Score>();
                        writeTable(path, scoreTables[i]);
                        continue;
                    }
                    using (FileStream myFile = File.Open(path, FileMode.Open, FileAccess.Read))
                    {
                        try
                        {
                            // XmlSerializer reports malformed content as
                            // InvalidOperationException. Other IO errors pass up without setting
                            // madLoadingError.
                            scoreTables[i] = (List<Score>)new XmlSerializer(typeof(List<Score>)).Deserialize(myFile);
                        }
                        catch (InvalidOperationException)
                        {
                            madLoadingError = true; // the file is damaged, trying again won't help
                            throw;
                        }
                    }
                }
            }
            // Reached only when every table has loaded. If the third file throws, the first two
            // tables are already filled, while scoresLoaded stays false and the next try rereads
            // all five.
            scoresLoaded = true;
            doPreLoadFailed = false;
        }

        // tries again after a failed try, until the scores and the settings are loaded
        public void shouldPreLoad()
        {
            // Retries only after a recorded failure, and never once the scores are in.
            if (doPreLoadFailed && !scoresLoaded)
            {
                doPreLoad();
            }
            if (!settings.loaded)
            {
                settings.Update(0);
                if (!settings.loaded)
                {
                    NoOfExceptions++;
                }
            }
            checkLoaded();
        }

        private void checkLoaded()
        {
            loadMoreScores = !(scoresLoaded && settings.loaded);
        }

        public void addScore(int score, DateTime time, Game1.Mode mode)
        {
            // Modes that keep no table give -1 and are ignored. Scores added before their table
            // has loaded are dropped.
            int table = Array.IndexOf(modes, mode);
            if (table < 0 || scoreTables[table] == null)
                return;

            // The score is tagged with the gamertag of the gamer signed in on the playing
            // controller, or "guest" when there is none.
            string tag = "guest";
            if (Gamer.SignedInGamers[general.controllerInUse] != null)
            {
                tag = Gamer.SignedInGamers[general.controllerInUse].Gamertag;
            }

            List<Score> scores = scoreTables[table];
            int place = 0;
            // The new score goes after every equal or higher score, so among ties the older entry
            // stays first. For [900, 500, 500, 200], a new 500 lands at place 3.
            while (place < scores.Count && scores[place].score >= score)
                place++;
            scores.Insert(place, new Score(score, time, tag));
            // A score below all ten kept entries is inserted at place 10 and cut off straight
            // away, yet the file is still rewritten below.
            if (scores.Count > tableSize)
                scores.RemoveRange(tableSize, scores.Count - tableSize);

            SerializeScores(mode);
        }

        public int getHighScoreForMode(Game1.Mode mode)
        {
            int table = Array.IndexOf(modes, mode);
            if (table < 0 || scoreTables[table] == null || scoreTables[table].Count == 0)
                return 0;
            // Entry 0 is the best because addScore keeps each table in descending order.
            return scoreTables[table][0].score;
        }

        public void SerializeScores(Game1.Mode mode)
        {
            int table = Array.IndexOf(modes, mode);
            // Without a device nothing is written. Write errors are swallowed so that a failed
            // save does not stop the game.
            if (table >= 0 && scoreTables[table] != null && general.generalDevice != null)
            {
                try
                {
                    using (StorageContainer container = general.generalDevice.OpenContainer("LinkAttack"))
                    {
                        writeTable(Path.Combine(container.Path, "highScores" + mode), scoreTables[table]);
                    }
                }
                catch (Exception) { }
            }
            // The settings are saved even when the score table could not be written.
            if (settings.getSetting != null)
            {
                settings.SerializeScores();
            }
        }

        private void writeTable(string path, List<Score> scores)
        {
            // FileMode.Create replaces any existing file, so the whole table is rewritten each
            // time.
            using (FileStream myFile = File.Open(path, FileMode.Create))
            {
                new XmlSerializer(typeof(List<Score>)).Serialize(myFile, scores);
            }
        }

        /// <summary>
        /// Returns High_Score to stay on this screen, or Main_Menu when X or B is newly pressed.
        /// </summary>
        internal Game1.Mode Update(float elapsed)
        {
            KeyboardState kState = Keyboard.GetState();
            GamePadState pState = GamePad.GetState(general.controllerInUse);

            mButtonElapsed += elapsed;

            // && binds tighter than ||, so the memory clears when both the key and the button are
            // up, or after a hold of over 0.7 s. Holding Right pages once, then pages again
            // roughly every 0.7–0.8 s.
            if (kState.IsKeyUp(lastKeyPressed) && pState.IsButtonUp(lastButtonPressed) || mButtonHeldElapsed > 0.7f)
            {
                lastKeyPressed = Keys.None;
                // Keys.None and Buttons.BigButton serve as markers for no remembered press, and
                // the checks below never test either of them.
                lastButtonPressed = Buttons.BigButton;
            }

            if (kState.IsKeyDown(lastKeyPressed) || pState.IsButtonDown(lastButtonPressed))
                mButtonHeldElapsed += elapsed;
            else
                mButtonHeldElapsed = 0;

            if (mButtonElapsed > 0.1)
            {
                mButtonElapsed = 0;
                // A stick push records DPadLeft, which reads as released on the next frame. So
                // holding the stick pages every 0.1 s instead of every 0.7 s.
                if (kState.IsKeyDown(Keys.Left) || pState.IsButtonDown(Buttons.DPadLeft) || pState.ThumbSticks.Left.X <= -0.5f)
                {
                    if (lastKeyPressed != Keys.Left && lastButtonPressed != Buttons.DPadLeft)
                    {
                        // Adding modes.Length keeps the index from going negative: from 0, (0 + 5
                        // - 1) % 5 = 4 wraps round to Endless.
                        currentTable = (currentTable + modes.Length - 1) % modes.Length;
                        lastKeyPressed = Keys.Left;
                        lastButtonPressed = Buttons.DPadLeft;
                    }
                }
                if (kState.IsKeyDown(Keys.Right) || pState.IsButtonDown(Buttons.DPadRight) || pState.ThumbSticks.Left.X >= 0.5f)
                {
                    if (lastKeyPressed != Keys.Right && lastButtonPressed != Buttons.DPadRight)
                    {
                        currentTable = (currentTable + 1) % modes.Length;
                        lastKeyPressed = Keys.Right;
                        lastButtonPressed = Buttons.DPadRight;
                    }
                }
                if (kState.IsKeyDown(Keys.X) || pState.IsButtonDown(Buttons.B))
                {
                    if (lastKeyPressed != Keys.X && lastButtonPressed != Buttons.B)
                    {
                        lastKeyPressed = Keys.X;
                        lastButtonPressed = Buttons.B;
                        return Game1.Mode.Main_Menu;
                    }
                }
            }
            return Game1.Mode.High_Score;
        }

        internal void Draw(SpriteBatch spriteBatch, float elapsed)
        {
            // Drawn in this order: background, then text, then the paper texture laid over
            // everything at alpha 60.
            spriteBatch.Draw(background, new Rectangle(0, 0, background.Width, background.Height), Color.White);

            // Underscores become spaces, so Stage_Attack shows as "< Stage Attack >", centred on x
            // = 640.
            string title = "< " + modes[currentTable].ToString().Replace('_', ' ') + " >";
            drawShadowed(spriteBatch, title, new Vector2(640 - Font1.MeasureString(title).X / 2, 40), 1f);

            // A table that has not loaded is drawn as an empty list.
            List<Score> scores = scoreTables[currentTable] ?? new List<Score>();
            for (int i = 0; i < scores.Count; i++)
            {
                // Rows start at y = 130 and are spaced at 0.55 of the font's line spacing, which
                // matches the 0.5 text scale.
                float y = 130 + i * Font1.LineSpacing * 0.55f;
                drawShadowed(spriteBatch, (i + 1) + ".  " + scores[i].score, new Vector2(200, y), 0.5f);
                // The date is written in the current culture's short date format.
                drawShadowed(spriteBatch, scores[i].time.ToString("d"), new Vector2(560, y), 0.5f);
                drawShadowed(spriteBatch, scores[i].tag, new Vector2(850, y), 0.5f);
            }

            spriteBatch.Draw(oldpaper, new Vector2(0, 0), new Color(Color.White, 60));
        }

        private void drawShadowed(SpriteBatch spriteBatch, string text, Vector2 pos, float scale)
        {
            // The black copy is offset 3 px right and down and drawn first, so the white text sits
            // on top of it as a shadow.
            spriteBatch.DrawString(Font1, text, new Vector2(pos.X + 3, pos.Y + 3), Color.Black, 0, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
            spriteBatch.DrawString(Font1, text, pos, Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0.5f);
        }
    }
}
