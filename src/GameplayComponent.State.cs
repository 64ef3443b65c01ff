using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Bancho.Objects;
using osu_common.Helpers;
using Microsoft.Xna.Framework.Input;

internal partial class GameplayComponent : DrawableGameComponent
{
	private const int IconVerticalStep = 10;

	internal static bool ExitRequested;

	internal static int RequestedScoreVersion = 0;

	internal readonly List<AnimatedSprite2> AllHitObjects = new List<AnimatedSprite2>();

	internal static bool IsIntroPlayed = false;

	private Clock<int> PendingKey = Clock<int>.From(-1);

	private long lastSeekTime = -1L;

	internal static GameplayComponent Instance;

	private int LastMeterLevel = -1;

	private int lastSampleIndex = -1;

	internal static bool IsAlternateMode;

	private List<AnimatedSprite2> finishedHitObjects = new List<AnimatedSprite2>();

	internal static bool IsResumePending;

	private static PlayModes PlayMode;

	internal static bool IsAudioReset;

	/// <summary>
	/// Random.Next excludes its upper bound, so this is between 10 and 49 inclusive.
	/// </summary>
	private int randomDelay = GameHost.Random.Next(10, 50);

	internal static bool IsFirstFrame = false;

	internal static bool ShowHitErrors;

	private bool IsToggleLocked;

	internal static int PlayerCount;

	public static bool IsPaused;

	public static bool IsAutopilotEnabled;

	private bool IsInitialized = true;

	private int startupDelay = GameHost.Time;

	public static TextSprite ActiveStoryboard;

	internal static ScoreColumn GameContext;

	internal static int ElapsedCount = 0;

	internal HitObject BeatmapState;

	private int pendingHits = 0;

	private int queuedScore;

	private int missCount;

	private int lastPollTick;

	internal float ShakeIntensity;

	internal bool IsBreakActive;

	private int SampleIndex;

	private OnlineStatusComponent HitSounds;

	private int sampleOffset;

	private string ComboDisplayText;

	private int retryIndex = 0;

	private bool HasPendingPulse;

	internal StoryboardController Camera;

	protected bool IsSkipAvailable;

	private int PulseStartTime;

	private AudioVolumeController HitShake;

	private int LastSectionIndex;

	private bool isDimmed;

	private bool exitStarted;

	internal BeatmapData Beatmap;

	private int pendingScoreSync;

	private static bool IsLoading;

	protected int SkipTargetTime;

	private Microsoft.Xna.Framework.Vector2 ParticleVelocity;

	private Microsoft.Xna.Framework.Vector2 hitOrigin;

	private bool isSeeking = false;

	internal static bool IsStoryboardPlaying;

	internal bool IsHealthDraining;

	internal AnimatedSprite2 NextHitObject;

	private AnimatedSprite2 activeHitObject;

	private Microsoft.Xna.Framework.Vector2 targetPosition;

	private List<AnimatedSprite2> ActiveEffects;

	private ProgressOverlayBase ProgressOverlay;

	private bool isScoreSaved;

	internal static bool IsIntroShown;

	internal GameplayObject Health;

	private AnimatedSprite2 previousHitObject;

	private AnimatedSprite2 lastHitObject;

	private Queue<int> pendingIndices;

	private string replayUrl;

	private long lastUpdateTicks = 0L;

	protected internal ScoreEntry ModeWatcher;

	protected int currentFrameIndex;

	internal AnimatedSprite Audio;

	internal int ActiveCount;

	protected TextSprite Overlay;

	internal SpriteManager3 BackgroundLayer;

	internal SpriteManager3 FollowLayer;

	internal SpriteManager3 ComboLayer;

	internal SpriteManager3 ModIconLayer;

	internal SpriteManager3 ScoreLayer;

	internal SpriteManager3 ComboLayer2;

	internal SpriteManager3 CursorLayer;

	internal GamePhase CurrentState;

	internal SkinTexture DifficultyInfo;

	private bool isHoldingKey;

	internal static bool IsFailing2;

	private VolumeOverlay ReplayPlayer;

	private CommentOverlay OverlayHost;

	internal static Score ActiveMods;

	public static bool IsBeatmapCompleted;

	internal bool IsFrozen;

	private bool IsSessionReady;

	private PlayModes PreviousPlayMode;

	private bool startedInReplay;

	internal bool IsHudVisible;

	internal static bool IsCursorHidden;

	private int lastOffsetChangeTime;

	private TapTracker cursorController;

	private CursorTracker GameClock;

	private int lastComboSeen;

	private bool isPlayerReady;

	internal static CheatDetectionFlags InitialMode;

	private int skipStartTime;

	private int bestCombo = 0;

	private bool isBreakPending;

	private int pauseStartTick;

	internal HitObject ScoreDetails;

	internal static bool IsEnded;

	private Color FlashColor;

	private int SelectionIndex;

	private bool isCompleted;

	private List<AnimatedSprite2> FloatingSprites = new List<AnimatedSprite2>();

