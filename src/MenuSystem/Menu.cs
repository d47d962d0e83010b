/*
 * Loads a menu screen from an XML file and runs it each frame. The constructor turns each child
 * element into an item, split between a navigable list and a display-only list. update advances a
 * shared fade timer, then either waits for Start and sign-in or moves the highlight with
 * controller one's left stick and updates only the highlighted item. Draw renders the background
 * and items dimmed by the fade. Init must run first to create the SpriteBatch all menus share, and
 * loadNextMenu uses static fade state set by the latest constructed menu.
 */
using System;
using System.Collections.Generic;
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Xml;

namespace SpaceTaxi.MenuSystem {
    class Menu {
        /// <summary>
        /// Navigable items in XML order; activeItem_ indexes this list, and only its entries ever
        /// get update calls.
        /// </summary>
        private List<MenuItem> menuItems_;
        /// <summary>
        /// Display-only items such as star ratings and Text entries; they are drawn after
        /// menuItems_ but never selected or updated.
        /// </summary>
        private List<MenuItem> unselectableMenuItems_;
        private int activeItem_;
        private string lastMenu_;

        private Texture2D background_;

        private SoundEffect menuMoveSound_;
        private SoundEffectInstance menuMoveSoundInstance_;

        private static SpriteBatch batch;

        private const int MENU_BACKGROUND_WIDTH = 1920;
        private const int MENU_BACKGROUND_HEIGHT = 1080;
        private const int STAR_BUFFER = 200;
        private const int STAR_HEIGHT = 100;
        private const int STAR_WIDTH = 50;

        /// <summary>
        /// Fade length in update calls: fadeTime_ counts down from this, and Draw divides by it to
        /// get brightness.
        /// </summary>
        private const float FADE_TIME = 64;
        /// <summary>
        /// Static, so a fade started by loadNextMenu or by a new menu's fade-in carries across Menu
        /// instances.
        /// </summary>
        private static float fadeTime_ = 0;
        /// <summary>
        /// Set by a Start element; while true, update waits for a Start press instead of running
        /// stick navigation.
        /// </summary>
        private bool startMode_ = false;
        /// <summary>
        /// Number of updates that a stick move locks out further moves, unless the stick first
        /// returns exactly to zero.
        /// </summary>
        private const int BUTTON_COOLDOWN_LENGTH = 30;
        private int buttonCooldown_ = 0;
        /// <summary>
        /// Latched once any pad presses Start, so later updates keep checking whether the chosen
        /// player has signed in.
        /// </summary>
        private bool startPressed = false;

        /// <summary>
        /// Whether leaving through loadNextMenu fades out; because it is static, the value from the
        /// most recently constructed menu applies.
        /// </summary>
        private static bool fadeOut_;
        private static bool fadingOut_ = false;
        /// <summary>
        /// Menu path loaded after a fade-out completes or after sign-in in start mode; both uses
        /// share this field.
        /// </summary>
        private static string nextMenu_;

        public delegate void MeterCallback(int setting);

