/*
 * Moves a customer capsule in the plane and draws the customer's avatar at its position. Each
 * update applies drag and then gravity. It rebuilds a rotated bounding rectangle, advances the
 * position and copies it into customer_.pos. The two collision handlers set collide_, which makes
 * the next update skip its gravity pull and clears it again. draw places the avatar with the
 * camera matrices from Game1. PointLight carries one light's range, falloff, position and colour
 * for GraphicalObject's shader.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace SpaceTaxi
{
    public class Capsule
    {
        private Game.Customer graphics_;
        private const float CAPSULE_SCALE = 2.0f;
        /// <summary>
        /// Four corners of a 4 by 12 box centred on the capsule, in order top-left, top-right,
        /// bottom-right, bottom-left, rebuilt on every update.
        /// </summary>
        private List<Vector2> boundingRectangle_;
        private Game1 loader_;
        private Vector3 position_;
        private Vector3 lastPosition_;
        private Vector2 move_;
        private float yaw_;
        private int gravity_;
        private const float COLLISION_HEIGHT = 12;
        private const float COLLISION_WIDTH = 4;
        private const float TURN_RATE = 0.05f;
        private const float GRAVITY = 0.025f;
        /// <summary>
        /// Set by either collision handler and cleared inside update, so the frame after a hit
        /// skips gravity.
        /// </summary>
        private bool collide_;
        private Game.Customer customer_;
        public int Time
        {
            get { return time_; }
        }

        public Vector3 Position
        {
            get { return position_; }
            set { position_ = value; }
        }
        public Vector2 Move
        {
            get { return move_; }
            set { move_ = value; }
        }

        public List<Vector2> BoundingRectangle
        {
            get { return boundingRectangle_; }
            set { boundingRectangle_ = value; }
        }
        /// <summary>
        /// Scratch values that each collision call overwrites before reading; they carry nothing
        /// between calls.
        /// </summary>
        private Vector2 normal2D = Vector2.Zero;
        private Vector3 move3D = Vector3.Zero;
        /// <summary>
        /// Obstacle speed times 100, truncated to int; 10 or less (speed up to 0.1) counts as slow.
        /// </summary>
        private int moveLength = 0;

        private const float BOUNCE_THRESHHOLD = 2.7f;
        private const float MIN_BOUNCE_THRESHHOLD = 0.1f;

        /// <summary>
        /// update sets only X, from yaw_, and Y and Z stay zero, so every matrix built from these
        /// values rotates about Z alone.
        /// </summary>
        private Vector3 rotEuhlerVals = Vector3.Zero;
        private Vector3 facing = Vector3.Zero;
        private Matrix rotation = Matrix.Identity;
        private bool active_;
        public bool Active {
            get { return active_; } 
            set { active_ = value; }
        }
        private int time_;

        /// <summary>
        /// Leaves customer_ and boundingRectangle_ null, so update and draw need a capsule built by
        /// the other constructor.
        /// </summary>
        public Capsule()
        {
            active_ = false;
        }
        /// <summary>
        /// gravity is compared with Game.Player.Type values in update; any other value gets no pull
        /// from gravity sources.
        /// </summary>
        public Capsule(Game1 loader, Vector3 startPos, Vector2 move, float yaw, Game.Customer customer, int gravity)
                {
                    customer_ = customer;
                    customer_.pos = startPos;
            boundingRectangle_ = new List<Vector2>();
            boundingRectangle_.Add(new Vector2(-2.0f, 6.0f));
            boundingRectangle_.Add(new Vector2(2.0f, 6.0f));
            boundingRectangle_.Add(new Vector2(2.0f, -6.0f));
            boundingRectangle_.Add(new Vector2(-2.0f, -6.0f));
            position_ = startPos;
            move_ = move;
            gravity_ = gravity;
            yaw_ = yaw;
            time_ = 0;
            active_ = true;
        }
        

        /// <summary>
        /// The normal is made to point from the contact point toward the capsule centre, so a
        /// negative dot with the velocity means the capsule is moving into the surface. Example:
        /// move (0,-1), normal (0,1) gives an approach speed of 1, which bounces. The reflection
        /// turns (0,-1) into (0,1), and the 0.7 damping gives (0,0.7). A move of (0,-3) has an
        /// approach speed of 3, at least 2.7, so the capsule stops.
        /// </summary>
        public void handleCollision(Vector3 normal, Vector2 point)
        {
            System.Console.Out.WriteLine("HERE");
            collide_ = true;

            normal.Normalize();

            Vector3 toCenter = Vector3.Zero;
            toCenter.X = position_.X - point.X;
            toCenter.Y = position_.Y - point.Y;

            move3D.X = move_.X;
            move3D.Y = move_.Y;
            move3D.Z = 0;

            normal2D.X = normal.X;
            normal2D.Y = normal.Y;
            toCenter.Normalize();

            float orieCheck = Vector3.Dot(toCenter, normal);

            if (orieCheck < 0)
                normal *= -1;

            orieCheck = Vector3.Dot(move3D, normal);
            // Only impacts with a normal-direction speed below BOUNCE_THRESHHOLD are bounced. A
            // faster approach along the normal stops the capsule dead. The normal points away from
            // the wall, so the approach speed is the negated dot product.
            if (-orieCheck < BOUNCE_THRESHHOLD)
            {//rolling friction

                // Undoes the last step, which carried the capsule into the wall.
                position_.X -= move_.X;
                position_.Y -= move_.Y;
                //elastic collision
                move3D -= 2 * Vector3.Dot(move3D, -normal) * -normal;
               
                move_.X = move3D.X; 
                move_.Y = move3D.Y; 
                move_ *= .7f;
            }
            else
            {
                move_ = Vector2.Zero;
            }
            // Each wall hit pins depth to -5 and pushes the position to the avatar at once.
            position_.Z = -5;
            customer_.pos = position_;
            
        }
        /// <summary>
        /// obstacle.updateMove runs before MovVector is read, so the push uses the obstacle's
        /// refreshed motion. Example: obstacle moving (0.05,0) with normal (1,0) gives a dot of 1,
        /// plus 0.5 for slow speed, times 1.8 = 2.7. The capsule is shifted (0.135,0) and its
        /// damped, reflected velocity gains (0.135,0). A still obstacle adds no push.
        /// </summary>
        public void handleObstacleCollision(Vector3 normal, Vector2 point, MovingObstacle obstacle)
        {
            collide_ = true;

            Vector3 toCenter = Vector3.Zero;
            toCenter.X = position_.X - point.X;
            toCenter.Y = position_.Y - point.Y;
            
            obstacle.updateMove(point);
            
            normal.Normalize();


            Vector3 move = Vector3.Zero;
            move.X = obstacle.MovVector.X;
            move.Y = obstacle.MovVector.Y;
            toCenter.Normalize();



            float orieCheck = Vector3.Dot(toCenter, normal);


            if (orieCheck < 0)
                normal *= -1;

            float additionalBounce = 0;
            moveLength = (int)(move.Length()*100);
            if (move.LengthSquared() != 0)
            {
                move.Normalize();
                additionalBounce = Vector3.Dot(normal, move);
                if (moveLength <= 10)
                {
                    additionalBounce += .5f;
                }

               
            }
            // Obstacles moving away from the capsule give a negative dot, which is clamped so they
            // never pull.
            additionalBounce = Math.Max(additionalBounce, 0);
            additionalBounce *= 1.8f;

            // Steps back only when the capsule's own velocity points into the surface.
            orieCheck = Vector2.Dot(move_, new Vector2(normal.X, normal.Y));
            if (orieCheck < 0){
                position_.X -= move_.X;
                position_.Y -= move_.Y;
            }
            position_.X += obstacle.MovVector.X*additionalBounce;
            position_.Y += obstacle.MovVector.Y * additionalBounce;

            move_ *= .7f;
            move_ = Vector2.Reflect(move_, new Vector2(normal.X, normal.Y)) + obstacle.MovVector*additionalBounce;
        }

        /// <summary>
        /// Order matters: drag, bounding box, gravity, collision reset, then position, so forces
        /// applied this call already move the capsule.
        /// </summary>
        public void update(List<Game.GravitySource> gravitySources_)
        {
            time_ += 1;
            move_ = move_ * .998f;

            rotEuhlerVals.X = yaw_;

            rotation = Matrix.CreateFromYawPitchRoll(rotEuhlerVals.Z, rotEuhlerVals.Y, -rotEuhlerVals.X);
            Vector2 tempPoint = Vector2.Zero;
            tempPoint.X = -2f;
            tempPoint.Y = 6f;
            // Corners are reset from fixed values before rotating, so rotations do not pile up
            // across updates.
            boundingRectangle_[0] = tempPoint;
            tempPoint.X = 2f;
            tempPoint.Y = 6f;
            boundingRectangle_[1] = tempPoint;
            tempPoint.X = 2f;
            tempPoint.Y = -6f;
            boundingRectangle_[2] = tempPoint;
            tempPoint.X = -2f;
            tempPoint.Y = -6f;
            boundingRectangle_[3] = tempPoint;
            boundingRectangle_[0] = Vector2.Transform(boundingRectangle_[0], rotation);
            boundingRectangle_[1] = Vector2.Transform(boundingRectangle_[1], rotation);
            boundingRectangle_[2] = Vector2.Transform(boundingRectangle_[2], rotation);
            boundingRectangle_[3] = Vector2.Transform(boundingRectangle_[3], rotation);
            // Roll sign is flipped relative to the box rotation above. At yaw 0, facing is
            // (0,1,0), the offset is (0,2) and the box spans y -4 to 8.
            rotation = Matrix.CreateFromYawPitchRoll(rotEuhlerVals.Z, rotEuhlerVals.Y, rotEuhlerVals.X);
            facing = rotation.Up;
            Vector2 offset = Vector2.Zero;
            offset.X = -facing.X * 2;
            offset.Y  = facing.Y * 2;
            boundingRectangle_[0]+= offset;
            boundingRectangle_[1] += offset;
            boundingRectangle_[2] += offset;
            boundingRectangle_[3] += offset;

            if (!Game.yDown)
            {
                if (gravity_ == (int)Game.Player.Type.REVERSE_TYPE)
                {

                    foreach (Game.GravitySource gs in gravitySources_)
                    {

                        Vector3 gpt = new Vector3(position_.X - gs.pos.X, position_.Y - gs.pos.Y, position_.Z - gs.pos.Z);
                        float dist = gpt.Length();

                        // Pull uses the log of distance. With strength 4 and distance 100, ln is
                        // about 4.6, inside 1 to 6.6, so each axis drops by its share of
                        // 4/(4.6*30), about 0.029.
                        dist = (float)Math.Log(dist);

                        if (dist > 1f && dist < gs.strength * 1.65f && !collide_)
                        {

                            gpt.Normalize();

                            move_.X -= gpt.X * gs.strength / (dist * 30);
                            move_.Y -= gpt.Y * gs.strength / (dist * 30);
                        }
                        else if (collide_)
                            collide_ = false;
                    }
                }
                else if (gravity_ == (int)Game.Player.Type.STANDARD_TYPE)
                {
                    foreach (Game.GravitySource gs in gravitySources_)
                    {
                        Vector3 gpt = new Vector3(position_.X - gs.pos.X, position_.Y - gs.pos.Y, position_.Z - gs.pos.Z);
                        float dist = gpt.Length();
                        dist = (float)Math.Log(dist);

                        if (!collide_){
                            // Pull is constant, strength/80 toward each source, whatever the
                            // distance.
                            float g = gs.strength / 80;

                            gpt.Normalize();

                            move_.X -= gpt.X * g;
                            move_.Y -= gpt.Y * g;
                        }
                        else
                            collide_ = false;
                    }
                }
            } 
            if (Game.yDown && !collide_)
                move_.Y -= GRAVITY;
            else if (collide_)
            {
                collide_ = false;
                // A small upward velocity left by a hit is raised to GRAVITY, e.g. 0.01 becomes
                // 0.025. This branch runs only if the source loop above left collide_ set.
                if (move_.Y > 0 && move_.Y < GRAVITY)
                {
                    move_.Y = GRAVITY;
                }
            }
            position_.X += move_.X;
            position_.Y += move_.Y;
            lastPosition_ = position_;
            customer_.pos = position_;
            // The avatar animation advances a fixed 12 ms per update, not by real frame time.
            customer_.waveAnimation.Update(TimeSpan.FromMilliseconds(12), true);
        }

        public void draw(List<PointLight> lightList, int maxLights, GraphicsDevice graphics)
        {

            // The model is shifted down one unit, half-turned by the added π pitch, scaled by 10
            // (so the shift becomes 10 units) and moved to the customer position.
            Matrix world = Matrix.CreateTranslation(new Vector3(0,-1,0)) * Matrix.CreateFromYawPitchRoll(rotEuhlerVals.Z, rotEuhlerVals.Y + MathHelper.Pi, rotEuhlerVals.X) * Matrix.CreateScale(10) * Matrix.CreateTranslation(customer_.pos);
            currentBoneTransforms = customer_.waveAnimation.BoneTransforms;
            customer_.avatarRenderer.World = world;
            customer_.avatarRenderer.View = Game1.cameraViewMatrix;
            customer_.avatarRenderer.Projection = Game1.cameraProjectionMatrix;
            customer_.avatarRenderer.Draw(currentBoneTransforms, customer_.waveAnimation.Expression);
        }

        /// <summary>
        /// Filled from the animation in draw and read straight away by the avatar renderer.
        /// </summary>
        private IList<Matrix> currentBoneTransforms;

    }
    
    /// <summary>
    /// Pointlight class holds information about specific points on the graphical object.
    /// </summary>
    public class PointLight
    {

        /// <summary>
        /// Defaults are always replaced by the constructor's arguments.
        /// </summary>
        protected float rangeValue_ = 20f;
        private float falloffValue_ = 2;
        /// <summary>
        /// GraphicalObject.getLights uses only X, Y and Z to rank lights by range minus distance
        /// times falloff; setLight passes all four components to the shader.
        /// </summary>
        private Vector4 position_;
        /// <summary>
        /// Sent to the shader as a Vector4.
        /// </summary>
        private Color colorValue_ = Color.White;

        /// <summary>
        /// Constructor for point light
        /// </summary>
        public PointLight(float rangeValue, float falloffValue, Vector4 position, Color color)
        {
            rangeValue_ = rangeValue;
            falloffValue_ = falloffValue;
            position_ = position;
            colorValue_ = color;
        }


        public float RangeValue
        {
            get { return rangeValue_; }
            set { rangeValue_ = value; }
        }
        public float FalloffValue
        {
            get { return falloffValue_; }
            set { falloffValue_ = value; }
        }
        public Vector4 Position
        {
            get { return position_; }
            set { position_ = value; }
        }

        public Color Color
        {
            get { return colorValue_; }
            set { colorValue_ = value; }
        }


    }
}