	/// <summary>
	/// Skips asked for from outside the play (a spectated host skipped); Update performs them one by
	/// one through UpdatePlayState.
	/// </summary>
	internal static int FrameCountdown;

	/// <summary>
	/// Set once the last object is over while a long storyboard still runs: the skip button then
	/// leads to the results.
	/// </summary>
	private bool end;

	/// <summary>
	/// Cleared for the rest of the session when a check of the game's own files fails.
	/// </summary>
	internal static bool AllowScoreSubmission = true;

	/// <summary>
	/// Whether the player is passing: the storyboard shows its pass layer, else its fail layer.
	/// </summary>
	internal static bool HasStarted;

	/// <summary>
	/// Set while a spinner is being spun, for the spinner's blur.
	/// </summary>
	internal static bool IsSpinning;

	/// <summary>
	/// The score whose play this screen shows; it is the one kept when the screen closes.
	/// </summary>
	private Score PendingScore;

	/// <summary>
	/// Cursor sparks follow clicks while hit lighting is on.
	/// </summary>
	private bool IsFlashEnabled
	{
		get
		{
			return ConfigManager.ShowHitLighting;
		}
	}

	internal GameplayComponent()
		: base(GameHost.Instance)
	{
		// The most recently constructed component becomes the static Instance that IsBreakTime and
		// other static readers use.
		Instance = this;
	}

	internal static PlayModes PlayMode2
	{
		get
		{
			return PlayMode;
		}
		set
		{
			if (value != PlayMode)
			{
				PlayMode = value;
				// The beatmap pass runs only when the mode actually changes. The delegate is built
				// on first use and cached in the static field, so later changes reuse it.
				BeatmapLibrary.Beatmaps.ForEach(GameplayComponent.DelegateCache.eph ?? (GameplayComponent.DelegateCache.eph = new Action<BeatmapEntry>(GameplayComponent.DelegateCache.epg.epv)));
			}
		}
	}

	public static bool IsBreakTime
	{
		get
		{
			if (Instance == null)
			{
				return false;
			}
			// True only while the audio clock is still below ActiveCount. An ActiveCount of zero
			// or less, or no Instance, always reads as no break.
			return Instance.ActiveCount > 0 && Clock<int>.Read(AudioEngine.CurrentTime) < Instance.ActiveCount;
		}
	}

	/// <summary>
	/// Every clause must hold. The last one fails only for an entry that is ServerValid but not
	/// packaged.
	/// </summary>
	private bool CanSubmitScore => !InputState.ReplayMode && !GameHost.IsTestMode && Health.AcceptsInput && BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus != SubmissionStatus.NotSubmitted && BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus != SubmissionStatus.Pending && !BeatmapLibrary.SelectedBeatmapEntry.NeedsUpdate && ModFlags.IsRankable(ActiveMods.EnabledMods) && ActiveMods.IsEnabled && IsInitialized && (!BeatmapLibrary.SelectedBeatmapEntry.ServerValid || BeatmapLibrary.SelectedBeatmapEntry.IsPackaged);

	private bool IsFailing
	{
		get
		{
			// Checked only once the clock is more than 8000 past ActiveCount, or the score has
			// passed.
			if (Clock<int>.Read(AudioEngine.CurrentTime) - ActiveCount > 8000 || ActiveMods.Passed)
			{
				if (ActiveMods.TotalScore > 10000 && ActiveMods.IsEnabled && bestCombo > 0 && Health.ProcessedCount > 0)
				{
					// Example: bestCombo 350 with ProcessedCount 350 gives true; 349 gives false.
					return bestCombo == Health.ProcessedCount;
				}
			}
			return false;
		}
	}

	private void HandleSkipRequested(object a, EventArgs b)
	{
		OnIntroAnimationCompleted(a, b);
	}

