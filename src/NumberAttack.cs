/*
 * A dice-and-chips variant of the PuzzleLink puzzle, where the player's chip count decides both
 * losing and advancing. Update checks the chip total against a target that depends on level and
 * stage, times how long the current dice roll stays on screen and clears it, then runs the base
 * update and renames its stage-advance mode. Draw adds the chip counters, and Draw2 renders the
 * chips, up to three dice with a grow-and-shrink animation, their total and the chips won or lost.
 * Adding chips restarts the dice timer, which Update and Draw2 share.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace LinkPop
{
    public class NumberAttack : PuzzleLink
    {
        SpriteFont fontForChips;
        SpriteFont fontForNums;
        Texture2D diceTex;
        Texture2D diceSpots;
        Texture2D pokerChip;

        readonly Random generator = new Random();

        SpriteFont punkSmall;
        /// <summary>
        /// Seconds the current dice have been on screen, and the limit in seconds after which
        /// Update clears them.
        /// </summary>
        float diceDisplayedFor = 0, displayDiceFor = 5;

        public NumberAttack(Game game)
            : base(game)
        {
            // A separate content manager rooted at Content loads this mode's fonts and textures
            // when the mode is constructed.
            ContentManager cManager = new ContentManager(game.Services);
            cManager.RootDirectory = "Content";

            fontForChips = cManager.Load<SpriteFont>("myFont");
            fontForNums = cManager.Load<SpriteFont>("diceSpotNumbers");


            diceTex = cManager.Load<Texture2D>("diceLarge");
            diceSpots = cManager.Load<Texture2D>("diceSpots");
            pokerChip = cManager.Load<Texture2D>("pokerChip");
            punkSmall = cManager.Load<SpriteFont>("punkSmall");

            GameOverText = "Bust";

        }

        public override void Initialize()
        {
            base.Initialize();
        }



        internal override void addnewLine()
        {
            // New lines in this mode go through the base overload with the argument 3.
            addnewLine(3);
        }

        public override Game1.Mode Update(GameTime gameTime)
        {

            foreach (var pokerChip in chips)
            {
                pokerChip.Update(gameTime);
            }

            // The game ends only when chips drop below zero; exactly zero chips does not end it.
            if (diceChips < 0)
                isGameOver = true;

            // The target grows by 50 per stage and by 50 per level beyond the first, so level 2,
            // stage 3 needs 50 + 150 = 200 chips.
            if (diceChips >= ((level - 1) * 50 + stage * 50))
                isLevelComplete = true;


            if (isLevelComplete)
            {
                LevelComplete();
            }

            // The timer runs only while dice are present. Once it passes 5 seconds the dice are
            // removed and the timer restarts, and with no dice it stays at zero.
            if (diceDisplayedFor > displayDiceFor)
            {
                diceDisplayedFor = 0;
                dice.Clear();
            }
            else
                if (dice.Count > 0)
                {
                    diceDisplayedFor += (float)gameTime.ElapsedGameTime.TotalSeconds;
                }
                else
                    diceDisplayedFor = 0;

            // The base update runs after the chip checks, and its Stage_Attack result is swapped
            // for Dice_Attack so that advancing stays in this mode.
            Game1.Mode result = base.Update(gameTime);

            //level is complete switch modes
            if (result == Game1.Mode.Stage_Attack)
                return Game1.Mode.Dice_Attack;
            return result;
        }

        internal override void Draw(SpriteBatch sBatch, GameTime gameTime, float aspectRatio)
        {
            base.Draw(sBatch, gameTime, aspectRatio);

            int levelNeeded = (level - 1) * 50 + stage * 50;
            int ex = 3;
            // A black shadow copy is drawn 3 pixels right and down, then the white text is drawn
            // on top.
            int ey = 3;
            sBatch.DrawString(punkSmall, "Chips: " + diceChips, new Vector2(PuzzleLink.xPos + 430 + ex, PuzzleLink.yPos + 300 + ey), Color.Black);
            sBatch.DrawString(punkSmall, "needed: " + levelNeeded, new Vector2(PuzzleLink.xPos + 430 + ex, PuzzleLink.yPos + 350 + ey), Color.Black);
            sBatch.DrawString(punkSmall, "Chips: " + diceChips, new Vector2(PuzzleLink.xPos + 430, PuzzleLink.yPos + 300), Color.White);
            sBatch.DrawString(punkSmall, "needed: " + levelNeeded, new Vector2(PuzzleLink.xPos + 430, PuzzleLink.yPos + 350), Color.White);
        }

        internal override void Draw2(SpriteBatch sBatch, GameTime gameTime, float aspectRatio)
        {
            base.Draw2(sBatch, gameTime, aspectRatio);

            foreach (var pokerChip in chips)
            {
                pokerChip.Draw(sBatch);
            }

            if (dice.Count > 0)
            {
                int diceTotal = 0;
                foreach (var number in dice)
                {
                    diceTotal += number;
                }
                // Dice 1, 2 and 3 have fixed slots, and the second is mirrored horizontally. A
                // fourth die would reuse the first slot.
                for (int i = 1; i <= dice.Count; i++)
                {
                    SpriteEffects s = SpriteEffects.None;
                    int x = 100;
                    int y = 300;
                    if (i == 2)
                    {
                        x = 250;
                        s = SpriteEffects.FlipHorizontally;
                    }
                    if (i == 3)
                    {
                        x = 180;
                        y = 200;
                    }

                    // Scale grows from 0 to 1 over the first half second. The shrink branch starts
                    // once diceDisplayedFor passes 4.5 (2×4.5 − 5 = 4 = displayDiceFor − 1) and
                    // gives 10 − 2×diceDisplayedFor. Scale therefore falls from 1 at 4.5 s to 0 at
                    // 5 s, when Update clears the dice.
                    float scale = diceDisplayedFor * 2;

                    if (scale > 1)
                        scale = 1;
                    if (diceDisplayedFor * 2 - 5 > displayDiceFor - 1)
                    {
                        scale = (diceDisplayedFor * 2 - 5 - (displayDiceFor - 1) - 1) * -1;
                    }
                    sBatch.Draw(diceTex, new Vector2(x, y), null, Color.White, 0, new Vector2(), scale, s, 0);
                    // The spot sheet stacks faces 140 pixels tall, so a roll of 4 draws the band
                    // starting at y = 420. Spots sit 30 pixels below the die's origin.
                    sBatch.Draw(diceSpots, new Vector2(x, y + 30), new Rectangle(0, (dice[i - 1] - 1) * 140, diceSpots.Width, 140), Color.White, 0, new Vector2(), scale, s, 0);
                }
                sBatch.DrawString(fontForNums, "" + diceTotal, new Vector2(203, 203), Color.Black);
                sBatch.DrawString(fontForNums, "" + diceTotal, new Vector2(200, 200), Color.White);
                string gameResult = "";

                int winnings = getDiceChipsWorth(diceTotal);
                // The sign of getDiceChipsWorth picks the won or lost text, and zero counts as
                // won.
                if (winnings >= 0)
                {
                    gameResult = "WOn " + winnings + " CHIPS";
                }
                else
                {
                    gameResult = "LOST " + Math.Abs(winnings) + " CHIPS";
                }

                // The result text is shifted left by a quarter of its measured width, with a black
                // shadow offset by 3 pixels.
                sBatch.DrawString(punkSmall, gameResult, new Vector2(203 - punkSmall.MeasureString(gameResult).X / 4, 503), Color.Black);
                sBatch.DrawString(punkSmall, gameResult, new Vector2(200 - punkSmall.MeasureString(gameResult).X / 4, 500), Color.White);
            }
        }

        internal override void NextLevel(bool saveProgress)
        {
            // Chips reset to zero before advancing, and the base always receives false whatever
            // saveProgress was passed.
            diceChips = 0;
            base.NextLevel(false);
            // Reaching a level beyond the recorded unlock raises the record and flags the settings
            // to be saved.
            if (level > general.unlockedNumberLevels)
            {
                shouldSaveSettings = true;
                general.unlockedNumberLevels = level;
            }
        }

        public override void pushedBlocksOffStage()
        {
            // Each push of blocks off the stage costs one chip.
            addPokerChips(-1);
        }

        internal override void addPokerChips(int numberOfChipsToAdd)
        {
            base.addPokerChips(numberOfChipsToAdd);
            // Any chip change restarts the dice timer, so the dice shown grow in again and stay
            // another 5 seconds.
            diceDisplayedFor = 0;
        }
    }
}
