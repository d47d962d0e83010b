using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpaceTaxi.Tests
{
    /// <summary>
    /// Starts the game and drives it a frame at a time, as Game.Run does, with the pads set
    /// directly: splash, title, Start, then the main menu.
    /// </summary>
    class Play
    {
        public readonly Game1 Game1;

        public Play(bool trial = true, string saves = null)
        {
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            Guide.SimulateTrialMode = trial;
            StorageDevice.Unplugged = false;
            StorageDevice.Root = saves ?? Path.Combine(Path.GetTempPath(), "SpaceTaxiTests", Guid.NewGuid().ToString());
            Game1.volume = 1;
            Game1.vibration = true;
            Release();
            Game1 = new Game1();
            Until("Menus/Title");
            Press(Buttons.Start);
            Until("Menus/MainMenu");
        }

        public string Screen { get { return Game1.Screen ?? ""; } }
        public Game Level { get { return (Game)Get(typeof(StateMachine), "game_"); } }
        public Taxi Taxi { get { return (Taxi)Get(Level, "taxi_"); } }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Game1.Tick();
        }

        public void Until(string shown, int maxFrames = 400)
        {
            for (int i = 0; i < maxFrames && !Screen.Contains(shown); i++)
                Game1.Tick();
            Assert.Contains(shown, Screen);
        }

        public void Pad(PlayerIndex index, Vector2 stick, float trigger, params Buttons[] buttons)
        {
            GamePad.SetState(index, new GamePadState(stick, Vector2.Zero, 0, trigger, buttons));
        }

        public void Release()
        {
            Pad(PlayerIndex.One, Vector2.Zero, 0);
            Pad(PlayerIndex.Two, Vector2.Zero, 0);
        }

        /// <summary>Holds the buttons for one frame, then lets go for one.</summary>
        public void Press(params Buttons[] buttons)
        {
            Pad(PlayerIndex.One, Vector2.Zero, 0, buttons);
            Frames(1);
            Release();
            Frames(1);
        }

        /// <summary>Pushes the stick one way for one frame, then centres it for one.</summary>
        public void Stick(float x, float y)
        {
            Pad(PlayerIndex.One, new Vector2(x, y), 0);
            Frames(1);
            Release();
            Frames(1);
        }

        /// <summary>Presses A on the focused button of the main menu after moving down steps times.</summary>
        public void Choose(int steps)
        {
            for (int i = 0; i < steps; i++)
                Stick(0, -1);
            Press(Buttons.A);
        }

        /// <summary>Presses A on the focused first button, StartGame, and lets the level load.</summary>
        public void StartGame()
        {
            Press(Buttons.A);
            Frames(1);
            Assert.Equal(StateMachine.STATE.GAME, StateMachine.CurrState);
        }

        /// <summary>Picks the customer up, then launches the capsule just above its endpoint.</summary>
        public void Deliver(int customer, int framesAfter = 30)
        {
            Vector3 pos = ((List<Game.Customer>)Get(Level, "customers_"))[customer].pos;
            Place(pos.X, pos.Y);
            Frames(1);
            Assert.True(Taxi.HasCustomer);
            Vector3 endpoint = ((List<Vector3>)Get(Level, "endpoints_"))[customer];
            Place(endpoint.X, endpoint.Y + 20);
            Press(Buttons.A);
            Frames(framesAfter);
        }

        /// <summary>Places taxi one and stops it.</summary>
        public void Place(float x, float y)
        {
            Taxi.Position = new Vector3(x, y, 0);
            Taxi.Move = Vector2.Zero;
        }

        /// <summary>Reads a field, private or inherited, of an object or (given a Type) a static one.</summary>
        public static object Get(object target, string name)
        {
            return Field(target, name).GetValue(target is Type ? null : target);
        }

        public static void Set(object target, string name, object value)
        {
            Field(target, name).SetValue(target is Type ? null : target, value);
        }

        private static FieldInfo Field(object target, string name)
        {
            for (Type type = target as Type ?? target.GetType(); ; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
                if (field != null)
                    return field;
            }
        }
    }
}
