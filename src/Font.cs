/*
 * Draws numbers, short strings and menu labels as slices cut from bitmap strips, and also draws
 * plain text with a SpriteFont, all through one shared SpriteBatch. Init must run first: it
 * creates the batch and loads the SpriteFont, while each style's strip texture is fetched inside
 * the glyph Draw call. The glyph Draw overloads only queue sprites, so callers wrap them in Begin
 * and End. The overload that takes a Color and no style opens and closes the batch itself. Each
 * FontStyle value is used as an index into the style table, and getFontStyle turns style names
 * given as text into those values.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace SpaceTaxi
{
    public static class Font
    {
        // draw members
        private static SpriteBatch batch;
        /// <summary>
        /// Plain-text font used only by the Draw overload without a FontStyle; Init sets it and
        /// Dispose leaves it in place.
        /// </summary>
        private static SpriteFont font;

        // font file names and their properties
        private struct FontInfo
        {
            /// <summary>
            /// Asset path of the glyph strip; Draw adds the content folder in front of it before
            /// loading.
            /// </summary>
            public string Filename;
            /// <summary>
            /// Glyphs in strip order: a character's position in this string picks its slot in the
            /// texture.
            /// </summary>
            public string Characters;
            /// <summary>
            /// Pixel X of the first slot in the strip; it is zero for every entry in the table.
            /// </summary>
            public int StartOffset;
            /// <summary>
            /// Distance in pixels from one slot's left edge to the next in the source strip, which
            /// can be larger than CharacterWidth; for in-game_score it is 60 against a width of 58.
            /// </summary>
            public int CharacterSpacing;
            /// <summary>
            /// Width cut from each slot and drawn on screen; it is also how far the pen moves after
            /// each character.
            /// </summary>
            public int CharacterWidth;
            /// <summary>
            /// Height cut from the top of the strip and drawn on screen.
            /// </summary>
            public int CharacterHeight;

            public FontInfo(string fileName, string characters, int startOffset, int characterSpacing, int characterWidth, int characterHeight)
            {
                Filename = fileName;
                Characters = characters;
                CharacterHeight = characterHeight;
                StartOffset = startOffset;
                CharacterSpacing = characterSpacing;
                CharacterWidth = characterWidth;
            }
        }

        // Fonts
        private static FontInfo[] _fontInfo = new FontInfo[] {
          // In-game Score
          new FontInfo("fonts\\\\in-game_score",            "0123456789", 0, 60,  58,  100),
          //                                               "0123456789$,ptsx="
          new FontInfo("fonts\\\\weapon_large_font",        "0123456789$,ptsx=", 0, 20,  18,  35),
          //                                               "0123456789$,"
          new FontInfo("fonts\\\\weapon_small_font",        "0123456789$,", 0, 15,  13,  30),
          //                                               "0123456789:"
          new FontInfo("fonts\\\\ingame_counter",           "0123456789:", 0, 30,  24,  70),
          //                                               "12"
          new FontInfo("fonts\\\\in-game_player_text",      "12", 0, 120, 120, 30),
          //                                               "01"
          new FontInfo("fonts\\\\hud_round_button",         "01", 0, 28,  28,  22),
          //                                               "0123456789"
          new FontInfo("fonts\\\\hud_weapon_icons",         "0123456789", 0, 150, 150, 150),
          //                                               "54321"
          new FontInfo("fonts\\\\health",                   "54321", 0, 50,  50,  70),
          //                                               "012"
          new FontInfo("fonts\\\\Ship_names",               "012", 0, 200, 200, 30),
          //                                               "0"
          new FontInfo("fonts\\\\startGame",                "0", 0, 30,  462, 101),
          //                                               "0"
          new FontInfo("fonts\\\\options",                  "0", 0, 30,  335, 111),
          //                                               "0"
          new FontInfo("fonts\\\\credits",                  "0", 0, 30,  299, 90),
          //                                               "0"
          new FontInfo("fonts\\\\Continue",                 "0", 0, 30,  210, 56),
          //                                                "0"
          new FontInfo("fonts\\\\startGame", "0", 0, 30,  462, 101),
          //                                                "0"
          new FontInfo("fonts\\\\2Players", "0", 0, 30,  250, 56),
          //                                                "0"
          new FontInfo("fonts\\\\Multiplayer", "0", 0, 30,  270, 56),
          //                                                "0"
          new FontInfo("fonts\\\\pressStart", "0", 0, 30,  466, 102),
          
          new FontInfo("fonts\\\\level1", "0", 0, 30,  140, 55),

          new FontInfo("fonts\\\\level2", "0", 0, 30,  147, 55),

          new FontInfo("fonts\\\\level3", "0", 0, 30,  147, 55),

          new FontInfo("fonts\\\\level4", "0", 0, 30,  148, 55),

          new FontInfo("fonts\\\\level5", "0", 0, 30,  148, 55),

          new FontInfo("fonts\\\\level6", "0", 0, 30,  147, 55),

          new FontInfo("fonts\\\\level7", "0", 0, 30,  147, 55),

          new FontInfo("fonts\\\\level8", "0", 0, 30, 147, 55),

          new FontInfo("fonts\\\\level9", "0", 0, 30, 147, 55),

          new FontInfo("fonts\\\\level10", "0", 0, 30, 176, 55),

          new FontInfo("fonts\\\\level11", "0", 0, 30, 166, 55),

          new FontInfo("fonts\\\\level12", "0", 0, 30, 176, 55),

          new FontInfo("HUD\\\\nextLevel", "0", 0, 30, 141, 29),

          new FontInfo("HUD\\\\mainmenu", "0", 0, 30, 171, 31),

          new FontInfo("HUD\\\\tryAgain", "0", 0, 30, 131, 36),

          new FontInfo("fonts\\\\resume", "0", 0, 30, 122, 24),

          new FontInfo("fonts\\\\restart", "0", 0, 30, 105, 31),

          new FontInfo("fonts\\\\options_small", "0", 0, 30, 122, 36),

          new FontInfo("fonts\\\\star_button", "0", 0, 28, 40, 40),

          new FontInfo("fonts\\\\invis", "0", 0, 1, 1, 1),

          new FontInfo("fonts\\\\purchase", "0", 0, 30, 418, 97),

          new FontInfo("fonts\\\\exit", "0", 0, 30, 164, 77),
        };

        // converts a string into a fontStyle
        public static FontStyle getFontStyle(string style)
        {
            // Matching is exact and case-sensitive; "2Players" maps to TwoPlayers and "Exit" maps
            // to exit.
            if (style == "StartGame") return FontStyle.StartGame;
            else if (style == "Options") return FontStyle.Options;
            else if (style == "Credits") return FontStyle.Credits;
            else if (style == "Continue") return FontStyle.Continue;
            else if (style == "NewGame") return FontStyle.NewGame;
            else if (style == "2Players") return FontStyle.TwoPlayers;
            else if (style == "Multiplayer") return FontStyle.Multiplayer;
            else if (style == "PressStart") return FontStyle.PressStart;
            else if (style == "LevelOne") return FontStyle.LevelOne;
            else if (style == "LevelTwo") return FontStyle.LevelTwo;
            else if (style == "LevelThree") return FontStyle.LevelThree;
            else if (style == "LevelFour") return FontStyle.LevelFour;
            else if (style == "LevelFive") return FontStyle.LevelFive;
            else if (style == "LevelSix") return FontStyle.LevelSix;
            else if (style == "LevelSeven") return FontStyle.LevelSeven;
            else if (style == "LevelEight") return FontStyle.LevelEight;
            else if (style == "LevelNine") return FontStyle.LevelNine;
            else if (style == "LevelTen") return FontStyle.LevelTen;
            else if (style == "LevelEleven") return FontStyle.LevelEleven;
            else if (style == "LevelTwelve") return FontStyle.LevelTwelve;
            else if (style == "NextLevel") return FontStyle.NextLevel;
            else if (style == "MainMenu") return FontStyle.MainMenu;
            else if (style == "TryAgain") return FontStyle.TryAgain;
            else if (style == "Resume") return FontStyle.Resume;
            else if (style == "Restart") return FontStyle.Restart;
            else if (style == "SmallOptions") return FontStyle.SmallOptions;
            else if (style == "Star") return FontStyle.Star;
            else if (style == "Invisible") return FontStyle.Invisible;
            else if (style == "Purchase") return FontStyle.Purchase;
            else if (style == "Exit") return FontStyle.exit;

            // Any name that matches nothing, null included, falls back to StartGame instead of
            // failing.
            return FontStyle.StartGame;
        }

        // Load graphics content called during initialization
        public static void Init(Game1 game)
        {
            // A null game skips all loading and leaves batch and font as they were.
            if (game != null)
            {
                // Get graphics device
                IGraphicsDeviceService graphicsService = (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));

                // Create spritebatch
                if (batch == null)
                    batch = new SpriteBatch(graphicsService.GraphicsDevice);

                // The SpriteFont is reloaded on every call, while the batch is created only the
                // first time.
                font = game.Content.Load<SpriteFont>("fonts\\GameFont");
            }
        }

        // Release graphics content called during shutdown
        public static void Dispose()
        {
            if (batch != null)
            {
                // Only the batch is released; setting it to null lets a later Init create a fresh
                // one.
                batch.Dispose();
                batch = null;
            }
        }

        public static void Begin()
        {
            // Sorting by texture groups the sprites from the same strip; every Begin needs a
            // matching End before the batch can be begun again.
            batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Texture, SaveStateMode.None);
        }

        public static void End()
        {
            // Submits everything queued since Begin.
            batch.End();
        }

        public static void Draw(FontStyle fontStyle, int x, int y, int number, Vector4 color)
        {
            // The number is passed on as its ToString text, so the style's Characters must include
            // every character that text can contain.
            Draw(fontStyle, x, y, number.ToString(), color);
        }

        public static void Draw(FontStyle fontStyle, int x, int y, int number)
        {
            // Without a color, drawing uses opaque white, which leaves the strip's own colors
            // unchanged.
            Draw(fontStyle, x, y, number.ToString(), new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
        }

        public static void Draw(FontStyle fontStyle, int x, int y, string digits)
        {
            Draw(fontStyle, x, y, digits, new Vector4(1.0f, 1.0f, 1.0f, 1.0f));
        }

        /// <summary>
        /// Draws one glyph per character from left to right starting at x, scaling position and
        /// size by the screen ratios; it must run between Begin and End.
        /// </summary>
        public static void Draw(FontStyle fontStyle, int x, int y, string digits, Vector4 color)
        {
            // The pen position stays in unscaled layout units and is scaled only when each
            // destination rectangle is built.
            float startX = x;
            // The enum's integer value is the table index, so the table order must follow
            // FontStyle's numbering.
            FontInfo fi = _fontInfo[(int)fontStyle];
            for (int i = 0; i < digits.Length; i++)
            {
                // Find the location of the character defined by characters.Characters
                if (digits[i] != ' ')
                {
                    // Slot number of the character within the strip; for example, '7' in the
                    // in-game score strip is slot 7, which gives source X = 7 * 60 + 0 = 420.
                    int charIndex = fi.Characters.IndexOf(digits[i]);
                    // The strip texture is fetched through Game1.ContentManager for every glyph.
                    // The source rectangle cuts CharacterWidth by CharacterHeight from the top of
                    // that slot.
                    batch.Draw(Game1.ContentManager.Load<Texture2D>("content\\" + fi.Filename),
                               new Rectangle((int)(startX * Game1.SCREEN_X_RATIO), (int)(y * Game1.SCREEN_Y_RATIO),
                               (int)(fi.CharacterWidth * Game1.SCREEN_X_RATIO), (int)(fi.CharacterHeight * Game1.SCREEN_Y_RATIO)),
                               new Rectangle(charIndex * fi.CharacterSpacing + fi.StartOffset, 0, fi.CharacterWidth, fi.CharacterHeight),
                               new Color(color));
                }

                // Spaces are not drawn but still move the pen a full width. Commas and colons move
                // it half the width using integer division, for example 18 / 2 = 9 for the large
                // weapon font, so the next digit sits closer.
                startX += (digits[i] == ',') || (digits[i] == ':') ? fi.CharacterWidth / 2 : fi.CharacterWidth;
            }
        }

        /// <summary>
        /// Draws SpriteFont text at unscaled coordinates inside its own Begin/End pair, so it must
        /// not be called while Begin is still open.
        /// </summary>
        public static void Draw(int x, int y, string chars, Color color)
        {
            Begin();
            batch.DrawString(font, chars, new Vector2(x, y), color);
            End();
        }
    }
}
