/*
 * Shows the logo screen for about five seconds, fading it in over the first second and out over
 * the last, then reports Start; opening the system guide restarts the timer.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace LinkPop
{
    public class IntroScreen 
    {
        Texture2D  introTex;
        float timer;
        float fade;
        public IntroScreen (Game game ) 
        {

            ContentManager contentManager = new ContentManager(game.Services);

            GraphicsDevice device = game.GraphicsDevice;

            contentManager.RootDirectory = "Content";

            introTex = contentManager.Load<Texture2D>("logoscreen");
        }

        public void Initialize()
        {
           
        }

        public void Draw(SpriteBatch sBatch)
        {
            sBatch.Draw(introTex, new Rectangle(0, 0, introTex.Width, introTex.Height), new Color(255f,255f,255f,fade));
        }


        internal Game1.Mode Update(float elapsed)
        {
            // Between 1 and 4 seconds fade is not reassigned, so it holds the last fade-in value,
            // just under 1.
            if (timer < 1)
                fade = timer;
            if (timer > 4)
                fade = 1-(timer-4);
            if (Guide.IsVisible)
                timer = 0;
            if (timer > 5)
            {

                return Game1.Mode.Start;
            }

            // Time advances after the checks, so the first frame draws fully transparent.
            timer += elapsed;
            return Game1.Mode.Intro_Screen;
        }
    }
}
