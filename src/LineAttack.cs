/*
 * Runs a line-attack variant of the PuzzleLink game. The player must take clearLineAt lines before
 * a clear marker appears, then get the number of lines served beyond that target above the number
 * of lines still on the board. Update reports Stage_Attack results as Line_Attack so the caller
 * stays in this mode. NextLevel steps through stages 1 to 4 inside each level, raising the line
 * target, tightening blockAddAt, and recording newly reached levels in general.unlockedLineLevels.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;

namespace LinkPop
{
    public class LineAttack : PuzzleLink
    {
        /// <summary>
        /// Lines that must be served before the clear marker appears. It is set to 10 times the
        /// stage by NextLevel.
        /// </summary>
        int clearLineAt = 10;
        Texture2D clearLine;

        public LineAttack(Game game)
            : base(game)
        {
            ContentManager content = new ContentManager(game.Services);
            GraphicsDevice graphicsDevice = game.GraphicsDevice;
            content.RootDirectory = "Content";
            clearLine = content.Load<Texture2D>("clearline");
        }


        public override void Initialize()
        {
            base.Initialize();
        }

        internal override void addnewLine()
        {
            addnewLine(-1);
        }

        public override Game1.Mode Update(GameTime gameTime)
        {
            Game1.Mode rtn = base.Update(gameTime);

            if (rtn == Game1.Mode.Stage_Attack)
                return Game1.Mode.Line_Attack;
            else
                return rtn;
        }

        internal override void modeSpecificUpdate()
        {
            // The win test only runs once the target is reached and the game is not over. For
            // example, with target 20, 25 lines served and 4 lines on the board, 5 is more than 4,
            // so the level is complete.
            if (linesServed >= clearLineAt && !isGameOver)
                //win requirements
                if ((linesServed - clearLineAt) > currentLines())
                    isLevelComplete = true;

            if (isLevelComplete)
                LevelComplete();
        }

        internal override void NextLevel(bool saveProgress)
        {
            sound.unMuteCue(0);
            sound.stopCue(1);
            isLevelComplete = false;
            isLevelFullyComplete = false;
            linesServed = 0;
            stage++;

            // A fifth stage wraps to stage 1 of the next level, so clearLineAt cycles through 10,
            // 20, 30 and 40.
            if (stage > 4)
            {
                stage = 1;
                level++;

            }
            clearLineAt = 10 * stage;

            // Level 1 gives 5 and level 2 gives 4.
            blockAddAt = 6 - level;
            
            // Reaching a new highest level records it and flags settings to be saved.
            if (level > general.unlockedLineLevels)
            {
                shouldSaveSettings = true;
                general.unlockedLineLevels = level;
            }

            loadStageMedia();
            NewGame();

        }

        internal override void Draw(SpriteBatch sBatch, GameTime gameTime, float aspectRatio)
        {
            base.Draw(sBatch, gameTime, aspectRatio);

            // The marker appears after the target is passed and moves down 45 pixels for each
            // extra line. For example, with 12 served and a target of 10, it is drawn at yPos - 78
            // + 90.
            if (linesServed >= clearLineAt + 1 && !isLevelComplete)
                sBatch.Draw(clearLine, new Rectangle(xPos - 75, yPos - 78 + 45 * (linesServed - clearLineAt), clearLine.Width, clearLine.Height), Color.White);
            

        }

    }

}
