using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace LinkPop
{
    /// <summary>
    /// Reuses the shared particle engine with explosion settings; the particles burst outward and
    /// slow to a stop.
    /// </summary>
    public class ExplosionParticleSystem : ParticleSystem
    {
        public ExplosionParticleSystem(Game game,int howManyEffects)
            : base(game, howManyEffects)
        {

        }

        protected override void InitializeConstants()
        {
            textureFilename = "explosion";
            minInitialSpeed = 40;
            maxInitialSpeed = 500;
            // Acceleration is left at zero here because InitializeParticle replaces it with a
            // value derived from each particle's velocity.
            minAcceleration = 0;
            maxAcceleration = 0;
            minLifetime = 0.5f;
            maxLifetime = 1f;
            minScale = 0.30f;
            maxScale = 1;
            minNumParticles = 20;
            maxNumParticles = 25;

            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            // Use the Additive blend mode.
            spriteBlendMode = SpriteBlendMode.Additive;

            // Set the DrawOrder property to a higher value, this ensures that the
            // explosions will be drawn on the top of all other particles.
            DrawOrder = 200;
        }

        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            base.InitializeParticle(p, where);
            // Constant deceleration that brings velocity to zero by the end of the particle's
            // life, e.g. speed 400 over 0.8 s gives -500 per second.
            p.Acceleration = -p.Velocity / p.Lifetime;
        }
    }
}
