// Stand-in for XNA Framework 1.0's application model (Microsoft.Xna.Framework): Game and its loop,
// GameTime, game components, the service container and GraphicsDeviceManager. It runs the game's
// own code and renders nothing: each frame reads the pad's next state, updates, draws and presents,
// about 60 times a second as XNA's vertical sync would.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class GameTime
    {
        private TimeSpan elapsedGameTime;

        public GameTime(TimeSpan elapsedGameTime)
        {
            this.elapsedGameTime = elapsedGameTime;
        }

        public TimeSpan ElapsedGameTime { get { return this.elapsedGameTime; } }
    }

    public interface IGameComponent
    {
        void Initialize();
    }

    public class GameComponent : IGameComponent
    {
        /// <summary>
        /// The game argument is ignored here; XNA's GameComponent keeps it as its Game property.
        /// </summary>
        public GameComponent(Game game)
        {
        }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }
    }

    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
    }

    public class GameServiceContainer : IServiceProvider
    {
        private Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            // A second service of the same type replaces the first here, whereas XNA's container
            // throws ArgumentException.
            this.services[type] = provider;
        }

        public object GetService(Type type)
        {
            object provider;
            this.services.TryGetValue(type, out provider);
            return provider;
        }
    }

    public class GameWindow
    {
        public string Title { get; set; }
    }

    public class Game : IDisposable
    {
        private static readonly TimeSpan VerticalBlank = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        private GameServiceContainer services = new GameServiceContainer();
        private GameComponentCollection components = new GameComponentCollection();
        private GameWindow window = new GameWindow();
        private Stopwatch clock = new Stopwatch();
        private TimeSpan lastTick;
        private volatile bool exiting;

        public Game()
        {
            this.IsFixedTimeStep = true;
            this.TargetElapsedTime = VerticalBlank;
        }

        public bool IsFixedTimeStep { get; set; }
        public TimeSpan TargetElapsedTime { get; set; }
        public GameServiceContainer Services { get { return this.services; } }
        public GameComponentCollection Components { get { return this.components; } }
        public GameWindow Window { get { return this.window; } }

        private GraphicsDeviceManager DeviceManager
        {
            get { return (GraphicsDeviceManager)this.services.GetService(typeof(IGraphicsDeviceService)); }
        }

        public void Exit()
        {
            this.exiting = true;
        }

        public void Run()
        {
            this.DeviceManager.CreateDevice();
            Initialize();
            TimeSpan next = TimeSpan.Zero;
            this.clock.Restart();
            while (!this.exiting) {
                Tick();
                // Wait for the next vertical blank, unless the frame ran past it.
                next += VerticalBlank;
                TimeSpan wait = next - this.clock.Elapsed;
                if (wait > TimeSpan.Zero) {
                    Thread.Sleep(wait);
                } else {
                    next = this.clock.Elapsed;
                }
            }
            UnloadGraphicsContent(true);
        }

        /// <summary>
        /// One frame: the pad's next state, Update, Draw and present. In fixed-step mode the game
        /// time advances by TargetElapsedTime, otherwise by the real time since the last frame.
        /// </summary>
        public void Tick()
        {
            if (!this.clock.IsRunning) {
                this.clock.Start();
            }
            TimeSpan now = this.clock.Elapsed;
            GameTime gameTime = new GameTime(this.IsFixedTimeStep ? this.TargetElapsedTime : now - this.lastTick);
            this.lastTick = now;

            GamePad.NextFrame();
            // This stub always runs exactly one Update and one Draw per tick, even when frames run
            // late. XNA's fixed-step loop can run several Updates before one Draw to catch up.
            Update(gameTime);
            Draw(gameTime);
            this.DeviceManager.GraphicsDevice.Present();
        }

        protected virtual void Initialize()
        {
            foreach (IGameComponent component in this.components) {
                component.Initialize();
            }
            LoadGraphicsContent(true);
        }

        protected virtual void LoadGraphicsContent(bool loadAllContent)
        {
        }

        protected virtual void UnloadGraphicsContent(bool unloadAllContent)
        {
        }

        /// <summary>
        /// Every GameComponent is updated, in collection order. XNA updates only components whose
        /// Enabled is set, sorted by UpdateOrder.
        /// </summary>
        protected virtual void Update(GameTime gameTime)
        {
            // A copy, since a component may add or remove components while it updates.
            foreach (IGameComponent component in new List<IGameComponent>(this.components)) {
                GameComponent updateable = component as GameComponent;
                if (updateable != null) {
                    updateable.Update(gameTime);
                }
            }
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            // The stand-in holds nothing that needs freeing.
        }
    }

    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
    }

    public class GraphicsDeviceManager : IGraphicsDeviceService
    {
        private GraphicsDevice device;

        public GraphicsDeviceManager(Game game)
        {
            this.PreferredBackBufferWidth = 800;
            this.PreferredBackBufferHeight = 600;
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
        }

        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }
        public GraphicsDevice GraphicsDevice { get { return this.device; } }

        internal void CreateDevice()
        {
            if (this.device == null) {
                this.device = new GraphicsDevice(this.PreferredBackBufferWidth, this.PreferredBackBufferHeight);
            }
        }

        public void ApplyChanges()
        {
            CreateDevice();
            this.device.ResizeBackBuffer(this.PreferredBackBufferWidth, this.PreferredBackBufferHeight);
        }
    }
}
