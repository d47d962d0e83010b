// Stand-ins for XNA Framework 3.1's SpriteBatch, Texture2D and SpriteFont: textures and fonts are
// blank placeholders named after their asset, and a batch records what it draws on its device.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public class Texture2D
    {
        internal Texture2D(string name) { Name = name; }

        public string Name { get; private set; }
        public int Width { get { return 64; } }
        public int Height { get { return 64; } }
    }

    public class SpriteFont
    {
        internal SpriteFont() { }
    }

    public class SpriteBatch : IDisposable
    {
        private readonly GraphicsDevice device_;

        public SpriteBatch(GraphicsDevice graphicsDevice) { device_ = graphicsDevice; }

        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        public void Draw(Texture2D texture, Rectangle destination, Rectangle source, Color color)
        {
            if (texture == null)
                throw new ArgumentNullException("texture");
            device_.Record(texture.Name);
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
        {
            device_.Record("\"" + text.Replace('\n', ' ') + "\"");
        }

        public void Dispose() { }
    }
}
