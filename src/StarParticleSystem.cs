/*
 * Sets up the star particle system: a single particle per burst with a speed of 10 to 30, fixed
 * acceleration of -10, a lifetime of 0.8 to 2 seconds and a scale of 4 to 8, spinning up to 45
 * degrees either way.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceTaxi
{
    public class StarParticleSystem : ParticleSystem
    {
        public StarParticleSystem(Game1 game, int howManyEffects, String textureFileName)
    : base(game, howManyEffects, textureFileName)
        {
        }


        protected override void InitializeConstants()
        {
            minInitialSpeed = 10;
            maxInitialSpeed = 30;

            minAcceleration = -10;
            maxAcceleration = -10;

            minLifetime = 0.8f;
            maxLifetime = 2f;

            minScale = 4f;
            maxScale = 8f;

            // Both bounds are 1, so the count is always one instead of a random range.
            minNumParticles = 1;
            maxNumParticles = 1;

            minRotationSpeed = MathHelper.ToRadians(-45);
            maxRotationSpeed = MathHelper.ToRadians(45);

            // Alpha blending draws stars over what is behind them by their transparency instead of
            // adding light.
            spriteBlendMode = SpriteBlendMode.AlphaBlend;

            DrawOrder = 100;
        }
    }
}
