/*
 * Runs the game's top-level flow between menus, level loading, play, pause and the end-of-level
 * card, keeping nearly all of it in static fields so menus and the running game can switch state
 * through static calls. Callers change state with the static methods, and each frame the host
 * calls update, draw and drawHUD on one instance, each of which switches on currState_. A level is
 * built over two drawHUD frames: newGame sets NEW_GAME and clears drawnLoad, the next drawHUD
 * draws the load screen, and the one after that calls executeNewGame to create the Game. update
 * also loops the menu song with two overlapping instances, and drawHUD counts down three warning
 * messages. The constructor has to run before the static methods that touch the sound instances or
 * the sprite batch, because it creates them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using SpaceTaxi.MenuSystem;
using System;
using System.Collections.Generic;

namespace SpaceTaxi
{
  class StateMachine
  {
    /// <summary>
    /// The menu that is updated and drawn in the MENU, PAUSED and END_GAME states; it is replaced
    /// with a new Menu whenever a different menu XML is needed.
    /// </summary>
    private static Menu menu_;

    public enum STATE { GAME, MENU, NEW_GAME, PAUSED, END_GAME };

    /// <summary>
    /// Path of the menu last opened through newMenu or the B button. It stays null until the first
    /// such call, so no menu music plays on the splash menu the constructor opens.
    /// </summary>
    private static string currentMenu_;

    /// <summary>
    /// Set by purchaseRequest and consumed by update once the Guide overlay is closed.
    /// </summary>
    static bool purchaseRequested_ = false;
    /// <summary>
    /// Frame counters for the three warnings; drawHUD shows a warning while its counter is above
    /// zero and counts it down.
    /// </summary>
    static int warningTimer_ = 0;
    static int saveWarningTimer_ = 0;
    static int disconnectWarningTimer_ = 0;

    private const bool MENU_ON = true;

    static Game game_;
    static Game1 loader_;
    /// <summary>
    /// Source size of the paused texture, which drawPauseScreen stretches to the full screen size
    /// below.
    /// </summary>
    int PAUSE_CARD_ACTUAL_WIDTH = 1920;
    int PAUSE_CARD_ACTUAL_HEIGHT = 1080;

    int PAUSE_CARD_WIDTH = Game1.SCREEN_WIDTH;
    int PAUSE_CARD_HEIGHT = Game1.SCREEN_HEIGHT;

    /// <summary>
    /// The level card is 25.1% by 21.2% of the screen, truncated; for a 1280x720 screen that is
    /// 321x152, drawn from a 483x230 source area.
    /// </summary>
    int LEVEL_CARD_WIDTH = (int)(Game1.SCREEN_WIDTH * .251);
    int LEVEL_CARD_HEIGHT = (int)(Game1.SCREEN_HEIGHT * .212);

    /// <summary>
    /// Index of the level being loaded or played. nextLevel adds one to it, restartLevel reuses it,
    /// and getLevelCard looks up its name.
    /// </summary>
    static int newLevel_ = 0;
    // Set by newTwoPlayerGame, so a restart or the next level keeps two players; a menu clears it.
    static bool twoPlayers_ = false;

    /* Control variables for title, levelcards, game, and end game score card */
    private const int LOAD_SCREEN_WIDTH = 1920;
    private const int LOAD_SCREEN_HEIGHT = 1080;
    
    private const float END_CARD_WIDTH = 989;
    private const float END_CARD_HEIGHT = 279;

    /// <summary>
    /// When newLevel_ equals LAST_LEVEL in the full game, or DEMO_LAST_LEVEL in trial mode,
    /// nextLevel shows the credits instead of loading another level.
    /// </summary>
    const int LAST_LEVEL = 11;
    const int DEMO_LAST_LEVEL = 2;

    /// <summary>
    /// The end card's texture size scaled by the screen ratios; drawEndScreen centres a rectangle
    /// of this size.
    /// </summary>
    private float END_CARD_ADJUSTED_WIDTH = END_CARD_WIDTH * Game1.SCREEN_X_RATIO;
    private float END_CARD_ADJUSTED_HEIGHT = END_CARD_HEIGHT * Game1.SCREEN_Y_RATIO;

    /// <summary>
    /// Milliseconds before the end of the menu song at which the other instance starts, so the two
    /// copies overlap by about a second and the loop has no gap.
    /// </summary>
    private const float SONG_BUFFER_LENGTH = 1000f;

    /// <summary>
    /// This counts drawHUD frames. At one frame every Game1.FRAME_TIME (26 ms) it is about three
    /// seconds.
    /// </summary>
    private const int WARNING_LENGTH = 115;

    /// <summary>
    /// All three warnings are drawn at the same spot, a quarter of the screen width in and 105
    /// pixels above the bottom.
    /// </summary>
    private const string WARNING_TEXT = "You must be signed into a Live enabled \n profile to purchase this game.";
    private const string SAVE_WARNING_TEXT = "You must pick a device to save your progress.";
    private const string DISCONNECT_WARNING_TEXT = "Current storage device was disconnected.\nRestart the game with the device connected \nto save.";

    /// <summary>
    /// One sprite batch shared by every instance; it is created only once, in the constructor.
    /// </summary>
    static SpriteBatch batch;
    static Texture2D loadScreen_;
    Texture2D pauseCard_;
    static Texture2D levelCard_;
    static Texture2D endScreen_;

    /// <summary>
    /// Chooses the branch taken in update, draw and drawHUD.
    /// </summary>
    static STATE currState_;


    static SoundEffect menuMusic_;
    static SoundEffectInstance menuMusicInstance_;
    /// <summary>
    /// Two instances of the same song, started alternately by update so one can begin before the
    /// other ends.
    /// </summary>
    static SoundEffectInstance menuMusicInstance2_;

    static SoundEffect fanfare_;
    static SoundEffectInstance fanfareInstance_;
    /// <summary>
    /// Time since the most recent menu song instance started; update advances it and compares it
    /// with the song length.
    /// </summary>
    static TimeSpan musicTimer_;
    public static SpriteManager spriteManager = new SpriteManager(Game1.spriteEffect);

    /// <summary>
    /// Whether the last GAME update ran in trial mode, so the first GAME frame after the game
    /// leaves trial mode goes to the main menu.
    /// </summary>
    bool wasTrial_ = false;

    /// <summary>
    /// gets current game state
    /// </summary>
    public static STATE CurrState { get { return currState_; } }

    /// <summary>
    /// False only between newGame and the next NEW_GAME drawHUD, so exactly one frame draws the
    /// load screen before the game is built.
    /// </summary>
    private static bool drawnLoad = true;

    /// <summary>
    /// creates a new state machine
    /// </summary>
    public StateMachine(Game1 loader)
    {
      fanfare_ = loader.Content.Load<SoundEffect>("Music\\CosmicFanfare");

      menuMusic_ = loader.Content.Load<SoundEffect>("Music\\CosmicTitle");

      fanfareInstance_ = fanfare_.CreateInstance();
      fanfareInstance_.IsLooped = false;
      // The instances do not loop on their own; update restarts them from its timer instead.
      menuMusicInstance_ = menuMusic_.CreateInstance();
      menuMusicInstance_.IsLooped = false;
      menuMusicInstance2_ = menuMusic_.CreateInstance();
      menuMusicInstance2_.IsLooped = false;
      musicTimer_ = new TimeSpan(0);

      // Trial mode opens a different splash menu.
      if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
      {
        menu_ = new Menu("Content/Splash.xml");
      }
      else
      {
        menu_ = new Menu("Content/SplashDemo.xml");
      }

      // The machine starts in MENU. currentMenu_ stays null here, which keeps the music off on the
      // splash screen.
      currState_ = STATE.MENU;

      loader_ = loader;

      if (loader_ != null)
      {
        IGraphicsDeviceService graphicsDevice = (IGraphicsDeviceService)loader_.Services.GetService(typeof(IGraphicsDeviceService));
        // Later instances reuse the existing batch, and none is made when loader is null.
        if (batch == null)
          batch = new SpriteBatch(graphicsDevice.GraphicsDevice);
      }
    }

    /// <summary>
    /// Only records the request; update acts on it once the Guide is closed.
    /// </summary>
    public static void purchaseRequest() { purchaseRequested_ = true; }

    /// <summary>
    /// Starts the process of creating a new game
    /// </summary>
    public static void newGame(int newLevel)
    {
      // In trial mode the purchase image takes the place of the load screen.
      if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
      {
        loadScreen_ = Game1.ContentManager.Load<Texture2D>("Content\\LoadScreen");
      }
      else
      {
        loadScreen_ = Game1.ContentManager.Load<Texture2D>("Content\\HUD\\purchase");
      }


      // Both menu song instances are disposed only when both are still live; update creates new
      // ones the next time the state is MENU.
      if (!menuMusicInstance_.IsDisposed && !menuMusicInstance2_.IsDisposed)
      {
        menuMusicInstance_.Dispose();
        menuMusicInstance2_.Dispose();
      }

      newLevel_ = newLevel;

      currState_ = STATE.NEW_GAME;
      // The next drawHUD draws the load screen, and the one after builds the game.
      drawnLoad = false;
    }

    /// <summary>
    /// Advances higher than current level
    /// </summary>
    public static void nextLevel()
    {
      fanfareInstance_.Stop();
      game_.unloadLevel();
      // Full game on level 11 or trial on level 2 goes to the credits; any other trial level goes
      // to the purchase menu; otherwise the next level loads, for example level 4 leads to
      // newGame(5).
      if ((!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode && newLevel_ == LAST_LEVEL) ||
        (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode && newLevel_ == DEMO_LAST_LEVEL))
      {
        StateMachine.newMenu("Content/Credits.xml");
      }
      else if (Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
      {
        StateMachine.newMenu("Content/Purchase.xml");
      }
      else
      {
        newGame(newLevel_ + 1);
      }
    }

    public static void restartLevel()
    {
      game_.unloadLevel();
      fanfareInstance_.Stop();
      // Reloads the same level through the same load-screen path as newGame.
      newGame(newLevel_);
    }

    public static void unloadLevel()
    {
      game_.unloadLevel();
    }
    /// <summary>
    /// Finishes new game
    /// </summary>
    private static void executeNewGame()
    {
      // Builds the level stored by newGame with the player count kept in twoPlayers_; assigning
      // game_ drops the reference to the previous game.
      game_ = new Game(loader_, newLevel_, twoPlayers_);
      currState_ = STATE.GAME;

      //Attempt to force garbage collection on the now unreferenced previous game obj to save memory
      GC.Collect();
      GC.WaitForPendingFinalizers();
    }

    /// <summary>
    /// Prepare an instance of multiplayer gamemode.
    /// </summary>
    public static void newTwoPlayerGame(int newLevel)
    {
      // The menu music stops as it does in newGame.
      if (!menuMusicInstance_.IsDisposed && !menuMusicInstance2_.IsDisposed)
      {
        menuMusicInstance_.Dispose();
        menuMusicInstance2_.Dispose();
      }
      // Unlike newGame, this builds the game at once and skips the NEW_GAME load screen. Setting
      // twoPlayers_ makes later restarts and next levels keep two players.
      newLevel_ = newLevel;
      twoPlayers_ = true;
      game_ = new Game(loader_, newLevel, true);
      currState_ = STATE.GAME;

      //Attempt to force garbage collection on the now unreferenced previous game obj to save memory
      GC.Collect();
      GC.WaitForPendingFinalizers();
    }

    /// <summary>
    /// changes to a specified menu
    /// </summary>
    /// <param name="newMenu">name of new menu to be changed to</param>
    public static void newMenu(string newMenu)
    {
      // While a game exists, its level is unloaded and the win fanfare stopped before the menu
      // opens.
      if (game_ != null)
      {
        game_.unloadLevel();
        fanfareInstance_.Stop();
      }
      currentMenu_ = newMenu;
      twoPlayers_ = false;
      menu_ = new Menu(newMenu);
      // Menus reached through this method set currentMenu_. Menus assigned straight to menu_
      // elsewhere leave it unchanged, except the main menu that B opens.
      if (currState_ != STATE.MENU)
      {
        // The music timer resets only when entering MENU from another state, so moving between
        // menus keeps the song's timing.
        currState_ = STATE.MENU;
        musicTimer_ = new TimeSpan(0);
      }
    }
    /// <summary>
    /// pauses the game
    /// </summary>
    public static void pauseGame()
    {
      if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
      {
        menu_ = new Menu("Content/Pause.xml");
      }
      else
      {
        menu_ = new Menu("Content/DemoPause.xml");
      }
      currState_ = STATE.PAUSED;
    }

    /// <summary>
    /// changes game state from paused to game.
    /// </summary>
    public static void unPauseGame()
    {
      // Only the game's music is resumed here; the pause menu stays in menu_ until the next state
      // change.
      Game.unPauseMusic();
      currState_ = STATE.GAME;
    }

    /// <summary>
    /// loads the given menu while paused.
    /// </summary>
    public static void loadPauseMenu(string menu)
    {
      // Swaps the menu without changing the state or currentMenu_.
      menu_ = new Menu(menu);
    }

    /// <summary>
    /// updates the state machine and whats possible
    /// </summary>
    public void update(GameTime gameTime)
    {
      // Any exception from the Guide calls or from saving makes update return early, which skips
      // the state update for that frame.
      try
      {
        //This runs when the purchase button on the menu is pressed.
        if (purchaseRequested_ && !Microsoft.Xna.Framework.GamerServices.Guide.IsVisible &&
          !Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode) //Game is full version
        {
          if (Game1.newPlayer)
          {
            // A new player's progress is capped at one completed level before saving: 0 stays 0,
            // and 3 becomes 1.
            if (Game1.playerProfile.levelsCompleted >= 1)
            {
              Game1.playerProfile.levelsCompleted = 1;
            }
            Game1.saveGame();
          }
          StateMachine.newMenu("Content/MainMenu.xml");
          purchaseRequested_ = false;
          loadScreen_ = Game1.ContentManager.Load<Texture2D>("Content\\LoadScreen");
        }
        else if (purchaseRequested_ && !Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
        {
          // If the Guide closed and the game is still in trial mode, the request is dropped.
          purchaseRequested_ = false;
        }
      }
      catch (Exception) { return; }

      switch (currState_)
      {
        case STATE.MENU:
          // Menu music plays on every menu except the splash menu, and only after a menu has been
          // opened by path.
          if (currentMenu_ != null && currentMenu_ != "Content/Splash.xml")
          {
            // The instances are recreated here if newGame or newTwoPlayerGame disposed them.
            if (menuMusicInstance_.IsDisposed)
            {
              menuMusicInstance_ = menuMusic_.CreateInstance();
              menuMusicInstance_.IsLooped = false;
              menuMusicInstance2_ = menuMusic_.CreateInstance();
              menuMusicInstance2_.IsLooped = false;
            }

            if (menuMusicInstance_.State != SoundState.Playing &&
              menuMusicInstance2_.State != SoundState.Playing)
            {
              menuMusicInstance_.Volume = Game1.volume;
              menuMusicInstance2_.Volume = Game1.volume;
              menuMusicInstance_.Play();
              musicTimer_ = new TimeSpan(0);
            }

            // For a 60,000 ms song, once the timer reaches 59,000 ms the other instance starts and
            // the timer resets, so playback alternates between the two.
            if (musicTimer_.TotalMilliseconds >= menuMusic_.Duration.TotalMilliseconds - SONG_BUFFER_LENGTH)
            {
              if (menuMusicInstance_.State == SoundState.Playing)
              {
                menuMusicInstance2_.Play();
              }
              else
              {
                menuMusicInstance_.Play();
              }
              musicTimer_ = new TimeSpan(0);
            }
            musicTimer_ += gameTime.ElapsedGameTime;
          }

          // B on any menu other than the main menus returns to the main menu for the current mode.
          // On the purchase menu it instead starts the next level; after trial level 1, for
          // example, it loads level 2.
          if (Game1.Controller1 != null && Game1.Controller1.bPressedEvent() && currentMenu_ != "Content/MainMenu.xml" && currentMenu_ != "Content/MainMenuDemo.xml")
          {
            if (currentMenu_ != "Content/Purchase.xml")
            {
              if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
              {
                currentMenu_ = "Content/MainMenu.xml";
                menu_ = new Menu("Content/MainMenu.xml");
              }
              else
              {
                currentMenu_ = "Content/MainMenuDemo.xml";
                menu_ = new Menu("Content/MainMenuDemo.xml");
              }
            }
            else
            {
              newGame(newLevel_ + 1);
            }
          }
          // Runs on every MENU frame, including the frame on which B replaced the menu.
          menu_.update();
          break;
        case STATE.GAME:
          // Once the game leaves trial mode during play, the player is sent to the main menu
          // instead of continuing the level.
          if (wasTrial_ && !Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
          {
            wasTrial_ = false;
            StateMachine.newMenu("Content/MainMenu.xml");
          }
          else
          {
            wasTrial_ = Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode;
            game_.update(gameTime);
          }
          break;
        // Nothing happens here; drawHUD moves the state on from NEW_GAME.
        case STATE.NEW_GAME: break;
        case STATE.PAUSED:
          //If start is pressed unpause
          //kill taxi
          game_.killTaxi();
          // Start resumes play, B on a sub-menu returns to the main pause menu, and otherwise the
          // pause menu handles input.
          if (Game1.Controller1.startPressedEvent())
          {
            unPauseGame();
          }
          else if (Game1.Controller1.bPressedEvent() && currentMenu_ != "Content/Pause.xml")
          {
            menu_ = new Menu("Content/Pause.xml");
          }
          else
          {
            menu_.update();
          }
          break;
        case STATE.END_GAME:
          // Input is disabled only around game_.update, so the scene behind the end card keeps
          // updating while the end menu still reads the controller.
          Game1.Controller1.DisableInput = true;
          game_.update(gameTime);
          Game1.Controller1.DisableInput = false;
          game_.killTaxi();
          menu_.update();
          break;
      }
    }

    /// <summary>
    /// draws every frame
    /// </summary>
    public void draw(List<PointLight> lightList, int maxLights, GraphicsDevice graphics)
    {
      // Draws the world layer. MENU and NEW_GAME draw nothing here, and the other states draw the
      // level under their HUD.
      switch (currState_)
      {
        case StateMachine.STATE.MENU:
          break;
        case StateMachine.STATE.GAME:
          game_.draw(lightList, maxLights, graphics);
          break;
        case StateMachine.STATE.NEW_GAME:
          break;
        case StateMachine.STATE.PAUSED:
          game_.draw(lightList, maxLights, graphics);
          break;
        case StateMachine.STATE.END_GAME:
          game_.draw(lightList, maxLights, graphics);
          break;
      }
    }

    /// <summary>
    /// draws things every frame over everything besides the map.
    /// </summary>
    public void drawHUD(List<PointLight> lightList, int maxLights, GraphicsDevice graphics)
    {
      //draw things based on state
      switch (currState_)
      {
        case StateMachine.STATE.MENU:
          menu_.Draw();
          break;
        case StateMachine.STATE.GAME:
          game_.drawHUD(lightList, maxLights, graphics);
          break;
        case StateMachine.STATE.NEW_GAME:
          // The first NEW_GAME frame only draws the load screen, so it shows while the next frame
          // builds the game in executeNewGame.
          if (!drawnLoad)
          {
            drawLoadScreen();
            drawnLoad = true;
          }
          else
          {
            executeNewGame();
          }
          break;
        case StateMachine.STATE.PAUSED:
          drawPauseScreen();
          menu_.Draw();
          break;
        case StateMachine.STATE.END_GAME:
          drawEndScreen();
          menu_.Draw();
          break;
      }
      // Each warning counts down only while the Guide overlay is hidden. If reading
      // Guide.IsVisible throws, the exception is ignored and the counter stays the same for that
      // frame.
      if (warningTimer_ > 0)
      {
        Font.Draw(Game1.SCREEN_WIDTH / 4, Game1.SCREEN_HEIGHT - 105, WARNING_TEXT, Color.White);
        try
        {
          if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
          {
            warningTimer_--;
          }
        }
        catch (Exception e) { }
      }
      if (saveWarningTimer_ > 0)
      {
        Font.Draw(Game1.SCREEN_WIDTH / 4, Game1.SCREEN_HEIGHT - 105, SAVE_WARNING_TEXT, Color.White);
        try
        {
          if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
          {
            saveWarningTimer_--;
          }
        }
        catch(Exception e) {}
      }
      if (disconnectWarningTimer_ > 0)
      {
        Font.Draw(Game1.SCREEN_WIDTH / 4, Game1.SCREEN_HEIGHT - 105, DISCONNECT_WARNING_TEXT, Color.White);
        try
        {
          if (!Microsoft.Xna.Framework.GamerServices.Guide.IsVisible)
          {
            disconnectWarningTimer_--;
          }
        }
        catch(Exception e) { }
      }
    }

    /// <summary>
    /// Render the winning popup to player. 
    /// </summary>
    public static void beatLevel(int starRating)
    {
      // The load screen is reloaded here for the mode the game is in now, ready for the next
      // newGame.
      if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
      {
        loadScreen_ = Game1.ContentManager.Load<Texture2D>("Content\\LoadScreen");
      }
      else
      {
        loadScreen_ = Game1.ContentManager.Load<Texture2D>("Content\\HUD\\purchase");
      }

      //Low stars = 0
      //Medium stars = 1
      //3 stars = 2
      currState_ = STATE.END_GAME;
      // starRating 0 loads the one-star card, 1 the two-star card, and any other value the
      // three-star card.
      if (starRating == 0)
      {
        endScreen_ = Game1.ContentManager.Load<Texture2D>("Content\\HUD\\oneStar");
      }
      else if (starRating == 1)
      {
        endScreen_ = Game1.ContentManager.Load<Texture2D>("Content\\HUD\\twoStar");
      }
      else
      {
        endScreen_ = Game1.ContentManager.Load<Texture2D>("Content\\HUD\\threeStar");
      }
      // The win menu is laid out horizontally, and the fanfare plays at the current volume until
      // nextLevel, restartLevel or newMenu stops it.
      menu_ = new Menu("Content/EndGameWin.xml");
      fanfareInstance_.Volume = Game1.volume;
      fanfareInstance_.Play();
      menu_.Vertical = false;
    }
    /// <summary>
    /// Render the losing popup to player. 
    /// </summary>
    public static void lostLevel(bool destroyed)
    {
      currState_ = STATE.END_GAME;
      if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
      {
        loadScreen_ = Game1.ContentManager.Load<Texture2D>("Content\\LoadScreen");
      }
      else
      {
        loadScreen_ = Game1.ContentManager.Load<Texture2D>("Content\\HUD\\purchase");
      }
      // destroyed picks the destroyed card, otherwise the failure card; no fanfare plays on a
      // loss.
      if (destroyed)
      {
        endScreen_ = Game1.ContentManager.Load<Texture2D>("Content\\HUD\\destroy");
      }
      else
      {
        endScreen_ = Game1.ContentManager.Load<Texture2D>("Content\\HUD\\fail");
      }
      menu_ = new Menu("Content/EndGameLose.xml");
      menu_.Vertical = false;
    }

    public static void setVolume(float volume)
    {
      // Volume is applied only while both instances are live; instances that update recreates take
      // Game1.volume when they restart.
      if (!menuMusicInstance_.IsDisposed && !menuMusicInstance2_.IsDisposed)
      {
        menuMusicInstance_.Volume = volume;
        menuMusicInstance2_.Volume = volume;
      }
    }

    public static void pauseMusic()
    {
      if (menuMusicInstance_ != null)
      {
        if (!menuMusicInstance_.IsDisposed && !menuMusicInstance2_.IsDisposed)
        {
          // Only one instance is paused, the first one found playing, checking the first instance
          // before the second.
          if (menuMusicInstance_.State == SoundState.Playing)
          {
            menuMusicInstance_.Pause();
          }
          else if (menuMusicInstance2_.State == SoundState.Playing)
          {
            menuMusicInstance2_.Pause();
          }
        }
      }
    }

    public static void unPauseMusic()
    {
      if (menuMusicInstance_ != null)
      {
        // Resumes any paused instance, but not while the splash menu or no menu path is current.
        if (!menuMusicInstance_.IsDisposed &&
        !menuMusicInstance2_.IsDisposed &&
        currentMenu_ != null &&
        currentMenu_ != "Content/Splash.xml")
        {
          if (menuMusicInstance_.State == SoundState.Paused)
          {
            menuMusicInstance_.Resume();
          }
          if (menuMusicInstance2_.State == SoundState.Paused)
          {
            menuMusicInstance2_.Resume();
          }
        }
      }
    }

    public static void loginWarning()
    {
      // Each show method restarts its warning for WARNING_LENGTH frames; each remove method hides
      // it at once.
      warningTimer_ = WARNING_LENGTH;
    }

    public static void showDeviceWarning()
    {
      saveWarningTimer_ = WARNING_LENGTH;
    }

    public static void removeDeviceWarning()
    {
      saveWarningTimer_ = 0;
    }

    public static void showDisconnectWarning()
    {
      disconnectWarningTimer_ = WARNING_LENGTH;
    }

    public static void removeDisconnectWarning()
    {
      disconnectWarningTimer_ = 0;
    }

    /// <summary>
    /// draws the final loading screen for a short time
    /// </summary>
    private void drawLoadScreen()
    {
      // The full game draws the centred level card and the full-screen load image in one batch;
      // trial mode draws only the purchase image.
      if (!Microsoft.Xna.Framework.GamerServices.Guide.IsTrialMode)
      {
        levelCard_ = getLevelCard();
        batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.None);
        batch.Draw(levelCard_,
                   new Rectangle(Game1.SCREEN_WIDTH / 2 - LEVEL_CARD_WIDTH / 2, Game1.SCREEN_HEIGHT / 2 - LEVEL_CARD_HEIGHT / 2, LEVEL_CARD_WIDTH, LEVEL_CARD_HEIGHT),
                   new Rectangle(0, 0, 483, 230),
                   Color.White);

        batch.Draw(loadScreen_,
                   new Rectangle(0, 0, Game1.SCREEN_WIDTH, Game1.SCREEN_HEIGHT),
                   new Rectangle(0, 0, LOAD_SCREEN_WIDTH, LOAD_SCREEN_HEIGHT),
                   Color.White);
        batch.End();
      }
      else
      {
        batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.None);
        batch.Draw(loadScreen_,
                   new Rectangle(0, 0, Game1.SCREEN_WIDTH, Game1.SCREEN_HEIGHT),
                   new Rectangle(0, 0, LOAD_SCREEN_WIDTH, LOAD_SCREEN_HEIGHT),
                   Color.White);
        batch.End();
      }
    }

    /// <summary>
    /// Draws the pause screen.
    /// </summary>
    private void drawPauseScreen()
    {
      // The pause texture is scaled from 1920x1080 to the full screen size and centred.
      levelCard_ = getLevelCard();
      pauseCard_ = getPauseCard();
      batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.None);
      batch.Draw(pauseCard_,
                 new Rectangle(Game1.SCREEN_WIDTH / 2 - PAUSE_CARD_WIDTH / 2, Game1.SCREEN_HEIGHT / 2 - PAUSE_CARD_HEIGHT / 2, PAUSE_CARD_WIDTH, PAUSE_CARD_HEIGHT),
                 new Rectangle(0, 0, PAUSE_CARD_ACTUAL_WIDTH, PAUSE_CARD_ACTUAL_HEIGHT),
                 Color.White);
      batch.End();
    }

    /// <summary>
    /// draws the endscreen of the game.
    /// </summary>
    private void drawEndScreen()
    {
      batch.Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.BackToFront, SaveStateMode.None);
      // The end card keeps its 989x279 source area scaled by the screen ratios; with both ratios
      // at 1.0 it is drawn 989x279 in the middle of the screen.
      batch.Draw(endScreen_,
                 new Rectangle(Game1.SCREEN_WIDTH / 2 - (int)END_CARD_ADJUSTED_WIDTH / 2,
                               Game1.SCREEN_HEIGHT / 2 - (int)END_CARD_ADJUSTED_HEIGHT / 2,
                               (int)END_CARD_ADJUSTED_WIDTH, (int)END_CARD_ADJUSTED_HEIGHT),
                 new Rectangle(0, 0, (int)END_CARD_WIDTH, (int)END_CARD_HEIGHT),
                 Color.White);
      batch.End();
    }

    /// <summary>
    /// gets the level card for the level
    /// </summary>
    private Texture2D getLevelCard()
    {
      // The level card path is built from the name Game.getLevelName returns for newLevel_;
      // ContentManager returns its cached asset when the same name is loaded again.
      return Game1.ContentManager.Load<Texture2D>("Content\\LevelData\\" + Game.getLevelName(newLevel_) + "\\LoadScreen");
    }

    /// <summary>
    /// gets the pause card
    /// </summary>
    private Texture2D getPauseCard()
    {
      return Game1.ContentManager.Load<Texture2D>("Content\\HUD\\paused");
    }


    public static void exit()
    {
      // Delegates to the Game1 stored by the constructor, so it needs a constructor call with a
      // non-null loader.
      loader_.exitGame();
    }
  }
}
