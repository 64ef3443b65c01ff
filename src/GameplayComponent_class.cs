using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu;
using osu.Graphics.Sprites;
using osu_common;
using osu_common.Bancho.Objects;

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

	private g98PtHMirFSl7cEwK8YX7II7B2IubJMF0LV_UZgmRgP9AMSTh4Af1oc5OF9decEvuA ProgressOverlay;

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
				BeatmapLibrary.Beatmaps.ForEach(GameplayComponent.CDpQgFu14natgM09gHoLexw.eph ?? (GameplayComponent.CDpQgFu14natgM09gHoLexw.eph = new Action<BeatmapEntry>(GameplayComponent.CDpQgFu14natgM09gHoLexw.epg.epv)));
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
	private bool CanSubmitScore => !InputState.ReplayMode && !GameHost.IsTestMode && Health.AcceptsInput && BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus != SubmissionStatus.NotSubmitted && BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus != SubmissionStatus.Pending && !BeatmapLibrary.SelectedBeatmapEntry.e3GsrT9EGlF1EoatT3gmLXoleqor2nai2gZSTCvHt_4c && ModFlags.IsRankable(ActiveMods.EnabledMods) && ActiveMods.IsEnabled && IsInitialized && (!BeatmapLibrary.SelectedBeatmapEntry.ServerValid || BeatmapLibrary.SelectedBeatmapEntry.IsPackaged);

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
		ee.NL2Vd8SjZZ9e47BZaPafvZA();
	}

	private void HandleFocusLost(object a, EventArgs b)
	{
		// Skipped while IsAudioReset is set.
		if (!IsAudioReset)
		{
			ee.E6pvG1kRPL2crznyirh_AnI3tlTUk1gK2xQNUBYaAS7U();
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
			Camera = Beatmap.WdCuWKaSrLyXkCA9uz4QAZuYXliyUStjpTXh83_sFdZb;
			YkIwOdi47OlgOWz0XoAGfFkTJC9i2hQbzWPdSA1L6nC2();
			AddFadeOutSprite();
			Health.__n0285bca7f1e4b18a8df1adbe();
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
				__n542c3806c68d7afc217929ce();
				// A replay with no frames cannot play. This leaves to the ranking screen when
				// spectating, otherwise to song select. It clears the flag so the next play starts
				// live.
				if (!isAutoReplay && InputState.ReplayMode && !InputState.uHvAv54MCVIsBTeHDjG5jx75HG1e0orAGwrZo7mk7v0F && InputState.ReplayScore.ReplayFrames.Count == 0)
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
					pBUroy1eAPPwdIUzCtM4mRtQCtqDgCFoLwq5rr1fuYVt();
					GAnse69Mn_jT8g2FNmpweypXiHhrJgRMTtA4urOQkX8E();
					// Evaluated once at this point; later changes to the conditions in
					// CanSubmitScore do not update IsSessionReady here.
					IsSessionReady = CanSubmitScore;
					Y6RrLgXp9ci79SRVkOr3z5WFp17yP8Z0fbDHx7GzCmpa();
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
					cRI2whPzyP1Db2VCHxqp9frqc27BqlBdmmOwj49e826U();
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
}
