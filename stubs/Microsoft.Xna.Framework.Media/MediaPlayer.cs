// Stand-in for XNA Framework 3.1's MediaPlayer: no media is played here.
namespace Microsoft.Xna.Framework.Media
{
    public static class MediaPlayer
    {
        public static bool IsRepeating { get; set; }
    }
}
