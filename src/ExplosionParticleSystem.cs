using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceTaxi
{
    public class ExplosionParticleSystem : ParticleSystem
    {
        #region public members
        public ExplosionParticleSystem(Game1 game, int howManyEffects, string textureFileName)
            : base(game, howManyEffects, textureFileName) { }

        /// <summary>
        /// Set the "constants" that control (in part) how particles
        /// behave.
        /// </summary>
        protected override void InitializeConstants()
        {
            // Slow starting speed with no base acceleration; InitializeParticle below replaces
            // acceleration so each spark decelerates to a stop.
            minInitialSpeed = 1;
            maxInitialSpeed = 2;

            minAcceleration = 0;
            maxAcceleration = 0;

            minLifetime = 0.2f;
            maxLifetime = 0.5f;

            minScale = 2.5f;
            maxScale = 6f;

            minNumParticles = 10;
            maxNumParticles = 25;

            // Particles spin at up to a quarter turn per second in either direction.
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            // Set the SpriteBatch.Draw parameters that we'll use.
            spriteBlendMode = SpriteBlendMode.Additive;

            // Set the draw order so the explosions and fire
            // will appear over the top of the smoke.
            DrawOrder = 200;
        }

        /// <summary>
        /// Customizes the base class's InitializeParticle by forcing
        /// the acceleration to -velocity/lifetime, causing the particle
        /// to come to a stop over the course of its lifetime, and also
        /// marks the particle for additive blending.
        /// </summary>
        protected override void InitializeParticle(Particle p, Vector2 where)
        {
            base.InitializeParticle(p, where);

            // Deceleration is velocity divided by lifetime, so speed reaches zero as the particle
            // expires. For example, speed 2 over 0.5 s gives an acceleration of -4 per second.
            p.acceleration = -p.velocity / p.lifetime;

            p.Additive = true;
        }
        #endregion
    }
}
