using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace SpaceTaxi
{
    /// <summary>
    /// Controller.cs
    /// Purpose: Handles event treatment for the xbox 360 controller.
    /// </summary>
    public class Controller
    {
        GamePadState controller_;
        GamePadState lastController_;

        public PlayerIndex Player
        {
            get { return player_; }
        }
        

        PlayerIndex player_;
        private bool isKeyboard_;
        private bool disableInput_ = false;

        public bool DisableInput
        {
            get { return disableInput_; }
            set 
            {
                disableInput_ = value;
            }
        }

        #region Constructors
        /// <summary>
        /// Constructor for controller
        /// </summary>
        public Controller(GamePadState gamepad, PlayerIndex player)
        {
            // Both states start from the same pad state, so a button already held at creation does
            // not count as a press.
            isKeyboard_ = false;
            controller_ = gamepad;
            lastController_ = gamepad;
            player_ = player;
            
        }
        #endregion

        /// <summary>
        /// Passes the current controller settings to this method to have the controller and lastController updated and passed to the methods
        /// </summary>
        public void update(GamePadState controller)
        {
            // The previous state is kept so the PressedEvent methods can detect the single update
            // where a button goes from up to down.
            lastController_ = controller_;
            controller_ = controller;
            
        }

        /// <summary>
        /// Get method for left 2d 
        /// </summary>
        public Vector2 leftStick()
        {
            Vector2 temp = new Vector2();

            // While input is disabled, every query returns neutral values: zero sticks, zero
            // triggers and no button presses.
            if (disableInput_)
            {
                return temp;
            }
            
            temp = controller_.ThumbSticks.Left;

            return temp;
            

        }

        /// <summary>
        /// Get method for right 2d analog
        /// </summary>
        public Vector2 righStick()
        {
            Vector2 temp = new Vector2();
            
            if (disableInput_)
            {
                return temp;
            }

            temp = controller_.ThumbSticks.Right;
            return temp;
        }

        /// <summary>
        /// Method to retreive left trigger value
        /// </summary>
        public float leftTrigger()
        {
            float value = 0;
            
            if (disableInput_)
            {
                return value;
            }

            value = controller_.Triggers.Left;
            return value;
        }
        /// <summary>
        /// Method to get right trigger value
        /// </summary>
        public float rightTrigger()
        {
            float value = 0;

            if (disableInput_)
            {
                return value;
            }
            
            value = controller_.Triggers.Right;
            return value;
        }

        /// <summary>
        /// a pressed event... only actiavtes when the trigger has been clicked and released
        /// </summary>
        public bool aPressedEvent()
        {
            bool aTriggered = false;

            if (disableInput_)
            {
                return aTriggered;
            }

                // This is true only on the first update where A is held, so holding the button
                // fires once. Calling update more than once per frame can lose the edge.
                if ((controller_.Buttons.A == ButtonState.Pressed) && lastController_.Buttons.A != ButtonState.Pressed)
                {
                    aTriggered = true;
                }
            return aTriggered;
        }

        /// <summary>
        /// simple method returns if button a is down
        /// </summary>
        public bool aDown()
        {
            bool aTriggered = false;

            if (disableInput_)
            {
                return aTriggered;
            }
  
                if ((controller_.Buttons.A == ButtonState.Pressed))
                {
                    aTriggered = true;
                }
            return aTriggered;
        }

        /// <summary>
        /// similar to b pressed event method returns one time event of pressing and releasing trigger button
        /// </summary>
        public bool bPressedEvent()
        {
            bool bTriggered = false;

            if (disableInput_)
            {
                return bTriggered;
            }
            
                if ((controller_.Buttons.B == ButtonState.Pressed) && lastController_.Buttons.B != ButtonState.Pressed)
                {
                    bTriggered = true;
                }
            return bTriggered;
        }
        /// <summary>
        /// verify if the yBUtton is being pressed
        /// </summary>
        public bool yDown()
        {
            bool triggered = false;

            if (disableInput_)
            {
                return triggered;
            }

                if ((controller_.Buttons.Y == ButtonState.Pressed))
                {
                    triggered = true;
                }

            return triggered;
        }

        public bool yPressedEvent()
        {
            bool triggered = false;

            if (disableInput_)
            {
                return triggered;
            }

                if ((controller_.Buttons.Y == ButtonState.Pressed) && lastController_.Buttons.Y != ButtonState.Pressed)
                {
                    triggered = true;
                }

            return triggered;
        }

        public bool startPressedEvent()
        {
            bool triggered = false;

            if (disableInput_)
            {
                return triggered;
            }

                if ((controller_.Buttons.Start == ButtonState.Pressed) && lastController_.Buttons.Start!= ButtonState.Pressed)
                {
                    triggered = true;
                }

            return triggered;
        }
    }
}
