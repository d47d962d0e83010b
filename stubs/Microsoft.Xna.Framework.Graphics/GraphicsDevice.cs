// Stand-in for XNA Framework 3.1's graphics device: a 1280x720 display that draws nothing; it keeps
// the list of what SpriteBatch drew in the current frame for the console print.
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public class GraphicsDevice
    {
        public GraphicsDevice()
        {
            DisplayMode = new DisplayMode();
            Viewport = new Viewport();
            RenderState = new RenderState();
            PresentationParameters = new PresentationParameters();
        }

        public DisplayMode DisplayMode { get; private set; }
        public Viewport Viewport { get; private set; }
        public RenderState RenderState { get; private set; }
        public PresentationParameters PresentationParameters { get; private set; }
        public VertexDeclaration VertexDeclaration { get; set; }

        /// <summary>
        /// Texture names and quoted text drawn this frame, repeats folded. One list for all devices,
        /// since the game keeps sprite batches in statics that outlive a device.
        /// </summary>
        internal static readonly List<string> Drawn = new List<string>();

        internal static void Record(string drawn)
        {
            if (Drawn.Count == 0 || Drawn[Drawn.Count - 1] != drawn)
                Drawn.Add(drawn);
        }

        public void Clear(Color color) { }

        public void DrawUserIndexedPrimitives<T>(PrimitiveType type, T[] vertices, int vertexOffset, int numVertices,
            int[] indices, int indexOffset, int primitiveCount) { }
    }

    public class DisplayMode
    {
        public int Width { get { return 1280; } }
        public int Height { get { return 720; } }
    }

    public class Viewport
    {
        public int Width { get { return 1280; } }
        public int Height { get { return 720; } }
        public float AspectRatio { get { return Width / (float)Height; } }
    }

    public class RenderState
    {
        public bool MultiSampleAntiAlias { get; set; }
        public bool AlphaBlendEnable { get; set; }
        public Blend SourceBlend { get; set; }
        public Blend DestinationBlend { get; set; }
        public bool PointSpriteEnable { get; set; }
        public bool DepthBufferEnable { get; set; }
        public bool DepthBufferWriteEnable { get; set; }
    }

    public class PresentationParameters
    {
        public MultiSampleType MultiSampleType { get; set; }
        public int MultiSampleQuality { get; set; }
    }

    public enum MultiSampleType { None }
    public enum Blend { SourceAlpha, InverseSourceAlpha }
    public enum PrimitiveType { TriangleList }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None }
}
