// Stand-ins for XNA Framework 3.1's avatars: nothing is drawn or animated.
using System;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum AvatarAnimationPreset { Celebrate }

    public struct AvatarExpression { }

    public class AvatarDescription
    {
        public static AvatarDescription CreateRandom() { return new AvatarDescription(); }
    }

    public class AvatarRenderer : IDisposable
    {
        public AvatarRenderer(AvatarDescription description) { }

        public Matrix World { get; set; }
        public Matrix View { get; set; }
        public Matrix Projection { get; set; }

        public void Draw(IList<Matrix> bones, AvatarExpression expression) { }

        public void Dispose() { }
    }

    public class AvatarAnimation
    {
        /// <summary>
        /// Update ignores its arguments and BoneTransforms stays empty, unlike XNA, whose animation
        /// advances and gives per-bone transforms.
        /// </summary>
        public AvatarAnimation(AvatarAnimationPreset preset) { BoneTransforms = new Matrix[0]; }

        public IList<Matrix> BoneTransforms { get; private set; }
        public AvatarExpression Expression { get { return new AvatarExpression(); } }

        public void Update(TimeSpan elapsed, bool loop) { }
    }
}
