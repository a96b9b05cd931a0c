/*
 * Models one spinning chip sprite that moves only up or down: each Update adds speed to its Y
 * position and rotationSpeed to its angle, and Draw renders it turned about the texture's centre
 * at the given scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LinkPop
{
    public class PokerChip
    {
        Texture2D texture;
        float speed;
        float rotationSpeed;
        /// <summary>
        /// Rotation is in radians and starts upright.
        /// </summary>
        float rotation = 0;
        Vector2 position;
        float scale;

        // chips won fall with a positive speed, chips lost rise with a negative one
        public PokerChip(Texture2D texture, float speed, float rotationSpeed, Vector2 position, float scale)
        {
            this.texture = texture;
            this.speed = speed;
            this.rotationSpeed = rotationSpeed;
            this.position = position;
            this.scale = scale;
        }

        /// <summary>
        /// Steps are per call rather than per second, so a speed of 3 moves the chip 3 pixels on
        /// each update whatever the frame time.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            position.Y += speed;
            rotation += rotationSpeed;
        }

        public void Draw(SpriteBatch sBatch)
        {
            // The origin uses integer division, so a 65-pixel-wide texture pivots at 32, not 32.5.
            sBatch.Draw(texture, position, null, Color.White, rotation, new Vector2(texture.Width / 2, texture.Height / 2), scale, SpriteEffects.None, 0);
        }
    }
}
