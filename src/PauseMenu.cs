/*
 * A pause menu for the game modes. Actions are added in order with addToMenu, Update turns
 * keyboard and gamepad input into a chosen action, and Draw renders the list, a pointer beside the
 * selected entry and a hint line. Input is polled at most every 0.1 seconds. An input that has
 * just acted is ignored until it is released or held past 0.7 seconds, which gives a slow
 * auto-repeat. Update returns a non-None action only on the poll where Z or A confirms; X, B,
 * Escape and Back close the instructions or hide the menu instead.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace LinkPop
{
    public class PauseMenu
    {

        /// <summary>
        /// Whether the menu is open. Input handling clears it when the player backs out.
        /// </summary>
        bool iShow = false;
        public bool show { get { return iShow; } set { iShow = value; } }

        public enum action { None, Menu, Restart, Options, Retire, Return_To_Game, Music, Instructions, Background };

        /// <summary>
        /// The last input that acted, used to ignore repeats. Keys.None and Buttons.BigButton stand
        /// for the cleared state.
        /// </summary>
        public Keys lastKeyPressed = Keys.None;
        public Buttons lastButtonPressed;
        /// <summary>
        /// mButtonElapsed adds up time toward the 0.1 s poll interval, and mButtonHeldElapsed
        /// measures how long the last input has been held.
        /// </summary>
        public float mButtonElapsed;
        private float mButtonHeldElapsed;
        /// <summary>
        /// Ten fixed slots filled from the front; action.None marks an empty slot, and drawing and
        /// counting skip it.
        /// </summary>
        action[] menuAction;
        action selectedAction;
        int selectedItem;
        Dictionary<action, string> message;

        Texture2D pointer;
        Texture2D pauseBG;
        SpriteFont Font1;
        float xDeadZone = 0.5f;
        float yDeadZone = 0.5f;
        public bool showInstructions = false;
        Random generator;
        Color pointerCol = Color.White;
        Vector2 screenSize;
        public PauseMenu(GraphicsDevice theDevice, ContentManager theLoader, Texture2D background)
        {

            // This overload leaves pauseBG null, so Draw skips the background panel.
            pauseBG = null;

            pointer = theLoader.Load<Texture2D>("point");
            Font1 = theLoader.Load<SpriteFont>("h1");
            setUpLoactionsForThings();
        }
        public PauseMenu(GraphicsDevice theDevice, ContentManager theLoader)
        {

            pauseBG = theLoader.Load<Texture2D>("pause");
            pointer = theLoader.Load<Texture2D>("point");
            Font1 = theLoader.Load<SpriteFont>("h1");
            setUpLoactionsForThings();
        }
        void setUpLoactionsForThings()
        {

            generator = new Random();
            // The menu holds at most ten entries, and addToMenu ignores any beyond that.
            menuAction = new action[10];

            // The layout assumes a 1280×720 screen.
            screenSize.X = 1280;
            screenSize.Y = 720;
            // Hint text for each action. Draw looks up the selected action here, so every action
            // placed on the menu needs an entry, and Options has none.
            message= new Dictionary<action, string>();
            message.Add(action.Return_To_Game, "Get back to the action");
            message.Add(action.Menu, "Go back to the main menu");
            message.Add(action.Restart, "Try again");
            message.Add(action.Retire, "Quit out and save your high score");
            message.Add(action.Music, "Do you want the\r\nmusic on or off?");
            message.Add(action.Instructions, "View the instructions for this mode");
            message.Add(action.Background, "Background too bright?\r\nTurn it down a notch");
        }

        public void Draw(SpriteBatch theSpriteBatch)
        {
            Draw(theSpriteBatch, 0, 0);
        }

        public void Draw(SpriteBatch theSpriteBatch,int addExtraToY, int extraXForPointer)
        {

            if (pauseBG != null)
            {
                // The panel is centred on the screen, then moved 20 pixels left and 30 pixels up.
                Rectangle d = new Rectangle((int)(screenSize.X / 2) - pauseBG.Width / 2 - 20, (int)(screenSize.Y / 2 - pauseBG.Height / 2) - 30, pauseBG.Width, pauseBG.Height);
                theSpriteBatch.Draw(pauseBG, d, Color.White);
            }

            String mString = "";

            int extraForMusicString = 0;
            int extraForBackgroundString = 0;

            foreach (action menuItem in menuAction)
            {
                if (menuItem != action.None)
                {
                    string extra = "";
                    // The Music and Background entries show their current setting from general as
                    // ": ON" or ": OFF".
                    if (menuItem == action.Music)
                    {
                        extra = ": OFF";

                        if (general.audioEnabled)
                        {
                            extra = ": ON";
                        }
                        // The suffix width is kept only when this toggle is the selected entry, so
                        // the pointer moves past the suffix only on that row.
                        if (menuAction[selectedItem] == action.Music)
                        {
                            extraForMusicString = (int)Font1.MeasureString(extra).X;
                        }
                    }
                    if (menuItem == action.Background)
                    {
                        extra = ": OFF";

                        if (general.displayBackground)
                        {
                            extra = ": ON";
                        }
                        if (menuAction[selectedItem] == action.Background)
                        {
                            extraForBackgroundString = (int)Font1.MeasureString(extra).X;
                        }
                    }
                    // Underscores become spaces, so Return_To_Game is shown as "Return To Game",
                    // and each entry is its own line.
                    mString += menuItem.ToString().Replace('_', ' ');
                    mString += extra + "\n";
                }



            }

            // An origin at half the measured block size centres the whole list on pos, raised by
            // 15 pixels.
            Vector2 Center = Font1.MeasureString(mString) / 2;
            Center.Y += 15;

            Vector2 pos = new Vector2(640, 380 + addExtraToY);

            theSpriteBatch.DrawString(Font1, mString, pos, Color.Black,
                0f, Center, 1f, SpriteEffects.None, 0.5f);




            Vector2 pointerOrigin = new Vector2(0, pointer.Height / 2);


            // The pointer is rotated a quarter turn about its left middle. Its X is past the width
            // of the selected raw enum name plus any toggle suffix, minus a quarter of the text
            // width. Its Y is the top of the text block plus one line spacing per index, raised 30
            // pixels.
            theSpriteBatch.Draw(pointer, new Rectangle((int)(extraXForPointer + pos.X +
                Font1.MeasureString(menuAction[selectedItem].ToString()).X) +
                extraForMusicString + extraForBackgroundString - (int)Center.X / 2,
                (int)(pos.Y - Font1.MeasureString(mString).Y / 2 + selectedItem *
                Font1.LineSpacing - 30), pointer.Width, pointer.Height),
                null, pointerCol, MathHelper.PiOver2, pointerOrigin,
                SpriteEffects.None, 1f);



            Vector2 messagePos = new Vector2(630, 510 + addExtraToY);

            // The hint is drawn at half scale and centred on (630, 510 + addExtraToY).
            Vector2 messageCenter = Font1.MeasureString(message[menuAction[selectedItem]]) / 2;
            theSpriteBatch.DrawString(Font1, message[menuAction[selectedItem]], messagePos, Color.Black,
                0f, messageCenter, 0.5f, SpriteEffects.None, 0.5f);
                
            


        }

        public action Update(float elapsed)
        {
            // This resets on every call, so a confirmed action is reported on one call only.
            selectedAction = action.None;

          
                UpdateKeyboard(elapsed);

            return selectedAction;
        }


        public void UpdateKeyboard(float elapsed)
        {

            KeyboardState ks = Keyboard.GetState();
            // Input is read from the gamepad named by general.controllerInUse.
            GamePadState gpState = GamePad.GetState(general.controllerInUse);

            mButtonElapsed += elapsed;

            // The last input is cleared once both its key and its button are up, or after it has
            // been held 0.7 s, so the same input can act again.
            if (ks.IsKeyUp(lastKeyPressed) && gpState.IsButtonUp(lastButtonPressed) || mButtonHeldElapsed>0.7f)
            {
                lastKeyPressed = Keys.None;
                lastButtonPressed = Buttons.BigButton;
            }

            // Held time grows only while the last input is still down and returns to 0 otherwise.
            if (ks.IsKeyDown(lastKeyPressed) || gpState.IsButtonDown(lastButtonPressed))
            {
                mButtonHeldElapsed += elapsed;
            }
            else
            {
                mButtonHeldElapsed = 0;
            }

            // Inputs are examined only once more than 0.1 s has built up, and then the accumulator
            // resets.
            if (mButtonElapsed > 0.1)
            {
                mButtonElapsed = 0;
                // The stick counts as up at 0.5 or more on the Y axis and as down at −0.5 or less.
                if (ks.IsKeyDown(Keys.Up) || gpState.IsButtonDown(Buttons.DPadUp) || (gpState.ThumbSticks.Left.Y >= yDeadZone))
                {

                    if (lastKeyPressed != Keys.Up && lastButtonPressed != Buttons.DPadUp && lastButtonPressed != Buttons.LeftStick)
                    {


                        // Moving up from the first item wraps to the last filled slot, and moving
                        // down from the last item wraps to 0.
                        if (selectedItem > 0)
                            selectedItem--;
                        else
                        {
                            selectedItem = getNoMenuItems() - 1;
                        }

                        lastKeyPressed = Keys.Up;
                        if (gpState.ThumbSticks.Left.Y >= yDeadZone)
                        {
                            lastButtonPressed = Buttons.LeftThumbstickUp;
                        }
                        else
                        {
                            lastButtonPressed = Buttons.DPadUp;
                        }
                        // Each move gives the pointer a new random colour, with each channel from
                        // 0 to 254.
                        pointerCol = new Color((byte)generator.Next(255), (byte)generator.Next(255), (byte)generator.Next(255));

                    }



                }

                if (ks.IsKeyDown(Keys.Down) || gpState.IsButtonDown(Buttons.DPadDown) || (gpState.ThumbSticks.Left.Y <= -yDeadZone))
                {
                    if (lastKeyPressed != Keys.Down && lastButtonPressed != Buttons.DPadDown && lastButtonPressed != Buttons.LeftStick)
                    {
                        if (selectedItem < getNoMenuItems() - 1)
                            selectedItem++;
                        else
                        {
                            selectedItem = 0;
                        }


                        lastKeyPressed = Keys.Down;

                        if (gpState.ThumbSticks.Left.Y <= -yDeadZone)
                        {
                            lastButtonPressed = Buttons.LeftThumbstickDown;
                        }
                        else
                        {
                            lastButtonPressed = Buttons.DPadDown;
                        }


                        pointerCol = new Color((byte)generator.Next(255), (byte)generator.Next(255), (byte)generator.Next(255));
                    }
                }

                if (ks.IsKeyDown(Keys.Z) || ((gpState.IsButtonDown(Buttons.A))))
                {
                    if (lastKeyPressed != Keys.Z && lastButtonPressed != Buttons.A)
                    {

                        // If the instructions are open, confirming closes them; only otherwise is
                        // the selected action returned.
                        if (showInstructions)
                            showInstructions = false;
                        else
                           selectedAction = menuAction[selectedItem];

                        
                            lastKeyPressed = Keys.Z;
                            lastButtonPressed = Buttons.A;
                        
                    }
                }

                //Back to game
                if (ks.IsKeyDown(Keys.X) || ((gpState.IsButtonDown(Buttons.B))))
                {
                    if (lastKeyPressed != Keys.X && lastButtonPressed != Buttons.B)
                    {
                        lastKeyPressed = Keys.X;
                        lastButtonPressed = Buttons.B;
                        if (showInstructions)
                            showInstructions = false;
                        else
                        {
                            // Closing hides the menu and resets the selection to the first item.
                            show = false;
                            selectedItem = 0;
                        }
                                              
                    }
                }

                //Back to game
                if (ks.IsKeyDown(Keys.Escape) || ((gpState.IsButtonDown(Buttons.Back))))
                {
                        // No last-input check guards this branch, so it acts on every 0.1 s poll
                        // while the key or button is held.
                        lastKeyPressed = Keys.Escape;
                        lastButtonPressed = Buttons.Back;
                        if (showInstructions)
                            showInstructions = false;
                        else
                        {
                            show = false;
                            selectedItem = 0;
                        }
                }

            }


        }


        public void addToMenu(action actionToAdd)
        {
            // The action goes into the first empty slot. A full menu drops it, and duplicates are
            // accepted.
            for (int i = 0; i < menuAction.Length; i++)
            {
                if (menuAction[i] == action.None)
                {
                    menuAction[i] = actionToAdd;
                    break;
                }
            }           
        }

        private int getNoMenuItems()
        {
            // This count of filled slots is the wrap bound, which assumes filled slots run
            // contiguously from 0, as addToMenu keeps them.
            int count = 0;
            foreach (action theAction in menuAction)
            {
                if (theAction !=action.None)
                {
                    count++;
                }
            }

            return count;
        }

    }
}
