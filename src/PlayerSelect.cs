/*
 * Runs a two-player join screen: each of the four gamepads can claim player one by pushing left or
 * player two by pushing right, and the screen reports which game mode should run next. Update
 * calls updateKeyboard once per frame, which reads the keyboard and all pads, changes the
 * playerOne and playerTwo slots and may set startPlaying. Update then turns that flag into the
 * Two_Player mode and stops the menu music. Draw reads the same two slots to place each pad's icon
 * in a left, centre or right column. The chosen pads are handed on through the general class's
 * player1 and player2 fields.
 */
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
    public class PlayerSelect : GameComponent
    {
        Texture2D background = null;
        Texture2D controller = null;
        Texture2D selectionRing = null;
        Texture2D pressA = null;

        /// <summary>
        /// Set by updateKeyboard when a game should start, then read and cleared by Update in the
        /// same frame.
        /// </summary>
        private bool startPlaying = false;

        /// <summary>
        /// Loads the four screen textures from the Content folder through its own content manager
        /// and keeps the shared music player so the menu music can be stopped when play starts.
        /// </summary>
        public PlayerSelect(Game game, Sound musicPlayer) : base(game)
        {
            ContentManager loader = new ContentManager(game.Services);
            GraphicsDevice theDevice = game.GraphicsDevice;
            loader.RootDirectory = "Content";
            background = loader.Load<Texture2D>("playerSelect");
            controller = loader.Load<Texture2D>("controller");
            selectionRing = loader.Load<Texture2D>("selectionRing");
            pressA = loader.Load<Texture2D>("pressAtoContinue");
            menuMusic = musicPlayer;
        }
        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Seconds since pad input was last acted on; the selection block in updateKeyboard runs
        /// only once this passes 0.2, so a held direction steps at most about five times a second.
        /// </summary>
        private float mButtonElapsed = 0;
        /// <summary>
        /// Seconds the recorded key or button has stayed down; past 0.7 the record is cleared so a
        /// held input counts as fresh again.
        /// </summary>
        private float mButtonHeldElapsed = 0;

        /// <summary>
        /// Keys.None and Buttons.BigButton serve as the "nothing held" values for these two fields.
        /// </summary>
        private Keys lastKeyPressed = Keys.None;
        private Buttons lastButtonPressed;
        private Sound menuMusic;
        /// <summary>
        /// Null while the slot is unclaimed, otherwise the pad index holding player one; playerTwo
        /// works the same way.
        /// </summary>
        private PlayerIndex? playerOne;
        private PlayerIndex? playerTwo;
        /// <summary>
        /// Stick X must reach half its travel, -0.5 or 0.5, to count as a left or right press.
        /// </summary>
        private float xDeadZone = .5f;
        /// <summary>
        /// Because startPlaying is checked after updateKeyboard returns, it overrides an early
        /// Main_Menu result. With Enter and X both down, the first pad pass sets the flag and X
        /// returns Main_Menu, but this method still returns Two_Player.
        /// </summary>
        public Game1.Mode Update(GameTime gameTime)
        {
            Game1.Mode toReturn = updateKeyboard((float)gameTime.ElapsedGameTime.TotalSeconds);
            base.Update(gameTime);
            if (startPlaying)
            {
                startPlaying = false;
                toReturn = Game1.Mode.Two_Player;
                // Stops the menu music as the screen hands over to the game.
                menuMusic.stopCue(0);
            }
            return toReturn;
        }
        internal void Draw(SpriteBatch sBatch)
        {
            sBatch.Draw(background, new Rectangle(0, 0, background.Width, background.Height), Color.White);
            List<PlayerIndex> players = new List<PlayerIndex>();
            players.Add(PlayerIndex.One);
            players.Add(PlayerIndex.Two);
            players.Add(PlayerIndex.Three);
            players.Add(PlayerIndex.Four);
            int counter = 0;
            foreach (PlayerIndex playerIndex in players)
            {
                // 640 is the centre column for unclaimed pads; 250 and 1030 are the left and right
                // columns for player one and player two.
                int xOffset = 640;
                if (playerIndex == playerOne && playerOne != null)
                {
                    xOffset = 250;
                }
                else
                {
                    if (playerIndex == playerTwo && playerTwo != null)
                    {
                        xOffset = 1030;
                    }
                }

                GamePadState thisPad = GamePad.GetState(playerIndex);

                // Disconnected pads are drawn faded at alpha 100 of 255; connected pads are fully
                // opaque.
                Color theColor = new Color(Color.White, 100);
                if (thisPad.IsConnected)
                {
                    theColor = new Color(Color.White, 255);
                }
                // Each row turns its ring by a different quarter turn in radians: row 0 by -1.57,
                // row 1 by 0, row 2 by 3.14 and row 3 by 1.57.
                float rotation = -1.57f;
                if (counter == 1)
                {
                    rotation = 0;
                }
                if (counter == 2)
                {
                    rotation = 3.14f;
                }
                if (counter == 3)
                {
                    rotation = 1.57f;
                }
                // Rows are 120 pixels apart from y 250, so pad four sits at 250 + 3 * 120 = 610
                // before the icon's centring offset.
                sBatch.Draw(controller, new Rectangle(xOffset - controller.Width / 2, 250 + counter * 120 - controller.Width / 2, controller.Width, controller.Height), theColor);
                // The ring's origin is its centre, so it rotates in place, centred on the column x
                // and 20 pixels above the row line.
                sBatch.Draw(selectionRing, new Rectangle(xOffset, 250 + counter * 120 - 20, selectionRing.Width, selectionRing.Height), null, theColor, rotation, new Vector2(selectionRing.Width / 2, selectionRing.Height / 2), SpriteEffects.None, 1);
                counter++;
            }

            // The continue prompt appears only when both slots are claimed, matching the A check
            // in updateKeyboard.
            if (playerOne != null && playerTwo != null)
            {
                sBatch.Draw(pressA, new Rectangle(730,450,pressA.Width,pressA.Height), Color.White);
            }
        }

        /// <summary>
        /// Reads the keyboard and all four gamepads. Returns Main_Menu on B or X and otherwise
        /// Player_Select; a start request is signalled through startPlaying, not through the return
        /// value.
        /// </summary>
        public Game1.Mode updateKeyboard(float elapsed)
        {
            KeyboardState keyboardState = Keyboard.GetState();
            GamePadState playerOnePad = GamePad.GetState(PlayerIndex.One);
            GamePadState playerTwoPad = GamePad.GetState(PlayerIndex.Two);
            GamePadState playerThreePad = GamePad.GetState(PlayerIndex.Three);
            GamePadState playerFourPad = GamePad.GetState(PlayerIndex.Four);

            List<GamePadState> allPads = new List<GamePadState>();
            allPads.Add(playerOnePad);
            allPads.Add(playerTwoPad);
            allPads.Add(playerThreePad);
            allPads.Add(playerFourPad);

            List<PlayerIndex> indexes = new List<PlayerIndex>();
            indexes.Add(PlayerIndex.One);
            indexes.Add(PlayerIndex.Two);
            indexes.Add(PlayerIndex.Three);
            indexes.Add(PlayerIndex.Four);

            // Added once per frame before the pad loop, so the 0.2 second gate below opens for all
            // four pads in the same frame.
            mButtonElapsed += elapsed;
            for (int i = 0; i < allPads.Count; i++)
            {
                // Forgets the recorded input once this pad and the keyboard have both let go of
                // it, or after it has been held 0.7 seconds, which lets a held direction repeat.
                if ((keyboardState.IsKeyUp(lastKeyPressed) && allPads[i].IsButtonUp(lastButtonPressed)) || mButtonHeldElapsed > .7f)
                {
                    lastKeyPressed = Keys.None;
                    lastButtonPressed = Buttons.BigButton;
                }

                // The keyboard is tested on every pass, so a held key adds the frame time once for
                // each of the four pads. Only the fourth pad's pass resets the timer, and only
                // when that pass finds nothing held.
                if ((keyboardState.IsKeyDown(lastKeyPressed) || allPads[i].IsButtonDown(lastButtonPressed)))
                {
                    mButtonHeldElapsed += elapsed;
                }
                else
                {
                    if (i == 3)
                    {
                        mButtonHeldElapsed = 0;
                    }
                }
                //// There are faster ways i could do this.. I fail
                if (mButtonElapsed > 0.2)
                {
                    // Reset on the last pad so all four pads get their turn in the frame the gate
                    // opens.
                    if (i == 3)
                    {
                        mButtonElapsed = 0;
                    }
                    // If this pad is player two, pushing left releases it; otherwise the pad
                    // claims player one, but only while that slot is free.
                    if (allPads[i].IsButtonDown(Buttons.DPadLeft) || allPads[i].ThumbSticks.Left.X <= -xDeadZone)
                    {
                        if (playerTwo != null && indexes[i] == playerTwo.Value)
                        {
                            playerTwo = null;
                        }
                        else
                        {
                            if (playerOne == null)
                            {
                                playerOne = indexes[i];
                            }
                        }
                        // If the D-pad and the stick are both pushed, the stick value, set second,
                        // is the one recorded.
                        lastKeyPressed = Keys.Left;
                        if (allPads[i].IsButtonDown(Buttons.DPadLeft))
                        {
                            lastButtonPressed = Buttons.DPadLeft;
                        }
                        if (allPads[i].ThumbSticks.Left.X <= -xDeadZone)
                        {
                            lastButtonPressed = Buttons.LeftThumbstickLeft;
                        }
                    }
                    // Mirrors the left case. Because release is tested before claim, a pad holding
                    // one slot returns to the centre before it can take the other.
                    if (allPads[i].IsButtonDown(Buttons.DPadRight) || allPads[i].ThumbSticks.Left.X >= xDeadZone)
                    {
                        if (playerOne != null && indexes[i] == playerOne.Value)
                        {
                            playerOne = null;
                        }
                        else
                        {
                            if (playerTwo == null)
                            {
                                playerTwo = indexes[i];
                            }
                        }
                        lastKeyPressed = Keys.Right;
                        if (allPads[i].IsButtonDown(Buttons.DPadRight))
                        {
                            lastButtonPressed = Buttons.DPadRight;
                        }
                        if (allPads[i].ThumbSticks.Left.X >= xDeadZone)
                        {
                            lastButtonPressed = Buttons.LeftThumbstickRight;
                        }
                    }
                    // B on any pad leaves at once, before the remaining pads are read.
                    if (allPads[i].IsButtonDown(Buttons.B))
                    {
                        lastButtonPressed = Buttons.B;
                        return Game1.Mode.Main_Menu;
                    }
                }
                // Converts player one's PlayerIndex to its position in allPads. The default 4
                // remains only while player one is unclaimed, and the A check below is then
                // skipped.
                int playerOnePadIndex = 4;
                if (playerOne != null)
                {
                    if (playerOne.Value == PlayerIndex.One)
                    {
                        playerOnePadIndex = 0;
                    }
                    if (playerOne.Value == PlayerIndex.Two)
                    {
                        playerOnePadIndex = 1;
                    }
                    if (playerOne.Value == PlayerIndex.Three)
                    {
                        playerOnePadIndex = 2;
                    }
                    if (playerOne.Value == PlayerIndex.Four)
                    {
                        playerOnePadIndex = 3;
                    }
                }
                if (playerOne != null && playerTwo != null)
                {
                    // Only player one's pad can confirm with A.
                    if (allPads[playerOnePadIndex].IsButtonDown(Buttons.A))
                    {
                        general.player1 = playerOne.Value;
                        general.player2 = playerTwo.Value;
                        //Exit this menu and load a two player game.
                        startPlaying = true;
                    }
                }
                // Enter starts a game with pads One and Two, whatever has been chosen on screen.
                if (keyboardState.IsKeyDown(Keys.Enter))
                {
                    general.player1 = PlayerIndex.One;
                    general.player2 = PlayerIndex.Two;
                    //Exit this menu and load a two player game.
                    startPlaying = true;
                }
                if (keyboardState.IsKeyDown(Keys.X))
                {
                    return Game1.Mode.Main_Menu;
                }
            }
            // No exit this frame, so the selection screen stays.
            return Game1.Mode.Player_Select;
        }
    }
}
