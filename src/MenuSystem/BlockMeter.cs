/*
 * A menu row that shows a label and a row of blocks for a setting from 0 to capacity, changed with
 * the first controller's left stick. update moves the value one step per push, ignores input for
 * COOLDOWN calls after each step, clamps the value, and passes every step to the callback given to
 * setCallback. draw paints the label gray, or white when the item is active, then filled blocks up
 * to the setting and empty blocks after it. All meters share one SpriteBatch, which Init creates.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceTaxi.MenuSystem
{
    class BlockMeter : MenuItem
    {
        // meter elements size
        private const int BLOCK_BUFFER = 2;

        // draw members
        private static SpriteBatch batch;
        private Texture2D activeBlockTexture_;
        private Texture2D inactiveBlockTexture_;
        private Texture2D label_;
        private Vector2 labelPos_;
        private Vector2 meterPos_;

        // meter settings
        private int capacity_;
        /// <summary>
        /// Starts equal to capacity, so a new meter shows full; the setter writes the value without
        /// clamping it.
        /// </summary>
        private int currentSetting_;
        private Menu.MeterCallback meterCallback_;
        public int CurrentSetting
        {
            get { return currentSetting_; }
            set { currentSetting_ = value; }
        }

        // cooldown between selections
        private int cooldown_ = 0;
        /// <summary>
        /// Number of update calls ignored after each step, so holding the stick moves the meter one
        /// block every eleven calls.
        /// </summary>
        private const int COOLDOWN = 10;

        public BlockMeter(int capacity, Texture2D activeBlockTexture, Texture2D inactiveBlockTexture, Texture2D label, Vector2 labelPos, Vector2 meterPos) : base(new Vector3(labelPos, 0))
        {
            capacity_ = capacity;
            currentSetting_ = capacity;
            activeBlockTexture_ = activeBlockTexture;
            inactiveBlockTexture_ = inactiveBlockTexture;
            label_ = label;
            labelPos_ = labelPos;
            meterPos_ = meterPos;
        }

        public static void Init(Game1 game)
        {
            if (game != null)
            {
                IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));
                if (batch == null)
                    batch = new SpriteBatch(graphicsService.GraphicsDevice);
            }
        }

        public void setCallback(Menu.MeterCallback callback)
        {
            meterCallback_ = callback;
        }

        public void update()
        {
            if(cooldown_ > 0)
                cooldown_--;
            else
            {
                // Only stick movement beyond ±0.25 counts as a push; smaller movement is ignored.
                if (Game1.Controller1.leftStick().X > 0.25f)
                {
                    currentSetting_++;
                    cooldown_ = COOLDOWN;
                    if (currentSetting_ > capacity_)
                        currentSetting_ = capacity_;
                    // The callback runs even when the clamp left the value unchanged; for example,
                    // pushing right at full capacity reports capacity again. setCallback must be
                    // called before the stick can move the meter.
                    meterCallback_(currentSetting_);
                }
                if (Game1.Controller1.leftStick().X < -0.25f)
                {
                    currentSetting_--;
                    cooldown_ = COOLDOWN;
                    if (currentSetting_ < 0)
                        currentSetting_ = 0;
                    meterCallback_(currentSetting_);
                }
            }
        }

        /// <summary>
        /// Block i is placed at meterPos.X + i * (BLOCK_BUFFER + texture width) before X scaling,
        /// so with 20-pixel blocks, block 3 sits at +66. Y positions are used unscaled while
        /// heights are scaled.
        /// </summary>
        public void draw()
        {
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

            Color color = Color.Gray;
            // Only the label shows whether the item is active; the blocks are always drawn white.
            if (active_)
                color = Color.White;

            // Draw label
            batch.Draw(label_, new Rectangle((int)(labelPos_.X * Game1.SCREEN_X_RATIO), (int)labelPos_.Y,
                                            (int)(label_.Width * Game1.SCREEN_X_RATIO), (int)(label_.Height * Game1.SCREEN_Y_RATIO)),
                                            new Rectangle(0, 0, label_.Width, label_.Height), color);

            // Draw filled cells
            for (int i = 0; i < currentSetting_; i++)
                batch.Draw(activeBlockTexture_, new Rectangle((int)((meterPos_.X + i * (BLOCK_BUFFER + activeBlockTexture_.Width)) * Game1.SCREEN_X_RATIO), (int)meterPos_.Y,
                                                (int)(activeBlockTexture_.Width * Game1.SCREEN_X_RATIO), (int)(activeBlockTexture_.Height * Game1.SCREEN_Y_RATIO)), 
                                                new Rectangle(0, 0, activeBlockTexture_.Width, activeBlockTexture_.Height), Color.White);

            // Draw empty cells
            for (int i = currentSetting_; i < capacity_; i++)
                batch.Draw(inactiveBlockTexture_, new Rectangle((int)((meterPos_.X + i * (BLOCK_BUFFER + inactiveBlockTexture_.Width)) * Game1.SCREEN_X_RATIO), (int)meterPos_.Y,
                                                  (int)(inactiveBlockTexture_.Width * Game1.SCREEN_X_RATIO), (int)(inactiveBlockTexture_.Height * Game1.SCREEN_Y_RATIO)),
                                                  new Rectangle(0, 0, inactiveBlockTexture_.Width, inactiveBlockTexture_.Height), Color.White);
            batch.End();
        }
    }
}
