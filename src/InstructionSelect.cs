/*
 * Shows the menu for choosing which mode's instructions to read, with a pointer beside the
 * highlighted entry. Update polls input through updateKeyboard and keeps cue 0 of the shared Sound
 * object going; it returns the chosen entry index 0 to 4, -2 for back (from X or B and from the
 * last entry alike), or -1 while nothing is decided. Draw renders the list as one shadowed,
 * centred block of text and places the pointer from that block's measured size.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace LinkPop
{
        public class InstructionSelect
        {
            List<string> menuItems = new List<string>();
            /// <summary>
            /// Starts latched to Z and A, so a confirm still held from the previous screen is not
            /// read as a choice here.
            /// </summary>
            private Keys lastKeyPressed = Keys.Z;
            public Buttons lastButtonPressed = Buttons.A;
            float mButtonElapsed = 0;
            float buttonCoolOff = 0;

            /// <summary>
            /// Index into menuItems of the highlighted entry; it wraps at both ends.
            /// </summary>
            int selectedItem = 0;
            private float mButtonHeldElapsed = 0;
            
            float xDeadZone = 0.5f;
            float yDeadZone = 0.5f;
            Vector2 screenSize;

            Sound menuMusic;

            Random rand = new Random();
            SpriteFont Font1;
            Vector2 FontPos;
            Texture2D pointer, background, oldpaper;
            public Game1.Mode startMode;
            Color pointerCol = Color.White;
            
            public InstructionSelect(Game game,Sound soundPlayer)
            {
                var content = new ContentManager(game.Services);
                var graphics = game.GraphicsDevice;
                content.RootDirectory = "Content";
                pointer = content.Load<Texture2D>("point");
                background = content.Load<Texture2D>("intro");
                oldpaper = content.Load<Texture2D>("oldpaper1");

                menuMusic = soundPlayer;
                Font1 = content.Load<SpriteFont>("h1");
                FontPos = new Vector2(341, 440);
                menuItems.Add("Stage Attack");
                menuItems.Add("Line Attack");
                menuItems.Add("Bomb Attack");
                menuItems.Add("Dice Attack");
                menuItems.Add("Endless Attack");
                menuItems.Add("Back to Main Menu");
                screenSize.X = 1280;
                screenSize.Y = 720;

                pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));
            }

            /// <summary>
            /// Entry 5 is the last menu item, so it is turned into the same -2 result as X or B and
            /// the highlight is reset to the top; e.g. choosing Dice Attack returns 3, and choosing
            /// the last entry returns -2.
            /// </summary>
            internal int Update(float elapsed)
            {
                menuMusic.playCue(0);
                if (buttonCoolOff <= 10) {
                    buttonCoolOff += elapsed;
                }
                int selection = updateKeyboard(elapsed);

                menuMusic.Update(elapsed);
                // A cue that exists but has stopped is recreated under the same name, so the music
                // keeps going.
                if (menuMusic.getCue(0) != null && !menuMusic.getCue(0).IsPlaying) {
                    String cueName = menuMusic.getCue(0).Name;
                    menuMusic.newCue(0, cueName);
                } 
                if (selection == 5) {
                    selectedItem = 0;
                    selection = -2;
                }
                return selection;
            }

            /// <summary>
            /// All entries are joined into one newline-terminated string with underscores shown as
            /// spaces. It is drawn centred on FontPos, using half its measured size as origin, and
            /// a black copy offset by 3 px is drawn first as a shadow.
            /// </summary>
            internal void Draw(SpriteBatch spriteBatch)
            {
                spriteBatch.Draw(background, new Rectangle(0, 0, background.Width, background.Height),
                                    Color.White);
                #region drawMenu
                string SillyLongArrayOfProperLines = "";
                for (int i = 0; i < menuItems.Count; i++)
                {
                    SillyLongArrayOfProperLines += menuItems[i].ToString().Replace('_', ' ');
                    SillyLongArrayOfProperLines += "\n";
                }

                Vector2 FontOrigin = Font1.MeasureString(SillyLongArrayOfProperLines) / 2;
                Vector2 FontPos2 = new Vector2(FontPos.X + 3, FontPos.Y + 3); //position of the shadow text
                spriteBatch.DrawString(Font1, SillyLongArrayOfProperLines, FontPos2, Color.Black, 0, FontOrigin, 1.0f, SpriteEffects.None, 0.5f);
                spriteBatch.DrawString(Font1, SillyLongArrayOfProperLines, FontPos, Color.White, 0, FontOrigin, 1.0f, SpriteEffects.None, 0.5f);

                // The pointer's x is the text position plus the width of the highlighted entry
                // minus 50 px. Its y is the top of the text block plus one line spacing per entry
                // minus 10; e.g. entry 2 sits two LineSpacing below entry 0. PiOver2 turns the
                // image a quarter turn about a point a quarter of the way down its left edge.
                Vector2 pointerOrigin = new Vector2(0, pointer.Height / 4);
                Rectangle r2 = new Rectangle((int)(FontPos.X + Font1.MeasureString(menuItems[selectedItem].ToString()).X) - 50, (int)((FontPos.Y - (Font1.MeasureString(SillyLongArrayOfProperLines).Y / 2)) + (selectedItem * Font1.LineSpacing)) - 10, pointer.Width, pointer.Height);
                spriteBatch.Draw(pointer, r2,
                         null,
                         pointerCol,
                         MathHelper.PiOver2,
                         pointerOrigin,
                         SpriteEffects.None,
                         1);

                #endregion
                // Translucent paper overlay at alpha 60 of 255, drawn last so it tints everything
                // beneath it.
                spriteBatch.Draw(oldpaper, new Vector2(0, 0), new Color(Color.White, 60));

            }

            /// <summary>
            /// Uses the same polling scheme as the instruction pages: a 0.1 s poll gate and a latch
            /// on the last key and button, which clears on release or after a 0.7 s hold.
            /// </summary>
            private int updateKeyboard(float elapsed)
            {
                KeyboardState kb = Keyboard.GetState();
                GamePadState gp1 = GamePad.GetState(general.controllerInUse);

                mButtonElapsed += elapsed;
                if ((kb.IsKeyUp(lastKeyPressed) && gp1.IsButtonUp(lastButtonPressed)) || mButtonHeldElapsed > 0.7)
                {
                    lastKeyPressed = Keys.None;
                    lastButtonPressed = Buttons.BigButton;
                }

                if (kb.IsKeyDown(lastKeyPressed) || gp1.IsButtonDown(lastButtonPressed))
                {
                    mButtonHeldElapsed += elapsed;
                }
                else
                {
                    mButtonHeldElapsed = 0;
                }

                if (mButtonElapsed > 0.1)
                {
                    mButtonElapsed = 0;
                    #region up
                    // Up, D-pad up or the stick pushed up moves the highlight up, wrapping from
                    // the top entry to the last one. The latched button records whether the stick
                    // or the D-pad did it.
                    if (kb.IsKeyDown(Keys.Up) || gp1.IsButtonDown(Buttons.DPadUp) || (gp1.ThumbSticks.Left.Y >= yDeadZone))
                    {
                        if (lastKeyPressed != Keys.Up && lastButtonPressed != Buttons.DPadUp && lastButtonPressed != Buttons.LeftStick)
                        {
                            if (selectedItem > 0)
                                selectedItem--;
                            else
                                selectedItem = menuItems.Count - 1;
                            lastKeyPressed = Keys.Up;
                            if (gp1.ThumbSticks.Left.Y >= yDeadZone)
                            {
                                lastButtonPressed = Buttons.LeftThumbstickUp;
                            }
                            else
                                lastButtonPressed = Buttons.DPadUp;
                            pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));
                        }
                    }
                    #endregion
                    #region down

                    // Down wraps from the last entry back to entry 0.
                    if (kb.IsKeyDown(Keys.Down) || gp1.IsButtonDown(Buttons.DPadDown) || (gp1.ThumbSticks.Left.Y <= -yDeadZone))
                    {
                        if (lastKeyPressed != Keys.Down && lastButtonPressed != Buttons.DPadDown && lastButtonPressed != Buttons.LeftStick)
                        {
                            if (selectedItem < menuItems.Count - 1)
                                selectedItem++;
                            else
                                selectedItem = 0;
                          
                            lastKeyPressed = Keys.Down;
                            if (gp1.ThumbSticks.Left.Y <= -yDeadZone)
                            {
                                lastButtonPressed = Buttons.LeftThumbstickDown;
                            }
                            else
                                lastButtonPressed = Buttons.DPadDown;
                            pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));
                        }
                    }
                    #endregion

                    if (kb.IsKeyDown(Keys.Z) || gp1.IsButtonDown(Buttons.A))
                    {
                        if (lastKeyPressed != Keys.Z && lastButtonPressed != Buttons.A)
                        {
                            lastKeyPressed = Keys.Z;
                            lastButtonPressed = Buttons.A;
                            return selectedItem;
                        }
                    }
                    // Backing out also resets the highlight, so the menu opens at the top next
                    // time.
                    if (kb.IsKeyDown(Keys.X) || gp1.IsButtonDown(Buttons.B))
                    {
                        if (lastKeyPressed != Keys.X && lastButtonPressed != Buttons.B)
                        {
                            lastKeyPressed = Keys.X;
                            lastButtonPressed = Buttons.B;
                            selectedItem = 0;
                            return -2;
                        }
                    }
                    // Escape or Back latches but gives no result.
                    if (kb.IsKeyDown(Keys.Escape) || gp1.IsButtonDown(Buttons.Back))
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
        }
    }
