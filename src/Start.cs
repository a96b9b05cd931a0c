/*
 * Runs the title screen: a pulsing "Press Start" prompt over looping menu music. The first
 * controller to press Start or A, or the keyboard through Enter or Z, becomes
 * general.controllerInUse, and Update then returns Main_Menu. It uses the same remembered-press
 * scheme as the other screens: a press counts only once the last one has been released, or after
 * it has been held for more than 1.7 s.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LinkPop
{
    public class Start
    {
        float mButtonElapsed;
        float mButtonHeldElapsed = 0;
        /// <summary>
        /// Drives the prompt's pulse. resetTimer restarts it.
        /// </summary>
        float timer = 0;

        /// <summary>
        /// Starting out with Enter and Start remembered means a press still held from the previous
        /// screen is not taken as new until it is released.
        /// </summary>
        Keys lastKeyPressed = Keys.Enter;
        public Buttons lastButtonPressed = Buttons.Start;
        /// <summary>
        /// Set to true once a controller is chosen. It is never cleared here.
        /// </summary>
        public bool newSelection = false;

        Sound menuMusic;

        SpriteFont Font1;
        Vector2 FontPos;
        Texture2D background;
        Texture2D oldpaper;

        public Start(Game game, Sound musicPlayer)
        {
            ContentManager contentManager = new ContentManager(game.Services);
            contentManager.RootDirectory = "Content";

            background = contentManager.Load<Texture2D>("intro");
            oldpaper = contentManager.Load<Texture2D>("oldpaper1");
            Font1 = contentManager.Load<SpriteFont>("h1");
            // This is the text's centre, because Draw uses half the measured text size as its
            // origin.
            FontPos = new Vector2(640, 500);

            menuMusic = musicPlayer;
        }

        public void resetTimer()
        {
            timer = 0;
        }

        internal Game1.Mode Update(float elapsed)
        {
            timer += elapsed;

            Game1.Mode ret = updateKeyboard(elapsed);

            menuMusic.Update(elapsed);
            // Slot 0 gets a "LinkPopMenu" cue when it is empty, and a new cue of the same name
            // once the old one stops playing, so the menu music loops.
            if (menuMusic.getCue(0) == null)
                menuMusic.newCue(0, "LinkPopMenu");
            else if (!menuMusic.getCue(0).IsPlaying)
                menuMusic.newCue(0, menuMusic.getCue(0).Name);

            return ret;
        }

        private Game1.Mode updateKeyboard(float elapsed)
        {
            KeyboardState kState = Keyboard.GetState();
            GamePadState pState = GamePad.GetState(general.controllerInUse);

            mButtonElapsed += elapsed;

            // The release check reads only general.controllerInUse's pad, together with the
            // keyboard.
            if (kState.IsKeyUp(lastKeyPressed) && pState.IsButtonUp(lastButtonPressed) || mButtonHeldElapsed > 1.7f)
            {
                lastKeyPressed = Keys.None;
                lastButtonPressed = Buttons.BigButton;
            }

            if (kState.IsKeyDown(lastKeyPressed) || pState.IsButtonDown(lastButtonPressed))
                mButtonHeldElapsed += elapsed;
            else
                mButtonHeldElapsed = 0;

            if (mButtonElapsed > 0.1)
            {
                mButtonElapsed = 0;

                // whichever controller presses start is the one that plays
                for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
                {
                    GamePadState padState = GamePad.GetState(index);
                    foreach (Buttons button in new Buttons[] { Buttons.Start, Buttons.A })
                    {
                        if (padState.IsButtonDown(button) && lastButtonPressed != button)
                        {
                            return selected(index, Keys.None, button);
                        }
                    }
                }
                foreach (Keys key in new Keys[] { Keys.Enter, Keys.Z })
                {
                    if (kState.IsKeyDown(key) && lastKeyPressed != key)
                    {
                        // The keyboard always selects PlayerIndex.One and remembers Buttons.A as
                        // its button.
                        return selected(PlayerIndex.One, key, Buttons.A);
                    }
                }
            }
            return Game1.Mode.Start;
        }

        private Game1.Mode selected(PlayerIndex controller, Keys key, Buttons button)
        {
            general.controllerInUse = controller;
            lastKeyPressed = key;
            lastButtonPressed = button;
            // Clearing the hold time gives the newly remembered press a full 1.7 s before it can
            // repeat.
            mButtonHeldElapsed = 0;
            newSelection = true;
            return Game1.Mode.Main_Menu;
        }

        internal void Draw(SpriteBatch spriteBatch)
        {
            // the prompt pulses
            Draw(spriteBatch, "Press Start", (byte)(155 + 100 * Math.Abs(Math.Sin(timer * 2))));
        }

        internal void Draw(SpriteBatch spriteBatch, string message)
        {
            Draw(spriteBatch, message, 255);
        }

        private void Draw(SpriteBatch spriteBatch, string message, byte alpha)
        {
            spriteBatch.Draw(background, new Rectangle(0, 0, background.Width, background.Height), Color.White);

            // Centring the text on FontPos keeps a message of any length in the middle of the
            // screen.
            Vector2 origin = Font1.MeasureString(message) / 2;
            Vector2 offsetPos = new Vector2(FontPos.X + 3, FontPos.Y + 3);

            spriteBatch.DrawString(Font1, message, offsetPos,
                new Color(Color.Black, alpha), 0, origin, 1f, SpriteEffects.None, 0.5f);
            spriteBatch.DrawString(Font1, message, FontPos,
                new Color(Color.White, alpha), 0, origin, 1f, SpriteEffects.None, 0.5f);

            // The paper texture is laid over the whole screen at alpha 60.
            spriteBatch.Draw(oldpaper, new Vector2(0, 0), new Color(Color.White, 60));
        }
    }
}
