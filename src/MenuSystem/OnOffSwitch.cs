/*
 * A menu item that draws a label with on and off textures and lets the left stick toggle its
 * state, reporting each change through a callback. Init must run before any draw, because every
 * switch shares one static SpriteBatch created there. Each update either counts down a cooldown
 * or, if the stick is pushed sideways, flips the state, calls the callback and restarts the
 * cooldown. setCallback must be called before the first toggle, since update invokes the callback
 * directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceTaxi.MenuSystem
{
    class OnOffSwitch : MenuItem
    {
        private const int BLOCK_BUFFER = 2;
        /// <summary>
        /// Updates ignored after a toggle, so holding the stick doesn't flip the switch every
        /// frame.
        /// </summary>
        private const int COOLDOWN = 10;
        private static SpriteBatch batch;
        private int cooldown_ = 0;

        private Texture2D label_;
        private Texture2D onTex_;
        private Texture2D offTex_;
        private bool isOn_;
        private Vector2 labelPos_;
        private Vector2 onPos_;
        private Vector2 offPos_;

        public bool IsOn
        {
            get { return isOn_; }
            set { isOn_ = value; }
        }

        private Menu.MeterCallback switchCallback_;


        public OnOffSwitch(Texture2D label, Texture2D onTex, Texture2D offTex, Vector2 labelPos, Vector2 onPos, Vector2 offPos)
        {
            this.label_ = label;
            this.onTex_ = onTex;
            this.offTex_ = offTex;
            this.labelPos_ = labelPos;
            this.onPos_ = onPos;
            this.offPos_ = offPos;

            // New switches start in the on state.
            isOn_ = true;
        }

        public static void Init(Game1 game)
        {
            if (game != null)
            {
                IGraphicsDeviceService graphics = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
                // The batch is created only once; later calls reuse it.
                if (batch == null)
                    batch = new SpriteBatch(graphics.GraphicsDevice);
            }
        }

        public void setCallback(Menu.MeterCallback callback)
        {
            switchCallback_ = callback;
        }

        public void update()
        {
            // After a toggle sets 10, the next ten updates only count down and the eleventh can
            // toggle again.
            if(cooldown_ > 0)
            {
                cooldown_--;
            } else if (Game1.Controller1.leftStick().X > 0.25f || Game1.Controller1.leftStick().X < -0.25f)
            {
                if(isOn_)
                {
                    isOn_ = false;

                    // The callback receives 0 for off and 1 for on.
                    switchCallback_(0);
                }
                else
                { 
                    isOn_ = true;
                    switchCallback_(1);
                }

                cooldown_ = COOLDOWN;
            }
        }

        public void draw()
        {
            batch.Begin();

            // Draw Label

            Color labelColor = Color.Gray;

            if (active_)
            {
                labelColor = Color.White;
            }

            // X position and both sizes are scaled by the screen ratios, while the Y position is
            // used as given.
            batch.Draw(label_, new Rectangle((int)(labelPos_.X * Game1.SCREEN_X_RATIO), (int)labelPos_.Y, (int)(label_.Width * Game1.SCREEN_X_RATIO), (int)(label_.Height * Game1.SCREEN_Y_RATIO)),
                       new Rectangle(0, 0, label_.Width, label_.Height), labelColor);

            // Draw on/off

            Color onColor = Color.White, offColor = Color.White;

            // The option not in effect is grayed, so the white texture shows the current state.
            if (isOn_)
            {
                offColor = Color.Gray;
            } else
            {
                onColor = Color.Gray;
            }

            batch.Draw(onTex_, new Rectangle((int)(onPos_.X * Game1.SCREEN_X_RATIO), (int)onPos_.Y, (int)(onTex_.Width * Game1.SCREEN_X_RATIO), (int)(onTex_.Height * Game1.SCREEN_Y_RATIO)),
                       new Rectangle(0, 0, onTex_.Width, onTex_.Height), onColor);

            batch.Draw(offTex_, new Rectangle((int)(offPos_.X * Game1.SCREEN_X_RATIO), (int)offPos_.Y, (int)(offTex_.Width * Game1.SCREEN_X_RATIO), (int)(offTex_.Height * Game1.SCREEN_Y_RATIO)),
                       new Rectangle(0, 0, offTex_.Width, offTex_.Height), offColor);

            batch.End();
        }
    }
}
