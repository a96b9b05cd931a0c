using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using System.Collections.Generic;

namespace LinkPop
{
    public class PurchaseScreen
    {
        // Used to limit how fast key presses are counted
        float mButtonElapsed = 0.0f;
        // tracks the time since the cool-off timer was last reset
        float buttonCoolOff = 0.0f;
        // the Item that has been selected
        int selectedItem = 0;
        // Variable used to track how long a key is held down
        float mButtonHeldElapsed = 0.0f;
        // The dimensions of the game screen
        Vector2 screenSize = new Vector2();
        // Used to play the menu music
        Sound menuMusic;

        // Variables to hold the sprites
        SpriteFont Font1;
        Vector2 FontPos;
        Texture2D pointer;
        Texture2D background;

        // holds the menu items as they are added
        List<string> menuItems = new List<string>();

        // Variables to track which key was pressed last - used to pervent jumping down menu
        Keys lastKeyPressed = Keys.Z;
        public Buttons lastButtonPressed = Buttons.A;

        // Used to decide how far prthe user must push the analog stick in before a button is pushed
        float xDeadZone = 0.5f;
        float yDeadZone = 0.5f;

        // used when drawing the cursor - to give it random colours
        Random rand = new Random();
        // the colour of the cursor
        Color pointerCol = Color.White;

