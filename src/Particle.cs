/*
 * Keeps one reusable particle's motion and lifetime and copies them onto a Sprite that it creates
 * once and registers with the global sprite manager as unpooled. Initialize sets the particle up
 * for a new use, Update moves it each frame, and Active reports whether it is still alive; the
 * sprite's position, scale, alpha and yaw come from these calls.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static SpaceTaxi.Game;

namespace SpaceTaxi {
	public class Particle {
		public Vector2 position;
		public Vector2 velocity;
		public Vector2 acceleration;
		
		public float lifetime;
		public float timeSinceStart;
		public float scale;
		public float rotation;
		public float rotationSpeed;

        private float scale_;
        private float alpha_;
        /// <summary>
        /// Setting Scale or Alpha also writes the value to the sprite, which is why Initialize goes
        /// through these properties and not the backing fields.
        /// </summary>
        public float Scale { 
            get {
                return scale_;
            }
            set {
                scale_ = value;
                graphic_.Scale = scale_;
            }
        }
        public float Alpha {
            get {
                return alpha_;
            }
            set {
                alpha_ = value;
                graphic_.Alpha = alpha_;
            }
        }
        public bool Additive {
            set {
                graphic_.AdditiveBlending = value;
            }
        }
        public Sprite Graphic {
            get {
                return graphic_;
            }
        }
        private Sprite graphic_;
        /// <summary>
        /// Active turns false once the elapsed time reaches lifetime, so a lifetime of zero or less
        /// is inactive from the start.
        /// </summary>
        public bool Active {
            get {
                return timeSinceStart < lifetime;
            }
        }

        /// <summary>
        /// The sprite starts with alpha 0 and additive blending until Initialize gives it an alpha.
        /// </summary>
        public Particle(Texture2D texture) {
            graphic_ = new Sprite(texture, null, new Vector3(0,0,0),0,0,0,1,Game1.spriteEffect);
            graphic_.Alpha = 0;
            graphic_.AdditiveBlending = true;
            StateMachine.spriteManager.addUnpooledSprite(graphic_);
        }
        public void setNoDepth(bool val) {
            graphic_.NoDepth = val;
        }

        public void Initialize(Vector2 position, Vector2 velocity, Vector2 acceleration, float lifetime, float scale, float rotationSpeed, Texture2D texture, float alpha) {
			this.position = position;
			this.velocity = velocity;
			this.acceleration = acceleration;
			this.lifetime = lifetime;
			this.scale = scale;
			this.rotationSpeed = rotationSpeed;

			timeSinceStart = 0.0f;

			// Each reuse gets a random starting angle between 0 and 2π; the sprite's yaw only
			// picks it up on the next Update.
			rotation = ParticleSystem.RandomBetween(0.0f, MathHelper.TwoPi);

            this.Alpha = alpha;
            this.graphic_.Position = new Vector3(position, 0);
            this.Scale = scale;
		}

		/// <summary>
		/// Velocity is updated before position, so this step's move already uses the new velocity:
		/// with velocity (0,0), acceleration (0,10) and dt 0.1, velocity becomes (0,1) and position
		/// moves by (0,0.1).
		/// </summary>
		public void Update(float dt) {
			velocity += acceleration * dt;
			position += velocity * dt;
			rotation += rotationSpeed * dt;
			timeSinceStart += dt;
            this.graphic_.Position = new Vector3(position, 0);
            this.graphic_.Yaw = rotation;
		}
	}
}
