/*
 * Sets up the explosion smoke particle system by filling the base class's ranges: 7 to 15
 * particles with speeds of 2 to 3, scales of 3 to 10, lifetimes of 0.5 to 1.5 seconds and spin of
 * up to 45 degrees either way, drawn additively at draw order 100.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceTaxi
{
    public class ExplosionSmokeParticleSystem : ParticleSystem
    {
        public ExplosionSmokeParticleSystem(Game1 game, int howManyEffects, String textureFileName)
    : base(game, howManyEffects, textureFileName)
        {
        }


        protected override void InitializeConstants()
        {
            minInitialSpeed = 2;
            maxInitialSpeed = 3;

            // Min and max are equal, so acceleration is fixed at -10 rather than drawn from a
            // range.
            minAcceleration = -10;
            maxAcceleration = -10;

            minLifetime = 0.5f;
            maxLifetime = 1.5f;

            minScale = 3.0f;
            maxScale = 10.0f;

            minNumParticles = 7;
            maxNumParticles = 15;

            minRotationSpeed = MathHelper.ToRadians(-45);
            maxRotationSpeed = MathHelper.ToRadians(45);

            // Additive blending adds each sprite's color onto what is behind it, so overlapping
            // smoke brightens instead of covering.
            spriteBlendMode = SpriteBlendMode.Additive;

            DrawOrder = 100;
        }
    }
}
