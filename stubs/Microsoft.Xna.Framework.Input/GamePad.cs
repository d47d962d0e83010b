// Stand-in for XNA Framework 3.1's game pads. Game.Run turns console keys into pad states (a press
// holds its control for about 150 ms); SetState lets a test set a pad directly.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Input
{
    public enum ButtonState { Released, Pressed }

    public enum Buttons { A, B, Y, Start }

    public struct GamePadState
    {
        public GamePadState(Vector2 leftThumbStick, Vector2 rightThumbStick, float leftTrigger, float rightTrigger, params Buttons[] buttons) : this()
        {
            ThumbSticks = new GamePadThumbSticks { Left = leftThumbStick, Right = rightThumbStick };
            Triggers = new GamePadTriggers { Left = leftTrigger, Right = rightTrigger };
            Buttons = new GamePadButtons
            {
                A = State(buttons, Input.Buttons.A),
                B = State(buttons, Input.Buttons.B),
                Y = State(buttons, Input.Buttons.Y),
                Start = State(buttons, Input.Buttons.Start)
            };
        }

        public GamePadButtons Buttons { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }
        public GamePadTriggers Triggers { get; private set; }
        public GamePadDPad DPad { get; private set; }

        private static ButtonState State(Buttons[] pressed, Buttons button)
        {
            return pressed.Contains(button) ? ButtonState.Pressed : ButtonState.Released;
        }
    }

    public struct GamePadButtons
    {
        public ButtonState A { get; internal set; }
        public ButtonState B { get; internal set; }
        public ButtonState Y { get; internal set; }
        public ButtonState Start { get; internal set; }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left { get; internal set; }
        public Vector2 Right { get; internal set; }
    }

    public struct GamePadTriggers
    {
        public float Left { get; internal set; }
        public float Right { get; internal set; }
    }

    public struct GamePadDPad
    {
        public ButtonState Up { get; internal set; }
        public ButtonState Down { get; internal set; }
        public ButtonState Left { get; internal set; }
        public ButtonState Right { get; internal set; }
    }

    public static class GamePad
    {
        private const int HOLD_MILLISECONDS = 150;
        private static readonly GamePadState[] states_ = new GamePadState[4];
        private static readonly Dictionary<string, long> pressedAt_ = new Dictionary<string, long>();
        private static readonly Dictionary<string, Buttons> padOneButtons_ = new Dictionary<string, Buttons>
        {
            { "Enter", Input.Buttons.Start }, { "a", Input.Buttons.A }, { "b", Input.Buttons.B }, { "y", Input.Buttons.Y }
        };

        /// <summary>
        /// Gives the last state stored by SetState or ReadConsole, or an all-released default,
        /// while XNA reads the pad's hardware.
        /// </summary>
        public static GamePadState GetState(PlayerIndex index) { return states_[(int)index]; }

        public static void SetState(PlayerIndex index, GamePadState state) { states_[(int)index] = state; }

        /// <summary>
        /// Does nothing here, while XNA's SetVibration sets the pad's motor speeds.
        /// </summary>
        public static void SetVibration(PlayerIndex index, float leftMotor, float rightMotor) { }

        /// <summary>
        /// Pad one: Enter Start, a A, b B, y Y, arrows left stick, t right trigger. Pad two: j l i k
        /// left stick, u right trigger, o A.
        /// </summary>
        internal static void ReadConsole()
        {
            long now = Environment.TickCount64;
            try
            {
                while (Console.KeyAvailable)
                {
                    ConsoleKeyInfo key = Console.ReadKey(true);
                    // Arrows and Enter are stored by name and other keys by character, so A
                    // pressed with Shift is stored as "A" and presses nothing.
                    pressedAt_[key.Key >= ConsoleKey.LeftArrow && key.Key <= ConsoleKey.DownArrow || key.Key == ConsoleKey.Enter
                        ? key.Key.ToString() : key.KeyChar.ToString()] = now;
                }
            }
            catch (InvalidOperationException)
            {
                // No console to read keys from.
            }
            // A key counts as held for under 150 ms, so a key pressed at tick 1000 is held through
            // 1149.
            Func<string, bool> held = name => pressedAt_.ContainsKey(name) && now - pressedAt_[name] < HOLD_MILLISECONDS;
            Func<string, string, float> axis = (minus, plus) => (held(plus) ? 1 : 0) - (held(minus) ? 1 : 0);
            states_[0] = new GamePadState(new Vector2(axis("LeftArrow", "RightArrow"), axis("DownArrow", "UpArrow")), Vector2.Zero, 0, held("t") ? 1 : 0,
                padOneButtons_.Keys.Where(held).Select(key => padOneButtons_[key]).ToArray());
            states_[1] = new GamePadState(new Vector2(axis("j", "l"), axis("k", "i")), Vector2.Zero, 0, held("u") ? 1 : 0,
                held("o") ? new[] { Input.Buttons.A } : new Buttons[0]);
        }
    }
}
