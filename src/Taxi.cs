/*
 * Simulates and draws the player's taxi, which moves in a 2D plane but is rendered with a 3D
 * model. Each frame, update reads the controller to steer and thrust, burns fuel, spawns exhaust
 * particles and lights, and fades the engine sound. It can launch a carried customer as a Capsule,
 * then applies either radial or downward gravity and moves the taxi. The collision handlers are
 * called with a contact normal and point; they bounce the taxi, subtract health and set collide_,
 * which the next update reads to skip gravity for a step. Once health reaches zero, update, both
 * collision handlers and draw do nothing.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using static SpaceTaxi.Game;

namespace SpaceTaxi
{
    class Taxi
    {
        /// <summary>
        /// Amount added per addFuel call; the tank is capped at FUEL_START_AMOUNT.
        /// </summary>
        private const float FUEL_INCREASE_AMOUNT = 0.6f;
        public const float FUEL_START_AMOUNT = 200f;
        /// <summary>
        /// Scales 4.5 by the screen width relative to 1900 pixels: 4.5 at width 1900, about 3.03 at
        /// width 1280.
        /// </summary>
        private float WORLD_TO_SCREEN = 4.5f * (Game1.SCREEN_WIDTH/1900f);
        private const float TAXI_SCALE = 3f;
        private const float COLLISION_HEIGHT = 22;
        private const float COLLISION_WIDTH = 11;
        /// <summary>
        /// Velocity added per thrusting frame; the same amount is also taken from fuel_ each such
        /// frame, so a full tank of 200 lasts 4000 frames of thrust.
        /// </summary>
        private const float THRUST_POWER = 0.05f;
        /// <summary>
        /// Turn acceleration per frame at full stick; turnRate_ is clamped to plus or minus
        /// MAX_TURN_RATE.
        /// </summary>
        private const float TURN_RATE = 0.008f;
        private const float MAX_TURN_RATE = 0.08f;
        private const float BRAKE_POWER = 0.02f;
        public const float GRAVITY = 0.025f;
        public const float GRAVITY_THRESHHOLD = 0.005f;
        public const float GRAVITY_MODIFIER = 4;
        private const float BOUNCE_THRESHHOLD = 2.7f;
        private const float MIN_BOUNCE_THRESHHOLD = 0.1f;

        public const int MAX_HEALTH = 50;
        private const float HEALTH_INCREASE_AMOUNT = 0.07f;
        /// <summary>
        /// Side and top hits multiply the approach speed by 3 before it becomes damage; bottom hits
        /// (see isDownImpact) use 1.
        /// </summary>
        private const int IMPACT_MULTIPLIER = 3;
        private const int BOTTOM_IMPACT_MULTIPLIER = 1;

        /// <summary>
        /// Number of update calls the gamepad rumbles after a hard hit.
        /// </summary>
        private const int HIT_VIBRATION_LENGTH = 15;
        private int vibrationTimer_ = 0;

        private GraphicalObject graphics_;
        private GraphicalObject graphics1_;
        private GraphicalObject graphics2_;
        private GraphicalObject graphics3_;
        private GraphicalObject graphics4_;
        private Texture2D texture_;
        private Texture2D texture2_;
        /// <summary>
        /// Four corners relative to the taxi centre: indices 0 and 1 form the narrow top edge and 2
        /// and 3 the wide bottom edge, which isDownImpact relies on.
        /// </summary>
        private List<Vector2> boundingRectangle_;

        private Game1 loader_;

        private Vector3 position_;
        private Vector3 lastPosition_;
        private Vector2 move_;
        private Vector2 tempMove_;
        private float yaw_;
        private float turnRate_;
        /// <summary>
        /// Compared with Game.Player.Type values in update to choose the gravity model, and passed
        /// on to launched Capsules.
        /// </summary>
        private int gravity_;

        /// <summary>
        /// Set by the collision handlers and cleared by update's gravity step, so gravity is
        /// skipped for the step after a contact.
        /// </summary>
        private bool collide_;

        private float fuel_;

        private bool hasCustomer_;
        private Customer customer_;

        private float health_;
        private bool dead_;

        private SoundEffect engineSoundEffect_;
        private SoundEffectInstance engineSound_;
        private SoundEffectInstance engineSound2_;

        private SoundEffect thumpSoundEffect_;
        private SoundEffectInstance thump1_;
        private SoundEffectInstance thump2_;
        private SoundEffectInstance thump3_;
        private SoundEffectInstance thump4_;

        private SoundEffect shootCustomerSound_;
        private SoundEffectInstance shootCustomerSoundInstance_;


        private Vector2 normal2D = Vector2.Zero;
        private Vector3 move3D = Vector3.Zero;
        /// <summary>
        /// Added to position_ by handleCollision. It is not cleared there, so the last value passed
        /// to setCorrectionMove applies to every later call until it is replaced.
        /// </summary>
        private Vector3 correctionMove = Vector3.Zero;
        private float PARTICLE_SPAWN_CHANCE = 0.75f;

        /// <summary>
        /// Obstacle speed times 100, truncated; handleObstacleCollision compares it with 10.
        /// </summary>
        private int moveLength = 0;

        /// <summary>
        /// Set to 100 while thrusting and lowered by 20 per idle frame; it scales the engine volume
        /// so the sound fades out over five frames.
        /// </summary>
        private int cooldown_ = 0;

        public Vector3 Position
        {
            get { return position_; }
            set { position_ = value; }
        }

        public float Fuel
        {
            set { fuel_ = value; }
            get { return fuel_; }
        }

        public bool HasCustomer
        {
            get { return hasCustomer_; }
        }

        public Vector2 Move
        {
            set { move_ = value; }
            get { return move_; }
        }

        public List<Vector2> BoundingRectangle
        {
            get { return boundingRectangle_; }
            set { boundingRectangle_ = value; }
        }

        enum Direction
        { DOWN, RIGHT, UP, LEFT };
        /// <summary>
        /// Only the X component is written, holding yaw_, and it is fed into the matrices as roll
        /// about the Z axis.
        /// </summary>
        private Vector3 rotEuhlerVals = Vector3.Zero;
        private Vector3 facing = Vector3.Zero;

        private Matrix rotation = Matrix.Identity;

        public float Health
        {
            get { return health_; }
            set { health_ = value; }
        }

        public Taxi(Game1 loader, Vector3 startPos, int gravity)
        {
            graphics_ = new GraphicalObject();
            graphics1_ = new GraphicalObject();
            graphics2_ = new GraphicalObject();
            graphics3_ = new GraphicalObject();
            graphics4_ = new GraphicalObject();

            loader_ = loader;
            // The body model is loaded at scale 3; the four ball models are later placed on the
            // bounding corners in update.
            loader_.loadModel(ref graphics_, @"GameObjects\PlayerTaxis\model", @"GameObjects\PlayerTaxis\texture", startPos, TAXI_SCALE);
            loader_.loadModel(ref graphics1_, @"GameObjects\PlayerTaxis\ball", @"GameObjects\PlayerTaxis\ball_texture", startPos, 1f);
            loader_.loadModel(ref graphics2_, @"GameObjects\PlayerTaxis\ball", @"GameObjects\PlayerTaxis\ball_texture", startPos, 1f);
            loader_.loadModel(ref graphics3_, @"GameObjects\PlayerTaxis\ball", @"GameObjects\PlayerTaxis\ball_texture", startPos, 1f);
            loader_.loadModel(ref graphics4_, @"GameObjects\PlayerTaxis\ball", @"GameObjects\PlayerTaxis\ball_texture", startPos, 1f);
            texture_ = Game1.ContentManager.Load<Texture2D>(@"Content\GameObjects\PlayerTaxis\texture");
            texture2_ = Game1.ContentManager.Load<Texture2D>(@"Content\GameObjects\PlayerTaxis\texture");

            engineSoundEffect_ = loader.Content.Load<SoundEffect>(@"SoundEffects\jetidle3");
            // engineSound_ starts looping at zero volume; engineSound2_ is created stopped and is
            // started by update when thrust begins.
            engineSound_ = engineSoundEffect_.CreateInstance();
            engineSound_.IsLooped = true;
            engineSound_.Volume = 0f;
            engineSound_.Play();
            engineSound2_ = engineSoundEffect_.CreateInstance();
            engineSound2_.IsLooped = true;
            engineSound2_.Volume = 0.1f;
            engineSound2_.Stop();

            thumpSoundEffect_ = loader.Content.Load<SoundEffect>(@"SoundEffects\Bounce");
            // Four identical thump instances form a small pool so that overlapping impacts can
            // each play a sound.
            thump1_ = thumpSoundEffect_.CreateInstance();
            thump1_.IsLooped = false;
            thump1_.Volume = 0.3f;
            thump2_ = thumpSoundEffect_.CreateInstance();
            thump2_.IsLooped = false;
            thump2_.Volume = 0.3f;
            thump3_ = thumpSoundEffect_.CreateInstance();
            thump3_.IsLooped = false;
            thump3_.Volume = 0.3f;
            thump4_ = thumpSoundEffect_.CreateInstance();
            thump4_.IsLooped = false;
            thump4_.Volume = 0.3f;

            shootCustomerSound_ = loader.Content.Load<SoundEffect>(@"SoundEffects\pickup");
            shootCustomerSoundInstance_ = shootCustomerSound_.CreateInstance();
            shootCustomerSoundInstance_.IsLooped = false;

            boundingRectangle_ = new List<Vector2>();
            // The shape is a trapezoid 22 units tall: 1 unit wide at +Y and 11 units wide at -Y.
            boundingRectangle_.Add(new Vector2(0.5f , COLLISION_WIDTH));
            boundingRectangle_.Add(new Vector2(-0.5f, COLLISION_WIDTH));
            boundingRectangle_.Add(new Vector2(-5.5f, -COLLISION_WIDTH));
            boundingRectangle_.Add(new Vector2(5.5f, -COLLISION_WIDTH));

            position_ = startPos;
            move_ = Vector2.Zero;
            gravity_ = gravity;

            yaw_ = 0f;

            fuel_ = FUEL_START_AMOUNT;

            hasCustomer_ = false;

            health_ = MAX_HEALTH;

            vibrationTimer_ = 0;

            // Adds one light only when the shared list holds at most one; update overwrites the
            // entry at index 1 every frame.
            if(Game1.pointLights_.Count <= 1)
                Game1.pointLights_.Add(new PointLight(50f, 1, new Vector4(position_, 0), Color.OrangeRed));

        }

        public void addFuel()
        {
            // Fuel can overshoot the cap by less than one step: 199.8 becomes 200.4, and the next
            // call clamps it back to 200.
            if (fuel_ <= FUEL_START_AMOUNT)
            {
                fuel_ += FUEL_INCREASE_AMOUNT;
            }
            else
            {
                fuel_ = FUEL_START_AMOUNT;
            }
        }

        public void addHealth()
        {
            // Same clamping as addFuel: 49.98 becomes 50.05, and the next call sets it to 50.
            if (health_ < MAX_HEALTH)
            {
                health_ += HEALTH_INCREASE_AMOUNT;
            }
            else
            {
                health_ = MAX_HEALTH;
            }
        }

        /// <summary>
        /// Decides whether a contact is on the taxi's underside. It does this by testing the
        /// world-space bottom edge (corners 2 and 3 plus the centre) against the contact point.
        /// </summary>
        private bool isDownImpact(Vector2 collisionPoint)
        {
            Vector2 PositionVector = Vector2.UnitX;
            PositionVector.X = position_.X;
            PositionVector.Y = position_.Y;

            Vector3 L2P = Vector3.Up;
            Vector2 intPoint = Vector2.UnitX;

            // A tiny segment from the contact point is tested for crossing the bottom edge, which
            // stands in for a point-on-segment test.
            if (Physics.LineLineIntersect( (boundingRectangle_[2] +PositionVector), (boundingRectangle_[3]+ PositionVector), (collisionPoint), collisionPoint + new Vector2(0.1f, 0.1f), ref L2P, out intPoint) )
            {
                return true;
            }
            else if ((collisionPoint - (boundingRectangle_[2] + PositionVector)).Length() < 5 ||
                     (collisionPoint - (boundingRectangle_[3] + PositionVector)).Length() < 5)
            {
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns how far the contact point moves when its offset from the centre is rotated by
        /// turnRate_. The result is rotated minus original, so the double negation leaves that
        /// difference.
        /// </summary>
        public Vector2 getRotateMove(Vector2 collisionPoint)
        {
            Vector2 PositionVector = Vector2.Zero;
            PositionVector.X = position_.X;
            PositionVector.Y = position_.Y;
            Vector2 pointToRotate = getRotate(collisionPoint - PositionVector, turnRate_);


            Vector2 temp = collisionPoint - (pointToRotate + PositionVector);

            temp *= -1;

            return temp;
        }

        /// <summary>
        /// Only X and Y are copied; correctionMove.Z stays zero.
        /// </summary>
        public void setCorrectionMove(Vector2 correction)
        {
            correctionMove.X = correction.X;
            correctionMove.Y = correction.Y;

        }
        /// <summary>
        /// Undoes the yaw that update added this frame and stops any spin. For example, yaw 1.00
        /// with turn rate 0.05 goes back to 0.95 with rate 0.
        /// </summary>
        public void reverseTurn()
        {
            yaw_ -= turnRate_;
            turnRate_ = 0;
        }

        /// <summary>
        /// Bounces the taxi off a static surface. The normal is oriented toward the taxi, the speed
        /// into the surface becomes damage, the velocity is reflected and damped, and the frame's
        /// turn is undone.
        /// </summary>
        public void handleCollision(Vector3 normal, Vector2 point, Controller player, Vector2 rotatePoint)
        {
            if (dead_)
                return;


            collide_ = true;
            normal.Normalize();
            Vector3 PosToPoint = Vector3.Zero;
            PosToPoint.X = position_.X - point.X;
            PosToPoint.Y = position_.Y - point.Y;
            move3D.X = move_.X;
            move3D.Y = move_.Y;
            move3D.Z = 0;
            normal2D.X = normal.X;
            normal2D.Y = normal.Y;



            // PosToPoint is the direction from the contact to the centre; a negative cosine with
            // the normal means the normal faces away from the taxi, so it is flipped. dot itself
            // keeps its original sign.
            PosToPoint.Normalize();
            float dot = Vector3.Dot(PosToPoint, normal);
            if (dot < 0)
                normal *= -1;

            Vector2 PositionVector = Vector2.Zero;
            PositionVector.X = position_.X;
            PositionVector.Y = position_.Y;
            // Same displacement as getRotateMove, computed before yaw_ is rolled back on the next
            // line.
            Vector2 pointToRotate = getRotate(point - PositionVector, turnRate_);


            Vector2 temp = point - (pointToRotate + PositionVector);

            temp *= -1;

            yaw_ -= turnRate_;

            /* Convert to Vector3, collision detection on the 2D plane but gravity source are 3d*/
            float dot2 = Vector3.Dot(move3D, -normal);

            if (dot < BOUNCE_THRESHHOLD && dot2 > 0)
            {
                if (!isDownImpact(point))
                { dot2 *= IMPACT_MULTIPLIER; }
                else
                { dot2 *= BOTTOM_IMPACT_MULTIPLIER; }

                playThumpSoundEffect(dot2 * .15f);
                // Damage is truncated: a side hit at approach speed 0.4 gives 1.2 and costs 1
                // health, while the same bottom hit gives 0.4 and costs none.
                health_ -= (int)dot2;

                // Rumble only starts for hits worth at least one point of damage; update stops it
                // after HIT_VIBRATION_LENGTH frames.
                if (dot2 >= 1 && Game1.vibration)
                {
                    vibrationTimer_ = HIT_VIBRATION_LENGTH;
                    GamePad.SetVibration(player.Player, 1f, 0);
                }
                // Standard reflection v - 2(v·n)n, followed by keeping 60% of the speed.
                move3D -= 2 * Vector3.Dot(move3D, normal) * normal;
                move_.X = move3D.X;
                move_.Y = move3D.Y;
                move_ *= 0.6f;
            }
            else if( dot > BOUNCE_THRESHHOLD)
            {
                move_ = Vector2.Zero;
            }

            position_ += correctionMove;
            // Adds the contact point's rotation displacement to the velocity so the turn is pushed
            // back out of the surface.
            move_ += temp;


            // Set Position of all components
            graphics_.position = position_;
        }

        /// <summary>
        /// Resolves a hit with a moving obstacle. The taxi takes damage from its approach speed
        /// plus the obstacle's speed and is carried along by the obstacle's motion, scaled by how
        /// directly the obstacle pushes along the normal.
        /// </summary>
        public void handleObstacleCollision(Vector3 normal, Vector2 point, Controller player, MovingObstacle obstacle)
        {
            if (dead_)
                return;


            collide_ = true;
            // The turn is rolled back before getRotate is called below, unlike in handleCollision.
            yaw_ -= turnRate_;
          
            Vector3 PosToPoint = Vector3.Zero;
            PosToPoint.X = position_.X - point.X;
            PosToPoint.Y = position_.Y - point.Y;


             obstacle.updateMove(point);

             normal.Normalize();
             Vector3 ObstacleMove = Vector3.Zero;
             ObstacleMove.X = obstacle.MovVector.X;
             ObstacleMove.Y = obstacle.MovVector.Y;
             Vector2 PositionVector = Vector2.Zero;
             PositionVector.X = position_.X;
             PositionVector.Y = position_.Y;
             Vector2 pointToRotate = getRotate(point - PositionVector, turnRate_);

             Vector2 temp = point - (pointToRotate + PositionVector);

             temp *= -1;

             PosToPoint.Normalize();
             float dot = Vector3.Dot(PosToPoint, normal);
             if (dot < 0)
             {
                 normal *= -1;
             }
             float dot2 = Vector3.Dot(-normal, new Vector3(move_, 0));
             // The obstacle's speed is added regardless of direction, so a moving obstacle can
             // cause damage even when the taxi itself is still.
             dot2 += ObstacleMove.Length();
             if (dot2 > 0)
             {
                 playThumpSoundEffect(dot2 * 0.15f);
                 dot2 *= IMPACT_MULTIPLIER;
                 health_ -= (int)dot2;

                 if (dot2 >= 1 && Game1.vibration)
                 {
                     vibrationTimer_ = HIT_VIBRATION_LENGTH;
                     GamePad.SetVibration(player.Player, 1f, 0);
                 }
             }
             float moveAmount = 0f;

             // Example: obstacle speed 0.08 gives moveLength 8, which is not over 10, so 1 is
             // added to the push factor; speed 0.2 gives 20 and no extra.
             moveLength = (int)(ObstacleMove.Length() * 100);
             if (ObstacleMove.LengthSquared() != 0)
             {
                 ObstacleMove.Normalize();

                 // Cosine between the normal and the obstacle's direction: 1 when it pushes
                 // straight at the taxi, negative when it moves away.
                 moveAmount = Vector3.Dot(normal, ObstacleMove);

                 if ( !(moveLength > 10))
                     moveAmount++;
             }

             // A negative push factor is clamped to 0, so an obstacle moving away never drags the
             // taxi.
             moveAmount = Math.Max(moveAmount, 0);
             // Subtracting move_ takes back the step update already applied this frame before the
             // taxi is moved with the obstacle.
             position_.X -= move_.X;
             position_.Y -= move_.Y;

             position_.X += obstacle.MovVector.X * moveAmount;
             position_.Y += obstacle.MovVector.Y * moveAmount;
             position_.X += temp.X;
             position_.Y += temp.Y;
             // The obstacle term is added here and again after damping, so the final velocity
             // carries the obstacle motion twice.
             move_ = (Vector2.Reflect(move_, new Vector2(normal.X, normal.Y)) + obstacle.MovVector * moveAmount);

             // Speeds above the square root of 2 (about 1.41 units per frame) keep 60%.
             if (move_.LengthSquared() > 2f)
             {
                 move_ *= 0.6f;
             }

             move_ += temp;
             move_ += obstacle.MovVector * moveAmount;

        }

        /// <summary>
        /// Marks the taxi as carrying a customer, plays the pickup sound at half the game volume
        /// and puffs smoke at the customer's position.
        /// </summary>
        public void pickupCustomer(Customer customer)
        {
            hasCustomer_ = true;
            customer_ = customer;
            shootCustomerSoundInstance_.Volume = Game1.volume/2;
            shootCustomerSoundInstance_.Play();

            /*Temporary add of smoke */
            Game1.smoke2.AddParticles(new Vector2(customer_.pos.X, customer_.pos.Y));
        }

        /// <summary>
        /// Overload used without a Customer object: customer_ keeps any earlier value, and that
        /// value is what update passes to the next Capsule launch. The smoke appears at the current
        /// Capsule.
        /// </summary>
        public void pickupCustomer()
        {
            hasCustomer_ = true;
            shootCustomerSoundInstance_.Volume = Game1.volume / 2;
            shootCustomerSoundInstance_.Play();

            /*Temporary add of smoke */
            Game1.smoke2.AddParticles(new Vector2(Game.Capsule.Position.X, Game.Capsule.Position.Y));
        }

        /// <summary>
        /// Both matrices rotate about Z, so the yaw_ terms cancel and the net effect is a rotation
        /// by yawAmount. For example, yaw 0.5 and amount 0.05 rotate by 0.5 and then by -0.45.
        /// </summary>
        private Vector2 getRotate(Vector2 point, float yawAmount)
        {
            Matrix tempRotation = Matrix.CreateFromYawPitchRoll(0, 0, yaw_);
            Vector2 ret = Vector2.Transform(point, tempRotation);
            tempRotation = Matrix.CreateFromYawPitchRoll(0, 0, -(yaw_ - yawAmount));
            ret = Vector2.Transform(ret, tempRotation);

            return ret;
        }
        private void die()
        {
            dead_ = true;
        }
        /// <summary>
        /// Per-frame step. It counts down the vibration, checks for death, steers, rebuilds the
        /// bounding shape, thrusts or idles, launches or stops, applies gravity, then moves the
        /// taxi and its components.
        /// </summary>
        public void update(Controller player, List<GravitySource> gravitySources_)
        {
            #region Vibration
            //vibration goes off for HIT_VIBRATION_LENGTH frames
            if (vibrationTimer_ > 0)
            {
                // The countdown runs before the death check, so the rumble still stops after the
                // taxi dies.
                vibrationTimer_--;
                if (vibrationTimer_ == 0)
                {
                    GamePad.SetVibration(player.Player, 0f, 0f);
                }
            }
            #endregion


            #region Damage and Death Check
            // On the frame health first reaches zero, the taxi is marked dead but still finishes
            // this update; later calls return here.
            if (!dead_ && health_ <= 0)
                die();
            else if (dead_)
                 return;
            #endregion Damage and Death Check

            #region Taxi Control





            move_ *= 0.994f; // Dampen Forces in that direction
            turnRate_ *= 0.92f; // Dampen Forces in that direction
            // Stick input is added after damping. For example, rate 0.05 with no input decays to
            // 0.046.
            turnRate_ += player.leftStick().X * TURN_RATE;
            
            // When the new rate still opposes the stick, the input is applied twice for faster
            // counter-steering: rate -0.05 with stick +1 becomes -0.038 and then -0.030.
            if (turnRate_ * (player.leftStick().X * TURN_RATE) < 0)
                turnRate_ += player.leftStick().X * TURN_RATE;


            if (turnRate_ > MAX_TURN_RATE)
            {
                turnRate_ = MAX_TURN_RATE;
            }

            if (turnRate_ < -MAX_TURN_RATE)
            {
                turnRate_ = -MAX_TURN_RATE;
            }



            /* Keep track of where it is facing using euler values */
            yaw_ += turnRate_;
            rotEuhlerVals.X = yaw_;
            /* Subtract forces to guarantee rotation */
            rotation = Matrix.CreateFromYawPitchRoll(
                                                    rotEuhlerVals.Z,
                                                    rotEuhlerVals.Y,
                                                    -rotEuhlerVals.X);



            /* Update Bounding Rectangle */
            Vector2 tempBoundingRect = Vector2.Zero;
            // The corners are rebuilt from constants every frame, so each rotation starts from the
            // unrotated shape and errors do not build up.
            tempBoundingRect.X = 0.5f;
            tempBoundingRect.Y = COLLISION_WIDTH;
            boundingRectangle_[0] = tempBoundingRect;
            tempBoundingRect.X = -.5f;
            tempBoundingRect.Y = COLLISION_WIDTH;
            boundingRectangle_[1] = tempBoundingRect;
            tempBoundingRect.X = -5.5f;
            tempBoundingRect.Y = -COLLISION_WIDTH;
            boundingRectangle_[2] = tempBoundingRect;
            tempBoundingRect.X = 5.5f;
            tempBoundingRect.Y = -COLLISION_WIDTH;
            boundingRectangle_[3] = tempBoundingRect;

            // The shape is rotated by -yaw, matching the inverted screen Y used for facing2D
            // below.
            boundingRectangle_[0] = Vector2.Transform(boundingRectangle_[0], rotation);
            boundingRectangle_[1] = Vector2.Transform(boundingRectangle_[1], rotation);
            boundingRectangle_[2] = Vector2.Transform(boundingRectangle_[2], rotation);
            boundingRectangle_[3] = Vector2.Transform(boundingRectangle_[3], rotation);

            /* Find the new 3D Position Vector */
            rotation = Matrix.CreateFromYawPitchRoll(
                                                    rotEuhlerVals.Z,
                                                    rotEuhlerVals.Y,
                                                    rotEuhlerVals.X);




            /* Apply the new rotation Matrix on the Old 3d Position Vector*/
            facing = rotation.Up;
            // Projection down to the plane
            Vector2 facing2D = Vector2.Zero;
            facing2D.X = facing.X;
            facing2D.Y = -facing.Y; // Take account of inverted y

            // dir is the unit vector thrust pushes along (the negation of facing2D). Shifting the
            // corners by it moves the shape one unit that way.
            Vector2 dir = Vector2.Zero;
            dir.X = -facing.X;
            dir.Y = facing.Y;
            boundingRectangle_[0] += dir;
            boundingRectangle_[1] += dir;
            boundingRectangle_[2] += dir;
            boundingRectangle_[3] += dir;

            float moveMagnitude = move_.Length();



            if(hasCustomer_)
            {
                Game.Capsule.Position = position_;
            }




            /* Translate taxi */
            Game1.pointLights_[1] = new PointLight(0f, 1, new Vector4(position_, 0), Color.OrangeRed);
                if (player.rightTrigger() > 0.0f && fuel_ > 0f)
                {
                    if(hasCustomer_)
                    {
                        Game.Capsule.Position = position_;
                        float amount = ParticleSystem.RandomBetween(2f, 10f);
                        // RandomBetween(2, 10) gives a count starting at 2, so 0 to 8 sparkles
                        // spawn; for example, 5.3 spawns four (i = 2 to 5).
                        for (int i = 2; i < amount; i++)
                        {
                            // Spawn points sit behind the taxi at 12 units minus the current
                            // speed: 10 units back at speed 2.
                            Vector2 temp = new Vector2(position_.X + (facing.X * (COLLISION_WIDTH + 1 - moveMagnitude)), position_.Y - (facing.Y * (COLLISION_WIDTH + 1 - moveMagnitude)));
                            Game1.sparkles.AddParticles(temp);
                        }
                    }


                    float thrust = THRUST_POWER;
                    // Thrust is 1.5 times stronger when pushing against the current motion, so
                    // braking by reversing is quicker.
                    if (Vector2.Dot(dir, move_) < 0)
                    {
                        thrust *= 1.5f;
                    }


                    move_.X -= (facing.X * thrust);
                    move_.Y += (facing.Y * thrust);
                    // Thrust is allowed while fuel is above zero, so the tank can end slightly
                    // negative: 0.03 becomes -0.02.
                    fuel_ -= THRUST_POWER;

                    // A finished engine instance is replaced with fresh ones, and engineSound2_ is
                    // started.
                    if (engineSound_.State == SoundState.Stopped)
                    {
                        engineSound_ = engineSoundEffect_.CreateInstance();
                        engineSound_.Volume = 0.1f;
                        engineSound2_ = engineSoundEffect_.CreateInstance();
                        engineSound2_.Volume = 0.1f;
                        engineSound2_.Play();
                    }
                    engineSound_.Volume = 0.1f * Game1.volume;
                    engineSound2_.Volume = 0.1f * Game1.volume;

                    cooldown_ = 100;
                    dir.X *= -1;
                    float spawnRoll = ParticleSystem.RandomBetween(0f, 1f);
                    // In 75% of thrusting frames the light sits 20 units behind and fire and smoke
                    // spawn; otherwise only an orange-red light 12 units behind is placed.
                    if (spawnRoll < PARTICLE_SPAWN_CHANCE)
                    {
                        Game1.pointLights_[1] = new PointLight(50f, 1f, new Vector4(position_.X + facing.X * (COLLISION_WIDTH + 9), position_.Y - facing.Y * (COLLISION_WIDTH + 9), -5, 0),
                                                        Color.Orange);
                        Game1.explosion.AddParticles(new Vector2(position_.X + facing.X * (COLLISION_WIDTH + 1 - moveMagnitude), position_.Y - facing.Y * (COLLISION_WIDTH + 1 - moveMagnitude)));
                        Game1.smoke.AddParticles(new Vector2(position_.X + facing.X * (COLLISION_WIDTH + 1 - moveMagnitude), position_.Y - facing.Y * (COLLISION_WIDTH + 1 - moveMagnitude)));
                    }
                    else
                    {
                        Game1.pointLights_[1] = new PointLight(50f, 1f, new Vector4(position_.X + facing.X * (COLLISION_WIDTH + 1), position_.Y - facing.Y * (COLLISION_WIDTH + 1), -5, 0),
                                                                Color.OrangeRed);
                    }
                }
                else
                {
                    if (cooldown_ > 0)
                    {
                        cooldown_ -= 20;
                    }
                    // Volume follows cooldown_: 100, 80 ... 0 gives full, 80% ... silent.
                    engineSound_.Volume = 0.1f * Game1.volume * (cooldown_ / 100f);
                    engineSound2_.Volume = 0.1f * Game1.volume * (cooldown_ / 100f);
                }

                if (hasCustomer_ && player.aPressedEvent())
                {
                    // The Capsule leaves opposite to the thrust direction at 1.5 units per frame
                    // plus 75% of the taxi's velocity, with its yaw turned by pi to match.
                    Game.Capsule = new Capsule(loader_, position_, facing2D * 1.5f + move_ * 0.75f, yaw_ - MathHelper.Pi, customer_, gravity_);
                    hasCustomer_ = false;
                    shootCustomerSoundInstance_.Volume = Game1.volume / 2;
                    shootCustomerSoundInstance_.Play();
                }
                // Holding Y stops the taxi dead.
                if (player.yDown())
                {
                    move_ = Vector2.Zero;
                }
            #endregion Taxi Control



            /* Gravity Check*/
            if (!Game.yDown)
            {
                // REVERSE_TYPE pull shrinks with the log of the distance and acts only between
                // distance e (about 2.72) and e^(1.65 × strength).
                if (gravity_ == (int)Game.Player.Type.REVERSE_TYPE)
                {
                    foreach (GravitySource gravitySource in gravitySources_)
                    {
                        Vector3 forceDirection = new Vector3(position_.X - gravitySource.pos.X, position_.Y - gravitySource.pos.Y, position_.Z - gravitySource.pos.Z);
                        float forceLength = forceDirection.Length();
                        forceLength = (float)Math.Log(forceLength);

                        // At the first source where collide_ is set, the first test fails and the
                        // else branch clears the flag, so later sources in the list still pull
                        // this frame.
                        if (forceLength > 1 && forceLength < gravitySource.strength * 1.65f  && !collide_)
                        {
                            forceDirection.Normalize();
                            // Magnitude is 4 / (30 × ln d), applied toward the source. At distance
                            // 100, ln is about 4.6, giving roughly 0.029 per frame.
                            move_.X -= forceDirection.X * GRAVITY_MODIFIER / (forceLength * 30);
                            move_.Y -= forceDirection.Y * GRAVITY_MODIFIER / (forceLength * 30);
                        }
                        else if (collide_)
                        {
                            collide_ = false;
                        }
                    }
                }
                else if (gravity_ == (int)Game.Player.Type.STANDARD_TYPE)
                {
                    foreach (GravitySource gravitySource in gravitySources_)
                    {
                        Vector3 forceDirection = new Vector3(position_.X - gravitySource.pos.X, position_.Y - gravitySource.pos.Y, position_.Z - gravitySource.pos.Z);
                        float forceLength = forceDirection.Length();
                        forceLength = (float)Math.Log(forceLength);


                        /*Magic Numbers Below*/
                        if (!collide_)
                        {
                            // STANDARD_TYPE pull has a fixed magnitude of strength / 320, whatever
                            // the distance: strength 8 gives 0.025 per frame.
                            float strength = gravitySource.strength / 80f;
                            strength /= GRAVITY_MODIFIER;
                            forceDirection.Normalize();
                            move_.X -= forceDirection.X * strength;
                            move_.Y -= forceDirection.Y * strength;
                        }
                        else
                        {
                            collide_ = false;
                        }
                    }
                }
            }

            // With Game.yDown set, gravity is a constant downward pull of GRAVITY per frame
            // instead of the sources.
            if (Game.yDown && !collide_)
            {
                move_.Y -= GRAVITY;
            }
            else if (collide_)
            {
                collide_ = false;
                // After a contact, a small positive Y speed between 0 and GRAVITY is raised to
                // GRAVITY.
                if (move_.Y > 0 && move_.Y < GRAVITY)
                    move_.Y = GRAVITY;
            }

            // Set Position
            position_.X += move_.X;
            // Velocity is integrated once per update, after all forces and collisions have changed
            // move_.
            position_.Y += move_.Y;
            lastPosition_ = position_;

            // Set Position of all components
            graphics_.position = position_;
            // The four ball models mark the rotated bounding corners in world space.
            graphics1_.position = position_ + new Vector3(boundingRectangle_[0], 0);
            graphics2_.position = position_ + new Vector3(boundingRectangle_[1], 0);
            graphics3_.position = position_ + new Vector3(boundingRectangle_[2], 0);
            graphics4_.position = position_ + new Vector3(boundingRectangle_[3], 0);

            graphics_.setRotation(rotEuhlerVals);
        }

        /// <summary>
        /// Draws only the body model, and only while alive; the texture is picked by whether a
        /// customer is carried.
        /// </summary>
        public void draw(List<PointLight> lightList, int maxLights, GraphicsDevice graphics)
        {
            if (!dead_)
            {
                if (!hasCustomer_)
                {
                    graphics_.Textures[0] = texture_;
                }
                else
                {
                    graphics_.Textures[0] = texture2_;
                }
                graphics_.draw(lightList, maxLights);
            }

        }

        /// <summary>
        /// Uses the first of the four thump instances that is not playing; if all four are busy,
        /// the sound is dropped. Volume is capped at 0.5: impact 3 gives 0.45 × the game volume.
        /// </summary>
        private void playThumpSoundEffect(float volume)
        {
            if (thump1_.State != SoundState.Playing)
            {
                thump1_.Volume = Math.Min(volume * Game1.volume, 0.5f);
                thump1_.Play();
            }
            else if (thump2_.State != SoundState.Playing)
            {
                thump2_.Volume = Math.Min(volume * Game1.volume, 0.5f);
                thump2_.Play();
            }
            else if (thump3_.State != SoundState.Playing)
            {
                thump3_.Volume = Math.Min(volume * Game1.volume, 0.5f);
                thump3_.Play();
            }
            else if (thump4_.State != SoundState.Playing)
            {
                thump4_.Volume = Math.Min(volume * Game1.volume, 0.5f);
                thump4_.Play();
            }
        }

        /// <summary>
        /// The engine loops are muted rather than stopped, while the one-shot sounds are stopped.
        /// </summary>
        public void shutOffSound()
        {
            engineSound2_.Volume = 0;
            engineSound_.Volume = 0;
            thump1_.Stop();
            thump2_.Stop();
            thump3_.Stop();
            thump4_.Stop();
            shootCustomerSoundInstance_.Stop();
        }

        /// <summary>
        /// Clears the rumble on Game1.playerIndex rather than the Controller passed to update.
        /// </summary>
        public void shutOffVibration()
        {
            GamePad.SetVibration(Game1.playerIndex, 0, 0);
        }
    }
}
