// Stand-in for XNA 3.1's application model (Microsoft.Xna.Framework), not the real engine. Run
// opens a Windows Forms window, calls Initialize (which initializes the components and then calls
// LoadContent) once, then Update and Draw about 60 times a second from a Forms timer on the UI
// thread until Exit, then UnloadContent. Components override Update() and Draw() without a
// GameTime, as the game's build of XNA had them.
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
    public class Game
    {
        private static GameForm activeForm;
        private GameForm form;
        private GameWindow window;
        private readonly Stopwatch clock = new Stopwatch();
        private Timer timer;
        private TimeSpan lastTick, pending, totalGame;
        private volatile bool exitRequested;
        private bool initialized, ticking, unloaded;
        private ExceptionDispatchInfo failure;
        internal GraphicsDeviceManager graphicsManager;

        public Game()
        {
            Content = new ContentManager();
            Components = new GameComponentCollection(this);
        }

        /// <summary>The window is opened on first use, from the thread that uses it.</summary>
        public GameWindow Window
        {
            get
            {
                OpenWindow();
                return window;
            }
        }

        private GameForm OpenWindow()
        {
            if (form == null)
            {
                form = new GameForm();
                window = new GameWindow(form);
                WindowInput.Attach(form);
            }
            return form;
        }
        public GameComponentCollection Components { get; }
        public ContentManager Content { get; set; }
        public GraphicsDevice GraphicsDevice => graphicsManager?.GraphicsDevice;
        public bool IsMouseVisible { get; set; }
        public bool IsFixedTimeStep { get; set; } = true;
        public TimeSpan TargetElapsedTime { get; set; } = TimeSpan.FromTicks(166667);

        /// <summary>Whether the game's window has the focus; static in the game's build of XNA.</summary>
        public static bool IsActive => activeForm != null && activeForm.HasFocus;

        public void Run()
        {
            activeForm = OpenWindow();
            graphicsManager?.ApplyChanges();
            Initialize();
            if (!exitRequested)
            {
                using (timer = new Timer { Interval = FrameInterval })
                {
                    timer.Tick += (sender, e) => Tick();
                    form.Shown += (sender, e) => { clock.Start(); timer.Start(); };
                    // The content is unloaded while the window still stands, as XNA does.
                    form.FormClosing += (sender, e) => Unload();
                    Application.Run(form);
                }
            }
            Unload();
            failure?.Throw();
        }

        public void Exit() => exitRequested = true;

        private void Unload()
        {
            if (unloaded)
                return;
            unloaded = true;
            try
            {
                UnloadContent();
            }
            catch (Exception e)
            {
                failure = failure ?? ExceptionDispatchInfo.Capture(e);
            }
        }

        /// <summary>
        /// Both timing modes tick on a Windows Forms timer at this interval, so with
        /// IsFixedTimeStep off the game still runs about once per TargetElapsedTime. XNA instead
        /// steps as often as it can in that mode, bounded only by vertical sync when that is on.
        /// </summary>
        private int FrameInterval => Math.Max(1, (int)TargetElapsedTime.TotalMilliseconds);

        private void Tick()
        {
            if (ticking)
                return;
            ticking = true;
            try
            {
                if (!exitRequested)
                    Step();
            }
            catch (Exception e)
            {
                failure = ExceptionDispatchInfo.Capture(e);
                exitRequested = true;
            }
            finally
            {
                ticking = false;
            }
            if (exitRequested)
            {
                timer.Stop();
                form.Close();
            }
            else if (timer.Interval != FrameInterval)
                timer.Interval = FrameInterval;
        }

        private void Step()
        {
            TimeSpan now = clock.Elapsed, elapsed = now - lastTick;
            lastTick = now;
            GameTime time;
            if (IsFixedTimeStep)
            {
                pending += elapsed;
                if (pending < TargetElapsedTime)
                    return;
                int steps = 0;
                do
                {
                    pending -= TargetElapsedTime;
                    totalGame += TargetElapsedTime;
                    time = new GameTime(totalGame, TargetElapsedTime, now, elapsed);
                    Update(time);
                    // Real time passed once: the catch-up steps after the first take none.
                    elapsed = TimeSpan.Zero;
                }
                while (pending >= TargetElapsedTime && ++steps < 5 && !exitRequested);
                if (pending >= TargetElapsedTime)
                    pending = TimeSpan.Zero;
            }
            else
            {
                totalGame += elapsed;
                time = new GameTime(totalGame, elapsed, now, elapsed);
                Update(time);
            }
            if (!exitRequested)
                Draw(time);
        }

        protected virtual void Initialize()
        {
            foreach (GameComponent component in Components.ToArray())
                component.Initialize();
            initialized = true;
            LoadContent();
        }

        protected virtual void LoadContent() { }

        protected virtual void UnloadContent() { }

        /// <summary>
        /// Components update in the order they were added, where XNA sorts them by UpdateOrder;
        /// this stub has no such property.
        /// </summary>
        protected virtual void Update(GameTime gameTime)
        {
            foreach (GameComponent component in Components.ToArray())
                if (component.Enabled)
                    component.Update();
        }

        /// <summary>
        /// Components draw in the order they were added, where XNA sorts them by DrawOrder; this
        /// stub has no such property.
        /// </summary>
        protected virtual void Draw(GameTime gameTime)
        {
            foreach (GameComponent component in Components.ToArray())
                if (component is DrawableGameComponent drawable && drawable.Visible)
                    drawable.Draw();
        }

        internal void ComponentAdded(GameComponent component)
        {
            if (initialized)
                component.Initialize();
        }
    }

    /// <summary>The game's window: takes every key as input, so arrows and Tab reach KeyDown.</summary>
    internal sealed class GameForm : Form
    {
        public GameForm()
        {
            KeyPreview = true;
            StartPosition = FormStartPosition.CenterScreen;
            Shown += (sender, e) => HasFocus = true;
            Activated += (sender, e) => HasFocus = true;
            Deactivate += (sender, e) => HasFocus = false;
        }

        internal bool HasFocus { get; private set; }

        protected override bool IsInputKey(System.Windows.Forms.Keys keyData) => true;
    }

    public class GameWindow
    {
        private readonly Form form;
        private bool allowUserResizing, fullScreen;

        internal GameWindow(Form form)
        {
            this.form = form;
            form.FormBorderStyle = FormBorderStyle.FixedSingle;
        }

        public IntPtr Handle => form.Handle;
        public string Title { get => form.Text; set => form.Text = value; }

        /// <summary>The client area in screen coordinates.</summary>
        public Rectangle ClientBounds
        {
            get
            {
                System.Drawing.Point origin = form.IsHandleCreated ? form.PointToScreen(System.Drawing.Point.Empty) : form.Location;
                return new Rectangle(origin.X, origin.Y, form.ClientSize.Width, form.ClientSize.Height);
            }
        }

        public bool AllowUserResizing
        {
            get => allowUserResizing;
            set
            {
                allowUserResizing = value;
                if (!fullScreen)
                    form.FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
            }
        }

        /// <summary>Full screen is a borderless maximized window; windowed, the client area gets the given size.</summary>
        internal void SetMode(bool fullScreen, int width, int height)
        {
            this.fullScreen = fullScreen;
            form.FormBorderStyle = fullScreen ? FormBorderStyle.None : allowUserResizing ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
            form.WindowState = fullScreen ? FormWindowState.Maximized : FormWindowState.Normal;
            if (!fullScreen)
                form.ClientSize = new System.Drawing.Size(width, height);
        }
    }

    /// <summary>
    /// Unlike XNA 3.1's GameTime, this one has no IsRunningSlowly flag, so a frame that falls
    /// behind is never marked as slow.
    /// </summary>
    public class GameTime
    {
        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime, TimeSpan totalRealTime, TimeSpan elapsedRealTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
            TotalRealTime = totalRealTime;
            ElapsedRealTime = elapsedRealTime;
        }

        public TimeSpan TotalGameTime { get; }
        public TimeSpan ElapsedGameTime { get; }
        public TimeSpan TotalRealTime { get; }
        public TimeSpan ElapsedRealTime { get; }
    }

    public class GameComponent : IDisposable
    {
        public GameComponent(Game game) { Game = game; }

        public Game Game { get; }
        public bool Enabled { get; set; } = true;

        public virtual void Initialize() { }

        public virtual void Update() { }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>Takes the component out of its game's components.</summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                Game?.Components.Remove(this);
        }
    }

    /// <summary>
    /// Unlike XNA's, this component has no LoadContent or UnloadContent and does not override
    /// Initialize, so initializing it loads nothing.
    /// </summary>
    public class DrawableGameComponent : GameComponent
    {
        public DrawableGameComponent(Game game) : base(game) { }

        public bool Visible { get; set; } = true;

        public virtual void Draw() { }
    }

    /// <summary>The components in the order they were added; one added after Initialize is initialized at once.</summary>
    public sealed class GameComponentCollection : Collection<GameComponent>
    {
        private readonly Game game;

        internal GameComponentCollection(Game game) { this.game = game; }

        internal GameComponent[] ToArray()
        {
            var items = new GameComponent[Count];
            CopyTo(items, 0);
            return items;
        }

        protected override void InsertItem(int index, GameComponent item)
        {
            if (Contains(item))
                throw new ArgumentException("The component is already in the collection.");
            base.InsertItem(index, item);
            game.ComponentAdded(item);
        }
    }

    /// <summary>Sizes the window and owns a GraphicsDevice that keeps its state and draws nothing.</summary>
    public class GraphicsDeviceManager
    {
        private readonly Game game;
        private GraphicsDevice device;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            game.graphicsManager = this;
        }

        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 600;
        public bool IsFullScreen { get; set; }
        public bool SynchronizeWithVerticalRetrace { get; set; } = true;

        /// <summary>
        /// The device is made on the first read, even before Run, where XNA's manager makes it only
        /// as the game starts.
        /// </summary>
        public GraphicsDevice GraphicsDevice => device ?? (device = new GraphicsDevice());

        public void ApplyChanges()
        {
            game.Window.SetMode(IsFullScreen, PreferredBackBufferWidth, PreferredBackBufferHeight);
            GraphicsDevice.Reset(PreferredBackBufferWidth, PreferredBackBufferHeight, IsFullScreen);
        }

        public void ToggleFullScreen()
        {
            IsFullScreen = !IsFullScreen;
            ApplyChanges();
        }
    }

    public class NoSuitableGraphicsDeviceException : Exception
    {
        public NoSuitableGraphicsDeviceException() { }
        public NoSuitableGraphicsDeviceException(string message) : base(message) { }
    }
}
