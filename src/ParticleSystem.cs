/*
 * Base for particle effects that draw from a fixed pool. A subclass sets the range fields and
 * texture name in InitializeConstants; the constructor then sizes the pool from them and loads the
 * texture. AddParticles takes particles from the free queue and gives them random motion. Update
 * advances the active particles and queues each one that stops being active again, and Draw fades
 * each particle in and out over its lifetime.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace LinkPop
{
    public abstract class ParticleSystem : DrawableGameComponent
    {
        /// <summary>
        /// Must be set by InitializeConstants, because the constructor loads this texture right
        /// after calling it.
        /// </summary>
        protected string textureFilename;

        protected float minInitialSpeed;
        protected float maxInitialSpeed;
        protected float minAcceleration;
        protected float maxAcceleration;
        protected float minLifetime;
        protected float maxLifetime;
        protected float minScale;
        protected float maxScale;
        protected int minNumParticles;
        protected int maxNumParticles;
        protected float minRotationSpeed;
        protected float maxRotationSpeed;

        protected SpriteBlendMode spriteBlendMode = SpriteBlendMode.AlphaBlend;

        Particle[] particles;
        Queue<Particle> freeParticles;
        Texture2D texture;
        Vector2 origin;
        SpriteBatch spriteBatch;

        // nobody adds the particle systems to the game's components, so they ready themselves here
        protected ParticleSystem(Game game, int howManyEffects)
            : base(game)
        {
            // Has to run first: it supplies maxNumParticles and textureFilename, which the next
            // lines use.
            InitializeConstants();

            // The pool never grows. For example, 3 effects with at most 20 particles each gives 60
            // slots; once all are busy, AddParticles adds fewer particles or none.
            particles = new Particle[howManyEffects * maxNumParticles];
            freeParticles = new Queue<Particle>(particles.Length);
            for (int i = 0; i < particles.Length; i++)
            {
                particles[i] = new Particle();
                freeParticles.Enqueue(particles[i]);
            }

            // Uses its own ContentManager rooted at "Content", separate from the game's.
            ContentManager content = new ContentManager(game.Services);
            content.RootDirectory = "Content";
            texture = content.Load<Texture2D>(textureFilename);
            origin = new Vector2(texture.Width / 2, texture.Height / 2);
            spriteBatch = new SpriteBatch(game.GraphicsDevice);
        }

        protected abstract void InitializeConstants();

        public void AddParticles(Vector2 where)
        {
            int numParticles = Game1.Random.Next(minNumParticles, maxNumParticles);
            // Stops early when the free queue runs dry, so one burst cannot take more particles
            // than are free.
            for (int i = 0; i < numParticles && freeParticles.Count > 0; i++)
            {
                InitializeParticle(freeParticles.Dequeue(), where);
            }
        }

        protected virtual void InitializeParticle(Particle p, Vector2 where)
        {
            float angle = Game1.RandomBetween(0, MathHelper.TwoPi);
            // A unit vector. Velocity and acceleration are both scaled from this same direction.
            Vector2 direction = new Vector2((float)System.Math.Cos(angle), (float)System.Math.Sin(angle));
            float velocity = Game1.RandomBetween(minInitialSpeed, maxInitialSpeed);
            float acceleration = Game1.RandomBetween(minAcceleration, maxAcceleration);

            p.Initialize(where, velocity * direction, acceleration * direction,
                Game1.RandomBetween(minLifetime, maxLifetime),
                Game1.RandomBetween(minScale, maxScale),
                Game1.RandomBetween(minRotationSpeed, maxRotationSpeed));
        }

        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            foreach (Particle p in particles)
            {
                if (p.Active)
                {
                    p.Update(dt);
                    // Only particles that were active before this update and stopped during it are
                    // queued, so no particle enters the queue twice.
                    if (!p.Active)
                    {
                        freeParticles.Enqueue(p);
                    }
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            spriteBatch.Begin(SpriteSortMode.Deferred, spriteBlendMode.ToBlendState());
            foreach (Particle p in particles)
            {
                if (!p.Active)
                    continue;

                // fade in and out over the lifetime, growing as it goes
                float normalizedLifetime = p.TimeSinceStart / p.Lifetime;
                // 4t(1 − t) is 0 at birth and at the end and 1 halfway: at t = 0.25, alpha is
                // 0.75.
                float alpha = 4 * normalizedLifetime * (1 - normalizedLifetime);
                // The drawn size grows from 0.75 of the particle's Scale at birth to its full
                // Scale at the end.
                float scale = p.Scale * (.75f + .25f * normalizedLifetime);

                // Using the texture's centre as origin makes each particle rotate and scale about
                // its own middle.
                spriteBatch.Draw(texture, p.Position, null, new Color(1f, 1f, 1f, alpha),
                    p.Rotation, origin, scale, SpriteEffects.None, 0.0f);
            }
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
