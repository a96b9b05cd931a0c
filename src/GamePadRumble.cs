/*
 * Starts controller vibration for a set time, and stops it once Update has counted that time down.
 * Update must be called every frame with the seconds elapsed, or the motors keep running.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace LinkPop
{
    public class GamePadRumble
    {
        PlayerIndex controller;
        float timeLeft = 0;

        public GamePadRumble(PlayerIndex controller)
        {
            this.controller = controller;
        }

        public void ShakePad(float duration, float left, float right)
        {
            // A new call replaces the time left rather than adding to it: with 0.5 s left,
            // ShakePad(0.2f, …) stops the motors after 0.2 s.
            timeLeft = duration;
            GamePad.SetVibration(controller, left, right);
        }

        public void Update(ref float elapsed)
        {
            if (timeLeft > 0)
            {
                timeLeft -= elapsed;
                // The motors are set to zero only once, on the frame the countdown first reaches
                // zero or below.
                if (timeLeft <= 0)
                {
                    GamePad.SetVibration(controller, 0, 0);
                }
            }
        }

        public PlayerIndex getCurrentController()
        {
            return controller;
        }
    }
}
