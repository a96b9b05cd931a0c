/*
 * Shows a vertical list of choices for the current game mode and turns keyboard or gamepad input
 * into a selection. setStartMode fills the labels for a mode. Each frame, Update reads that mode's
 * unlock count from general, keeps menu music looping on cue slot 0, and calls updateKeyboard,
 * which returns the confirmed index, -2 for back, or -1 for no choice. Draw greys out items past
 * the unlock count, or past the second item in trial mode, and draws a pointer beside the selected
 * row and a faint paper overlay on top. Input acts once per press: the last key and button are
 * remembered until they are released or held longer than 0.7 seconds.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Media;

namespace LinkPop
{
    public class LevelSelect
    {
        /// <summary>
        /// Labels in display order. The constructor fills six level names, and setStartMode
        /// rebuilds the list for each mode.
        /// </summary>
        List<string> menuItems = new List<string>();
        /// <summary>
        /// Index into menuItems. It goes back to 0 after a confirm or a back press, so the next
        /// visit starts at the top.
        /// </summary>
        int selectedItem = 0;
        /// <summary>
        /// Time since input was last sampled. Navigation and confirm are only checked once this
        /// passes 0.1 seconds.
        /// </summary>
        float mButtonElapsed = 0;
        /// <summary>
        /// Grows with elapsed time until it passes 10, and resetCooloff sets it back to 0.
        /// </summary>
        float buttonCoolOff = 0;
        /// <summary>
        /// How long the remembered key or button has stayed down. Past 0.7 seconds the memory is
        /// cleared, so a held input acts again.
        /// </summary>
        float mButtonHeldElapsed = 0;

        Keys lastKeyPressed = Keys.Z; //so game doesn't think a z has been pressed

        /// <summary>
        /// A is the confirm button, so an A still held from the previous screen is not taken as a
        /// new confirm.
        /// </summary>
        Buttons lastButtonPressed = Buttons.A; //so game doesn't think a z has been pressed

        /// <summary>
        /// Thumbstick threshold. A stick Y of 0.5 or more counts as up, and -0.5 or less counts as
        /// down.
        /// </summary>
        float xDeadZone = 0.5f;
        float yDeadZone = 0.5f;

        Random rand = new Random();

        Vector2 screenSize;
        Sound menuMusic;
        
        SpriteFont Font1;
        Vector2 FontPos;

        Texture2D pointer;
        Texture2D background;
        Texture2D oldpaper;

        Color pointerCol = Color.White;

        /// <summary>
        /// Set by setStartMode. It decides which unlock counter Update copies into unlockedLevels.
        /// </summary>
        Game1.Mode startMode;

        /// <summary>
        /// -1 pins the menu to item 0: Draw keeps item 0 white, and up or down navigation lands on
        /// 0.
        /// </summary>
        int unlockedLevels = -1;

        /// <summary>
        /// Loads textures and the font through a ContentManager rooted at "Content", keeps the
        /// shared Sound for menu music, and sets a default six-level list and a random pointer
        /// colour.
        /// </summary>
        public LevelSelect(Game game, Sound soundPlayer)
        {
            ContentManager content = new ContentManager(game.Services);
            GraphicsDevice graphicsDevice = game.GraphicsDevice;
            content.RootDirectory = "Content";
            pointer = content.Load<Texture2D>("point");
            background = content.Load<Texture2D>("intro");
            oldpaper = content.Load<Texture2D>("oldpaper1");

            menuMusic = soundPlayer;
            Font1 = content.Load<SpriteFont>("h1");
            FontPos = new Vector2(320, 120);

            menuItems.Add("Level One");
            menuItems.Add("Level Two");
            menuItems.Add("Level Three");
            menuItems.Add("Level Four");
            menuItems.Add("Level Five");
            menuItems.Add("Level Six");

            screenSize.X = 1280;
            screenSize.Y = 720;

            // rand.Next(255) gives 0 to 254 for each channel.
            pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));


        }

        /// <summary>
        /// Refreshes the unlock count before reading input, so the limits on navigation match the
        /// current mode. Modes other than line, bomb and dice use general.unlockedLevels.
        /// </summary>
        internal int Update(float elapsed)
        {
            unlockedLevels = general.unlockedLevels;

            if (startMode == Game1.Mode.Line_Attack)
                unlockedLevels = general.unlockedLineLevels;

            if (startMode == Game1.Mode.bomb_Attack)
                unlockedLevels = general.unlockedBombLevels;

            if (startMode == Game1.Mode.Dice_Attack)
                unlockedLevels = general.unlockedNumberLevels;

            // Starts cue 0 again if it is not playing.
            menuMusic.playCue(0);

            if (buttonCoolOff <= 10)
                buttonCoolOff += elapsed;



            int rtn = updateKeyboard(elapsed);

            menuMusic.Update(elapsed);

            // When the music cue has finished, a new cue with the same name takes slot 0, so the
            // music loops.
            if (menuMusic.getCue(0) != null)
                if (!menuMusic.getCue(0).IsPlaying)
                {
                    string cueName = menuMusic.getCue(0).Name;
                    menuMusic.newCue(0, cueName);
                }

            // Music stops only for a return of 1 or more. Confirming item 0 returns 0, and -1 and
            // -2 leave the music playing as well.
            if (rtn >= 1)
                menuMusic.stopCue(0);

            return rtn;
        }

        internal void Draw(SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(background, new Rectangle(0, 0, background.Width, background.Height), Color.White);
            String testString = "";
            // Both the label origin and the pointer's vertical offset come from measuring an empty
            // string, so neither depends on a label's length.
            Vector2 center = Font1.MeasureString(testString) / 2;

            for (int i = 0; i < menuItems.Count; i++)
            {
                Color iCol = Color.White;
                Color shadowCol = Color.Black;

                // Outside trial mode, items at or past the unlock count are grey. For example,
                // with unlockedLevels 3, items 0 to 2 are white and 3 to 5 are grey. With -1,
                // every index qualifies, so the next check turns item 0 white again.
                if (!Guide.IsTrialMode)
                {
                    if (i >= unlockedLevels)
                    {
                        iCol = Color.Gray;
                        shadowCol = Color.Black;
                    }

                    if (i == 0 && unlockedLevels == -1)
                    {
                        iCol = Color.White;
                        shadowCol = Color.Black;
                    }
                }
                else if (i >= 2)
                {
                    iCol = Color.Gray;
                    shadowCol = Color.Black;
                }

                // The shadow sits 3 pixels right of and below its label. Rows are spaced by the
                // font's LineSpacing.
                Vector2 shadowPosition = new Vector2(FontPos.X + 3, FontPos.Y + 3 + i * Font1.LineSpacing);

                spriteBatch.DrawString(Font1, menuItems[i].Replace('_', ' '), shadowPosition, shadowCol, 0, center, 1.0f, SpriteEffects.None, 0.5f);
                spriteBatch.DrawString(Font1, menuItems[i].Replace('_', ' '), new Vector2(FontPos.X, FontPos.Y + i * Font1.LineSpacing), iCol, 0, center, 1.0f, SpriteEffects.None, 0.5f);
            }

            Vector2 pointerOrigin = new Vector2(0, pointer.Height / 4);
            // The pointer goes 180 pixels past the end of the selected label and 10 pixels above
            // its row. For example, with FontPos.X 320 and a label 200 wide, it sits at x 700.
            Rectangle pointerPos = new Rectangle((int)(FontPos.X + Font1.MeasureString(menuItems[selectedItem]).X) + 180, (int)(FontPos.Y - Font1.MeasureString(testString).Y / 2 + selectedItem * Font1.LineSpacing) - 10, pointer.Width, pointer.Height);
            // Rotated a quarter turn about a point a quarter of the way down its left edge.
            spriteBatch.Draw(pointer, pointerPos, null, pointerCol, MathHelper.PiOver2, pointerOrigin, SpriteEffects.None, 1);

            // The paper texture covers the whole screen at alpha 60 of 255.
            spriteBatch.Draw(oldpaper, new Vector2(0, 0), new Color(Color.White, 60));
        }

        /// <summary>
        /// Reads the keyboard and the gamepad named by general.controllerInUse. It returns the
        /// selected index on Z or A, -2 on X or B, and -1 otherwise.
        /// </summary>
        private int updateKeyboard(float elapsed)
        {

            KeyboardState keyState = Keyboard.GetState();
            GamePadState gameState = GamePad.GetState(general.controllerInUse);

            mButtonElapsed += elapsed;

            // Forgets the remembered input once both the key and the button are up, or once the
            // hold has lasted past 0.7 seconds.
            if ((keyState.IsKeyUp(lastKeyPressed) && gameState.IsButtonUp(lastButtonPressed)) || mButtonHeldElapsed > 0.7f)
            {
                lastKeyPressed = Keys.None;
                lastButtonPressed = Buttons.BigButton;
            }

            if ((keyState.IsKeyDown(lastKeyPressed)) || (gameState.IsButtonDown(lastButtonPressed)))
            {
                mButtonHeldElapsed += elapsed;
            }
            else
            {
                mButtonHeldElapsed = 0;
            }

            // Sampling input only every 0.1 seconds limits how quickly stick movements can step
            // the menu.
            if (mButtonElapsed > .1)
            {
                mButtonElapsed = 0;
                if (keyState.IsKeyDown(Keys.Up) || gameState.IsButtonDown(Buttons.DPadUp) || gameState.ThumbSticks.Left.Y >= yDeadZone)
                {
                    // Up is ignored while the last up input is still remembered. Every up press
                    // records Keys.Up, so a pad press also blocks the keyboard until released.
                    if (lastKeyPressed != Keys.Up && lastButtonPressed != Buttons.DPadUp && lastButtonPressed != Buttons.LeftStick)
                    {

                        // Moving up from the top wraps to the last reachable item,
                        // Math.Min(unlockedLevels, menuItems.Count) - 1. For example, unlocked 4
                        // of 6 gives index 3, and unlocked 10 of 8 gives index 7.
                        if (selectedItem > 0)
                            selectedItem--;
                        else
                        {
                            if (!Guide.IsTrialMode)
                            {
                                if (unlockedLevels == -1)
                                    selectedItem = 0;
                                else
                                    selectedItem = Math.Min(unlockedLevels, menuItems.Count) - 1;
                            }
                            else
                            {
                                // In trial mode only items 0 and 1 can be reached, so the wrap
                                // goes to 1.
                                selectedItem = 1;
                            }
                        }
                        lastKeyPressed = Keys.Up;

                        if (gameState.ThumbSticks.Left.Y >= yDeadZone)
                            lastButtonPressed = Buttons.LeftThumbstickUp;
                        else
                            lastButtonPressed = Buttons.DPadUp;

                        pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));
                    }
                }


                if (keyState.IsKeyDown(Keys.Down) || gameState.IsButtonDown(Buttons.DPadDown) || gameState.ThumbSticks.Left.Y <= -yDeadZone)
                {
                    if (lastKeyPressed != Keys.Down && lastButtonPressed != Buttons.DPadDown && lastButtonPressed != Buttons.LeftStick)
                    {
                        if (!Guide.IsTrialMode)
                        {
                            // Moving down past the last reachable item wraps to 0. For example,
                            // with unlockedLevels 3 at index 2, the selection goes to 0. With -1,
                            // the limit is -2, so the selection stays at 0.
                            if (selectedItem < Math.Min(unlockedLevels, menuItems.Count) - 1)
                                selectedItem++;
                            else
                                selectedItem = 0;
                        }
                        else
                        {
                            if (selectedItem < 1)
                                selectedItem++;
                            else
                                selectedItem = 0;
                        }
                        lastKeyPressed = Keys.Down;

                        if (gameState.ThumbSticks.Left.Y <= -yDeadZone)
                            lastButtonPressed = Buttons.LeftThumbstickDown;
                        else
                            lastButtonPressed = Buttons.DPadDown;

                        pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));
                    }
                }

                // Confirm returns the current index and resets the selection for the next visit.
                if (keyState.IsKeyDown(Keys.Z) || gameState.IsButtonDown(Buttons.A))
                {
                    if (lastKeyPressed != Keys.Z && lastButtonPressed != Buttons.A)
                    {
                        lastKeyPressed = Keys.Z;
                        lastButtonPressed = Buttons.A;

                        int rtn = selectedItem;
                        selectedItem = 0;
                        return rtn;
                    }
                }

                // Back returns -2 and resets the selection.
                if (keyState.IsKeyDown(Keys.X) || gameState.IsButtonDown(Buttons.B))
                {
                    if (lastKeyPressed != Keys.X && lastButtonPressed != Buttons.B)
                    {
                        lastKeyPressed = Keys.X;
                        lastButtonPressed = Buttons.A;
                        selectedItem = 0;
                        return -2;
                    }
                }

                // Escape or Back is only recorded as the last input, and the method still returns
                // -1.
                if (keyState.IsKeyDown(Keys.Escape) || gameState.IsButtonDown(Buttons.Back))
                {

                    lastKeyPressed = Keys.Escape;
                    lastButtonPressed = Buttons.Back;

                }
            }

            return -1;
        }

        public void resetCooloff()
        {
            buttonCoolOff = 0;
        }

        /// <summary>
        /// Rebuilds the labels for the given mode. The five level-based modes share the six-level
        /// list. A mode that matches no branch leaves the list empty.
        /// </summary>
        public void setStartMode(Game1.Mode mode)
        {
            startMode = mode;
            menuItems.Clear();

            if (startMode == Game1.Mode.Stage_Attack ||
                startMode == Game1.Mode.Line_Attack ||
                startMode == Game1.Mode.bomb_Attack ||
                startMode == Game1.Mode.Dice_Attack ||
                startMode == Game1.Mode.Endless)
            {
                menuItems.Add("Level One");
                menuItems.Add("Level Two");
                menuItems.Add("Level Three");
                menuItems.Add("Level Four");
                menuItems.Add("Level Five");
                menuItems.Add("Level Six");
            }
            else if (startMode == Game1.Mode.Blackjack)
            {
                menuItems.Add("Instructions");
                menuItems.Add("Start");
            }
            else if (startMode == Game1.Mode.Card_Solitaire)
            {
                menuItems.Add("3 Draw Turn");
                menuItems.Add("1 Draw Turn");
            }
            else if (startMode == Game1.Mode.Cedrick_Bounce)
            {
                menuItems.Add("Easy");
                menuItems.Add("Medium");
                menuItems.Add("Hard");
            }
            else if (startMode == Game1.Mode.Code_Breaker)
            {
                menuItems.Add("Easy - 6 Colours");
                menuItems.Add("Medium - 8 Colours");
                menuItems.Add("Hard - 6 Colours + 5 Pegs");
                menuItems.Add("Impossible - 8 Colours + 6 Pegs");
            }
            else if (startMode == Game1.Mode.Peg_Solitaire)
            {
                menuItems.Add("Cross");
                menuItems.Add("Plus");
                menuItems.Add("Fireplace");
                menuItems.Add("Pyramid");
                menuItems.Add("Arrow");
                menuItems.Add("Double Arrow");
                menuItems.Add("Diamond");
                menuItems.Add("Solitaire");
            }
            else if (startMode == Game1.Mode.Tri_Peaks)
            {
                menuItems.Add("Instructions");
                menuItems.Add("Start");
            }
            else if (startMode == Game1.Mode.Whack_A_Cedrick)
            {
                menuItems.Add("Easy");
                menuItems.Add("Medium");
                menuItems.Add("Hard");
                menuItems.Add("DRUMS!!");

            }

           
           
        }

        public Game1.Mode getStartMode()
        {
            return startMode;
        }
    }


}
