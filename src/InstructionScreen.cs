/*
 * Shows a stack of instruction pages, five general ones plus at most one for the chosen game mode,
 * and lets the player page through them with keyboard or gamepad before moving on. Assigning
 * setStartMode builds the page list, so it must happen before Update or Draw, which both read that
 * list. Each Update polls input through updateKeyboard, keeps cue 0 of the shared Sound object
 * going, and turns the poll result into the next Game1.Mode: cameFrom on back, startMode on
 * confirm, or Instructions to stay. Draw renders every page up to the current one, each tilted by
 * its own fixed random angle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace LinkPop {
    public class InstructionScreen {
        /// <summary>
        /// Fixed tilt per page index, in radians, chosen once in the constructor so pages don't
        /// wobble between frames.
        /// </summary>
        List<float> rotations;
        Random generator = new Random();
        /// <summary>
        /// Latch of the last key and button that acted: an input only acts when it differs from
        /// these, so holding it fires once. Starting as Buttons.A means an A still held from the
        /// previous screen does nothing until it is released.
        /// </summary>
        private Keys lastKeyPressed;
        private Buttons lastButtonPressed = Buttons.A;
        float mButtonElapsed = 0;
        float buttonCoolOff = 0;
        /// <summary>
        /// How long the latched input has been held; past 0.7 s the latch is cleared so the input
        /// can act again.
        /// </summary>
        private float mButtonHeldElapsed = 0;
        /// <summary>
        /// Index into instructionScreens of the top page; Update resets it to 0 whenever it leaves
        /// this screen.
        /// </summary>
        private int currentScreen = 0;
        float xDeadZone = 0.5f;
        float yDeadZone = 0.5f;
        Vector2 screenSize;

        Sound menuMusic;

        List<string> menuItems = new List<string>();

        int selectedItem = 0;
        Random rand = new Random();
        SpriteFont Font1;
        Vector2 FontPos;
        Texture2D fadedBG, pointer, background,next,previous, pressA;
        Color pointerCol = Color.White;
        Game1.Mode startMode = Game1.Mode.Instructions;
        public Game1.Mode cameFrom = Game1.Mode.Instruction_Select;
        /// <summary>
        /// When true, confirming leaves the music playing even if startMode is not Main_Menu.
        /// </summary>
        public bool isFromMenu = false;
        List<Texture2D> instructionScreens;
        Texture2D bgStage,bgLine,bgBomb,bgNumber, bgEndless;
        Texture2D genericInstructions1,genericInstructions2, genericInstructions3, genericInstructions4, genericInstructions5;

        public InstructionScreen(Game game, Sound soundPlayer) {
            ContentManager content = new ContentManager(game.Services);
            GraphicsDevice graphics = game.GraphicsDevice;
            content.RootDirectory = "Content";
            fadedBG = content.Load<Texture2D>("fadedBG");
            pointer = content.Load<Texture2D>("point");

            bgBomb = content.Load<Texture2D>("bombAttackInstructions1");
            bgEndless = content.Load<Texture2D>("endlessAttackInstructions1");
            bgLine = content.Load<Texture2D>("lineAttackInstructions1");
            bgNumber = content.Load<Texture2D>("diceAttackInstructions1");
            bgStage = content.Load<Texture2D>("stageAttackInstructions1");

            next = content.Load<Texture2D>("nextButton");
            previous = content.Load<Texture2D>("PreviousButton");
            pressA = content.Load<Texture2D>("pressAtoContinue");

            genericInstructions1 = content.Load<Texture2D>("genericInstructions1");
            genericInstructions2 = content.Load<Texture2D>("genericInstructions2");
            genericInstructions3 = content.Load<Texture2D>("genericInstructions3");
            genericInstructions4 = content.Load<Texture2D>("genericInstructions4");
            genericInstructions5 = content.Load<Texture2D>("genericInstructions5");
            menuMusic = soundPlayer;

            Font1 = content.Load<SpriteFont>("h1");
            FontPos = new Vector2(1280 / 2, 510);

            menuItems.Add("Continue");
            screenSize.X = 1280;
            screenSize.Y = 720;

            pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));
            rotations = new List<float>();

            // Even indices get a tilt in [0, 0.2) and odd ones, shifted by 0.2, get [-0.2, 0), so
            // neighbouring pages lean opposite ways; e.g. NextDouble 0.5 gives 0.1 on an even page
            // but -0.1 on an odd one.
            for (int i = 0; i < 20; i++) {
                float biasEven = 0.2f;


                if (i % 2 == 0) {
                    biasEven = 0;
                }
                rotations.Add(((float)generator.NextDouble() / 5.0f) - biasEven);
            }

           
        }

        /// <summary>
        /// Set-only: stores the mode to start after the instructions and rebuilds the page list
        /// from scratch, so an earlier assignment leaves nothing behind. The five general pages
        /// come first, then one page for Stage_Attack, bomb_Attack, Endless, Line_Attack or
        /// Dice_Attack; e.g. Dice_Attack gives six pages ending with the dice page, and any other
        /// mode gives only the five.
        /// </summary>
        public Game1.Mode setStartMode {
            set {
                startMode = value;
                instructionScreens = new List<Texture2D>();
                instructionScreens.Add(genericInstructions1);
                instructionScreens.Add(genericInstructions2);
                instructionScreens.Add(genericInstructions3);
                instructionScreens.Add(genericInstructions4);
                instructionScreens.Add(genericInstructions5);
                if (startMode == Game1.Mode.Stage_Attack) {
                    instructionScreens.Add(bgStage);
                }
                if (startMode == Game1.Mode.bomb_Attack) {
                    instructionScreens.Add(bgBomb);
                }
                if (startMode == Game1.Mode.Endless) {
                    instructionScreens.Add(bgEndless);
                }
                if (startMode == Game1.Mode.Line_Attack) {
                    instructionScreens.Add(bgLine);
                }
                if (startMode == Game1.Mode.Dice_Attack) {
                    instructionScreens.Add(bgNumber);
                }
            }
        }

        /// <summary>
        /// Maps the poll result to a mode: -2 backs out to cameFrom, any value other than -1
        /// confirms and goes to startMode, and -1 stays here.
        /// </summary>
        internal Game1.Mode Update(float elapsed) {
            this.menuMusic.playCue(0);
            // The cool-off timer stops growing once it passes 10, so it stays bounded;
            // resetCooloff sets it back to zero.
            if (buttonCoolOff <= 10) {
                buttonCoolOff += elapsed;
            }

            int selection = updateKeyboard(elapsed);


            this.menuMusic.Update(elapsed);
            // If cue 0 exists but has stopped, a fresh cue of the same name is created so the
            // music carries on.
            if (this.menuMusic.getCue(0) != null && !this.menuMusic.getCue(0).IsPlaying) {
                String cueName = this.menuMusic.getCue(0).Name;
                this.menuMusic.newCue(0, cueName);
            }

            if (selection == -2) {
                currentScreen = 0;
                return cameFrom;
            } else if (selection != -1) {
                currentScreen = 0;
                // Music is stopped when heading into a game mode, unless the target is the main
                // menu or isFromMenu asks to keep it.
                if (startMode != Game1.Mode.Main_Menu && !this.isFromMenu) {
                    menuMusic.stopCue(0);
                }
                return startMode;
            } else {
                return Game1.Mode.Instructions;
            }

        }



        /// <summary>
        /// Pages 0 through currentScreen are all drawn in order, so earlier ones lie underneath in
        /// grey and only the top one is full white. Each page uses its centre as origin, so it
        /// pivots on its rotation around the point near the middle of fadedBG.
        /// </summary>
        internal void Draw(SpriteBatch spriteBatch) {

            spriteBatch.Draw(fadedBG, new Rectangle(0, 0, fadedBG.Width, fadedBG.Height), Color.White);
            for (int i = 0; i < currentScreen + 1; i++) {
                Color tint = Color.Gray;
                if (i == currentScreen) {
                    tint = Color.White;
                }

                spriteBatch.Draw(instructionScreens[i],
                new Rectangle(fadedBG.Width / 2 - 40, fadedBG.Height / 2, fadedBG.Width, fadedBG.Height), null, tint, this.rotations[i],
                new Vector2(fadedBG.Width / 2, (fadedBG.Height / 2)), SpriteEffects.None, 0);

            }
            // The previous arrow shows once a page lies behind; the next arrow shows while pages
            // remain, and the press-A prompt takes its place on the last page.
            if (currentScreen > 0) {
                spriteBatch.Draw(previous, new Rectangle(80, 100, previous.Width,
                                                       previous.Height),
                                                        Color.White);
            }
            if (currentScreen + 1 < instructionScreens.Count) {
                spriteBatch.Draw(next, new Rectangle(1100, 100, next.Width,
                                                       next.Height),
                                                        Color.White);
            }
            if (currentScreen + 1 >= instructionScreens.Count) {
                spriteBatch.Draw(pressA, new Rectangle(1000, 60, pressA.Width,
                                                       pressA.Height),
                                                        Color.White);
            }
        }

        /// <summary>
        /// Returns -1 for no decision, -2 for back, or selectedItem for confirm; selectedItem stays
        /// 0 in this class. Left and right paging happens in here and only changes currentScreen.
        /// </summary>
        private int updateKeyboard(float elapsed) {
            KeyboardState kb = Keyboard.GetState();
            GamePadState gp1 = GamePad.GetState(general.controllerInUse);

            mButtonElapsed += elapsed;
            // The latch clears once both the latched key and button are released, or after a 0.7 s
            // hold, which gives a held input a slow auto-repeat. Buttons.BigButton stands for no
            // button because none of the inputs checked below use it.
            if ((kb.IsKeyUp(lastKeyPressed) && gp1.IsButtonUp(lastButtonPressed)) || mButtonHeldElapsed > 0.7) {
                lastKeyPressed = Keys.None;
                lastButtonPressed = Buttons.BigButton;
            }

            if (kb.IsKeyDown(lastKeyPressed) || gp1.IsButtonDown(lastButtonPressed)) {
                mButtonHeldElapsed += elapsed;
            } else {
                mButtonHeldElapsed = 0;
            }

            // Input acts at most once every 0.1 s; between polls everything below is skipped.
            if (mButtonElapsed > 0.1) {
                mButtonElapsed = 0;
                #region left
                // Left key, D-pad, stick past the dead zone or left shoulder goes back a page,
                // stopping at the first. The latched button records which gamepad input did it,
                // and the shoulder is checked last, so it wins when several are down.
                if (kb.IsKeyDown(Keys.Left) || gp1.IsButtonDown(Buttons.DPadLeft) || (gp1.ThumbSticks.Left.X <= -xDeadZone) || gp1.IsButtonDown(Buttons.LeftShoulder)) {
                    if (lastKeyPressed != Keys.Left && lastButtonPressed != Buttons.DPadLeft &&
                        lastButtonPressed != Buttons.LeftThumbstickLeft &&
                        lastButtonPressed != Buttons.LeftShoulder) {
                        if (currentScreen > 0)
                            currentScreen--;
                        lastKeyPressed = Keys.Left;
                        if (gp1.IsButtonDown(Buttons.DPadLeft))
                            lastButtonPressed = Buttons.DPadLeft;
                        if (gp1.ThumbSticks.Left.X <= -xDeadZone) {
                            lastButtonPressed = Buttons.LeftThumbstickLeft;
                        }
                        if (gp1.IsButtonDown(Buttons.LeftShoulder))
                            lastButtonPressed = Buttons.LeftShoulder;
                        pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));
                    }
                }
                #endregion
                #region right

                if (kb.IsKeyDown(Keys.Right) || gp1.IsButtonDown(Buttons.DPadRight) || (gp1.ThumbSticks.Left.X >= xDeadZone) || gp1.IsButtonDown(Buttons.RightShoulder)) {
                    if (lastKeyPressed != Keys.Right && lastButtonPressed != Buttons.DPadRight
                         && lastButtonPressed != Buttons.LeftThumbstickRight
                         && lastButtonPressed != Buttons.RightShoulder) {
                        if (currentScreen < instructionScreens.Count - 1)
                            currentScreen++;

                        lastKeyPressed = Keys.Right;
                        if (gp1.IsButtonDown(Buttons.DPadRight))
                            lastButtonPressed = Buttons.DPadRight;
                        if (gp1.ThumbSticks.Left.X >= xDeadZone) {
                            lastButtonPressed = Buttons.LeftThumbstickRight;
                        }
                        if (gp1.IsButtonDown(Buttons.RightShoulder))
                            lastButtonPressed = Buttons.RightShoulder;
                        pointerCol = new Color((byte)rand.Next(255), (byte)rand.Next(255), (byte)rand.Next(255));
                    }
                }
                #endregion

                // A or Z advances a page and only on the last page returns a confirm; e.g. with
                // six pages, five presses reach the last page and a sixth leaves.
                if (kb.IsKeyDown(Keys.Z) || gp1.IsButtonDown(Buttons.A)) {
                    if (lastKeyPressed != Keys.Z && lastButtonPressed != Buttons.A) {
                        lastKeyPressed = Keys.Z;
                        lastButtonPressed = Buttons.A;
                        //if it is at the end then we go to next screen, otherwise we keep on going to the next instruction
                        if (currentScreen < instructionScreens.Count - 1) {
                            currentScreen++;
                        } else {
                            return selectedItem;
                        }
                    }
                }
                if (kb.IsKeyDown(Keys.X) || gp1.IsButtonDown(Buttons.B)) {
                    if (lastKeyPressed != Keys.X && lastButtonPressed != Buttons.B) {
                        lastKeyPressed = Keys.X;
                        lastButtonPressed = Buttons.B;
                        return -2;
                    }
                }
                // Enter or Start confirms from any page, skipping the remaining pages.
                if (kb.IsKeyDown(Keys.Enter) || gp1.IsButtonDown(Buttons.Start)) {
                    if (lastKeyPressed != Keys.Enter && lastButtonPressed != Buttons.Start) {
                        lastKeyPressed = Keys.Enter;
                        lastButtonPressed = Buttons.Start;
                        return selectedItem;
                    }
                }
                // Escape or Back only latches the input and never yields a result.
                if (kb.IsKeyDown(Keys.Escape) || gp1.IsButtonDown(Buttons.Back)) {
                    lastKeyPressed = Keys.Escape;
                    lastButtonPressed = Buttons.Back;
                }
            }
            return -1;
        }

        public void resetCooloff() {
            buttonCoolOff = 0;
        }
    }
}
