// Stand-ins for XNA Framework 3.1's game components, component collection, service container and
// GraphicsDeviceManager (which makes the plain stand-in device when the game starts and serves it).
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class GameComponent
    {
        public GameComponent(Game game) { Game = game; }

        public Game Game { get; private set; }

        public virtual void Initialize() { }
        public virtual void Update(GameTime gameTime) { }
    }

    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game) { }

        public int DrawOrder { get; set; }

        /// <summary>As in XNA, initializing a drawable component loads its content.</summary>
        public override void Initialize() { LoadContent(); }

        protected virtual void LoadContent() { }
        public virtual void Draw(GameTime gameTime) { }
    }

    public class GameComponentCollection : List<GameComponent> { }

    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> services_ = new Dictionary<Type, object>();

        /// <summary>
        /// Replaces any service already added for the type; XNA throws instead.
        /// </summary>
        public void AddService(Type type, object provider) { services_[type] = provider; }

        public object GetService(Type type)
        {
            object service;
            services_.TryGetValue(type, out service);
            return service;
        }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        public GraphicsDeviceManager(Game game)
        {
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public GraphicsDevice GraphicsDevice { get; private set; }

        internal void CreateDevice() { GraphicsDevice = new GraphicsDevice(); }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }

        /// <summary>
        /// Empty: the preferred size and full-screen flag are only stored, whereas XNA applies them
        /// to the device.
        /// </summary>
        public void ApplyChanges() { }
    }
}
