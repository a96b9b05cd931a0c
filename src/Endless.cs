/*
 * Runs the endless mode, where difficulty comes only from the count of lines served. Each update
 * turns that count into a stage, a level, new colours and a faster block rate, and the game ends
 * once blocks are pushed off the stage.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;



namespace LinkPop
{
    public class Endless : PuzzleLink
    {
        public Endless(Game game)
            : base(game)
        {
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        public override Game1.Mode Update(GameTime gameTime)
        {
            Game1.Mode mode = base.Update(gameTime);

            if (mode == Game1.Mode.Stage_Attack)
                return Game1.Mode.Endless;
            return mode;
        }

        internal override void modeSpecificUpdate()
        {
            int stageBefore = stage;
            int levelBefore = level;

            if (linesServed >= 30)
                addColour(Color.Green);
            if (linesServed >= 90)
                addColour(Color.Yellow);
            if (linesServed >= 120)
                addColour(Color.Purple);


            // Stage cycles 1 to 6 every 120 lines and level rises once per 120; at 150 lines stage
            // is 1 + 30/20 = 2 and level is 2, so blockAddAt is 10 - 2 + 2 - 0.6 = 9.4.
            stage = 1 + (linesServed % 120) / 20;
            level = 1 + linesServed / 120;

            blockAddAt = (float)(10 - level + (2 - stage * 0.3));
            // Media reloads only when stage or level changes, not on every update.
            if(stageBefore!=stage||levelBefore!=level)
                loadStageMedia();
        }

        internal override void addnewLine()
        {
            addnewLine(-1);
        }


        public override void pushedBlocksOffStage()
        {
            isGameOver = true;
        }

    }
}
