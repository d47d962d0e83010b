/*
 * A selectable menu entry that shows styled text. When it is the active item and controller one
 * reports an A press, it plays a select sound and carries out one of a fixed set of actions,
 * mostly by calling StateMachine. Menu builds buttons from XML: it turns the action attribute into
 * an ACTION with getAction and uses the level constructor for CONTINUE entries. Each frame Menu
 * calls update only on the active button and draw on every button in its navigable list.
 */
using CustomAvatarAnimation;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace SpaceTaxi.MenuSystem {
    class Button : MenuItem {

        private bool disabled_ = false;
        /// <summary>
        /// NONE is what getAction returns for unrecognised text, and performAction then only plays
        /// the select sound.
        /// </summary>
        public enum ACTION { CHANGE_MENU, START_GAME, START_2P_GAME, CONTINUE,
                             NEXT_LEVEL, RETRY,MAIN_MENU,UNPAUSE,RESTART,
                             PAUSE_OPTIONS,QUIT_LEVEL,PURCHASE,EXIT_GAME,NONE};

        private FontStyle text_;
        public bool Disabled {
            get { return disabled_; }
        }
        private ACTION action_;
        /// <summary>
        /// Argument for CHANGE_MENU and QUIT_LEVEL: the menu XML path handed to
        /// StateMachine.newMenu.
        /// </summary>
        private string actionVar_;
        /// <summary>
        /// Level index used by CONTINUE and by Menu to place star ratings; it stays -1 for buttons
        /// made with the string constructor.
        /// </summary>
        private int level_;
        public int Level {
            get { return level_; }
        }
        private bool nextLevel_;

        public FontStyle Text {
            get { return text_; }
        }

        private SoundEffect buttonSelectSound_;
        private SoundEffectInstance buttonSelectSoundInstance_;

        /// <summary>
        /// Builds a button whose action takes a string argument; such a button is never disabled.
        /// </summary>
        public Button(FontStyle text, Vector3 pos_, ACTION action, string var) : base(pos_) {
            action_ = action;
            text_ = text;
            actionVar_ = var;
            level_ = -1;

            buttonSelectSound_ = Game1.ContentManager.Load<SoundEffect>("Content//SoundEffects//menuSelect");
            buttonSelectSoundInstance_ = buttonSelectSound_.CreateInstance();
            buttonSelectSoundInstance_.IsLooped = false;
            nextLevel_ = false;
        }

        /// <summary>
        /// Builds a level button that is disabled when level exceeds playerLevel. Menu passes
        /// levels completed as playerLevel, so with 2 completed, level 2 stays enabled and level 3
        /// is disabled.
        /// </summary>
        public Button(FontStyle text, Vector3 pos_, ACTION action, int level, int playerLevel) : base(pos_) {
            action_ = action;
            text_ = text;
            level_ = level;
            if (level > playerLevel) {
                disabled_ = true;
            }
            
            buttonSelectSound_ = Game1.ContentManager.Load<SoundEffect>("Content//SoundEffects//menuSelect");
            buttonSelectSoundInstance_ = buttonSelectSound_.CreateInstance();
            buttonSelectSoundInstance_.IsLooped = false;
        }

        /// <summary>
        /// Maps the XML action name to an ACTION by exact, case-sensitive comparison; any other
        /// text, including null, yields NONE.
        /// </summary>
        public static ACTION getAction(string actionText) {
            if (actionText == "StartGame") {
                return ACTION.START_GAME;
            } else if (actionText == "ChangeMenu") {
                return ACTION.CHANGE_MENU;
            } else if (actionText == "StartGame2Players") {
                return ACTION.START_2P_GAME;
            } else if (actionText == "Continue") {
                return ACTION.CONTINUE;
            } else if (actionText == "NextLevel") {
                return ACTION.NEXT_LEVEL;
            } else if (actionText == "Retry") {
                return ACTION.RETRY;
            } else if (actionText == "MainMenu") {
                return ACTION.MAIN_MENU;
            } else if (actionText == "UnPause") {
                return ACTION.UNPAUSE;
            } else if (actionText == "Restart") {
                return ACTION.RESTART;
            } else if (actionText == "PauseOptions") {
                return ACTION.PAUSE_OPTIONS;
            } else if (actionText == "QuitLevel") {
                return ACTION.QUIT_LEVEL;
            } else if (actionText == "Purchase") {
                return ACTION.PURCHASE;
            } else if (actionText == "Exit") {
                return ACTION.EXIT_GAME;
            } else return ACTION.NONE;
        }

        private void performAction() {
            // The sound plays before dispatch, so it starts even for NONE or for an action that
            // replaces the current menu.
            buttonSelectSoundInstance_.Play();
            if (action_ == ACTION.START_GAME) {
                StateMachine.newGame(0);
            } else if (action_ == ACTION.START_2P_GAME) {
                StateMachine.newTwoPlayerGame(0);
            } else if (action_ == ACTION.CHANGE_MENU) {
                StateMachine.newMenu(actionVar_);
            } else if (action_ == ACTION.CONTINUE) {
                // Starts a game at this button's level, not at level 0 as START_GAME does.
                StateMachine.newGame(level_);
            } else if (action_ == ACTION.NEXT_LEVEL) {
                StateMachine.nextLevel();
            } else if (action_ == ACTION.RETRY) {
                StateMachine.restartLevel();
            } else if (action_ == ACTION.MAIN_MENU) {
                StateMachine.newMenu("Content/MainMenu.xml");
            } else if (action_ == ACTION.UNPAUSE) {
                StateMachine.unPauseGame();
            } else if (action_ == ACTION.RESTART) {
                StateMachine.restartLevel();
            } else if (action_ == ACTION.PAUSE_OPTIONS) {
                StateMachine.loadPauseMenu("Content/PauseOptions.xml");
            } else if (action_ == ACTION.QUIT_LEVEL) {
                // The running level is unloaded before the menu named by actionVar_ is loaded.
                StateMachine.unloadLevel();
                StateMachine.newMenu(actionVar_);
            } else if (action_ == ACTION.PURCHASE) {
                // If ShowMarketplace throws GamerPrivilegeException, purchaseRequest is skipped
                // and the player gets the login warning instead.
                try
                {
                    Microsoft.Xna.Framework.GamerServices.Guide.ShowMarketplace(Game1.playerIndex);
                    StateMachine.purchaseRequest();
                }
                catch (Microsoft.Xna.Framework.GamerServices.GamerPrivilegeException)
                {
                    StateMachine.loginWarning();
                }
            } else if (action_ == ACTION.EXIT_GAME) {
                StateMachine.exit();
            }
        }

        /// <summary>
        /// Menu calls this only for the active item, so one A press fires just the highlighted
        /// button.
        /// </summary>
        public void update() {
            if (Game1.Controller1.aPressedEvent()) {
                performAction();
            }
        }

        /// <summary>
        /// Disabled buttons draw black, the active one white and the rest gray. The whole RGBA
        /// vector is scaled by darkness, so 0.5 turns white into (0.5, 0.5, 0.5, 0.5), dimming
        /// colour and alpha together.
        /// </summary>
        public void draw(float darkness) {
            Vector4 color = Color.Gray.ToVector4();

            if (disabled_) {
                color = Color.Black.ToVector4();
            } else if (active_)
                color = Color.White.ToVector4();

            Font.Begin();
            Font.Draw(text_, (int)pos_.X, (int)pos_.Y, 0, color * darkness);
            Font.End();
        }
    }
}
