// Stand-in for XNA Framework 3.1's Game: the fixed-step loop in real time with the console as window
// and pads, game components, services and content. After each frame it prints what SpriteBatch drew
// when that differs from the last frame printed.
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        private bool started_;
        private bool exiting_;
        private int frame_;
        private TimeSpan total_;

        public Game()
        {
            Services = new GameServiceContainer();
            Components = new GameComponentCollection();
            Content = new ContentManager(Services);
            TargetElapsedTime = TimeSpan.FromMilliseconds(16);
        }

        public GameServiceContainer Services { get; private set; }
        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; private set; }
        public bool IsFixedTimeStep { get; set; }
        public TimeSpan TargetElapsedTime { get; set; }

        /// <summary>The last line printed: the frame's textures in draw order and its text.</summary>
        public string Screen { get; private set; }

        public GraphicsDevice GraphicsDevice
        {
            get { return ((IGraphicsDeviceService)Services.GetService(typeof(IGraphicsDeviceService))).GraphicsDevice; }
        }

        /// <summary>Runs a frame every TargetElapsedTime in real time, reading the keys first, until Exit.</summary>
        public void Run()
        {
            Stopwatch clock = Stopwatch.StartNew();
            for (long frames = 1; !exiting_; frames++)
            {
                GamePad.ReadConsole();
                Tick();
                long wait = (long)(frames * TargetElapsedTime.TotalMilliseconds) - clock.ElapsedMilliseconds;
                if (wait > 0)
                    Thread.Sleep((int)wait);
            }
            UnloadContent();
        }

        /// <summary>One frame: on the first call create the device and Initialize, then Update and Draw.</summary>
        public void Tick()
        {
            if (!started_)
            {
                started_ = true;
                ((GraphicsDeviceManager)Services.GetService(typeof(IGraphicsDeviceService))).CreateDevice();
                Initialize();
            }
            GameTime time = new GameTime(total_, TargetElapsedTime);
            Update(time);
            Graphics.GraphicsDevice.Drawn.Clear();
            Draw(time);
            string line = string.Join(", ", Graphics.GraphicsDevice.Drawn);
            if (line != Screen)
            {
                Screen = line;
                Console.WriteLine("frame " + frame_ + ": " + line);
            }
            total_ += TargetElapsedTime;
            frame_++;
        }

        public void Exit() { exiting_ = true; }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components.ToList())
                component.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() { }
        protected virtual void UnloadContent() { }

        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components.ToList())
                component.Update(gameTime);
        }

        protected virtual void Draw(GameTime gameTime)
        {
            foreach (DrawableGameComponent component in Components.OfType<DrawableGameComponent>().OrderBy(c => c.DrawOrder).ToList())
                component.Draw(gameTime);
        }

        public void Dispose() { }
    }
}