        private bool vertical_;
        public bool Vertical {
            get { return vertical_; }
            set { vertical_ = value; }
        }
        /// <summary>
        /// Reads the file, taking the background texture name from the first attribute of the Menu
        /// element, so attribute order matters. fadeIn and fadeOut must be present and parse as
        /// booleans, and every child needs a type attribute. Children with an unknown type add
        /// nothing.
        /// </summary>
        public Menu(String name) {
            vertical_ = true;
            activeItem_ = 0;
            XmlDocument doc = new XmlDocument();
            doc.Load(name);
            XmlNodeList menus = doc.GetElementsByTagName("Menu");
            // Only the first Menu element is used; any later ones in the file are ignored.
            XmlNode menu = menus[0];
            String bgTex = menu.Attributes[0].Value;
            background_ = Game1.ContentManager.Load<Texture2D>("content\\" + bgTex);

            menuMoveSound_ = Game1.ContentManager.Load<SoundEffect>("Content\\SoundEffects\\menuMove");
            menuMoveSoundInstance_ = menuMoveSound_.CreateInstance();
            menuMoveSoundInstance_.IsLooped = false;

            bool fadeIn = Boolean.Parse(menu.Attributes["fadeIn"].Value);
            // Fade-in restarts the shared timer at FADE_TIME; without it the timer keeps whatever
            // value it already had.
            if (fadeIn) {
                fadeTime_ = FADE_TIME;
            }

            fadeOut_ = Boolean.Parse(menu.Attributes["fadeOut"].Value);

            menuItems_ = new List<MenuItem>();
            unselectableMenuItems_ = new List<MenuItem>();
            XmlNodeList items = menu.ChildNodes;
            for (int i = 0; i < items.Count; ++i) {
                XmlNode item = items[i];
                String type = item.Attributes["type"].Value;

                if (type == "Button") {
                    Button.ACTION action = Button.getAction(item.Attributes["action"].Value);
                    Button button;
                    // CONTINUE buttons read var as a level number and are disabled past
                    // levelsCompleted; other buttons keep var as a string argument.
                    if (action == Button.ACTION.CONTINUE) {
                        button = new Button(Font.getFontStyle(item.InnerText),
                            new Vector3(int.Parse(item.Attributes["posX"].Value), int.Parse(item.Attributes["posY"].Value), 0),
                            action, int.Parse(item.Attributes["var"].Value), Game1.playerProfile.levelsCompleted);
                        menuItems_.Add(button);
                    } else {
                        button = new Button(Font.getFontStyle(item.InnerText),
                            new Vector3(int.Parse(item.Attributes["posX"].Value), int.Parse(item.Attributes["posY"].Value), 0),
                            action, item.Attributes["var"].Value);
                        menuItems_.Add(button);
                    }

                    // When level is true and the level is completed (Level below levelsCompleted),
                    // one star is drawn followed by starRating more, 50 pixels apart, starting 200
                    // pixels right of the button. For a button at X 100 with rating 2, the stars
                    // land at 300, 350 and 400, all at (Y + 40) scaled by SCREEN_Y_RATIO.
                    if (item.Attributes["level"] != null && Boolean.Parse(item.Attributes["level"].Value)) {
                        if (button.Level < Game1.playerProfile.levelsCompleted) {
                            // The rating comes from the time stored for this level in the player
                            // profile.
                            int starRating = Game.getStarRating(button.Level,Game1.playerProfile.times[button.Level]);
                            int starBuffer = (int)button.Pos.X + STAR_BUFFER;
                            Text star = new Text(Font.getFontStyle("Star"),
                                new Vector3(starBuffer, (button.Pos.Y+40) * Game1.SCREEN_Y_RATIO,0));
                            unselectableMenuItems_.Add(star);
                            starBuffer += STAR_WIDTH;

                            for(int j=0; j<starRating; j++)
                            {
                                star = new Text(Font.getFontStyle("Star"),
                                    new Vector3(starBuffer+j*STAR_WIDTH, (button.Pos.Y+40) * Game1.SCREEN_Y_RATIO, 0));
                                unselectableMenuItems_.Add(star);
                            }
                        }
                    }
                } else if (type == "Splash") {
                    // A Splash stays in menuItems_, and when it is the first item it turns off
                    // stick navigation in update.
                    menuItems_.Add(new Splash(int.Parse(item.Attributes["time"].Value), item.Attributes["nextMenu"].Value));
                } else if(type == "Text") {
                    unselectableMenuItems_.Add(new Text(Font.getFontStyle(item.InnerText),
                        new Vector3(int.Parse(item.Attributes["posX"].Value), int.Parse(item.Attributes["posY"].Value), 0)));
                } else if(type == "Start") {
                    // A Start element puts the menu into start mode; var names the menu shown once
                    // a signed-in player presses Start.
                    startMode_ = true;
                    nextMenu_ = item.Attributes["var"].Value;
                } else if (type == "BlockMeter") {
                    Texture2D label = Game1.ContentManager.Load<Texture2D>(item.Attributes["label"].Value);
                    Texture2D blockOn = Game1.ContentManager.Load<Texture2D>(item.Attributes["activeBlock"].Value);
                    Texture2D blockOff = Game1.ContentManager.Load<Texture2D>(item.Attributes["inactiveBlock"].Value);
                    BlockMeter meter = new BlockMeter(int.Parse(item.Attributes["capacity"].Value), blockOn, blockOff,
                        label, new Vector2(int.Parse(item.Attributes["posX"].Value),
                            int.Parse(item.Attributes["posY"].Value)),
                        new Vector2(int.Parse(item.Attributes["meterX"].Value),
                            int.Parse(item.Attributes["meterY"].Value)));
                    // Only var "volume" wires the meter to Game1.setVolume. The setting starts at
                    // volume times 4, so 0.5 gives 2.
                    if (item.Attributes["var"].Value == "volume") {
                        MeterCallback callback = new MeterCallback(Game1.setVolume);
                        meter.setCallback(callback);
                        meter.CurrentSetting = (int)(Game1.volume * 4);
                    }
                    menuItems_.Add(meter);
                } else if (type == "OnOffSwitch") {
                    Texture2D label = Game1.ContentManager.Load<Texture2D>(item.Attributes["label"].Value);
                    Texture2D on = Game1.ContentManager.Load<Texture2D>(item.Attributes["onTexture"].Value);
                    Texture2D off = Game1.ContentManager.Load<Texture2D>(item.Attributes["offTexture"].Value);
                    OnOffSwitch switchy = new OnOffSwitch(label, on, off,
                        new Vector2(int.Parse(item.Attributes["posX"].Value),
                            int.Parse(item.Attributes["posY"].Value)),
                        new Vector2(int.Parse(item.Attributes["onX"].Value),
                            int.Parse(item.Attributes["onY"].Value)),
                        new Vector2(int.Parse(item.Attributes["offX"].Value),
                            int.Parse(item.Attributes["offY"].Value)));
                    // Only var "vibration" wires the switch to Game1.setVibration, and the switch
                    // starts from the current flag.
                    if (item.Attributes["var"].Value == "vibration") {
                        MeterCallback callback = new MeterCallback(Game1.setVibration);
                        switchy.setCallback(callback);
                        switchy.IsOn = Game1.vibration;
                    }
                    menuItems_.Add(switchy);
                }
            }
        }

