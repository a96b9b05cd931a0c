/*
 * Runs one board of a block-linking puzzle on a 9-column by 11-row grid, where new lines enter at
 * row 0 (drawn at the top) and push older rows toward row 9, next to the player's cursor. The
 * player fires connector blocks up a column, and same-coloured groups that a shot joins are marked
 * for removal. Update drives timers, menus, removal animations and gravity, and DropDownBlocks and
 * COMBO chain any new matches into a growing multiplier that feeds the pending score. Draw renders
 * the board and HUD, and Draw2 renders overlays and the 3D avatar. Most grid methods take an
 * explicit grid and colour, and a grid other than this instance's own is scored into the
 * player-two fields, so a derived mode can run the same rules on a second board.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using AvatarAnimationBlendingSample;

namespace LinkPop
{
    /// <summary>
    /// Holds the whole state of one board and its presentation. The virtual hooks (SetUpPositions,
    /// ResetLives, addnewLines, modeSpecificUpdate, pushedBlocksOffStage, dealPunishment2,
    /// loadStageMedia) let a derived mode change line feeding, loss handling and level flow while
    /// reusing the grid rules.
    /// </summary>
    public class PuzzleLink : GameComponent
    {

        /// <summary>
        /// Screen position of grid cell (0,0). Every cell is drawn 45 pixels apart from it, and
        /// particle positions use the same formula. Because these are static, every instance shares
        /// them, and each NewGame resets them through SetUpPositions.
        /// </summary>
        public static int xPos = 470;
        public static int yPos = 120;

        /// <summary>
        /// The pause menu offers return, menu, music and background toggles, and the gameOver menu
        /// offers restart and menu. Update reads whichever one is active in place of normal play.
        /// </summary>
        public PauseMenu pause;
        public PauseMenu gameOver;

        /// <summary>
        /// Per-stage backdrop that loadStageMedia replaces. Draw shows it only when
        /// general.displayBackground is set.
        /// </summary>
        public Texture2D background;

        /// <summary>
        /// Content manager built in the constructor and kept so loadStageMedia can load the stage
        /// and level images by name later.
        /// </summary>
        public ContentManager globalLoader;

        /// <summary>
        /// Rumble controller bound to general.controllerInUse at construction. In two-player
        /// drawing, Draw rebinds it to general.player1 whenever the bound controller differs.
        /// </summary>
        private GamePadRumble rumble;

        //block assets
        private Texture2D triangle;
        private Texture2D moon;
        private Texture2D star;
        private Texture2D happy;
        private Texture2D normal;
        private Texture2D lightning;
        private Texture2D circle;

        /// <summary>
        /// Marker drawn under the cursor column, tinted orange, just past the last grid row.
        /// </summary>
        private Texture2D puzzleBlockPlayer;

        private Texture2D bomb;

        private Texture2D diceTex;

        /// <summary>
        /// Concrete texture handed to every PuzzleBlock this class creates, alongside the
        /// bomb-timer font and dice texture.
        /// </summary>
        public Texture2D concreteTex;

        private Texture2D guide;
        private Texture2D oldPaper;
        private Texture2D pokerChip;
        public Texture2D playArea;
        public Texture2D bgChar;
        private Texture2D brickWall;

        private Texture2D connector;

        /// <summary>
        /// Draw2 stamps levelComplete after stage 6 and stageComplete after every other stage,
        /// scaling it with the paper overlay opacity.
        /// </summary>
        private Texture2D levelComplete;
        private Texture2D stageComplete;

        private SpriteFont tempFont;
        /// <summary>
        /// Font passed into every PuzzleBlock constructor, including connectors.
        /// </summary>
        private SpriteFont fontForBombTimer;

        private SpriteFont fontStampSmall;
        private SpriteFont fontStampLarge;

        private SpriteFont punkSmall;

        /// <summary>
        /// Accumulates frame time so updateKeyboard acts on input at most once per 0.1 seconds.
        /// </summary>
        private float mButtonElapsed;
        /// <summary>
        /// How long the last key or button has been held. Past 0.7 seconds, the last-pressed memory
        /// is cleared so a held direction repeats.
        /// </summary>
        private float mButtonHeldElapsed;
        /// <summary>
        /// Remembered last input, used for edge detection: an action fires only when its key and
        /// button differ from these, so a held press does not repeat until released or held past
        /// 0.7 seconds.
        /// </summary>
        private Keys lastKeyPressed;
        private Buttons lastButtonPressed;

        /// <summary>
        /// Indexed [column, row]. Rows 0 to 9 hold play blocks, and row 10 can only receive a
        /// connector fired beneath a block in row 9. A null entry is an empty cell.
        /// </summary>
        public PuzzleBlock[,] grid;

        private Random generator = new Random();
        /// <summary>
        /// Palette new blocks are drawn from. NewGame rebuilds it from the level, and addColour
        /// appends only colours not already present.
        /// </summary>
        private List<Color> colours;

        /// <summary>
        /// Cursor column, kept within 0 to 8 by updateKeyboard. It also picks the column
        /// fireConnector shoots up.
        /// </summary>
        private int playerPosition = 0;
        /// <summary>
        /// Colour of the current connector chain. Null means the next shot takes the colour of the
        /// first non-concrete block it hits. Clearing connectors or dropping blocks resets it to
        /// null.
        /// </summary>
        private Color? currentConnectorColour = null;



        /// <summary>
        /// Count of lines pushed in since the last NewGame, starting at 4 after its pre-fill.
        /// addnewLine compares it with clearBlocksAt for white blocks and tests it with modulo for
        /// bomb and number-block lines.
        /// </summary>
        public int linesServed = 0;

        /// <summary>
        /// Set when a shot links only white blocks. While set, modeSpecificUpdate makes
        /// LevelComplete vanish one row per update until the grid is empty, and then
        /// isLevelFullyComplete is set.
        /// </summary>
        public bool isLevelComplete = false;
        public bool isLevelFullyComplete = false;

        /// <summary>
        /// True while any block is in its removing state or during the level-start countdown. It
        /// blocks firing, clearing connectors, manual lines and timed lines until blocks have
        /// settled.
        /// </summary>
        private bool waitingToDrop = false;

        protected bool shouldSaveSettings = false;

        private int clearBlocksAt = 10;
        /// <summary>
        /// Cleared at the start of each Update so the closing cue in COMBO starts at most once per
        /// frame.
        /// </summary>
        private bool playingComboSound = false;

        /// <summary>
        /// Queue of punishment sizes (3, 2 or 1) built from Update's punishment argument.
        /// dealPunishment removes and applies one entry from the front at a time.
        /// </summary>
        public List<int> punishments = new List<int>();

        /// <summary>
        /// Multiplier captured when the board settles, read and cleared by getPunishment.
        /// </summary>
        private int punishToTheForceOf = 0;

        /// <summary>
        /// Seconds between automatic new lines. NextLevel sets it to 10 - level, so level 4 adds a
        /// line every 6 seconds.
        /// </summary>
        public float blockAddAt = 6f;
        private float blocksTimer = 0;
        /// <summary>
        /// Counts the level-start phase. Update ends it after 2 seconds, and Draw2 switches from
        /// READY to GO after 1.4 seconds.
        /// </summary>
        private float levelStartTimer = 0;
        public bool isGameOver = false;
        private bool levelCelebrate = false;

        /// <summary>
        /// Alpha of the old-paper overlay, 0 to 255, stepped by 2 per Draw2 call. It also sets the
        /// completion stamp size.
        /// </summary>
        private int bgOpacity = 255;

        /// <summary>
        /// Seconds since the danger rumble began. Draw pulses the pad at 0 and between 0.35 and
        /// 0.6, then wraps the timer.
        /// </summary>
        private float rumbleTimer = 0;

        private bool isLevelStart = true;

        public string GameOverText = "Game Over";
        /// <summary>
        /// Restart from the game-over menu is accepted only once two seconds have passed since this
        /// time.
        /// </summary>
        public DateTime gameOverTime = DateTime.Now;

        /// <summary>
        /// While true, Draw2 shows the level title and quote, play is held, and the first A or Z
        /// press only dismisses it.
        /// </summary>
        public bool isLevelStartQuote = true;

        /// <summary>
        /// Row index at which LevelComplete plays the celebration. The value -1 means none has been
        /// picked for this clear-out yet.
        /// </summary>
        private int levelCelebrateAt = -1;

        //quote level connection
        private string[] title = new string[8];
        /// <summary>
        /// Indexed by level in Draw2, with eight entries covering levels 0 to 7.
        /// </summary>
        private string[] quotes = new string[8];

        /// <summary>
        /// Who lost: pushedBlocksOffStage writes 1. Draw2 turns 1 or 2 into a winner message in
        /// two-player mode.
        /// </summary>
        public int causedGameOver = -1;

        /// <summary>
        /// Level to return to when restarting after a game over, set by startWithLevel.
        /// </summary>
        private int startedLevel = 0;
        /// <summary>
        /// Number of block-clearing passes since the board last settled. Update releases one queued
        /// punishment on each clearing pass once this reaches 4 and nothing else is still being
        /// removed.
        /// </summary>
        private int noDrops = 0;

        public int level = 1;
        /// <summary>
        /// Six stages make a level, and NextLevel wraps stage 7 to stage 1 of the next level.
        /// </summary>
        public int stage = 1;

        //scoring
        public int scoreTotalPlayerTwo = 0;
        /// <summary>
        /// Pending player-two score, fed by addToScore whenever the grid passed is not this
        /// instance's own grid.
        /// </summary>
        public int scoreToPlayerTwo = 0;

        public int multiplierPlayerTwo = 1;

        /// <summary>
        /// Chain multiplier that COMBO increments for every chained combo start. Update resets it
        /// to 1 once nothing is still being removed.
        /// </summary>
        private int multiplier = 1;
        private int scoreTotal = 0;
        /// <summary>
        /// Points earned during the current chain, moved into scoreTotal when the board settles so
        /// the whole chain is banked at once.
        /// </summary>
        private int scoreToAdd = 0;

        private int currentHighScore = 0;

        /// <summary>
        /// Running chip balance from number-block links. chips holds the on-screen chip objects it
        /// spawns, and dice holds the die values removed in the latest link.
        /// </summary>
        public int diceChips = 0;
        public List<int> dice = new List<int>();
        public List<PokerChip> chips = new List<PokerChip>();

        ExplosionParticleSystem explosion;
        ExplosionSmokeParticleSystem smoke;

        //stores animations for avatar
        AvatarAnimationBlendingSample.AvatarBlendedAnimation blendedAnimation;

        AvatarRenderer avRenderer;
        AvatarDescription avDesc;
        AvatarAnimation avAnimation;

        public Sound sound;
        
        //controller deadzone variables
        float xDeadZone = 0.5f;
        float yDeadZone = 0.5f;

        //avatar animation
        bool avatarIdle = true;

        /// <summary>
        /// Loads every asset before calling NewGame, because addnewLine needs block textures and
        /// fonts. The avatar renderer also has to exist before changeAvatarLighting runs.
        /// </summary>
        public PuzzleLink(Game game)
            : base(game)
        {
            // Generate a new Content Manager
            ContentManager c = new ContentManager(game.Services);
            // New content manager rooted at "Content", separate from the game's own, and kept in
            // globalLoader for later stage loads.
            GraphicsDevice device = game.GraphicsDevice;
            c.RootDirectory = "Content";
            globalLoader = c;

            //generate a new pause menu
            pause = new PauseMenu(device, c);
            // Menu entries appear in the order they are added.
            pause.addToMenu(PauseMenu.action.Return_To_Game);
            pause.addToMenu(PauseMenu.action.Menu);
            pause.addToMenu(PauseMenu.action.Music);
            pause.addToMenu(PauseMenu.action.Background);

            //generate game over menu
            gameOver = new PauseMenu(device, c, null);
            gameOver.addToMenu(PauseMenu.action.Restart);
            gameOver.addToMenu(PauseMenu.action.Menu);

            // load block assets

            triangle = c.Load<Texture2D>("puzzleBlockTriangle");
            moon = c.Load<Texture2D>("puzzleBlockMoon");
            star = c.Load <Texture2D>("puzzleBlockStar");
            happy = c.Load<Texture2D>("puzzleBlockHappy");
            lightning = c.Load<Texture2D>("puzzleBlockLightening");
            bomb = c.Load<Texture2D>("puzzleBlockBomb");
            normal = c.Load<Texture2D>("puzzleBlock");
            circle = c.Load<Texture2D>("puzzleBlockCircle");
            concreteTex = c.Load<Texture2D>("puzzleBlockConcrete");
            puzzleBlockPlayer = c.Load<Texture2D>("puzzleBlockPlayer");
            connector = c.Load<Texture2D>("connector");
            pokerChip = c.Load<Texture2D>("pokerChip");
            playArea = c.Load<Texture2D>("playArea");
            brickWall = c.Load<Texture2D>("brickWall");
            levelComplete = c.Load<Texture2D>("puzzleLinkLevelComplete");
            stageComplete = c.Load<Texture2D>("stageComplete");
            fontForBombTimer = c.Load<SpriteFont>("myFont");
            fontStampSmall = c.Load<SpriteFont>("fontStampSmall");
            fontStampLarge = c.Load<SpriteFont>("fontStampLarge");
            punkSmall = c.Load<SpriteFont>("punkSmall");
            guide = c.Load<Texture2D>("guide");
            diceTex = c.Load<Texture2D>("dice");
            oldPaper = c.Load<Texture2D>("oldpaper1");

            //particles
            explosion = new ExplosionParticleSystem(game, 2);
            smoke = new ExplosionSmokeParticleSystem(game, 2);

            //sound
            sound = new Sound(5);

            //rumbe
            rumble = new GamePadRumble(general.controllerInUse);

            #region Create Avatars
            if (avDesc == null)
            {
                //avatars
                if (Gamer.SignedInGamers.Count > 0)
                {
                    avDesc = Gamer.SignedInGamers[general.controllerInUse].Avatar;
                }
                else
                {
                    avDesc = AvatarDescription.CreateRandom();
                }
                
                avRenderer = new AvatarRenderer(avDesc);
                //avatar animation initially standing
                blendedAnimation = new AvatarBlendedAnimation(new AvatarAnimation(AvatarAnimationPreset.Stand0));

                //light avatar nicely
                changeAvatarLighting();
            }
            
            #endregion

            // Titles and quotes share an index, the level number, so level 3 shows title[3] above
            // quotes[3].
            title[0] = "The ";
            title[1] = "The Homeless";
            title[2] = "The Poor";
            title[3] = "The Desolate";
            title[4] = "The Authority";
            title[5] = "The Rich";
            title[6] = "The Leader";
            title[7] = "";

            quotes[0] = "to err is to be human";
            quotes[1] = "\"We think sometimes that poverty is only being hungry, naked and homeless.\r\n" +
                "The poverty of being unwanted, unloved and uncared for is the greatest poverty.\"\r\n - Mother Teresa of Calcutta";
            quotes[2] = "\"The rich would have to eat money if the poor did not provide food.\"\r\n - Russian Proverb";
            quotes[3] = "\"No soul is desolate as long as there is a human being\r\n" +
                "for whom it can feel trust and reverence.\"\r\n - T.S. Eliot";
            quotes[4] = "\"Authority founded on injustice is never of long duration.\"\r\n - Seneca";
            quotes[5] = "\"No man is rich enough to buy back his past.\"\r\n - Oscar Wilde";
            quotes[6] = "\"The ear of the leader must ring with the voices of the people.\"\r\n - Woodrow T. Wilson";
            quotes[7] = "";

            GameOverText = "Game Over";
            
            // Builds the first grid using the default level of 1, giving a two-colour palette.
            NewGame();
            
        }

        /// <summary>
        /// Linear scan over the palette, so adding a colour that is already present leaves the list
        /// unchanged.
        /// </summary>
        public void addColour(Color newCol)
        {
            bool isNew = true;
            foreach (Color col in colours) //ensure can't add colour twice
            {
                if (col == newCol)
                {
                    isNew = false;
                }
            }
            if (isNew)
            {
                colours.Add(newCol);
            }
        }

        /// <summary>
        /// Restores the single-player grid origin. It is virtual so a derived mode can place its
        /// board elsewhere before each new grid is built.
        /// </summary>
        internal virtual void SetUpPositions()
        {
            xPos = 470;
            yPos = 120;
        }

        /// <summary>
        /// Resets per-grid state for a fresh board but keeps scoreTotal, level and stage, so it
        /// serves both new stages and restarts. Call it after level is set, because the palette
        /// depends on it.
        /// </summary>
        internal virtual void NewGame()
        {
            SetUpPositions();
            //reset game
            
            scoreToAdd = 0;
            scoreToPlayerTwo = 0;
            multiplier = 1;
            multiplierPlayerTwo = 1;
            linesServed = 0;
            diceChips = 0;
            punishments = new List<int>();

            // Runs before the grid is replaced. On the first call from the constructor, grid is
            // still null, and removeAllConnectors skips a null grid.
            removeAllConnectors();
            
            // sort out grid
            grid = new PuzzleBlock[9, 11];
            // Palette size grows with level: levels 1 to 3 have 2 or 3 colours (Green from level
            // 2), levels 4 and 5 have 4, and level 6 and up have 5.
            colours = new List<Color>();
            colours.Add(Color.Blue);
            colours.Add(Color.Red);
            if (level >= 2)
            {
                colours.Add(Color.Green);
            }
            if (level >= 4)
            {
                colours.Add(Color.Yellow);
            }
            if (level >= 6)
            {
                colours.Add(Color.Purple);
            }

            // Four lines are pushed at the start. Each one increments linesServed and resets
            // blocksTimer, so a stage begins with rows 0 to 3 filled.
            for (int i = 0; i < 4; i++)
            {
                addnewLine();
            }

            
        }

        /// <summary>
        /// Maps a palette colour to its block face. Any colour with no match here, such as Ivory
        /// for number blocks, falls back to the plain block texture.
        /// </summary>
        private Texture2D getTexFromCol(Color newCol)
        {
            if (newCol == Color.Red)
            {
                return star;
            }
            if (newCol == Color.Blue)
            {
                return moon;
            }
            if (newCol == Color.Green)
            {
                return triangle;
            }
            if (newCol == Color.Yellow)
            {
                return lightning;
            }
            if (newCol == Color.Purple)
            {
                return circle;
            }
            if (newCol == Color.White)
            {
                return happy;
            }
            if (newCol == Color.LightGray)
            {
                return bomb;
            }

            return normal;
        }



        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Single-player entry point. A punishment of 0 becomes -1 after the decrement in the main
        /// overload, so nothing is queued.
        /// </summary>
        public virtual Game1.Mode Update(GameTime gameTime)
        {
            return Update(gameTime, 0, false);
        }

        /// <summary>
        /// Advances one frame and returns the mode the game should be in; Stage_Attack means keep
        /// playing. Pause takes priority over game over, which takes priority over play, so only
        /// one of the three branches runs per frame.
        /// </summary>
        public virtual Game1.Mode Update(GameTime gameTime, int punishment, bool isTwoPlayer)
        {
            // all levels done, show the ending
            if (level >= 7)
            {
                sound.stopCue(0);
                return Game1.Mode.Ending;
            }

            #region game punishment check
            // The incoming value is reduced by one before splitting, so 1 adds nothing. For
            // example, 8 becomes 7, which queues 3, 3 and then 1 (7/3 = 2 threes, 7%3 = 1 leaves 0
            // twos and 1 one). Likewise 6 becomes 5, which queues 3 then 2.
            punishment--;
            //nessesary punishment
            if (punishment > 0)
            {
                //add 3 on every divided by 3
                for (int i = 0; i < punishment / 3; i++)
                {
                    punishments.Add(3);
                }

                //add 2 on left over
                for (int i = 0; i < punishment % 3 / 2; i++)
                {
                    punishments.Add(2);
                }

                //add 1 on left over 1
                for (int i = 0; i < punishment % 3 % 2; i++)
                {
                    punishments.Add(1);
                }
            }
            #endregion
            Game1.Mode newMode = Game1.Mode.Stage_Attack;

            playingComboSound = false;
            //if on limited start trial, block player from moving past stage 1
            if(Guide.IsTrialMode && level > 2 && !isTwoPlayer)
            {
                pause.show = false;
                sound.stopCue(0);
                return Game1.Mode.Purchase;
            }

            float time = (float)gameTime.ElapsedGameTime.TotalSeconds;
            // The rumble controller receives the elapsed time by reference.
            rumble.Update(ref time);

            // During the level-start countdown, waitingToDrop is forced true, which blocks firing
            // and timed lines until 2 seconds have passed. The countdown does not start while the
            // quote screen is up.
            if (isLevelStart && !isLevelStartQuote)
            {
                waitingToDrop = true;
                levelStartTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
                if (levelStartTimer > 2f)
                {
                    isLevelStart = false;
                    levelStartTimer = 0f;
                }
            }

            // if the game is paused then select pause options
            if (pause.show)
            {
                // The menu is updated with elapsed seconds and returns the action chosen this
                // frame, if any.
                PauseMenu.action action = pause.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                if (action == PauseMenu.action.Menu)
                {
                    newMode = Game1.Mode.Main_Menu;
                    sound.stopAllCues();
                }
                else if (action == PauseMenu.action.Return_To_Game)
                {
                    pause.show = false;
                }
                else if (action == PauseMenu.action.Music)
                {
                    // Toggling music mutes or unmutes the stage music in slot 0 and flags settings
                    // for saving.
                    shouldSaveSettings = true;
                    if (general.audioEnabled)
                    {
                        general.audioEnabled = false;
                        sound.muteCue(0);
                    }
                    else
                    {
                        general.audioEnabled = true;
                        sound.unMuteCue(0);
                    }
                }
                else if (action == PauseMenu.action.Background)
                {
                    shouldSaveSettings = true;
                    if (general.displayBackground)
                    {
                        general.displayBackground = false;
                    }
                    else
                    {
                        general.displayBackground = true;
                    }
                    // The avatar lighting is re-applied because it differs with and without the
                    // background image.
                    changeAvatarLighting();

                }
            }
            else if (isGameOver)
            {
                // Particles keep animating behind the game-over menu.
                explosion.Update(gameTime);
                smoke.Update(gameTime);

                PauseMenu.action action = gameOver.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                if (action == PauseMenu.action.Menu)
                {
                    newMode = Game1.Mode.Main_Menu;
                    sound.stopAllCues();
                }
                else if (action == PauseMenu.action.Restart && DateTime.Now > gameOverTime.AddSeconds(2))
                {
                    isGameOver = false;
                    scoreTotal = 0;
                    level = startedLevel;
                    stage = 1;
                    ResetLives();
                    NewGame();
                }
            }
            else
            {

                // Normal play. Every block is animated first, and cells whose block has finished
                // its removal are emptied, so the gravity below sees real gaps.
                bool blocksCleared = false;
                waitingToDrop = false;
                // update grid with animation
                for (int i = 0; i < 9; i++)
                {
                    for (int j = 0; j < 11; j++)
                    {
                        if (grid[i, j] != null)
                        {
                            grid[i, j].Update(gameTime);
                            if (grid[i, j].state == PuzzleBlock.blockState.removing)
                            {
                                waitingToDrop = true;
                            }
                            if (grid[i, j].state == PuzzleBlock.blockState.removed)
                            {
                                blocksCleared = true;
                                grid[i, j] = null;
                            }
                        }
                    }
                }

                // DropDownBlocks closes gaps, clears all connectors and returns null, which resets
                // the chain colour so the next shot picks a new one.
                if (blocksCleared)
                {
                    currentConnectorColour = DropDownBlocks();
                    noDrops++;
                }
                else if (!waitingToDrop)
                {
                    punishToTheForceOf = multiplier;
                    multiplier = 1;
                    scoreTotal += scoreToAdd;
                    scoreToAdd = 0;
                    noDrops = 0;
                }
                // Only a chain long enough to reach a fourth clearing pass, with nothing else
                // still being removed, releases a queued punishment. Each such pass after that
                // releases one more.
                if(blocksCleared && !waitingToDrop && noDrops >= 4)
                {
                    dealPunishment();
                }

                // In the base class, this runs the level-clear sweep while isLevelComplete is set.
                modeSpecificUpdate();

                // add new line once the timer runs out
                if (blocksTimer >= blockAddAt && !isLevelComplete && !isGameOver && !waitingToDrop && !isLevelStartQuote)
                {
                    addnewLines();
                }

                // Added after the check, and reset by addnewLine, so a new line lands on the first
                // frame the timer reaches blockAddAt.
                blocksTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;

                //update controller
                updateKeyboard(gameTime);

                base.Update(gameTime);
                //particles
                explosion.Update(gameTime);
                smoke.Update(gameTime);

                //animation stuff
                if (blendedAnimation.FinishedAnimation)
                {
                    avatarIdle = true;
                    int randomGen = generator.Next();
                    if (randomGen % 8 == 0)
                    {
                        blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.Stand0));
                    }
                    if (randomGen % 8 == 1)
                    {
                        blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.Stand1));
                    }
                    if (randomGen % 8 == 2)
                    {
                        blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.Stand2));
                    }
                    if (randomGen % 8 == 3)
                    {
                        blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.Stand3));
                    }
                    if (randomGen % 8 == 4)
                    {
                        blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.Stand4));
                    }
                    if (randomGen % 8 == 5)
                    {
                        blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.Stand5));
                    }
                    if (randomGen % 8 == 6)
                    {
                        blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.Stand6));
                    }
                    if (randomGen % 8 == 7)
                    {
                        blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.Stand7));
                    }
                }

                // The avatar animation freezes once the level is fully cleared, and does not
                // advance until the renderer has loaded the avatar.
                if (avRenderer.IsLoaded && !isLevelFullyComplete)
                {
                    blendedAnimation.Update(gameTime.ElapsedGameTime, false);
                }
            }

            return newMode;
        }

        /// <summary>
        /// Empty hook that Update calls on restart, for modes that track lives.
        /// </summary>
        internal virtual void ResetLives() { }

        /// <summary>
        /// Hook for timed lines. The base class adds one line with white-block rules.
        /// </summary>
        internal virtual void addnewLines()
        {
            addnewLine();
        }

        /// <summary>
        /// Hook that Update calls every play frame. The base class only advances the level-clear
        /// sweep.
        /// </summary>
        internal virtual void modeSpecificUpdate()
        {
            if (isLevelComplete)
            {
                LevelComplete();
            }
        }
        
        internal void NextLevel()
        {
            NextLevel(true);
        }
        /// <summary>
        /// Advances the stage and wraps to the next level. For example, level 2 stage 6 becomes
        /// level 3 stage 1. Past level 6 it returns early, so Update reports the ending next frame.
        /// When saveProgress is true, reaching a new level unlocks it and flags settings for
        /// saving.
        /// </summary>
        internal virtual void NextLevel(bool saveProgress)
        {
            isLevelComplete = false;
            isLevelFullyComplete = false;

            sound.unMuteCue(0);
            sound.stopCue(1);

            linesServed = 0;

            stage++;
            if (stage > 6)
            {
                stage = 1;
                level++;
            }

            if (level > 6) return;

            //levelselect
            clearBlocksAt = 10 + 10 * stage;
            // Per-stage difficulty: white blocks arrive later on later stages, and lines come
            // faster on later levels. For example, level 3 stage 2 gives clearBlocksAt 30 and
            // blockAddAt 7 seconds.
            blockAddAt = 10 - level;

            if (saveProgress)
            {
                if (level > general.unlockedLevels && saveProgress)
                {
                    general.unlockedLevels = level;
                    shouldSaveSettings = true;
                }
            }
            sound.stopCue(0);
            sound.newCue(0, "LinkPop" + level);
            
            loadStageMedia();

            // Only the first stage of a level opens with the title and quote screen.
            if(stage == 1)
            {
                isLevelStartQuote = true;
            }

            // The grid is rebuilt after level changes so the palette matches the new level.
            NewGame();

            // Set after NewGame so the READY/GO countdown covers the new board.
            isLevelStart = true;
        }



        /// <summary>
        /// Clears the board one row per call, starting from the highest-indexed occupied row among
        /// rows 0 to 9 (the one nearest the cursor). Once no row has a block, the level is flagged
        /// fully complete.
        /// </summary>
        internal void LevelComplete()
        {

            // fade the top line
            int firstLine = -1;
            for (int j = 9; j >= 0; j--)
            {
                bool lineExists = false;
                for (int i = 0; i < 9; i++)
                {
                    if (grid[i, j] != null)
                    {
                        lineExists = true;
                        break;
                    }
                }
                if (lineExists)
                {
                    firstLine = j;
                    break;
                }
            }

            if (firstLine >= 0)
            {
                // pick a random line at which the avatar celebrates
                if (levelCelebrateAt == -1)
                {
                    // The celebration row is chosen once, from 1 to the first row found. When that
                    // row is 0, Next(1, 1) returns 1, which no later row can equal, so no
                    // celebration plays.
                    levelCelebrateAt = generator.Next(1, firstLine + 1);
                }
                // celebrate once when that line is reached
                if (firstLine == levelCelebrateAt && !levelCelebrate)
                {
                    blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.Celebrate));
                    levelCelebrate = true;
                }

                generator.Next(1, 4);

                for (int i = 0; i < 9; i++)
                {
                    if (grid[i, firstLine] != null)
                    {
                        // Blocks are only told to vanish here. Update nulls them once their
                        // removal finishes, and a later call then finds the next row.
                        grid[i, firstLine].VanishBlock();
                    }
                }
            }
            else
            {
                // game done, flag that new level is required
                isLevelFullyComplete = true;
                sound.muteCue(0);
                if(sound.getCue(1) == null || !sound.getCue(1).IsPlaying)
                {
                    sound.newCue(1, "levelEnd");
                }
                levelCelebrateAt = -1;
                levelCelebrate = false;
            }
        }

        /// <summary>
        /// Replaces the music with a random track from 1 to 6 (Next's upper bound is exclusive),
        /// and loads the backdrop for the current stage and the character image for the current
        /// level by name.
        /// </summary>
        internal virtual void loadStageMedia()
        {
            sound.stopCue(0);
            sound.newCue(0, "LinkPop" + generator.Next(1, 7));
            
            background = globalLoader.Load<Texture2D>("puzzleLinkBG" + stage);
            bgChar = globalLoader.Load<Texture2D>("bgChar" + level);
        }

        /// <summary>
        /// Draws the board layers in back-to-front order: brick wall, optional background,
        /// character art, column guide, play-area frame, blocks, cursor and HUD text. It also
        /// drives danger reactions and rumble, because it knows which columns are near the loss
        /// row.
        /// </summary>
        internal virtual void Draw(SpriteBatch sBatch, GameTime gameTime, float aspectRatio, bool twoPlayer)
        {
            if (twoPlayer)
            {
                if (rumble.getCurrentController() != general.player1)
                {
                    rumble = new GamePadRumble(general.player1);
                }
            }
            // draw grid and handle animation display
            sBatch.Draw(brickWall, new Rectangle(0, 0, brickWall.Width, brickWall.Height), Color.White);
            if (general.displayBackground)
            {
                sBatch.Draw(background, new Rectangle(0, 0, background.Width, background.Height), Color.White);
            }
            // Anchors the character art to the bottom-right corner of a 1280 by 720 screen.
            sBatch.Draw(bgChar, new Rectangle(1280 - bgChar.Width, 720 - bgChar.Height, bgChar.Width, bgChar.Height), Color.White);

            // Column guide placed at the cursor's column, 45 pixels per column, nudged 2 pixels
            // left.
            sBatch.Draw(guide, new Rectangle(xPos - 2 + 45 * playerPosition, yPos, guide.Width, guide.Height), Color.White);
            sBatch.Draw(playArea, new Rectangle(0, 0, playArea.Width, playArea.Height), Color.White);

            // shake means some column has a play block in row 8, and shakeTwo means a column is
            // filled through row 9. A new line would end the game if row 9 holds a play block.
            bool shake = false;
            bool shakeTwo = false;

            for (int i = 0; i < 9; i++)
            {
                bool avWave = false;
                bool avWaveT = false;

                // Connectors are ignored, so only real blocks near the cursor count as danger. Row
                // 9 is checked only when row 8 of the same column is also a play block.
                if (grid[i, 8] != null && !grid[i, 8].isConnector)
                {
                    avWave = true;
                    shake = true;
                    if (grid[i, 9] != null && !grid[i, 9].isConnector)
                    {
                        avWaveT = true;
                        shakeTwo = true;
                    }
                }
                // Two danger rows trigger an angry or crying pose, and one row triggers surprise
                // or confusion, each picked by coin flip and by avatar body type. avatarIdle gates
                // both, so at most one reaction starts per idle period.
                if (avWaveT && avatarIdle)
                {
                    avatarIdle = false;
                    if (generator.Next() % 2 == 0)
                    {
                        if (avDesc.BodyType == AvatarBodyType.Male)
                        {
                            blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.MaleAngry));
                        }
                        else
                        {
                            blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.FemaleAngry));
                        }
                    }
                    else
                    {
                        if (avDesc.BodyType == AvatarBodyType.Male)
                        {
                            blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.MaleCry));
                        }
                        else
                        {
                            blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.FemaleCry));
                        }
                    }
                }
                if (avWave && avatarIdle)
                {
                    avatarIdle = false;
                    if (generator.Next() % 2 == 0)
                    {
                        if (avDesc.BodyType == AvatarBodyType.Male)
                        {
                            blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.MaleSurprised));
                        }
                        else
                        {
                            blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.FemaleShocked));
                        }
                    }
                    else
                    {
                        if (avDesc.BodyType == AvatarBodyType.Male)
                        {
                            blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.MaleConfused));
                        }
                        else
                        {
                            blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.FemaleConfused));
                        }
                    }
                }

                for (int j = 0; j < 11; j++)
                {
                    // deal with connector block animation
                    if (grid[i, j] != null)
                    {
                        // Frame 14 is used for ordinary blocks and for connectors with no linked
                        // neighbour. For connectors, each of the four neighbours counts if it is
                        // another connector or a block of the current chain colour.
                        int frame = 14;
                        if (grid[i, j].isConnector)
                        {
                            bool up = false;
                            bool down = false;
                            bool left = false;
                            bool right = false;

                            if (i - 1 >= 0)
                            {
                                if (grid[i - 1, j] != null)
                                {
                                    if ((grid[i - 1, j].colour == currentConnectorColour) || grid[i - 1, j].isConnector)
                                        left = true;
                                }
                            }

                            if (i + 1 < 9)
                            {
                                if (grid[i + 1, j] != null)
                                {
                                    if ((grid[i + 1, j].colour == currentConnectorColour) || grid[i + 1, j].isConnector)
                                        right = true;
                                }
                            }

                            if (j - 1 >= 0)
                            {
                                if (grid[i, j - 1] != null)
                                {
                                    if ((grid[i, j - 1].colour == currentConnectorColour) || grid[i, j - 1].isConnector)
                                        up = true;
                                }
                            }

                            if (j + 1 < 11)
                            {
                                if (grid[i, j + 1] != null)
                                {
                                    if ((grid[i, j + 1].colour == currentConnectorColour) || grid[i, j + 1].isConnector)
                                        down = true;
                                }

                            }


                            // The frame is picked from which sides link, most links first. For
                            // example, a connector with links above and below but not sideways
                            // gets frame 5, and one linked only on the left gets frame 13.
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
                        // Blocks shake only in columns that are in danger. Next(4) - 2 gives
                        // offsets of -2 to 1, and Next(10) - 5 gives -5 to 4 when two rows are in
                        // danger.
                        Vector2 shakeAmount = new Vector2();
                        if (avWave)
                        {
                            shakeAmount = new Vector2(generator.Next(4) - 2, generator.Next(4) - 2);
                        }
                        if (avWaveT)
                        {
                            shakeAmount = new Vector2(generator.Next(10) - 5, generator.Next(10) - 5);
                        }
                        grid[i, j].Draw(sBatch, new Rectangle(xPos + 45 * i + (int)shakeAmount.X, yPos + 45 * j + (int)shakeAmount.Y, 0, 0), frame);
                    }
                }
            }

            // Pulses the pad at the start of each cycle and throughout the 0.35 to 0.6 second
            // window, more strongly for two danger rows. rumbleTimer resets to 0 as soon as no
            // column is in danger.
            if (shakeTwo && !isLevelComplete && !isGameOver)
            {
                if (rumbleTimer == 0 || (rumbleTimer >= .35 && rumbleTimer <= .6))
                {
                    rumble.ShakePad(0.3f, 1, 1);
                }
            }
            else if (shake && !isLevelComplete && !isGameOver)
            {
                if (rumbleTimer == 0 || (rumbleTimer >= .35 && rumbleTimer <= .6))
                {
                    rumble.ShakePad(0.3f, .5f, .5f);
                }
            }
            else if (!shakeTwo && !shake)
            {
                rumbleTimer = 0;
            }

            if (shake || shakeTwo)
            {
                rumbleTimer += (float)gameTime.ElapsedGameTime.TotalSeconds;
            }

            // Wraps the cycle after 1.2 seconds for two danger rows, or 1.7 seconds otherwise, so
            // the two-row warning pulses more often.
            if (shakeTwo && rumbleTimer >= 1.2f)
            {
                rumbleTimer = 0;
            }
            else if (rumbleTimer >= 1.7f)
            {
                rumbleTimer = 0;
            }

            // draw player on grid
            sBatch.Draw(puzzleBlockPlayer, new Rectangle(xPos - 22 + 45 * playerPosition, yPos - 15 + 9 * 55, triangle.Width, triangle.Height), Color.Orange);

            // Each HUD string is drawn twice: first in black shifted by these offsets as a shadow,
            // then in its colour at the true position.
            int titleOffset = 3;
            int textOffset = 3;

            // draw score/stage/level/counter
            if (!twoPlayer)
            {
                sBatch.DrawString(punkSmall, "Stage: " + stage, new Vector2(xPos + 430 + titleOffset, yPos + textOffset), Color.Black);
                sBatch.DrawString(punkSmall, "Level: " + level, new Vector2(xPos + 430 + titleOffset, yPos + 50 + textOffset), Color.Black);

                sBatch.DrawString(punkSmall, "Stage: " + stage, new Vector2(xPos + 430, yPos), Color.White);
                sBatch.DrawString(punkSmall, "Level: " + level, new Vector2(xPos + 430, yPos + 50), Color.White);
            }

            Vector2 scorePos = new Vector2();
            // In two-player mode, player one's score moves up 110 pixels, and player two's is
            // drawn 130 pixels lower and 20 to the right.
            if (twoPlayer)
            {
                scorePos = new Vector2(0, -110);
            }
            sBatch.DrawString(punkSmall, "Score:\r\n " + scoreTotal, new Vector2(xPos + scorePos.X + 430 + titleOffset, yPos + scorePos.Y + 100 + textOffset), Color.Black);
            sBatch.DrawString(punkSmall, "Score:\r\n " + scoreTotal, new Vector2(xPos + scorePos.X + 430, yPos + scorePos.Y + 100), Color.White);

            if (twoPlayer)
            {
                scorePos = new Vector2(20, 130);
                sBatch.DrawString(punkSmall, "Score:\r\n " + scoreTotalPlayerTwo, new Vector2(xPos + scorePos.X + 430 + titleOffset, yPos + scorePos.Y + 100 + textOffset), Color.Black);
                sBatch.DrawString(punkSmall, "Score:\r\n " + scoreTotalPlayerTwo, new Vector2(xPos + scorePos.X + 430, yPos + scorePos.Y + 100), Color.White);
            }

            if (multiplier >= 1)
            {
                Vector2 comboPos = new Vector2();
                if (twoPlayer)
                {
                    comboPos = new Vector2(0, -90);
                }
                // Text is centred on x = xPos + 510 by subtracting half its measured width. The
                // number is drawn 20 pixels below the COMBO label.
                sBatch.DrawString(fontStampSmall, "COMBO", new Vector2(xPos + comboPos.X + titleOffset + 510 - fontStampSmall.MeasureString("COMBO").X / 2, yPos + comboPos.Y + textOffset + 200), Color.Black);
                sBatch.DrawString(fontStampLarge, "" + multiplier, new Vector2(xPos + comboPos.X + titleOffset + 510 - fontStampLarge.MeasureString("" + multiplier).X / 2, yPos + comboPos.Y + textOffset + 220), Color.Black);


                sBatch.DrawString(fontStampSmall, "COMBO", new Vector2(xPos + comboPos.X + 510 - fontStampSmall.MeasureString("COMBO").X / 2, yPos + comboPos.Y + 200), Color.Red);
                sBatch.DrawString(fontStampLarge, "" + multiplier, new Vector2(xPos + comboPos.X + 510 - fontStampLarge.MeasureString("" + multiplier).X / 2, yPos + comboPos.Y + 220), Color.Red);
                if (twoPlayer)
                {
                    comboPos = new Vector2(0, 156);
                    sBatch.DrawString(fontStampSmall, "COMBO", new Vector2(xPos + comboPos.X + titleOffset + 510 - fontStampSmall.MeasureString("COMBO").X / 2, yPos + comboPos.Y + textOffset + 200), Color.Black);
                    sBatch.DrawString(fontStampLarge, "" + multiplierPlayerTwo, new Vector2(xPos + comboPos.X + titleOffset + 510 - fontStampLarge.MeasureString("" + multiplierPlayerTwo).X / 2, yPos + comboPos.Y + textOffset + 220), Color.Black);
                    sBatch.DrawString(fontStampSmall, "COMBO", new Vector2(xPos + comboPos.X + 510 - fontStampSmall.MeasureString("COMBO").X / 2, yPos + comboPos.Y + 200), Color.Red);
                    sBatch.DrawString(fontStampLarge, "" + multiplierPlayerTwo, new Vector2(xPos + comboPos.X + 510 - fontStampLarge.MeasureString("" + multiplierPlayerTwo).X / 2, yPos + comboPos.Y + 220), Color.Red);
                }
            }
        }

        internal virtual void Draw2(SpriteBatch sBatch, GameTime gameTime, float aspectRatio)
        {
            Draw2(sBatch, gameTime, aspectRatio, false);
        }
        /// <summary>
        /// Draws overlays in front of the board: the paper fade, the quote screen, READY/GO, the
        /// completion stamp or menus, particles, game-over text, and finally the avatar. It also
        /// steps bgOpacity once per call, so the fades are tied to the frame rate.
        /// </summary>
        internal virtual void Draw2(SpriteBatch sBatch, GameTime gameTime, float aspectRatio, bool isTwoPlayer)
        {
            // At a finished level or game over, the paper fades in by 2 per call, up to 255 after
            // stage 6 or up to 200 otherwise. In play it fades back down until it is at most 60:
            // from 255 it settles at 59. It does not move during the quote screen, so the first
            // quote shows on fully opaque paper.
            if ((isLevelFullyComplete || isGameOver) && !isLevelStartQuote)
            {
                if (bgOpacity < 255 && isLevelFullyComplete && stage == 6)
                {
                    bgOpacity += 2;
                    if (bgOpacity >= 255)
                    {
                        bgOpacity = 255;
                    }
                }
                else if (bgOpacity < 200)
                {
                    bgOpacity += 2;
                }
            }
            else if (!isLevelStartQuote && bgOpacity > 60)
            {
                bgOpacity -= 2;
            }

            int titleOffset = 3;
            int textOffset = 3;

            // The paper is drawn white at bgOpacity alpha.
            sBatch.Draw(oldPaper, new Vector2(0, 0), new Color(Color.White, (byte)bgOpacity));
            // The stamp shrinks as the paper fades in. At opacity 60 it is (200 - 120) * 8 = 640
            // pixels larger than its texture, and from opacity 100 upward it is clamped to its
            // natural size.
            int stampSize = (200 - (bgOpacity * 2)) * 8;
            if (stampSize < 0)
            {
                stampSize = 0;
            }

            // defaults
            if (isLevelStartQuote)
            {
                // The title and quote are centred on a 1280 by 720 screen, with the title 100
                // pixels above centre and the quote 100 pixels below.
                string title1 = title[level];
                sBatch.DrawString(fontStampLarge, title1, new Vector2(640 - fontStampLarge.MeasureString(title1).X / 2 + 2, 360 - fontStampLarge.MeasureString(title1).Y / 2 - 100 + 2), Color.Black);
                sBatch.DrawString(fontStampLarge, title1, new Vector2(640 - fontStampLarge.MeasureString(title1).X / 2, 360 - fontStampLarge.MeasureString(title1).Y / 2 - 100), Color.Red);
                string quote = quotes[level];
                sBatch.DrawString(punkSmall, quote, new Vector2(640 - punkSmall.MeasureString(quote).X / 2, 360 - punkSmall.MeasureString(quote).Y / 2 + 100), Color.Black);
            }

            if (isLevelStart && !isLevelStartQuote)
            {
                // Shows READY for the first 1.4 seconds of the 2-second countdown, then GO.
                string ready = "...READY...";
                if (levelStartTimer > 1.4f)
                {
                    ready = "GO";
                }
                sBatch.DrawString(fontStampLarge, ready, new Vector2(640 - fontStampLarge.MeasureString(ready).X / 2 + textOffset, 360 - fontStampLarge.MeasureString(ready).Y / 2 + titleOffset), Color.Black);
                sBatch.DrawString(fontStampLarge, ready, new Vector2(640 - fontStampLarge.MeasureString(ready).X / 2, 360 - fontStampLarge.MeasureString(ready).Y / 2), Color.Red);
            }

            if (isLevelFullyComplete)
            {
                Texture2D stampImage = stageComplete;
                if (stage == 6)
                {
                    stampImage = levelComplete;
                }

                // The rectangle is centred on (640, 360), with stampSize added to both width and
                // height.
                sBatch.Draw(stampImage, new Rectangle(640 - (stampImage.Width + stampSize) / 2, 360 - (stampImage.Height + stampSize) / 2, stampImage.Width + stampSize, stampImage.Height + stampSize), Color.White);
            }
            else if (pause.show)
            {
                pause.Draw(sBatch);
            }
            else if (isGameOver)
            {
                //pauseposx pauseposy
                gameOver.Draw(sBatch, 100, 50); //show gameover
            }

            explosion.Draw(gameTime);
            smoke.Draw(gameTime);

            if (isGameOver)
            {

                // GameOverText is only replaced in two-player mode. Once replaced, it stays for
                // later frames.
                if (causedGameOver == 1)
                {
                    if (isTwoPlayer)
                    {
                        GameOverText = "Player 2 WINS";
                    }
                }
                if (causedGameOver == 2)
                {
                    if (isTwoPlayer)
                    {
                        GameOverText = "Player 1 WINS";
                    }
                }
                string gameEnded = GameOverText;

                sBatch.DrawString(fontStampLarge, gameEnded, new Vector2(640 - fontStampLarge.MeasureString(gameEnded).X / 2 + textOffset, 360 - fontStampLarge.MeasureString(gameEnded).Y / 2 - 200 + titleOffset), Color.Black);
                sBatch.DrawString(fontStampLarge, gameEnded, new Vector2(640 - fontStampLarge.MeasureString(gameEnded).X / 2, 360 - fontStampLarge.MeasureString(gameEnded).Y / 2 - 200), Color.Red);


                string score = "Score: " + scoreTotal;
                sBatch.DrawString(punkSmall, score, new Vector2(640 - punkSmall.MeasureString(score).X / 2 + textOffset, 360 - punkSmall.MeasureString(score).Y / 2 - 130 + titleOffset), Color.White);
                sBatch.DrawString(punkSmall, score, new Vector2(640 - punkSmall.MeasureString(score).X / 2, 360 - punkSmall.MeasureString(score).Y / 2 - 130), Color.Black);

                // Because currentHighScore is raised to scoreTotal here and the test is >=, once
                // the banner appears it stays for the rest of this game-over screen.
                if (scoreTotal >= currentHighScore)
                {
                    currentHighScore = scoreTotal;
                    string newHighScore = "NEW HIGH SCORE";
                    sBatch.DrawString(fontStampLarge, newHighScore, new Vector2(640 - fontStampLarge.MeasureString(newHighScore).X / 2 + textOffset, 360 - fontStampLarge.MeasureString(newHighScore).Y / 2 - 60 + titleOffset), Color.Black);
                    sBatch.DrawString(fontStampLarge, newHighScore, new Vector2(640 - fontStampLarge.MeasureString(newHighScore).X / 2, 360 - fontStampLarge.MeasureString(newHighScore).Y / 2 - 60), Color.Red);
                }
            }

            // draw avatar last to ensure no overlap
            if (!isLevelStartQuote && !isTwoPlayer)
            {
                // The batch is ended and reopened so the sprites queued so far are submitted
                // before the 3D avatar is rendered over them.
                sBatch.End();
                sBatch.Begin();
                // Turns the avatar 180 degrees to face the camera. The camera sits at (0, 1, 3)
                // and aims past the avatar toward x = 1.2, which puts the avatar left of screen
                // centre.
                avRenderer.World = Matrix.CreateRotationY(MathHelper.ToRadians(180));
                avRenderer.Projection = Matrix.CreatePerspectiveFieldOfView(
                                        MathHelper.ToRadians(45.0f),
                                        aspectRatio,
                                        0.01f, 200.0f);
                avRenderer.View = Matrix.CreateLookAt(
                                        new Vector3(0, 1f, 3.0f),
                                        new Vector3(1.2f, 0.8f, 0.2f),
                                        Vector3.Up);
                avRenderer.Draw(blendedAnimation.BoneTransforms,
                                blendedAnimation.Expression);
            }
        }

        internal virtual void updateKeyboard(GameTime elapsed)
        {
            updateKeyboard(elapsed, Game1.Mode.Stage_Attack);
        }
        /// <summary>
        /// Reads keyboard and gamepad together. In Two_Player mode it reads general.player1's pad;
        /// otherwise it reads general.controllerInUse. Actions run only when the 0.1-second gate
        /// opens, and each action needs its key or button to differ from the remembered last input.
        /// </summary>
        internal virtual void updateKeyboard(GameTime elapsed, Game1.Mode currentMode)
        {
            KeyboardState keyboardState = Keyboard.GetState();

            GamePadState gpState;
            if(currentMode == Game1.Mode.Two_Player)
            {
                gpState = GamePad.GetState(general.player1);
            }
            else
            {
                gpState = GamePad.GetState(general.controllerInUse);
            }

            if (!gpState.IsConnected) //if controller disconnects, naviation stalls (since can't get input), lets pause
            {
                // Because this runs every call while the pad reads as disconnected, the pause menu
                // is reopened each frame until input returns.
                pause.show = true;
                pause.lastKeyPressed = Keys.Escape;
                pause.lastButtonPressed = Buttons.Start;

                pause.mButtonElapsed = 0;
                
                lastKeyPressed = Keys.Escape;
                lastButtonPressed = Buttons.Start;
            }
            // used to controll timing of key/button presses
            mButtonElapsed += (float)elapsed.ElapsedGameTime.TotalSeconds;
            // The memory clears once both the last key and last button are up, or after a
            // 0.7-second hold, which lets a held direction auto-repeat.
            if ((keyboardState.IsKeyUp(lastKeyPressed) && gpState.IsButtonUp(lastButtonPressed)) || mButtonHeldElapsed > 0.7f)
            {
                lastKeyPressed = Keys.None;
                lastButtonPressed = Buttons.BigButton; // stop users from resting a finger on the keypad(trackers think they are mashing all the buttons)
            }
            if (keyboardState.IsKeyDown(lastKeyPressed) || gpState.IsButtonDown(lastButtonPressed))
            {
                mButtonHeldElapsed += (float)elapsed.ElapsedGameTime.TotalSeconds;
            }
            else
            {
                mButtonHeldElapsed = 0;
            }
            // All actions below run at most once per 0.1 seconds, however often Update is called.
            if (mButtonElapsed > 0.1)
            {
                mButtonElapsed = 0;

                // game navigation
                if (keyboardState.IsKeyDown(Keys.Escape) || gpState.IsButtonDown(Buttons.Start))
                {
                    pause.show = true;
                    pause.lastKeyPressed = Keys.Escape;
                    pause.lastButtonPressed = Buttons.Start;

                    pause.mButtonElapsed = 0;
                    
                    lastKeyPressed = Keys.Escape;
                    lastButtonPressed = Buttons.Start;
                }
                // Up and Down only record the last input here. They change no game state, and they
                // are ignored while A is held.
                if (keyboardState.IsKeyDown(Keys.Up) || gpState.IsButtonDown(Buttons.DPadUp) || gpState.ThumbSticks.Left.Y <= -yDeadZone)
                {
                    if (lastKeyPressed != Keys.Up && lastButtonPressed != Buttons.DPadUp && lastButtonPressed != Buttons.LeftThumbstickUp && !gpState.IsButtonDown(Buttons.A))
                    {
                        lastKeyPressed = Keys.Up;
                        if (gpState.IsButtonDown(Buttons.DPadUp))
                        {
                            lastButtonPressed = Buttons.DPadUp;
                        }
                        if (gpState.ThumbSticks.Left.Y <= -yDeadZone)
                        {
                            lastButtonPressed = Buttons.LeftThumbstickUp;
                        }
                    }
                }
                if (keyboardState.IsKeyDown(Keys.Down) || gpState.IsButtonDown(Buttons.DPadDown) || gpState.ThumbSticks.Left.Y >= yDeadZone)
                {
                    if (lastKeyPressed != Keys.Down && lastButtonPressed != Buttons.DPadDown && lastButtonPressed != Buttons.LeftThumbstickDown && !gpState.IsButtonDown(Buttons.A))
                    {
                        lastKeyPressed = Keys.Down;
                        if (gpState.IsButtonDown(Buttons.DPadDown))
                        {
                            lastButtonPressed = Buttons.DPadDown;
                        }
                        if (gpState.ThumbSticks.Left.Y >= yDeadZone)
                        {
                            lastButtonPressed = Buttons.LeftThumbstickDown;
                        }
                    }
                }
                if (keyboardState.IsKeyDown(Keys.Right) || gpState.IsButtonDown(Buttons.DPadRight) || gpState.ThumbSticks.Left.X >= xDeadZone || gpState.IsButtonDown(Buttons.RightShoulder))
                {
                    // Moves the cursor one column per accepted press, capped at column 8, and not
                    // during game over. The shoulder buttons are aliases for left and right.
                    if (lastKeyPressed != Keys.Right && lastButtonPressed != Buttons.DPadRight && lastButtonPressed != Buttons.LeftThumbstickRight && lastButtonPressed != Buttons.RightShoulder && !gpState.IsButtonDown(Buttons.A))
                    {
                        if (playerPosition < 8 && !isGameOver)
                        {
                            playerPosition++;
                        }
                        
                        lastKeyPressed = Keys.Right;
                        if (gpState.IsButtonDown(Buttons.DPadRight))
                        {
                            lastButtonPressed = Buttons.DPadRight;
                        }
                        if (gpState.ThumbSticks.Left.X >= xDeadZone)
                        {
                            lastButtonPressed = Buttons.LeftThumbstickRight;
                        }
                        if (gpState.IsButtonDown(Buttons.RightShoulder))
                        {
                            lastButtonPressed = Buttons.RightShoulder;
                        }
                    }
                }
                if (keyboardState.IsKeyDown(Keys.Left) || gpState.IsButtonDown(Buttons.DPadLeft) || gpState.ThumbSticks.Left.X <= -xDeadZone || gpState.IsButtonDown(Buttons.LeftShoulder))
                {
                    if (lastKeyPressed != Keys.Left && lastButtonPressed != Buttons.DPadLeft && lastButtonPressed != Buttons.LeftThumbstickLeft && lastButtonPressed != Buttons.LeftShoulder && !gpState.IsButtonDown(Buttons.A))
                    {
                        if (playerPosition > 0 && !isGameOver)
                        {
                            playerPosition--;
                        }
                        
                        lastKeyPressed = Keys.Left;
                        if (gpState.IsButtonDown(Buttons.DPadLeft))
                        {
                            lastButtonPressed = Buttons.DPadLeft;
                        }
                        if (gpState.ThumbSticks.Left.X <= -xDeadZone)
                        {
                            lastButtonPressed = Buttons.LeftThumbstickLeft;
                        }
                        if (gpState.IsButtonDown(Buttons.LeftShoulder))
                        {
                            lastButtonPressed = Buttons.LeftShoulder;
                        }
                    }
                }
                // doesn't really matter if these are emulated on 360 controller - if it doesn't exist thats fine...
                if ((keyboardState.IsKeyDown(Keys.Z) || gpState.IsButtonDown(Buttons.A)))
                {
                    // A or Z does one of three things by state: it dismisses the quote screen,
                    // fires a connector during live play, or starts the next level once the board
                    // is empty. isLevelComplete stays true until NextLevel, so live play and level
                    // advance never overlap.
                    if (lastKeyPressed != Keys.Z && lastButtonPressed != Buttons.A)
                    {
                        if (isLevelStartQuote)
                        {
                            isLevelStartQuote = false;
                        }
                        else if (!isLevelComplete && !isGameOver && !isLevelStart)
                        {
                            if (!waitingToDrop) // don't shoot if blocks are dropping down
                            {
                                fireConnector(elapsed);
                            }
                        }
                        else if (isLevelFullyComplete)
                        {
                            NextLevel();
                        }

                        lastKeyPressed = Keys.Z;
                        lastButtonPressed = Buttons.A;
                    }
                }
                if (keyboardState.IsKeyDown(Keys.X) || gpState.IsButtonDown(Buttons.B))
                {
                    if (lastKeyPressed != Keys.X && lastButtonPressed != Buttons.B)
                    {
                        // Clearing connectors also resets the chain colour, so the next shot picks
                        // a new one.
                        if (!isLevelComplete && !waitingToDrop && !isGameOver && !isLevelStart)
                        {
                            removeAllConnectors();
                        }

                        lastKeyPressed = Keys.X;
                        lastButtonPressed = Buttons.B;
                    }
                }
                if (keyboardState.IsKeyDown(Keys.C) || gpState.IsButtonDown(Buttons.X))
                {
                    if (lastKeyPressed != Keys.C && lastButtonPressed != Buttons.X)
                    {
                        if (!isLevelComplete && !waitingToDrop && !isGameOver && !isLevelStart)
                        {
                            // Adding a line by hand also resets blocksTimer, so the next timed
                            // line is pushed back.
                            addnewLine();
                        }

                        lastKeyPressed = Keys.C;
                        lastButtonPressed = Buttons.X;
                    }
                }

                // Holding both shoulders, Back and the right stick skips ahead outside two-player
                // mode. stage is raised here and again inside NextLevel, so play resumes two
                // stages on, for example from stage 2 to stage 4. The score is zeroed first.
                if (gpState.IsButtonDown(Buttons.LeftShoulder) && gpState.IsButtonDown(Buttons.RightShoulder) && gpState.IsButtonDown(Buttons.Back) && gpState.IsButtonDown(Buttons.RightStick))
                {
                    if (lastButtonPressed != Buttons.RightShoulder)
                    {
                        if (currentMode != Game1.Mode.Two_Player)
                        {
                            scoreTotal = 0;
                            stage++;

                            NextLevel();
                            lastButtonPressed = Buttons.RightShoulder;
                        }
                    }
                }
            }
        }

        #region connector functions
        
        /// <summary>
        /// Fires on this instance's own grid and keeps the returned colour as the chain colour.
        /// </summary>
        private void fireConnector(GameTime gameTime)
        {
            currentConnectorColour = fireConnector(gameTime, grid, playerPosition, currentConnectorColour);
        }

        /// <summary>
        /// Places a connector in the first empty cell beneath the highest-indexed block in the
        /// column, then works out which same-coloured groups it joins. It marks them for removal
        /// only when at least two different groups are linked. The returned colour becomes the
        /// chain colour, so later shots keep extending the chain.
        /// </summary>
        public virtual Color? fireConnector(GameTime gameTime, PuzzleBlock[,] thisGrid, int thisPlayerPosition, Color? thisConnectorColour)
        {
            Rectangle addedAt = new Rectangle();
            // create animation object on required grid
            for (int j = 9; j >= 0; j--)
            {
                // Scans from row 9 toward row 0. An empty column is only used once a chain colour
                // already exists; the connector then goes into row 0.
                if (thisGrid[thisPlayerPosition, j] != null || (j == 0 && thisGrid[thisPlayerPosition, j] == null && thisConnectorColour != null))
                {
                    if (j + 1 < 11)
                    {
                        // The first shot of a chain takes its colour from the block it hits.
                        // Hitting concrete ends the scan without placing anything.
                        if (thisConnectorColour == null)
                        {
                            if (!thisGrid[thisPlayerPosition, j].isConcrete)
                            {
                                thisConnectorColour = thisGrid[thisPlayerPosition, j].colour;
                            }
                            else if (thisGrid[thisPlayerPosition, j].isConcrete)
                            {
                                break;//nothing happens if hit concrete
                            }
                        }

                        if (j == 0 && thisGrid[thisPlayerPosition, j] == null)
                        {
                            // Setting j to -1 makes the row j + 1 used below equal 0 for an empty
                            // column.
                            j = -1;
                        }
                        addedAt = new Rectangle(thisPlayerPosition, j + 1, 0, 0);
                        
                        thisGrid[thisPlayerPosition, j + 1] = new PuzzleBlock(connector, true, (Color)thisConnectorColour, fontForBombTimer, diceTex, concreteTex);

                        break;
                    }
                    else
                    {
                        return thisConnectorColour;
                    }
                }
            }

            // ensure combo can be found if adding block connected to two or more other possible connector blocks

            List<Rectangle> otherConnectorBlocks = new List<Rectangle>();
            List<PuzzleBlock> crossCheckBlocks = new List<PuzzleBlock>();
            // Collects every connector cell linked, directly or through other connectors, to the
            // new one, so a shot that bridges an existing connector network is judged across the
            // whole network.
            otherConnectorBlocks = findSiblingGridsFrom(addedAt, otherConnectorBlocks, crossCheckBlocks, thisGrid);

            // A lone connector has no linked connectors, so its own cell is the only starting
            // point.
            if (otherConnectorBlocks.Count == 0)//if no connectors, look at original combo check
            {
                otherConnectorBlocks.Add(addedAt);
                crossCheckBlocks.Add(thisGrid[addedAt.X, addedAt.Y]);
            }

            List<PuzzleBlock>[] blocks = new List<PuzzleBlock>[otherConnectorBlocks.Count];

            for (int i = 0; i < otherConnectorBlocks.Count; i++)
            {
                // create list for each connector area to be filled out

                blocks[i] = new List<PuzzleBlock>();
                // Each connector gets its own list of same-coloured non-connector blocks reached
                // from it. Overlapping lists show that two connectors touch the same group.
                findConnectedBlocksFrom(otherConnectorBlocks[i], blocks[i], false, thisGrid, thisConnectorColour);

            }

            bool shouldExplode = false;

            int blockNosCreated = 0;

            // check if connection possible
            if (blocks.Length == 1)
            {
                blocks = new List<PuzzleBlock>[4];
                blocks[0] = new List<PuzzleBlock>();
                blocks[1] = new List<PuzzleBlock>();
                blocks[2] = new List<PuzzleBlock>();
                blocks[3] = new List<PuzzleBlock>();

                if (addedAt.Y - 1 >= 0)
                {
                    if (thisGrid[addedAt.X, addedAt.Y - 1] != null)
                    {
                        if (!thisGrid[addedAt.X, addedAt.Y - 1].isConnector && !blocks[0].Contains(thisGrid[addedAt.X, addedAt.Y - 1]))
                        {
                            if (thisGrid[addedAt.X, addedAt.Y - 1].colour == thisConnectorColour)
                            {
                                blocks[0].Add(thisGrid[addedAt.X, addedAt.Y - 1]);
                                // Ivory marks number blocks, which are collected one at a time and
                                // are not flood-filled from.
                                if (thisConnectorColour != Color.Ivory)
                                {
                                    findConnectedBlocksFrom(new Rectangle(addedAt.X, addedAt.Y - 1, 0, 0), blocks[0], false, thisGrid, thisConnectorColour);
                                }
                            }
                        }
                    }
                }
                // The side toward row 10 is only checked when addedAt.Y + 2 < 10.
                if (addedAt.Y + 2 < 10)
                {
                    if (thisGrid[addedAt.X, addedAt.Y + 1] != null)
                    {
                        if (!thisGrid[addedAt.X, addedAt.Y + 1].isConnector && !blocks[1].Contains(thisGrid[addedAt.X, addedAt.Y + 1]))
                        {
                            if (thisGrid[addedAt.X, addedAt.Y + 1].colour == thisConnectorColour)
                            {
                                blocks[1].Add(thisGrid[addedAt.X, addedAt.Y + 1]);
                                if (thisConnectorColour != Color.Ivory)
                                {
                                    findConnectedBlocksFrom(new Rectangle(addedAt.X, addedAt.Y + 1, 0, 0), blocks[1], false, thisGrid, thisConnectorColour);
                                }
                            }
                        }
                    }
                }
                if (addedAt.X - 1 >= 0)
                {
                    if (thisGrid[addedAt.X - 1, addedAt.Y] != null)
                    {
                        if (!thisGrid[addedAt.X - 1, addedAt.Y].isConnector && !blocks[2].Contains(thisGrid[addedAt.X - 1, addedAt.Y]))
                        {
                            if (thisGrid[addedAt.X - 1, addedAt.Y].colour == thisConnectorColour)
                            {
                                blocks[2].Add(thisGrid[addedAt.X - 1, addedAt.Y]);
                                if (thisConnectorColour != Color.Ivory)
                                {
                                    findConnectedBlocksFrom(new Rectangle(addedAt.X - 1, addedAt.Y, 0, 0), blocks[2], false, thisGrid, thisConnectorColour);
                                }
                            }
                        }
                    }
                }
                if (addedAt.X + 1 < 9)
                {
                    if (thisGrid[addedAt.X + 1, addedAt.Y] != null)
                    {
                        if (!thisGrid[addedAt.X + 1, addedAt.Y].isConnector && !blocks[3].Contains(thisGrid[addedAt.X + 1, addedAt.Y]))
                        {
                            if (thisGrid[addedAt.X + 1, addedAt.Y].colour == thisConnectorColour)
                            {
                                blocks[3].Add(thisGrid[addedAt.X + 1, addedAt.Y]);
                                if (thisConnectorColour != Color.Ivory)
                                {
                                    findConnectedBlocksFrom(new Rectangle(addedAt.X + 1, addedAt.Y, 0, 0), blocks[3], false, thisGrid, thisConnectorColour);
                                }
                            }
                        }
                    }
                }
                if (addedAt.Y == -1) //allows is to put an empty connector on the bottom row that can't connect -> need to flag that the next one fired can connect using this one
                {
                    addedAt.Y = 0;
                }
            }

            // seriesOfSame counts non-empty groups. blockNosCreated counts groups that share a
            // block with another group of equal size, which means they are the same group reached
            // twice.
            int seriesOfSame = 0;
            for (int i = 0; i < blocks.Length; i++)
            {
                if (blocks[i].Count > 0)
                {
                    seriesOfSame++;
                }

                for (int j = 0; j < blocks[i].Count; j++)
                {
                    bool exit = false;
                    for (int x = 0; x < blocks.Length; x++)
                    {
                        if (i != x)
                        {
                            for (int y = 0; y < blocks[x].Count; y++)
                            {
                                if (blocks[i][j] == blocks[x][y])
                                {
                                    if (!blocks[x][y].isConcrete || !blocks[i][j].isConcrete)
                                    {
                                        // When the same number block sits in two groups, one copy
                                        // is nulled so its die counts once.
                                        if (blocks[i][j].numberBlock && blocks[x][y].numberBlock)
                                        {
                                            blocks[x][y] = null;
                                        }
                                        if (blocks[i].Count == blocks[x].Count)
                                        {
                                            blockNosCreated++;
                                            exit = true;



                                            break;
                                        }
                                    }
                                }
                            }
                            if (exit)
                            {
                                break;
                            }
                        }

                        if (exit)
                        {
                            break;
                        }
                    }
                    if (exit)
                    {
                        break;
                    }

                }
            }

            // A shot clears only if at least one group is not a duplicate. For example, red 3
            // above and red 1 to the right share no block, giving seriesOfSame 2 and
            // blockNosCreated 0, so 4 blocks clear. If both sides belong to one blob, each group
            // matches the other, giving blockNosCreated 2, which equals seriesOfSame, so nothing
            // clears.
            if (blockNosCreated < seriesOfSame)
            {
                shouldExplode = true;
            }
            if (seriesOfSame <= 1)
            {
                shouldExplode = false; // happens with structured levels where blocks are removed in a way that means they cannot be combod
            }

            // Counts surviving entries across all groups. A link that would remove a single block
            // is cancelled.
            int totalBlocksInConnectors = 0;

            for (int r = 0; r < blocks.Length; r++)
            {
                for (int c = 0; c < blocks[r].Count; c++)
                {

                    if (blocks[r][c] != null)
                    {
                        totalBlocksInConnectors++;
                    }
                }
            }
            if (totalBlocksInConnectors == 1)
            {
                shouldExplode = false;
            }
            // handle blocks eligable for removal
            if (shouldExplode)
            {
                bool onlyClearBlocks = true;
                int connectedNumbers = 0;
                bool shake = false;


                // Sums die values of linked number blocks for the chip payout. The dice list is
                // cleared here and refilled below as the blocks are removed.
                foreach (List<PuzzleBlock> l in blocks)
                {
                    foreach (PuzzleBlock q in l)
                    {
                        if (q != null)
                        {
                            if (q.numberBlock)
                            {
                                connectedNumbers += q.number;
                                dice.Clear();
                            }
                        }
                    }
                }

                bool diceChipsPaid = false;
                // Each grouped block is located by scanning the grid. Ordinary blocks start their
                // removal, while concrete only loses its concrete flag, so it takes a second link
                // to clear.
                foreach (List<PuzzleBlock> list in blocks)
                {
                    int totalBlocksLinked = 0;
                    foreach (PuzzleBlock block in list)
                    {
                        for (int i = 0; i < 9; i++)
                        {
                            for (int j = 0; j < 11; j++)
                            {
                                if (thisGrid[i, j] != null && thisGrid[i, j] == block)
                                {
                                    totalBlocksLinked++;
                                    if (!thisGrid[i, j].isConcrete)
                                    {
                                        thisGrid[i, j].RemoveBlock();
                                    }
                                    else if (thisGrid[i, j].isConcrete)
                                    {
                                        thisGrid[i, j].isConcrete = false;
                                        smoke.AddParticles(new Vector2(xPos + 45 * i, yPos + 45 * j));
                                    }
                                    shake = true;
                                    // Scoring uses a running count per group, so a group of 3 at
                                    // multiplier 1 earns 10 + 20 + 30 = 60.
                                    addToScore(totalBlocksLinked, thisGrid);
                                    if (block.numberBlock)
                                    {
                                        dice.Add(block.number);
                                    }
                                    // The chip payout runs once per shot, on the first Ivory block
                                    // met. For example, dice of 3 and 4 sum to 7 and pay 25 chips.
                                    if (thisGrid[i, j].colour == Color.Ivory && !diceChipsPaid)
                                    {
                                        diceChipsPaid = true;
                                        addPokerChips(getDiceChipsWorth(connectedNumbers));
                                    }
                                    // If every removed block is White, the link counts as the
                                    // level-clear link.
                                    if (block.colour != Color.White)
                                    {
                                        onlyClearBlocks = false;
                                    }
                                    if(block.colour == Color.LightGray)
                                    {
                                        disarmedBomb(i, j);
                                    }
                                }
                            }
                        }
                    }
                }

                if (shake)
                {
                    sound.newCue(2, "combo");
                }
                // linking only the clear blocks completes the level
                if (onlyClearBlocks)
                {
                    isLevelComplete = true;
                }
            }
            // Connectors stay in the grid for now. Once Update nulls the removed blocks, its call
            // to DropDownBlocks clears them.
            return thisConnectorColour;
        }

        /// <summary>
        /// Applies the payout table directly: a total of 7 pays most, and values further from 7 pay
        /// less, down to losses for 2, 3, 11 and 12 or more. A total below 2 changes nothing.
        /// </summary>
        private void addToDiceRoll(int connectedNumbers)
        {
            if (connectedNumbers == 7)
            {
                addPokerChips(25);
            }
            if (connectedNumbers == 6 || connectedNumbers == 8)
            {
                addPokerChips(15);
            }
            if (connectedNumbers == 5 || connectedNumbers == 9)
            {
                addPokerChips(10);
            }
            if (connectedNumbers == 4 || connectedNumbers == 10)
            {
                addPokerChips(5);
            }
            if (connectedNumbers == 3 || connectedNumbers == 11)
            {
                addPokerChips(-10);
            }
            if (connectedNumbers == 2 || connectedNumbers >= 12)
            {
                addPokerChips(-20);
            }
        }

        /// <summary>
        /// Returns the same table as a value. For example, 5 + 4 = 9 gives 10, 12 or more gives
        /// -20, and a total of 0 or 1 gives 0.
        /// </summary>
        internal int getDiceChipsWorth(int connectedNumbers)
        {
            if (connectedNumbers == 7)
            {
                return 25;
            }
            if (connectedNumbers == 6 || connectedNumbers == 8)
            {
                return 15;
            }
            if (connectedNumbers == 5 || connectedNumbers == 9)
            {
                return 10;
            }
            if (connectedNumbers == 4 || connectedNumbers == 10)
            {
                return 5;
            }
            if (connectedNumbers == 3 || connectedNumbers == 11)
            {
                return -10;
            }
            if (connectedNumbers == 2 || connectedNumbers >= 12)
            {
                return -20;
            }
            return 0;
        }

        /// <summary>
        /// Adjusts the chip balance, picks an avatar reaction by size, and spawns one chip object
        /// per chip. Gains spawn near the top with a positive first value, and losses spawn around
        /// y 800 to 899 with a negated one. A zero amount spawns nothing but still plays the
        /// look-around pose, because it falls into the loss branch.
        /// </summary>
        internal virtual void addPokerChips(int numberOfChipsToAdd)
        {
            diceChips += numberOfChipsToAdd;
            if (numberOfChipsToAdd > 0)
            {
                if (numberOfChipsToAdd >= 15)
                {
                    blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.Celebrate));
                }
                else if (numberOfChipsToAdd >= 10)
                {
                    blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.Clap));
                }
                else if(numberOfChipsToAdd >= 5)
                {
                    blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.MaleLaugh));
                }
                for (int i = 0; i < numberOfChipsToAdd; i++)
                {
                    chips.Add(new PokerChip(pokerChip, (float)generator.NextDouble() * 10, generator.Next(0, 100) / 1000f, new Vector2(generator.Next(100, 350), generator.Next(100, 300) - 200), generator.Next(80, 120) / 100f));
                }
            }
            else
            {
                if(numberOfChipsToAdd >= -10)
                {
                    blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.MaleIdleLookAround));
                }
                else
                {
                    blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.MaleCry));
                }
                for (int i = 0; i < numberOfChipsToAdd * -1; i++)
                {
                    chips.Add(new PokerChip(pokerChip, (float)generator.NextDouble() * 10 * -1, generator.Next(0, 100) / 1000f, new Vector2(generator.Next(100, 350), generator.Next(800, 900)), generator.Next(80, 120) / 100f));
                }
            }
        }

        /// <summary>
        /// Virtual so modes with bombs can add their own handling. The base class only shows smoke
        /// at the cell and plays the disarm cue in slot 4.
        /// </summary>
        internal virtual void disarmedBomb(int i, int j)
        {
            smoke.AddParticles(new Vector2(xPos + 45 * i, yPos + 45 * j));
            sound.newCue(4, "disarm");
        }

        public Color? DropDownBlocks()
        {
            return DropDownBlocks(grid, currentConnectorColour);
        }
        /// <summary>
        /// Runs after removed blocks have been nulled. It clears all connectors, records each
        /// block's neighbour colours, then pulls blocks toward row 0 until nothing moves. Any
        /// landing that creates a new same-colour contact is passed to COMBO. It always returns
        /// null, which clears the caller's chain colour.
        /// </summary>
        public virtual Color? DropDownBlocks(PuzzleBlock[,] thisGrid, Color? thisCol)
        {

            thisCol = removeAllConnectors(thisGrid, thisCol);

            // set neighbour colours for last block only when slot is free
            for (int x = 0; x < 9; x++)
            {
                for (int y = 0; y < 11; y++)
                {
                    // Side neighbour colours are only refreshed when no removal is in progress.
                    if (!waitingToDrop)
                    {
                        if (x - 1 >= 0)
                        {
                            if (thisGrid[x, y] != null)
                            {
                                if (thisGrid[x - 1, y] == null)
                                {
                                    thisGrid[x, y].colourAtLeft = null;
                                }
                                else
                                {
                                    thisGrid[x, y].colourAtLeft = thisGrid[x - 1, y].colour;
                                }
                            }
                        }

                        if (x + 1 < 9)
                        {
                            if (thisGrid[x, y] != null)
                            {
                                if (thisGrid[x + 1, y] == null)
                                {
                                    thisGrid[x, y].colourAtRight = null;
                                }
                                else
                                {
                                    thisGrid[x, y].colourAtRight = thisGrid[x + 1, y].colour;
                                }
                            }
                        }
                    }
                    // colourAtBottom is refreshed only for rows 2 and up. Row 1 keeps whatever
                    // value it had before.
                    if (y - 1 > 0)
                    {
                        if (thisGrid[x, y] != null)
                        {
                            if (thisGrid[x, y - 1] == null)
                            {
                                thisGrid[x, y].colourAtBottom = null;
                            }
                            else
                            {
                                thisGrid[x, y].colourAtBottom = thisGrid[x, y - 1].colour;
                            }
                        }
                    }
                }
            }

            // drop blocks and detect if a COMBO was acheived
            List<Rectangle> startedAt = new List<Rectangle>();
            bool removed = true;
            // Repeats full passes over rows 1 to 9 until one pass moves nothing. A block can move
            // several rows within one pass as it is met again at its new row.
            while (removed)
            {
                removed = false;
                for (int y = 1; y < 10; y++)
                {
                    for (int x = 0; x < 9; x++)
                    {
                        if (thisGrid[x, y] != null && thisGrid[x, y - 1] == null)
                        {
                            removed = true;
                            thisGrid[x, y - 1] = thisGrid[x, y];
                            thisGrid[x, y] = null;
                            // A landing counts as a new contact when the block below matches and
                            // differs from the colour remembered below it before the fall. For
                            // example, a red block whose remembered bottom was null lands on red
                            // and starts a combo.
                            if (y - 2 >= 0 && thisGrid[x, y - 2] != null &&
                                    thisGrid[x, y - 1].colour == thisGrid[x, y - 2].colour &&
                                    thisGrid[x, y - 2].colour != thisGrid[x, y - 1].colourAtBottom)
                            {
                                startedAt.Add(new Rectangle(x, y - 1, 0, 0)); //landed on a new block of the same colour so COMBO! :)
                            }
                            else if (y - 1 >= 0 && x + 1 < 9 && thisGrid[x + 1, y - 1] != null && thisGrid[x, y - 1] != null && thisGrid[x, y - 1].colour == thisGrid[x + 1, y - 1].colour &&
                                    (thisGrid[x, y - 1].colourAtRight == null || (thisGrid[x + 1, y] != null && thisGrid[x + 1, y].colour != thisGrid[x, y - 1].colourAtRight)))
                            {
                                startedAt.Add(new Rectangle(x, y - 1, 0, 0)); //new neighbour of the same colour to the right
                            }
                            else if (y - 1 >= 0 && x - 1 >= 0 && thisGrid[x - 1, y - 1] != null && thisGrid[x, y - 1] != null && thisGrid[x, y - 1].colour == thisGrid[x - 1, y - 1].colour &&
                                    (thisGrid[x, y - 1].colourAtLeft == null || (thisGrid[x - 1, y] != null && thisGrid[x - 1, y].colour != thisGrid[x, y - 1].colourAtLeft)))
                            {
                                startedAt.Add(new Rectangle(x, y - 1, 0, 0)); //new neighbour of the same colour to the left
                            }
                        }
                    }
                }
            }

            COMBO(startedAt, thisGrid, thisCol);

            return null;
        }

        /// <summary>
        /// Applies the front punishment. A 3 adds one block to the first empty row of all 9
        /// columns. A 2 adds four adjacent columns starting at a random column from 0 to 4, and a 1
        /// adds two starting at 0 to 6. A column full through row 9 gets nothing. The blocks are
        /// created at scale 0.
        /// </summary>
        private void dealPunishment()
        {
            if (punishments.Count > 0)
            {
                int punish = punishments[0];
                punishments.RemoveAt(0);

                if (punish == 3)
                {
                    for (int x = 0; x < 9; x++)
                    {
                        for (int y = 0; y < 10; y++)
                        {
                            if (grid[x, y] == null)
                            {
                                addNewBlock(x, y, grid, 0);
                                break;
                            }
                        }
                    }
                }
                else if (punish == 2)
                {
                    int startx = generator.Next(0, 5);
                    for (int x = startx; x < startx + 4; x++)
                    {
                        for (int y = 0; y < 10; y++)
                        {
                            if (grid[x, y] == null)
                            {
                                addNewBlock(x, y, grid, 0);
                                break;
                            }
                        }
                    }
                }
                else if (punish == 1)
                {
                    int startx = generator.Next(0, 7);
                    for (int x = startx; x < startx + 2; x++)
                    {
                        for (int y = 0; y < 10; y++)
                        {
                            if (grid[x, y] == null)
                            {
                                addNewBlock(x, y, grid, 0);
                                break;
                            }
                        }
                    }
                }
            }
        }
                    
        /// <summary>
        /// Empty hook for modes that punish a second board.
        /// </summary>
        public virtual void dealPunishment2() { }
        


        private void COMBO(List<Rectangle> startedAt)
        {
            COMBO(startedAt, grid, currentConnectorColour);
        }

        /// <summary>
        /// For each combo start, the multiplier rises if that block is still normal. The start's
        /// same-colour group is then removed and scored, gravity is re-run, and the method recurses
        /// on starts the new fall creates, so chains score at rising multipliers.
        /// </summary>
        private void COMBO(List<Rectangle> startedAt, PuzzleBlock[,] thisGrid, Color? thisConnectorColour)
        {
            foreach (Rectangle pos in startedAt)
            {
                List<PuzzleBlock> remove = new List<PuzzleBlock>();

                // increase the multiplier for every combo
                if (thisGrid[pos.X, pos.Y] != null && thisGrid[pos.X, pos.Y].state == PuzzleBlock.blockState.normal)
                {
                    if (thisGrid == grid)
                    {
                        multiplier++;
                    }
                    else
                    {
                        multiplierPlayerTwo++;
                    }
                }

                // Passing ignoreColour makes the fill follow the start block's own colour rather
                // than the connector chain colour.
                remove = findConnectedBlocksFrom(pos, remove, true, thisGrid, thisConnectorColour); 


                int totalBlocksLinked = 0;
                foreach (PuzzleBlock block in remove)
                {
                    for (int x = 0; x < 9; x++)
                    {
                        for (int y = 0; y < 11; y++)
                        {
                            // Number blocks (Ivory) are skipped, so combos never remove them.
                            if (thisGrid[x, y] == block && block.colour != Color.Ivory)
                            {
                                if (!thisGrid[x, y].isConcrete)
                                {
                                    thisGrid[x, y].RemoveBlock();
                                }
                                else if (thisGrid[x, y].isConcrete)
                                {
                                    thisGrid[x, y].isConcrete = false;
                                    smoke.AddParticles(new Vector2(xPos + 45 * x, yPos + 45 * y));
                                }
                                totalBlocksLinked++;
                                // With the multiplier just raised to 2, a group of 3 scores 20 +
                                // 40 + 60 = 120.
                                addToScore(totalBlocksLinked, thisGrid);
                            }
                        }
                    }
                }


                // drop down required blocks

                List<Rectangle> startedAtMore = new List<Rectangle>();
                // Blocks marked for removal stay in their cells until Update nulls them, so this
                // pass only fills cells that were already empty. Their own gaps close on a later
                // DropDownBlocks.
                bool removedMore = true;
                while (removedMore)
                {
                    removedMore = false;
                    for (int y = 1; y < 10; y++)
                    {
                        for (int x = 0; x < 9; x++)
                        {
                            if (thisGrid[x, y] != null && thisGrid[x, y - 1] == null)
                            {
                                removedMore = true;
                                thisGrid[x, y - 1] = thisGrid[x, y];
                                thisGrid[x, y] = null;
                                if (y - 2 >= 0 && thisGrid[x, y - 2] != null &&
                                        thisGrid[x, y - 1].colour == thisGrid[x, y - 2].colour &&
                                        thisGrid[x, y - 2].colour != thisGrid[x, y - 1].colourAtBottom)
                                {
                                    startedAtMore.Add(new Rectangle(x, y - 1, 0, 0)); //landed on a new block of the same colour so COMBO! :)
                                }
                                else if (y - 1 >= 0 && x + 1 < 9 && thisGrid[x + 1, y - 1] != null && thisGrid[x, y - 1] != null && thisGrid[x, y - 1].colour == thisGrid[x + 1, y - 1].colour &&
                                        (thisGrid[x, y - 1].colourAtRight == null || (thisGrid[x + 1, y] != null && thisGrid[x + 1, y].colour != thisGrid[x, y - 1].colourAtRight)))
                                {
                                    startedAtMore.Add(new Rectangle(x, y - 1, 0, 0)); //new neighbour of the same colour to the right
                                }
                                else if (y - 1 >= 0 && x - 1 >= 0 && thisGrid[x - 1, y - 1] != null && thisGrid[x, y - 1] != null && thisGrid[x, y - 1].colour == thisGrid[x - 1, y - 1].colour &&
                                        (thisGrid[x, y - 1].colourAtLeft == null || (thisGrid[x - 1, y] != null && thisGrid[x - 1, y].colour != thisGrid[x, y - 1].colourAtLeft)))
                                {
                                    startedAtMore.Add(new Rectangle(x, y - 1, 0, 0)); //new neighbour of the same colour to the left
                                }
                            }
                        }
                    }
                }
                // Restarts the combo cue in slot 2 for each combo start and plays a celebrate or
                // clap pose, which also marks the avatar as busy.
                if (sound.getCue(2).IsPlaying)
                {
                    sound.stopCue(2);
                }
                sound.newCue(2, "combo");
                if (generator.Next() % 2 == 0)
                {
                    blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.Celebrate));
                }
                else
                {
                    blendedAnimation.Play(new AvatarAnimation(AvatarAnimationPreset.Clap));
                }
                avatarIdle = false;
                    
                
                COMBO(startedAtMore, thisGrid, thisConnectorColour); //check for additional COMBOs
            }

            
            // After all starts are handled, the combo cue plays once more unless it already did
            // this frame.
            if (startedAt.Count > 0 && !playingComboSound)
            {
                sound.newCue(2, "combo");
                playingComboSound = true;
            }
        }

        /// <summary>
        /// Adds 10 times the running block count times the multiplier. Over n blocks this totals 10
        /// * m * n(n+1)/2, so 4 blocks at multiplier 1 add 100. A grid other than this instance's
        /// own counts for player two.
        /// </summary>
        private void addToScore(int totalBlocksLinked, PuzzleBlock[,] thisGrid)
        {
            if (thisGrid == grid)
            {
                scoreToAdd += 10 * totalBlocksLinked * multiplier;
            }
            else
            {
                scoreToPlayerTwo += 10 * totalBlocksLinked * multiplierPlayerTwo;
            }
        }

        private List<PuzzleBlock> findConnectedBlocksFrom(Rectangle addedAt, List<PuzzleBlock> connected)
        {
            return findConnectedBlocksFrom(addedAt, connected, false);
        }
        private List<PuzzleBlock> findConnectedBlocksFrom(Rectangle addedAt, List<PuzzleBlock> connected, bool ignoreColour)
        {
            return findConnectedBlocksFrom(addedAt, connected, ignoreColour, grid, currentConnectorColour);
        }

        /// <summary>
        /// Depth-first fill from a cell. Each orthogonal neighbour that is not a connector and not
        /// already listed is added when it matches the match colour or is concrete, and the fill
        /// recurses from it. The starting cell is not added unless reached back through a
        /// neighbour. The neighbour toward row 10 is only checked while Y + 1 &lt; 10, so row 10
        /// never joins.
        /// </summary>
        private List<PuzzleBlock> findConnectedBlocksFrom(Rectangle addedAt, List<PuzzleBlock> connected, bool ignoreColour, PuzzleBlock[,] thisGrid, Color? thisConnectorColour)
        {
            if (addedAt.Y - 1 >= 0)
            {
                // With ignoreColour, the match colour is re-read from the current cell before each
                // direction. Concrete cells then pass on their own colour, and the fill follows
                // whatever colour it stands on.
                if (ignoreColour && thisGrid[addedAt.X, addedAt.Y] != null)
                {
                    thisConnectorColour = thisGrid[addedAt.X, addedAt.Y].colour;
                }

                if (thisGrid[addedAt.X, addedAt.Y - 1] != null)
                {
                    if (!thisGrid[addedAt.X, addedAt.Y - 1].isConnector && !connected.Contains(thisGrid[addedAt.X, addedAt.Y - 1]))
                    {
                        if (thisGrid[addedAt.X, addedAt.Y - 1].colour == thisConnectorColour || thisGrid[addedAt.X, addedAt.Y - 1].isConcrete)
                        {
                            connected.Add(thisGrid[addedAt.X, addedAt.Y - 1]);
                            // Ivory stops the recursion, so number blocks only collect their
                            // immediate neighbours.
                            if (thisConnectorColour != Color.Ivory)
                            {
                                findConnectedBlocksFrom(new Rectangle(addedAt.X, addedAt.Y - 1, 0, 0), connected, ignoreColour, thisGrid, thisConnectorColour);
                            }
                        }
                    }
                }
            }

            if (addedAt.Y + 1 < 10)
            {
                if (ignoreColour && thisGrid[addedAt.X, addedAt.Y] != null)
                {
                    thisConnectorColour = thisGrid[addedAt.X, addedAt.Y].colour;
                }

                if (thisGrid[addedAt.X, addedAt.Y + 1] != null)
                {
                    if (!thisGrid[addedAt.X, addedAt.Y + 1].isConnector && !connected.Contains(thisGrid[addedAt.X, addedAt.Y + 1]))
                    {
                        if (thisGrid[addedAt.X, addedAt.Y + 1].colour == thisConnectorColour || thisGrid[addedAt.X, addedAt.Y + 1].isConcrete)
                        {
                            connected.Add(thisGrid[addedAt.X, addedAt.Y + 1]);
                            if (thisConnectorColour != Color.Ivory)
                            {
                                findConnectedBlocksFrom(new Rectangle(addedAt.X, addedAt.Y + 1, 0, 0), connected, ignoreColour, thisGrid, thisConnectorColour);
                            }
                        }
                    }
                }
            }

            if (addedAt.X - 1 >= 0)
            {
                if (ignoreColour && thisGrid[addedAt.X, addedAt.Y] != null)
                {
                    thisConnectorColour = thisGrid[addedAt.X, addedAt.Y].colour;
                }

                if (thisGrid[addedAt.X - 1, addedAt.Y] != null)
                {
                    if (!thisGrid[addedAt.X - 1, addedAt.Y].isConnector && !connected.Contains(thisGrid[addedAt.X - 1, addedAt.Y]))
                    {
                        if (thisGrid[addedAt.X - 1, addedAt.Y].colour == thisConnectorColour || thisGrid[addedAt.X - 1, addedAt.Y].isConcrete)
                        {
                            connected.Add(thisGrid[addedAt.X - 1, addedAt.Y]);
                            if (thisConnectorColour != Color.Ivory)
                            {
                                findConnectedBlocksFrom(new Rectangle(addedAt.X - 1, addedAt.Y, 0, 0), connected, ignoreColour, thisGrid, thisConnectorColour);
                            }
                        }
                    }
                }
            }

            if (addedAt.X + 1 < 9)
            {
                if (ignoreColour && thisGrid[addedAt.X, addedAt.Y] != null)
                {
                    thisConnectorColour = thisGrid[addedAt.X, addedAt.Y].colour;
                }

                if (thisGrid[addedAt.X + 1, addedAt.Y] != null)
                {
                    if (!thisGrid[addedAt.X + 1, addedAt.Y].isConnector && !connected.Contains(thisGrid[addedAt.X + 1, addedAt.Y]))
                    {
                        if (thisGrid[addedAt.X + 1, addedAt.Y].colour == thisConnectorColour || thisGrid[addedAt.X + 1, addedAt.Y].isConcrete)
                        {
                            connected.Add(thisGrid[addedAt.X + 1, addedAt.Y]);
                            if (thisConnectorColour != Color.Ivory)
                            {
                                findConnectedBlocksFrom(new Rectangle(addedAt.X + 1, addedAt.Y, 0, 0), connected, ignoreColour, thisGrid, thisConnectorColour);
                            }
                        }
                    }
                }
            }

            return connected;
        }

        /// <summary>
        /// Same depth-first walk as findConnectedBlocksFrom, but over connector cells only.
        /// crossCheckBlocks records the cells already visited. The starting cell may appear in the
        /// result when a neighbouring connector leads back to it.
        /// </summary>
        private List<Rectangle> findSiblingGridsFrom(Rectangle addedAt, List<Rectangle> siblings, List<PuzzleBlock> crossCheckBlocks, PuzzleBlock[,] thisGrid)
        {
            if (addedAt.Y - 1 >= 0)
            {
                if (thisGrid[addedAt.X, addedAt.Y - 1] != null )
                {
                    if (thisGrid[addedAt.X, addedAt.Y - 1].isConnector && !crossCheckBlocks.Contains(thisGrid[addedAt.X, addedAt.Y -1]))
                    {
                        crossCheckBlocks.Add(thisGrid[addedAt.X, addedAt.Y - 1]);
                        siblings.Add(new Rectangle(addedAt.X, addedAt.Y - 1, 0, 0));
                        findSiblingGridsFrom(new Rectangle(addedAt.X, addedAt.Y - 1, 0, 0), siblings, crossCheckBlocks, thisGrid);
                    }
                }
            }

            if (addedAt.Y + 1 < 10)
            {
                if (thisGrid[addedAt.X, addedAt.Y + 1] != null )
                {
                    if (thisGrid[addedAt.X, addedAt.Y + 1].isConnector && !crossCheckBlocks.Contains(thisGrid[addedAt.X, addedAt.Y + 1]))
                    {
                        crossCheckBlocks.Add(thisGrid[addedAt.X, addedAt.Y + 1]);
                        siblings.Add(new Rectangle(addedAt.X, addedAt.Y + 1, 0, 0));
                        findSiblingGridsFrom(new Rectangle(addedAt.X, addedAt.Y + 1, 0, 0), siblings, crossCheckBlocks, thisGrid);
                    }
                }
            }

            if (addedAt.X - 1 >= 0)
            {
                if (thisGrid[addedAt.X - 1, addedAt.Y] != null )
                {
                    if (thisGrid[addedAt.X - 1, addedAt.Y].isConnector && !crossCheckBlocks.Contains(thisGrid[addedAt.X - 1, addedAt.Y]))
                    {
                        crossCheckBlocks.Add(thisGrid[addedAt.X - 1, addedAt.Y]);
                        siblings.Add(new Rectangle(addedAt.X - 1, addedAt.Y, 0, 0));
                        findSiblingGridsFrom(new Rectangle(addedAt.X - 1, addedAt.Y, 0, 0), siblings, crossCheckBlocks, thisGrid);
                    }
                }
            }

            if (addedAt.X + 1 < 9)
            {
                if (thisGrid[addedAt.X + 1, addedAt.Y] != null )
                {
                    if (thisGrid[addedAt.X + 1, addedAt.Y].isConnector && !crossCheckBlocks.Contains(thisGrid[addedAt.X + 1, addedAt.Y]))
                    {
                        crossCheckBlocks.Add(thisGrid[addedAt.X + 1, addedAt.Y]);
                        siblings.Add(new Rectangle(addedAt.X + 1, addedAt.Y, 0, 0));
                        findSiblingGridsFrom(new Rectangle(addedAt.X + 1, addedAt.Y, 0, 0), siblings, crossCheckBlocks, thisGrid);
                    }
                }
            }

            return siblings;
        }

        #endregion

        public virtual void removeAllConnectors()
        {
            currentConnectorColour = removeAllConnectors(grid, currentConnectorColour);
        }
        /// <summary>
        /// Empties every connector cell in all 11 rows. A null grid is skipped. It always returns
        /// null, which callers store as the chain colour.
        /// </summary>
        public Color? removeAllConnectors(PuzzleBlock[,] thisGrid, Color? thisCol)
        {
            
            // remove connector blocks
            if (thisGrid != null)
            {
                for (int x = 0; x < 9; x++)
                {
                    for (int y = 0; y < 11; y++)
                    {

                        if (thisGrid[x, y] != null && thisGrid[x, y].isConnector)
                        {
                            thisGrid[x, y] = null;
                        }
                    }
                }
            }
            return null;
        }

        internal virtual void addnewLine()
        {
            addnewLine(1, grid);
        }

        internal void addnewLine(int specialBlocks)
        {
            addnewLine(specialBlocks, grid);
        }

        /// <summary>
        /// Shifts rows 0 to 8 up one, overwriting row 9, and fills row 0 with new blocks. Loss is
        /// reported when row 9 held a play block before the shift. Bomb countdowns tick on every
        /// block that moves.
        /// </summary>
        internal bool addnewLine(int specialBlocks, PuzzleBlock[,] thisGrid)
        {
            // Resets the timed-line clock whether the line comes from the timer, a punishment-free
            // manual press or the stage setup.
            blocksTimer = 0;

            bool lost = false;

            // shift blocks up one
            for (int i = 0; i < 9; i++)
            {
                for (int j = 8; j >= 0; j--)
                {

                    if (j == 8 && thisGrid[i, j + 1] != null)
                    {
                        if (!thisGrid[i, j + 1].isConnector)
                        {
                            lost = true;
                        }
                    }

                    if (thisGrid[i, j] != null)
                    {
                        if (thisGrid[i, j].bomb)
                        {
                            thisGrid[i, j].timeTillExplosion--;
                        }
                    }
                    thisGrid[i, j + 1] = thisGrid[i, j];
                }
            }

            // add new blocks to bottom
            int numberOfColoursInARow = 0;
            // Starting from Red means a row that opens with Red allows only two leading reds
            // before a redraw.
            Color previousColour = Color.Red;

            // Special columns are drawn from 0 to 3 on the left and 5 to 8 on the right, so the
            // two never coincide.
            int leftSpecialColumn = generator.Next(0, 4);
            int rightSpecialColumn = generator.Next(5, 9);

            for (int i = 0; i < 9; i++)
            {
                Color newCol = colours[generator.Next(colours.Count)];

                // Kind 1 puts white blocks in columns 2 and 6, once per stage, on the line where
                // linesServed reaches clearBlocksAt. Kind 2 puts bombs on every line where
                // linesServed % 6 is 5, and kind 3 puts number blocks on every odd line.
                if (specialBlocks == 1 && linesServed == clearBlocksAt)
                {
                    if (i == 2 || i == 6)
                    {
                        newCol = Color.White;
                    }
                }
                if (specialBlocks == 2 && linesServed % 6 == 5)
                {
                    if (i == leftSpecialColumn || i == rightSpecialColumn)
                    {
                        newCol = Color.LightGray;
                    }
                }
                if (specialBlocks == 3 && linesServed % 2 == 1)
                {
                    if (i == leftSpecialColumn || i == rightSpecialColumn)
                    {
                        newCol = Color.Ivory;
                    }
                }

                // ensure no more than three are the same in a row
                if (newCol == previousColour)
                {
                    numberOfColoursInARow++;
                }
                else
                {
                    numberOfColoursInARow = 0;
                }
                previousColour = newCol;

                // After a colour repeats three times in a row, it is redrawn until it differs. For
                // example, blue, blue, blue, blue counts 0, 1, 2, 3, so the fourth blue is
                // replaced. This loop relies on the palette holding at least two colours, as
                // NewGame ensures.
                if (numberOfColoursInARow >= 3)
                {
                    while (previousColour == newCol) // no need to catch case of three same already in earlier case
                    {
                        newCol = colours[generator.Next(colours.Count)];
                    }
                    previousColour = newCol;
                }

                PuzzleBlock newBlock = new PuzzleBlock(getTexFromCol(newCol), false, newCol, fontForBombTimer, diceTex, concreteTex);

                if (specialBlocks == 2 && newCol == Color.LightGray)
                {
                    newBlock.bomb = true;
                    // Bombs start with 9 - stage lines to go, so stage 3 gives 6.
                    newBlock.timeTillExplosion = 9 - stage;
                }
                if (specialBlocks == 3 && newCol == Color.Ivory)
                {
                    newBlock.numberBlock = true;
                    // Number blocks carry a die value from 1 to 6, since Next's upper bound is
                    // exclusive.
                    newBlock.number = generator.Next(1, 7);
                }
                thisGrid[i, 0] = newBlock;

            }
            // Counted after the row is built, so the special-line tests above see the count before
            // this line.
            linesServed++;
            if (lost)
            {
                pushedBlocksOffStage();
            }
            return lost;
        }

        public void addNewBlock(int x, int y, PuzzleBlock[,] thisGrid)
        {
            addNewBlock(x, y, thisGrid, 1);
        }

        /// <summary>
        /// Places one random palette block. A scale of 0 is what dealPunishment uses, and 1 is the
        /// default.
        /// </summary>
        public void addNewBlock(int x, int y, PuzzleBlock[,] thisGrid, float scale)
        {
            Color newCol = colours[generator.Next(colours.Count)];
            PuzzleBlock newBlock = new PuzzleBlock(getTexFromCol(newCol), false, newCol, fontForBombTimer, diceTex, concreteTex);
            newBlock.setScale = scale;
            thisGrid[x, y] = newBlock;
        }

        /// <summary>
        /// Virtual so two-player modes can decide who lost. The base class ends the game, marks
        /// board 1 as the loser, and stamps the time for the restart delay.
        /// </summary>
        public virtual void pushedBlocksOffStage()
        {
            isGameOver = true;
            causedGameOver = 1;
            gameOverTime = DateTime.Now;
        }

        internal void Unload(Game1 game1)
        {
        }

        /// <summary>
        /// Reloads the stage music and images, restarting the music with a random track.
        /// </summary>
        internal void sortOutTheMusic(Game1 game1)
        {
            loadStageMedia();
        }

        /// <summary>
        /// Counts rows 0 to 9 holding at least one non-connector block. For example, blocks in rows
        /// 0 to 4 give 5. Each row stops at its first such block.
        /// </summary>
        internal int currentLines()
        {
            int count = 0;
            for (int j = 0; j < 10; j++)
            {
                for (int i = 0; i < 9; i++)
                {
                    if (grid[i, j] != null)
                    {
                        if (!grid[i, j].isConnector)
                        {
                            count++;
                            break;
                        }
                    }
                }
            }
            return count;
        }

        #region particle functions

        /// <summary>
        /// Shows an explosion at the cell's screen position and plays the explosion cue in slot 3.
        /// </summary>
        protected void explodeAt(int i, int j)
        {
            explosion.AddParticles(new Vector2(xPos + 45 * i, yPos + 45 * j));
            sound.newCue(3, "explosion");
        }

        #endregion

        /// <summary>
        /// Chooses a zero-based starting level. stage is lowered first because NextLevel raises it,
        /// so from stage 1 the call gives stage 1, level startWithLevel + 1, and the level's quote
        /// screen.
        /// </summary>
        internal void startWithLevel(int startWithLevel)
        {
            startedLevel = startWithLevel + 1;
            stage--;
            level = startWithLevel + 1;
            NextLevel();
        }

        #region gets

        public bool saveSettings
        {
            get
            {
                return shouldSaveSettings;
            }
            set
            {
                shouldSaveSettings = value;
            }
        }
        public int score
        {
            get
            {
                return scoreTotal;
            }
        }
        /// <summary>
        /// Returns the current clock time, not game time.
        /// </summary>
        public DateTime time
        {
            get
            {
                return DateTime.Now;
            }
        }

        internal void setHighScore(int highScore)
        {
            currentHighScore = highScore;
        }

        #endregion

        internal virtual void Draw(SpriteBatch sBatch, GameTime gameTime, float aspectRatio)
        {
            Draw(sBatch, gameTime, aspectRatio, false);
        }

        /// <summary>
        /// Read-and-clear: the first read returns the multiplier banked when the last chain ended,
        /// and later reads return 0 until the board settles again.
        /// </summary>
        public int getPunishment
        {
            get
            {
                int punishment = punishToTheForceOf;
                punishToTheForceOf = 0;
                return punishment;
            }
        }

        /// <summary>
        /// Keeps the same light direction but halves the light and ambient colours when the
        /// background image is hidden.
        /// </summary>
        public void changeAvatarLighting()
        {
            if (general.displayBackground)
            {
                //better lighting
                avRenderer.LightDirection = new Vector3(
                    1f, 1.2f, 0
                    );
                avRenderer.LightColor = new Vector3(10, 10, 0);
                avRenderer.AmbientLightColor = new Vector3(5, 0, 0);
            }
            else
            {
                //better lighting
                avRenderer.LightDirection = new Vector3(
                    1f, 1.2f, 0
                    );
                avRenderer.LightColor = new Vector3(5, 5, 0);
                avRenderer.AmbientLightColor = new Vector3(2, 0, 0);
            }
        }
    }
}
