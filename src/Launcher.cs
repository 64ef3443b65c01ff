/*
 * Starts the game process by normalising the executable path from the command line, handling a few
 * startup switches, and then letting only one instance run. A later instance forwards its
 * arguments to the running one and exits instead of starting again. The first instance sets the
 * working directory, optionally starts a background form thread, and runs the game host, turning
 * several failure types into dialogs and a restart request. RestartRequested is set by Run and its
 * handlers, and Main reads it only after the single-instance guard is disposed. Unhandled
 * exceptions are sent to the game's scheduler, which shows a dialog and exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using static System.Environment;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;
using osu_common.Helpers;

// ReSharper disable ExceptionNotDocumented

// ReSharper disable AccessToModifiedClosure

internal static class Launcher
{
    /// <summary>
    /// Set by Run's handlers when the game should be relaunched. Main checks it only after leaving
    /// the single-instance block.
    /// </summary>
    internal static bool RestartRequested;

    /// <summary>
    /// Cached executable path. Main may fill it from argument zero before any read, so
    /// ExecutablePath then returns that value instead of Application.ExecutablePath.
    /// </summary>
    private static string _exe;

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    static extern bool AllocConsole();

    /// <summary>
    /// Fills the cache on first read, for example when argument zero held no backslash.
    /// </summary>
    internal static string ExecutablePath => _exe ?? (_exe = Application.ExecutablePath);
    internal static string ExecutableName => Path.GetFileNameWithoutExtension(ExecutablePath);

    [MethodImpl(MethodImplOptions.NoInlining)] //move into own function to reduce exposure
    [STAThread]
    static void Main()
    {
        // Argument zero is kept as the path only when it contains a backslash. For example,
        // "C:\Games\x.exe" is used as given, but a bare "x.exe" falls back to
        // Application.ExecutablePath.
        string[] args = Environment.GetCommandLineArgs();

        // Fix for explorer.exe launching the client with a trailing " in the 0th argument.
        var arg0 = args[0].Trim('"');

        // Some applications will launch us with a correct start folder, but a broken 0 argument.
        // try to detect this
        if (arg0.IndexOf('\\') >= 0)
            _exe = arg0;

        if (args.Length > 1)
        {
            var argument1 = args[1];
            switch (argument1)
            {
                // These two switches only set the working directory and query the version, with
                // "-debug" passing true. They then return before the exception handler and the
                // single-instance guard are installed.
                case "-devserver":
                case "-debug":
                    CurrentDirectory = Path.GetDirectoryName(ExecutablePath);
                    GameHost.GetOsuVersion(argument1 == "-debug");
                    return;
                // Unlike the switches above, this one breaks out so that normal startup continues
                // with the flag set.
                case "-showInfo":
                    GameHost.ShowInfo = true;
                    break;
            }
        }

        AppDomain.CurrentDomain.UnhandledException += HandleException;

        using (SingleInstance si = new SingleInstance(OsuCommon.ClientGuid))
        {
            try
            {
                //In the case we are not the main process.
                var commands = args.Length > 1
                    ? String.Join(" ", args, 1, args.Length - 1)
                    : null;
                // Arguments after argument zero are joined with spaces, so {exe, a, b} becomes "a
                // b". A later instance passes that string to the running instance, or simply exits
                // if there were no arguments.
                if (!si.IsFirstInstance)
                {
                    if (commands != null)
                        ArgumentForwarder.MessageExistingInstance(commands);

                    return; //signal to exit
                }

                // Set before Run so that relative paths resolve next to the executable, however
                // the process was started.
                Environment.CurrentDirectory = Path.GetDirectoryName(ExecutablePath);
                Run(commands);
            }
            catch
            {
            }
        }

        if (RestartRequested)
            GameHost.Restart(ExecutablePath);
    }

    [MethodImpl(MethodImplOptions.NoInlining)] //move into own function to reduce exposure
    private static void Run(string a)
    {
        GameHost g = null;
        try
        {
            Application.SetCompatibleTextRenderingDefault(true);

            // The form runs on a background thread, so it does not keep the process alive once the
            // main thread ends.
            if (!GameHost.IsDebug)
                StartMainForm();

            Process.GetCurrentProcess().PriorityBoostEnabled = true;

            g = new GameHost(a);
            g.Run();
        }
        catch (NoSuitableGraphicsDeviceException)
        {
            // g is still null if the GameHost constructor threw, so it is checked before the
            // cursor is restored.
            if (g != null)
                g.IsMouseVisible = true;
            if (DialogResult.Yes ==
                Logger.Show(
                    "Would you like to run this game using basic compatibility mode? Video performance will be degraded.",
                    "Compatibility Error", MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1))
            {
                // The platform choice is saved and a restart is requested so that the next launch
                // uses it.
                RuntimeInfo.Platform = "compatibility";
                RuntimeInfo.Save();

                RestartRequested = true;
            }
        }
        catch (AccessViolationException)
        {
            new ErrorDialog("The game has crashed!", false).ShowDialog();
            RestartRequested = true;
        }
        catch (OutOfVideoMemoryException)
        {
            if (g != null)
                g.IsMouseVisible = true;
            new ErrorDialog("Out of video memory! See FAQ.", true).ShowDialog();
            RestartRequested = true;
        }
        catch (MissingManifestResourceException)
        {
            if (g != null)
                g.IsMouseVisible = true;
            new ErrorDialog("Generic XNA error, usually related to video driver issues!", false).ShowDialog();
        }
        catch (UnauthorizedAccessException)
        {
            // An access-denied failure goes through the version query and then requests a restart.
            GameHost.GetOsuVersion(false);
            RestartRequested = true;
        }
        catch (Exception e)
        {
            if (g != null)
                g.IsMouseVisible = true;
            new ErrorDialog(e, true).ShowDialog();
        }

        // Reached after a normal exit and after each handled failure.
        BanchoClient.CloseSplash();
    }

    private static void StartMainForm()
    {
        Thread runTime = new Thread(() => Application.Run(new MainForm()));
        runTime.IsBackground = true;
        runTime.Start();
    }

    [MethodImpl(MethodImplOptions.NoInlining)] //move into own function to reduce exposure
    private static void HandleException(object sender, UnhandledExceptionEventArgs args)
    {
        // The dialog and exit are queued on the game scheduler instead of running here. This
        // thread then sleeps forever, so it never returns to the runtime's termination before
        // Environment.Exit(-1) ends the process.
        GameHost.Scheduler.Add(new VoidDelegate(delegate
        {
            GameHost.IsCriticalError = true;
            GameHost.Instance.SkipDrawcall = true;
            var ed = new ErrorDialog(args.ExceptionObject as Exception, true);
            ed.ShowDialog();
            BanchoClient.CloseSplash();
            Environment.Exit(-1);
        }), false);

        //wait to close the app.
        while (true)
            Thread.Sleep(60000);
    }

    /// <param name="forceClose">if a process can't be closed after a few seconds, force it closed?</param>
    private static void CloseProcess(string name, bool forceClose)
    {
        Process app = new Process();
        try
        {
            // The current process is skipped so that it never closes itself. Each other process
            // gets a window-close request and is killed only if that request fails and forceClose
            // is true.
            int processId = Process.GetCurrentProcess().Id;
            foreach (Process p in Process.GetProcessesByName(name))
            {
                if (p.Id == processId)
                    continue;

                if (!p.CloseMainWindow() && forceClose)
                    p.Kill();
            }
        }
        catch
        {
            //no need to log; not important.
        }
    }
}