        /// <summary>
        /// Creates the shared SpriteBatch once and initialises the meter and switch classes; a null
        /// game does nothing. It must run before Draw, which uses batch directly.
        /// </summary>
        public static void Init( Game1 game ) {
            if ( game != null ) {

                IGraphicsDeviceService graphicsDeviceService =
                    (IGraphicsDeviceService)game.Services.GetService(typeof(IGraphicsDeviceService));


                BlockMeter.Init(game);
                OnOffSwitch.Init(game);

                if (batch == null)
                    batch = new SpriteBatch(graphicsDeviceService.GraphicsDevice);
            }
        }

        /// <summary>
        /// Without fade-out the menu changes at once. Otherwise this starts the shared timer and
        /// records the target, and update switches menus when the timer reaches zero.
        /// </summary>
        public static void loadNextMenu(string menu)
        {
            if (!fadeOut_)
            {
                StateMachine.newMenu(menu);
            }
            else
            {
                fadeTime_ = FADE_TIME;
                fadingOut_ = true;
                nextMenu_ = menu;
            }
        }

        /// <summary>
        /// Releases the shared batch and clears it, so a later Init builds a new one.
        /// </summary>
        public static void Dispose() {
            if (batch != null) {
                batch.Dispose();
                batch = null;
            }
        }

