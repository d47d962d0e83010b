/*
 * Draws one textured quad, oriented either from fixed angles or toward a given camera position.
 * The quad's vertices are built in world space when the sprite is made and whenever Position, Yaw
 * or Scale changes, so the world matrix stays the identity. The quad can be drawn on its own with
 * a BasicEffect or with a shared sprite shader, or its vertices and indices can be appended to
 * shared lists for batch rendering.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace SpaceTaxi
{
	public class Sprite
	{
		private Texture2D spriteTexture_ = null;
		private Model spritePlane_ = null;
		private Vector3 position_ = Vector3.Zero;
		private Vector3 cameraPosition_ = Vector3.Zero;

		private Effect spriteShader_ = null;

		private float yaw_;
		private float pitch_;
		private float roll_;

		Quad quad_;

		private float scale_;

		float counter = 0;

		private float alpha_;

		public bool NoDepth
		{
			get { return noDepth_; }
			set { noDepth_ = value; }
		}
		
		private string texturePath_;
		public string TexturePath
		{
			get { return texturePath_; }
			set { texturePath_ = value; }
		}

		public Texture2D Texture
		{
			get { return spriteTexture_; }
		}

		public Effect Shader
		{
			get { return spriteShader_; }
		}

		public VertexDeclaration QuadVertexDecl
		{
			get { return quadVertexDecl_; }
		}

		// Properties
		public float Alpha { get { return alpha_; } set { alpha_ = value; } }

		private bool additiveBlending_;
		public bool AdditiveBlending
		{
			get { return additiveBlending_; }
			set { additiveBlending_ = value; }
		}

		private bool noDepth_;

		//Camera-Facing
		private bool faceCamera_ = false;
		/// <summary>
		/// Up direction used for every camera-facing quad.
		/// </summary>
		private static Vector3 cameraUp_ = new Vector3(1,0,0);

		public Vector3 Position
		{
			get
			{
				return position_;
			}

			set
			{
				position_ = value;
				// Rebuilds the quad from pitch_ and roll_ with a fixed yaw of π. world is only
				// scratch here and is set back to the identity, because both draw methods use it
				// as the world matrix.
				world = Matrix.CreateFromYawPitchRoll(MathHelper.Pi, pitch_, roll_);
				quad_ = new Quad(position_, world.Forward, world.Up, spriteTexture_.Width * (scale_ / 100), spriteTexture_.Height * (scale_ / 100));
				world = Matrix.Identity;
			}
		}

		public float Yaw
		{
			get { return yaw_; }

			set
			{
				yaw_ = value;
				// The new yaw goes into the roll slot, with pitch 0.
				world = Matrix.CreateFromYawPitchRoll(MathHelper.Pi, 0, yaw_);
				quad_ = new Quad(position_, world.Forward, world.Up, spriteTexture_.Width * (scale_ / 100), spriteTexture_.Height * (scale_ / 100));
				world = Matrix.Identity;
			}
		}
		public float Scale
		{
			get { return scale_; }

			set
			{
				scale_ = value;
				world = Matrix.CreateFromYawPitchRoll(MathHelper.Pi, pitch_, roll_);
				quad_ = new Quad(position_, world.Forward, world.Up, spriteTexture_.Width * (scale_ / 100), spriteTexture_.Height * (scale_ / 100));
				world = Matrix.Identity;
			}
		}

		public Vector3 CameraPosition
		{
			get
			{
				return cameraPosition_;
			}

			set
			{
				cameraPosition_ = value;
			}
		}

		private static Vector3 objectPosition_ = new Vector3(1, 0, 0);

		Matrix world;	
		private VertexDeclaration quadVertexDecl_;
	
		public Sprite( Texture2D texture, Model plane, Vector3 position, float yaw, float pitch, float roll, float scale, Effect spriteShader )
		{
			spriteTexture_ = texture;
			spritePlane_ = plane;
			position_ = position;
			spriteShader_ = spriteShader;

			yaw_ = yaw;
			pitch_ = pitch;
			roll_ = roll;

			scale_ = scale;

			alpha_ = 1;

			additiveBlending_ = false;

			world = Matrix.CreateFromYawPitchRoll(MathHelper.Pi, pitch_, roll_);
			// The quad's size is the texture size times scale/100, so a 64 by 32 texture at scale
			// 50 gives 32 by 16.
			quad_ = new Quad(position, world.Forward, world.Up, texture.Width * (scale_ / 100), texture.Height * (scale_ / 100));
			
			quadVertexDecl_ = new VertexDeclaration(Game1.graphics.GraphicsDevice, VertexPositionNormalTexture.VertexElements);

			world = Matrix.Identity;

		}

		/// <summary>
		/// Camera-facing sprite. The quad is built from the offset to the camera and cameraUp_, and
		/// its size is fixed at 32 by 32 whatever the scale.
		/// </summary>
		public Sprite( Texture2D texture, Model plane, Vector3 position, Vector3 cameraPosition, float scale, Effect spriteShader )
		{
			spriteTexture_ = texture;
			spritePlane_ = plane;
			position_ = position;
			faceCamera_ = true;
			cameraPosition_ = cameraPosition;
			spriteShader_ = spriteShader;

			scale_ = scale;

			quad_ = new Quad( position, cameraPosition_ - position, cameraUp_, 32, 32);

			alpha_ = 1;

			quadVertexDecl_ = new VertexDeclaration(Game1.graphics.GraphicsDevice, VertexPositionNormalTexture.VertexElements);

			world = Matrix.Identity;
		}


		/// <summary>
		/// Turns on standard alpha blending on the device, which stays on after the call, and draws
		/// the quad's two triangles with the global camera matrices.
		/// </summary>
		public void draw( BasicEffect effect )
		{
			Game1.graphics.GraphicsDevice.RenderState.AlphaBlendEnable = true;
			Game1.graphics.GraphicsDevice.RenderState.SourceBlend = Blend.SourceAlpha;
			Game1.graphics.GraphicsDevice.RenderState.DestinationBlend = Blend.InverseSourceAlpha;

			effect.World = world;
			effect.View = Game1.cameraViewMatrix;
			effect.Projection = Game1.cameraProjectionMatrix;
			effect.TextureEnabled = true;
			effect.Texture = spriteTexture_;

			effect.Begin();

			foreach ( EffectPass pass in effect.CurrentTechnique.Passes )
			{
				pass.Begin();

				Game1.graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>( PrimitiveType.TriangleList, quad_.Vertices, 0, 4, quad_.Indexes, 0, 2 );

				pass.End();
			}

			effect.End();
		}


		/// <summary>
		/// Additive blending takes precedence over NoDepth. The additive and default paths test
		/// depth without writing it, so sprites behind them still draw. Additive switches to
		/// technique 1; NoDepth uses technique 2 and leaves the render state as it was; the default
		/// path keeps the current technique.
		/// </summary>
		public void draw()
		{
			spriteShader_.Parameters["myTexture"].SetValue(spriteTexture_ );
			spriteShader_.Parameters[ "World" ].SetValue( world );
			spriteShader_.Parameters["spriteAlpha"].SetValue(alpha_);

			Game1.graphics.GraphicsDevice.VertexDeclaration = quadVertexDecl_;

			if (additiveBlending_)
			{
				Game1.graphics.GraphicsDevice.RenderState.PointSpriteEnable = true;

				Game1.graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
				Game1.graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;

				spriteShader_.CurrentTechnique = spriteShader_.Techniques[1];
			}
			else if (noDepth_)
			{

				spriteShader_.CurrentTechnique = spriteShader_.Techniques[2];
			}
			else
			{
				Game1.graphics.GraphicsDevice.RenderState.PointSpriteEnable = true;

				Game1.graphics.GraphicsDevice.RenderState.DepthBufferEnable = true;
				Game1.graphics.GraphicsDevice.RenderState.DepthBufferWriteEnable = false;
			}

			spriteShader_.Begin();

			foreach (EffectPass pass in spriteShader_.CurrentTechnique.Passes)
			{
				pass.Begin();

				Game1.graphics.GraphicsDevice.DrawUserIndexedPrimitives<VertexPositionNormalTexture>( PrimitiveType.TriangleList, quad_.Vertices, 0, 4, quad_.Indexes, 0, 2 );

                pass.End();

				
            }

            spriteShader_.End();

			// The shader is shared, so alpha is put back to 1 and technique 0 is restored after an
			// additive or NoDepth draw. Without this, the next sprite would inherit them.
			spriteShader_.Parameters["spriteAlpha"].SetValue(1f);

			if (additiveBlending_ || noDepth_)
				spriteShader_.CurrentTechnique = spriteShader_.Techniques[0];
		}

		// For Batch Rendering
		public void getDrawData(List<VertexPositionNormalTexture> vertices, List<int> indexes)
		{
			// Indices are offset by the vertex count taken before appending, so they point at this
			// quad's vertices in the shared list. Example: with 8 vertices already present,
			// indexes 0 to 3 become 8 to 11.
			int index = vertices.Count;

			vertices.AddRange(quad_.Vertices);

			for (int i = 0; i < quad_.Indexes.Length; ++i)
			{
				indexes.Add(quad_.Indexes[i] + index);
			}
		}

	}
}
