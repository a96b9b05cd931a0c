/*
 * Runs a two-player versus mode on top of PuzzleLink. The base class keeps player one's board and
 * the shared level state, while this class adds player two's grid, cursor column, connector
 * colour, input handling and a queue of garbage to be dropped on player two. Each Update ages
 * grid2's blocks and drops columns after clears. When player two's chain ends, it banks the
 * pending score and hands the chain multiplier to the base update. A shared timer adds a line to
 * both grids at once, and Draw renders grid2 with shaking and pad rumble as columns near the
 * cursor. NewGame must run before Update or Draw, since only NewGame creates grid2.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

namespace LinkPop
{
    /// <summary>
    /// Player two's multiplier and score counters (multiplierPlayerTwo, scoreToPlayerTwo,
    /// scoreTotalPlayerTwo) are inherited fields, while its grid, cursor and garbage queue are
    /// declared here.
    /// </summary>
    public class TwoPlayer : PuzzleLink
    {
        Texture2D guide;
        Texture2D puzzleBlockPlayer;
        /// <summary>
        /// FIFO of garbage piece sizes 3, 2 or 1, filled by Update from getPunishment and consumed
        /// from the front by dealPunishment2; replaced with an empty list by NewGame and whenever
        /// grid2 overflows.
        /// </summary>
        public List<int> punishments2 = new List<int>();

        /// <summary>
        /// Pixel origin of grid2; cells are 45 pixels apart, so column 8 is drawn at x = 780 + 8 *
        /// 45 = 1140.
        /// </summary>
        int xPos2 = 780;
        int yPos2 = 120;
        /// <summary>
        /// Colour of player two's current connector chain, passed into and returned from
        /// fireConnector, removeAllConnectors and DropDownBlocks; Draw joins a connector to
        /// neighbours of this colour.
        /// </summary>
        protected Color? currentConnectorColour2;
        GamePadRumble rumble;
        /// <summary>
        /// Indexed [column, row], 9 columns by 11 rows; the row index grows downward on screen
        /// toward the cursor drawn below the last row.
        /// </summary>
        public PuzzleBlock[,] grid2;
        /// <summary>
        /// Cursor column, kept within 0..8 by updateKeyboard2.
        /// </summary>
        protected int playerPosition2;
        /// <summary>
        /// Recomputed every Update: true while any block in rows 0..9 of grid2 is still in the
        /// removing state, which holds off firing, connector removal and line adds for player two.
        /// </summary>
        public bool waitingToDrop;
        /// <summary>
        /// A thumbstick axis must reach at least half deflection to count as a direction.
        /// </summary>
        float xDeadZone = 0.5f;
        float yDeadZone = 0.5f;

        int scoreTotal;

        int scoreToAdd;

        /// <summary>
        /// Seconds since lines were last added to both grids, compared against the inherited
        /// blockAddAt.
        /// </summary>
        float blocksTimer;
        /// <summary>
        /// Multiplier handed to base.Update on this frame; zeroed straight after that call.
        /// </summary>
        int punishToTheForceOf;
        /// <summary>
        /// Seconds into the current rumble pulse cycle, advanced by Draw.
        /// </summary>
        float rumbleTimer;
        /// <summary>
        /// Counts Update passes in which grid2 finished removing blocks since it was last idle;
        /// queued garbage is dealt only once this reaches 4.
        /// </summary>
        int noDrops;

        public TwoPlayer(Game game)
            : base(game)
        {
            // Rumble is bound to player two's pad, so danger shaking never reaches player one's
            // controller.
            rumble = new GamePadRumble(general.player2);

            ContentManager content = new ContentManager(game.Services);
            GraphicsDevice gd = game.GraphicsDevice;

            content.RootDirectory = "Content";

            guide = content.Load<Texture2D>("guide");
            puzzleBlockPlayer = content.Load<Texture2D>("puzzleBlockPlayer");
            // Replaces the base play-area texture with the two-board layout.
            playArea = content.Load<Texture2D>("playArea2Player");

            // Drives block shake, garbage column choice and stage media choice.
            generator = new Random();

            xPos = 120;
            level = 2;

        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Poll timer: player two's input is acted on at most once per 0.1 seconds.
        /// </summary>
        float mButtonElapsed;
        /// <summary>
        /// How long the remembered press has been held; once past 0.7 seconds it is forgotten, so a
        /// held direction repeats.
        /// </summary>
        float mButtonHeldElapsed;

        Keys lastKeyPressed;
        Buttons lastButtonPressed = Buttons.BigButton; // none yet: MonoGame never counts Buttons.None as up or down

        internal override void updateKeyboard(GameTime elapsed)
        {
            // Player one's input stays with the base handler, told the mode is Two_Player; player
            // two is read separately by updateKeyboard2 at the end of Update.
            base.updateKeyboard(elapsed, Game1.Mode.Two_Player);
        }


        public override Game1.Mode Update(GameTime gameTime)
        {
            isLevelStartQuote = false;
            // Converts incoming punishment into queued pieces of 3, then 2, then 1: for example,
            // getPunishment 6 gives 5 extra, split as one 3 (5 / 3) and one 2 (5 % 3 / 2), with no
            // 1s; 8 gives 7, split as two 3s and one 1.
            int extraPunishment = getPunishment - 1;

            if (extraPunishment > 0)
            {
                int threes = extraPunishment / 3;
                int twos = extraPunishment % 3 / 2;
                int ones = extraPunishment % 3 % 2;

                for (int i = 0; i < threes; i++)
                {
                    punishments2.Add(3);
                }

                for (int i = 0; i < twos; i++)
                {
                    punishments2.Add(2);
                }

                for (int i = 0; i < ones; i++)
                {
                    punishments2.Add(1);
                }
            }

            float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // Rumble timing is stepped every frame, even while nothing is shaking.
            rumble.Update(ref elapsed);

            bool blocksCleared = false;
            waitingToDrop = false;

            // Only rows 0..9 are aged here; a block that reports removed is nulled so
            // DropDownBlocks can close the gap.
            for (int i = 0; i < 9; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    if (grid2[i, j] != null)
                    {
                        grid2[i, j].Update(gameTime);
                        if (grid2[i, j].state == PuzzleBlock.blockState.removing)
                        {
                            waitingToDrop = true;
                        }
                        if (grid2[i, j].state == PuzzleBlock.blockState.removed)
                        {
                            blocksCleared = true;
                            grid2[i, j] = null;
                        }
                    }
                }
            }

            // A clear drops the columns and may change the chain colour, and each such pass
            // extends the chain count.
            if (blocksCleared)
            {
                currentConnectorColour2 = DropDownBlocks(grid2, currentConnectorColour2);
                noDrops++;
            }
            else if (!waitingToDrop)
            {
                // With nothing removed and nothing still removing, the chain is over: its
                // multiplier goes to this frame's base update, the multiplier resets to 1, and
                // pending points are banked. Idle frames after the first therefore pass a
                // multiplier of 1.
                punishToTheForceOf = multiplierPlayerTwo;
                multiplierPlayerTwo = 1;
                scoreTotalPlayerTwo += scoreToPlayerTwo;
                scoreToPlayerTwo = 0;
                noDrops = 0;
            }

            // Garbage lands on grid2 only on a clearing pass with no further removals pending, and
            // only after at least four clearing passes in the chain.
            if (blocksCleared && !waitingToDrop && noDrops >= 4)
            {
                dealPunishment2();
            }


            // Frames with a clear or a pending removal pass 0 here, because punishToTheForceOf was
            // zeroed after the previous call.
            Game1.Mode result = base.Update(gameTime, punishToTheForceOf, true);

            punishToTheForceOf = 0;

            modeSpecificUpdate();

            // New lines wait out player two's removals, the level-start quote, level completion
            // and game over; isLevelStartQuote was reset at the top of Update, so only base.Update
            // can set it again.
            if (blocksTimer >= blockAddAt && !isLevelComplete && !isGameOver && !waitingToDrop && !isLevelStartQuote)
            {
                addnewLines();
                blocksTimer = 0;
            }

            // The timer advances after the check, so lines are added on the first frame after
            // blockAddAt is reached.
            blocksTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

            updateKeyboard2(gameTime);

            // A Stage_Attack result from the shared base update is reported as Two_Player, so that
            // result never switches modes out of this one.
            if (result == Game1.Mode.Stage_Attack)
                return Game1.Mode.Two_Player;
            else
                return result;
        }


        internal override void Draw(SpriteBatch sBatch, GameTime gameTime, float aspectRatio)
        {
            base.Draw(sBatch, gameTime, aspectRatio, true);

            // The column guide sits 6 pixels left of the cursor column and shifts 45 pixels per
            // column.
            sBatch.Draw(guide, new Rectangle((xPos2 - 6) + (45 * playerPosition2), yPos2, guide.Width,guide.Height), Color.White);

            bool shake = false;
            bool shakeTwo = false;

            // A column is in danger when row 8 holds a non-connector block, and in heavy danger
            // when row 9 does too; either flag on any column drives the rumble below.
            for (int i = 0; i < 9; i++)
            {
                bool top = false;
                bool bottom = false;
                if (grid2[i, 8] != null&&grid2[i,8].isConnector==false)
                {
                    top = true;
                    shake = true;
                    if (grid2[i, 9] != null && grid2[i, 9].isConnector==false)
                    {
                        bottom = true;
                        shakeTwo = true;
                    }
                }
                for (int j = 0; j < 11; j++)
                {
                    if (grid2[i, j] != null)
                    {
                        // Frame 14 is used for plain blocks and for connectors with no linked
                        // neighbour.
                        int frame = 14;
                        if (grid2[i, j].isConnector)
                        {
                            bool up = false;
                            bool down = false;
                            bool left = false;
                            bool right = false;

                            // A neighbour links if it is a connector or matches the current chain
                            // colour; bounds checks keep columns within 0..8 and rows within
                            // 0..10.
                            if (i - 1 >= 0)
                            {
                                if (grid2[i - 1, j] != null)
                                {
                                    if (grid2[i - 1, j].colour == currentConnectorColour2 || grid2[i - 1, j].isConnector)
                                        left = true;
                                }
                            }
                            if (i + 1 < 9)
                            {
                                if (grid2[i + 1, j] != null)
                                {
                                    if (grid2[i + 1, j].colour == currentConnectorColour2 || grid2[i + 1, j].isConnector)
                                        right = true;
                                }
                            }
                            if (j - 1 >= 0)
                            {
                                if (grid2[i, j - 1] != null)
                                {
                                    if (grid2[i, j - 1].colour == currentConnectorColour2 || grid2[i, j - 1].isConnector)
                                        up = true;
                                }
                            }
                            if (j + 1 < 11)
                            {
                                if (grid2[i, j + 1] != null)
                                {
                                    if (grid2[i, j + 1].colour == currentConnectorColour2 || grid2[i, j + 1].isConnector)
                                        down = true;
                                }
                            }


                            // Full crosses are tested first, then T-joins, corners, straights and
                            // single ends. For example, a connector linked only up and right gets
                            // frame 0, and one linked up, right and down gets frame 6.
                            if (up && down && left && right)
                            {
                                frame = 9;
                            }
                            else if (up && right && down)
                            {
                                frame = 6;
                            }
                            else if (down && left && up)
                            {
                                frame = 7;
                            }
                            else if (left && right && up)
                            {
                                frame = 8;
                            }
                            else if (left && right && down)
                            {
                                frame = 15;
                            }
                            else if (up && right)
                            {
                                frame = 0;
                            }
                            else if (right && down)
                            {
                                frame = 1;
                            }
                            else if (down && left)
                            {
                                frame = 2;
                            }
                            else if (left && up)
                            {
                                frame = 3;
                            }
                            else if (left && right)
                            {
                                frame = 4;
                            }
                            else if (up && down)
                            {
                                frame = 5;
                            }
                            else if (up)
                            {
                                frame = 10;
                            }
                            else if (right)
                            {
                                frame = 11;
                            }
                            else if (down)
                            {
                                frame = 12;
                            }
                            else if (left)
                            {
                                frame = 13;
                            }
                        }

                        Vector2 shakeAmount = new Vector2();

                        if (top)
                        {
                            // Next(4) - 2 jitters light danger by -2..1 pixels; heavy danger
                            // replaces it with Next(10) - 5, giving -5..4.
                            shakeAmount = new Vector2(generator.Next(4) - 2, generator.Next(4) - 2);
                        }

                        if (bottom)
                        {
                            shakeAmount = new Vector2(generator.Next(10) - 5, generator.Next(10) - 5);
                        }

                        grid2[i, j].Draw(sBatch, new Rectangle((xPos2 + i * 45) + (int)shakeAmount.X, (yPos2 + j * 45) + (int)shakeAmount.Y, 0, 0), frame);
                    }
                }
            }

            // Heavy danger pulses at full strength and light danger at half strength. Each pulse
            // fires when the timer is exactly 0 or inside 0.35..0.6 seconds; with no danger the
            // timer is held at 0.
            if (shakeTwo && !isLevelComplete && !isGameOver)
            {
                if ((rumbleTimer == 0) || (rumbleTimer >= 0.35 && rumbleTimer <= 0.6))
                {
                    rumble.ShakePad(0.3f, 1f, 1f);
                }
            }
            else if (shake && !isLevelComplete && !isGameOver)
            {
                if ((rumbleTimer == 0) || (rumbleTimer >= 0.35 && rumbleTimer <= 0.6))
                {
                    rumble.ShakePad(0.3f, 0.5f, 0.5f);
                }
            }
            else if(shakeTwo==false&&shake==false)
            {
                rumbleTimer = 0;
            }

            if (shake || shakeTwo)
            {
                rumbleTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            // The cycle restarts at 1.2 seconds under heavy danger and at 1.7 seconds otherwise.
            // For example, light danger pulses at 0 and 0.35..0.6, then is silent until 1.7.
            if (shakeTwo && rumbleTimer >= 1.2)
            {
                rumbleTimer = 0;
            }
            else if (rumbleTimer >= 1.7)
            {
                rumbleTimer = 0;
            }

            // The cursor is drawn in yellow below the last row (11 * 45 pixels down), aligned with
            // playerPosition2.
            sBatch.Draw(puzzleBlockPlayer, new Rectangle((xPos2 - 25) + (45 * playerPosition2), (yPos2 - 15) + 11 * 45, puzzleBlockPlayer.Width, puzzleBlockPlayer.Height), Color.Yellow);
        }

        internal override void NewGame()
        {
            punishments2 = new List<int>();
            base.NewGame();

            // grid2 is rebuilt from empty and seeded with four lines; a seed line that overflows
            // would end the game at once.
            grid2 = new PuzzleBlock[9, 11];

            for (int i = 0; i < 4; i++)
            {
                addnewLine2();
            }
        }

        internal void addnewLine2()
        {
            // addnewLine reports true when the line does not fit. causedGameOver = 2 marks player
            // two as the one who overflowed, and both garbage queues are emptied so none is dealt
            // after the end.
            bool gameover = addnewLine(-1, grid2);
            if (gameover)
            {
                causedGameOver = 2;
                isGameOver = true;
                gameOverTime = DateTime.Now;
                punishments = new List<int>();
                punishments2 = new List<int>();
            }
        }

        void addNewLinesToEnemy(int times)
        {
            // Adds the given number of lines to the base board only, through the one-argument
            // addnewLine.
            for (int i = 0; i < times; i++)
            {
                addnewLine(-1);
            }
        }


        internal override void addnewLines()
        {
            // The timed line lands on player one's board, then player two's; an overflow on grid2
            // ends the game through addnewLine2.
            addnewLine(-1);
            addnewLine2();
        }

        internal virtual void updateKeyboard2(GameTime elapsed)
        {
            // Reads the keyboard and player two's pad. Player two's keys are O, P, A, S, D, Up,
            // Down and F1.
            KeyboardState keyState = Keyboard.GetState();
            GamePadState gamePadState = GamePad.GetState(general.player2);
            if (isGameOver)
            {
                return;
            }

            // A disconnected pad opens the pause screen and records Escape/Start as the last
            // press, both in the pause screen and here.
            if (gamePadState.IsConnected == false)
            {
                pause.show = true;
                pause.lastKeyPressed = Keys.Escape;
                pause.lastButtonPressed = Buttons.Start;
                pause.mButtonElapsed = 0;
                this.lastKeyPressed = Keys.Escape;
                this.lastButtonPressed = Buttons.Start;
            }

            mButtonElapsed += (float)elapsed.ElapsedGameTime.TotalSeconds;

            // Forgetting the last press happens before the held-time check. A press held past 0.7
            // seconds is cleared and its hold time drops to 0 on the same frame, so the next poll
            // re-registers it: a held move repeats roughly every 0.7–0.8 seconds.
            if ((keyState.IsKeyUp(lastKeyPressed) && gamePadState.IsButtonUp(lastButtonPressed)) || mButtonHeldElapsed > 0.7f)
            {
                lastKeyPressed = Keys.None;
                lastButtonPressed = Buttons.BigButton;
            }

            if (keyState.IsKeyDown(lastKeyPressed) || gamePadState.IsButtonDown(lastButtonPressed))
            {
                mButtonHeldElapsed += (float)elapsed.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                mButtonHeldElapsed = 0;
            }


            // All actions below run only on a poll tick. Each is skipped while its own key or
            // button is still the remembered press, so a held input acts once per repeat cycle.
            if (mButtonElapsed > 0.1)
            {
                mButtonElapsed = 0;
                if (keyState.IsKeyDown(Keys.F1) || gamePadState.IsButtonDown(Buttons.Start))
                {
                    pause.show = true;
                    pause.lastKeyPressed = Keys.Escape;
                    pause.lastButtonPressed = Buttons.Start;
                    pause.mButtonElapsed = 0;
                    this.lastKeyPressed = Keys.Escape;
                    this.lastButtonPressed = Buttons.Start;
                }


                // Up and Down only record the press; they do not move the cursor or change the
                // grid.
                if (keyState.IsKeyDown(Keys.Up) || gamePadState.IsButtonDown(Buttons.DPadUp) || gamePadState.ThumbSticks.Left.Y <= -yDeadZone)
                {
                    if (lastKeyPressed != Keys.Up && lastButtonPressed != Buttons.DPadUp && lastButtonPressed != Buttons.LeftThumbstickUp && !gamePadState.IsButtonDown(Buttons.A))
                    {
                        lastKeyPressed = Keys.Up;
                        if (gamePadState.IsButtonDown(Buttons.DPadUp))
                            lastButtonPressed = Buttons.DPadUp;
                        if (gamePadState.ThumbSticks.Left.Y <= -yDeadZone)
                            lastButtonPressed = Buttons.LeftThumbstickUp;
                    }
                }
                if (keyState.IsKeyDown(Keys.Down) || gamePadState.IsButtonDown(Buttons.DPadDown) || gamePadState.ThumbSticks.Left.Y >= yDeadZone)
                {
                    if (lastKeyPressed != Keys.Down && lastButtonPressed != Buttons.DPadDown && lastButtonPressed != Buttons.LeftThumbstickDown && !gamePadState.IsButtonDown(Buttons.A))
                    {
                        lastKeyPressed = Keys.Down;
                        if (gamePadState.IsButtonDown(Buttons.DPadDown))
                            lastButtonPressed = Buttons.DPadDown;
                        if (gamePadState.ThumbSticks.Left.Y >= yDeadZone)
                            lastButtonPressed = Buttons.LeftThumbstickDown;
                    }
                }
                // Moving is ignored while A is held, so firing and stepping never happen on the
                // same poll; the cursor stops at column 8 on the right and at 0 on the left.
                if (keyState.IsKeyDown(Keys.P) || gamePadState.IsButtonDown(Buttons.DPadRight) || gamePadState.ThumbSticks.Left.X >= xDeadZone || gamePadState.IsButtonDown(Buttons.RightShoulder))
                {
                    if (lastKeyPressed != Keys.P && lastButtonPressed != Buttons.DPadRight && lastButtonPressed != Buttons.LeftThumbstickRight && lastButtonPressed != Buttons.RightShoulder && !gamePadState.IsButtonDown(Buttons.A))
                    {
                        if (playerPosition2 < 8)
                            playerPosition2+=1;
                        lastKeyPressed = Keys.P;
                        if (gamePadState.IsButtonDown(Buttons.DPadRight))
                            lastButtonPressed = Buttons.DPadRight;
                        if (gamePadState.ThumbSticks.Left.X >= xDeadZone)
                            lastButtonPressed = Buttons.LeftThumbstickRight;
                        if(gamePadState.IsButtonDown(Buttons.RightShoulder))
                            lastButtonPressed = Buttons.RightShoulder;
                    }
                }
                if (keyState.IsKeyDown(Keys.O) || gamePadState.IsButtonDown(Buttons.DPadLeft) || gamePadState.ThumbSticks.Left.X <= -xDeadZone || gamePadState.IsButtonDown(Buttons.LeftShoulder))
                {
                    if (lastKeyPressed != Keys.O && lastButtonPressed != Buttons.DPadLeft && lastButtonPressed != Buttons.LeftThumbstickLeft && lastButtonPressed != Buttons.LeftShoulder && !gamePadState.IsButtonDown(Buttons.A))
                    {
                        if (playerPosition2 > 0)
                            playerPosition2-=1;
                        lastKeyPressed = Keys.O;
                        if (gamePadState.IsButtonDown(Buttons.DPadLeft))
                            lastButtonPressed = Buttons.DPadLeft;
                        if (gamePadState.ThumbSticks.Left.X <= -xDeadZone)
                            lastButtonPressed = Buttons.LeftThumbstickLeft;
                        if (gamePadState.IsButtonDown(Buttons.LeftShoulder))
                            lastButtonPressed = Buttons.LeftShoulder;
                    }
                }
                // During play, A fires a connector up the cursor column unless removals are
                // pending. After level completion, it advances only once the level is fully
                // complete.
                if (keyState.IsKeyDown(Keys.A) || gamePadState.IsButtonDown(Buttons.A))
                {
                    if (lastKeyPressed != Keys.A && lastButtonPressed != Buttons.A)
                    {
                        if (!isLevelComplete)
                        {
                            if (!waitingToDrop)
                            {
                                currentConnectorColour2 = fireConnector(elapsed, grid2, playerPosition2, currentConnectorColour2);
                            }
                        }
                        else
                        {
                            if (isLevelFullyComplete)
                            {
                                NextLevel();
                            }
                        }
                        lastKeyPressed = Keys.A;
                        lastButtonPressed = Buttons.A;
                    }
                }
                // B or S clears all of player two's connectors, returning the new chain colour.
                if (keyState.IsKeyDown(Keys.S) || gamePadState.IsButtonDown(Buttons.B))
                {
                    if (lastKeyPressed != Keys.S && lastButtonPressed != Buttons.B)
                    {
                        if (!isLevelComplete && !waitingToDrop)
                        {
                            currentConnectorColour2 = removeAllConnectors(grid2, currentConnectorColour2);
                        }
                        lastKeyPressed = Keys.S;
                        lastButtonPressed = Buttons.B;
                    }
                }
                // X or D pushes an extra line onto player two's own grid, which can end the game
                // if it overflows.
                if (keyState.IsKeyDown(Keys.D) || gamePadState.IsButtonDown(Buttons.X))
                {
                    if (lastKeyPressed != Keys.D && lastButtonPressed != Buttons.X)
                    {
                        if (!isLevelComplete&&!waitingToDrop)
                        {
                           addnewLine2();
                        }
                        lastKeyPressed = Keys.D;
                        lastButtonPressed = Buttons.X;
                    }
                }
            }
        }

         internal override void Draw2(SpriteBatch sBatch, GameTime gameTime, float aspectRatio)
        {
             // The shared second draw pass runs with its two-player flag set.
             base.Draw2(sBatch, gameTime, aspectRatio,true);   
        }

         private Random generator; 

         internal override void loadStageMedia()
         {
             // Each Next(1, 7) call yields 1..6. The first result is discarded and only advances
             // the generator, and music, background and character are drawn independently, so
             // their numbers need not match.
             generator.Next(1, 7);
             sound.stopCue(0);
             sound.newCue(0,"LinkPop"+ generator.Next(1, 7));

             background = globalLoader.Load<Texture2D>("puzzleLinkBG" + generator.Next(1, 7));
             bgChar = globalLoader.Load<Texture2D>("bgChar" + generator.Next(1, 7));
         }

         /// <summary>
         /// Empty and never calls the base version, so this mode does no position setup here.
         /// </summary>
         internal override void SetUpPositions()
         {
         }


         /// <summary>
         /// Pops the oldest queued piece and drops one block into each affected column, at that
         /// column's first empty row from row 0 down to row 9. A column full through row 9 gets
         /// nothing.
         /// </summary>
         public override void dealPunishment2()
         {
             if (punishments2.Count > 0)
             {
                 int dealtPunishment = punishments2[0];
                 punishments2.RemoveAt(0);

                 // A 3 drops a block into all nine columns.
                 if (dealtPunishment == 3)
                 {
                     for (int i = 0; i < 9; i++)
                     {
                         for (int j = 0; j < 10; j++)
                         {
                             if (grid2[i,j] == null)
                             {
                                 addNewBlock(i, j, grid2, 0);
                                 break;
                             }
                         } 
                     }
                 }
                 else if (dealtPunishment == 2)
                 {
                     // A 2 covers four adjacent columns, starting at 0..4, so the last column is
                     // at most 7.
                     int colStart = generator.Next(0, 5);
                     for (int i = colStart; i < colStart+4; i++)
                     {
                         for (int j = 0; j < 10; j++)
                         {
                             if (grid2[i,j] == null)
                             {
                                 addNewBlock(i, j, grid2, 0);
                                 break;
                             }
                         } 
                     }
                 }
                 else if (dealtPunishment == 1)
                 {
                     // A 1 covers two adjacent columns, starting at 0..6, so the last column is at
                     // most 7 and always within the grid.
                     int colStart = generator.Next(0, 7);
                     for (int i = colStart; i < colStart+2; i++)
                     {
                         for (int j = 0; j < 10; j++)
                         {
                             if (grid2[i,j] == null)
                             {
                                 addNewBlock(i, j, grid2, 0);
                                 break;
                             }
                         } 
                     }
                 }
             }
         }
    }
}
