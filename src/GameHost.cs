using System;
using System.Diagnostics;
using System.Reflection;
using Microsoft.Xna.Framework;
using osu.Constants;

/// <summary>
/// The game: owns the window and the update loop, and runs one screen at a time, the one of the
/// current GameMode.
/// </summary>
internal partial class GameHost : Game
{
    internal static GameHost Instance;

    internal static readonly Scheduler Scheduler = new Scheduler();

    /// <summary>
    /// Set while a debugger is attached; the splash window is skipped then.
    /// </summary>
    internal static readonly bool IsDebug = Debugger.IsAttached;

    internal static bool ShowInfo;

    internal static bool IsCriticalError;

    internal static GameMode CurrentMode = GameMode.Unknown;

    /// <summary>
    /// The screen of the current mode; null for a mode that has no screen.
    /// </summary>
    internal static GameComponent RunningComponent;

    internal readonly GraphicsDeviceManager Graphics;

    internal bool SkipDrawcall;

    internal GameHost(string commands)
    {
        Instance = this;
        // Under Mono, two threads that open their first windows at the same time crash Windows
        // Forms: when the program runs from its own start, the game's window waits for the splash
        // window that Launcher opens on a thread of its own.
        if (!IsDebug && Assembly.GetEntryAssembly() == typeof(GameHost).Assembly)
            MainForm.Opened.WaitOne(5000);
        Graphics = new GraphicsDeviceManager(this);
        Graphics.PreferredBackBufferWidth = 1024;
        Graphics.PreferredBackBufferHeight = 768;
        Window.Title = Launcher.ExecutableName;
        if (commands != null)
            HandleArguments(commands);
    }

    internal static string GetOsuVersion(bool debug)
    {
        string version = "b" + ModVersion.BuildDate.Replace("-", "") + "." + ModVersion.ShortHash;
        return debug ? version + "-debug" : version;
    }

    /// <summary>
    /// Starts the program again once this copy has ended.
    /// </summary>
    internal static void Restart(string executablePath)
    {
        if (Type.GetType("Mono.Runtime") != null)
            Process.Start("mono", "\"" + executablePath + "\"");
        else
            Process.Start(executablePath);
    }

    /// <summary>
    /// A command line given to this copy, or handed on by a copy started after it.
    /// </summary>
    internal static void HandleArguments(string commands)
    {
        Logger.Log("Arguments: " + commands);
    }

    protected override void Initialize()
    {
        Scheduler.SetMainThread();
        base.Initialize();
        ChangeMode(GameMode.Menu);
    }

    protected override void LoadContent()
    {
        base.LoadContent();
        BanchoClient.CloseSplash();
    }

    protected override void Update(GameTime gameTime)
    {
        Scheduler.Update();
        base.Update(gameTime);
    }

    protected override void Draw(GameTime gameTime)
    {
        if (SkipDrawcall)
            return;
        base.Draw(gameTime);
    }

    /// <summary>
    /// Ends the screen that runs and starts the one of the given mode; with force the screen of
    /// the current mode starts anew.
    /// </summary>
    internal static void ChangeMode(GameMode mode, bool force = false)
    {
        if (mode == CurrentMode && !force)
            return;
        if (mode == GameMode.Quit)
        {
            Instance.Exit();
            return;
        }

        if (RunningComponent != null)
        {
            Instance.Components.Remove(RunningComponent);
            RunningComponent.Dispose();
        }
        CurrentMode = mode;
        RunningComponent = CreateScreen(mode);
        if (RunningComponent != null)
            Instance.Components.Add(RunningComponent);
    }

    private static GameComponent CreateScreen(GameMode mode)
    {
        switch (mode)
        {
            default:
                return null;
        }
    }
}
