/*
 * A menu item that draws one FontStyle text at its position in white, using the inherited
 * position.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceTaxi.MenuSystem
{
    class Text : MenuItem
    {
        FontStyle text_;

        public Text(FontStyle text, Vector3 pos_)
            : base(pos_)
        {
            text_ = text;
        }

        public void update()
        {
        }

        public void draw()
        {
            Font.Begin();
            // The position is truncated to whole pixels before drawing.
            Font.Draw(text_, (int)pos_.X, (int)pos_.Y, 0, Color.White.ToVector4());
            Font.End();
        }
    }
}