        /// <summary>
        /// During a fade-out the timer counts down and input is ignored; once the timer reaches
        /// zero, the pending menu loads on the following update. During a fade-in the countdown
        /// runs alongside normal input.
        /// </summary>
        public void update() {
            if (fadeTime_ > 0) {
                fadeTime_--;
                if (fadingOut_) return;
            } else {
                if (fadingOut_)
                {
                    fadingOut_ = false;
                    StateMachine.newMenu(nextMenu_);
                }
            }

            if (startMode_) {
                // Polls all four pads in order. The first pad pressing Start becomes controller
                // one, and the break stops the scan, so later pads are ignored in that update.
                for (PlayerIndex index = PlayerIndex.One;
                        index <= PlayerIndex.Four; ++index) {
                    GamePadState pad = GamePad.GetState(index);
                    if (pad.Buttons.Start == ButtonState.Pressed) {
                        startPressed = true;
                        Game1.setControllerOne(index);
                        try {
                            // Looks up the gamer signed in on the pressing pad. A signed-in player
                            // ends start mode, sets Game1.selectDevice and opens nextMenu_.
                            SignedInGamer gamer = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[index];
                            if (gamer != null) {
                                startMode_ = false;
                                Game1.selectDevice = true;
                                StateMachine.newMenu(nextMenu_);
                            } else if(!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible) {
                                // If not visible then it's free to show sign-in options
                                Microsoft.Xna.Framework.GamerServices.Guide.ShowSignIn(1, false);
                            }
                        } catch (Exception) {
                            // We're not on xbox
                        }
                        break;
                    } else if (startPressed) {
                        // Runs for pads that are not pressing Start once startPressed is set, and
                        // checks whether Game1.playerIndex has signed in since then. As above, the
                        // exception thrown without gamer services is ignored.
                        try {
                            SignedInGamer gamer = Microsoft.Xna.Framework.GamerServices.Gamer.SignedInGamers[Game1.playerIndex];
                            if (gamer != null) {
                                startMode_ = false;
                                Game1.selectDevice = true;
                                StateMachine.newMenu(nextMenu_);
                            }
                        } catch (Exception) {
                        }
                    }
                }
            } else {
                // Stick navigation needs at least one item and is off when the first item is a
                // Splash.
                if (menuItems_.Count > 0 && !(menuItems_[0] is Splash)) {
                    if (buttonCooldown_ == 0) {
                        if (vertical_) {
                            // Pushing the stick past -0.25 on Y steps to the next index, wrapping
                            // from the last item to 0. If the target is a disabled Button, the
                            // move is refused rather than skipped past, so the highlight and
                            // cooldown stay as they are.
                            if (Game1.Controller1.leftStick().Y < -0.25f) {

                                bool moveUp = true;

                                int newItem = activeItem_ + 1;
                                if (newItem == menuItems_.Count) {
                                    newItem = 0;
                                }
                                if (menuItems_[newItem] is Button) {
                                    Button btn = (Button)menuItems_[newItem];
                                    if (btn.Disabled) {
                                        moveUp = false;
                                    }
                                }

                                if (moveUp)
                                {
                                    menuItems_[activeItem_].Active = false;
                                    activeItem_ = newItem;
                                    // The move sound plays at 80 percent of the game volume, so a
                                    // volume of 0.5 gives 0.4.
                                    menuMoveSoundInstance_.Volume = Game1.volume * 0.8f;
                                    menuMoveSoundInstance_.Play();

                                    buttonCooldown_ += BUTTON_COOLDOWN_LENGTH;
                                }
                            } else if (Game1.Controller1.leftStick().Y > 0.25f) {
                                bool moveDown = true;

                                int newItem = activeItem_ - 1;
                                if (newItem == -1) {
                                    newItem = menuItems_.Count - 1;
                                }

                                if (menuItems_[newItem] is Button) {
                                    Button btn = (Button)menuItems_[newItem];
                                    if (btn.Disabled) {
                                        moveDown = false;
                                    }
                                }

                                if (moveDown)
                                {
                                    menuItems_[activeItem_].Active = false;
                                    activeItem_ = newItem;
                                    buttonCooldown_ += BUTTON_COOLDOWN_LENGTH;
                                    menuMoveSoundInstance_.Volume = Game1.volume * 0.8f;
                                    menuMoveSoundInstance_.Play();
                                }
                            }
                        } else {
                            // Horizontal menus use the X axis instead: right advances and left
                            // goes back, with the same wrapping and disabled check.
                            if (Game1.Controller1.leftStick().X > 0.25f) {
                                bool moveRight = true;

                                int newItem = activeItem_ + 1;
                                if (newItem == menuItems_.Count) {
                                    newItem = 0;
                                }
                                if (menuItems_[newItem] is Button) {
                                    Button btn = (Button)menuItems_[newItem];
                                    if (btn.Disabled) {
                                        moveRight = false;
                                    }
                                }

                                if (moveRight)
                                {
                                    menuItems_[activeItem_].Active = false;
                                    activeItem_ = newItem;
                                    buttonCooldown_ += BUTTON_COOLDOWN_LENGTH;
                                    menuMoveSoundInstance_.Volume = Game1.volume * 0.8f;
                                    menuMoveSoundInstance_.Play();
                                }
                            } else if (Game1.Controller1.leftStick().X < -0.25f) {
                                bool moveLeft = true;

                                int newItem = activeItem_ - 1;
                                if (newItem == -1) {
                                    newItem = menuItems_.Count - 1;
                                }

                                if (menuItems_[newItem] is Button) {
                                    Button btn = (Button)menuItems_[newItem];
                                    if (btn.Disabled) {
                                        moveLeft = false;
                                    }
                                }

                                if (moveLeft)
                                {
                                    menuItems_[activeItem_].Active = false;
                                    activeItem_ = newItem;
                                    buttonCooldown_ += BUTTON_COOLDOWN_LENGTH;
                                    menuMoveSoundInstance_.Volume = Game1.volume * 0.8f;
                                    menuMoveSoundInstance_.Play();
                                }
                            }
                        }
                    } else {
                        // While the cooldown runs it drops by one per update. Returning the active
                        // axis to exactly zero clears it, so a fresh push moves at once, while a
                        // held stick repeats a move roughly every BUTTON_COOLDOWN_LENGTH updates.
                        buttonCooldown_--;
                        if (vertical_ && Game1.Controller1.leftStick().Y == 0) {
                            buttonCooldown_ = 0;
                        } else if (!vertical_ && Game1.Controller1.leftStick().X == 0) {
                            buttonCooldown_ = 0;
                        }
                    }
                }
                // Active is set again every update on the current item, because a move only clears
                // the old one. Only that item is then updated, so one A press reaches just one
                // Button.
                if (menuItems_.Count > 0) { 
                    // Update menu items
                    menuItems_[activeItem_].Active = true;
                    if (menuItems_[activeItem_] is Button) {
                        Button b = (Button)menuItems_[activeItem_];
                        b.update();
                    } else if (menuItems_[activeItem_] is Splash) {
                        Splash s = (Splash)menuItems_[activeItem_];
                        s.update();
                    } else if (menuItems_[activeItem_] is BlockMeter) {
                        BlockMeter bm = (BlockMeter)menuItems_[activeItem_];
                        bm.update();
                    } else if (menuItems_[activeItem_] is OnOffSwitch) {
                        OnOffSwitch oos = (OnOffSwitch)menuItems_[activeItem_];
                        oos.update();
                    }
                }
            }
        }

