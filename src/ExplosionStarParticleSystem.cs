using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceTaxi
{
    /// <summary>
    /// Short burst of 7 to 15 spinning star sprites for explosions.
    /// </summary>
    public class ExplosionStarParticleSystem : ParticleSystem
    {
        /// <param name="game"></param>
        /// <param name="howManyEffects"></param>
        /// <param name="textureFileName"></param>
        public ExplosionStarParticleSystem(Game1 game, int howManyEffects, string textureFileName)
            : base(game, howManyEffects, textureFileName) { }

        /// <summary>
        /// We initialize all of the explosion settings
        /// </summary>
        protected override void InitializeConstants()
        {
            //here are the default settings for particle system
            minInitialSpeed = 16.0f;
            maxInitialSpeed = 30.0f;
            // Minimum and maximum are equal, so every particle slows at the same rate from a start
            // speed of 16 to 30.
            minAcceleration = -4.0f;
            maxAcceleration = -4.0f;
            minLifetime = 0.5f;
            maxLifetime = 1.5f;
            minScale = 9.0f;
            maxScale = 20.0f;
            minNumParticles = 7;
            maxNumParticles = 15;
            // Spin goes either direction, up to PiOver4.
            minRotationSpeed = -MathHelper.PiOver4;
            maxRotationSpeed = MathHelper.PiOver4;

            // Set the SpriteBlendMode
            spriteBlendMode = SpriteBlendMode.AlphaBlend;
            // A higher DrawOrder draws later, placing the stars over lower-ordered components.
            DrawOrder = 100;
        }
    }
}
