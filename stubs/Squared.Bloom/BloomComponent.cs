// Stand-in for the outside bloom post-process component: it draws nothing.
using Microsoft.Xna.Framework;

namespace Squared.Bloom
{
    public class BloomComponent : DrawableGameComponent
    {
        public BloomComponent(Game game) : base(game) { }
    }
}
