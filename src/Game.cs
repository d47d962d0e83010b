/*
 * Runs one level of the taxi game. The constructor picks the song, the taxi and its start point
 * from the level number and trial mode, then loadLevel reads the level's collision outline, model,
 * customers, drop-off points, gravity markers, refuel points and moving obstacles and registers
 * arrow sprites. update is called each frame: it drives song looping, the camera, the timer,
 * obstacles, the capsule and the taxi, keeps them inside the level rectangle, tests them against
 * the grid cell of wall segments they are in, and handles pickups, deliveries, refuelling, winning
 * and losing. draw and drawHUD render the scene and the remaining seconds, and unloadLevel
 * releases sprites, sounds and avatar renderers. The capsule, the level bounds, the song
 * instances, yDown and endLevel_ are static and shared by every instance, and construction sets or
 * resets several of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using CustomAvatarAnimation;
namespace SpaceTaxi
{
    /*
     * A game that holds a level
     */
    public class Game
    {
        #region Structures
        /// <summary>
        /// One cell of the collision grid: the wall segments that touch the cell or lie within
        /// BUCKET_COLLISION_EXTENTS of it. A segment that spans several cells is copied into each
        /// of them.
        /// </summary>
        public struct Bucket
        {
            public List<LineSegment> lines;
        }
        /// <summary>
        /// A 2D edge from a to b. For level walls, X comes from the model's X axis and Y from its Z
        /// axis (see loadCollisionLines).
        /// </summary>
        public struct LineSegment
        {
            public Vector2 a;
            public Vector2 b;
        }
        /// <summary>
        /// A waiting passenger at a fixed level position. Because this is a struct stored in a
        /// List, changing a field means copying the element out, editing it and writing it back, as
        /// update does.
        /// </summary>
        public struct Customer
        {
            /// <summary>
            /// World position with Z = 0, taken from the customer marker's bone translation and
            /// scaled by Game1.LEVEL_SCALE.
            /// </summary>
            public Vector3 pos;
            public CustomAvatarAnimationPlayer floatAnimation;
            public AvatarDescription avatarDescription;
            public AvatarRenderer avatarRenderer;
            public AvatarAnimation waveAnimation;
            /// <summary>
            /// Cleared when the passenger is picked up; inactive customers are skipped by update,
            /// hidden by updateArrows and not drawn.
            /// </summary>
            public bool active;
        }
        /// <summary>
        /// A point of attraction passed to the taxi and capsule updates, with a marker model drawn
        /// at its position.
        /// </summary>
        public struct GravitySource
        {
            public Vector3 pos;
            /// <summary>
            /// Read from the M11 entry of the marker's bone transform in loadGravitySources.
            /// </summary>
            public float strength;
            public GraphicalObject graphics;
        }
        public class Player
        {
            // The taxi's gravity number: 1 pulls at a constant strength, 2 over a log range.
            public enum Type { STANDARD_TYPE = 1, REVERSE_TYPE = 2 };
        }
        #endregion
        #region constants and variables
        /// <summary>
        /// Passengers delivered so far, or collected by taxi two in two-player mode; the level is
        /// won when this equals levelCustomers_.
        /// </summary>
        int customerCount_ = 0;
        /// <summary>
        /// Number of customers loaded for this level, set at the end of loadCustomers.
        /// </summary>
        int levelCustomers_ = 0;
        /// <summary>
        /// Compared with a squared distance (LengthSquared), so 400 means a real radius of 20
        /// units.
        /// </summary>
        const float PICKUP_RANGE = 400f;     // max range to pickup a customer
        /// <summary>
        /// Also a squared distance: 100 means within 10 units of a refuel point.
        /// </summary>
        const float REFUEL_DISTANCE = 100;    //max range to refuel
        /// <summary>
        /// Compared with the plain Length in checkEndpoints, so this is a true 10-unit radius.
        /// </summary>
        const float ENDPOINT_RANGE = 10f;  //max range to drop off a customer
        bool twoPlayers_ = false;
        private Taxi taxi_;
        private Taxi taxiTwo_;
        private Hud HUD_;
        private GraphicalObject collision_;
        /// <summary>
        /// Handed to the taxi and capsule updates every frame; empty when the level has no gravity
        /// markers.
        /// </summary>
        private List<GravitySource> gravitySources_;
        /// <summary>
        /// Each obstacle is updated, tested against the taxi and capsule boxes, and drawn every
        /// frame.
        /// </summary>
        private List<MovingObstacle> obstacles_ = new List<MovingObstacle>();
        private GraphicalObject model_;
        private Game1 loader_;
        private int levelNumber_;
        /// <summary>
        /// Index of the customer the taxi last picked up. It also selects that customer's
        /// destination, because endpoints_[i] is the drop-off for customers_[i].
        /// </summary>
        private int customerIndex_;
        /// <summary>
        /// True when the level has no gravity markers. It is public and static, so it holds the
        /// value from the most recently loaded level.
        /// </summary>
        public static bool yDown;

        /// <summary>
        /// One capsule shared by every Game instance; the constructor deactivates it, and update
        /// moves, clamps, collides and delivers it while it is Active.
        /// </summary>
        private static Capsule capsule_ = new Capsule();
        public static Capsule Capsule
        {
            get
            {
                return capsule_;
            }
            set
            {
                capsule_ = value;
            }
        }

        /// <summary>
        /// Level rectangle in world units. The bucket grid and the clamping in update both depend
        /// on these bounds, so a change here changes every cell index.
        /// </summary>
        public static float MAX_LEVEL_X = 490;
        public static float MIN_LEVEL_X = -490;
        public static float MAX_LEVEL_Y = 480;
        /// <summary>
        /// Not constant: the constructor sets it to -485 for level number 6 and -475 otherwise,
        /// before loadLevel builds the grid from it.
        /// </summary>
        public static float MIN_LEVEL_Y = -475;
        /// <summary>
        /// Cell size of the collision grid. With X from -490 to 490 and a step of 100, addToBuckets
        /// builds 10 columns starting at -490, -390, ..., 410, and 10 rows for either MIN_LEVEL_Y
        /// value.
        /// </summary>
        private const int UP_BUCKET_STEP = 100;
        private const int RIGHT_BUCKET_STEP = 100;
        private const float BUCKET_COLLISION_EXTENTS = 4f;

        /// <summary>
        /// Outline edges of the level in world units, left after loadCollisionLines has cancelled
        /// every edge shared by two triangles.
        /// </summary>
        public List<LineSegment> lineSegments_;
        private List<Customer> customers_;
        /// <summary>
        /// Drop-off points in mesh order. The list is indexed by customer index, so it must hold at
        /// least as many entries as customers_.
        /// </summary>
        private List<Vector3> endpoints_;
        /// <summary>
        /// Refuel points in world units, checked against the first taxi's position at the end of
        /// every update.
        /// </summary>
        private List<Vector3> refuelPoints_;
        /// <summary>
        /// Camera point for the level start, from getLevelCamera.
        /// </summary>
        private Vector2 cameraStart_;

        //drawing variables
        private CustomAvatarAnimationPlayer floatAnimation_;
        IList<Matrix> currentBoneTransforms;
        #region timer
        /// <summary>
        /// Milliseconds elapsed in the level, advanced by Game1.FRAME_TIME each update until the
        /// level ends; also the time used for star ratings and saved best times.
        /// </summary>
        private float timer_;
        private DateTime oldTime_;
        /// <summary>
        /// Time limit in milliseconds from getLevelTime; the level is lost once timer_ reaches it.
        /// </summary>
        private float levelEndTime_;
        private float levelEndStateTime_;
        private bool beatLevel_;
        /// <summary>
        /// Static flag that stops music handling, the timer and one-player camera movement once the
        /// level is won or lost; reset by the constructor.
        /// </summary>
        public static bool endLevel_ = false;
        /// <summary>
        /// Time since the current song section started; reset whenever a song instance is started
        /// by the looping logic.
        /// </summary>
        private TimeSpan musicTimer_;
        #endregion
        #region song info
        private static SoundEffect gameSong_;
        private static SoundEffect introSong_;
        /// <summary>
        /// The song instances are static so that pauseMusic, unPauseMusic and setVolume can reach
        /// them without an instance; those methods first check the main instance for null or
        /// disposal.
        /// </summary>
        private static SoundEffectInstance gameSongInstance_;
        private static SoundEffectInstance gameSongInstance2_;
        private static SoundEffectInstance introSongInstance_;
        /// <summary>
        /// Set once the main game song has started; until then the intro branch waits for the intro
        /// to near its end.
        /// </summary>
        private bool musicPlaying_ = false;

        const int SPACE_LEVEL_NUMBER = 10;

        /// <summary>
        /// Subtracted from a song's duration to decide when the next song or copy starts; see the
        /// loop checks in update.
        /// </summary>
        const int SONG_BUFFER_LENGTH = 1600;   //song buffer is 1600 milliseconds
        const int LOOP_ONE_BUFFER_LENGTH = 350;  //CosmicTitle buffer is 350 milliseconds
        const int LOOP_TWO_BUFFER_LENGTH = 600;  //CosmicWaltz buffer is 600 milliseconds
        const int LOOP_THREE_BUFFER_LENGTH = 0;  //CosmicJazzy buffer is 0 milliseconds
        const int LOOP_FOUR_BUFFER_LENGTH = 700; //Cosmic Spacey Main is 700 milliseconds

        /// <summary>
        /// Extra lead time for the loop restart, picked per song by getLevelSong; it stays 0 in
        /// trial mode and for unknown level numbers.
        /// </summary>
        private int LOOP_BUFFER_LENGTH = 0;
        #endregion
        const int LEVEL_END_TIME = 120; //120

        //arrow variables
        private List<Sprite> customerIndicators_ = new List<Sprite>();
        private List<Sprite> endpointIndicators_ = new List<Sprite>();
        private Sprite capsuleIndicator_;
        private Texture2D arrowTexture_;
        /// <summary>
        /// True while the capsule can be picked up again. It is recomputed in the customer loop of
        /// update, after updateArrows, so the arrows read the previous frame's value.
        /// </summary>
        private bool pickupCapsule_ = false;

        //Collision Variables
        private List<List<Bucket>> buckets_ = new List<List<Bucket>>();
        /// <summary>
        /// Shared four-edge buffer returned by both getTaxiBox and getCapsuleBox; each call
        /// overwrites it, so a result must be used before the next call.
        /// </summary>
        private List<LineSegment> box = new List<LineSegment>(4);
        /// <summary>
        /// True for levels with an intro song, level numbers above 7.
        /// </summary>
        private bool intro_ = false;
        /// <summary>
        /// Holds the current box edges for the collision tests in update; it refers to the same
        /// list as box.
        /// </summary>
        List<LineSegment> objectLines = new List<LineSegment>();
        /// <summary>
        /// Output targets for the Physics collision calls in update.
        /// </summary>
        Vector3 collisionNormal = Vector3.Zero;
        Vector2 collisionPoint = Vector2.Zero;
        /// <summary>
        /// Added to Game1.SAFE_ZONE_HORIZONTAL to get the countdown text's Y position in drawHUD.
        /// </summary>
        static int TIME_Y_OFFSET = 13;
        #endregion

        #region game Functions
        /// <summary>
        /// Builds a level from its number. The order matters: getLevelSong runs first because it
        /// also sets LOOP_BUFFER_LENGTH, MIN_LEVEL_Y must be set before loadLevel builds the bucket
        /// grid, and the taxi must exist before the HUD is built from it.
        /// </summary>
        public Game(Game1 loader, int levelNumber, bool twoPlayers)
        {
            #region Set up Music
            gameSong_ = getLevelSong(loader, levelNumber);
            gameSongInstance_ = gameSong_.CreateInstance();
            // The gameSongInstance2_ is so that there is no audible gap when the music loops, it is created, played after a particular time and
            // stopped at the loop point to get ride of loops where the music restarts from the beginning.
            gameSongInstance2_ = gameSong_.CreateInstance();
            // Level numbers above 7 play the intro before the game song; in full mode these are
            // LevelEleven, LevelFive, LevelTen and LevelTwelve.
            if (levelNumber > 7)
            {
                introSong_ = loader.Content.Load<SoundEffect>("Music\\CosmicSpaceyIntro");
                introSongInstance_ = introSong_.CreateInstance();
                intro_ = true;
            }
            else
            {
                intro_ = false;
            }
            
            // Level number 6 is LevelThree in full mode; its floor sits 10 units lower, which
            // moves every grid row down with it.
            if (levelNumber == 6)
            {
                MIN_LEVEL_Y = -485;
            }
            else
            {
                MIN_LEVEL_Y = -475;
            }

            musicTimer_ = new TimeSpan(0);
            
            MediaPlayer.IsRepeating = true;

            #endregion
            levelNumber_ = levelNumber;
            twoPlayers_ = twoPlayers;
            #region Initialize Taxi
            // The third Taxi argument rises with the level number in full mode: 0 for numbers 0 to
            // 3, 1 for 4 to 7 and 2 from 8 on. Trial mode gives 0 for numbers 0 and 1 and 2 for
            // number 2, the same as full mode for the same level names.
            if (!Guide.IsTrialMode)
            {
                if (levelNumber_ < 4)
                    taxi_ = new Taxi(loader, getStartPosition(levelNumber), 0);
                else if (levelNumber_ >= 4 && levelNumber_ < 8)
                    taxi_ = new Taxi(loader, getStartPosition(levelNumber), 1);
                else if (levelNumber_ >= 8)
                    taxi_ = new Taxi(loader, getStartPosition(levelNumber), 2);
            }
            else
            {
                if (levelNumber_ == 0 || levelNumber_ == 1)
                    taxi_ = new Taxi(loader, getStartPosition(levelNumber), 0);
                else if (levelNumber_ == 2)
                    taxi_ = new Taxi(loader, getStartPosition(levelNumber), 2);
            }
            // The second taxi always gets 0 as its third argument and the same start position as
            // the first.
            if (twoPlayers)
                taxiTwo_ = new Taxi(loader, getStartPosition(levelNumber), 0);
            
            // The camera starts on the taxi, but loadLevel later moves it to the level's start
            // camera point.
            Game1.setCameraPosition(new Vector2(taxi_.Position.X, taxi_.Position.Y));
            if (twoPlayers)
                HUD_ = new Hud(taxi_, taxiTwo_);
            else
                HUD_ = new Hud(taxi_, levelNumber);
            Hud.Init(loader);
            #endregion
            #region create level objects

            collision_ = new GraphicalObject();
            model_ = new GraphicalObject();
            customers_ = new List<Customer>();
            gravitySources_ = new List<GravitySource>();
            #endregion
            // Per-level state is reset here because endLevel_ and the capsule are static and may
            // still hold the previous level's values.
            oldTime_ = DateTime.Now;
            timer_ = 0;
            levelEndStateTime_ = 0;
            beatLevel_ = false;
            capsule_.Active = false;
            endLevel_ = false;
            // getLevelName turns the number into a data folder name, so getLevelTime and
            // getLevelCamera work on names while star times and start positions work on numbers.
            loadLevel(loader, getLevelName(levelNumber));

        }
        /// <summary>
        /// Pauses at most one instance, the first found playing in the order main song, intro song,
        /// second song copy. Nothing happens when the main instance is missing or disposed, as
        /// after endLevel.
        /// </summary>
        public static void pauseMusic()
        {
            if (gameSongInstance_ == null || gameSongInstance_.IsDisposed) { }
            else if (gameSongInstance_.State == SoundState.Playing)
            {
                gameSongInstance_.Pause();
            }
            else if (introSongInstance_ != null && !introSongInstance_.IsDisposed && introSongInstance_.State == SoundState.Playing)
            {
                introSongInstance_.Pause();
            }
            else if (gameSongInstance2_.State == SoundState.Playing)
            {
                gameSongInstance2_.Pause();
            }
        }

        /// <summary>
        /// Mirror of pauseMusic: resumes the first paused instance found in the same order, or
        /// nothing if the main instance is missing or disposed.
        /// </summary>
        public static void unPauseMusic()
        {
            if (gameSongInstance_ == null || gameSongInstance_.IsDisposed) { }
            else if (gameSongInstance_.State == SoundState.Paused)
            {
                gameSongInstance_.Resume();
            }
            else if (introSongInstance_ != null && !introSongInstance_.IsDisposed && introSongInstance_.State == SoundState.Paused)
            {
                introSongInstance_.Resume();
            }
            else if (gameSongInstance2_.State == SoundState.Paused)
            {
                gameSongInstance2_.Resume();
            }
        }
        /// <summary>
        /// The loaders run in a set order. Collision lines and buckets need collision_, the arrow
        /// sprites need the customer and endpoint counts, and model positions are scaled by
        /// Game1.LEVEL_SCALE (100).
        /// </summary>
        private void loadLevel(Game1 loader, string levelName)
        {
            #region load collisionData
            // loader_ is kept because the later loaders for gravity sources, customers and moving
            // obstacles load through it.
            loader_ = loader;
            // Every level resource sits under LevelData\<levelName>. The collision model is used
            // only for its triangle data, which loadCollisionLines reads back from collision_.
            loader_.loadModel(ref collision_, @"LevelData\" + levelName + @"\CollisionData", "GameObjects\\PlayerTaxis\\ball_texture", new Vector3(0, 0, 0), Game1.LEVEL_SCALE);

            lineSegments_ = new List<LineSegment>();
            // lineSegments_ must be empty before this call; loadCollisionLines fills it and then
            // builds the bucket grid from it.
            loadCollisionLines();


            #endregion

            #region load model
            loader_.loadModel(ref model_, @"LevelData\" + levelName + @"\Model", "GameObjects\\PlayerTaxis\\ball_texture", new Vector3(0, 0, 0), Game1.LEVEL_SCALE);
            #endregion

            #region load customers
            GraphicalObject customers = new GraphicalObject();
            loader_.loadModel(ref customers, @"LevelData\" + levelName + @"\CustomerCoords", "GameObjects\\PlayerTaxis\\ball_texture", new Vector3(0, 0, 0), Game1.LEVEL_SCALE);
            // Customers must be loaded before the arrow sprites below, which create one indicator
            // per customer.
            loadCustomers(customers);

            #endregion

            #region load endpoints
            endpoints_ = new List<Vector3>();
            GraphicalObject endpoints = new GraphicalObject();
            loader_.loadModel(ref endpoints, @"LevelData\" + levelName + @"\EndPoints", "GameObjects\\PlayerTaxis\\ball_texture", new Vector3(0, 0, 0), Game1.LEVEL_SCALE);
            // Each mesh's bone translation, scaled by Game1.LEVEL_SCALE, is a drop-off point; the
            // order of meshes pairs each point with the customer of the same index.
            for (int i = 0; i < endpoints.getModel().Meshes.Count; ++i)
            {
                Vector3 endpoint = endpoints.getModel().Meshes[i].ParentBone.Transform.Translation * Game1.LEVEL_SCALE;
                endpoints_.Add(endpoint);
            }
            #endregion

            #region load Gravity
            GraphicalObject gravityLocations = new GraphicalObject();
            // Gravity markers are loaded at scale 20, but their positions are still multiplied by
            // Game1.LEVEL_SCALE in loadGravitySources.
            loader_.loadModel(ref gravityLocations, @"LevelData\" + levelName + @"\GravityCoords", "GameObjects\\PlayerTaxis\\ball_texture", new Vector3(0, 0, 0), 20);
            loadGravitySources(gravityLocations);
            #endregion

            #region load fuel
            refuelPoints_ = new List<Vector3>();
            GraphicalObject refuels = new GraphicalObject();
            loader_.loadModel(ref refuels, @"LevelData\" + levelName + @"\RefuelPoints", "GameObjects\\PlayerTaxis\\ball_texture", new Vector3(0, 0, 0), Game1.LEVEL_SCALE);
            // Refuel points are read the same way as drop-off points, from bone translations
            // scaled by Game1.LEVEL_SCALE.
            for (int i = 0; i < refuels.getModel().Meshes.Count; ++i)
            {
                Vector3 endpoint = refuels.getModel().Meshes[i].ParentBone.Transform.Translation * Game1.LEVEL_SCALE;
                refuelPoints_.Add(endpoint);
            }
            #endregion
            #region load timer
            // Time limit in milliseconds, chosen by level name.
            levelEndTime_ = getLevelTime(levelName);
            #endregion

            #region loadStartCamera
            cameraStart_ = getLevelCamera(levelName);
            // This replaces the taxi-centred camera set in the constructor.
            Game1.setCameraPosition(cameraStart_);
            #endregion

            // Called after loader_ is set, since loadMovingObstacles loads through it.
            loadMovingObstacles(levelName);

            #region load arrow sprites
            string texturePath = @"HUD\RedArrow";
            arrowTexture_ = loader.Content.Load<Texture2D>(texturePath);
            endpointIndicators_ = new List<Sprite>();
            // One arrow per drop-off point, hidden with alpha 0 until updateArrows shows the one
            // for the carried customer.
            for (int i = 0; i < endpoints_.Count; ++i)
            {
                Sprite newIndicator = new Sprite(arrowTexture_, null, Vector3.Zero, 0, 0, 0, 15, Game1.spriteEffect);
                newIndicator.TexturePath = texturePath;
                newIndicator.NoDepth = true;
                newIndicator.Alpha = 0;
                StateMachine.spriteManager.addUnpooledSprite(newIndicator);
                endpointIndicators_.Add(newIndicator);
            }
            customerIndicators_ = new List<Sprite>();
            // One arrow per customer, indexed like customers_; their alpha is left at its default
            // here and set each frame by updateArrows.
            for(int i = 0 ; i < customers_.Count ; ++i)
            {
                Sprite newIndicator = new Sprite(arrowTexture_, null, Vector3.Zero, 0, 0, 0, 15, Game1.spriteEffect);
                newIndicator.TexturePath = texturePath;
                newIndicator.NoDepth = true;
                StateMachine.spriteManager.addUnpooledSprite(newIndicator);
                customerIndicators_.Add(newIndicator);
            }
            // A single arrow for the capsule, hidden until the capsule can be picked up.
            capsuleIndicator_ = new Sprite(arrowTexture_, null, Vector3.Zero, 0, 0, 0, 15, Game1.spriteEffect);
            capsuleIndicator_.TexturePath = texturePath;
            capsuleIndicator_.NoDepth = true;
            capsuleIndicator_.Alpha = 0;
            StateMachine.spriteManager.addUnpooledSprite(capsuleIndicator_);
            #endregion
        }
        /// <summary>
        /// Removes the arrow sprites added in loadLevel from the shared sprite manager and disposes
        /// any music instances that are still live and the customers' avatar renderers.
        /// </summary>
        public void unloadLevel()
        {
            for (int i = 0; i < endpointIndicators_.Count; ++i)
            {
                StateMachine.spriteManager.removeSprite(endpointIndicators_[i]);
            }
            for (int i = 0; i < customerIndicators_.Count; ++i)
            {
                StateMachine.spriteManager.removeSprite(customerIndicators_[i]);
            }
            StateMachine.spriteManager.removeSprite(capsuleIndicator_);
            // Instances are disposed only if still live, since endLevel may already have disposed
            // them.
            if (introSongInstance_ != null && !introSongInstance_.IsDisposed)
            {
                introSongInstance_.Dispose();
            }
            if (gameSongInstance_ != null && !gameSongInstance_.IsDisposed)
            {
                gameSongInstance_.Dispose();
            }
            
            if (gameSongInstance2_ != null && !gameSongInstance2_.IsDisposed)
            {
                gameSongInstance2_.Dispose();
            }
            // Each customer owns an AvatarRenderer created in loadCustomers; all are released
            // here, including those already picked up.
            foreach (Customer customer in customers_)
            {
                customer.avatarRenderer.Dispose();
            }
        }
        /// <summary>
        /// Loads a visual model and a collision model for the level's moving objects and pairs them
        /// by mesh name: a visual mesh named N goes with the collision mesh named N.Collision. A
        /// visual mesh with no such partner creates no obstacle.
        /// </summary>
        private void loadMovingObstacles(string levelName)
        {
            GraphicalObject movingObstaclesModel = new GraphicalObject();
            loader_.loadModel(ref movingObstaclesModel, @"LevelData\" + levelName + @"\MovableObjects\models", "GameObjects\\PlayerTaxis\\ball_texture", new Vector3(0, 0, 0), Game1.LEVEL_SCALE);
            GraphicalObject movingObstaclesCollision = new GraphicalObject();
            loader_.loadModel(ref movingObstaclesCollision, @"LevelData\" + levelName + @"\MovableObjects\collisionData", "GameObjects\\PlayerTaxis\\ball_texture", new Vector3(0, 0, 0), Game1.LEVEL_SCALE);
            
            Texture2D tempTexture = loader_.loadTexture("defaultTexture");
            for (int i = 0; i < movingObstaclesModel.getModel().Meshes.Count; ++i)
            {
                String name = movingObstaclesModel.getModel().Meshes[i].Name;
                for (int j = 0; j < movingObstaclesCollision.getModel().Meshes.Count; ++j)
                {
                    if (movingObstaclesCollision.getModel().Meshes[j].Name == name + ".Collision")
                    {
                        MovingObstacle newObstacle = new MovingObstacle(loader_, levelName, movingObstaclesModel.getModel().Meshes[i], movingObstaclesCollision.getModel().Meshes[j]);
                        obstacles_.Add(newObstacle);
                        // Only the first matching collision mesh is used.
                        break;
                    }
                }
            }

        }
        /// <summary>
        /// Returns the limit in milliseconds. Values such as 280.999 * 1000 keep the countdown in
        /// drawHUD on the full seconds for almost a whole second: at timer_ = 500 it shows
        /// (int)(280499 / 1000) = 280, where 280000 would already show 279. Unknown names get
        /// 999999 ms.
        /// </summary>
        private float getLevelTime(string levelName)
        {
            if (levelName == "LevelOne")
            {
                return 350 * 1000;
            }
            else if (levelName == "LevelTwo")
            {
                return 500 * 1000;
            }
            else if (levelName == "LevelThree")
            {
                return 280 * 1000;
            }
            else if (levelName == "LevelFour")
            {
                return 500 * 1000;
            }
            else if (levelName == "LevelFive")
            {
                return 280.999f * 1000;
            }
            else if (levelName == "LevelSix")
            {
                return 300 * 1000;
            }
            else if (levelName == "LevelSeven")
            {
                return 340 * 1000;
            }
            else if (levelName == "LevelEight")
            {
                return 500 * 1000;
            }
            else if (levelName == "LevelNine")
            {
                return 430000.9f;
            }
            else if (levelName == "LevelTen")
            {
                return 260.999f * 1000;
            }
            else if (levelName == "LevelEleven")
            {
                return 385.999f * 1000;
            }
            else if (levelName == "LevelTwelve")
            {
                return 650.999f * 1000;
            }
            else
            {
                return 999.999f * 1000;
            }
        }
        /// <summary>
        /// The camera start point; LevelOne starts 50 units higher, every other level at the
        /// origin.
        /// </summary>
        private Vector2 getLevelCamera(string levelName)
        {
            if (levelName == "LevelOne")
            {
                return new Vector2(0, 50);
            }
            else
            {
                return new Vector2(0, 0);
            }
        }
        /// <summary>
        /// Turns the collision model's triangles into 2D wall edges. Each triangle gives three
        /// edges, and an edge already in the list is removed instead of added, so an edge shared by
        /// two triangles cancels out and only the outline of the solid area remains. An edge seen
        /// an odd number of times is kept.
        /// </summary>
        private void loadCollisionLines()
        {
            #region load collision Data
            Model model = collision_.getModel();

            foreach (ModelMesh mesh in model.Meshes)
            {
                float scale = collision_.scale;
                VertexBuffer vertBuff = mesh.VertexBuffer;
                // The vertex buffer is read as a flat Vector3 array sized from the first mesh
                // part: a vertex of VertexStride bytes takes VertexStride / 12 slots, so a 24-byte
                // vertex takes 2.
                Vector3[] verts = new Vector3[mesh.MeshParts[0].NumVertices * mesh.MeshParts[0].VertexStride / 12];

                vertBuff.GetData<Vector3>(verts);

                IndexBuffer indices = mesh.IndexBuffer;
                // sizeInBytes = length * 2 because index buffer holds shorts (16 bit integers)
                short[] indexData = new short[mesh.IndexBuffer.SizeInBytes / 2];
                indices.GetData<short>(indexData);
                LineSegment newLineSegment;
                //fill linesegment values
                for (int i = 0; i < indexData.Length / 3; i++)
                {

                    // Doubling the index assumes two Vector3 slots per vertex with the position in
                    // the first. The model's X and Z become the 2D X and Y, scaled by the
                    // collision model's scale.
                    newLineSegment.a.X = (verts[indexData[i * 3] * 2].X) * collision_.scale;
                    newLineSegment.a.Y = (verts[indexData[i * 3] * 2].Z) * collision_.scale;
                    newLineSegment.b.X = (verts[indexData[(i * 3) + 1] * 2].X) * collision_.scale;
                    newLineSegment.b.Y = (verts[indexData[(i * 3) + 1] * 2].Z) * collision_.scale;

                    // The mesh's bone translation moves the edge into level space, using the same
                    // X/Z to X/Y mapping and scale.
                    newLineSegment.a.X += mesh.ParentBone.Transform.Translation.X * collision_.scale;
                    newLineSegment.a.Y += mesh.ParentBone.Transform.Translation.Z * collision_.scale;
                    newLineSegment.b.X += mesh.ParentBone.Transform.Translation.X * collision_.scale;
                    newLineSegment.b.Y += mesh.ParentBone.Transform.Translation.Z * collision_.scale;

                    //in case lines are duplicated
                    int duplicate = checkDuplicateLines(newLineSegment, lineSegments_);
                    // Toggle: add the edge if it is new, or remove the stored copy if it was seen
                    // before in either direction.
                    if (duplicate == -1)
                    {
                        lineSegments_.Add(newLineSegment);
                    }
                    else
                    { lineSegments_.RemoveAt(duplicate); }

                    // Second edge of the triangle, from its second vertex to its third.
                    newLineSegment.a.X = (verts[indexData[(i * 3) + 1] * 2].X) * collision_.scale;
                    newLineSegment.a.Y = (verts[indexData[(i * 3) + 1] * 2].Z) * collision_.scale;
                    newLineSegment.b.X = (verts[indexData[(i * 3) + 2] * 2].X) * collision_.scale;
                    newLineSegment.b.Y = (verts[indexData[(i * 3) + 2] * 2].Z) * collision_.scale;

                    newLineSegment.a.X += mesh.ParentBone.Transform.Translation.X * collision_.scale;
                    newLineSegment.a.Y += mesh.ParentBone.Transform.Translation.Z * collision_.scale;
                    newLineSegment.b.X += mesh.ParentBone.Transform.Translation.X * collision_.scale;
                    newLineSegment.b.Y += mesh.ParentBone.Transform.Translation.Z * collision_.scale;
                    duplicate = checkDuplicateLines(newLineSegment, lineSegments_);
                    if (duplicate == -1)
                    {
                        lineSegments_.Add(newLineSegment);
                    }
                    else
                    { lineSegments_.RemoveAt(duplicate); }
                    // Third edge, closing the triangle from its third vertex back to the first.
                    newLineSegment.a.X = (verts[indexData[(i * 3) + 2] * 2].X) * collision_.scale;
                    newLineSegment.a.Y = (verts[indexData[(i * 3) + 2] * 2].Z) * collision_.scale;
                    newLineSegment.b.X = (verts[indexData[i * 3] * 2].X) * collision_.scale;
                    newLineSegment.b.Y = (verts[indexData[i * 3] * 2].Z) * collision_.scale;

                    newLineSegment.a.X += mesh.ParentBone.Transform.Translation.X * collision_.scale;
                    newLineSegment.a.Y += mesh.ParentBone.Transform.Translation.Z * collision_.scale;
                    newLineSegment.b.X += mesh.ParentBone.Transform.Translation.X * collision_.scale;
                    newLineSegment.b.Y += mesh.ParentBone.Transform.Translation.Z * collision_.scale;

                    duplicate = checkDuplicateLines(newLineSegment, lineSegments_);
                    if (duplicate == -1)
                    {
                        lineSegments_.Add(newLineSegment);
                    }
                    else
                    { lineSegments_.RemoveAt(duplicate); }

                }
            }
            // The grid is built only after every mesh is processed, so cancelled edges never reach
            // a bucket.
            addToBuckets();
            #endregion
        }

        /// <summary>
        /// Builds buckets_ as buckets_[column][row], with columns from MIN_LEVEL_X and rows from
        /// MIN_LEVEL_Y in steps of 100. A cell gets every wall segment with an endpoint strictly
        /// inside its widened box, or crossing one of the box's four sides. A long segment that
        /// passes right through a cell crosses two of its sides and so is still listed there.
        /// </summary>
        private void addToBuckets()
        {
            Vector3 collisionNormal = Vector3.Zero;
            Vector2 collisionPoint = Vector2.Zero;
            int bucketColumn = 0;
            // Example: the column starting at x = -490 covers -490 to -390; widened, its test box
            // runs from -494 to -386.
            for (int x = (int)MIN_LEVEL_X; x < MAX_LEVEL_X; x += RIGHT_BUCKET_STEP)
            {

                buckets_.Add(new List<Bucket>());
                // Rows are added from the bottom up, so a row index is (y - MIN_LEVEL_Y) /
                // UP_BUCKET_STEP, as update computes it.
                for (int y = (int)MIN_LEVEL_Y; y < MAX_LEVEL_Y; y += UP_BUCKET_STEP)
                {
                    Bucket newBucket;
                    newBucket.lines = new List<LineSegment>();


                    // Each cell's test box is grown by BUCKET_COLLISION_EXTENTS (4 units) on every
                    // side, so a line just outside a cell is still listed in it. A box moving across
                    // a cell border then still meets nearby walls.
                    LineSegment topBucket = new LineSegment();
                    topBucket.a = Vector2.Zero;
                    topBucket.b = Vector2.Zero;

                    topBucket.a.X = x - BUCKET_COLLISION_EXTENTS;
                    topBucket.a.Y = y + UP_BUCKET_STEP + BUCKET_COLLISION_EXTENTS;
                    topBucket.b.X = x + RIGHT_BUCKET_STEP + BUCKET_COLLISION_EXTENTS;
                    topBucket.b.Y = y + UP_BUCKET_STEP + BUCKET_COLLISION_EXTENTS;

                    LineSegment rightBucket = new LineSegment();
                    rightBucket.a = Vector2.Zero;
                    rightBucket.b = Vector2.Zero;

                    rightBucket.a.X = x + RIGHT_BUCKET_STEP + BUCKET_COLLISION_EXTENTS;
                    rightBucket.a.Y = y + UP_BUCKET_STEP + BUCKET_COLLISION_EXTENTS;
                    rightBucket.b.X = x + RIGHT_BUCKET_STEP + BUCKET_COLLISION_EXTENTS;
                    rightBucket.b.Y = y - BUCKET_COLLISION_EXTENTS;

                    LineSegment bottomBucket = new LineSegment();
                    bottomBucket.a = Vector2.Zero;
                    bottomBucket.b = Vector2.Zero;

                    bottomBucket.a.X = x - BUCKET_COLLISION_EXTENTS;
                    bottomBucket.a.Y = y - BUCKET_COLLISION_EXTENTS;
                    bottomBucket.b.X = x + RIGHT_BUCKET_STEP + BUCKET_COLLISION_EXTENTS;
                    bottomBucket.b.Y = y - BUCKET_COLLISION_EXTENTS;

                    LineSegment leftBucket = new LineSegment();
                    leftBucket.a = Vector2.Zero;
                    leftBucket.b = Vector2.Zero;

                    leftBucket.a.X = x - BUCKET_COLLISION_EXTENTS;
                    leftBucket.a.Y = y + UP_BUCKET_STEP + BUCKET_COLLISION_EXTENTS;
                    leftBucket.b.X = x - BUCKET_COLLISION_EXTENTS;
                    leftBucket.b.Y = y - BUCKET_COLLISION_EXTENTS;

                    // Each segment is added at most once per cell because every matching case ends
                    // with continue.
                    for (int i = 0; i < lineSegments_.Count; ++i)
                    {
                        //case for a in or turning corner
                        LineSegment currentSeg = lineSegments_[i];
                        // leftBucket.a.X, rightBucket.a.X, bottomBucket.a.Y and topBucket.a.Y are
                        // the four bounds of the widened box; the comparisons are strict, so a
                        // point exactly on the border counts only through the edge tests.
                        if (currentSeg.a.X > leftBucket.a.X && currentSeg.a.X < rightBucket.a.X && currentSeg.a.Y > bottomBucket.a.Y && currentSeg.a.Y < topBucket.a.Y)
                        {
                            newBucket.lines.Add(currentSeg);
                            continue;
                        }
                        //case for b in or turning corner
                        else if (currentSeg.b.X > leftBucket.a.X && currentSeg.b.X < rightBucket.a.X && currentSeg.b.Y > bottomBucket.a.Y && currentSeg.b.Y < topBucket.a.Y)
                        {
                            newBucket.lines.Add(currentSeg);
                            continue;
                        }
                        //case for intersection with top
                        else if (Physics.LineLineIntersect(currentSeg.a, currentSeg.b, topBucket.a, topBucket.b, ref collisionNormal, out collisionPoint))
                        {
                            newBucket.lines.Add(currentSeg);
                            continue;
                        }
                        //case for intersection with right
                        else if (Physics.LineLineIntersect(currentSeg.a, currentSeg.b, rightBucket.a, rightBucket.b, ref collisionNormal, out collisionPoint))
                        {
                            newBucket.lines.Add(currentSeg);
                            continue;
                        }
                        //case for intersection with bottom
                        else if (Physics.LineLineIntersect(currentSeg.a, currentSeg.b, bottomBucket.a, bottomBucket.b, ref collisionNormal, out collisionPoint))
                        {
                            newBucket.lines.Add(currentSeg);
                            continue;
                        }
                        //case for intersection with left
                        else if (Physics.LineLineIntersect(currentSeg.a, currentSeg.b, leftBucket.a, leftBucket.b, ref collisionNormal, out collisionPoint))
                        {
                            newBucket.lines.Add(currentSeg);
                            continue;
                        }
                    }//for

                    // Rows are appended in ascending y inside the current column.
                    buckets_[bucketColumn].Add(newBucket);
                }//for y
                ++bucketColumn;

            }//for x

        }

        /// <summary>
        /// Creates a gravity source for each marker mesh: position from the bone translation with Z
        /// cleared and scaled by Game1.LEVEL_SCALE, strength from the bone's M11. Each gets its own
        /// marker model at scale 4 placed at that position.
        /// </summary>
        private void loadGravitySources(GraphicalObject gravityLocations)
        {
            foreach (ModelMesh mesh in gravityLocations.getModel().Meshes)
            {
                Vector3 pos = mesh.ParentBone.Transform.Translation;
                pos.Z = 0;
                pos *= Game1.LEVEL_SCALE;
                GravitySource newGravitySource;
                newGravitySource.pos = pos;
                newGravitySource.strength = mesh.ParentBone.Transform.M11;
                newGravitySource.graphics = new GraphicalObject();
                loader_.loadModel(ref newGravitySource.graphics, "GameObjects\\Customers\\monkey", "GameObjects\\PlayerTaxis\\ball_texture", new Vector3(0, 0, 0), 4);
                newGravitySource.graphics.position = newGravitySource.pos;
                gravitySources_.Add(newGravitySource);
            }
            // With no markers yDown becomes true; any marker makes it false.
            if (gravitySources_.Count == 0)
            {
                yDown = true;
            }
            else
            {
                yDown = false;
            }
        }

        /// <summary>
        /// Creates one customer per mesh of the customer model, in mesh order, which fixes the
        /// customer indices that the drop-off points and arrows follow. Trial mode on level number
        /// 1 stops after six customers.
        /// </summary>
        private void loadCustomers(GraphicalObject customerLocations)
        {
            foreach (ModelMesh mesh in customerLocations.getModel().Meshes)
            {
                if (Guide.IsTrialMode && levelNumber_ == 1 && customers_.Count == 6) { break; }

                #region add locations

                Vector3 pos = mesh.ParentBone.Transform.Translation;
                pos.Z = 0;
                pos *= Game1.LEVEL_SCALE;

                Customer customer;
                customer.pos = pos;
                customer.active = true;

                #region addAnimation
                // A random start offset of up to 400 ms puts each customer's float loop out of
                // step with the others.
                Random r = new Random();
                CustomAvatarAnimationData floatAnimation = loader_.Content.Load<CustomAvatarAnimationData>("Float");
                customer.floatAnimation = new CustomAvatarAnimationPlayer(floatAnimation.Name, floatAnimation.Length, floatAnimation.Keyframes);
                customer.floatAnimation.Update(TimeSpan.FromMilliseconds(r.NextDouble() * 400), true);

                // Each customer gets a random avatar and its own renderer, which unloadLevel
                // disposes.
                customer.avatarDescription = AvatarDescription.CreateRandom();
                customer.avatarRenderer = new AvatarRenderer(customer.avatarDescription);
                // Only this animation's Expression is used, when the avatar is drawn.
                customer.waveAnimation = new AvatarAnimation(AvatarAnimationPreset.Celebrate);
                customers_.Add(customer);
                #endregion

                #endregion
            }
            // The win check in update compares delivered passengers with this count.
            levelCustomers_ = customers_.Count;


        }
        /// <summary>
        /// Ends the level: disposes the song instances, sets endLevel_ so update stops the music,
        /// timer and one-player camera, then reports the outcome to StateMachine.
        /// </summary>
        private void endLevel(bool win)
        {
            #region End song

            if (introSongInstance_ != null)
            {
                introSongInstance_.Dispose();
            }
            // Disposed without a null check; the constructor creates both game song instances.
            gameSongInstance_.Dispose();
            gameSongInstance2_.Dispose();
            #endregion
            endLevel_ = true;
            if (win == true)
            {
                beatLevel_ = true;
                // The star rating uses the elapsed milliseconds in timer_, truncated to int.
                StateMachine.beatLevel(getStarRating(levelNumber_, (int)timer_));
                // playerProfile.times holds one best time per completed level, in level order.
                // Clearing the next uncleared level appends its time; replaying an earlier level
                // only overwrites a slower stored time. Example: with levelsCompleted = 3, beating
                // level 3 makes it 4 and appends times[3].
                if (Game1.playerProfile.levelsCompleted == levelNumber_)
                {
                    ++Game1.playerProfile.levelsCompleted;
                    Game1.playerProfile.times.Add((int)timer_);
                }
                else if (Game1.playerProfile.times[levelNumber_] > timer_)
                {
                    Game1.playerProfile.times[levelNumber_] = (int)timer_;
                }
                // Progress is saved only outside trial mode.
                if (!Guide.IsTrialMode)
                {
                    Game1.saveGame();
                }
            }
            else
            {
                beatLevel_ = false;
                // True when health ran out, false when the loss came from fuel or the time limit.
                bool fuel = taxi_.Health <= 0;
                StateMachine.lostLevel(fuel);
            }
        }
        /// <summary>
        /// Places the red arrows that point at the current target. The branch order picks the
        /// target: a carried passenger shows its drop-off, a pickable capsule shows the capsule, no
        /// active capsule shows every waiting customer, and otherwise the drop-off arrows are
        /// hidden. A target inside the visible area gets an arrow just above it; one outside gets
        /// an arrow on the screen border where the line from camera to target leaves it, turned
        /// toward the target.
        /// </summary>
        private void updateArrows()
        {
            // World units per screen pixel. For a 1280 by 720 screen both scales are 0.39, so the
            // visible area is 499.2 by 280.8 units around the camera.
            float horizontalScale = 499.2f / Game1.SCREEN_WIDTH;
            float verticalScale = 280.8f / Game1.SCREEN_HEIGHT;
            // The safe-zone margin in pixels, converted to world units and pulled in from each
            // side of the border.
            float horizontalOffset = Game1.SAFE_ZONE * horizontalScale;
            float verticalOffset = Game1.SAFE_ZONE * verticalScale;
            if (taxi_.HasCustomer)
            {
                #region clear all customer arrows
                // Hides all customer arrows and the capsule arrow while a passenger is aboard.
                for (int i = 0; i < customers_.Count; ++i)
                {
                    customerIndicators_[i].Alpha = 0;
                }
                capsuleIndicator_.Alpha = 0;
                // Only the drop-off for customerIndex_ is shown; the other drop-off arrows keep
                // the zero alpha given at load or by the other branches.
                endpointIndicators_[customerIndex_].Alpha = 1;
                #endregion
                // Visible bounds in world units: for a 1280 by 720 screen with the camera at the
                // origin, left is -249.6 plus the margin and top is 140.4 minus the margin.
                float left = horizontalScale * -Game1.SCREEN_WIDTH / 2 + Game1.cameraPosition.X + horizontalOffset;
                float right = horizontalScale * Game1.SCREEN_WIDTH / 2 + Game1.cameraPosition.X - horizontalOffset;
                float top = verticalScale * Game1.SCREEN_HEIGHT / 2 + Game1.cameraPosition.Y - verticalOffset;
                float bottom = verticalScale * -Game1.SCREEN_HEIGHT / 2 + Game1.cameraPosition.Y + verticalOffset;
                if (endpoints_[customerIndex_].X > left && endpoints_[customerIndex_].X < right && endpoints_[customerIndex_].Y > bottom && endpoints_[customerIndex_].Y < top)
                {
                    // Yaw Pi is the straight-down direction in the angle rule below, so the arrow
                    // points down at the target from 10 units above it.
                    endpointIndicators_[customerIndex_].Position = endpoints_[customerIndex_] + new Vector3(0, 10, 0);
                    endpointIndicators_[customerIndex_].Yaw = MathHelper.Pi;
                }
                else
                {
                    #region collision

                    Vector3 collisionNormal = Vector3.Up;
                    Vector2 collisionPoint = Vector2.Zero;
                    // The top or bottom edge is tested first, chosen by whether the target is
                    // above the camera, then the right or left edge. Only an edge for which
                    // Physics.LineLineIntersect reports a crossing moves the arrow, and a hit on
                    // the side edge replaces an earlier one. With no hit the arrow keeps last
                    // frame's position.
                    if (endpoints_[customerIndex_].Y > Game1.cameraPosition.Y)
                    {
                        if (Physics.LineLineIntersect(new Vector2(Game1.cameraPosition.X, Game1.cameraPosition.Y), new Vector2(endpoints_[customerIndex_].X, endpoints_[customerIndex_].Y),
                            new Vector2(left, top), new Vector2(right, top), ref collisionNormal, out collisionPoint))
                        {
                            endpointIndicators_[customerIndex_].Position = new Vector3(collisionPoint.X, collisionPoint.Y, 0);
                        }
                    }
                    else
                    {
                        if (Physics.LineLineIntersect(new Vector2(Game1.cameraPosition.X, Game1.cameraPosition.Y), new Vector2(endpoints_[customerIndex_].X, endpoints_[customerIndex_].Y),
                            new Vector2(left, bottom), new Vector2(right, bottom), ref collisionNormal, out collisionPoint))
                        {
                            endpointIndicators_[customerIndex_].Position = new Vector3(collisionPoint.X, collisionPoint.Y, 0);
                        }
                    }
                    if (endpoints_[customerIndex_].X > Game1.cameraPosition.X)
                    {
                        if (Physics.LineLineIntersect(new Vector2(Game1.cameraPosition.X, Game1.cameraPosition.Y), new Vector2(endpoints_[customerIndex_].X, endpoints_[customerIndex_].Y),
                            new Vector2(right, top), new Vector2(right, bottom), ref collisionNormal, out collisionPoint))
                        {
                            endpointIndicators_[customerIndex_].Position = new Vector3(collisionPoint.X, collisionPoint.Y, 0);
                        }
                    }
                    else
                    {
                        if (Physics.LineLineIntersect(new Vector2(Game1.cameraPosition.X, Game1.cameraPosition.Y), new Vector2(endpoints_[customerIndex_].X, endpoints_[customerIndex_].Y),
                            new Vector2(left, top), new Vector2(left, bottom), ref collisionNormal, out collisionPoint))
                        {
                            endpointIndicators_[customerIndex_].Position = new Vector3(collisionPoint.X, collisionPoint.Y, 0);
                        }
                    }

                    #endregion
                    #region angle

                    // Yaw is measured from straight up. acos of the dot product with UnitY gives 0
                    // to Pi, and for targets left of the camera the angle becomes 2Pi minus that.
                    // Example: a target to the right gives Pi/2, one to the left 3Pi/2, one
                    // straight down Pi.
                    Vector2 baseVector = Vector2.UnitY;
                    Vector2 targetVector = Vector2.Zero;
                    targetVector.X = endpoints_[customerIndex_].X - Game1.cameraPosition.X;
                    targetVector.Y = endpoints_[customerIndex_].Y - Game1.cameraPosition.Y;
                    targetVector.Normalize();
                    double dotProduct = Vector2.Dot(baseVector, targetVector);
                    float angle = (float)Math.Acos(dotProduct);

                    if (Vector2.Dot(Vector2.UnitX, targetVector) < 0)
                    {
                        angle = MathHelper.TwoPi - angle;
                    }

                    endpointIndicators_[customerIndex_].Yaw = angle;
                    #endregion
                }
            }
            else if (pickupCapsule_)
            {
                #region clear all endpoint arrows
                // Capsule branch: all drop-off arrows are hidden and the capsule arrow shown;
                // customer arrows are not touched here.
                for (int i = 0; i < endpoints_.Count; ++i)
                {
                    endpointIndicators_[i].Alpha = 0;
                }
                capsuleIndicator_.Alpha = 1;
                #endregion
                float left = horizontalScale * -Game1.SCREEN_WIDTH / 2 + Game1.cameraPosition.X + horizontalOffset;
                float right = horizontalScale * Game1.SCREEN_WIDTH / 2 + Game1.cameraPosition.X - horizontalOffset;
                float top = verticalScale * Game1.SCREEN_HEIGHT / 2 + Game1.cameraPosition.Y - verticalOffset;
                float bottom = verticalScale * -Game1.SCREEN_HEIGHT / 2 + Game1.cameraPosition.Y + verticalOffset;
                if (capsule_.Position.X > left && capsule_.Position.X < right && capsule_.Position.Y > bottom && capsule_.Position.Y < top)
                {
                    // The capsule arrow sits 30 units above the capsule when it is on screen.
                    capsuleIndicator_.Position = capsule_.Position + new Vector3(0, 30, 0);
                    capsuleIndicator_.Yaw = MathHelper.Pi;
                }
                else
                {
                    #region collision

                    // Same border and angle placement as the drop-off arrow, with the capsule
                    // position as the target.
                    Vector3 collisionNormal = Vector3.Up;
                    Vector2 collisionPoint = Vector2.Zero;
                    if (capsule_.Position.Y > Game1.cameraPosition.Y)
                    {
                        if (Physics.LineLineIntersect(new Vector2(Game1.cameraPosition.X, Game1.cameraPosition.Y), new Vector2(capsule_.Position.X, capsule_.Position.Y),
                            new Vector2(left, top), new Vector2(right, top), ref collisionNormal, out collisionPoint))
                        {
                            capsuleIndicator_.Position = new Vector3(collisionPoint.X, collisionPoint.Y, 0);
                        }
                    }
                    else
                    {
                        if (Physics.LineLineIntersect(new Vector2(Game1.cameraPosition.X, Game1.cameraPosition.Y), new Vector2(capsule_.Position.X, capsule_.Position.Y),
                            new Vector2(left, bottom), new Vector2(right, bottom), ref collisionNormal, out collisionPoint))
                        {
                            capsuleIndicator_.Position = new Vector3(collisionPoint.X, collisionPoint.Y, 0);
                        }
                    }
                    if (capsule_.Position.X > Game1.cameraPosition.X)
                    {
                        if (Physics.LineLineIntersect(new Vector2(Game1.cameraPosition.X, Game1.cameraPosition.Y), new Vector2(capsule_.Position.X, capsule_.Position.Y),
                            new Vector2(right, top), new Vector2(right, bottom), ref collisionNormal, out collisionPoint))
                        {
                            capsuleIndicator_.Position = new Vector3(collisionPoint.X, collisionPoint.Y, 0);
                        }
                    }
                    else
                    {
                        if (Physics.LineLineIntersect(new Vector2(Game1.cameraPosition.X, Game1.cameraPosition.Y), new Vector2(capsule_.Position.X, capsule_.Position.Y),
                            new Vector2(left, top), new Vector2(left, bottom), ref collisionNormal, out collisionPoint))
                        {
                            capsuleIndicator_.Position = new Vector3(collisionPoint.X, collisionPoint.Y, 0);
                        }
                    }

                    #endregion
                    #region angle

                    Vector2 baseVector = Vector2.UnitY;
                    Vector2 targetVector = Vector2.Zero;
                    targetVector.X = capsule_.Position.X - Game1.cameraPosition.X;
                    targetVector.Y = capsule_.Position.Y - Game1.cameraPosition.Y;
                    targetVector.Normalize();
                    double dotProduct = Vector2.Dot(baseVector, targetVector);
                    float angle = (float)Math.Acos(dotProduct);

                    if (Vector2.Dot(Vector2.UnitX, targetVector) < 0)
                    {
                        angle = MathHelper.TwoPi - angle;
                    }

                    capsuleIndicator_.Yaw = angle;
                    #endregion
                }
            }
            else if (capsule_.Active == false)
            {
                #region clear all endpoint arrows
                // No capsule in play: hide the drop-off and capsule arrows and show one arrow per
                // customer still waiting.
                for (int i = 0; i < endpoints_.Count; ++i)
                {
                    endpointIndicators_[i].Alpha = 0;
                }
                capsuleIndicator_.Alpha = 0;
                #endregion
                for (int index = 0; index < customers_.Count; ++index)
                {
                    // Picked-up customers keep a hidden arrow, so arrow indices stay aligned with
                    // customers_.
                    if (customers_[index].active == false)
                    {
                        customerIndicators_[index].Alpha = 0;
                        continue;
                    }
                    customerIndicators_[index].Alpha = 1;
                    float left = horizontalScale * -Game1.SCREEN_WIDTH / 2 + Game1.cameraPosition.X + horizontalOffset;
                    float right = horizontalScale * Game1.SCREEN_WIDTH / 2 + Game1.cameraPosition.X - horizontalOffset;
                    float top = verticalScale * Game1.SCREEN_HEIGHT / 2 + Game1.cameraPosition.Y - verticalOffset;
                    float bottom = verticalScale * -Game1.SCREEN_HEIGHT / 2 + Game1.cameraPosition.Y + verticalOffset;
                    // Each waiting customer is placed on screen or on the border on its own, with
                    // the same bounds and angle rule as the drop-off arrow.
                    if (customers_[index].pos.X > left && customers_[index].pos.X < right && customers_[index].pos.Y > bottom && customers_[index].pos.Y < top)
                    {
                        // On screen, the arrow sits 18 units above the customer.
                        customerIndicators_[index].Position = customers_[index].pos + new Vector3(0, 18, 0);
                        customerIndicators_[index].Yaw = MathHelper.Pi;
                    }
                    else
                    {
                        #region collision

                        Vector3 collisionNormal = Vector3.Up;
                        Vector2 collisionPoint = Vector2.Zero;
                        if (customers_[index].pos.Y > Game1.cameraPosition.Y)
                        {
                            if (Physics.LineLineIntersect(new Vector2(Game1.cameraPosition.X, Game1.cameraPosition.Y), new Vector2(customers_[index].pos.X, customers_[index].pos.Y),
                                new Vector2(left, top), new Vector2(right, top), ref collisionNormal, out collisionPoint))
                            {
                                customerIndicators_[index].Position = new Vector3(collisionPoint.X, collisionPoint.Y, 0);
                            }
                        }
                        else
                        {
                            if (Physics.LineLineIntersect(new Vector2(Game1.cameraPosition.X, Game1.cameraPosition.Y), new Vector2(customers_[index].pos.X, customers_[index].pos.Y),
                                new Vector2(left, bottom), new Vector2(right, bottom), ref collisionNormal, out collisionPoint))
                            {
                                customerIndicators_[index].Position = new Vector3(collisionPoint.X, collisionPoint.Y, 0);
                            }
                        }
                        if (customers_[index].pos.X > Game1.cameraPosition.X)
                        {
                            if (Physics.LineLineIntersect(new Vector2(Game1.cameraPosition.X, Game1.cameraPosition.Y), new Vector2(customers_[index].pos.X, customers_[index].pos.Y),
                                new Vector2(right, top), new Vector2(right, bottom), ref collisionNormal, out collisionPoint))
                            {
                                customerIndicators_[index].Position = new Vector3(collisionPoint.X, collisionPoint.Y, 0);
                            }
                        }
                        else
                        {
                            if (Physics.LineLineIntersect(new Vector2(Game1.cameraPosition.X, Game1.cameraPosition.Y), new Vector2(customers_[index].pos.X, customers_[index].pos.Y),
                                new Vector2(left, top), new Vector2(left, bottom), ref collisionNormal, out collisionPoint))
                            {
                                customerIndicators_[index].Position = new Vector3(collisionPoint.X, collisionPoint.Y, 0);
                            }
                        }

                        #endregion
                        #region angle

                        Vector2 baseVector = Vector2.UnitY;
                        Vector2 targetVector = Vector2.Zero;
                        targetVector.X = customers_[index].pos.X - Game1.cameraPosition.X;
                        targetVector.Y = customers_[index].pos.Y - Game1.cameraPosition.Y;
                        targetVector.Normalize();
                        double dotProduct = Vector2.Dot(baseVector, targetVector);
                        float angle = (float)Math.Acos(dotProduct);

                        if (Vector2.Dot(Vector2.UnitX, targetVector) < 0)
                        {
                            angle = MathHelper.TwoPi - angle;
                        }
                        customerIndicators_[index].Yaw = angle;
                        #endregion

                    }

                }
            }
            else
            {
                #region clear all endpoint arrows
                // Capsule active but not yet pickable: drop-off arrows are hidden while the
                // capsule and customer arrows keep their last alpha.
                for (int i = 0; i < endpoints_.Count; ++i)
                {
                    endpointIndicators_[i].Alpha = 0;
                }
                #endregion
            }
        }

        ///<summary>
        ///Shuts off taxi sound and vibration.
        ///</summary>
        public void killTaxi()
        {
            // Stops the taxi's sound and controller vibration only; the level state is not
            // changed.
            taxi_.shutOffSound();
            taxi_.shutOffVibration();
        }
        /*
         * game's update method
         */
        /// <summary>
        /// update all in-game objects
        /// </summary>
        public void update(GameTime gameTime)
        {
            #region update music playing volume
            // musicTimer_ is the time for the current song. This is used for the game song loop.
            musicTimer_ += gameTime.ElapsedGameTime;
            
            // pause the game if you hit the start button
            if (Game1.Controller1.startPressedEvent())
            {
                // Music is paused before the state machine switches to its pause state; the rest
                // of this update still runs.
                pauseMusic();
                StateMachine.pauseGame();
            }
            // This code handles the music looping. The inner if is for levels with intro music, if those levels 
            // are just starting, the game starts the intro music. If the timer is non-zero, continue the game song 
            // if you've finished listening to the intro song.
            // We use two instances of the game song so that there is no audible gap at the loop point.
            // We set the first one with looping on, and it gets started at the loop. At the desired time, it starts 
            // the second instance and stops itself. Then, the next time the timer is zeroed on the song, the cycle repeats.
            if (!endLevel_)
            {
                if (intro_)
                {
                    // timer_ is zero only on the first update, because it is advanced by
                    // Game1.FRAME_TIME further down in the same update.
                    if (timer_ == 0)
                    {
                        introSongInstance_.Volume = Game1.volume;
                        introSongInstance_.Play();
                    }
                    else if (musicTimer_.TotalMilliseconds >= (introSong_.Duration.TotalMilliseconds - SONG_BUFFER_LENGTH) && !musicPlaying_)
                    {
                        // The game song starts 1600 ms before the intro ends, and musicTimer_
                        // restarts so the loop timing below counts from this start.
                        gameSongInstance_.Volume = Game1.volume;
                        gameSongInstance_.Play();
                        musicPlaying_ = true;
                        musicTimer_ = new TimeSpan(0);
                    }
                }
                else
                {
                    if (timer_ == 0)
                    {
                        gameSongInstance_.Volume = Game1.volume;
                        gameSongInstance_.Play();
                        musicPlaying_ = true;
                    }
                }
                // Example: for a 60000 ms song with LOOP_BUFFER_LENGTH 600, the next copy starts
                // when musicTimer_ reaches 60000 - (1600 + 600) = 57800 ms, 2.2 s before the
                // current one reaches its end.
                if (!gameSongInstance_.IsDisposed && musicPlaying_ && musicTimer_.TotalMilliseconds >= (gameSong_.Duration.TotalMilliseconds - (SONG_BUFFER_LENGTH + LOOP_BUFFER_LENGTH)))
                {
                    // If the main instance is still playing, the second copy is started; otherwise
                    // the main instance is started again.
                    if (gameSongInstance_.State == SoundState.Playing)
                    {
                        gameSongInstance2_.Volume = Game1.volume;
                        gameSongInstance2_.Play();
                    }
                    else
                    {
                        gameSongInstance_.Volume = Game1.volume;
                        gameSongInstance_.Play();
                    }
                    musicTimer_ = new TimeSpan(0);
                }
            }
            #endregion
            #region update camera            
            // Two players: the camera centres between the taxis and zooms by their distance.
            // Example: taxis at (0,0) and (100,0) give centre (50,0) and zoom 100.
            if (twoPlayers_)
            {
                #region Twoplayer camera
                Vector2 tPos1 = Vector2.Zero;
                Vector2 tPosTwo = Vector2.Zero;
                tPos1.X = taxi_.Position.X;
                tPosTwo.X = taxiTwo_.Position.X;

                tPos1.Y = taxi_.Position.Y;
                tPosTwo.Y = taxiTwo_.Position.Y;
                Vector2 camVec = tPosTwo - tPos1;
                float zoomLength = camVec.Length();
                tPos1 += camVec / 2;
                Game1.setCameraPosition(tPos1);

                Game1.setZoom(zoomLength);
                #endregion
            }
            else if (endLevel_ == false)
            {

                #region One Player
                // Zoom and pan the camera to fit the level and keep the taxi on-screen
                float wideScreenWidthToHeightRatio = 1280.0f / 720.0f;
                // The horizontal border is scaled by the screen's aspect ratio against 16:9. At
                // 1280 by 720 it is 265, so the camera centre stays between -225 and 225; at 640
                // by 480 it is 265 * 0.75 = 198.75.
                float regularScreenWidthToHeightRatio = (float)Game1.SCREEN_WIDTH / Game1.SCREEN_HEIGHT;

                float cameraHorizBorder = 265 * (regularScreenWidthToHeightRatio / wideScreenWidthToHeightRatio);
                float cameraVertBorder = 140;

                // With the vertical border the camera centre stays between MIN_LEVEL_Y + 140 and
                // 340, for example -335 to 340 when MIN_LEVEL_Y is -475.
                Game1.moveCamera(taxi_.Position, MIN_LEVEL_X + cameraHorizBorder, MAX_LEVEL_X - cameraHorizBorder, MIN_LEVEL_Y + cameraVertBorder, MAX_LEVEL_Y - cameraVertBorder);
                #endregion
            }
            #endregion
            HUD_.update();
            //increment timer
            if (!endLevel_)
                timer_ += Game1.FRAME_TIME;

            // A time-out ends the level as a loss; endLevel_ then stops the timer and keeps this
            // from firing again.
            if (endLevel_ == false && levelEndTime_ - timer_ <= 0)
            {
                endLevel(false);
            }
            #region update moving obstacles
            // Obstacles move before the taxi and capsule are tested against them later in this
            // frame.
            for (int i = 0; i < obstacles_.Count; ++i)
            {
                obstacles_[i].update();
            }
            #endregion
            #region update capsule
            if (Capsule.Active)
            {
                capsule_.update(gravitySources_);
            }

            #endregion
            #region update taxi
            // Taxi one reads Controller1 and the shared gravity sources.
            taxi_.update(Game1.Controller1, gravitySources_);
            // A loss from health runs out is reported to lostLevel as true, and a loss from fuel
            // as false (see endLevel). The last burn can leave fuel just below zero, so an empty
            // tank is any fuel at or below zero.
            if (!endLevel_ && (taxi_.Health <= 0 || taxi_.Fuel <= 0))
            {
                endLevel(false);
            }
            // Keeps the taxi one unit inside the level and stops its motion along the clamped
            // axis. Example: X = 495 becomes 489 with Move.X = 0.
            if (taxi_.Position.X > MAX_LEVEL_X - 1)
            {
                Vector3 position = taxi_.Position;
                position.X = MAX_LEVEL_X - 1;
                taxi_.Position = position;
                Vector2 move = taxi_.Move;
                move.X = 0;
                taxi_.Move = move;

            }
            else if (taxi_.Position.X < MIN_LEVEL_X + 1)
            {
                Vector3 position = taxi_.Position;
                position.X = MIN_LEVEL_X + 1;
                taxi_.Position = position;
                Vector2 move = taxi_.Move;
                move.X = 0;
                taxi_.Move = move;
            }
            if (taxi_.Position.Y > MAX_LEVEL_Y - 1)
            {
                Vector3 position = taxi_.Position;
                position.Y = MAX_LEVEL_Y - 1;
                taxi_.Position = position;
                Vector2 move = taxi_.Move;
                move.Y = 0;
                taxi_.Move = move;

            }
            else if (taxi_.Position.Y < MIN_LEVEL_Y + 1)
            {
                Vector3 position = taxi_.Position;
                position.Y = MIN_LEVEL_Y + 1;
                taxi_.Position = position;
                Vector2 move = taxi_.Move;
                move.Y = 0;
                taxi_.Move = move;
            }
            #endregion
            #region update capsule
            // The capsule is clamped the same way, whether or not it is active.
            if (capsule_.Position.X > MAX_LEVEL_X - 1)
            {
                Vector3 position = capsule_.Position;
                position.X = MAX_LEVEL_X - 1;
                capsule_.Position = position;
                Vector2 move = capsule_.Move;
                move.X = 0;
                capsule_.Move = move;

            }
            else if (capsule_.Position.X < MIN_LEVEL_X + 1)
            {
                Vector3 position = capsule_.Position;
                position.X = MIN_LEVEL_X + 1;
                capsule_.Position = position;
                Vector2 move = capsule_.Move;
                move.X = 0;
                capsule_.Move = move;
            }
            if (capsule_.Position.Y > MAX_LEVEL_Y - 1)
            {
                Vector3 position = capsule_.Position;
                position.Y = MAX_LEVEL_Y - 1;
                capsule_.Position = position;
                Vector2 move = capsule_.Move;
                move.Y = 0;
                capsule_.Move = move;

            }
            else if (capsule_.Position.Y < MIN_LEVEL_Y + 1)
            {
                Vector3 position = capsule_.Position;
                position.Y = MIN_LEVEL_Y + 1;
                capsule_.Position = position;
                Vector2 move = capsule_.Move;
                move.Y = 0;
                capsule_.Move = move;
            }
            #endregion

            // Arrows are placed from this frame's clamped positions but from pickupCapsule_ as set
            // in the previous frame's customer loop.
            updateArrows();

            #region collide taxi with walls
            // getTaxiBox returns the shared box; it serves both the wall and obstacle tests below
            // before getCapsuleBox overwrites it.
            objectLines = getTaxiBox(taxi_);
            Vector2 taxiPos = Vector2.Zero;
            taxiPos.X = taxi_.Position.X;
            taxiPos.Y = taxi_.Position.Y;
            Vector2 penetration = Vector2.Zero;
            // The cell is found from the position already clamped above. For example, x = 0 gives
            // (0 + 490) / 100 = 4.9, which becomes column 4. The clamp to MAX_LEVEL_X - 1 keeps
            // the index at most 9: (489 + 490) / 100 = 9.79, which becomes 9. Checking collision
            // before the clamp could index past the grid.
            if (Physics.checkMapCollisionTwo(buckets_[(int)((taxi_.Position.X - MIN_LEVEL_X) / RIGHT_BUCKET_STEP)][(int)(taxi_.Position.Y - MIN_LEVEL_Y) / UP_BUCKET_STEP].lines, objectLines, out collisionNormal, out collisionPoint, Vector3.Up, taxiPos, out penetration, taxi_))
            {
                taxi_.handleCollision(collisionNormal, collisionPoint, Game1.Controller1, penetration);
            }

            #endregion
            #region Collide taxi with Obstacles
            // Every obstacle is tested; several can report hits in the same frame, and each one
            // calls handleObstacleCollision.
            for (int i = 0; i < obstacles_.Count; ++i)
            {
                if (Physics.checkObstacleCollision(obstacles_[i].CollisionData, objectLines, out collisionNormal, out collisionPoint, new Vector3(obstacles_[i].MovVector, 0), obstacles_[i]))
                {
                    taxi_.handleObstacleCollision(collisionNormal, collisionPoint, Game1.Controller1, obstacles_[i]);
                }
            }
            #endregion

            if (capsule_.Active)
            {
                #region Update capsule Stuff
                // Delivery happens when the active capsule comes within 10 units of the drop-off
                // for the last picked-up customer.
                if (checkEndpoints())
                {
                    capsule_.Active = false;
                    #region add Smoke
                    Game1.smoke2.AddParticles(new Vector2(capsule_.Position.X, capsule_.Position.Y));
                    #endregion
                    customerCount_++;
                    // customerCount_ only grows by one at a time, so this equality is met at most
                    // once per level.
                    if (customerCount_ == levelCustomers_)
                    {
                        endLevel(true);
                    }
                }
                collisionNormal = Vector3.Zero;
                #region check collision capsule with walls
                objectLines = getCapsuleBox(capsule_);
                Vector2 capsulePos = Vector2.Zero;
                capsulePos.X = capsule_.Position.X;
                capsulePos.Y = capsule_.Position.Y;
                Vector2 capPenetration = Vector2.Zero;
                // The capsule's cell is found from its clamped position like the taxi's; the
                // penetration value from this test is not passed on.
                if (Physics.checkMapCollision(buckets_[(int)(capsule_.Position.X - MIN_LEVEL_X) / RIGHT_BUCKET_STEP][(int)(capsule_.Position.Y - MIN_LEVEL_Y) / UP_BUCKET_STEP].lines, objectLines, out collisionNormal, out collisionPoint, Vector3.Up, capsulePos, out capPenetration))
                {
                    capsule_.handleCollision(collisionNormal, collisionPoint);
                }
                #endregion
                #region Capsule Collide with Obstacles

                for (int i = 0; i < obstacles_.Count; ++i)
                {
                    if (Physics.checkObstacleCollision(obstacles_[i].CollisionData, objectLines, out collisionNormal, out collisionPoint, new Vector3(obstacles_[i].MovVector, 0), obstacles_[i]))
                    {
                        capsule_.handleObstacleCollision(collisionNormal, collisionPoint, obstacles_[i]);
                    }
                }
                #endregion
                #endregion
            }
            // One pass per customer handles both the capsule pickup and the customer pickups.
            for (int i = 0; i < customers_.Count; ++i)
            {
                float distance = 0;
                // Recomputed on each iteration; the value left after the last customer is what
                // updateArrows reads on the next frame.
                pickupCapsule_ = false;
                // The capsule becomes pickable once capsule_.Time exceeds 52; within 20 units the
                // taxi takes it back and it is deactivated, so later iterations skip this.
                if (capsule_.Active && capsule_.Time > 52)
                {
                    pickupCapsule_ = true;
                    distance = (taxi_.Position - capsule_.Position).LengthSquared();
                    if (distance < PICKUP_RANGE)
                    {
                        taxi_.pickupCustomer();
                        capsule_.Active = false;
                    }
                }
                // Collected customers neither animate nor take part in pickups.
                if (!customers_[i].active)
                {
                    continue;
                }
                #region update float Animations
                // Float animations advance a fixed 6 ms per update, independent of gameTime.
                customers_[i].floatAnimation.Update(TimeSpan.FromMilliseconds(6), true);
                #endregion
                #region pickupCustomer
                distance = (taxi_.Position - customers_[i].pos).LengthSquared();
                // A customer is picked up within 20 units (400 squared) only when the taxi is
                // empty and no capsule is in play. Example: a taxi 15 units away gives 225 < 400.
                if (distance < PICKUP_RANGE && !taxi_.HasCustomer && !capsule_.Active)
                {
                    // The struct is copied, changed and written back because a List indexer
                    // returns a copy.
                    Customer cust = customers_[i];
                    cust.active = false;
                    customers_[i] = cust;
                    // customerIndex_ also selects the drop-off used by updateArrows and
                    // checkEndpoints.
                    customerIndex_ = i;
                    taxi_.pickupCustomer(cust);
                }
                #endregion
            }
            // Second taxi: Controller2 input, clamping, wall collision and direct pickups.
            if (twoPlayers_)
            {
                taxiTwo_.update(Game1.Controller2, gravitySources_);
                // The second taxi is held one unit inside the level edges, as taxi one is, so its
                // cell index stays inside the grid.
                taxiTwo_.Position = new Vector3(Math.Max(MIN_LEVEL_X + 1, Math.Min(MAX_LEVEL_X - 1, taxiTwo_.Position.X)), Math.Max(MIN_LEVEL_Y + 1, Math.Min(MAX_LEVEL_Y - 1, taxiTwo_.Position.Y)), taxiTwo_.Position.Z);
                #region collide TaxiTwo with walls
                // objectLines now holds taxi two's box, replacing the capsule box built above.
                objectLines = getTaxiBox(taxiTwo_);
                Vector2 taxiPos2 = Vector2.Zero;
                taxiPos2.X = taxiTwo_.Position.X;
                taxiPos2.Y = taxiTwo_.Position.Y;
                Vector2 penetration2 = Vector2.Zero;
                // Taxi two's cell index uses its clamped position, as taxi one's does.
                if (Physics.checkMapCollision(buckets_[(int)(taxiTwo_.Position.X - MIN_LEVEL_X) / RIGHT_BUCKET_STEP][(int)(taxiTwo_.Position.Y - MIN_LEVEL_Y) / UP_BUCKET_STEP].lines, objectLines, out collisionNormal, out collisionPoint, Vector3.Up, taxiPos2, out penetration2))
                {
                    taxiTwo_.handleCollision(collisionNormal, collisionPoint, Game1.Controller2, penetration2);
                }
                #endregion
                #region pickupCustomer
                for (int i = 0; i < customers_.Count; ++i)
                {
                    if (!customers_[i].active)
                    {
                        continue;
                    }

                    float distance = (taxiTwo_.Position - customers_[i].pos).LengthSquared();
                    // For taxi two, reaching a customer counts as a completed delivery at once;
                    // there is no drop-off step and no empty-taxi condition.
                    if (distance < PICKUP_RANGE)
                    {
                        Customer cust = customers_[i];
                        cust.active = false;
                        customers_[i] = cust;

                        ++customerCount_;
                        if (customerCount_ == levelCustomers_)
                        {
                            endLevel(true);
                        }
                    }
                }
                #endregion
            }
            #region fuel

            // Every refuel point within 10 units (100 squared) adds fuel and health once per
            // frame, so overlapping points each add.
            for (int i = 0; i < refuelPoints_.Count; ++i)
            {
                if ((refuelPoints_[i] - taxi_.Position).LengthSquared() < REFUEL_DISTANCE)
                {

                    taxi_.addFuel();
                    taxi_.addHealth();
                }
            }
            #endregion
        }
        /*
         * game's draw method
         */
        /// <summary>
        /// draw all in-game objects
        /// </summary>
        public void draw(List<PointLight> lightList, int maxLights, GraphicsDevice graphics)
        {
            // The HUD background goes first so the scene draws over it.
            HUD_.drawBackground();
            #region draw capsule
            if (capsule_.Active)
            {
                capsule_.draw(lightList, maxLights, graphics);
            }
            #endregion

            // Draw order: capsule, taxi two, level model, taxi one, obstacles, customers, then the
            // sprite manager with the arrows.
            if (twoPlayers_)
            {
                taxiTwo_.draw(lightList, 8, graphics);
            }
            model_.draw(lightList, 8);

            taxi_.draw(lightList, 8, graphics);
            for (int i = 0; i < obstacles_.Count; ++i)
            {
                obstacles_[i].draw(lightList, 8);
            }

            #region draw customers
            foreach (Customer customer in customers_)
            {
                if (customer.active)
                {
                    // Compute an avatar rendering world matrix from the bone position, height scale and 3D schematic scaling.
                    Matrix world = Matrix.CreateFromYawPitchRoll(MathHelper.Pi, MathHelper.PiOver4, 0) *
                                                                    Matrix.CreateScale(10) *
                                                                    Matrix.CreateTranslation(customer.pos);
                    // Bone transforms come from each customer's float animation; the wave
                    // animation supplies only the facial expression.
                    currentBoneTransforms = customer.floatAnimation.BoneTransforms;
                    customer.avatarRenderer.World = world;
                    customer.avatarRenderer.View = Game1.cameraViewMatrix;
                    customer.avatarRenderer.Projection = Game1.cameraProjectionMatrix;
                    customer.avatarRenderer.Draw(currentBoneTransforms, customer.waveAnimation.Expression);
                }

            }
            #endregion
            // Draws the registered sprites, which include this level's arrow indicators.
            StateMachine.spriteManager.draw();
        }
        /// <summary>
        /// Draws the HUD and the countdown: remaining milliseconds divided by 1000 and truncated,
        /// e.g. 280999 - 1500 shows 279.
        /// </summary>
        public void drawHUD(List<PointLight> lightList, int maxLights, GraphicsDevice graphics)
        {
            HUD_.draw();

            #region get real time to show
            Font.Begin();
            Font.Draw(FontStyle.GameCountDown, 1740, Game1.SAFE_ZONE_HORIZONTAL + TIME_Y_OFFSET, String.Format("{0:0}", (int)((levelEndTime_ - timer_) / 1000)));
            Font.End();
            #endregion
        }
        #endregion

        #region functions
        /// <summary>
        /// True when the capsule is within 10 units, by plain distance, of the drop-off for
        /// customerIndex_.
        /// </summary>
        private bool checkEndpoints()
        {
            if ((capsule_.Position - endpoints_[customerIndex_]).Length() < ENDPOINT_RANGE)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Maps a level number to its data folder name. Trial mode uses its own three-level order,
        /// and any other number falls back to LevelFive in trial or LevelFour in full mode.
        /// </summary>
        public static string getLevelName(int levelNumber)
        {
            if (Guide.IsTrialMode)
            {
                switch (levelNumber)
                {
                    case 0:
                        return "LevelFour";
                    case 1:
                        return "LevelOne";
                    case 2:
                        return "LevelTen";
                    default:
                        return "LevelFive";
                }
            }
            // Full-mode order. The names do not follow the numbers: level number 2 is LevelOne and
            // 6 is LevelThree.
            switch (levelNumber)
            {
                case 0:
                    return "LevelFour";
                case 1:
                    return "LevelTwo";
                case 2:
                    return "LevelOne";
                case 3:
                    return "LevelSeven";
                case 4:
                    return "LevelEight";
                case 5:
                    return "LevelSix";
                case 6:
                    return "LevelThree";
                case 7:
                    return "LevelNine";
                case 8:
                    return "LevelEleven";
                case 9:
                    return "LevelFive";
                case 10:
                    return "LevelTen";
                case 11:
                    return "LevelTwelve";
                default:
                    return "LevelFour";
            }
        }
        /// <summary>
        /// Returns 2, 1 or 0 stars by testing the elapsed milliseconds strictly below the two
        /// thresholds. Example for level 0: 100000 gives 2, 200000 gives 1, 250000 gives 0.
        /// </summary>
        public static int getStarRating(int level, int timer)
        {
            int[] times = getStarTimes(level);

            if (timer < times[0])
            {
                return 2;
            }
            else if (timer < times[1])
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// Returns the two-star and one-star limits in milliseconds. Trial entries match the
        /// full-mode entries for the same level name, e.g. trial 1 and full 2 are both LevelOne
        /// with 240000 and 300000.
        /// </summary>
        static int[] getStarTimes(int levelNumber)
        {
            int[] times = new int[2];
            if (Guide.IsTrialMode)
            {
                switch (levelNumber)
                {
                    case 0:
                        times[0] = 110000;
                        times[1] = 250000;
                        break;
                    case 1:
                        times[0] = 240000;
                        times[1] = 300000;
                        break;
                    case 2:
                        times[0] = 200000;
                        times[1] = 230000;
                        break;
                    default:
                        times[0] = 20000;
                        times[1] = 25000;
                        break;
                }
            }
            else
            {
                // Full-mode thresholds per level number; unknown numbers get 200000 and 250000.
                switch (levelNumber)
                {
                    case 0:
                        times[0] = 110000;
                        times[1] = 250000;
                        break;
                    case 1:
                        times[0] = 275000;
                        times[1] = 400000;
                        break;
                    case 2:
                        times[0] = 240000;
                        times[1] = 300000;
                        break;
                    case 3:
                        times[0] = 245000;
                        times[1] = 290000;
                        break;
                    case 4:
                        times[0] = 320000;
                        times[1] = 400000;
                        break;
                    case 5:
                        times[0] = 220000;
                        times[1] = 250000;
                        break;
                    case 6:
                        times[0] = 190000;
                        times[1] = 220000;
                        break;
                    case 7:
                        times[0] = 320000;
                        times[1] = 375000;
                        break;
                    case 8:
                        times[0] = 325000;
                        times[1] = 355000;
                        break;
                    case 9:
                        times[0] = 180000;
                        times[1] = 230000;
                        break;
                    case 10:
                        times[0] = 200000;
                        times[1] = 230000;
                        break;
                    case 11:
                        times[0] = 450000;
                        times[1] = 600000;
                        break;
                    default:
                        times[0] = 200000;
                        times[1] = 250000;
                        break;
                }
            }
            return times;
        }
        /// <summary>
        /// Start position for both taxis by level number. As with star times, trial numbers reuse
        /// the full-mode values for the same level: trial 1 and full 2 both start at (-107, 219).
        /// Full-mode numbers 9 and 10 fall to the default.
        /// </summary>
        private Vector3 getStartPosition(int levelNumber)
        {
            Vector3 pos = Vector3.Zero;
            if (Guide.IsTrialMode)
            {
                switch (levelNumber)
                {
                    case 0:
                        pos = new Vector3(-361, -455, 0);
                        break;
                    case 1:
                        pos = new Vector3(-107, 219, 0);
                        break;
                    case 2:
                        pos = new Vector3(-100, 500, 0);
                        break;
                    default:
                        pos = new Vector3(0, 400, 0);
                        break;
                }
            }
            else
            {
                switch (levelNumber)
                {
                    case 0:
                        pos = new Vector3(-361, -455, 0);
                        break;
                    case 1:
                        pos = new Vector3(-218, 355, 0);
                        break;
                    case 2:
                        pos = new Vector3(-107, 219, 0);
                        break;
                    case 3:
                        pos = new Vector3(-276, -105, 0);
                        break;
                    case 4:
                        pos = new Vector3(-35, 325, 0);
                        break;
                    case 5:
                        pos = new Vector3(-23, 412, 0);
                        break;
                    case 6:
                        pos = new Vector3(-67, 432, 0);
                        break;
                    case 7:
                        pos = new Vector3(-232, 340, 0);
                        break;
                    case 8:
                        pos = new Vector3(0, 500, 0);
                        break;
                    case 11:
                        pos = new Vector3(140, 458, 0);
                        break;
                    default:
                        pos = new Vector3(-100, 500, 0);
                        break;
                }
            }
            return pos;
        }
        /// <summary>
        /// Loads the level's game song and, in full mode, sets LOOP_BUFFER_LENGTH from the matching
        /// constant; trial mode and unknown numbers leave it at 0. The constructor calls this
        /// before anything reads the value.
        /// </summary>
        private SoundEffect getLevelSong(Game1 loader, int levelNumber)
        {
            if (Guide.IsTrialMode)
            {
                switch (levelNumber)
                {
                    case 0:
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicWaltz");
                    case 1:
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicJazzy");
                    case 2:
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicSpaceyMain");
                    default:
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicWaltz");
                }
            }
            else
            {
                // Numbers 0 to 7 cycle through Waltz, Title and Jazzy with their matching buffer
                // constants, and numbers 8 to 11 use CosmicSpaceyMain with the 700 ms buffer.
                switch (levelNumber)
                {
                    case 0:
                        LOOP_BUFFER_LENGTH = LOOP_TWO_BUFFER_LENGTH;
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicWaltz");
                    case 1:
                        LOOP_BUFFER_LENGTH = LOOP_ONE_BUFFER_LENGTH;
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicTitle");
                    case 2:
                        LOOP_BUFFER_LENGTH = LOOP_THREE_BUFFER_LENGTH;
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicJazzy");
                    case 3:
                        LOOP_BUFFER_LENGTH = LOOP_TWO_BUFFER_LENGTH;
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicWaltz");
                    case 4:
                        LOOP_BUFFER_LENGTH = LOOP_ONE_BUFFER_LENGTH;
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicTitle");
                    case 5:
                        LOOP_BUFFER_LENGTH = LOOP_THREE_BUFFER_LENGTH;
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicJazzy");
                    case 6:
                        LOOP_BUFFER_LENGTH = LOOP_TWO_BUFFER_LENGTH;
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicWaltz");
                    case 7:
                        LOOP_BUFFER_LENGTH = LOOP_ONE_BUFFER_LENGTH;
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicTitle");
                    case 8:
                        LOOP_BUFFER_LENGTH = LOOP_FOUR_BUFFER_LENGTH;
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicSpaceyMain");
                    case 9:
                        LOOP_BUFFER_LENGTH = LOOP_FOUR_BUFFER_LENGTH;
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicSpaceyMain");
                    case 10:
                        LOOP_BUFFER_LENGTH = LOOP_FOUR_BUFFER_LENGTH;
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicSpaceyMain");
                    case 11:
                        LOOP_BUFFER_LENGTH = LOOP_FOUR_BUFFER_LENGTH;
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicSpaceyMain");
                    // Unknown numbers load CosmicWaltz and keep the buffer at 0.
                    default:
                        return loader.Content.Load<SoundEffect>(@"Music\CosmicWaltz");
                }
            }
        }

        // Adjust the volume for all the music.
        public static void setVolume(float volume)
        {
            // Applies Game1.volume to each song instance that exists and is not disposed.
            if (gameSongInstance_ != null && !gameSongInstance_.IsDisposed)
            {
                gameSongInstance_.Volume = Game1.volume;
            }
            if (gameSongInstance2_ != null && !gameSongInstance2_.IsDisposed)
            {
                gameSongInstance2_.Volume = Game1.volume;
            }
            if (introSongInstance_ != null && !introSongInstance_.IsDisposed)
            {
                introSongInstance_.Volume = Game1.volume;
            }
        }

        /// <summary>
        /// Returns the index of the first stored segment with the same endpoints in either
        /// direction, or -1. Coordinates must match exactly as floats, so edges built from shared
        /// vertices match, while ones that differ by rounding do not. Example: (0,0)-(10,0) matches
        /// a stored (10,0)-(0,0).
        /// </summary>
        public static int checkDuplicateLines(LineSegment line, List<LineSegment> lines_)
        {
            int lineNumber = -1;
            for (int i = 0; i < lines_.Count; ++i)
            {
                LineSegment line2 = lines_[i];
                if (line.a.X == line2.a.X && line.a.Y == line2.a.Y)
                {
                    if (line.b.X == line2.b.X && line.b.Y == line2.b.Y)
                    {
                        lineNumber = i;
                        break;
                    }
                }
                else if (line.a.X == line2.b.X && line.a.Y == line2.b.Y)
                {
                    if (line.b.X == line2.a.X && line.b.Y == line2.a.Y)
                    {
                        lineNumber = i;//duplicated
                        break;
                    }
                }
            }
            return lineNumber;
        }

        /// <summary>
        /// Builds the four edges of the taxi's bounding rectangle in world space, corner 0 to 1, 1
        /// to 2, 2 to 3 and 3 back to 0, by adding the taxi position to each corner offset. The
        /// result is the shared box list, not a new list.
        /// </summary>
        List<LineSegment> getTaxiBox(Taxi taxi)
        {
            LineSegment newSeg = new LineSegment();

            //bottom
            newSeg.a.X = taxi.Position.X + taxi.BoundingRectangle[0].X;
            newSeg.a.Y = taxi.Position.Y + taxi.BoundingRectangle[0].Y;
            newSeg.b.X = taxi.Position.X + taxi.BoundingRectangle[1].X;
            newSeg.b.Y = taxi.Position.Y + taxi.BoundingRectangle[1].Y;
            // On the first call box is empty, so four placeholder entries are added to allow the
            // indexed writes below.
            if (box.Count == 0)
            {
                box.Add(newSeg);
                box.Add(newSeg);
                box.Add(newSeg);
                box.Add(newSeg);
            }
            box[0] = newSeg;
            //right
            newSeg.a.X = taxi.Position.X + taxi.BoundingRectangle[1].X;
            newSeg.a.Y = taxi.Position.Y + taxi.BoundingRectangle[1].Y;
            newSeg.b.X = taxi.Position.X + taxi.BoundingRectangle[2].X;
            newSeg.b.Y = taxi.Position.Y + taxi.BoundingRectangle[2].Y;
            box[1] = newSeg;
            //top
            newSeg.a.X = taxi.Position.X + taxi.BoundingRectangle[2].X;
            newSeg.a.Y = taxi.Position.Y + taxi.BoundingRectangle[2].Y;
            newSeg.b.X = taxi.Position.X + taxi.BoundingRectangle[3].X;
            newSeg.b.Y = taxi.Position.Y + taxi.BoundingRectangle[3].Y;
            box[2] = newSeg;
            //left
            newSeg.a.X = taxi.Position.X + taxi.BoundingRectangle[3].X;
            newSeg.a.Y = taxi.Position.Y + taxi.BoundingRectangle[3].Y;
            newSeg.b.X = taxi.Position.X + taxi.BoundingRectangle[0].X;
            newSeg.b.Y = taxi.Position.Y + taxi.BoundingRectangle[0].Y;
            box[3] = newSeg;

            return box;
        }

        /// <summary>
        /// Same as getTaxiBox for the capsule; it writes into the same box list, replacing the taxi
        /// edges.
        /// </summary>
        List<LineSegment> getCapsuleBox(Capsule capsule)
        {
            LineSegment newSeg = new LineSegment();

            //bottom
            newSeg.a.X = capsule.Position.X + capsule.BoundingRectangle[0].X;
            newSeg.a.Y = capsule.Position.Y + capsule.BoundingRectangle[0].Y;
            newSeg.b.X = capsule.Position.X + capsule.BoundingRectangle[1].X;
            newSeg.b.Y = capsule.Position.Y + capsule.BoundingRectangle[1].Y;
            // Whichever of the two box builders runs first fills the four placeholder entries.
            if (box.Count == 0)
            {
                box.Add(newSeg);
                box.Add(newSeg);
                box.Add(newSeg);
                box.Add(newSeg);
            }
            box[0] = newSeg;
            //right
            newSeg.a.X = capsule.Position.X + capsule.BoundingRectangle[1].X;
            newSeg.a.Y = capsule.Position.Y + capsule.BoundingRectangle[1].Y;
            newSeg.b.X = capsule.Position.X + capsule.BoundingRectangle[2].X;
            newSeg.b.Y = capsule.Position.Y + capsule.BoundingRectangle[2].Y;
            box[1] = newSeg;
            //top
            newSeg.a.X = capsule.Position.X + capsule.BoundingRectangle[2].X;
            newSeg.a.Y = capsule.Position.Y + capsule.BoundingRectangle[2].Y;
            newSeg.b.X = capsule.Position.X + capsule.BoundingRectangle[3].X;
            newSeg.b.Y = capsule.Position.Y + capsule.BoundingRectangle[3].Y;
            box[2] = newSeg;
            //left
            newSeg.a.X = capsule.Position.X + capsule.BoundingRectangle[3].X;
            newSeg.a.Y = capsule.Position.Y + capsule.BoundingRectangle[3].Y;
            newSeg.b.X = capsule.Position.X + capsule.BoundingRectangle[0].X;
            newSeg.b.Y = capsule.Position.Y + capsule.BoundingRectangle[0].Y;
            box[3] = newSeg;

            return box;
        }
        #endregion
    }
}
