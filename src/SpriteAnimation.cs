/*
 * Plays a series of textures on a sprite plane as a flipbook, can follow a moving object, and
 * reports when a one-shot animation has ended. The constructor loads frames path+1 through
 * path+numFrames and builds each one twice, the second copy turned half a turn in pitch so the
 * frame shows from both sides. update moves the position along with the target. draw advances
 * frames by counting its own calls, so timing depends on how often draw is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace SpaceTaxi
{
    public class SpriteAnimation
    {
        List<Sprite> animation_ = new List<Sprite>();

        List<Sprite> oppositeSideAnimation_ = new List<Sprite>();

        int counter_ = 0;

        int animationIndex_ = 0;

        GraphicalObject target_;

        /// <summary>
        /// Offset from this animation to the target, recorded at construction; update keeps it
        /// constant so the effect stays attached to the target.
        /// </summary>
        Vector3 targetDist_;

        Vector3 position_;

        /// <summary>
        /// A frame advances when counter_ exceeds this value, so each frame lasts framerate_ + 1
        /// draw calls; a value of 3 gives 4 calls per frame.
        /// </summary>
        int framerate_;

        bool loop_;

        Model spritePlane_;

        bool dead_;

        PointLight light_;

        public SpriteAnimation(string path, int numFrames, float scale, float yaw, float pitch, float roll, Model spritePlane, Vector3 position, int framerate, bool loop, ContentManager content, GraphicalObject target)
        {
            position_ = position;

            framerate_ = framerate;

            loop_ = loop;

            dead_ = false;

            target_ = target;

            if(target != null)
            {
                targetDist_.X = target.position.X - position_.X;
                targetDist_.Y = target.position.Y - position_.Y;
                targetDist_.Z = target.position.Z - position_.Z;
            }

            spritePlane_ = spritePlane;
            
            for(int i = 1; i <= numFrames; i++)
            {
                animation_.Add(new Sprite(content.Load<Texture2D>(path + i.ToString()), spritePlane_, position_, yaw, pitch, roll, scale, Game1.spriteEffect));
                oppositeSideAnimation_.Add(new Sprite(content.Load<Texture2D>(path + i.ToString()), spritePlane_, position_, yaw, pitch + MathHelper.Pi, roll, scale, Game1.spriteEffect));
                
            }
        }

        public bool dead()
        {
            return dead_;
        }

        public void update()
        {
            if(target_ != null)
            {
                position_.X = target_.position.X - targetDist_.X;
                position_.Y = target_.position.Y - targetDist_.Y;
                position_.Z = target_.position.Z - targetDist_.Z;
            }
        }

        public void draw()
        {
            if(counter_ > framerate_)
            {
                counter_ = 0;

                animationIndex_++;

                if(animationIndex_ == animation_.Count)
                {
                    // A one-shot animation marks itself dead once it moves past the last frame and
                    // draws nothing more; its owner checks dead() to remove it.
                    if(!loop_)
                    {
                        dead_ = true;
                        return;
                    }
                    else
                        animationIndex_ = 0;
                }
            }

            if(!dead_)
            {
                animation_[animationIndex_].Position = position_;
                animation_[animationIndex_].draw();

                oppositeSideAnimation_[animationIndex_].Position = position_;
                oppositeSideAnimation_[animationIndex_].draw();
            }

            counter_++;
        }
    }
}
