/*
 * Each instance manages the download of one file for a numeric set id and shows its progress as a
 * small stack of sprites. The constructor works out a local file name, clears any old temporary
 * copy and builds a FileNetRequest whose start, update and finish events feed back into this
 * object. BeginDownload queues that request. UpdateLayout builds the sprites on its first call and
 * slides them on later calls. Progress updates resize the bar, and finishing moves the temporary
 * file to its destination. State, the started flag and the OnStart, OnProgress and OnComplete
 * callbacks are shared by these handlers.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Newtonsoft.Json;
using osu.Graphics.Primitives;
using osu.Graphics.Renderers;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Helpers;
using osu_common.Libraries.NetLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;

/// <summary>
/// Callback type that receives the entry it concerns.
/// </summary>
internal delegate void ItemUpdateHandler(DownloadEntry odd);

internal class DownloadEntry : IComparer<DownloadEntry>, IComparable<DownloadEntry>
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public DownloadEntry(int setId, string fileName, string displayName, bool noVideo, int expectedLength)
    {
        // If the name holds a marker substring, a second substring is removed from it; these are
        // two separate lookups.
        bool hasMarker = fileName.Contains(Module1.rx<string>(490786273));
        if (hasMarker)
        {
            fileName = fileName.Replace(Module1.ry<string>(236982908), "");
        }
        this.FileName = fileName;
        this.ExpectedLength = expectedLength;
        this.DisplayName = displayName;
        // The directory is created only when the checked path is absent.
        bool missingDirectory = !Directory.Exists(Module1.rx<string>(1028752763));
        if (missingDirectory)
        {
            Directory.CreateDirectory(Module1.ry<string>(337919754));
        }
        this.LocalFileName = fileName;
        // Only a slash after index 0 cuts the name, so "abc/song.osz" becomes "song.osz";
        // Path.GetFileName below strips any remaining directory part.
        bool hasFolder = this.LocalFileName.IndexOf('/') > 0;
        if (hasFolder)
        {
            this.LocalFileName = this.LocalFileName.Substring(fileName.IndexOf('/') + 1);
        }
        string tempPath;
        // If the name cannot be reduced or the old temporary file cannot be deleted, construction
        // stops here and DownloadRequest stays null, which BeginDownload and CancelDownload check
        // for.
        try
        {
            this.LocalFileName = Path.GetFileName(this.LocalFileName);
            tempPath = Module1.sa<string>(-184577824) + this.LocalFileName;
            File.Delete(tempPath);
        }
        catch
        {
            return;
        }
        // The format arguments fill placeholders 0 to 3 in order: set id, a text used only when
        // noVideo is true (otherwise empty), user name and password hash.
        this.DownloadRequest = new FileNetRequest(tempPath, string.Format(AppConstants.RootDirectory + Module1.rw<string>(-592478301), new object[]
        {
            setId,
            noVideo ? Module1.rz<string>(1579691500) : "",
            ConfigManager.Username,
            ConfigManager.PasswordHash
        }));
        this.DownloadRequest.onStart += new NetRequest.RequestStartHandler(this.OnRequestStart);
        this.DownloadRequest.onFinish += new FileNetRequest.RequestCompleteHandler(this.OnRequestFinish);
        this.DownloadRequest.onUpdate += new NetRequest.RequestUpdateHandler(this.OnRequestUpdate);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public DownloadEntry(BeatmapSet set, bool noVideo) : this(set.SetId, set.Filename, set.Title, noVideo, noVideo ? set.SizeNoVideo : set.Size)
    {
        this.Source = set;
    }

    /// <summary>
    /// Leaves every field unset, including FileName, which Compare and CompareTo dereference.
    /// </summary>
    protected DownloadEntry()
    {
    }

    public string FileName
    {
        get
        {
            return this.fileName;
        }
        protected set
        {
            this.fileName = value;
        }
    }

    public string DisplayName
    {
        get
        {
            return this.displayName;
        }
        protected set
        {
            this.displayName = value;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal bool UpdateLayout(Vector2 position)
    {
        bool firstLayout = this.Sprites == null;
        bool result;
        if (firstLayout)
        {
            // Sprites[0] must stay Background, because later calls measure every offset from its
            // InitialPosition.
            this.Sprites = new List<AnimatedSprite2>();
            this.Background = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(position.X, position.Y), 0.79f, true, new Color(40, 40, 40, 150));
            this.Background.isCulledOnScreen = true;
            this.Background.scaleValue = 1.6f;
            this.Background.hasAnimations = true;
            this.Background.isActive = true;
            this.Background.LoopTransformation = new Transformation(this.Background.Colour, new Color(60, 60, 60, 180), 0, 10);
            // When the background's Completed event fires, the user is asked before any cancel
            // happens.
            this.Background.Completed += delegate(object sender, EventArgs e)
            {
                this.CancelDownload(true);
            };
            // The background is BoxWidth wide and DefaultHeight tall; the bar starts with zero
            // width and grows in OnRequestUpdate.
            this.Background.Scale = new Vector2(BoxWidth, 18f);
            this.Shadow = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(position.X + 5f, position.Y + 10f), 0.8f, true, new Color(0, 0, 0, 150));
            this.Shadow.isCulledOnScreen = true;
            this.Shadow.scaleValue = 1.6f;
            this.Shadow.LoopTransformation = new Transformation(TransformationType.Fade, 0.4f, 0.7f, 0, 600);
            this.Shadow.Scale = new Vector2(ProgressBarWidth, 5f);
            this.ProgressBar = new AnimatedSprite2(GameHost.WhitePixel, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2(position.X + 5f, position.Y + 10f), 0.81f, true, new Color(0, 78, 192, 255));
            this.ProgressBar.isCulledOnScreen = true;
            this.ProgressBar.scaleValue = 1.6f;
            this.ProgressBar.LoopTransformation = new Transformation(TransformationType.Fade, 0.4f, 0.7f, 0, 600);
            this.ProgressBar.Scale = new Vector2(0f, 5f);
            this.StatusText = new TextSprite(this.State == default(DownloadState) ? Module1.sa<string>(-1563167951) : Module1.sa<string>(782367277), 9f, new Vector2(position.X + 5f, position.Y + 8f), 0.82f, true, Color.White);
            this.TitleText = new TextSprite(this.DisplayName, 9f, new Vector2(position.X + 5f, position.Y), 0.81f, true, Color.White);
            this.Sprites.Add(this.Background);
            this.Sprites.Add(this.Shadow);
            this.Sprites.Add(this.ProgressBar);
            this.Sprites.Add(this.StatusText);
            this.Sprites.Add(this.TitleText);
            NotificationOverlay.IsListDirty = true;
            result = true;
        }
        else
        {
            // Keeps the layout rigid: with Background at (100,50) and ProgressBar at (105,60), a
            // new position of (100,80) sends the bar to (105,90).
            Vector2 origin = this.Sprites[0].InitialPosition;
            foreach (AnimatedSprite2 sprite in this.Sprites)
            {
                Vector2 target = position + (sprite.InitialPosition - origin);
                // A sprite whose transformations are still running is also moved again, even if
                // its target is unchanged.
                bool needsMove = target != sprite.Position || sprite.transformations.Count != 0;
                if (needsMove)
                {
                    sprite.MoveToWithEasing(target, 500, FadeDirection.In);
                    sprite.InitialPosition = target;
                }
            }
            result = false;
        }
        return result;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnRequestUpdate(object sender, long current, long total)
    {
        // Updates that arrive after a cancel or a finish are ignored, because both set Completed.
        bool completed = this.State == DownloadState.Completed;
        if (!completed)
        {
            bool starting = this.State == DownloadState.Starting;
            if (starting)
            {
                this.State = DownloadState.Downloading;
            }
            // The larger of expected and reported length is the divisor, so progress stays at or
            // below 1 while current stays within total. Example: expected 5,000,000, total
            // 4,000,000, current 2,500,000 gives 0.5 and a bar 55 wide.
            long length = Math.Max((long)this.ExpectedLength, total);
            // A zero divisor yields 0 instead of a division by zero.
            double progress = (length == 0L) ? 0.0 : ((double)current / (double)length);
            // The sprites are built by the first UpdateLayout; an update before it only reports.
            bool hasSprites = this.Sprites != null;
            if (hasSprites)
            {
                this.StatusText.Text = string.Format(Module1.sa<string>(386264117), progress);
                this.ProgressBar.Scale.X = (float)progress * ProgressBarWidth;
                // The text follows the bar's right end but never goes more than 88 past the bar's
                // start.
                this.StatusText.Position = new Vector2(this.ProgressBar.InitialPosition.X + Math.Min(this.ProgressBar.Scale.X, 88f), this.ProgressBar.Position.Y - 2f);
                this.StatusText.InitialPosition = this.StatusText.Position;
            }
            this.OnProgress(progress);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnRequestFinish(string path, Exception error)
    {
        try
        {
            // The destination is cleared first because File.Move throws when the target file
            // already exists.
            File.Delete(Module1.rz<string>(-426563338) + this.LocalFileName);
        }
        catch
        {
            NotificationManager.ShowErrorNotification(Module1.rw<string>(1814811901));
        }
        bool success = error == null;
        if (success)
        {
            bool exists = File.Exists(path);
            if (exists)
            {
                FileInfo fileInfo = new FileInfo(path);
                // A zero-length file counts as failure; it is deleted and the error notification
                // is shown.
                success &= (fileInfo.Length > 0L);
                if (success)
                {
                    AudioEngine.PlaySkinSample(Module1.rz<string>(-518974068));
                    File.Move(path, Module1.rz<string>(-426563338) + this.LocalFileName);
                }
                else
                {
                    NotificationManager.ShowErrorNotification(Module1.sa<string>(-2087384294));
                    File.Delete(path);
                }
            }
        }
        // Completed is set on every path, so any late OnRequestUpdate call is ignored.
        this.State = DownloadState.Completed;
        NotificationOverlay.IsListDirty = true;
        this.OnComplete(success);
    }

    private void OnRequestStart()
    {
        this.OnStart();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal virtual void CancelDownload(bool askFirst)
    {
        // With askFirst, nothing is aborted here: the first button routes through
        // OnCancelConfirmed to CancelDownload(false), and the second button does nothing.
        if (askFirst)
        {
            ScoreListComponent dialog = new ScoreListComponent(Module1.rx<string>(177979908), true);
            dialog.AddButton(Module1.ry<string>(-1938310622), Color.OrangeRed, delegate(object sender, EventArgs e)
            {
                this.OnCancelConfirmed(sender, e);
            });
            dialog.AddButton(Module1.rx<string>(976165019), Color.YellowGreen, delegate(object sender, EventArgs e)
            {
            });
            GameHost.ShowDialog(dialog);
        }
        else
        {
            bool hasRequest = this.DownloadRequest != null;
            if (hasRequest)
            {
                this.DownloadRequest.Abort();
            }
            // Marking Completed also makes OnRequestUpdate ignore later progress.
            this.State = DownloadState.Completed;
        }
    }

    /// <summary>
    /// Orders entries by FileName with string.CompareTo, which throws if x's FileName is null.
    /// </summary>
    public int Compare(DownloadEntry x, DownloadEntry y)
    {
        return x.FileName.CompareTo(y.FileName);
    }

    public int CompareTo(DownloadEntry other)
    {
        return this.FileName.CompareTo(other.FileName);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void BeginDownload()
    {
        // The started flag makes repeat calls no-ops, so the request is queued at most once.
        bool alreadyStarted = this.started;
        if (!alreadyStarted)
        {
            this.started = true;
            this.State = DownloadState.Starting;
            // StatusText is null until UpdateLayout has run once.
            bool hasStatusText = this.StatusText != null;
            if (hasStatusText)
            {
                this.StatusText.Text = Module1.rw<string>(-585140788);
            }
            bool hasRequest = this.DownloadRequest != null;
            if (hasRequest)
            {
                NetManager.AddRequest(this.DownloadRequest);
            }
        }
    }

    private void OnCancelConfirmed(object sender, EventArgs e)
    {
        this.CancelDownload(false);
    }

    /// <summary>
    /// Matches the background height set in UpdateLayout.
    /// </summary>
    protected const float DefaultHeight = 18f;

    /// <summary>
    /// Matches the 5-unit offset of the bar, shadow and texts from the entry position.
    /// </summary>
    internal const float Padding = 5f;

    /// <summary>
    /// Bar width at progress 1.0, which is also the shadow's width.
    /// </summary>
    protected const float ProgressBarWidth = 110f;

    protected const float BoxWidth = 120f;

    private string fileName;

    private string displayName;

    protected FileNetRequest DownloadRequest;

    protected AnimatedSprite2 Background;

    protected AnimatedSprite2 ProgressBar;

    protected AnimatedSprite2 Shadow;

    protected TextSprite StatusText;

    protected TextSprite TitleText;

    /// <summary>
    /// Null until the first UpdateLayout; holds the background, shadow, bar, status text and title
    /// in that order.
    /// </summary>
    internal List<AnimatedSprite2> Sprites;

    internal DownloadState State;

    protected string LocalFileName;

    /// <summary>
    /// Serves as a floor for the progress divisor when the server reports a smaller total.
    /// </summary>
    protected int ExpectedLength;

    /// <summary>
    /// Set only by the BeatmapSet constructor.
    /// </summary>
    internal BeatmapSet Source;

    private bool started;

    /// <summary>
    /// Starts as an empty delegate, so it can be invoked without a null check; OnProgress and
    /// OnComplete start the same way.
    /// </summary>
    internal RefreshCallback OnStart = delegate
    {
    };

    internal ProgressHandler OnProgress = delegate
    {
    };

    internal ResultHandler OnComplete = delegate
    {
    };
}
