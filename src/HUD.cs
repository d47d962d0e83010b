/*
 * Builds the in-game heads-up display: it draws the fuel and health bars, the labels and a
 * scrolling background for one player's taxi, or for two in split screen. The constructors load
 * every texture and beep once and pick the background from the level number and trial mode. Each
 * frame, update() turns the taxi's fuel and health into bar fractions and pulses the bars' alpha
 * while either value is low. drawBackground() and draw() then paint through one static
 * SpriteBatch, so Init must run before either is called, and Dispose releases the batch.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SpaceTaxi
{
    class Hud
    {
        #region Fields
        /// <summary>
        /// Sizes of the HUD art in texture pixels, used for the source rectangles in draw; the
        /// scaled copies further down size the on-screen rectangles.
        /// </summary>
        const int FUEL_GRAPHIC_HEIGHT = 83;
        const int FUEL_GRAPHIC_WIDTH = 440;
        const int LABEL_GRAPHIC_WIDTH = 111;
        const int LABEL_GRAPHIC_HEIGHT = 83;
        const int TIME_GRAPHIC_HEIGHT = 83;
        const int TIME_GRAPHIC_WIDTH = 242;
        /// <summary>
        /// Caps the low-health beeps at six per low-health spell; the count resets only once health
        /// is back at or above the threshold.
        /// </summary>
        const int CRITICAL_HEALTH_SOUND_COUNT = 6;
        /// <summary>
        /// Shared by every Hud instance. It is null until Init runs and again after Dispose, and
        /// draw or drawBackground would throw a NullReferenceException in either state.
        /// </summary>
        static SpriteBatch batch;
        Texture2D lbl_fuel_;
        Texture2D lbl_ship_;
        Texture2D lbl_time_;
        Texture2D fuel_;
        Texture2D health_;
        Texture2D fuel1_;
        Texture2D fuel1Blue_;
        float fuel1Usage_;
        float healthUsage_;
        Texture2D fuel2_;
        Texture2D fuel2Blue_;
        float fuel2Usage_;
        int criticalHealthCounter_ = 0;

        /// <summary>
        /// Scales each texture size to the current screen, multiplying before the integer division
        /// to keep precision: on a screen twice the default width, 440 becomes 880. These are set
        /// when the object is built, so a later resolution change is not picked up.
        /// </summary>
        int FUEL_GUAGE_WIDTH = Game1.SCREEN_WIDTH * FUEL_GRAPHIC_WIDTH / Game1.DEFAULT_WIDTH;
        int FUEL_GUAGE_HEIGHT = Game1.SCREEN_HEIGHT * FUEL_GRAPHIC_HEIGHT / Game1.DEFAULT_HEIGHT;
        int LABEL_WIDTH = Game1.SCREEN_WIDTH * LABEL_GRAPHIC_WIDTH / Game1.DEFAULT_WIDTH;
        int LABEL_HEIGHT = Game1.SCREEN_HEIGHT * LABEL_GRAPHIC_HEIGHT / Game1.DEFAULT_HEIGHT;
        int TIME_WIDTH = Game1.SCREEN_WIDTH * TIME_GRAPHIC_WIDTH / Game1.DEFAULT_WIDTH;
        int TIME_HEIGHT = Game1.SCREEN_HEIGHT * TIME_GRAPHIC_HEIGHT / Game1.DEFAULT_HEIGHT;
        /// <summary>
        /// The fuel and health bars start this far in from their labels, so each label overlaps the
        /// inner end of its bar by the difference between the label width and this nudge (111 - 80
        /// = 31 default pixels).
        /// </summary>
        int LABEL_NUDGE_X = Game1.SCREEN_WIDTH * 80 / Game1.DEFAULT_WIDTH;
        int LABEL_NUDGE_Y = Game1.SCREEN_HEIGHT * 5 / Game1.DEFAULT_HEIGHT;

        Texture2D background_;
        /// <summary>
        /// The furthest the 1920x1080 source window can slide across the background texture, in
        /// texture pixels; the constructor overrides the vertical value for some levels.
        /// </summary>
        int BACKGROUND_X_MOVEMENT = 128;
        int BACKGROUND_Y_MOVEMENT = 968;

        Taxi playerOne_;
        Taxi playerTwo_;
        bool splitScreen_;

        /// <summary>
        /// Direction of the health bar's alpha pulse: true while fading back in, false while fading
        /// out.
        /// </summary>
        bool raisingAlpha_ = false;
        Color healthBarColour_ = Color.White;
        /// <summary>
        /// Compared with the raw Health value, not with the fraction in healthUsage_.
        /// </summary>
        int CRITICAL_HEALTH_LEVEL = 20;

        bool raisingFuelAlpha_ = false;
        Color fuelBarColour_ = Color.White;
        /// <summary>
        /// Compared with the raw Fuel value, not with the fraction in fuel1Usage_.
        /// </summary>
        int CRITICAL_FUEL_LEVEL = 50;

        /// <summary>
        /// The sound instances are created once and are not looped, so each Play call plays a
        /// single beep.
        /// </summary>
        SoundEffect criticalBeep_;
        SoundEffectInstance criticalBeepInstance_;
        SoundEffect criticalHealthBeep_;
        SoundEffectInstance criticalHealthBeepInstance_;

        #endregion

        #region Public Methods

        /**
         * Create a HUD controller, pass in the player and the level number so that
         * it knows which items to draw.
         */
        public Hud(Taxi player, int levelNumber)
        {
            fuel1Blue_ = Game1.ContentManager.Load<Texture2D>(@"Content\HUD\fuelfull");
            fuel1_ = Game1.ContentManager.Load<Texture2D>(@"Content\HUD\fuelempty");

            // Used for levels 3 and below in the full game, and for every trial level except level
            // 2.
            string backgroundToUse = "background";

            criticalBeep_ = Game1.ContentManager.Load<SoundEffect>(@"Content\SoundEffects\menuSelect");
            criticalBeepInstance_ = criticalBeep_.CreateInstance();
            criticalBeepInstance_.IsLooped = false;
            criticalHealthBeep_ = Game1.ContentManager.Load<SoundEffect>(@"Content\SoundEffects\click");
            criticalHealthBeepInstance_ = criticalHealthBeep_.CreateInstance();
            criticalHealthBeepInstance_.IsLooped = false;

            //if the player is not in trial mode then load the more detailed texture maps!
            if (Guide.IsTrialMode == false)
            {

                // Levels 8 and up use the star texture and levels 4 to 7 the sky one; each branch
                // also sets how far the window travels vertically over that texture.
                if (levelNumber > 7)
                {
                    backgroundToUse = "star_background";
                    BACKGROUND_Y_MOVEMENT = 220;

                }
                else if (levelNumber > 3)
                {
                    backgroundToUse = "sky_background";
                    BACKGROUND_Y_MOVEMENT = 968;
                }
               
            } 
            else
            {
                if (levelNumber == 2)
                {
                    backgroundToUse = "star_background";                    
                    BACKGROUND_Y_MOVEMENT = 240;
                }
            }

            // The chosen name is appended to the textures folder path, so it must match a content
            // asset name exactly.
            background_ = Game1.ContentManager.Load<Texture2D>(@"Content\LevelData\textures\" + backgroundToUse);


            lbl_fuel_ = Game1.ContentManager.Load<Texture2D>(@"Content\HUD\lbl_fuel");
            lbl_ship_ = Game1.ContentManager.Load<Texture2D>(@"Content\HUD\lbl_ship");
            lbl_time_ = Game1.ContentManager.Load<Texture2D>(@"Content\HUD\lbl_time");
            fuel_ = Game1.ContentManager.Load<Texture2D>(@"Content\HUD\fuel");
            health_ = Game1.ContentManager.Load<Texture2D>(@"Content\HUD\health");
                      
            // Health starts full and fuel starts from the taxi's current amount, so a draw before
            // the first update already shows the right bars.
            healthUsage_ = 1.0f;

            fuel1Usage_ = player.Fuel / Taxi.FUEL_START_AMOUNT;
            playerOne_ = player;
            splitScreen_ = false;
        }

        /// <summary>
        /// The split-screen constructor first runs the single-player one (level 0, the level two
        /// players start on) for the background, labels, bars and beeps, then adds player two.
        /// </summary>
        public Hud(Taxi player, Taxi playerTwo) : this(player, 0)
        {
            fuel1Blue_ = Game1.ContentManager.Load<Texture2D>(@"Content\HUD\fuelfull");
            fuel1_ = Game1.ContentManager.Load<Texture2D>(@"Content\HUD\fuelempty");
            fuel2Blue_ = Game1.ContentManager.Load<Texture2D>(@"Content\HUD\fuel2full");
            fuel2_= Game1.ContentManager.Load<Texture2D>(@"Content\HUD\fuel2empty");
            fuel2Usage_ = playerTwo.Fuel;
            fuel1Usage_ = player.Fuel / Taxi.FUEL_START_AMOUNT;
            playerOne_ = player;
            // update reads player two's fuel only while splitScreen_ is true, and draw renders
            // only player one's bars.
            playerTwo_ = playerTwo;
            splitScreen_ = true;
        }


        /**
        * Creates a batch for drawing the values on the front of the
        * HUD's background
        */
        public static void Init(Game1 game)
        {
            // A null game is ignored and leaves the batch as it was.
            if (game != null)
            {         
                IGraphicsDeviceService gds = (IGraphicsDeviceService)
                game.Services.GetService(typeof(IGraphicsDeviceService));

                // Calling Init again keeps the existing batch, so only the first call after
                // startup or after Dispose creates one.
                if (batch == null)
                    batch = new SpriteBatch(gds.GraphicsDevice);
            }
        }

        /**
        * Free up any system resources we used.
        */
        public static void Dispose()
        {

            // The null check makes a second Dispose harmless, and clearing the field lets a later
            // Init build a fresh batch.
            if (batch != null)
            {
                batch.Dispose();
                batch = null;
            }
        }


        /**
        * Update put the health and fuel consumption which is then
        * used to reduce the width of the textures when drawn.
        */ 
        public void update()
        {
            // Fuel and health are stored as ratios of their full amounts; draw multiplies bar
            // widths by them.
            fuel1Usage_ = playerOne_.Fuel / Taxi.FUEL_START_AMOUNT;
            healthUsage_ = playerOne_.Health / Taxi.MAX_HEALTH;

            if (splitScreen_)
                fuel2Usage_ = playerTwo_.Fuel; 

            #region Update Critical Health
            // While the level is ending, the pulse state, the colours and the beep counter stay as
            // they are and no beeps play.
            if (Game.endLevel_)
            {
            }
            else
            {
                if (playerOne_.Health < CRITICAL_HEALTH_LEVEL)
                {
                    //make the health bar fade, to alert the user health is low
                    if (raisingAlpha_)
                    {
                        // A is a byte stepping by 20 from 255, so it passes exactly through 15
                        // (255 - 12 × 20) and back to 255. The equality tests rely on this: a new
                        // step or start value must keep 240 a multiple of the step, or the byte
                        // wraps past the test. One full pulse takes 24 updates.
                        healthBarColour_.A += 20;
                        if (healthBarColour_.A == 255)
                        {
                            raisingAlpha_ = false;
                            healthBarColour_.A = 255;
                        }
                    }
                    else
                    {
                        healthBarColour_.A -= 20;
                        if (healthBarColour_.A == 15)
                        {
                            raisingAlpha_ = true;
                            // A beep plays at each trough of the pulse, at a quarter of the game
                            // volume, until six have played.
                            if (criticalHealthCounter_ < CRITICAL_HEALTH_SOUND_COUNT)
                            {
                                criticalHealthBeepInstance_.Volume = Game1.volume / 4;
                                criticalHealthBeepInstance_.Play();
                                criticalHealthCounter_++;
                            }
                        }
                    }
                }
                else
                {
                    // Recovering health restores a solid bar and re-arms the six beeps.
                    criticalHealthCounter_ = 0;
                    raisingAlpha_ = false;
                    healthBarColour_.A = 255;
                }
            #endregion


                #region Update Critical Fuel
                if (playerOne_.Fuel < CRITICAL_FUEL_LEVEL)
                {
                    //make fuel bar color, or stats.fuel bar fade, to alert the user fuel is low
                    if (raisingFuelAlpha_)
                    {
                        // Fuel pulses in steps of 10 between 255 and 5 (25 steps each way), so a
                        // pulse takes 50 updates. The same multiple rule holds, and the fuel beep
                        // has no cap.
                        fuelBarColour_.A += 10;
                        if (fuelBarColour_.A == 255)
                        {
                            raisingFuelAlpha_ = false;
                            fuelBarColour_.A = 255;
                        }

                    }
                    else
                    {
                        fuelBarColour_.A -= 10;
                        if (fuelBarColour_.A == 5)
                        {
                            raisingFuelAlpha_ = true;
                            criticalBeepInstance_.Volume = Game1.volume / 2;
                            criticalBeepInstance_.Play();
                        }
                    }
                }
                else
                {
                    raisingFuelAlpha_ = false;
                    fuelBarColour_.A = 255;
                }
                #endregion
            }
        }

       

        /**
        * Make the batch draw everything, once to draw each image.
        */ 
        public void draw()
        {
            // Alpha blending lets the pulsing bars fade, and deferred sorting draws in call order,
            // so each label lands on top of the bar drawn before it.
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);

    
            #region Fuel Guide Bar
            // The bar's left edge stays fixed and its width shrinks with fuel, while the source
            // rectangle moves right so the texture's right end stays visible. At the default size
            // with half fuel, the source runs from x 260 for 180 pixels. The bar's bottom sits
            // SAFE_ZONE_HORIZONTAL above the bottom of the screen.
            batch.Draw(fuel_, new Rectangle((Game1.SAFE_ZONE + LABEL_NUDGE_X), (int)Math.Round((double)(Game1.SCREEN_HEIGHT - (Game1.SAFE_ZONE_HORIZONTAL + FUEL_GUAGE_HEIGHT))), (int)((FUEL_GUAGE_WIDTH - LABEL_NUDGE_X) * fuel1Usage_), FUEL_GUAGE_HEIGHT),
                  new Rectangle(
                    (LABEL_NUDGE_X + (int)((FUEL_GRAPHIC_WIDTH - LABEL_NUDGE_X) * (1 - fuel1Usage_))),
                     0,
                     (int)((FUEL_GRAPHIC_WIDTH - LABEL_NUDGE_X) * fuel1Usage_),
                      FUEL_GRAPHIC_HEIGHT), new Color(fuelBarColour_.R, fuelBarColour_.G, fuelBarColour_.B, fuelBarColour_.A));

            #endregion

            #region Fuel Label
            // Bottom-left corner, inside the safe zone and nudged down by LABEL_NUDGE_Y.
            batch.Draw(lbl_fuel_, new Rectangle(Game1.SAFE_ZONE, 
                                                (int)Math.Round((double)(Game1.SCREEN_HEIGHT - LABEL_HEIGHT - Game1.SAFE_ZONE_HORIZONTAL + LABEL_NUDGE_Y)), 
                                                LABEL_WIDTH, 
                                                LABEL_HEIGHT), new Rectangle(0, 
                                                                             0, 
                                                                             LABEL_GRAPHIC_WIDTH, 
                                                                             LABEL_GRAPHIC_HEIGHT), Color.White);

            #endregion
             
            #region Health Guide Bar
            // The health bar mirrors the fuel bar: its right edge stays at SCREEN_WIDTH -
            // SAFE_ZONE - LABEL_NUDGE_X and its left edge moves right as health falls. The source
            // keeps the texture's left part. At the default size with half health, the bar is 180
            // pixels wide.
            batch.Draw(health_,
                new Rectangle(Game1.SCREEN_WIDTH - Game1.SAFE_ZONE - (FUEL_GUAGE_WIDTH - LABEL_NUDGE_X) + (int)((FUEL_GUAGE_WIDTH - LABEL_NUDGE_X) * (1 - healthUsage_) - LABEL_NUDGE_X),
                             (int)Math.Round((double)(Game1.SCREEN_HEIGHT - (Game1.SAFE_ZONE_HORIZONTAL + FUEL_GUAGE_HEIGHT))),
                             (int)((FUEL_GUAGE_WIDTH - LABEL_NUDGE_X) * healthUsage_),
                             FUEL_GUAGE_HEIGHT),
                new Rectangle(0,
                    0,
                    FUEL_GRAPHIC_WIDTH - LABEL_NUDGE_X - (int)((FUEL_GRAPHIC_WIDTH - LABEL_NUDGE_X) * (1 - healthUsage_)),
                    FUEL_GRAPHIC_HEIGHT),
                new Color(healthBarColour_.R, healthBarColour_.G, healthBarColour_.B, healthBarColour_.A));

            #endregion 


            #region Player One Label
            // Bottom-right corner, with its right edge on the safe zone, so it overlaps the inner
            // end of the health bar just as the fuel label does on the other side.
            batch.Draw(lbl_ship_, new Rectangle(Game1.SCREEN_WIDTH - Game1.SAFE_ZONE - LABEL_WIDTH, 
                                                (int)Math.Round((double)(Game1.SCREEN_HEIGHT - LABEL_HEIGHT - Game1.SAFE_ZONE_HORIZONTAL + LABEL_NUDGE_Y)), 
                                                LABEL_WIDTH, 
                                                LABEL_HEIGHT), new Rectangle(0, 
                                                                             0, 
                                                                             LABEL_GRAPHIC_WIDTH, 
                                                                             LABEL_GRAPHIC_HEIGHT), Color.White);

            #endregion

            #region Time Guide Bar
            // Top-right corner; SAFE_ZONE_HORIZONTAL serves as the vertical margin here, as it
            // does for the bottom row.
            batch.Draw(lbl_time_, new Rectangle(Game1.SCREEN_WIDTH - Game1.SAFE_ZONE - TIME_WIDTH, 
                                                Game1.SAFE_ZONE_HORIZONTAL, 
                                                TIME_WIDTH, 
                                                TIME_HEIGHT), new Rectangle(0, 
                                                                            0, 
                                                                            TIME_GRAPHIC_WIDTH, 
                                                                            TIME_GRAPHIC_HEIGHT), Color.White);
            #endregion

            batch.End();
         }


        /**
         * Take the physics value for screen movements so that the background can be moved
         * at a percentage of the actual speed. This shall give a sense of depth with horizontal
         * parrallax scrolling and also so that higher resolution images can be drawn as the
         * texture map is now 1920 x 1080 with a ratio of 1.78, in order to be scaled by 15%, this
         * is much safer than 1.6 as it is the highest ratio available.
         */
        public void drawBackground()
        {


            // The margins are scaled by the screen's aspect ratio against 16:9, so a 16:10 screen
            // gives 265 × 0.9 = 238.5.
            float TEXTURE_RATIO = 16.0f / 9.0f;
            float ratio = (float)Game1.SCREEN_WIDTH / Game1.SCREEN_HEIGHT;


            float x_width = 265.0f * (ratio / TEXTURE_RATIO);
            float MIN_X = Game.MIN_LEVEL_X + x_width;

            float y_width = 140.0f;
            float MIN_Y = Game.MIN_LEVEL_Y + y_width;

            // Maps the camera's X from MIN_X toward MAX_LEVEL_X - x_width onto 0 to
            // BACKGROUND_X_MOVEMENT. The divisor is a float, so the division is not truncated, and
            // a camera halfway along gives 64. Positions left of MIN_X clamp to 0.
            int lerp = (int)(Game1.cameraPosition.X - MIN_X);
            lerp = Math.Max(lerp, 0);
            lerp = (int)(BACKGROUND_X_MOVEMENT * (lerp / (Game.MAX_LEVEL_X - x_width - MIN_X)));


            int y_lerp = (int)(Game1.cameraPosition.Y - MIN_Y);
            y_lerp = Math.Max(y_lerp, 0);
            y_lerp = (int)(BACKGROUND_Y_MOVEMENT * (y_lerp / (Game.MAX_LEVEL_Y - y_width - MIN_Y)));
            // Inverted, so a camera at MIN_Y shows the window at offset BACKGROUND_Y_MOVEMENT and
            // moving toward the maximum slides it toward 0. With the sky texture, that runs from
            // 968 down to 0.
            y_lerp = BACKGROUND_Y_MOVEMENT - y_lerp;

            // No blending makes the background opaque, so it overwrites whatever is beneath it and
            // has to be drawn before anything meant to appear over it.
            batch.Begin(SpriteBlendMode.None, SpriteSortMode.Texture, SaveStateMode.None);
            // The 1920x1080 window is stretched over the whole screen, whatever the screen's size.
            batch.Draw(background_, new Rectangle(0, 0, Game1.SCREEN_WIDTH, Game1.SCREEN_HEIGHT),
             new Rectangle(lerp, y_lerp, 1920, 1080), Color.White);
             batch.End();
         }
        
        #endregion
    } //end of class
} //end of namespace
