/*
 * Sets up the smoke that goes with explosions by overriding InitializeConstants to fill in the
 * tuning values that ParticleSystem, its base class, works from: the texture, and ranges for
 * speed, acceleration, lifetime, scale, particle count and spin.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LinkPop
{
    public class ExplosionSmokeParticleSystem : ParticleSystem
    {
        /// <summary>
        /// howManyEffects is passed to the base constructor unchanged.
        /// </summary>
        public ExplosionSmokeParticleSystem(Game game, int howManyEffects)
            : base(game, howManyEffects)
        {

        }

        protected override void InitializeConstants()
        {
            textureFilename = "smoke";
            minInitialSpeed = 20;
            maxInitialSpeed = 200;
            minAcceleration = -10;
            maxAcceleration = -50;
            minLifetime = 1.0f;
            maxLifetime = 2.5f;
            minScale = 1.0f;
            maxScale = 2.0f;
            minNumParticles = 10;
            maxNumParticles = 20;

            // Each particle's spin lies within plus or minus a quarter turn of pi, so the smoke
            // turns slowly both ways.
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            // Smoke is alpha blended and drawn under the explosions.
            spriteBlendMode = SpriteBlendMode.AlphaBlend;
            DrawOrder = 100;
        }
    }
}
