/*
 * Drives the main menu and returns the mode the player picks from two columns of game modes: play
 * modes on the left, other screens on the right. Update tracks the signed-in profile, reads input
 * through updateKeyboard only when control is allowed, and keeps the menu music looping. Draw
 * renders either a loading message or both columns with a pointer beside the selected entry. Other
 * screens steer it through setPrevButton, setSelectedItem, canRemovePurchase and removeContinue.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

namespace LinkPop
{
    public class Menu
    {
        /// <summary>
        /// Seconds since the last input check; updateKeyboard acts on input only after this exceeds
        /// 0.1 and then resets it.
        /// </summary>
        float mButtonElapsed;
        /// <summary>
        /// Counts up to just over 10 seconds in Update; resetCooloff sets it back to zero.
        /// </summary>
        float buttonCoolOff;
        /// <summary>
        /// Index into whichever list currentMenu selects; moving between columns resets it to 0.
        /// </summary>
        int selectedItem;
        /// <summary>
        /// How long the last acting key or button has been held; past 1.7 seconds the repeat lock
        /// in updateKeyboard is released.
        /// </summary>
        float mButtonHeldElapsed = 0;
        Vector2 screenSize;

        List<Game1.Mode> menuItems = new List<Game1.Mode>();//For our menu items
        List<Game1.Mode> menuItems2 = new List<Game1.Mode>();//For our menu items

        /// <summary>
        /// The last key and button that triggered an action. An input matching them is ignored
        /// until both are released or held past 1.7 seconds, so one press moves the selection once.
        /// </summary>
        Keys lastKeyPressed = Keys.Z;
        Buttons lastButtonPressed = Buttons.A;

        Sound menuMusic;

        String currentGamer;

        /// <summary>
        /// Trigger positions from the last input read; Draw hides the pointer and updateKeyboard
        /// ignores input while either is at 0.1 or more.
        /// </summary>
        float rTrigger;
        float lTrigger;
        SpriteFont Font1;
        Vector2 FontPos;
        Vector2 FontPos2;
        Texture2D pointer;
        Texture2D background;
        Texture2D oldpaper;
        /// <summary>
        /// Thumbstick deflection, out of 1, needed to count as a direction.
        /// </summary>
        float xDeadZone = 0.5f;
        float yDeadZone = 0.5f;
        Vector2 lStick = new Vector2();
        Vector2 rStick = new Vector2();

        /// <summary>
        /// 1 is the left column of play modes, 2 the right column.
        /// </summary>
        int currentMenu = 1;//left side first
        Random rand = new Random();
        Color pointerCol = Color.White;

        public Menu(Game game, Sound musicPlayer)
        {
            ContentManager contentManager = new ContentManager(game.Services);

            GraphicsDevice device = game.GraphicsDevice;

            contentManager.RootDirectory = "Content";

            pointer = contentManager.Load<Texture2D>("point");
            background = contentManager.Load<Texture2D>("intro");
            oldpaper = contentManager.Load<Texture2D>("oldpaper1");
            menuMusic = musicPlayer;

            int one = 3;
            int two = 4;
            one= rand.Next(3, 9);
            do
            {
                two = rand.Next(3, 9);
            }while(two==one);

            Font1 = contentManager.Load<SpriteFont>("h1");
            FontPos = new Vector2(300, 440);
            FontPos2 = new Vector2(900, 640);

            //set initial menu items

            menuItems.Add(Game1.Mode.Stage_Attack);
            menuItems.Add(Game1.Mode.Line_Attack);
            menuItems.Add(Game1.Mode.bomb_Attack);
            menuItems.Add(Game1.Mode.Dice_Attack);
            menuItems.Add(Game1.Mode.Endless);
            menuItems.Add(Game1.Mode.Two_Player);
            menuItems.Add(Game1.Mode.Vs_CPU);

            menuItems2.Add(Game1.Mode.High_Score);
            menuItems2.Add(Game1.Mode.Instructions);
            menuItems2.Add(Game1.Mode.Purchase);
            menuItems2.Add(Game1.Mode.Quit);


            screenSize.X = 1280;
            screenSize.Y = 720;

            // The pointer gets a random colour now and a new one after each move or column change.
            pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));
        }


        public void addContinue() {
        }

        /// <summary>
        /// Outside trial mode the Purchase entry is dropped, leaving three items in the right
        /// column, which Draw offsets for.
        /// </summary>
        public void canRemovePurchase()
        {
            if (!Guide.IsTrialMode)
            {
                menuItems2.Remove(Game1.Mode.Purchase);
            }
        }
        internal Game1.Mode Update(float elapsed, bool allowControl)
        {

            // The gamertag comes from the profile signed in on the controller in use. With none, a
            // menu that has never had a profile shows guest, while one that had a real profile
            // clears it and returns Start.
            if (Gamer.SignedInGamers.Count > 0&&Gamer.SignedInGamers[general.controllerInUse]!=null)
            {
                currentGamer = Gamer.SignedInGamers[general.controllerInUse].Gamertag.ToString();
            }
            else if ((currentGamer == null))
            {
                currentGamer = "guest";
            }

            else if ((currentGamer != "guest"))
            {
                currentGamer = null;
                return Game1.Mode.Start;
            }
            if (buttonCoolOff <= 10)
                buttonCoolOff += elapsed;

            Game1.Mode ret = Game1.Mode.Main_Menu;

            // Without control the menu still plays music but returns Main_Menu.
            if (allowControl)
                ret = updateKeyboard(elapsed);

            menuMusic.Update(elapsed);
            // Cue 0 is created with the menu track if missing and recreated under the same name
            // once it stops, so the track loops.
            if (menuMusic.getCue(0)== null)
                menuMusic.newCue(0,"LinkPopMenu");
            else if(!menuMusic.getCue(0).IsPlaying)
            {
                String cueName = menuMusic.getCue(0).Name;

                menuMusic.newCue(0, cueName);
            }

            return ret;
        }


        internal void Draw(SpriteBatch spriteBatch, bool drawLoading)
        {

            //Put on background first so the drawing order is important.


            spriteBatch.Draw(background, new Rectangle(0, 0, background.Width, background.Height), Color.White);

            // The loading view centres its two messages on their measured size, each with a black
            // copy offset 3 pixels underneath as a shadow.
            if (drawLoading)
            {
                String text = "LOADING";

                Vector2 textOrigin = Font1.MeasureString(text) / 2;

                Vector2 offPos = new Vector2(FontPos.X + 3, FontPos.Y + 3);

                spriteBatch.DrawString(Font1, text, offPos,
                    Color.Black, 0, textOrigin, 1f, SpriteEffects.None, 0.5f);

                spriteBatch.DrawString(Font1, text, FontPos,
                    Color.White, 0, textOrigin, 1f, SpriteEffects.None, 0.5f);



                text = "please do not\r\nremove the storage device";

                textOrigin = Font1.MeasureString(text) / 2;

                Vector2 pos = new Vector2(FontPos.X + 100, FontPos.Y + 110);
                offPos = new Vector2(pos.X + 3, pos.Y + 3);

                spriteBatch.DrawString(Font1, text, offPos,
                    Color.Black, 0, textOrigin, 0.6f, SpriteEffects.None, 0.5f);

                spriteBatch.DrawString(Font1, text, pos,
                    Color.White, 0, textOrigin, 0.6f, SpriteEffects.None, 0.5f);
            }
            else
            {

                string stringMenu = "";


                for (int i = 0; i < menuItems.Count; ++i)
                {
                    // Entries come from the enum names with underscores turned to spaces, one per
                    // line, so Stage_Attack shows as Stage Attack.
                    stringMenu += menuItems[i].ToString().Replace('_',' ');
                    stringMenu += "\n";
                }



                // Using half the measured size as origin centres the block of text on FontPos.
                Vector2 origin = Font1.MeasureString(stringMenu) / 2;

                Vector2 offsetPos = new Vector2(FontPos.X + 3, FontPos.Y + 3);

                spriteBatch.DrawString(Font1, stringMenu, offsetPos,
                    Color.Black, 0, origin, 1f, SpriteEffects.None, 0.5f);

                spriteBatch.DrawString(Font1, stringMenu, FontPos,
                    Color.White, 0, origin, 1f, SpriteEffects.None, 0.5f);


                string stringMenu2 = "";

                for (int i = 0; i < menuItems2.Count; ++i)
                {
                    stringMenu2 += menuItems2[i].ToString().Replace('_', ' ');
                    stringMenu2 += "\n";
                }


                
                Vector2 origin2 = Font1.MeasureString(stringMenu) / 2;

                Vector2 offsetPos2 = new Vector2(FontPos2.X + 3, FontPos2.Y + 3);

                spriteBatch.DrawString(Font1, stringMenu2, offsetPos2,
                    Color.Black, 0, origin2, 1f, SpriteEffects.None, 0.5f);

                spriteBatch.DrawString(Font1, stringMenu2, FontPos2,
                    Color.White, 0, origin2, 1f, SpriteEffects.None, 0.5f);

                

                
                Vector2 pointerOrigin = new Vector2(0, pointer.Height / 2);
                Rectangle pointerLoc = new Rectangle();
                // The pointer sits 50 pixels left of the end of the selected name and on its row.
                // That row is the text block's top (FontPos.Y minus half its height), plus
                // selectedItem line spacings, less 10 pixels. With selectedItem 2 and a line
                // spacing of 40, the row is 80 pixels below the top.
                if (currentMenu == 1)
                {

                    pointerLoc = new Rectangle((int)(FontPos.X + Font1.MeasureString(menuItems[selectedItem].ToString()).X) - 50,
                        (int)(FontPos.Y - Font1.MeasureString(stringMenu).Y / 2 + (selectedItem* Font1.LineSpacing)-10),
                        pointer.Width, pointer.Height);
                    
                }
                if (currentMenu == 2)
                {

                    pointerLoc = new Rectangle((int)(FontPos2.X + Font1.MeasureString(menuItems2[selectedItem].ToString()).X) - 50,
                        (int)(FontPos2.Y - Font1.MeasureString(stringMenu2).Y / 2 + (selectedItem * Font1.LineSpacing)-10),
                        pointer.Width, pointer.Height);
                    // The right column gets a further upward shift that depends on whether
                    // Purchase is still listed: 110 pixels with three entries, 75 with four.
                    if (menuItems2.Count == 3)
                        pointerLoc.Y -= 110;
                    if(menuItems2.Count == 4)
                        pointerLoc.Y -= 75;

                }
                // The pointer is drawn rotated a quarter turn about its left middle point, and
                // only while neither trigger is pressed.
                if (lTrigger < 0.1 && rTrigger < 0.1)
                {
                    spriteBatch.Draw(pointer, pointerLoc,
                        null, pointerCol, MathHelper.PiOver2, pointerOrigin, SpriteEffects.None, 1f);
                }
            }
            // The paper texture goes over everything at alpha 60 of 255, so it tints the whole
            // menu.
            spriteBatch.Draw(oldpaper, new Vector2(0, 0), new Color(Color.White,60));
        }

        private Game1.Mode updateKeyboard(float elapsed)
        {
            // Both the keyboard and the gamepad of the controller in use are read; each action
            // below accepts either.
            KeyboardState kState = Keyboard.GetState();
            GamePadState pState = GamePad.GetState(general.controllerInUse);


            lTrigger = pState.Triggers.Left;
            rTrigger = pState.Triggers.Right;
            lStick = pState.ThumbSticks.Left;
            rStick = pState.ThumbSticks.Right;

            mButtonElapsed += elapsed;

            // Release needs the key and the button both up. After a hold of over 1.7 seconds the
            // lock is also cleared, the held time drops to 0 below, and the next check acts again,
            // so a held input repeats about every 1.7 seconds.
            if (kState.IsKeyUp(lastKeyPressed) && pState.IsButtonUp(lastButtonPressed) || mButtonHeldElapsed > 1.7f)
            {
                lastKeyPressed = Keys.None;
                lastButtonPressed = Buttons.BigButton;
            }

            if (kState.IsKeyDown(lastKeyPressed) || pState.IsButtonDown(lastButtonPressed))
            {
                mButtonHeldElapsed += elapsed;
            }
            else
                mButtonHeldElapsed = 0;

            // Input is checked at most once per 0.1 seconds and not at all while a trigger is
            // held.
            if (mButtonElapsed > 0.1 && lTrigger < 0.1 && rTrigger < 0.1)
            {
                mButtonElapsed = 0;
                if (kState.IsKeyDown(Keys.Up) || pState.IsButtonDown(Buttons.DPadUp)||pState.ThumbSticks.Left.Y>=yDeadZone)
                {
                    // Pad moves also record Keys.Up as the last key, which is what blocks a repeat
                    // while the stick or d-pad stays held.
                    if ((lastKeyPressed != Keys.Up) && lastButtonPressed != Buttons.DPadUp && lastButtonPressed != Buttons.LeftStick)
                    {
                        // Up wraps from the first entry to the last of the current column, index 6
                        // in the seven-item left column.
                        if (selectedItem > 0)
                        {
                            selectedItem--;
                        }
                        else
                            if (currentMenu == 1)
                                selectedItem = menuItems.Count - 1;
                            else if (currentMenu == 2)
                                selectedItem = menuItems2.Count - 1;

                        lastKeyPressed = Keys.Up;
                        if (pState.ThumbSticks.Left.Y >= yDeadZone)
                            lastButtonPressed = Buttons.LeftThumbstickUp;
                        else
                            lastButtonPressed = Buttons.DPadUp;
                        pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));
                    }
                }
                if (kState.IsKeyDown(Keys.Down) || pState.IsButtonDown(Buttons.DPadDown) || pState.ThumbSticks.Left.Y <= -yDeadZone)
                {
                    if ((lastKeyPressed != Keys.Down) && lastButtonPressed != Buttons.DPadDown && lastButtonPressed != Buttons.LeftStick)
                    {
                        // Down wraps from the last entry back to 0.
                        if((selectedItem < menuItems.Count-1&&currentMenu==1)|| (selectedItem < menuItems2.Count - 1 && currentMenu == 2))
                            selectedItem++;
                        else
                            selectedItem = 0;

                        lastKeyPressed = Keys.Down;
                        if (pState.ThumbSticks.Left.Y <= -yDeadZone)
                            lastButtonPressed = Buttons.LeftThumbstickDown;
                        else
                            lastButtonPressed = Buttons.DPadDown;
                        pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));
                    }
                }

                // Left and right both toggle between the two columns and reset the selection to
                // the top: values below 1 wrap to 2, and values above 2 wrap to 1.
                if (kState.IsKeyDown(Keys.Left) || pState.IsButtonDown(Buttons.DPadLeft) || pState.ThumbSticks.Left.X <= -xDeadZone)
                {
                    if ((lastKeyPressed != Keys.Left) && lastButtonPressed != Buttons.DPadLeft && lastButtonPressed != Buttons.LeftStick)
                    {
                        currentMenu--;
                        if (currentMenu <= 0)
                            currentMenu = 2;
                        selectedItem = 0;

                        lastKeyPressed = Keys.Left;
                        if (pState.ThumbSticks.Left.X <= -xDeadZone)
                            lastButtonPressed = Buttons.LeftThumbstickLeft;
                        else
                            lastButtonPressed = Buttons.DPadLeft;
                        pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));
                    } 
                }

                if (kState.IsKeyDown(Keys.Right) || pState.IsButtonDown(Buttons.DPadRight) || pState.ThumbSticks.Left.X >= xDeadZone)
                {
                    if ((lastKeyPressed != Keys.Right) && lastButtonPressed != Buttons.DPadRight && lastButtonPressed != Buttons.LeftStick)
                    {
                        currentMenu++;
                        if (currentMenu >= 3)
                            currentMenu = 1;
                        lastKeyPressed = Keys.Right;
                        selectedItem = 0;

                        if (pState.ThumbSticks.Left.X >= xDeadZone)
                            lastButtonPressed = Buttons.LeftThumbstickRight;
                        else
                            lastButtonPressed = Buttons.DPadRight;
                        pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));
                    }
                }
                if (kState.IsKeyDown(Keys.Z) || pState.IsButtonDown(Buttons.A))
                {
                    if ((lastKeyPressed != Keys.Z) && lastButtonPressed != Buttons.A)
                    {
                        lastKeyPressed = Keys.Z;
                        lastButtonPressed = Buttons.A;
                        mButtonHeldElapsed = 0;
                        // An index past the end of the chosen list is caught here: the selection
                        // goes back to 0 and the menu stays open.
                        try
                        {
                            if (currentMenu == 1)
                                return menuItems[selectedItem];
                            else
                                return menuItems2[selectedItem];
                        }
                        catch
                        {
                            selectedItem = 0;
                            return Game1.Mode.Main_Menu;
                        }
                    }
                }
                // X or B leaves the menu by returning Start.
                if (kState.IsKeyDown(Keys.X) || pState.IsButtonDown(Buttons.B))
                {
                    if ((lastKeyPressed != Keys.X) && lastButtonPressed != Buttons.B)
                    {
                        lastKeyPressed = Keys.X;
                        lastButtonPressed = Buttons.B;
                        mButtonHeldElapsed = 0;
                        return Game1.Mode.Start;
                    }
                }

                // Escape or Back returns nothing here; it only becomes the recorded last input.
                if (kState.IsKeyDown(Keys.Escape) || pState.IsButtonDown(Buttons.Back))
                {
                    lastKeyPressed = Keys.Escape;
                    lastButtonPressed = Buttons.Back;
                }
            }
            return Game1.Mode.Main_Menu;
        }

        public void resetCooloff()
        {
            buttonCoolOff = 0;
        }

        /// <summary>
        /// Lets the caller pass on the button still held from the previous screen, so that press is
        /// not read again as a menu action.
        /// </summary>
        internal void setPrevButton(Buttons buttons)
        {
            lastButtonPressed = buttons;
            lastKeyPressed = buttons == Buttons.B ? Keys.X : Keys.Z; // the keyboard's B and A, held from the last screen
        }

        internal void removeContinue()
        {
            // List.Remove returns false if Continue is absent, so a repeated call has no further
            // effect.
            menuItems.Remove(Game1.Mode.Continue);
        }

        internal void setSelectedItem(int item)
        {
            // The index is stored without a range check; the confirm handler's catch resets it to
            // 0 if it lies outside the current list.
            selectedItem = item;
        }
    }

}
