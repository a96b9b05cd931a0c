/*
 * Runs the whole game as a screen state machine: the currentMode field picks which screen object
 * Update drives and Draw renders each frame, and each screen's Update returns the Mode it wants
 * next. Before dispatching, Update syncs level unlocks and the audio and background flags between
 * the static general fields and the settings object inside highScores. It also drops back to the
 * Start screen when the signed-in profile disappears or storage selection is cancelled. Entering a
 * playable mode goes through changeMode, which builds a fresh game object seeded with the chosen
 * level and that mode's high score. Scores from finished games are handed to highScores later in
 * the same frame.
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

namespace LinkPop
{
    /// <summary>
    /// Owns one instance of every screen. Menus and info screens are built once in Initialize and
    /// reused. Game-mode objects are built by changeMode and set back to null when their game
    /// returns to the main menu.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        /// <summary>
        /// A second ContentManager built on the game's Services. Its root directory is set in
        /// Initialize, and it is the one handed to HighScores and Ending.
        /// </summary>
        ContentManager content;

        /// <summary>
        /// Screens return these values from Update to ask for the next screen. Some values, such as
        /// Arcade or Blackjack, have no branch in Update or Draw, so a currentMode holding one of
        /// them draws only the cleared background.
        /// </summary>
        public enum Mode
        {
            Intro_Screen,
            Main_Menu,
            Arcade,
            Bi_Towers,
            Tri_Towers,
            Puzzle_Towers,
            Hanoi_Tris,
            High_Score,
            Purchase,
            Level_Select,
            Instructions,
            Ending,
            Start,
            Credits,
            Continue,
            Instruction_Select,
            Quit,
            Peg_Solitaire,
            Cedrick_Bounce,
            Whack_A_Cedrick,
            Card_Solitaire,
            Code_Breaker,
			Tri_Peaks,
			Blackjack,
            Stage_Attack,
            Endless,
            Vs_CPU,
            Puzzle,
            bomb_Attack,
            Line_Attack,
            Dice_Attack,
            Two_Player,
            Player_Select,
        }

        /// <summary>
        /// Shared generator behind RandomBetween. Being static, it is reachable as Game1.Random
        /// without an instance.
        /// </summary>
        public static Random Random = new Random();

        /// <summary>
        /// The batch Draw actually renders with. It is created in Initialize after the graphics
        /// mode has been applied; the instance spriteBatch field is separate.
        /// </summary>
        public static SpriteBatch sBatch;

        /// <summary>
        /// Transform passed to every sBatch.Begin so screens laid out for 1280 x 720 are scaled to
        /// the real back buffer size.
        /// </summary>
        Matrix          SpriteScale;

        /// <summary>
        /// Single sound player shared by the menu-type screens. Update calls stopCue(0) on it when
        /// leaving the menu for Endless, Vs_CPU or Continue.
        /// </summary>
        Sound soundPlayer;
       
        Score thaScore = null;
        /// <summary>
        /// Mode that produced the most recent captured score, passed to highScores.addScore so the
        /// score is filed under the right table.
        /// </summary>
        Mode saveMode;

        /// <summary>
        /// Game-mode objects in this group, from puzzleLink to playerSelect, stay null until
        /// changeMode builds them. Update and Draw only touch them while currentMode matches their
        /// mode.
        /// </summary>
        IntroScreen intro = null;
        Start startScreen = null;
        Menu mainMenu = null;
        PuzzleLink puzzleLink = null;
        Endless endless = null;
        LineAttack lineAttack = null;
        BombAttack bombAttack = null;
        NumberAttack numberAttack = null;
        TwoPlayer twoPlayer = null;
        VsCPU vsCpu = null;
        HighScores highScores = null;
        LevelSelect levelSelect = null;
        InstructionSelect instructionSelect = null;
        InstructionScreen instructions = null;
        PurchaseScreen purchase = null;
        Ending ending = null;
        Credits credits = null;
        PlayerSelect playerSelect = null;
        
        /// <summary>
        /// Holds the time the game object was constructed. The Start branch compares the clock
        /// against it plus 3 seconds.
        /// </summary>
        DateTime        lastFired = System.DateTime.Now;

        /// <summary>
        /// Stays null until the storage-failure recovery in Update creates it. Sign-out, cancelled
        /// storage selection and a menu return to Start all set it back to null.
        /// </summary>
        SettingManager settings = null;

        /// <summary>
        /// Pool of lines for the quit confirmation box, filled in Initialize. One entry is picked
        /// at random each time Quit is chosen.
        /// </summary>
        List<String> quitQuotes;

        /// <summary>
        /// Level handed to the next game object changeMode builds. LevelSelect writes it, and
        /// changeMode forces it to 2 for Two_Player.
        /// </summary>
        int startWithLevel = 1;

        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";
            content = new ContentManager(Services);
        }

        /// <summary>
        /// Chooses a window size, then builds the reusable screens and the shared batch, and starts
        /// in Intro_Screen.
        /// </summary>
        protected override void Initialize()
        {
            this.Components.Add(new GamerServicesComponent(this));
            
            // Tries windowed sizes in order, keeping the first one that fits on the current
            // display. For example, on a 1024 x 768 display, 1280 x 720 fails its width check and
            // 960 x 720 is used. The result of the final 640 x 360 attempt is not checked.
            if (!InitGraphicsMode(1280, 720, false))
                if (!InitGraphicsMode(960, 720, false))
                    if (!InitGraphicsMode(1024, 768, false))
                        if (!InitGraphicsMode(800, 600, false))
                            InitGraphicsMode(640, 360, false);
            // In XNA, base.Initialize calls LoadContent. Because this runs after InitGraphicsMode
            // has applied the size, the viewport that SpriteScale is computed from already has its
            // final dimensions.
            base.Initialize();
            content.RootDirectory = "Content";

            soundPlayer = new Sound(1);

            currentMode = Mode.Intro_Screen;
            // These screens are created once and keep their state, such as the last button
            // pressed, for the whole run.
            intro = new IntroScreen(this);
            startScreen = new Start(this,soundPlayer);
            mainMenu = new Menu(this,soundPlayer);
            levelSelect = new LevelSelect(this,soundPlayer);
            instructionSelect = new InstructionSelect(this,soundPlayer);
            instructions = new InstructionScreen(this,soundPlayer);
            purchase = new PurchaseScreen(this,soundPlayer);
            credits = new Credits(this, soundPlayer);
            // Needs graphics.GraphicsDevice, which exists only after the graphics mode has been
            // applied above.
            sBatch = new SpriteBatch(graphics.GraphicsDevice);

            // Read only by the Quit branch in Update, which indexes it with rnd.Next(0,
            // quitQuotes.Count). The list must therefore keep at least one entry.
            quitQuotes = new List<String>();
            quitQuotes.Add("Eternal peace lasts only until the next war");
            quitQuotes.Add("Not all who make love make marriages");
            quitQuotes.Add("Love and eggs are best when they are fresh");
            quitQuotes.Add("When you meet a man, you judge him by his clothes; when you leave, you judge him by his heart");
            quitQuotes.Add("Ask a lot, but take what is offered");
            quitQuotes.Add("Make peace with man and war with your sins");
            quitQuotes.Add("There is no shame in not knowing; the shame lies in not finding out");
            quitQuotes.Add("As long as the sun shines one does not ask for the moon");
            quitQuotes.Add("The future belongs to him who knows how to wait");
            quitQuotes.Add("Spending is quick, earning is slow");
            quitQuotes.Add("With lies you may go ahead in the world - but you can never go back");
            quitQuotes.Add("To run away is not glorious, but very healthy");
            quitQuotes.Add("The fall of a leaf is a whisper to the living");
            quitQuotes.Add("In a quarrel, leave room for reconciliation");
            quitQuotes.Add("God wanted to chastise mankind, so he sent lawyers");
            quitQuotes.Add("Happiness is not a horse, you cannot harness it");
            quitQuotes.Add("One man in a field is not a warrior");
            quitQuotes.Add("When money speaks, the truth is silent");
            quitQuotes.Add("The blind cannot see - the proud will not");

            quitQuotes.Add("A guest has not to thank the host, but the host the guest");
            quitQuotes.Add("Loose words are picked up like gold coin");
            quitQuotes.Add("A wooden bed is better than a golden coffin");
            quitQuotes.Add("He that is afraid of bad luck will never know good");
        }


        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);

            //Work out how much we need to scale our graphics to fill the screen
            float horScaling = GraphicsDevice.Viewport.Width / 1280f;     //We want to use a 1280 x 720 pixel resolution
            float verScaling = GraphicsDevice.Viewport.Height / 720;
            // Uses the horizontal factor for both axes, which keeps the 16:9 layout undistorted.
            // Example: a 960-wide viewport gives 960 / 1280 = 0.75, so the 1280 x 720 layout is
            // drawn at 960 x 540.
            SpriteScale = Matrix.CreateScale(horScaling, horScaling, 1);
        }

        protected override void UnloadContent()
        {

        }

        /// <summary>
        /// Runs every frame in this order: sync stored settings, handle storage and sign-in
        /// failures, run the menu or screen branch for currentMode, run whichever game block
        /// matches, then record scores. A game mode entered during the screen branch gets its first
        /// Update in the same frame, because the game blocks are separate if statements.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            // general.unlockedLevels is -1 after any reset. Once highScores has loaded settings
            // with a non-negative count, this copies the saved unlocks and the audio and
            // background flags into general, one time only.
            if (highScores != null && highScores.getSetting != null && general.unlockedLevels == -1 && highScores.getSetting.NoOfUnlockedLevels >= 0)
            {
                general.unlockedLevels = highScores.getSetting.NoOfUnlockedLevels;
                general.unlockedBombLevels = highScores.getSetting.NoOfUnlockedBombLevels;
                general.unlockedLineLevels = highScores.getSetting.NoOfUnlockedLineLevels;
                general.unlockedNumberLevels = highScores.getSetting.NoOfUnlockedDiceLevels;
                general.audioEnabled = highScores.getSetting.audioEnabled;
                general.displayBackground = highScores.getSetting.backgroundEnabled;
                                                            
                addContinueToMenu();

                

            }
            else if (highScores != null && highScores.getSetting != null && general.unlockedLevels > highScores.getSetting.NoOfUnlockedLevels)
            {
                highScores.getSetting.NoOfUnlockedLevels = general.unlockedLevels;
                highScores.getSetting.NoOfUnlockedBombLevels = general.unlockedBombLevels;
                highScores.getSetting.NoOfUnlockedLineLevels = general.unlockedLineLevels;
                highScores.getSetting.NoOfUnlockedDiceLevels = general.unlockedNumberLevels;
                highScores.getSetting.audioEnabled = general.audioEnabled;
                highScores.getSetting.backgroundEnabled = general.displayBackground;
                highScores.SerializeScores(Mode.Line_Attack);
            }

            // The player backed out of choosing a storage device, so the score store is discarded
            // and the title screen shown.
            if (highScores != null && highScores.cancelledDeviceSelector)
            {
                highScores = null;
                currentMode = Mode.Start;
            }

            // While highScores is still loading, this forces the Main_Menu mode each frame and
            // advances the loader. The menu receives !loadMoreScores so it can ignore input until
            // loading finishes.
            if (highScores != null && highScores.loadMoreScores)
            {
                highScores.shouldPreLoad();
                highScores.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                currentMode = Mode.Main_Menu;

                // After more than 25 load exceptions, or a load error, storage is rebuilt from
                // scratch and the unlock counts reset to -1. The -1 makes the first sync branch
                // reload them later. Exceptions thrown during this rebuild are swallowed by the
                // empty catch.
                if (highScores.NoOfExceptions > 25 || highScores.madLoadingError)
                {
                    try
                    {
                        settings = new SettingManager(this);
                        highScores = new HighScores(graphics.GraphicsDevice, content);

                        currentMode = Mode.Start;

                        general.unlockedLevels = -1;
                        general.unlockedBombLevels = -1;
                        general.unlockedLineLevels = -1;
                        general.unlockedNumberLevels = -1;

                        general.generalDevice = null;
                    }
                    catch { }

                }
            }

            if (settings!=null)
            {
                bool settingsLoaded = settings.loaded;
            }

            // Handles the profile on general.controllerInUse signing out anywhere except the
            // Start, Intro and Purchase screens. Running games are unloaded and all
            // storage-related state is cleared, the same reset used when the menu returns Start.
            // Any rumble is also stopped.
            if (Gamer.SignedInGamers[general.controllerInUse] == null && currentMode != Mode.Start && currentMode != Mode.Intro_Screen && currentMode != Mode.Purchase && !highScores.loadMoreScores)
            {
                if (puzzleLink != null)
                    puzzleLink.Unload(this);
                if (endless != null)
                    endless.Unload(this);

                mainMenu.setPrevButton(Buttons.A);

                startScreen.resetTimer();
                currentMode = Mode.Start;

                settings = null;
                highScores = null;
                mainMenu.removeContinue();

                general.unlockedLevels = -1;
                general.unlockedBombLevels = -1;
                general.unlockedLineLevels = -1;
                general.unlockedNumberLevels = -1;

                general.generalDevice = null;

                GamePad.SetVibration(general.controllerInUse, 0, 0);
            }

            // The player cancelled the storage device prompt from SettingManager, so control
            // returns to the title screen without any storage objects.
            if (settings != null && settings.cancelledStorageSelect)
            {
                currentMode = Mode.Start;
                settings = null;
                highScores = null;
            }

            mainMenu.canRemovePurchase();

            // Set by a game block below when its game ends. It is then passed to
            // highScores.addScore at the bottom of this same frame.
            Score score = null;

            if (currentMode == Mode.Intro_Screen)
            {
                // The intro returns Intro_Screen until it is done. changeMode then only acts if
                // the returned mode is a playable one.
                currentMode = intro.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                changeMode();
            }
            else if (currentMode == Mode.Start)
            {
                Mode startSelection = startScreen.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                mainMenu.setPrevButton(startScreen.lastButtonPressed);

                // For 3 seconds after construction, a new selection on the start screen flags
                // settings so a cancelled prompt is not assumed yet. After that window, the
                // selection flag is cleared and the settings flag set false.
                if (startScreen.newSelection && settings != null)
                {
                    if (lastFired.AddSeconds(3) <= System.DateTime.Now)
                    {
                        startScreen.newSelection = false;
                        settings.mightHaveCancelledDontAskUnlessThisIsFalse = false;
                    }
                    else
                    {
                        settings.mightHaveCancelledDontAskUnlessThisIsFalse = true;
                    }
                }

                // A choice on the start screen reapplies any already-loaded settings to general.
                // It then resets the menu cursor and starts a fresh HighScores load, which the
                // loadMoreScores branch drives on later frames.
                if (startSelection != Mode.Start)
                {
                    if (highScores != null && highScores.getSetting != null)
                    {
                        general.unlockedLevels = highScores.getSetting.NoOfUnlockedLevels;
                        general.unlockedBombLevels = highScores.getSetting.NoOfUnlockedBombLevels;
                        general.unlockedLineLevels = highScores.getSetting.NoOfUnlockedLineLevels;
                        general.unlockedNumberLevels = highScores.getSetting.NoOfUnlockedDiceLevels;
                        general.audioEnabled = highScores.getSetting.audioEnabled;
                        general.displayBackground = highScores.getSetting.backgroundEnabled;
                    }

                    mainMenu.setSelectedItem(0);
                    highScores = new HighScores(graphics.GraphicsDevice, content);
                }
                // requestedStart stays set until a signed-in profile is present on the active
                // controller. Then the menu is shown.
                if (highScores != null && highScores.getSetting != null)
                    requestedStart = true;

                if (requestedStart && Gamer.SignedInGamers[general.controllerInUse] != null)
                {
                    requestedStart = false;
                    currentMode = Mode.Main_Menu;
                    changeMode();
                }

                // Checked after the Main_Menu move, so when settings exist and their preload did
                // not fail, the start screen's own selection wins in this frame.
                if (settings != null && settings.doPreLoadFailed == false)
                {
                    requestedStart = false;
                    currentMode = startSelection;
                    changeMode();
                }
            }
            else if (currentMode == Mode.Main_Menu)
            {
                // Outside a loading phase, losing the signed-in profile makes the menu's choice
                // become Start. The Start branch further down then performs the full storage
                // reset.
                Mode newMode = mainMenu.Update((float)gameTime.ElapsedGameTime.TotalSeconds,!highScores.loadMoreScores);
                if (Gamer.SignedInGamers.Count > 0 && Gamer.SignedInGamers[general.controllerInUse] != null)
                {
                    Gamer.SignedInGamers[general.controllerInUse].Presence.PresenceMode = GamerPresenceMode.AtMenu;
                }
                else
                {
                    if(highScores!=null && !highScores.loadMoreScores)
                        newMode = Mode.Start;
                }

                // Purchase opened from the menu records Main_Menu as its origin. When the purchase
                // screen closes, it therefore returns here and unloads any puzzleLink.
                if (newMode == Mode.Purchase)
                {
                    purchase.startMode = Mode.Main_Menu;
                    instructions.setStartMode = currentMode;
                    currentMode = newMode;
                    purchase.lastButtonPressed = Buttons.A;                    
                }
                else if (newMode == Mode.High_Score)
                {
                    currentMode = Mode.High_Score;
                    highScores.lastButtonPressed = Buttons.A;
                }
                else if (newMode == Mode.Ending)
                {

                    currentMode = newMode;

                }
                else if (newMode == Mode.Endless)
                {
                    // Trial players are routed to the purchase screen with Endless recorded as the
                    // target. After purchase, the Purchase branch sets currentMode to Endless and
                    // calls changeMode to build it.
                    if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                    {
                        currentMode = Mode.Purchase;
                        purchase.startMode = Mode.Endless;
                    }
                    else
                        currentMode = Mode.Endless;

                    soundPlayer.stopCue(0);                    
                }
                else if (newMode == Mode.Vs_CPU)
                {
                    currentMode = Mode.Vs_CPU;
                    soundPlayer.stopCue(0);
                }
                else if (newMode == Mode.Instructions)
                {
                    instructionSelect.lastButtonPressed = Buttons.A;

                    instructions.setStartMode = currentMode;
                    // Both outcomes go to Instruction_Select, so isFromMenu has no effect here.
                    if (instructions.isFromMenu == true)
                    {
                        currentMode = Mode.Instruction_Select;
                    }
                    else
                        currentMode = Mode.Instruction_Select;
                }
                else if (newMode == Mode.Start)
                {

                    mainMenu.setPrevButton(Buttons.A);

                    startScreen.resetTimer();
                    currentMode = Mode.Start;

                    settings = null;
                    highScores = null;
                    mainMenu.removeContinue();

                    general.unlockedLevels = -1;
                    general.unlockedBombLevels = -1;
                    general.unlockedLineLevels = -1;
                    general.unlockedNumberLevels = -1;

                    general.generalDevice = null;
                }
                else if (newMode == Mode.Continue)
                {
                    soundPlayer.stopCue(0);
                    mainMenu.removeContinue();
                    currentMode = Mode.Continue;
                }
                else if (newMode == Mode.Quit)
                {
                    Random rnd = new Random();
                    Guide.BeginShowMessageBox(
                    general.controllerInUse,
                    "Are you sure?",
                    "\"" + quitQuotes[rnd.Next(0, quitQuotes.Count)] + "\" \r\n- Russian Proverb\r\n\r\n" +
                            "Are you sure you want to quit?",
                    new string[] { "Quit","Back to Main Menu" },
                    0,
                    MessageBoxIcon.Alert, new AsyncCallback(quitGame), null);
                }
                else if (newMode == Mode.Two_Player)
                {

                    currentMode = Mode.Player_Select;


                }
				else if(newMode != Mode.Main_Menu)
				{
                    levelSelect.setStartMode(newMode);
					currentMode = Mode.Level_Select;
				}

                // Called for every outcome, but it only builds objects for playable modes. In
                // practice that means Endless and Vs_CPU chosen directly from the menu.
                changeMode();
            }
            else if (currentMode == Mode.Level_Select)
            {
                // The result -2 means back, and -1 means nothing chosen yet. A positive number is
                // the chosen level; any other value opens that mode's instructions. Example: 3
                // sets startWithLevel to 3, switches to the remembered mode, and changeMode builds
                // it at level 3.
                int levelSelection = levelSelect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

                if (levelSelection == -2)
                {
                    mainMenu.setPrevButton(Buttons.B);

                    currentMode = Mode.Main_Menu;
                    changeMode();
                }
                else if (levelSelection != -1)
                {
                    startWithLevel = levelSelection;

                    if (levelSelection > 0)
                    {
                        currentMode = levelSelect.getStartMode();
                    }
                    else
                    {
                        instructions.cameFrom = Mode.Level_Select;
                        currentMode = Mode.Instructions;

                        instructions.setStartMode = levelSelect.getStartMode();
                    }
                    changeMode();
                }
            }
            else if (currentMode == Mode.Instruction_Select)
            {
                int tutorialSelection = instructionSelect.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

                // The value 5 and -2 both mean back. The values 0 through 4 map to the Stage,
                // Line, Bomb, Dice and Endless instructions, and -1 means no choice yet.
                if (tutorialSelection == -2 || tutorialSelection == 5)
                {
                    mainMenu.setPrevButton(instructionSelect.lastButtonPressed);

                    currentMode = Mode.Main_Menu;
                    changeMode();
                }
                else if (tutorialSelection != -1)
                {
                    currentMode = Mode.Instructions;
                    instructions.cameFrom = Mode.Instruction_Select;

                    if (tutorialSelection == 0)
                        instructions.setStartMode = Mode.Stage_Attack;
                    else if (tutorialSelection == 1)
                        instructions.setStartMode = Mode.Line_Attack;
                    else if (tutorialSelection == 2)
                        instructions.setStartMode = Mode.bomb_Attack;
                    else if (tutorialSelection == 3)
                        instructions.setStartMode = Mode.Dice_Attack;
                    else if (tutorialSelection == 4)
                        instructions.setStartMode = Mode.Endless;

                    instructions.isFromMenu = true;
                    changeMode();
                }
            }
            else if (currentMode == Mode.Instructions)
            {
                // The instructions screen returns Instructions while open. When it was opened from
                // the tutorial menu, closing always goes back to Instruction_Select, ignoring the
                // mode it returned.
                Mode incomingMode = instructions.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                if (incomingMode != Mode.Instructions)
                {
                    if (instructions.isFromMenu == true)
                    {
                        currentMode = Mode.Instruction_Select;
                    }
                    else
                        currentMode = incomingMode;

                    instructions.isFromMenu = false;

                    changeMode();
                }
            }
            else if (currentMode == Mode.Purchase)
            {
                // purchase.startMode records where the player came from. Closing the screen
                // returns there, except for Quit, where a trial closes the game and a full version
                // returns to the menu.
                Mode newMode = purchase.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

                if (newMode != Mode.Purchase)
                {
                    if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                        mainMenu.setSelectedItem(0);

                    if (purchase.startMode == Mode.Main_Menu)       //Cancelled
                    {
                        if (puzzleLink != null)
                            puzzleLink.Unload(this);

                    }
                    else if (purchase.startMode == Mode.Quit)      //Cancelled
                    {
                        if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
                        {
                            this.Exit();
                        }
                        else
                        {
                            currentMode = Mode.Main_Menu;
                        }
                    }

                    // These calls assume the game object for startMode still exists. The game
                    // blocks below only unload, and do not null, their object when sending the
                    // player to Purchase.
                    if (purchase.startMode == Mode.Stage_Attack)
                        puzzleLink.sortOutTheMusic(this);
                    if (purchase.startMode == Mode.Line_Attack)
                        lineAttack.sortOutTheMusic(this);
                    if (purchase.startMode == Mode.bomb_Attack)
                        bombAttack.sortOutTheMusic(this);
                    if (purchase.startMode == Mode.Dice_Attack)
                        numberAttack.sortOutTheMusic(this);

                    mainMenu.setPrevButton(purchase.lastButtonPressed);

                    if (purchase.startMode != Mode.Quit)
                    {
                        currentMode = purchase.startMode;
                    }

                    // Only Endless is rebuilt here; other game modes resume their existing object.
                    // Endless was unloaded before the purchase screen opened.
                    if (purchase.startMode == Mode.Endless)
                        changeMode();
                }
            }
            else if (currentMode == Mode.Ending)
            {
                // Built lazily on first entry and then kept for later visits, so Draw must cope
                // with it still being null.
                if (ending == null)
                    ending = new Ending(graphics.GraphicsDevice, content, this);
                Mode newMode = ending.Update((float)gameTime.ElapsedGameTime.TotalSeconds, gameTime);
                currentMode = newMode;
            }
            else if (currentMode == Mode.Credits)
            {
                Mode newMode = credits.Update((float)gameTime.ElapsedGameTime.TotalSeconds);
                currentMode = newMode;
            }
            else if (currentMode == Mode.Continue)
            {
                mainMenu.setSelectedItem(0);
            }

            // The game blocks share one pattern. A saveSettings request is persisted, and Purchase
            // unloads the game and records it as the return target. Main_Menu captures score and
            // time, drops the object and resets the menu cursor and cooloff.
            if (currentMode == Mode.Stage_Attack)
            {

                Mode newMode = puzzleLink.Update(gameTime);

                if (puzzleLink.saveSettings)
                {
                    saveSettings();
                    puzzleLink.saveSettings = false;
                }

                if (newMode == Mode.Purchase)
                {
                    purchase.startMode = Mode.Stage_Attack;
                    puzzleLink.Unload(this);
                    currentMode = newMode;
                }

                if (newMode == Mode.Main_Menu)       //Cancelled
                {
                    score = new Score(puzzleLink.score, puzzleLink.time,"");
                    saveMode = Mode.Stage_Attack;
                    currentMode = newMode;
                    puzzleLink = null;

                    mainMenu.resetCooloff();
                    mainMenu.setPrevButton(Buttons.A);
                    mainMenu.setSelectedItem(0);
                }

                // Ending captures the score like Main_Menu but keeps puzzleLink alive.
                if (newMode == Mode.Ending)
                {
                    score = new Score(puzzleLink.score, puzzleLink.time,"");
                    saveMode = Mode.Stage_Attack;
                    currentMode = newMode;
                }
            }

            // Endless never requests saveSettings here. Its return to the menu is checked before
            // Purchase, after which endless is null.
            if (currentMode == Mode.Endless)
            {
                Mode newMode = endless.Update(gameTime);

                if (newMode == Mode.Main_Menu)
                {
                    score = new Score(endless.score, endless.time,"");
                    saveMode = Mode.Endless;
                    currentMode = newMode;
                    endless = null;

                    mainMenu.resetCooloff();
                    mainMenu.setPrevButton(Buttons.A);
                    mainMenu.setSelectedItem(0);
                }

                if (newMode == Mode.Purchase)
                {
                    purchase.startMode = Mode.Endless;
                    endless.Unload(this);
                    currentMode = newMode;
                }
            }

            if (currentMode == Mode.Line_Attack)
            {
                Mode newMode = lineAttack.Update(gameTime);

                if (lineAttack.saveSettings)
                {
                    saveSettings();
                    lineAttack.saveSettings = false;
                }

                if (newMode == Mode.Purchase)
                {
                    purchase.startMode = Mode.Line_Attack;
                    lineAttack.Unload(this);
                    currentMode = newMode;
                }

                if (newMode == Mode.Main_Menu)       //Cancelled
                {
                    score = new Score(lineAttack.score, lineAttack.time,"");
                    saveMode = Mode.Line_Attack;
                    currentMode = newMode;
                    lineAttack = null;

                    mainMenu.resetCooloff();
                    mainMenu.setPrevButton(Buttons.A);
                    mainMenu.setSelectedItem(0);
                }
            }

            if (currentMode == Mode.bomb_Attack)
            {
                Mode newMode = bombAttack.Update(gameTime);

                if (bombAttack.saveSettings)
                {
                    saveSettings();
                    bombAttack.saveSettings = false;
                }

                if (newMode == Mode.Purchase)
                {
                    purchase.startMode = Mode.bomb_Attack;
                    bombAttack.Unload(this);
                    currentMode = newMode;
                }

                if (newMode == Mode.Main_Menu)       //Cancelled
                {
                    score = new Score(bombAttack.score, bombAttack.time,"");
                    saveMode = Mode.bomb_Attack;
                    currentMode = newMode;
                    bombAttack = null;

                    mainMenu.resetCooloff();
                    mainMenu.setPrevButton(Buttons.A);
                    mainMenu.setSelectedItem(0);
                }
            }

            if (currentMode == Mode.Dice_Attack)
            {
                Mode newMode = numberAttack.Update(gameTime);

                if (numberAttack.saveSettings)
                {
                    saveSettings();
                    numberAttack.saveSettings = false;
                }

                if (newMode == Mode.Purchase)
                {
                    purchase.startMode = Mode.Dice_Attack;
                    numberAttack.Unload(this);
                    currentMode = newMode;
                }

                if (newMode == Mode.Main_Menu)       //Cancelled
                {
                    score = new Score(numberAttack.score, numberAttack.time,"");
                    saveMode = Mode.Dice_Attack;
                    currentMode = newMode;
                    numberAttack = null;

                    mainMenu.resetCooloff();
                    mainMenu.setPrevButton(Buttons.A);
                    mainMenu.setSelectedItem(0);
                }
            }

            // Two-player games record no score; they only return to the menu or send the player to
            // purchase.
            if (currentMode == Mode.Two_Player)
            {
                Mode newMode = twoPlayer.Update(gameTime);

                if (newMode == Mode.Main_Menu)       //Cancelled
                {
                    currentMode = newMode;
                    twoPlayer = null;

                    mainMenu.resetCooloff();
                    mainMenu.setPrevButton(Buttons.A);
                    mainMenu.setSelectedItem(0);
                }

                if (newMode == Mode.Purchase)
                {
                    purchase.startMode = Mode.Two_Player;
                    twoPlayer.Unload(this);
                    currentMode = newMode;
                }
            }

            // Vs_CPU handles only the return to the menu. It records no score and has no purchase
            // routing.
            if (currentMode == Mode.Vs_CPU)
            {
                Mode newMode = vsCpu.Update(gameTime);
                
                if (newMode == Mode.Main_Menu)       //Cancelled
                {
                    
                    currentMode = newMode;
                    vsCpu = null;

                    mainMenu.resetCooloff();
                    mainMenu.setPrevButton(Buttons.A);
                    mainMenu.setSelectedItem(0);
                }
            }

            if (currentMode == Mode.Player_Select)
            {
                Mode newMode = playerSelect.Update(gameTime);
                currentMode = newMode;

                // Leaving player select with a playable mode, such as Two_Player, builds it via
                // changeMode. Its first Update then comes on the next frame, because the
                // Two_Player block above has already run.
                if (newMode != Mode.Player_Select)
                    changeMode();
            }

            // Runs on the high score screen and also in any frame where a game has just ended.
            // This lets the captured score be added and highScores updated even while another
            // screen is showing.
            if (currentMode == Mode.High_Score || score != null || thaScore != null)       //Pressing B on high score page
            {
                if (Gamer.SignedInGamers.Count > 0 && Gamer.SignedInGamers[general.controllerInUse] != null)
                {
                    Gamer.SignedInGamers[general.controllerInUse].Presence.PresenceMode = GamerPresenceMode.AtMenu;
                }
                if (thaScore != null)
                {
                    highScores.addScore(thaScore.score, thaScore.time, saveMode);
                    thaScore = null;
                }

                if (score != null)
                {
                    highScores.addScore(score.score, score.time, saveMode);
                    score = null;
                }
                // Called even when the high score screen is not current. Its returned mode is
                // acted on only while on High_Score, so a stray Main_Menu result cannot pull the
                // player out of a game ending.
                Mode newMode = highScores.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

                if (newMode == Mode.Main_Menu && currentMode == Mode.High_Score)
                {
                    mainMenu.setPrevButton(highScores.lastButtonPressed);
                    highScores.lastButtonPressed = Buttons.A;

                    currentMode = newMode;
                    mainMenu.resetCooloff();
                }
            }

            // Lets XNA update registered components, including the GamerServicesComponent added in
            // Initialize.
            base.Update(gameTime);
        }

        /// <summary>
        /// Set by the Start branch once settings are available, and cleared when the game moves to
        /// Main_Menu or to the start screen's selection.
        /// </summary>
        public bool requestedStart = false;

        private void addContinueToMenu()
        {
        }

        /// <summary>
        /// Which screen Update drives and Draw renders. quitGame also writes it from the message
        /// box callback.
        /// </summary>
        Mode currentMode;

        /// <summary>
        /// Opens a single batch scaled by SpriteScale. Immediate sort mode draws sprites in call
        /// order, so each screen's later calls paint over its earlier ones.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Brown);

            sBatch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Immediate, SaveStateMode.None, SpriteScale);
            if (currentMode == Mode.Intro_Screen)
                intro.Draw(sBatch);
            else if (currentMode == Mode.Main_Menu)
                mainMenu.Draw(sBatch,highScores.loadMoreScores);
            else if (currentMode == Mode.High_Score)
                highScores.Draw(sBatch, (float)gameTime.ElapsedGameTime.TotalSeconds);
            else if (currentMode == Mode.Level_Select)
                levelSelect.Draw(sBatch);
            else if (currentMode == Mode.Instructions)
                instructions.Draw(sBatch);
            else if (currentMode == Mode.Purchase)
                purchase.Draw(sBatch);
            else if (currentMode == Mode.Ending)
            {
                // Update sets currentMode to Ending one frame before it creates the Ending object,
                // so a Draw in between would otherwise use null.
                if (ending != null)
                    ending.Draw(sBatch,(float)gameTime.ElapsedGameTime.TotalSeconds,gameTime);
            }
            else if (currentMode == Mode.Start)
                startScreen.Draw(sBatch);
            else if (currentMode == Mode.Credits)
                credits.Draw(sBatch);
            else if (currentMode == Mode.Continue)
                startScreen.Draw(sBatch, "Loading...\r\nDo not remove storage device");
            else if (currentMode == Mode.Instruction_Select)
                instructionSelect.Draw(sBatch);
            else if (currentMode == Mode.Player_Select)
                playerSelect.Draw(sBatch);
            else if (currentMode == Mode.Stage_Attack)
            {
                // Game modes draw in two passes within the same batch, so Draw2 output appears on
                // top of Draw output.
                puzzleLink.Draw(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
                puzzleLink.Draw2(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
            }
            else if (currentMode == Mode.Endless)
            {
                endless.Draw(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
                endless.Draw2(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
            }
            else if (currentMode == Mode.Line_Attack)
            {
                lineAttack.Draw(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
                lineAttack.Draw2(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
            }
            else if (currentMode == Mode.bomb_Attack)
            {
                bombAttack.Draw(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
                bombAttack.Draw2(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
            }
            else if (currentMode == Mode.Dice_Attack)
            {
                numberAttack.Draw(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
                numberAttack.Draw2(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
            }
            else if (currentMode == Mode.Two_Player)
            {
                twoPlayer.Draw(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
                twoPlayer.Draw2(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
            }
            else if (currentMode == Mode.Vs_CPU)
            {
                vsCpu.Draw(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
                vsCpu.Draw2(sBatch, gameTime, GraphicsDevice.Viewport.AspectRatio);
            }
            sBatch.End();
            base.Draw(gameTime);
        }


        /// <summary>
        /// Windowed sizes are accepted if they fit within the current display mode. Full-screen
        /// sizes must exactly match one of the adapter's supported modes. On failure it returns
        /// false without touching the graphics settings, which lets Initialize fall through to the
        /// next size.
        /// </summary>
        private bool InitGraphicsMode(int iWidth, int iHeight, bool bFullScreen)
        {
            // If we aren't using a full screen mode, the height and width of the window can
            // be set to anything equal to or smaller than the actual screen size.
            if (bFullScreen == false)
            {
                if ((iWidth <= GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width)
                && (iHeight <= GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height))
                {
                    graphics.PreferredBackBufferWidth = iWidth;
                    graphics.PreferredBackBufferHeight = iHeight;
                    graphics.IsFullScreen = bFullScreen;
                    graphics.ApplyChanges();
                    return (true);
                }
            }
            else
            {
                // If we are using full screen mode, we should check to make sure that the display
                // adapter can handle the video mode we are trying to set.  To do this, we will
                // iterate thorugh the display modes supported by the adapter and check them against
                // the mode we want to set.
                foreach (DisplayMode dm in GraphicsAdapter.DefaultAdapter.SupportedDisplayModes)
                {
                    // Check the width and height of each mode against the passed values
                    if ((dm.Width == iWidth) && (dm.Height == iHeight))
                    {
                        // The mode is supported, so set the buffer formats, apply changes and return
                        graphics.PreferredBackBufferWidth = iWidth;
                        graphics.PreferredBackBufferHeight = iHeight;
                        graphics.IsFullScreen = bFullScreen;
                        graphics.ApplyChanges();
                        return (true);
                    }
                }
            }

            return (false);
        }

        /// <summary>
        /// Builds a new game object for currentMode, replacing any previous one, with the current
        /// startWithLevel. Scored modes also take their mode's high score, so highScores must be
        /// non-null before they are entered. For non-playable modes this method does nothing.
        /// </summary>
        private void changeMode()
        {
            if (currentMode == Mode.Stage_Attack)
            {
                puzzleLink = new PuzzleLink(this);
                puzzleLink.startWithLevel(startWithLevel);
                puzzleLink.setHighScore(highScores.getHighScoreForMode(Mode.Stage_Attack));
            }
            if (currentMode == Mode.Endless)
            {
                endless = new Endless(this);
                endless.startWithLevel(startWithLevel);
                endless.setHighScore(highScores.getHighScoreForMode(Mode.Endless));
            }
            if (currentMode == Mode.Line_Attack)
            {
                lineAttack = new LineAttack(this);
                lineAttack.startWithLevel(startWithLevel);
                lineAttack.setHighScore(highScores.getHighScoreForMode(Mode.Line_Attack));
            }
            if (currentMode == Mode.bomb_Attack)
            {
                bombAttack = new BombAttack(this);
                bombAttack.startWithLevel(startWithLevel);
                bombAttack.setHighScore(highScores.getHighScoreForMode(Mode.bomb_Attack));
            }
            if (currentMode == Mode.Dice_Attack)
            {
                numberAttack = new NumberAttack(this);
                numberAttack.startWithLevel(startWithLevel);
                numberAttack.setHighScore(highScores.getHighScoreForMode(Mode.Dice_Attack));
            }
            if (currentMode == Mode.Two_Player)
            {
                twoPlayer = new TwoPlayer(this);
                // The field keeps the value 2 afterwards. Endless and Vs_CPU started straight from
                // the menu read this field without going through level select.
                startWithLevel = 2;
                twoPlayer.startWithLevel(startWithLevel);
            }
            if (currentMode == Mode.Vs_CPU)
            {
                vsCpu = new VsCPU(this);
                vsCpu.startWithLevel(startWithLevel);
            }

            if (currentMode == Mode.Player_Select)
            {
                playerSelect = new PlayerSelect(this,soundPlayer);
            }

        }

        /// <summary>
        /// Runs when the quit box closes. choice is null if the box was dismissed and 0 for Quit. A
        /// full version exits. A trial version opens the purchase screen with Quit as the origin,
        /// and the Purchase branch then exits when that screen closes.
        /// </summary>
        private void quitGame(IAsyncResult result)
        {
            int? choice = Guide.EndShowMessageBox(result);

            if (choice == 0 && Guide.IsTrialMode == false)
                Exit();
            else if (choice == 0 && Guide.IsTrialMode == true)
            {
                currentMode = Mode.Purchase;
                purchase.startMode = Mode.Quit;
            }
        }

        /// <summary>
        /// Maps NextDouble's range [0, 1) onto [min, max). Example: min 2, max 5 and a draw of 0.5
        /// give 2 + 0.5 * 3 = 3.5.
        /// </summary>
        public static float RandomBetween(float min, float max)
        {
            return (min + (float)Random.NextDouble() * (max - min));
        }

		// Write file
        public void saveSettings()
        {
            // Does nothing until highScores exists. Game modes call this through their
            // saveSettings flag to persist newly unlocked levels and toggles right away.
            if (highScores != null)
            {
                highScores.getSetting.NoOfUnlockedLevels = general.unlockedLevels;
                highScores.getSetting.NoOfUnlockedBombLevels = general.unlockedBombLevels;
                highScores.getSetting.NoOfUnlockedLineLevels = general.unlockedLineLevels;
                highScores.getSetting.NoOfUnlockedDiceLevels = general.unlockedNumberLevels;
                highScores.getSetting.audioEnabled = general.audioEnabled;
                highScores.getSetting.backgroundEnabled = general.displayBackground;
                highScores.SerializeScores(Mode.Line_Attack);
            }
        }
    }
}
