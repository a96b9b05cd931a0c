/*
 * Runs the bomb mode of the puzzle game on top of the shared PuzzleLink engine. Bombs that time
 * out in the grid cost a life, disarming enough of them clears the stage, and after four stages
 * the level rises and the unlocked bomb level is recorded. Update sets the completion and
 * game-over flags before handing off to the base update. It then remaps the base's Stage_Attack
 * result so the game stays in this mode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.GamerServices;

namespace LinkPop
{
    public class BombAttack : PuzzleLink
    {
        SpriteFont fontForBombTimer;
        SpriteFont punkSmall;
        /// <summary>
        /// Starts at 2 here; ResetLives sets 3 and each NextLevel adds one.
        /// </summary>
        int lives = 2;
        int bombsDisarmed;
        
        public BombAttack(Game game)
            : base(game)
        {
            lives = 2;

            // Loads the two HUD fonts through a separate ContentManager rooted at Content.
            ContentManager contentManager = new ContentManager(game.Services);
            contentManager.RootDirectory = "Content";

            fontForBombTimer = contentManager.Load<SpriteFont>("myFont");
            punkSmall = contentManager.Load<SpriteFont>("punkSmall");
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override Game1.Mode Update(GameTime gameTime)
        {
            // The target is 2 + stage * 2 disarmed bombs, so stage 1 needs 4 and stage 4 needs 10;
            // the same expression gives the count of bombs left shown in Draw.
            if (bombsDisarmed >= 2 + stage * 2)
                isLevelComplete = true;
            if (isLevelComplete)
                LevelComplete();


            if (lives <= 0)
                isGameOver = true;

            Game1.Mode mode = base.Update(gameTime);

            // The base update reports Stage_Attack while play continues; mapping it to bomb_Attack
            // keeps the caller in this mode.
            if (mode == Game1.Mode.Stage_Attack)
                return Game1.Mode.bomb_Attack;
            return mode;
        }

        internal override void NextLevel(bool saveProgress)
        {
            sound.unMuteCue(0);
            sound.stopCue(1);
            isLevelComplete = false;
            isLevelFullyComplete = false;
            lives++;
            stage++;
            bombsDisarmed = 0;

            // Stages run 1 to 4; passing stage 4 wraps to stage 1 of the next level, and a level
            // above the saved unlock raises it and flags settings for saving.
            if (stage > 4) {
                stage = 1;
                level++;
            }
            if (level > general.unlockedBombLevels)
            {
                shouldSaveSettings = true;
                general.unlockedBombLevels = level;
            }


            loadStageMedia();
            NewGame();
        }

        internal override void Draw(SpriteBatch sBatch, GameTime gameTime, float aspectRatio)
        {
            base.Draw(sBatch, gameTime, aspectRatio);
            int shadowX = 3, shadowY = 3;
            

            // Each line is drawn twice: first in black offset by 3 pixels as a shadow, then in
            // white on top.
            sBatch.DrawString(punkSmall, "Lives: " + lives, new Vector2(xPos + 430+shadowX, yPos + 300+shadowY), Color.Black);
            sBatch.DrawString(punkSmall, "Bombs: " + (2 + stage * 2 - bombsDisarmed), new Vector2(xPos + 430 + shadowX, yPos + 350 + shadowY), Color.Black);

            sBatch.DrawString(punkSmall, "Lives: " + lives, new Vector2(xPos + 430, yPos + 300), Color.White);
            sBatch.DrawString(punkSmall, "Bombs: " + (2 + stage * 2 - bombsDisarmed), new Vector2(xPos + 430, yPos + 350), Color.White);
        }

        internal override void addnewLine()
        {
            addnewLine(2);
        }


        internal override void modeSpecificUpdate()
        {
            bool hit = false;
            for (int i = 0; i < 9; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    if (grid[i,j]!=null&&grid[i, j].bomb && grid[i, j].timeTillExplosion < 0)
                    {
                        grid[i, j].RemoveBlock();
                        hit = true;
                        explodeAt(i, j);
                    }
                }
            }
            // Only one life is lost per call, however many bombs went off in the same scan.
            if (hit)
                lives--;
        }

        internal override void disarmedBomb(int i, int j)
        {
            bombsDisarmed++;
            base.disarmedBomb(i, j);
        }


        /// <summary>
        /// Left empty so blocks pushed off the stage do not end the game in this mode, unlike
        /// Endless.
        /// </summary>
        public override void pushedBlocksOffStage()
        {
        }

        internal override void ResetLives()
        {
            lives = 3;
        }

        internal override void NewGame()
        {
            base.NewGame();
        }
    }
}
