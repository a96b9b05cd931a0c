/*
 * Holds the motion state of a single particle and steps it forward each frame, with the particle
 * counting as active until its age reaches its lifetime.
 */
using System;
using Microsoft.Xna.Framework;

namespace LinkPop
{
    public class Particle
    {
        public Vector2 Position;
        public Vector2 Velocity;
        public Vector2 Acceleration;
        private float lifetime;
        private float timeSinceStart;
        private float scale;
        private float rotation;
        private float rotationSpeed;

        public float Lifetime { get { return lifetime; } set { lifetime = value; } }
        public float TimeSinceStart { get { return timeSinceStart; } set { timeSinceStart = value; } }
        public float Scale { get { return scale; } set { scale = value; } }
        public float Rotation { get { return rotation; } set { rotation = value; } }
        public float RotationSpeed { get { return rotationSpeed; } set { rotationSpeed = value; } }
        
        
        
        /// <summary>
        /// A lifetime of zero or less makes the particle inactive at once; Update itself does not
        /// check this flag.
        /// </summary>
        public bool Active
        {
            get { return TimeSinceStart < Lifetime; }
        }

        public void Initialize(Vector2 position, Vector2 velocity, Vector2 acceleration,
            float lifetime, float scale, float rotationSpeed)
        {
            Position = position;
            Velocity = velocity;
            Acceleration = acceleration;
            Lifetime = lifetime;
            Scale = scale;
            RotationSpeed = rotationSpeed;

            TimeSinceStart = 0.0f;
            // Start rotation is random between 0 and 2 pi, while age restarts at zero so the same
            // object can be initialized again.
            Rotation = Game1.RandomBetween(0.0f, MathHelper.TwoPi);
        }

        public void Update(float dt)
        {
            // Velocity is updated before position, so this step's acceleration already moves the
            // particle. With acceleration (0, 10), velocity (0, 0) and dt 0.5, velocity becomes
            // (0, 5) and position moves by (0, 2.5).
            Velocity += Acceleration * dt;
            Position += Velocity * dt;
            Rotation += RotationSpeed * dt;

            TimeSinceStart += dt;
        }
    }
}
