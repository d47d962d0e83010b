using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceTaxi
{
    /// <summary>
    /// Base of the particle effects. It keeps howManyEffects x maxNumParticles particles, whose
    /// sprites the sprite manager draws. AddParticles starts a burst at a point, Update moves the
    /// live particles, fading them in and out and growing them over their lifetime, and hides spent
    /// ones (alpha 0) until they are used again.
    /// </summary>
    public abstract class ParticleSystem : DrawableGameComponent
    {
        private static Random random = new Random();

        private int howManyEffects;
        private string textureFileName;
        private Texture2D texture;
        private List<Particle> particles = new List<Particle>();
        private Queue<Particle> freeParticles = new Queue<Particle>();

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
        protected SpriteBlendMode spriteBlendMode;

        protected ParticleSystem(Game1 game, int howManyEffects, string textureFileName)
            : base(game)
        {
            this.howManyEffects = howManyEffects;
            this.textureFileName = textureFileName;
        }

        public static float RandomBetween(float min, float max)
        {
            return min + (float)random.NextDouble() * (max - min);
        }

        /// <summary>
        /// Sets the min/max fields, the blend mode and the DrawOrder of the effect.
        /// </summary>
        protected abstract void InitializeConstants();

        public override void Initialize()
        {
            InitializeConstants();
            base.Initialize();
        }

        protected override void LoadContent()
        {
            texture = Game.Content.Load<Texture2D>(textureFileName);
            for (int i = 0; i < howManyEffects * maxNumParticles; i++)
            {
                Particle particle = new Particle(texture);
                particles.Add(particle);
                freeParticles.Enqueue(particle);
            }
        }

        /// <summary>
        /// Starts minNumParticles to maxNumParticles free particles at where; a burst gets fewer when
        /// too few are free.
        /// </summary>
        public void AddParticles(Vector2 where)
        {
            int count = random.Next(minNumParticles, maxNumParticles + 1);
            for (int i = 0; i < count && freeParticles.Count > 0; i++)
            {
                InitializeParticle(freeParticles.Dequeue(), where);
            }
        }

        /// <summary>
        /// Sends the particle off in a random direction, with speed, acceleration, lifetime, scale
        /// and spin each picked between their min and max.
        /// </summary>
        protected virtual void InitializeParticle(Particle p, Vector2 where)
        {
            float angle = RandomBetween(0, MathHelper.TwoPi);
            Vector2 direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            p.Initialize(where, direction * RandomBetween(minInitialSpeed, maxInitialSpeed),
                direction * RandomBetween(minAcceleration, maxAcceleration), RandomBetween(minLifetime, maxLifetime),
                RandomBetween(minScale, maxScale), RandomBetween(minRotationSpeed, maxRotationSpeed), texture, 0);
        }

        public override void Update(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            foreach (Particle p in particles)
            {
                if (!p.Active)
                    continue;
                p.Update(dt);
                if (!p.Active)
                {
                    p.Alpha = 0;
                    freeParticles.Enqueue(p);
                    continue;
                }
                // Alpha rises from 0 to 1 at mid-life and back to 0; the size grows by a third.
                float life = p.timeSinceStart / p.lifetime;
                p.Alpha = 4 * life * (1 - life);
                p.Scale = p.scale * (.75f + .25f * life);
            }
        }
    }
}
