// Stand-in for XNA Game Studio 3.1: Microsoft.Xna.Framework game loop, components and services (fixed step, no window).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        // Logic step counter, incremented once at the start of every tick, before Update.
        internal static long StepNumber;

        private readonly GameServiceContainer mServices = new GameServiceContainer();
        private readonly GameComponentCollection mComponents;
        private readonly GameWindow mWindow = new GameWindow();
        private ContentManager mContent;
        private TimeSpan mTargetElapsedTime = TimeSpan.FromTicks(166667);
        private TimeSpan mTotalGameTime = TimeSpan.Zero;
        private TimeSpan mTotalRealTime = TimeSpan.Zero;
        private bool mExitRequested;
        private bool mInitialized;
        private bool mSuppressDraw;
        private bool mDisposed;

        public event EventHandler Exiting;
        public event EventHandler Disposed;

        public Game()
        {
            mComponents = new GameComponentCollection(this);
            mContent = new ContentManager(mServices);
            IsFixedTimeStep = true;
            IsActive = true;
        }

        ~Game()
        {
            Dispose(false);
        }

        public GameComponentCollection Components { get { return mComponents; } }
        public GameServiceContainer Services { get { return mServices; } }
        public GameWindow Window { get { return mWindow; } }
        /// <summary>
        /// Always true in this stub, since nothing ever clears it, whereas XNA makes it follow
        /// whether the game window has focus.
        /// </summary>
        public bool IsActive { get; internal set; }
        /// <summary>
        /// Has no effect in this stub, whereas XNA shows or hides the cursor over the game window.
        /// </summary>
        public bool IsMouseVisible { get; set; }
        public bool IsFixedTimeStep { get; set; }
        /// <summary>
        /// Stored but never read: this stub never sleeps, whereas XNA sleeps this long between
        /// frames while the game is inactive.
        /// </summary>
        public TimeSpan InactiveSleepTime { get; set; }

        public TimeSpan TargetElapsedTime
        {
            get { return mTargetElapsedTime; }
            set
            {
                if (value <= TimeSpan.Zero)
                    throw new ArgumentOutOfRangeException("value", "TargetElapsedTime must be positive.");
                mTargetElapsedTime = value;
            }
        }

        public ContentManager Content
        {
            get { return mContent; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                mContent = value;
            }
        }

        public GraphicsDevice GraphicsDevice
        {
            get
            {
                IGraphicsDeviceService service = (IGraphicsDeviceService)mServices.GetService(typeof(IGraphicsDeviceService));
                if (service == null)
                    throw new InvalidOperationException("No graphics device service.");
                return service.GraphicsDevice;
            }
        }

        /// <summary>
        /// Creates the device, initialises (LoadContent comes from base.Initialize), then ticks
        /// until Exit is called.
        /// </summary>
        public void Run()
        {
            IGraphicsDeviceManager manager = (IGraphicsDeviceManager)mServices.GetService(typeof(IGraphicsDeviceManager));
            if (manager != null)
                manager.CreateDevice();

            Initialize();
            mInitialized = true;

            BeginRun();
            while (!mExitRequested)
                Tick();
            EndRun();
            OnExiting(this, EventArgs.Empty);
        }

        /// <summary>
        /// One fixed step: game and real time advance by TargetElapsedTime, then Update and,
        /// unless the game is exiting, BeginDraw, Draw and EndDraw. There is no waiting.
        /// </summary>
        public void Tick()
        {
            if (mExitRequested)
                return;

            StepNumber++;
            mTotalGameTime += mTargetElapsedTime;
            mTotalRealTime += mTargetElapsedTime;
            // IsRunningSlowly is always false here, whereas XNA sets it when the fixed-step loop
            // falls behind the real clock.
            GameTime gameTime = new GameTime(mTotalRealTime, mTargetElapsedTime, mTotalGameTime, mTargetElapsedTime, false);

            Update(gameTime);

            if (mSuppressDraw)
            {
                mSuppressDraw = false;
                return;
            }
            if (!mExitRequested && BeginDraw())
            {
                Draw(gameTime);
                EndDraw();
            }
        }

        public void Exit()
        {
            mExitRequested = true;
        }

        /// <summary>
        /// Does nothing in this stub, whereas XNA clears the accumulated elapsed time so the next
        /// frames do not try to catch up. Here there is nothing to clear, because every step
        /// advances by exactly TargetElapsedTime.
        /// </summary>
        public void ResetElapsedTime()
        {
        }

        public void SuppressDraw()
        {
            mSuppressDraw = true;
        }

        protected virtual void BeginRun()
        {
        }

        protected virtual void EndRun()
        {
        }

        protected virtual void OnExiting(object sender, EventArgs args)
        {
            if (Exiting != null)
                Exiting(sender, args);
        }

        /// <summary>
        /// Initialises the components added so far, then loads content when a device exists.
        /// </summary>
        protected virtual void Initialize()
        {
            IGameComponent[] components = new IGameComponent[mComponents.Count];
            mComponents.CopyTo(components, 0);
            foreach (IGameComponent component in components)
                component.Initialize();
            mComponentsInitialized = true;

            IGraphicsDeviceService service = (IGraphicsDeviceService)mServices.GetService(typeof(IGraphicsDeviceService));
            if (service != null && service.GraphicsDevice != null)
                LoadContent();
        }

        private bool mComponentsInitialized;

        // Components added after Initialize are initialised when added, as XNA does.
        internal void ComponentAdded(IGameComponent component)
        {
            if (mComponentsInitialized)
                component.Initialize();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        /// <summary>
        /// Updates the enabled updateable components in UpdateOrder.
        /// </summary>
        protected virtual void Update(GameTime gameTime)
        {
            List<IUpdateable> list = new List<IUpdateable>();
            lock (mComponents)
            {
                foreach (IGameComponent component in mComponents)
                {
                    IUpdateable updateable = component as IUpdateable;
                    if (updateable != null)
                        list.Add(updateable);
                }
            }
            StableSort(list, (a, b) => a.UpdateOrder.CompareTo(b.UpdateOrder));
            foreach (IUpdateable updateable in list)
            {
                if (updateable.Enabled)
                    updateable.Update(gameTime);
            }
        }

        /// <summary>
        /// Draws the visible drawable components in DrawOrder.
        /// </summary>
        protected virtual void Draw(GameTime gameTime)
        {
            List<IDrawable> list = new List<IDrawable>();
            lock (mComponents)
            {
                foreach (IGameComponent component in mComponents)
                {
                    IDrawable drawable = component as IDrawable;
                    if (drawable != null)
                        list.Add(drawable);
                }
            }
            StableSort(list, (a, b) => a.DrawOrder.CompareTo(b.DrawOrder));
            foreach (IDrawable drawable in list)
            {
                if (drawable.Visible)
                    drawable.Draw(gameTime);
            }
        }

        protected virtual bool BeginDraw()
        {
            IGraphicsDeviceManager manager = (IGraphicsDeviceManager)mServices.GetService(typeof(IGraphicsDeviceManager));
            return manager == null || manager.BeginDraw();
        }

        /// <summary>
        /// Ends the frame: the device presents it, which prints the frame's text when it changed.
        /// </summary>
        protected virtual void EndDraw()
        {
            IGraphicsDeviceManager manager = (IGraphicsDeviceManager)mServices.GetService(typeof(IGraphicsDeviceManager));
            if (manager != null)
                manager.EndDraw();
        }

        private static void StableSort<T>(List<T> list, Comparison<T> comparison)
        {
            for (int i = 1; i < list.Count; i++)
            {
                T item = list[i];
                int j = i - 1;
                while (j >= 0 && comparison(list[j], item) > 0)
                {
                    list[j + 1] = list[j];
                    j--;
                }
                list[j + 1] = item;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (mDisposed)
                return;
            mDisposed = true;
            if (disposing)
            {
                if (mInitialized)
                    UnloadContent();
                IGameComponent[] components = new IGameComponent[mComponents.Count];
                mComponents.CopyTo(components, 0);
                foreach (IGameComponent component in components)
                {
                    IDisposable disposable = component as IDisposable;
                    if (disposable != null)
                        disposable.Dispose();
                }
                IDisposable manager = mServices.GetService(typeof(IGraphicsDeviceManager)) as IDisposable;
                if (manager != null)
                    manager.Dispose();
                if (Disposed != null)
                    Disposed(this, EventArgs.Empty);
            }
        }
    }

    public class GameTime
    {
        public GameTime()
        {
        }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime)
            : this(totalRealTime, elapsedRealTime, totalGameTime, elapsedGameTime, false)
        {
        }

        public GameTime(TimeSpan totalRealTime, TimeSpan elapsedRealTime, TimeSpan totalGameTime, TimeSpan elapsedGameTime, bool isRunningSlowly)
        {
            TotalRealTime = totalRealTime;
            ElapsedRealTime = elapsedRealTime;
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
            IsRunningSlowly = isRunningSlowly;
        }

        public TimeSpan ElapsedGameTime { get; internal set; }
        public TimeSpan TotalGameTime { get; internal set; }
        public TimeSpan ElapsedRealTime { get; internal set; }
        public TimeSpan TotalRealTime { get; internal set; }
        public bool IsRunningSlowly { get; internal set; }
    }

    public interface IGameComponent
    {
        void Initialize();
    }

    public interface IUpdateable
    {
        bool Enabled { get; }
        int UpdateOrder { get; }
        void Update(GameTime gameTime);
    }

    public interface IDrawable
    {
        bool Visible { get; }
        int DrawOrder { get; }
        void Draw(GameTime gameTime);
    }

    public class GameComponent : IGameComponent, IUpdateable, IDisposable
    {
        private readonly Game mGame;

        /// <summary>
        /// This stub has no EnabledChanged or UpdateOrderChanged events, unlike XNA's
        /// GameComponent, which raises them when Enabled or UpdateOrder changes.
        /// </summary>
        public event EventHandler Disposed;

        public GameComponent(Game game)
        {
            mGame = game;
            Enabled = true;
        }

        public Game Game { get { return mGame; } }
        public bool Enabled { get; set; }
        public int UpdateOrder { get; set; }

        public virtual void Initialize()
        {
        }

        public virtual void Update(GameTime gameTime)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Disposed != null)
                    Disposed(this, EventArgs.Empty);
            }
        }
    }

    public class DrawableGameComponent : GameComponent, IDrawable
    {
        public DrawableGameComponent(Game game)
            : base(game)
        {
            Visible = true;
        }

        public bool Visible { get; set; }
        public int DrawOrder { get; set; }
        public GraphicsDevice GraphicsDevice { get { return Game.GraphicsDevice; } }

        /// <summary>
        /// LoadContent is called whether or not a graphics device exists, unlike XNA, which first
        /// looks up the graphics device service and loads content only when that service already
        /// has a device.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();
            LoadContent();
        }

        public virtual void Draw(GameTime gameTime)
        {
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }
    }

    /// <summary>
    /// This stub raises no ComponentAdded or ComponentRemoved events, which XNA's collection has.
    /// The game learns of an addition only through the direct ComponentAdded call in InsertItem.
    /// </summary>
    public sealed class GameComponentCollection : Collection<IGameComponent>
    {
        private readonly Game mGame;

        internal GameComponentCollection(Game game)
        {
            mGame = game;
        }

        protected override void InsertItem(int index, IGameComponent item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            if (Contains(item))
                throw new ArgumentException("Cannot add the same game component to the collection more than once.");
            lock (this)
            {
                base.InsertItem(index, item);
            }
            mGame.ComponentAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            lock (this)
            {
                base.RemoveItem(index);
            }
        }
    }

    public class GameServiceContainer : IServiceProvider
    {
        private readonly Dictionary<Type, object> mServices = new Dictionary<Type, object>();

        public void AddService(Type type, object provider)
        {
            if (type == null)
                throw new ArgumentNullException("type");
            if (provider == null)
                throw new ArgumentNullException("provider");
            if (!type.IsAssignableFrom(provider.GetType()))
                throw new ArgumentException("The provider does not implement the service type.");
            lock (mServices)
            {
                mServices.Add(type, provider);
            }
        }

        public void RemoveService(Type type)
        {
            lock (mServices)
            {
                mServices.Remove(type);
            }
        }

        public object GetService(Type serviceType)
        {
            object provider;
            lock (mServices)
            {
                mServices.TryGetValue(serviceType, out provider);
            }
            return provider;
        }
    }

    /// <summary>
    /// The game's window; there is none on the terminal, so it only keeps its title and the
    /// client size given by the graphics device manager.
    /// </summary>
    public class GameWindow
    {
        private Rectangle mClientBounds;

        public event EventHandler ClientSizeChanged;

        internal GameWindow()
        {
            Title = "";
        }

        public string Title { get; set; }
        public bool AllowUserResizing { get; set; }
        public Rectangle ClientBounds { get { return mClientBounds; } }

        internal void SetClientSize(int width, int height)
        {
            bool changed = mClientBounds.Width != width || mClientBounds.Height != height;
            mClientBounds = new Rectangle(0, 0, width, height);
            if (changed && ClientSizeChanged != null)
                ClientSizeChanged(this, EventArgs.Empty);
        }
    }

    public interface IGraphicsDeviceManager
    {
        bool BeginDraw();
        void CreateDevice();
        void EndDraw();
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        private readonly GraphicsDeviceInformation mInformation;

        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
        {
            mInformation = graphicsDeviceInformation;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get { return mInformation; } }
    }

    public class GraphicsDeviceInformation
    {
        public GraphicsDeviceInformation()
        {
            Adapter = GraphicsAdapter.DefaultAdapter;
            DeviceType = DeviceType.Hardware;
            PresentationParameters = new PresentationParameters();
        }

        public GraphicsAdapter Adapter { get; set; }
        public DeviceType DeviceType { get; set; }
        public PresentationParameters PresentationParameters { get; set; }
    }

    /// <summary>
    /// Makes the device from the preferred settings (after PreparingDeviceSettings) and applies
    /// later changes to its presentation parameters. Nothing is shown.
    /// </summary>
    public class GraphicsDeviceManager : IGraphicsDeviceService, IDisposable, IGraphicsDeviceManager
    {
        public static readonly int DefaultBackBufferWidth = 800;
        public static readonly int DefaultBackBufferHeight = 600;

        private readonly Game mGame;
        private GraphicsDevice mDevice;

        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;
        public event EventHandler DeviceCreated;
        public event EventHandler DeviceDisposing;
        public event EventHandler DeviceReset;
        public event EventHandler DeviceResetting;
        public event EventHandler Disposed;

        public GraphicsDeviceManager(Game game)
        {
            if (game == null)
                throw new ArgumentNullException("game");
            mGame = game;
            PreferredBackBufferWidth = DefaultBackBufferWidth;
            PreferredBackBufferHeight = DefaultBackBufferHeight;
            PreferredBackBufferFormat = SurfaceFormat.Color;
            PreferredDepthStencilFormat = DepthFormat.Depth24;
            SynchronizeWithVerticalRetrace = true;
            game.Services.AddService(typeof(IGraphicsDeviceManager), this);
            game.Services.AddService(typeof(IGraphicsDeviceService), this);
            game.Window.SetClientSize(PreferredBackBufferWidth, PreferredBackBufferHeight);
        }

        public GraphicsDevice GraphicsDevice { get { return mDevice; } }
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }
        public SurfaceFormat PreferredBackBufferFormat { get; set; }
        public DepthFormat PreferredDepthStencilFormat { get; set; }
        public bool PreferMultiSampling { get; set; }
        public bool SynchronizeWithVerticalRetrace { get; set; }
        public bool IsFullScreen { get; set; }

        /// <summary>
        /// Makes the device when there is none yet; otherwise puts the preferred settings into
        /// the device's presentation parameters, as a device reset would.
        /// </summary>
        public void ApplyChanges()
        {
            if (mDevice == null)
            {
                CreateDevice();
                return;
            }
            if (DeviceResetting != null)
                DeviceResetting(this, EventArgs.Empty);
            GraphicsDeviceInformation info = MakeInformation();
            mDevice.Reset(info.PresentationParameters);
            mGame.Window.SetClientSize(mDevice.PresentationParameters.BackBufferWidth, mDevice.PresentationParameters.BackBufferHeight);
            if (DeviceReset != null)
                DeviceReset(this, EventArgs.Empty);
        }

        public void ToggleFullScreen()
        {
            IsFullScreen = !IsFullScreen;
            ApplyChanges();
        }

        private GraphicsDeviceInformation MakeInformation()
        {
            GraphicsDeviceInformation info = new GraphicsDeviceInformation();
            PresentationParameters pp = info.PresentationParameters;
            pp.BackBufferWidth = PreferredBackBufferWidth;
            pp.BackBufferHeight = PreferredBackBufferHeight;
            pp.BackBufferFormat = PreferredBackBufferFormat;
            pp.AutoDepthStencilFormat = PreferredDepthStencilFormat;
            pp.EnableAutoDepthStencil = true;
            pp.IsFullScreen = IsFullScreen;
            pp.PresentationInterval = SynchronizeWithVerticalRetrace ? PresentInterval.One : PresentInterval.Immediate;
            pp.MultiSampleType = PreferMultiSampling ? MultiSampleType.FourSamples : MultiSampleType.None;
            if (PreparingDeviceSettings != null)
                PreparingDeviceSettings(this, new PreparingDeviceSettingsEventArgs(info));
            return info;
        }

        void IGraphicsDeviceManager.CreateDevice()
        {
            CreateDevice();
        }

        private void CreateDevice()
        {
            if (mDevice != null)
                return;
            GraphicsDeviceInformation info = MakeInformation();
            // The window handle passed is zero because this stub has no window, whereas XNA passes
            // the game window's handle.
            mDevice = new GraphicsDevice(info.Adapter, info.DeviceType, IntPtr.Zero, info.PresentationParameters);
            mGame.Window.SetClientSize(mDevice.PresentationParameters.BackBufferWidth, mDevice.PresentationParameters.BackBufferHeight);
            if (DeviceCreated != null)
                DeviceCreated(this, EventArgs.Empty);
        }

        bool IGraphicsDeviceManager.BeginDraw()
        {
            return mDevice != null;
        }

        void IGraphicsDeviceManager.EndDraw()
        {
            if (mDevice != null)
                mDevice.Present();
        }

        public void Dispose()
        {
            if (mDevice != null)
            {
                if (DeviceDisposing != null)
                    DeviceDisposing(this, EventArgs.Empty);
                mDevice.Dispose();
                mDevice = null;
            }
            if (Disposed != null)
                Disposed(this, EventArgs.Empty);
        }
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public interface IGraphicsDeviceService
    {
        GraphicsDevice GraphicsDevice { get; }
        event EventHandler DeviceCreated;
        event EventHandler DeviceDisposing;
        event EventHandler DeviceReset;
        event EventHandler DeviceResetting;
    }
}
