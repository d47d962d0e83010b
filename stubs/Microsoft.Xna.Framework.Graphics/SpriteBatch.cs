// Stand-ins for XNA Framework 3.1's SpriteBatch, Texture2D and SpriteFont: textures and fonts are
// blank placeholders named after their asset, and a batch records what it draws.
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
        public SpriteBatch(GraphicsDevice graphicsDevice) { }

        public void Begin() { }
        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) { }
        public void End() { }

        public void Draw(Texture2D texture, Rectangle destination, Rectangle source, Color color)
        {
            if (texture == null)
                throw new ArgumentNullException("texture");
            GraphicsDevice.Record(texture.Name);
        }

        public void DrawString(SpriteFont font, string text, Vector2 position, Color color)
        {
            GraphicsDevice.Record("\"" + text.Replace('\n', ' ') + "\"");
        }

        public void Dispose() { }
    }
}
