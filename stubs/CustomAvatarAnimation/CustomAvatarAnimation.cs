// Stand-ins for the outside custom avatar animation sample: the data is a placeholder named after
// its asset, and the player only keeps its time (looping within its length, if it has one).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace CustomAvatarAnimation
{
    public class Keyframe { }

    public class CustomAvatarAnimationData
    {
        internal CustomAvatarAnimationData(string name)
        {
            Name = name;
            Keyframes = new List<Keyframe>();
        }

        public string Name { get; private set; }
        public TimeSpan Length { get { return TimeSpan.Zero; } }
        public List<Keyframe> Keyframes { get; private set; }
    }

    public class CustomAvatarAnimationPlayer
    {
        private readonly TimeSpan length_;
        private TimeSpan time_;

        public CustomAvatarAnimationPlayer(string name, TimeSpan length, IList<Keyframe> keyframes)
        {
            length_ = length;
            BoneTransforms = new Matrix[0];
        }

        public IList<Matrix> BoneTransforms { get; private set; }

        public void Update(TimeSpan elapsed, bool loop)
        {
            time_ += elapsed;
            if (loop && length_ > TimeSpan.Zero)
                time_ = TimeSpan.FromTicks(time_.Ticks % length_.Ticks);
        }
    }
}
