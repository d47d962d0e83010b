// Stand-ins for XNA Framework 3.1's small value types: Color (byte channels that wrap like bytes),
// Rectangle, Quaternion, MathHelper, PlayerIndex and GameTime.
using System;

namespace Microsoft.Xna.Framework
{
    public struct Color
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        public Color(byte r, byte g, byte b, byte a) : this()
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public Color(float r, float g, float b, float a) : this(Channel(r), Channel(g), Channel(b), Channel(a)) { }

        public Color(Vector4 color) : this(color.X, color.Y, color.Z, color.W) { }

        public static Color White { get { return new Color(255, 255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0, 255); } }
        public static Color Gray { get { return new Color(128, 128, 128, 255); } }
        public static Color Orange { get { return new Color(255, 165, 0, 255); } }
        public static Color OrangeRed { get { return new Color(255, 69, 0, 255); } }
        public static Color Wheat { get { return new Color(245, 222, 179, 255); } }

        public Vector4 ToVector4() { return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f); }

        private static byte Channel(float value) { return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255); }
    }

    public struct Rectangle
    {
        public int X;
        public int Y;
        public int Width;
        public int Height;

        public Rectangle(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }
    }

    public struct Quaternion
    {
        public float X, Y, Z, W;

        public static Quaternion Identity { get { return new Quaternion { W = 1 }; } }
    }

    public static class MathHelper
    {
        public const float Pi = MathF.PI;
        public const float TwoPi = MathF.PI * 2;
        public const float PiOver4 = MathF.PI / 4;

        public static float ToRadians(float degrees) { return degrees * (Pi / 180f); }
    }

    public enum PlayerIndex { One, Two, Three, Four }

    public class GameTime
    {
        public TimeSpan TotalRealTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }

        public GameTime() { }

        /// <summary>
        /// Game.Tick passes the sum of fixed steps here, so TotalRealTime counts game time, whereas
        /// XNA's TotalRealTime follows the wall clock.
        /// </summary>
        internal GameTime(TimeSpan total, TimeSpan elapsed)
        {
            TotalRealTime = total;
            ElapsedGameTime = elapsed;
        }
    }
}