	private void HandleFocusLost(object a, EventArgs b)
	{
		// Skipped while IsAudioReset is set.
		if (!IsAudioReset)
		{
			TogglePause();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public override void Initialize()
	{
		InitialMode = CheatDetectionFlags.Clean;
		if (InputState.ReplayMode)
		{
			PlayMode2 = InputState.ReplayScore.PlayMode;
		}
		PreviousPlayMode = PlayMode2;
		// A beatmap made for a mode other than Osu forces that mode, whatever mode was selected.
		if (BeatmapLibrary.SelectedBeatmapEntry.Mode != PlayModes.Osu)
		{
			PlayMode2 = BeatmapLibrary.SelectedBeatmapEntry.Mode;
			NotificationManager.ShowMessage(Module1.rz<string>(1089068609) + PlayMode2.ToString() + Module1.sa<string>(-261510821), 1500);
			GameHost.SetSpeed(1f, true);
		}
		// A chart of the key mode has as many columns as its CircleSize, as the editor sets them.
		if (BeatmapLibrary.SelectedBeatmapEntry.Mode == PlayModes.OsuMania)
		{
			ColumnLayout.ColumnCount = BeatmapLibrary.SelectedBeatmapEntry.CircleSize;
		}
		if (!GameHost.IsTestMode && !InputState.ReplayMode)
		{
			HitSounds = new OnlineStatusComponent(GameHost.Instance);
		}
		ModFlags.ResolveModConflicts();
		bool isAutoReplay = false;
		// Relax and Relax2 take effect only when InputState.ReplayMode is not set.
		IsPaused = ModFlags.HasActiveMod(Mods.Relax) && !InputState.ReplayMode;
		IsAutopilotEnabled = ModFlags.HasActiveMod(Mods.Relax2) && !InputState.ReplayMode;
		if (GameHost.IsTestMode || (ModFlags.HasActiveMod(Mods.Autoplay) || IsAutopilotEnabled) && !InputState.ReplayMode)
		{
			isAutoReplay = true;
			SpectatorManager.StopSpectating(false);
			// Under Relax2 the flag stays unset, so the player's own input still drives the play.
			if (!GameHost.IsTestMode && !IsAutopilotEnabled)
			{
				InputState.ReplayMode = true;
			}
			// Replaces InputState.ReplayScore with a fresh named score that carries the current mods.
			InputState.ReplayScore = ScoreFactory.CreateNamed(PlayMode, Module1.ry<string>(-2061979603));
			InputState.ReplayScore.EnabledMods = ModFlags.ActiveMods;
		}
		BackgroundLayer = new SpriteManager3(true)
		{
			ProcessQueue = true
		};
		ComboLayer = new SpriteManager3(true)
		{
			ProcessQueue = true
		};
		ModIconLayer = new SpriteManager3()
		{
			ProcessQueue = true
		};
		ScoreLayer = new SpriteManager3(true)
		{
			ProcessQueue = true
		};
		ComboLayer2 = new SpriteManager3(true)
		{
			ProcessQueue = true,
			TimeShiftPending = false
		};
		CursorLayer = new SpriteManager3(true)
		{
			ProcessQueue = true
		};
		FollowLayer = new SpriteManager3(true)
		{
			ProcessQueue = true,
			AdditiveBlend = true
		};
		// Health is assigned only for these four modes, and every later step dereferences it.
		switch (PlayMode2)
		{
		case PlayModes.Taiko:
			Health = new TaikoGameplayScreen(this);
			break;
		case PlayModes.Osu:
			Health = new ModeBaseB(this);
			break;
		case PlayModes.CatchTheBeat:
			Health = new ModeBaseC(this);
			break;
		case PlayModes.OsuMania:
			Health = new ScorePlayfield(this);
			break;
		}
		SetupScore();
		IsAudioReset = false;
		ExitRequested = false;
		ShowHitErrors = false;
		IsAlternateMode = false;
		IsResumePending = false;
		IsIntroPlayed = false;
		IsLoading = true;
		IsFailing2 = false;
		IsEnded = false;
		IsStoryboardPlaying = false;
		IsCursorHidden = false;
		FrameCountdown = 0;
		startedInReplay = false;
		IsToggleLocked = BeatmapLibrary.SelectedBeatmapEntry.Title == Module1.rx<string>(-274758905);
		ElapsedCount = 0;
		RequestedScoreVersion = 0;
		// Must come after Health is created, since the beatmap is taken from the ruleset.
		Beatmap = Health.Beatmap;
		BeatmapLibrary.SelectedBeatmapEntry.Reload();
		if (!InputState.ReplayMode)
		{
			// Only live plays stamp ImportedTime. Replays are recorded through startedInReplay
			// instead.
			BeatmapLibrary.SelectedBeatmapEntry.ImportedTime = DateTime.Now;
		}
		else
		{
			startedInReplay = true;
		}
		Health.ShowSkinWarning();
		bool audioLoadFailed = false;
		// A ValidationException is held back here. The empty-map check runs first, and the failure
		// is reported after it.
		try
		{
			LoadPlayerState();
		}
		catch (ValidationException)
		{
			audioLoadFailed = true;
		}
		Beatmap.Load(false);
		// An empty map or an empty hvv list returns to song select before any sprites or session
		// state are built.
		if (Beatmap.HitObjectCount == 0 || (AudioEngine.TimingPoints != null && AudioEngine.TimingPoints.Count == 0))
		{
			GameHost.LoadComplete();
			GameHost.ChangeMode(GameMode.SelectPlay);
			NotificationManager.ShowErrorNotification(Module1.rz<string>(-514495128));
		}
		else
		{
			Camera = Beatmap.Events;
			InitializeOverlayText();
			AddFadeOutSprite();
			Health.Initialize();
			SetupScore();
			Beatmap.cvy();
			// Audio that did not come up, or failed validation in LoadPlayerState, also returns to
			// song select.
			if (!AudioEngine.IsTrackLoaded || audioLoadFailed)
			{
				GameHost.LoadComplete();
				GameHost.ChangeMode(GameMode.SelectPlay);
				NotificationManager.ShowErrorNotification(Module1.sa<string>(895714927));
			}
			else
			{
				BuildInfoText();
				// A replay with no frames cannot play. This leaves to the ranking screen when
				// spectating, otherwise to song select. It clears the flag so the next play starts
				// live.
				if (!isAutoReplay && InputState.ReplayMode && !InputState.ReplayStreaming && InputState.ReplayScore.ReplayFrames.Count == 0)
				{
					GameHost.LoadComplete();
					if (SpectatorManager.SpectatedUser != null)
					{
						GameHost.ChangeMode(GameMode.Rank);
					}
					else
					{
						GameHost.ChangeMode(GameMode.SelectPlay);
					}
					InputState.ReplayMode = false;
					NotificationManager.ShowErrorNotification(Module1.rx<string>(-698785283));
				}
				else
				{
					BanchoClient.UpdateStatus();
					if (isAutoReplay)
					{
						Health.LoadContent();
						// Under Relax2 the auto score records fresh frames as the player. Under
						// Autoplay it becomes the score in InputState.ReplayScore.
						if (IsAutopilotEnabled && !InputState.ReplayMode)
						{
							ActiveMods.ReplayFrames = new List<bReplayFrame>();
							ActiveMods.PlayerName = ConfigManager.Username;
						}
						else
						{
							InputState.ReplayScore = ActiveMods;
						}
					}
					InitializeSession();
					ReplayPlayer = new VolumeOverlay(null);
					CreateResultScreen();
					if (ConfigManager.hbt)
					{
						HitShake = new AudioVolumeController();
					}
					SetupIntroSequence();
					CreateCursor();
					EnableLowLatency();
					// Evaluated once at this point; later changes to the conditions in
					// CanSubmitScore do not update IsSessionReady here.
					IsSessionReady = CanSubmitScore;
					OnEnterScreen();
					LoadStoryboardSprites();
					MarkPassedObjects();
					SubscribeEvents();
					if (HitSounds != null)
					{
						HitSounds.UpdateRankedToggle();
					}
					GameHost.SetWindowTitle(BeatmapLibrary.SelectedBeatmapEntry.LongTitle);
					epa();
					base.Initialize();
					MarkInitialized();
					IsIntroShown = false;
				}
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void AddFadeOutSprite()
	{
		// Shown only when the entry asks for it, not already shown, and not under GameHost.IsTestMode.
		if (BeatmapLibrary.SelectedBeatmapEntry.EpilepsyWarning && !IsIntroShown && !GameHost.IsTestMode)
		{
			AnimatedSprite2 warningSprite = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-1387652837)), FieldType.StandardSnapCentre, Anchor.Centre, RestartTarget.Game, Vector2.Zero, 1f, false, Microsoft.Xna.Framework.Graphics.Color.TransparentWhite);
			warningSprite.FadeIn(200);
			// Holds until 5000 after the clock value read here, then fades to zero by 5400.
			warningSprite.transformations.Add(new Transformation(TransformationType.Fade, 1f, 0f, GameHost.Time + 5000, GameHost.Time + 5400));
			ComboLayer.AddSprite(warningSprite);
			// Kept in finishedHitObjects so FinishFadeOutSprites can fade it before its own
			// fade-out.
			finishedHitObjects.Add(warningSprite);
		}
	}

	private void FinishFadeOutSprites()
	{
		foreach (AnimatedSprite2 item in finishedHitObjects)
		{
			item.FadeOut(200);
		}
		// Cleared so each sprite is faded only once, even if this runs again.
		finishedHitObjects.Clear();
	}

	private void LoadPlayerState()
	{
		bool useNightcore = ModFlags.ContainsFlag(ActiveMods.EnabledMods, Mods.Nightcore);
		// Set before the song is loaded by hhp.
		AudioEngine.hfk = useNightcore;
		AudioEngine.LoadAudio(BeatmapLibrary.SelectedBeatmapEntry, false, false);
		AudioEngine.ResetPlayback();
		// DoubleTime takes precedence. HalfTime is applied only when DoubleTime is absent.
		if (ModFlags.ContainsFlag(ActiveMods.EnabledMods, Mods.DoubleTime))
		{
			AudioEngine.hfk = useNightcore;
			AudioEngine.PlaybackRate = 150;
		}
		else if (ModFlags.ContainsFlag(ActiveMods.EnabledMods, Mods.HalfTime))
		{
			AudioEngine.PlaybackRate = 75;
		}
		AudioEngine.hhr();
		AudioEngine.ResetPosition();
		AudioEngine.hht(100);
	}

	/// <summary>
	/// Cached delegates of the play screen's lambdas.
	/// </summary>
	[Serializable]
	private sealed class DelegateCache
	{
		public static readonly DelegateCache epg = new DelegateCache();

		public static Action<BeatmapEntry> eph;

		public static Predicate<Transformation> epi;

		/// <summary>
		/// Star ratings depend on the mode, so a change of mode drops the cached ones.
		/// </summary>
		internal void epv(BeatmapEntry entry)
		{
			entry.ResetStarCache();
		}

		/// <summary>
		/// The vertical glides of the menu pointers.
		/// </summary>
		internal bool epw(Transformation transformation)
		{
			return transformation.Type == TransformationType.MovementY;
		}
	}

	/// <summary>
	/// A skip asked for by the spectated host; it is done on the next frame that allows it.
	/// </summary>
	internal static void DoSkip()
	{
		FrameCountdown++;
	}

	/// <summary>
	/// The skip button was clicked, or the skip key pressed.
	/// </summary>
	private void OnIntroAnimationCompleted(object sender, EventArgs e)
	{
		UpdatePlayState();
	}

	/// <summary>
	/// Creates the play cursor, which follows the mouse in live play.
	/// </summary>
	private void CreateCursor()
	{
		InputState.CursorSprite = new AnimatedSprite2(SkinManager.LoadTexture("cursor", true, false, true, SkinSource.All), FieldType.Native, Anchor.Centre, RestartTarget.Game, new Vector2(InputManager.MousePosition.X, InputManager.MousePosition.Y), 1f, true, Color.White);
		CursorLayer.AddSprite(InputState.CursorSprite);
	}

	/// <summary>
	/// Play holds back full garbage collections, which would stall frames; the editor's test play
	/// keeps the normal collection.
	/// </summary>
	protected virtual void EnableLowLatency()
	{
		SetLowLatency(true);
	}

	/// <summary>
	/// Spectators are told that a new play begins; the editor's test play is not shown to them.
	/// </summary>
	protected virtual void OnEnterScreen()
	{
		if (SpectatorManager.IsSpectating && !InputState.ReplayMode)
		{
			SpectatorManager.SendReplayBundle(ReplayAction.NewSong);
		}
	}

	/// <summary>
	/// Binds the scoreboard's entry of the local player to the current score.
	/// </summary>
	internal virtual void epa()
	{
		if (GameContext != null && ModeWatcher != null)
		{
			ModeWatcher.SetPlayer(ActiveMods);
			GameContext.UpdateFocus(false);
		}
	}

	/// <summary>
	/// The screen is set up: once it has faded in, Update starts the track.
	/// </summary>
	private void MarkInitialized()
	{
		isCompleted = true;
	}

	/// <summary>
	/// Focuses the scoreboard on the entry of a slot.
	/// </summary>
	internal void enu(int slot)
	{
		if (GameContext != null && slot >= 0 && slot < GameContext.Items.Count)
		{
			GameContext.SetFocusedItem(GameContext.Items[slot]);
		}
	}

	/// <summary>
	/// Live play: the cursor follows the mouse and the frame goes into the replay being recorded.
	/// </summary>
	private void UpdateInput()
	{
		if (InputState.CursorSprite != null)
		{
			InputState.CursorSprite.Position = new Vector2(InputManager.MousePosition.X, InputManager.MousePosition.Y);
		}
		if (ActiveMods == null || CurrentState != GamePhase.Playing || IsAudioReset || ExitRequested)
		{
			return;
		}
		pButtonState buttons = pButtonState.None;
		if (InputState.LeftKeyDown)
		{
			buttons |= pButtonState.Left2;
		}
		else if (InputState.LeftButton == ButtonState.Pressed)
		{
			buttons |= pButtonState.Left1;
		}
		if (InputState.RightKeyDown)
		{
			buttons |= pButtonState.Right2;
		}
		else if (InputState.RightButton == ButtonState.Pressed)
		{
			buttons |= pButtonState.Right1;
		}
		// The drum mode keeps its four keys instead.
		if (PlayMode2 == PlayModes.Taiko)
		{
			buttons = InputState.DrumButtons;
		}
		Vector2 position = Health.CursorOffset;
		// The key mode keeps its columns' keys as the bits of x.
		if (PlayMode2 == PlayModes.OsuMania)
		{
			position = Vector2.Zero;
			for (int i = 0; i < InputState.ColumnKeysDown.Length; i++)
			{
				position.X += InputState.ColumnKeysDown[i] ? ColumnLayout.PowerOfTwo(i) : 0;
			}
		}
		int time = Clock<int>.Read(AudioEngine.CurrentTime);
		List<bReplayFrame> frames = ActiveMods.ReplayFrames;
		// A frame is kept only when something changed since the last one.
		if (frames.Count > 0)
		{
			bReplayFrame last = frames[frames.Count - 1];
			if (last.time >= time || (last.mouseX == position.X && last.mouseY == position.Y && last.buttonState == buttons))
			{
				return;
			}
		}
		bReplayFrame frame = new bReplayFrame(time, position.X, position.Y, buttons);
		frames.Add(frame);
		// Those who watch this play get it too.
		SpectatorManager.AddReplayFrame(frame);
	}

	/// <summary>
	/// Per frame, live or replayed: the health graph gets a point every 500 ms and the spinner
	/// state is taken from the current object.
	/// </summary>
	private void ProcessFrame()
	{
		int time = Clock<int>.Read(AudioEngine.CurrentTime);
		Spinner spinner = BeatmapState as Spinner;
		IsSpinning = spinner != null && !spinner.isHitFinished && time >= spinner.StartTime && time <= spinner.EndTime;
		if (ActiveMods == null || ActiveMods.HpGraph == null || CurrentState != GamePhase.Playing || time < Beatmap.HitObjects[0].StartTime)
		{
			return;
		}
		List<Vector2> graph = ActiveMods.HpGraph;
		if (graph.Count == 0 || time - graph[graph.Count - 1].X >= 500f)
		{
			graph.Add(new Vector2(time, (float)(Health.GameplayClock.CurrentValue / ClockControl.MaxHealth)));
		}
	}

	/// <summary>
	/// Each frame a click is held or changes, the current object checks it: a circle takes a new
	/// press, a slider its ball's follow, a spinner the cursor's turn.
	/// </summary>
	private void HandleInput()
	{
		if (!CanAcceptInput() || !Health.IsClickHeld())
		{
			return;
		}
		Health.JudgeCurrentHitObject();
	}

	internal bool CanAcceptInput()
	{
		return CurrentState == GamePhase.Playing && !IsAudioReset && !IsFailing2 && !ExitRequested && InputManager.HitAllowed;
	}

	/// <summary>
	/// Relax hits the objects whose time has come.
	/// </summary>
	private void OnAutoHit(object sender, EventArgs e)
	{
		Health.JudgeCurrentHitObject();
	}

	/// <summary>
	/// A judgement was made: the mode's rules and the spectators hear of it.
	/// </summary>
	internal void NotifyHit()
	{
		ItemChangedHandler handler = ScoreUpdated;
		if (handler != null)
		{
			handler(ScoreDetails);
		}
	}

	/// <summary>
	/// A hit judged by its timing; the editor's test play keeps statistics of them.
	/// </summary>
	internal virtual void OnHitRecorded(HitObject hitObject)
	{
	}

	/// <summary>
	/// A judgement was scored: the storyboard's hit triggers hear of the object, and the score and
	/// accuracy counters head for the current score.
	/// </summary>
	internal void UpdateScoreDisplay()
	{
		StoryboardController.InvokeHitObjectHit(ScoreDetails);
		if (Health.Hud == null)
		{
			return;
		}
		Health.Hud.TargetCount = ActiveMods.TotalScore;
		Health.Hud.TargetAccuracy = ActiveMods.Accuracy * 100f;
	}

	/// <summary>
	/// The local player's entry on the scoreboard follows the score.
	/// </summary>
	private void UpdateScoreboard()
	{
		if (GameContext != null && ModeWatcher != null && ModeWatcher.Score != ActiveMods.TotalScore)
		{
			epa();
		}
	}

	/// <summary>
	/// The spinner was spun at a perfectly even radius, which no hand does.
	/// </summary>
	internal void ReportSteadySpin()
	{
		InitialMode |= CheatDetectionFlags.SpinnerHack;
	}

	/// <summary>
	/// The audio ran at another speed than the clock: the rate is applied again to catch up.
	/// </summary>
	private void RestoreAfterDesync()
	{
		AudioEngine.SetPlaybackRate(AudioEngine.PlaybackRate, false);
	}

	/// <summary>
	/// The intro is over: the skip button goes.
	/// </summary>
	private void RestartAudioLoop()
	{
		Audio.hasAnimations = false;
		Audio.FadeOut(300);
	}

	private void UpdateSkipButton()
	{
		CheckSkipAvailable();
	}

	/// <summary>
	/// The play screen keeps no key display of its own: the key mode shows its pressed keys
	/// through its rules (CheckPlayerFlag, run with the input each frame).
	/// </summary>
	private void UpdateKeyOverlay()
	{
	}

	/// <summary>
	/// An object that has started and is not judged yet.
	/// </summary>
	private bool IsPendingHitObject(HitObject hitObject)
	{
		return !hitObject.isHitFinished && hitObject.StartTime <= Clock<int>.Read(AudioEngine.CurrentTime);
	}

	/// <summary>
	/// At a long break the player sees whether the section went well: the first of the two break
	/// sprites when passing, the second when failing, with its sound.
	/// </summary>
	private void ShowBreakRank()
	{
		AnimatedSprite2 sprite = Health.HasFullHealth ? lastHitObject : previousHitObject;
		if (sprite == null)
		{
			return;
		}
		int time = Clock<int>.Read(AudioEngine.CurrentTime);
		sprite.transformations.Clear();
		// Two blinks, then the sprite stays until it fades 1.6 s later.
		sprite.transformations.Add(new Transformation(TransformationType.Fade, 0f, 1f, time + 20, time + 20));
		sprite.transformations.Add(new Transformation(TransformationType.Fade, 1f, 0f, time + 100, time + 100));
		sprite.transformations.Add(new Transformation(TransformationType.Fade, 0f, 1f, time + 160, time + 160));
		sprite.transformations.Add(new Transformation(TransformationType.Fade, 1f, 0f, time + 230, time + 230));
		sprite.transformations.Add(new Transformation(TransformationType.Fade, 0f, 1f, time + 280, time + 280));
		sprite.transformations.Add(new Transformation(TransformationType.Fade, 1f, 0f, time + 1300, time + 1600));
		AudioEngine.PlaySample(Health.HasFullHealth ? AudioEngine.SampleMenuHit : AudioEngine.FailSample, false);
	}

	/// <summary>
	/// A long break has begun: its entry in the queue of breaks to come is done with.
	/// </summary>
	private void ShowBreakArrows()
	{
		if (pendingIndices != null && pendingIndices.Count > 0)
		{
			pendingIndices.Dequeue();
		}
	}

	/// <summary>
	/// Every object is judged: the mode decides whether the play is passed.
	/// </summary>
	private void UpdatePassFail()
	{
		if (IsBeatmapCompleted && !IsHealthDraining && !IsFailing2 && !ExitRequested && !ActiveMods.IsComplete)
		{
			ActiveMods.IsComplete = true;
			Health.OnPassed();
		}
	}

	/// <summary>
	/// The play is over: on to the results.
	/// </summary>
	private void CompleteMap()
	{
		if (IsEnded)
		{
			return;
		}
		IsEnded = true;
		CurrentState = GamePhase.Outro;
		GoToResults();
	}

	/// <summary>
	/// Health ran out. Unless the mode uses up a life instead, the play fails: the objects stop,
	/// the track drops to half speed, and a second and a half later the fail menu may come.
	/// </summary>
	private void TriggerFail()
	{
		if (IsFailing2 || ExitRequested)
		{
			return;
		}
		if (!Health.HandlePause(false))
		{
			return;
		}
		IsFailing2 = true;
		isHoldingKey = false;
		CurrentState = GamePhase.Failed;
		ActiveMods.Passed = false;
		AudioEngine.SetPlaybackRate(AudioEngine.PlaybackRate / 2, true);
		GameHost.Scheduler.Add(delegate
		{
			isHoldingKey = true;
		}, 1500);
	}

	/// <summary>
	/// While the play is being left (a Perfect play missed and restarts), the objects fade away.
	/// </summary>
	private void UpdateExit()
	{
		if (GameHost.IsActive2)
		{
			Beatmap.SpriteManager.Alpha = Math.Max(0f, Beatmap.SpriteManager.Alpha - 0.05f);
		}
	}

	/// <summary>
	/// Shows the fail menu.
	/// </summary>
	private void BeginFail()
	{
		if (ActiveEffects != null)
		{
			return;
		}
		Health.HandlePause(true);
		ShowMenu(true);
		IsAudioReset = true;
	}

	/// <summary>
	/// Pauses the play and shows the pause menu, or closes it and plays on.
	/// </summary>
	internal void TogglePause()
	{
		if (IsFailing2 || GameHost.CurrentMode != GameMode.Play || CurrentState == GamePhase.Busy)
		{
			return;
		}
		if (!IsAudioReset)
		{
			IsAudioReset = true;
			pauseStartTick = GameHost.Time;
			foreach (HitObject hitObject in Beatmap.HitObjects)
			{
				hitObject.PauseSounds();
			}
			AudioEngine.Pause();
			ShowMenu(false);
			if (SpectatorManager.IsSpectating && !InputState.ReplayMode)
			{
				SpectatorManager.SendReplayBundle(ReplayAction.Pause);
			}
		}
		else
		{
			IsAudioReset = false;
			HideMenu();
			if (!IsLoading)
			{
				AudioEngine.Play();
			}
			if (SpectatorManager.IsSpectating && !InputState.ReplayMode)
			{
				SpectatorManager.SendReplayBundle(ReplayAction.Unpause);
			}
		}
	}

	/// <summary>
	/// The pause or fail menu: the background (0), a dimming cover (1) and the rows continue (2),
	/// retry (3) and back (4). The fail menu has no continue.
	/// </summary>
	private void ShowMenu(bool failed)
	{
		SelectionIndex = -1;
		ActiveEffects = new List<AnimatedSprite2>();
		AnimatedSprite2 background = new AnimatedSprite2(SkinManager.LoadTexture(failed ? "fail-background" : "pause-overlay", true, false, true, SkinSource.All), FieldType.StandardSnapCentre, Anchor.Centre, RestartTarget.Game, Vector2.Zero, 0.9f, true, Color.White);
		AnimatedSprite2 cover = new AnimatedSprite2(GameHost.WhitePixel, FieldType.StandardNoScale, Anchor.TopLeft, RestartTarget.Game, Vector2.Zero, 0.89f, true, Color.Black);
		cover.Scale = new Vector2(GameHost.WindowWidth, GameHost.WindowHeight);
		ActiveEffects.Add(background);
		ActiveEffects.Add(cover);
		ActiveEffects.Add(MenuRow("pause-continue", -100f, OnContinueClicked, !failed));
		ActiveEffects.Add(MenuRow("pause-retry", 0f, eoe, true));
		ActiveEffects.Add(MenuRow("pause-back", 100f, eod, true));
		background.FadeInFromZero(failed ? 800 : 200);
		cover.Opacity = 0f;
		cover.transformations.Add(new Transformation(TransformationType.Fade, 0f, 0.5f, GameHost.Time, GameHost.Time + 200));
		ComboLayer2.AddSpriteList(ActiveEffects);
	}

	private AnimatedSprite2 MenuRow(string texture, float y, EventHandler click, bool shown)
	{
		AnimatedSprite2 row = new AnimatedSprite2(SkinManager.LoadTexture(texture, true, false, true, SkinSource.All), FieldType.StandardSnapCentre, Anchor.Centre, RestartTarget.Game, new Vector2(0f, y), 0.95f, true, Color.White);
		if (shown)
		{
			row.FadeInFromZero(200);
			row.hasAnimations = true;
			row.Completed += click;
		}
		else
		{
			row.Opacity = 0f;
		}
		return row;
	}

	private void HideMenu()
	{
		if (ActiveEffects != null)
		{
			foreach (AnimatedSprite2 sprite in ActiveEffects)
			{
				sprite.hasAnimations = false;
				sprite.FadeOut(200);
			}
			ActiveEffects = null;
		}
		foreach (AnimatedSprite2 sprite in FloatingSprites)
		{
			sprite.FadeOut(200);
		}
		FloatingSprites.Clear();
		SelectionIndex = -1;
	}

	/// <summary>
	/// Continue: the pause menu closes.
	/// </summary>
	private void OnContinueClicked(object sender, EventArgs e)
	{
		if (!ExitRequested && IsAudioReset)
		{
			AudioEngine.PlaySample(AudioEngine.SampleMenuHit, false);
			TogglePause();
		}
	}

	/// <summary>
	/// Retry: the play starts again.
	/// </summary>
	private void eoe(object sender, EventArgs e)
	{
		AudioEngine.PlaySample(AudioEngine.SampleMenuHit, false);
		Restart();
	}

	/// <summary>
	/// Back: to the editor in its test play, otherwise to song selection.
	/// </summary>
	private void eod(object sender, EventArgs e)
	{
		AudioEngine.PlaySample(AudioEngine.SampleMenuBack, false);
		if (GameHost.IsTestMode)
		{
			InputState.ReplayMode = false;
			GameHost.ChangeMode(GameMode.Edit);
		}
		else
		{
			GameHost.ChangeMode(GameMode.SelectPlay);
		}
	}

	/// <summary>
	/// Starts the play anew once the current frame is done.
	/// </summary>
	internal static void Restart()
	{
		GameHost.Scheduler.Add(delegate
		{
			GameHost.ChangeMode(GameMode.Play, true);
		}, true);
	}

	/// <summary>
	/// The play cannot go on (its flashlight layer could not be drawn): back to song selection.
	/// </summary>
	internal void ExitGameplay()
	{
		if (GameHost.CurrentMode == GameMode.Play)
		{
			GameHost.ChangeMode(GameMode.SelectPlay);
		}
	}

	/// <summary>
	/// A spectator's replay caught up with the frames received so far: playback waits two seconds
	/// for more.
	/// </summary>
	private void RequestMoreFrames()
	{
		AudioEngine.Pause();
		GameHost.Scheduler.Add(new VoidDelegate(AudioEngine.Play), 2000);
	}

	/// <summary>
	/// Runs on a thread of its own: sends the player's status, then lets the next refresh come.
	/// </summary>
	private void RefreshUserStatus()
	{
		try
		{
			BanchoClient.UpdateStatus();
		}
		finally
		{
			GameHost.Scheduler.Add(delegate
			{
				GameHost.MainWindow.Tag = 1;
			});
		}
	}

	/// <summary>
	/// The state of the play for spectators.
	/// </summary>
	internal static bScoreFrame GetScoreFrame()
	{
		bScoreFrame frame = new bScoreFrame();
		frame.time = Clock<int>.Read(AudioEngine.CurrentTime);
		Score score = ActiveMods;
		if (score == null)
		{
			return frame;
		}
		frame.count300 = (ushort)score.Count300;
		frame.count100 = (ushort)score.Count100;
		frame.count50 = (ushort)score.Count50;
		frame.countGeki = (ushort)score.CountGeki;
		frame.countKatu = (ushort)score.CountKatu;
		frame.countMiss = (ushort)score.CountMiss;
		frame.totalScore = score.TotalScore;
		frame.maxCombo = (ushort)score.MaxCombo;
		frame.perfect = score.Perfect;
		frame.pass = score.Passed && !IsFailing2;
		if (Instance != null && Instance.Health != null)
		{
			if (Instance.Health.ComboCounter != null)
			{
				frame.currentCombo = (ushort)Instance.Health.ComboCounter.TargetCount;
			}
			if (Instance.Health.GameplayClock != null)
			{
				frame.currentHp = (byte)Math.Max(0, Math.Min(200, Instance.Health.GameplayClock.CurrentValue));
			}
		}
		return frame;
	}

	/// <summary>
	/// Seals the score before it is sent: the checksum of its numbers.
	/// </summary>
	private void FinalizeScore()
	{
		ActiveMods.ReplayChecksum = CryptoHelper.GetMd5String(BuildScoreSignature());
	}

	/// <summary>
	/// The session was never set up properly: the game's state is saved before the process ends.
	/// </summary>
	private void Shutdown()
	{
		ConfigManager.Save();
	}

	private void OnWindowChanged(object sender, EventArgs e)
	{
	}

	private void OnHitObjectsChanged(object sender, EventArgs e)
	{
	}
}
