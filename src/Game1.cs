/*
 * Runs an XNA game loop around a state machine, and holds the shared camera, controller, audio,
 * screen-size and player-profile state that the rest of the program reads through static members.
 * The constructor registers gamer services, four particle systems and a bloom component.
 * Initialize sizes the back buffer to the display, rescales the safe-zone margins, loads the
 * lighting and sprite effects and builds the camera matrices. Each Update pauses or resumes music
 * around the Guide, tracks the storage device through an asynchronous selector, loads the
 * signed-in player's profile once, polls controllers and then updates the state machine. Draw
 * pushes the camera into both effects before the scene, the components and the HUD are drawn.
 * Profiles are saved per gamertag as a completed-level count followed by one best time per level,
 * each a 4-byte integer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using SpaceTaxi.MenuSystem;
using Squared.Bloom;

namespace SpaceTaxi
{
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Class Variables 
        /// <summary>
        /// Initialize adds one light here, and Draw passes the whole list to the state machine for
        /// both the scene and the HUD.
        /// </summary>
        public static List<PointLight> pointLights_ = new List<PointLight>();
        /// <summary>
        /// The Z component is the camera's distance from the level plane; setCameraPosition and
        /// setZoom replace it with zoom_, while moveCamera keeps it.
        /// </summary>
        public static Vector3 cameraPosition = new Vector3(0, 0, 700);
        public static Vector3 cameraLookAt = new Vector3(0, 0, 0);

        /// <summary>
        /// Cleared by loadPlayer only when a save file exists for the signed-in gamertag.
        /// </summary>
        public static bool newPlayer = true;
        private static ContentManager contentManager;
        /// <summary>
        /// setVolume sets this to the menu level divided by 4, so a level of 4 gives 1.0.
        /// </summary>
        public static float volume = 1;
        public static bool vibration = true;
        /// <summary>
        /// Both margins are given in 1920-wide pixels until Initialize rescales them to the real
        /// display width; for example, 60 becomes 40 at a width of 1280.
        /// </summary>
        public static int SAFE_ZONE = 60;
        public static int SAFE_ZONE_HORIZONTAL = 30;

        //----------------------------------------
        public static float SCREEN_X_RATIO = 0;
        /// <summary>
        /// Both ratios stay 0 until Initialize divides the display size by the 1920x1080 reference
        /// size.
        /// </summary>
        public static float SCREEN_Y_RATIO = 0;
        public static SignedInGamer player;
        /// <summary>
        /// Initialize overwrites these with the display mode's size before anything else reads
        /// them.
        /// </summary>
        public static int SCREEN_WIDTH = 1300;
        public static int SCREEN_HEIGHT = 600;
        public const int DEFAULT_WIDTH = 1920;
        public const int DEFAULT_HEIGHT = 1080;
        public const float LEVEL_SCALE = 100;

        public static GraphicsDeviceManager graphics;
        public SpriteBatch spriteBatch;

        /// <summary>
        /// Created in LoadContent, so Update and Draw depend on LoadContent having run first.
        /// </summary>
        private StateMachine stateMachine;

        private List<PointLight> lightList = new List<PointLight>();
        private int maxLights;

        //Particle system stuff
        private const float ZOOM_SCALE = 2;
        /// <summary>
        /// setZoom never lets the camera distance fall below this value.
        /// </summary>
        private const float MIN_ZOOM = 300;
        /// <summary>
        /// The constructor adds each system to Components, so the framework updates and draws them
        /// inside base.Update and base.Draw.
        /// </summary>
        public static ParticleSystem explosion;
        public static ParticleSystem smoke;
        public static ParticleSystem smoke2;
        public static ParticleSystem sparkles;   //For starting animations
        /// <summary>
        /// This is the fraction of the remaining camera-to-target gap that each moveCamera call
        /// covers.
        /// </summary>
        private const float DISTANCE_MOVE_FACTOR = 0.075f;
        public const int MAX_SPARKLES = 100;
        /// <summary>
        /// The fixed time step in milliseconds, which gives about 38 updates per second.
        /// </summary>
        public const int FRAME_TIME = 26;
        //Lighting variables
        public static Effect lightEffect;
        /// <summary>
        /// Fetched once in Initialize and set again on every Draw.
        /// </summary>
        public static EffectParameter viewParameter;
        public static EffectParameter projectionParameter;
        public static EffectParameter cameraPositionParameter;

        //Similar to above, but for text
        public static Effect spriteEffect;
        /// <summary>
        /// These mirror the lighting parameters so that text and sprites use the same camera.
        /// </summary>
        private EffectParameter spriteViewParameter;
        private EffectParameter spriteProjectionParameter;
        private EffectParameter spriteCameraPositionParameter;
        #endregion


        //===================================================CONTROLLER STUFF=============================================
        private static GamePadState playerOneController_;
        /// <summary>
        /// controller1_ stays null until setControllerOne runs, and Update does no controller
        /// polling or device prompting until then.
        /// </summary>
        private static Controller controller1_;
        private static Controller controller2_;
        /// <summary>
        /// Selects both the gamepad for controller one and the signed-in gamer whose profile is
        /// loaded and saved.
        /// </summary>
        public static PlayerIndex playerIndex;
        public static Controller Controller1 { get { return controller1_; } set { controller1_ = value; } }
        public static Controller Controller2 { get { return controller2_; } set { controller2_ = value; } }

        //===================================================BLOOM STUFF=================================================

        private BloomComponent bloom;
        private int bloomSettingsIndex = 0;

        //===================================================PLAYER STATS============================================
        public static Profile playerProfile;

        /// <summary>
        /// saveProfile writes times[0] through times[levelsCompleted - 1], so times must hold at
        /// least levelsCompleted entries.
        /// </summary>
        public struct Profile
        {
            public int levelsCompleted;
            public List<int> times;
        };

        //===================================================TIMER STUFF==============================================
        float time = 0;
        /// <summary>
        /// time holds the longest gap between updates in real milliseconds within the current
        /// window of 100 updates, and lastTime is the real time of the previous update.
        /// </summary>
        float lastTime = 0;
        int ticks = 0;

        #region Constructor

        /// <summary>
        /// zoom_ starts at 400 even though cameraPosition starts at Z 700, and it only takes effect
        /// when a camera method rebuilds the position.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            zoom_ = 400;

            playerProfile.levelsCompleted = 0;
            playerProfile.times = new List<int>();

            // Guide and Gamer.SignedInGamers, which Update uses on every frame, depend on this
            // component.
            Components.Add(new GamerServicesComponent(this));
            
            //Load the particle systems
            explosion = new ExplosionParticleSystem(this, 1, "Sprites\\explosion");
            Components.Add(explosion);
            smoke = new ExplosionSmokeParticleSystem(this, 3, "Sprites\\smoke");
            Components.Add(smoke);
            smoke2 = new ExplosionStarParticleSystem(this, 3, "fonts\\star_button");
            Components.Add(smoke2);
            sparkles = new StarParticleSystem(this, MAX_SPARKLES, "fonts\\star_button2");
            Components.Add(sparkles);
            //Load bloom
            bloom = new BloomComponent(this);
            // Components update and draw in the order they were added, so bloom comes after the
            // particle systems.
            Components.Add(bloom);
        }
        #endregion

        #region CAMERA
        public static Matrix cameraProjectionMatrix;
        Matrix cameraOrthoMatrix;
        public static Matrix cameraViewMatrix;
        
        private static float zoom_;   //Keep a local copy because we need to zoom in and out for different situations

        //===================================================CAMERA METHODS==========================================
        private bool requestSave = false;

        /// <summary>
        /// Places the camera directly in front of pos at the current zoom distance and aims it
        /// straight down -Z, so the view has no tilt.
        /// </summary>
        public static void setCameraPosition(Vector2 pos)
        {
            cameraPosition = new Vector3(pos.X, pos.Y, zoom_);
            cameraLookAt = new Vector3(pos.X, pos.Y, 0);

            cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookAt, Vector3.Up);
        }

        /// <summary>
        /// Eases the camera toward pos. Because the normalized direction times the distance equals
        /// pos - cameraPosition, each call moves 7.5% of the remaining offset. For example, with
        /// the camera at X 0 and pos at X 100 the camera moves to 7.5, and on the next call it
        /// moves 6.9375 further.
        /// </summary>
        public static void moveCamera(Vector3 pos, float minLevelX, float maxLevelX, float minLevelY, float maxLevelY)
        {
            // Matching Z here removes any Z component from the direction, so the move never
            // changes the zoom.
            pos.Z = cameraPosition.Z;   //Don't want Z to change

            //This isn't incredibly super useful right now...
            Vector3 direction = pos - cameraPosition;
            float distance = direction.Length();
            // A zero-length vector is left as it is, because normalizing it would divide by zero.
            if (distance != 0)
                direction.Normalize();

            Vector3 origCamPos = cameraPosition;

            //We fly towards player faster the farther away we are
            cameraPosition += direction * (distance * DISTANCE_MOVE_FACTOR);

            //Keep camera within levelbounds
            if (cameraPosition.X < minLevelX)
            {
                // Clamping after the step means that a target outside the level bounds stops the
                // camera at the edge. Each axis is clamped on its own, and if a minimum exceeds
                // its maximum the minimum wins.
                cameraPosition.X = minLevelX;
            }
            else if (cameraPosition.X > maxLevelX)
            {
                cameraPosition.X = maxLevelX;
            }
            if (cameraPosition.Y < minLevelY)
            {
                cameraPosition.Y = minLevelY;
            }
            else if (cameraPosition.Y > maxLevelY)
            {
                cameraPosition.Y = maxLevelY;
            }
            // The look-at point follows the camera across the plane, so the view always points
            // straight down -Z.
            cameraLookAt = cameraPosition;
            cameraLookAt.Z = 0;

            cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookAt, Vector3.Up);
        }

        /// <summary>
        /// The distance is doubled and then floored. For example, 100 gives 200 and then rises to
        /// 300, while 250 gives 500.
        /// </summary>
        public static void setZoom(float distance)
        {
            zoom_ = distance * ZOOM_SCALE;
            zoom_ = Math.Max(zoom_, MIN_ZOOM);
            cameraPosition = new Vector3(cameraPosition.X, cameraPosition.Y, zoom_);
            cameraLookAt = new Vector3(cameraPosition.X, cameraPosition.Y, 0);

            cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookAt, Vector3.Up);
        }

        /// <summary>
        /// Returns the manager created in LoadContent, which is null before LoadContent and after
        /// UnloadContent.
        /// </summary>
        public static ContentManager ContentManager
        {
            get { return contentManager; }
        }

        /// <summary>
        /// storageDevice_ stays null until the selector yields a device. saveResult holds the
        /// pending selector call, and storageSelect is true while Update waits for it.
        /// </summary>
        private static StorageDevice storageDevice_;
        private static IAsyncResult saveResult;

        static StorageContainer storageContainer;
        public static bool selectDevice = false;
        static bool storageSelect = false;
        static bool saveRequested = false;
        /// <summary>
        /// Set by saveGame when it had no device, so that Update finishes the save once a device is
        /// chosen.
        /// </summary>
        static bool retrySave_ = false;
        #endregion

        //-------------------Initialize--------------------------

        #region Initialize
        protected override void Initialize()
        {
            // The back buffer is sized to the full display mode but stays windowed.
            SCREEN_WIDTH = Game1.graphics.GraphicsDevice.DisplayMode.Width;
            SCREEN_HEIGHT = Game1.graphics.GraphicsDevice.DisplayMode.Height;

            // The multiplication happens before the integer division, so the result is truncated
            // only once.
            SAFE_ZONE = (SAFE_ZONE * Game1.SCREEN_WIDTH) / DEFAULT_WIDTH;
            SAFE_ZONE_HORIZONTAL = (SAFE_ZONE_HORIZONTAL * Game1.SCREEN_WIDTH) / DEFAULT_WIDTH;
            SCREEN_X_RATIO = Game1.SCREEN_WIDTH / (float)DEFAULT_WIDTH;
            SCREEN_Y_RATIO = Game1.SCREEN_HEIGHT / (float)DEFAULT_HEIGHT;

            graphics.PreferredBackBufferWidth = SCREEN_WIDTH;
            graphics.PreferredBackBufferHeight = SCREEN_HEIGHT;
            graphics.IsFullScreen = false;
            graphics.ApplyChanges();

            GraphicsDevice.RenderState.MultiSampleAntiAlias = true;
            GraphicsDevice.PresentationParameters.MultiSampleType = MultiSampleType.None;
            GraphicsDevice.PresentationParameters.MultiSampleQuality = 0;

            IsFixedTimeStep = true;
            // IsFixedTimeStep with a 26 ms target means Update is called at a steady rate rather
            // than once per drawn frame.
            TargetElapsedTime = TimeSpan.FromMilliseconds(FRAME_TIME);

            lightEffect = Content.Load<Effect>("Effect\\Lighting");
            spriteEffect = Content.Load<Effect>("Effect\\SpriteShader");

            viewParameter = lightEffect.Parameters["View"];
            projectionParameter = lightEffect.Parameters["Projection"];
            cameraPositionParameter = lightEffect.Parameters["cameraPosition"];

            spriteViewParameter = spriteEffect.Parameters["View"];
            spriteProjectionParameter = spriteEffect.Parameters["Projection"];
            spriteCameraPositionParameter = spriteEffect.Parameters["cameraPosition"];
            lightEffect.Parameters["ambientLightColor"].SetValue(new Vector4(0.8f, 0.8f, 0.8f, 1));
            pointLights_.Add(new PointLight(3400, 1.0f, new Vector4(1000, 1000, 2500, 0), Color.Wheat));

            cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookAt, Vector3.Up);
            // The aspect ratio is read after ApplyChanges, so it matches the new back buffer. The
            // near plane is 1 and the far plane is 100000.
            cameraProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(
                MathHelper.ToRadians(45),
                graphics.GraphicsDevice.Viewport.AspectRatio,
                1f, 100000);

            cameraOrthoMatrix = Matrix.CreateOrthographic(graphics.GraphicsDevice.Viewport.Width, graphics.GraphicsDevice.Viewport.Height, 1f, 100000);

            // Setup controller one/two
            playerOneController_ = GamePad.GetState(PlayerIndex.One);
            // Controller two is created here because Update updates it whenever controller one
            // exists. playerOneController_ is the earlier state that playerOneAPressEvent compares
            // against.
            controller2_ = new Controller(GamePad.GetState(PlayerIndex.Two), PlayerIndex.Two);

            base.Initialize();
        }

        /// <summary>
        /// Fixes playerIndex for input, profile loading and saving. Creating controller1_ turns on
        /// controller polling and storage prompting in Update.
        /// </summary>
        public static void setControllerOne(PlayerIndex selectedIndex)
        {
            playerIndex = selectedIndex;
            controller1_ = new Controller(GamePad.GetState(selectedIndex), selectedIndex);
        }
        #endregion

        #region Load/UnloadContent
        protected override void LoadContent()
        {
            base.LoadContent();
            // This manager is separate from Content and is exposed through the static
            // ContentManager property. UnloadContent disposes this one, not Content.
            contentManager = new ContentManager(Services);

            // Calls only the base Game.Update with an empty GameTime, so the components get one
            // update without the storage or state logic in this class's Update.
            base.Update(new GameTime());

            spriteBatch = new SpriteBatch(GraphicsDevice);

            // The state machine, fonts and menus all receive this instance here, and the fonts and
            // menus are released again in UnloadContent.
            stateMachine = new StateMachine(this);
            Font.Init(this);
            SpaceTaxi.MenuSystem.Menu.Init(this);

            GraphicalObject.initDefaultTexture(Content.Load<Texture2D>("defaultTexture"));
        }

        protected override void UnloadContent()
        {
            // Clearing the field after disposal keeps a second UnloadContent from disposing the
            // manager twice.
            if (contentManager != null)
            {
                contentManager.Dispose();
                contentManager = null;
            }

            SpaceTaxi.MenuSystem.Menu.Dispose();
            Font.Dispose();
        }
        #endregion

        #region Update and Draw

        /// <summary>
        /// Set before loadPlayer is called, so the profile is read at most once even when both load
        /// paths in Update are reached.
        /// </summary>
        private bool loadedPlayer_ = false;

        protected override void Update(GameTime gameTime)
        {
            // If anything inside this block throws, the rest of the frame is skipped, but
            // base.Update still runs so the components keep updating.
            try
            {
                // While the Guide overlay is open, music pauses and the frame ends after the
                // component update, so state, controllers and storage are frozen.
                if (Guide.IsVisible == true)
                {
                    Game.pauseMusic();
                    StateMachine.pauseMusic();
                    base.Update(gameTime);
                    return;
                }
                else if (StateMachine.CurrState != StateMachine.STATE.PAUSED)   //We don't want to unpause the music if the game is paused
                {
                    // Music is resumed on every frame that the Guide is hidden, unless the state
                    // machine is paused.
                    Game.unPauseMusic();
                    StateMachine.unPauseMusic();
                }

            }
            catch (Exception e)
            {
                base.Update(gameTime);
                return;
            }

            // Re-read every frame, and null when nobody is signed in at playerIndex.
            player = Gamer.SignedInGamers[playerIndex];

            // deviceDisconnected_ holds the previous frame's result, so the warning appears only
            // on the frame the device drops out.
            if (storageDevice_ != null)
            {
                if (!storageDevice_.IsConnected)
                {
                    if(!deviceDisconnected_)
                        StateMachine.showDisconnectWarning();
                }
                deviceDisconnected_ = !storageDevice_.IsConnected;
            }

            //If the player has logged in and has not yet been loaded, then load their player profile.
            if (loadedPlayer_ == false && player != null && storageDevice_ != null && !Guide.IsTrialMode)
            {
                // This first load path needs a device that was already chosen, and it is skipped
                // in trial mode.
                loadedPlayer_ = true;
                loadPlayer();
            }


            //Check if storage device has been selected
            if (storageSelect == true)
            {
                // The selector result is polled each frame rather than waited on, so the loop
                // keeps running while the selector is open.
                if (saveResult.IsCompleted)
                {
                    storageSelect = false;
                    storageDevice_ = Guide.EndShowStorageDeviceSelector(saveResult);
                    // On the retry path the profile is loaded before saving. Without that,
                    // saveGame would truncate an existing file and write the in-memory profile
                    // over it.
                    if (retrySave_)
                    {
                        retrySave_ = false;
                        if (storageDevice_ != null)
                        {
                            StateMachine.removeDeviceWarning();
                            if (!loadedPlayer_)
                            {
                                loadedPlayer_ = true;
                                loadPlayer();
                            }
                            saveGame();
                        }
                    }
                    else if (storageDevice_ == null)
                    {
                        // A selection that yields no device, outside a retry, only shows a
                        // warning.
                        StateMachine.showDeviceWarning();
                    }
                }
            }

            //Update controller states
            if (controller1_ != null)
            {
                // Controller one follows the chosen playerIndex, while controller two is always
                // pad two.
                controller1_.update(GamePad.GetState(playerIndex));
                controller2_.update(GamePad.GetState(PlayerIndex.Two));

                //Prompt the player to select a storage device to save on. 
                if (selectDevice == true && storageSelect == false)
                {
                    if (storageDevice_ == null)
                    {
                        selectStorage();
                        // A selector that failed to open is asked for again on the next update.
                        selectDevice = !storageSelect;
                    }
                }
            
            }
            //Update whatever state we're in!
            stateMachine.update(gameTime);

            //Update cam pos now?
            cameraViewMatrix = Matrix.CreateLookAt(cameraPosition, cameraLookAt, Vector3.Up);

            //Track how quicly we're updating
            if (((float)gameTime.TotalRealTime.TotalMilliseconds - lastTime) > time)
            {
                // Keeps the largest gap seen so far. For example, updates at 1000, 1026 and 1070
                // ms give gaps of 26 and 44, so time ends at 44.
                time = (float)gameTime.TotalRealTime.TotalMilliseconds - lastTime;
            }
            // Every 100 updates the maximum is cleared, so it reflects only the most recent
            // window.
            if (ticks == 100)
            {
                time = 0;
                ticks = 0;
            }
            ticks++;
            lastTime = (float)gameTime.TotalRealTime.TotalMilliseconds;

            base.Update(gameTime);
        }

        /// <summary>
        /// Starts the asynchronous device selector for playerIndex. If the call throws,
        /// storageSelect stays false and nothing is pending.
        /// </summary>
        public static void selectStorage()
        {
            try
            {
                saveResult = Guide.BeginShowStorageDeviceSelector(playerIndex, null, null);
                storageSelect = true;
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Saves only for a signed-in non-guest. With no device it shows a warning, asks Update to
        /// open the selector and marks a retry, and Update then calls this method again after a
        /// device is chosen. With a disconnected device it warns and stops.
        /// </summary>
        public static void saveGame()
        {
            if (Gamer.SignedInGamers[playerIndex] == null || Gamer.SignedInGamers[playerIndex].IsGuest)
            {   //Don't save if the user isn't signed in
                return;
            }
            if (storageDevice_ == null)
            {
                StateMachine.showDeviceWarning();
                selectDevice = true;
                retrySave_ = true;
                return;
            }
            if (!storageDevice_.IsConnected)
            {
                StateMachine.showDisconnectWarning();
                return;
            }
            FileStream file = null;
            try
            {
                // The file name is the gamertag from player, which Update reads from the same
                // playerIndex checked above.
                storageContainer = storageDevice_.OpenContainer("CosmicCab");
                String filename = Path.Combine(storageContainer.Path, player.Gamertag + ".sav");

                //Check if the player's save file exists, and/or delete it
                if (!File.Exists(filename))
                {
                    file = File.Create(filename);
                    saveProfile(ref file);
                    file.Close();
                }
                else
                {
                    // Truncate empties the existing file, so a shorter profile leaves no trailing
                    // bytes from an older save.
                    file = File.Open(filename, FileMode.Truncate);
                    saveProfile(ref file);
                    file.Close();
                }

                storageContainer.Dispose();

            }
            catch (Exception e)
            {
                // A failed write still closes the file and the container, so later opens work.
                if (file != null)
                    file.Close();
                if (storageContainer != null)
                    storageContainer.Dispose();
            }
        }

        /*******
         * Save profile should only be called when file is not null.
         *******/
        private static void saveProfile(ref FileStream file)
        {
            // For example, with levelsCompleted 2 and times [900, 1200] the file holds 12 bytes:
            // 2, 900 and 1200, each in BitConverter's machine byte order.
            file.Write(BitConverter.GetBytes(playerProfile.levelsCompleted), 0, sizeof(int));

            //For each level store the best time. 
            for (int i = 0; i < playerProfile.levelsCompleted; i++)
            {
                file.Write(BitConverter.GetBytes(playerProfile.times[i]), 0, sizeof(int));
            }
        }
        
        /// <summary>
        /// Starts false, so a device that is already disconnected on the first check still triggers
        /// the warning.
        /// </summary>
        private bool deviceDisconnected_ = false;

        /// <summary>
        /// Callers check that storageDevice_ is not null before calling. When no save file exists,
        /// the profile and newPlayer are left unchanged.
        /// </summary>
        private static void loadPlayer()
        {
            if (!storageDevice_.IsConnected)
            {
                StateMachine.showDisconnectWarning();
                return;
            }

            storageContainer = storageDevice_.OpenContainer("CosmicCab");
            String filename = Path.Combine(storageContainer.Path, player.Gamertag + ".sav");

            //Check if the player's save file exists, and stop if not.
            if (!File.Exists(filename))
            {
                storageContainer.Dispose();
                return;
            }

            newPlayer = false;

            //Create a filestream for input:
            FileStream file = File.Open(filename, FileMode.Open);
            //For player info
            Byte[] data = new Byte[sizeof(int)];

            // Levels completed
            file.Read(data, 0, sizeof(int));
            // The count read here decides how many time values follow, which is the same layout
            // that saveProfile writes.
            playerProfile.levelsCompleted = BitConverter.ToInt32(data, 0);
            // A fresh list replaces the old one, so the times from a previous profile cannot
            // accumulate.
            playerProfile.times = new List<int>();

            for (int i = 0; i < playerProfile.levelsCompleted; i++)
            {
                file.Read(data, 0, sizeof(int));
                playerProfile.times.Add(BitConverter.ToInt32(data, 0));
            }
            file.Close();

            storageContainer.Dispose();
        }
        
        protected override void Draw(GameTime gameTime)
        {
            // Both effects get the same camera before the state machine draws. base.Draw then
            // draws the particle and bloom components between the scene and the HUD, so the HUD is
            // drawn after them.
            GraphicsDevice.Clear(Color.Black);

            viewParameter.SetValue(cameraViewMatrix);
            projectionParameter.SetValue(cameraProjectionMatrix);
            cameraPositionParameter.SetValue(cameraPosition);

            spriteViewParameter.SetValue(cameraViewMatrix);
            spriteProjectionParameter.SetValue(cameraProjectionMatrix);
            spriteCameraPositionParameter.SetValue(cameraPosition);

            //Draw whatever state we're in!
            stateMachine.draw(pointLights_, maxLights, GraphicsDevice);

            base.Draw(gameTime);

            stateMachine.drawHUD(pointLights_, maxLights, GraphicsDevice);

        }
        #endregion

        #region Methods

        //Method: Load a graphical object so it's ready to be used.
        public void loadModel(ref GraphicalObject obj, String model, String texture, Vector3 pos, float scale)
        {
            // The object receives the shared lighting effect so it is lit like the rest of the
            // scene.
            obj.setModel(Content.Load<Model>(model));
            obj.lightEffect = lightEffect;
            obj.position = pos;
            obj.scale = scale;
        }
        public Texture2D loadTexture(String name)
        {
            // Content caches assets by name, so repeated loads of the same texture return the same
            // instance.
            return Content.Load<Texture2D>(name);
        }

        //Method:   Returns whether any thumbstick is moved or any direction on the DPad is pressed.
        public static bool isDirectionPressed(GamePadState controller)
        {
            // Any nonzero stick axis counts as pressed, as does any held D-pad direction.
            if (controller.ThumbSticks.Left.X != 0f ||
                controller.ThumbSticks.Left.Y != 0f ||
                controller.ThumbSticks.Right.X != 0f ||
                controller.ThumbSticks.Right.Y != 0f ||
                controller.DPad.Up == ButtonState.Pressed ||
                controller.DPad.Down == ButtonState.Pressed ||
                controller.DPad.Right == ButtonState.Pressed ||
                controller.DPad.Left == ButtonState.Pressed)
                return true;               
            
            return false;
        }

        //Method:   Returns a boolean whether player has successfully pressed the A-button on the controller, to notice that it's a new event, and not that it's pressed.
        public static bool playerOneAPressEvent(GamePadState currentPlayerOne)
        {
            // Counts as a press only when A is down now and was released in the stored
            // playerOneController_ state.
            if (playerOneController_.Buttons.A == ButtonState.Released && currentPlayerOne.Buttons.A == ButtonState.Pressed)
            {
                return true;
            }
            return false;
        }

        public static void setVolume(int vol)
        {
            // The integer level is divided as a float, so 2 becomes 0.5, and the value is then
            // passed to both music owners.
            volume = vol / 4.0f;
            Game.setVolume(volume);
            StateMachine.setVolume(volume);
        }

        public static void setVibration(int vib)
        {
            // Any nonzero value turns vibration on.
            if (vib != 0)
            {
                vibration = true;
            }
            else
            {
                vibration = false;
            }
        }

        public void exitGame()
        {
            // Asks the framework to end the game loop, after which UnloadContent runs.
            Exit();
        }

        #endregion
    }
}