        /// <summary>
        /// Mode returned after a press. updateKeyboard changes it to Main_Menu unless it is Quit.
        /// </summary>
        public Game1.Mode startMode = Game1.Mode.Instructions;
        /// <summary>
        /// Constructor of the purchase screen
        /// Used to give defualt intiialsation
        /// </summary>
        /// <param name="game"></param>
        /// <param name="soundPlayer"></param>
        public PurchaseScreen(Game game, Sound soundPlayer)
        {
            // Uses its own ContentManager, so this screen's assets are loaded separately from the
            // game's content.
            ContentManager Content = new ContentManager(game.Services);
            GraphicsDevice device = game.GraphicsDevice;// create a contenmanger and a graphics device objectt
            Content.RootDirectory = "Content";
            pointer = Content.Load<Texture2D>("point");
            background = Content.Load<Texture2D>("PURCHASESCREEN");
            menuMusic = soundPlayer;// get the sound player
            Font1 = Content.Load<SpriteFont>("h1"); // set the sprite for the font
            // Centre of the menu text. On the 1280x720 screen this is horizontally centred and
            // lower down.
            FontPos = new Vector2(640, 510); // set the font spritebatch position
            menuItems.Add("Continue"); // add the items that will be printed menu

            screenSize.X = 1280;
            screenSize.Y = 720;

            // Starts with a random cursor colour. A new one is picked on every up or down move.
            pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255)); // make sure the pointer col is messed up so it starts doing pretty colours
        }
        /// <summary>
        /// Updates the Purchase screen
        /// </summary>
        /// <param name="elapsed">the time that has elapsed since the last update</param>
        /// <returns></returns>
        internal Game1.Mode Update(float elapsed)
        {
            // Called every frame while the start mode is Main_Menu, not only once on entry.
            if (startMode == Game1.Mode.Main_Menu)
            {
                menuMusic.playCue(0);
            }
            // Stops accumulating just past 10 so the timer can't grow without bound. resetCooloff
            // sets it back to 0.
            if (buttonCoolOff <= 10)
                buttonCoolOff += elapsed;

            int itemPressed = updateKeyboard(elapsed); // update the keyboard
            menuMusic.Update(elapsed);
            // Restarts cue 0 under the same name when it stops, so the menu music loops while the
            // start mode is Main_Menu.
            if (!menuMusic.getCue(0).IsPlaying && startMode == Game1.Mode.Main_Menu)
            {
                string cueName = menuMusic.getCue(0).Name;
                menuMusic.newCue(0, cueName);
            }
            // Any press returns startMode, which updateKeyboard has just set to Main_Menu unless
            // it was Quit.
            if (itemPressed != -1) // if an item was pressed
            {
                return (startMode); // back to the previous menu screen
            }
            // While still in trial, the screen stays on Purchase. Once bought, the game goes to
            // the main menu.
            if (Guide.IsTrialMode == true)
            {
                return Game1.Mode.Purchase;
            }
            else
            {
                return Game1.Mode.Main_Menu; // the full game goes to the main menu
            }
        }
        /// <summary>
        /// Draws the menu items
        /// </summary>
        /// <param name="spriteBatch">the spritebatch that should be used to draw the menu items</param>
        internal void Draw(SpriteBatch spriteBatch)
        {
            // Drawn at the texture's own size from the top-left, so the image is expected to match
            // the 1280x720 screen.
            spriteBatch.Draw(background, new Rectangle(0, 0, background.Width, background.Height), Color.White);
            string tmpString = "";
            // assmble the string that will draw all the menu items
            for (int i = 0; i < menuItems.Count; i++)
            {
                // Underscores in item names are displayed as spaces.
                tmpString += menuItems[i].ToString().Replace('_', ' ');
                tmpString += "\n";
            }
            // measure the string
            Vector2 StringSize = Font1.MeasureString(tmpString);
            // center it
            Vector2 FontOrigin = StringSize / 2;
            // set the postion of the cursor
            Vector2 PointerPos = new Vector2(0, pointer.Height / 4);
            // set the posiont of a rectangle to the cursor
            Rectangle pointerRect = new Rectangle((int)(FontPos.X + Font1.MeasureString(tmpString).X/2)+pointer.Width, (int)(FontPos.Y- Font1.MeasureString(tmpString).Y/2 + (selectedItem * Font1.LineSpacing)), pointer.Width, pointer.Height);
        }
        /// <summary>
        /// Updates the keyboard
        /// </summary>
        /// <param name="elapsed">the amount of time that passed since the last update</param>
        /// <returns>returns the controll binding flag that was pressed</returns>
        private int updateKeyboard(float elapsed)
        {
            //collect the device's states
            KeyboardState tmpKeyboard = Keyboard.GetState();
            // Only the pad of the controller in use is read.
            GamePadState tmpPad = GamePad.GetState(LinkPop.general.controllerInUse);

            mButtonElapsed += elapsed; // add the time elapsed since last check
            // Releasing the last key clears it, and so does holding it for more than 0.7 seconds,
            // so a held key can be accepted again.
            if ((tmpKeyboard.IsKeyUp(lastKeyPressed) && tmpPad.IsButtonUp(lastButtonPressed)) || mButtonHeldElapsed > 0.7f) // if the last key pressed has been released
            {
                // (Keys)0 is Keys.None. Buttons.BigButton stands for "no pad button" in the checks
                // below.
                lastKeyPressed = (Keys)0; // set the last key pressed to none
                lastButtonPressed = Buttons.BigButton;// set the last controller button pressed to none
            }
            if (tmpKeyboard.IsKeyDown(lastKeyPressed) || tmpPad.IsButtonDown(lastButtonPressed))
            { // if the last key is still being held down
                mButtonHeldElapsed += elapsed; // add to the length it has been held down for
            }
            else
            { // otherwise
                mButtonHeldElapsed = 0.0f; // set the time it has been held down back to 0
            }
            // Input is read at most once per 0.1 seconds. The timer resets only when a read
            // happens.
            if (mButtonElapsed > 0.1) // has a key beed pressed less than a 10th of a second ago (makes sur the user doesn't jump through the menu)
            {
                mButtonElapsed = 0.0f; // if it wasn't pressed very recently, remove it's timer
                if (tmpKeyboard.IsKeyDown(Keys.Up) || tmpPad.IsButtonDown(Buttons.DPadUp) || tmpPad.ThumbSticks.Left.Y >= yDeadZone)
                {  // if up was pressed 
                    // The && means any matching last key or button blocks the move. Stick input
                    // records DPadUp, so it is gated the same way.
                    if (lastKeyPressed != Keys.Up && lastButtonPressed != Buttons.DPadUp && lastButtonPressed != Buttons.LeftStick)
                    { // and up wasn't pressed last time
                        if (selectedItem > 0)  // and the item selected isn't a higher place in the menu
                        {
                            selectedItem--; // move up the list
                        }
                        else // if the first item is already selected
                        {
                            // Wraps to the last item. With the single "Continue" entry, up and
                            // down always leave selectedItem at 0.
                            selectedItem = menuItems.Count - 1; // move to the last item in the menu
                        }
                        lastKeyPressed = Keys.Up; // record that up was pressed
                        lastButtonPressed = Buttons.DPadUp;// record that up was pressed
                        pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255)); // randomly set the pointer col
                    }
                }
                if (tmpKeyboard.IsKeyDown(Keys.Down) || tmpPad.IsButtonDown(Buttons.DPadDown) || tmpPad.ThumbSticks.Left.Y <= -yDeadZone)
                { // if down was pressed 
                    if (lastKeyPressed != Keys.Down && lastButtonPressed != Buttons.DPadDown && lastButtonPressed != Buttons.LeftStick)
                    { // and down wasn't pressed last time
                        if (selectedItem < menuItems.Count - 1) // and the item selected isn't the last in the menu
                        {
                            selectedItem++; // move down the list
                        }
                        else
                        {
                            selectedItem = 0;  // move to the first item in the menu
                        }
                        lastKeyPressed = Keys.Down;// record that down was pressed
                        lastButtonPressed = Buttons.DPadDown;// record that down was pressed
                        pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255)); // randomly set the pointer col
                    }
                }
                if (tmpKeyboard.IsKeyDown(Keys.Z) || tmpPad.IsButtonDown(Buttons.A))
                {// if X is pressed
                    if (lastKeyPressed != Keys.Z && lastButtonPressed != Buttons.A)
                    { // and X wasn't pressed last time
                        lastKeyPressed = Keys.Z; // record that X wasl pressed
                        lastButtonPressed = Buttons.A;  // record that up X pressed
                        // Quit is kept so a pending quit isn't overwritten. Any other start mode
                        // is replaced by Main_Menu.
                        if (startMode != Game1.Mode.Quit) {  startMode = Game1.Mode.Main_Menu; }  // and send to main menu
                        // Returns 0 here, which differs from -1, so Update returns startMode.
                        return selectedItem; // return the controll code = 0
                    }
                }
                if (tmpKeyboard.IsKeyDown(Keys.X) || tmpPad.IsButtonDown(Buttons.B))// if O is pressed
                { // and O wasn't pressed last time
                    if (lastKeyPressed != Keys.X && lastButtonPressed != Buttons.B)
                    {
                        lastKeyPressed = Keys.X; // record that O was pressed
                        lastButtonPressed = Buttons.B;// record that O was pressed
                        if (startMode != Game1.Mode.Quit) { startMode = Game1.Mode.Main_Menu; } // and send to main menu
                        return selectedItem; // return the controll code = 0
                    }
                }
                if (tmpKeyboard.IsKeyDown(Keys.Y) || tmpPad.IsButtonDown(Buttons.Y))
                {// if Y is pressed
                    if (lastKeyPressed != Keys.Y && lastButtonPressed != Buttons.Y)
                    { // and Y wasn't pressed last time

                        // The Marketplace opens only for a profile signed in to Live. Otherwise a
                        // message box is shown, and its callback offers sign-in.
                        if (SignedInGamer.SignedInGamers[general.controllerInUse] != null && SignedInGamer.SignedInGamers[general.controllerInUse].IsSignedInToLive) {//check if they are signed into live
                            Guide.ShowMarketplace(general.controllerInUse);
                        }
                        else {//if they are not signed into live, inform the player
                            Guide.BeginShowMessageBox(general.controllerInUse,"Live Account Required",
                                  "You need to have a Live account to purchase this game. Please sign in with a Live enabled Account then press Y again to purchase.\r\n\r\nThank you for supporting Bluefinch Studio.", new string[] { "Ok" }, 0, MessageBoxIcon.Alert, new AsyncCallback(ConfirmSignInAccepted), null);
                        }
                        lastKeyPressed = Keys.Y; // record that Y was pressed
                        lastButtonPressed = Buttons.Y;  // record that Y was pressed
                    }
                }
                // record that escape or back was pressed
                if (tmpKeyboard.IsKeyDown(Keys.Escape) || tmpPad.IsButtonDown(Buttons.Back))
                {
                    // These are only recorded as the last key, so a held Escape or Back blocks the
                    // other keys until released. No mode change happens here.
                    lastKeyPressed = Keys.Escape;
                    lastButtonPressed = Buttons.Back;
                }
            }
            return -1; // return the controll code = -1 
        }
        /// <summary>
        /// resets the cooloff timer to 0
        /// </summary>
        public void resetCooloff()
        {
            buttonCoolOff = 0.0f;
        }

        private void ConfirmSignInAccepted(IAsyncResult result)
        {
            if (Guide.IsVisible)
                Guide.EndShowMessageBox(result);
            // Waits until the Guide has closed, because the sign-in prompt cannot open while
            // another Guide screen is still visible.
            do { } while (Guide.IsVisible);
            if (!Guide.IsVisible)
                Guide.ShowSignIn(1, false);
        }

    }
}