        public void Draw() {
            // f is the fraction of the fade left. During fade-out it falls from 1 to 0 with the
            // timer; otherwise it is 1 minus that fraction, so a fade-in rises to 1 and an idle
            // timer gives 1. At fadeTime_ 48, f is 0.75 when fading out and 0.25 otherwise.
            float f = fadeTime_ / FADE_TIME;
            if (!fadingOut_) {
                f = 1 - f;
            }
            Color fade = new Color(f, f, f, 1);
            // Draw Background
            batch.Begin(SpriteBlendMode.AlphaBlend,
                        SpriteSortMode.FrontToBack,
                        SaveStateMode.None);
            // Takes the top-left 1920 by 1080 region of the background, stretches it to the screen
            // size and tints it with the fade colour.
            batch.Draw(background_, new Rectangle(0, 0, Game1.SCREEN_WIDTH, Game1.SCREEN_HEIGHT), 
                                        new Rectangle(0, 0, MENU_BACKGROUND_WIDTH, MENU_BACKGROUND_HEIGHT), fade);
            batch.End();
            // Draw menu items
            for (int i = 0; i < menuItems_.Count; i++) {
                // Buttons get f as their darkness; Splash items match no branch and are not drawn
                // here.
                if (menuItems_[i] is Button) {
                    Button item = (Button)menuItems_[i];
                    item.draw(f);
                } else if (menuItems_[i] is Text) {
                    Text item = (Text)menuItems_[i];
                    item.draw();
                } else if (menuItems_[i] is BlockMeter) {
                    BlockMeter item = (BlockMeter)menuItems_[i];
                    item.draw();
                } else if (menuItems_[i] is OnOffSwitch) {
                    OnOffSwitch item = (OnOffSwitch)menuItems_[i];
                    item.draw();
                }
            }

            // Display-only items are drawn after the navigable ones, using the same type dispatch.
            for (int i = 0; i < unselectableMenuItems_.Count; i++) {
                if (unselectableMenuItems_[i] is Button) {
                    Button item = (Button)unselectableMenuItems_[i];
                    item.draw(f);
                } else if (unselectableMenuItems_[i] is Text) {
                    Text item = (Text)unselectableMenuItems_[i];
                    item.draw();
                } else if (unselectableMenuItems_[i] is BlockMeter) {
                    BlockMeter item = (BlockMeter)unselectableMenuItems_[i];
                    item.draw();
                } else if (unselectableMenuItems_[i] is OnOffSwitch) {
                    OnOffSwitch item = (OnOffSwitch)unselectableMenuItems_[i];
                    item.draw();
                }
            }
        }
    }
}
