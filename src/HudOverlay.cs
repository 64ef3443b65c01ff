/*
 * Draws a small music-player strip and lets the player step through beatmaps, play, pause or stop
 * their audio, seek by clicking a progress bar, and pin the current title. All sprites live in one
 * static sprite manager whose alpha doubles as the visibility flag, so every handler first checks
 * IsHudVisible. Beatmap history is two static stacks of hashes: going forward pushes the current
 * hash onto the back stack, going back pushes it onto the forward stack. ChooseRandomBeatmap then
 * loads the audio and re-shows the title. Button clicks and keyboard shortcuts call the same
 * handlers with null arguments.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using osu;
using osu.Audio;
using osu.Graphics;
using osu.Graphics.Sprites;
using osu.Helpers;
using osu.Input;
using osu.Input.Commands;
using osu.Input.Handlers;
using osu.Screens;
using osu.Screens.Play;
using osu.Screens.Select;
using osu_common.Bancho;
using osu_common.Bancho.Objects;
using OsuP2P.net.osu.LocalPlayer.Screens;
using OsuP2P.net.osu.LocalPlayer.Screens.Lobby;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using KeyboardState = osu_common.Input.KeyboardState;
using MouseState = osu_common.Input.MouseState;

internal class HudOverlay : GameComponent
{
	/// <summary>
	/// Set when the player stops audio. While it is false, Update keeps asking the audio engine to
	/// keep playing. Handlers that select a beatmap or play clear it again.
	/// </summary>
	private bool audioStopped;

	/// <summary>
	/// Clickable seek track, 134 units wide before scaling. progressBar sits just above it in
	/// depth, and its width follows playback.
	/// </summary>
	private readonly AnimatedSprite2 progressBackground;

	private readonly AnimatedSprite2 progressBar;

	private BeatmapPickerForm beatmapPicker;

	/// <summary>
	/// Shared by every instance and by the static methods. Its Alpha is the only source of
	/// IsHudVisible.
	/// </summary>
	private static readonly SpriteManager3 spriteManager = new SpriteManager3(true);

	/// <summary>
	/// Hashes left behind by going back. NextBeatmap pops these before it falls back to a random
	/// pick.
	/// </summary>
	private static readonly Stack<string> nextHashes = new Stack<string>();

	/// <summary>
	/// Hashes of beatmaps left behind whenever this overlay changes the selection; PreviousBeatmap
	/// pops them.
	/// </summary>
	private static readonly Stack<string> previousHashes = new Stack<string>();

	/// <summary>
	/// Passed only to the first LoadAudio call, and cleared after that attempt whether it succeeds
	/// or not.
	/// </summary>
	private static bool firstLoad = true;

	/// <summary>
	/// Visible means alpha is exactly 1. The setter writes 1 or 0 and rebuilds the title sprites
	/// only when the value actually changes, so the title animates in again each time the HUD
	/// appears.
	/// </summary>
	internal static bool IsHudVisible
	{
		get
		{
			return spriteManager.Alpha == 1f;
		}
		set
		{
			int alpha = (value ? 1 : 0);
			if (alpha != spriteManager.Alpha)
			{
				spriteManager.Alpha = alpha;
				ShowBeatmapTitle(false);
			}
		}
	}

	internal static void ResetOverlays()
	{
		spriteManager.DrawSprites();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal HudOverlay(Game game)
		: base(game)
	{
		spriteManager.ApplyTimeShift();
		// Both transformations are shared by all seven buttons. They scale up to 1.2 across a 0 to
		// 100 time range, starting from 1 for the loop and from 1.1 for the pending one.
		Transformation hoverLoop = new Transformation(TransformationType.Scale, 1f, 1.2f, 0, 100);
		hoverLoop.Easing = FadeDirection.In;
		Transformation hoverTransformation = new Transformation(TransformationType.Scale, 1.1f, 1.2f, 0, 100);
		hoverTransformation.Easing = FadeDirection.In;
		// Each button repeats one pattern: a texture, a right-snapped position stepping from x 140
		// down to 20 at y 15, depth 0.96, the shared transformations and a Completed handler. Only
		// buttons created with the owner value that ShowBeatmapTitle searches for are slid down
		// while the title shows.
		AnimatedSprite2 button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-954972306)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(140f, 15f), 0.96f, true, Color.White, (object)Module1.ry<string>(-105021978));
		button.hasAnimations = true;
		button.assetName = Module1.ry<string>(360394310);
		button.PendingTransformation = hoverTransformation;
		button.LoopTransformation = hoverLoop;
		button.isActive = true;
		button.Completed += OpenBeatmapPicker;
		spriteManager.AddSprite(button);
		button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(2081841438)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(120f, 15f), 0.96f, true, Color.White, (object)Module1.rx<string>(-1664404113));
		button.hasAnimations = true;
		button.assetName = Module1.ry<string>(-1938494607);
		button.PendingTransformation = hoverTransformation;
		button.LoopTransformation = hoverLoop;
		button.isActive = true;
		button.Completed += PreviousBeatmap;
		spriteManager.AddSprite(button);
		button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(1717890390)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(100f, 15f), 0.96f, true, Color.White, (object)Module1.rx<string>(-1664404113));
		button.hasAnimations = true;
		button.assetName = Module1.ry<string>(1213206160);
		button.PendingTransformation = hoverTransformation;
		button.LoopTransformation = hoverLoop;
		button.isActive = true;
		button.Completed += PlayAudio;
		spriteManager.AddSprite(button);
		button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(-1774225393)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(80f, 15f), 0.96f, true, Color.White, (object)Module1.rz<string>(-378864993));
		button.hasAnimations = true;
		button.assetName = Module1.rx<string>(1759842517);
		button.PendingTransformation = hoverTransformation;
		button.LoopTransformation = hoverLoop;
		button.isActive = true;
		button.Completed += TogglePause;
		spriteManager.AddSprite(button);
		button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(-340123790)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(60f, 15f), 0.96f, true, Color.White, (object)Module1.sa<string>(-415561584));
		button.hasAnimations = true;
		button.assetName = Module1.ry<string>(-1590366987);
		button.PendingTransformation = hoverTransformation;
		button.LoopTransformation = hoverLoop;
		button.isActive = true;
		button.Completed += StopAudio;
		spriteManager.AddSprite(button);
		button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(-768134677)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(40f, 15f), 0.96f, true, Color.White, (object)Module1.sa<string>(-415561584));
		button.hasAnimations = true;
		button.assetName = Module1.sa<string>(2023572327);
		button.PendingTransformation = hoverTransformation;
		button.LoopTransformation = hoverLoop;
		button.isActive = true;
		button.Completed += NextBeatmap;
		spriteManager.AddSprite(button);
		button = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-321962901)), FieldType.StandardSnapRight, Anchor.Centre, RestartTarget.Game, new Vector2(20f, 15f), 0.96f, true, Color.White, (object)Module1.rx<string>(-1664404113));
		button.hasAnimations = true;
		button.assetName = Module1.rx<string>(944128158);
		button.PendingTransformation = hoverTransformation;
		button.LoopTransformation = hoverLoop;
		button.isActive = true;
		button.Completed += ToggleTitlePin;
		spriteManager.AddSprite(button);
		// A white pixel tinted translucent dark and scaled to 134 by 3. Its loop transformation
		// moves between two greys, and a click on it seeks.
		progressBackground = new AnimatedSprite2(GameHost.WhitePixel, FieldType.StandardSnapRight, Anchor.TopLeft, RestartTarget.Game, new Vector2(147f, 24f), 0.96f, true, new Color(20, 20, 20, 128), (object)Module1.ry<string>(-105021978));
		progressBackground.isCulledOnScreen = true;
		progressBackground.scaleValue = 1.6f;
		progressBackground.Scale = new Vector2(134f, 3f);
		progressBackground.LoopTransformation = new Transformation(new Color(20, 20, 20, 128), new Color(60, 60, 60, 128), 0, 100);
		progressBackground.hasAnimations = true;
		progressBackground.assetName = Module1.ry<string>(-704593914);
		progressBackground.isReversed = true;
		progressBackground.isActive = true;
		progressBackground.Completed += delegate(object s, EventArgs args)
		{
			if (IsHudVisible)
			{
				// The fraction is (mouse X minus track X) divided by the window ratio and by 134,
				// capped at 1, then multiplied by the audio length. With a ratio of 1, a click 67
				// units in on a track of length 200000 seeks to 0.5 × 200000 = 100000.
				AudioEngine.SeekTo((int)(Math.Min(1f, (InputManager.MousePosition.X - progressBackground.Offset.X) / GameHost.WindowRatio / 134f) * AudioEngine.AudioLength));
			}
		};
		progressBackground.isCulled = true;
		spriteManager.AddSprite(progressBackground);
		progressBar = new AnimatedSprite2(GameHost.WhitePixel, FieldType.StandardSnapRight, Anchor.TopLeft, RestartTarget.Game, new Vector2(147f, 24f), 0.97f, true, new Color(255, 255, 255, 128), (object)Module1.rw<string>(948985367));
		progressBar.isCulledOnScreen = true;
		progressBar.scaleValue = 1.6f;
		// Starts at zero width; Update widens it to match playback.
		progressBar.Scale = new Vector2(0f, 3f);
		progressBar.isCulled = true;
		spriteManager.AddSprite(progressBar);
		// Keys are ignored while the HUD is hidden or while Ctrl or Shift is held. Letter and
		// arrow keys act only in menu mode, and function keys act in any mode. The two switches
		// share no keys, so one press triggers at most one action.
		KeyboardHandler.OnKeyPressed += delegate(object u, Keys key)
		{
			if (IsHudVisible && !KeyboardHandler.ControlPressed && !KeyboardHandler.ShiftPressed)
			{
				if (GameHost.CurrentMode == GameMode.Menu)
				{
					switch (key)
					{
					case Keys.R:
						ChooseRandomBeatmap(true);
						break;
					case Keys.J:
						OpenBeatmapPicker(null, null);
						break;
					case Keys.Z:
					case Keys.Left:
						PreviousBeatmap(null, null);
						break;
					case Keys.X:
						PlayAudio(null, null);
						break;
					case Keys.C:
						TogglePause(null, null);
						break;
					case Keys.V:
					case Keys.Right:
						NextBeatmap(null, null);
						break;
					}
				}
				switch (key)
				{
				case Keys.F1:
					PreviousBeatmap(null, null);
					break;
				case Keys.F2:
					PlayAudio(null, null);
					break;
				case Keys.F3:
					TogglePause(null, null);
					break;
				case Keys.F4:
					// Skipped while Alt is held, so Alt+F4 does not stop the audio.
					if (!KeyboardHandler.AltPressed)
					{
						StopAudio(null, null);
					}
					break;
				case Keys.F5:
					NextBeatmap(null, null);
					break;
				case Keys.F6:
					OpenBeatmapPicker(null, null);
					break;
				}
			}
		};
	}

	public override void Update()
	{
		// While hidden, nothing runs, not even base.Update, so the progress bar freezes.
		if (!IsHudVisible)
		{
			return;
		}
		if (!audioStopped && IsHudVisible)
		{
			AudioEngine.KeepPlaying();
		}
		if (AudioEngine.AudioLength > 0)
		{
			// Width is current time divided by length, floored at 0, times 134. For example, 30000
			// of 120000 gives 0.25 × 134 = 33.5. The length check above keeps this from dividing
			// by zero.
			progressBar.Scale = new Vector2(Math.Max(0f, (float)Clock<int>.Read(AudioEngine.CurrentTime) / (float)AudioEngine.AudioLength) * 134f, 3f);
		}
		base.Update();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ToggleTitlePin(object sender, EventArgs e)
	{
		if (IsHudVisible)
		{
			// The setting is flipped inside ShowBeatmapTitle before the message reads it, so the
			// message reports the new pinned state.
			ShowBeatmapTitle(true);
			NotificationManager.ShowMessage(Module1.sa<string>(532410883) + (ConfigManager.KeepTitleVisible ? Module1.rx<string>(797849649) : Module1.rz<string>(-2052973226)), 1000);
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void NextBeatmap(object sender, EventArgs e)
	{
		if (!IsHudVisible)
		{
			return;
		}
		NotificationManager.ShowMessage(Module1.rw<string>(1248065586), 1000);
		// With forward history, the current hash goes onto the back stack and the popped entry
		// becomes the selection. ChooseRandomBeatmap(false) then keeps that selection and only
		// loads its audio. Without forward history, a forced random pick runs, and it pushes the
		// current hash itself.
		if (nextHashes.Count > 0)
		{
			previousHashes.Push(BeatmapLibrary.SelectedBeatmapEntry.Hash);
			BeatmapLibrary.SelectedBeatmapEntry = BeatmapLibrary.FindBeatmapByHash(nextHashes.Pop());
			ChooseRandomBeatmap(false);
		}
		else
		{
			ChooseRandomBeatmap(true);
		}
		audioStopped = false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void StopAudio(object sender, EventArgs e)
	{
		if (IsHudVisible)
		{
			NotificationManager.ShowMessage(Module1.sa<string>(-846179244), 1000);
			AudioEngine.Stop();
			// Update stops calling KeepPlaying once this is set, so the audio stays stopped.
			audioStopped = true;
		}
	}

	private void OpenBeatmapPicker(object sender, EventArgs e)
	{
		if (!IsHudVisible)
		{
			return;
		}
		// The modal flag is raised and fullscreen is left before the picker is shown. The picker's
		// list is built once from playable entries and reused until DisposeBeatmapSearch drops it.
		// The dialog itself opens later, from the scheduler, in OnBeatmapPicked.
		GameHost.ModalOpen = true;
		if (GameHost.GraphicsManager.IsFullScreen)
		{
			GameHost.ToggleFullscreen();
		}
		if (beatmapPicker == null)
		{
			beatmapPicker = new BeatmapPickerForm(BeatmapLibrary.Beatmaps.FindAll((BeatmapEntry entry) => entry.IsPlayable));
		}
		GameHost.Scheduler.Add(OnBeatmapPicked);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void TogglePause(object sender, EventArgs e)
	{
		if (IsHudVisible)
		{
			NotificationManager.ShowMessage(AudioEngine.IsPaused ? Module1.rx<string>(251118535) : Module1.sa<string>(1452730386), 1000);
			// The message is chosen from the state before the toggle. audioStopped takes whatever
			// TogglePause returns, so Update's KeepPlaying calls follow that result.
			audioStopped = AudioEngine.TogglePause();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void PlayAudio(object sender, EventArgs e)
	{
		if (IsHudVisible)
		{
			NotificationManager.ShowMessage(Module1.rx<string>(-383258819), 1000);
			// A paused track is resumed rather than restarted.
			if (AudioEngine.IsPaused)
			{
				AudioEngine.TogglePause();
			}
			else
			{
				AudioEngine.Play();
			}
			audioStopped = false;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void PreviousBeatmap(object sender, EventArgs e)
	{
		if (IsHudVisible)
		{
			NotificationManager.ShowMessage(Module1.rw<string>(-1129874564), 1000);
			// Moves back only when there is back history and something is selected. Either way,
			// ChooseRandomBeatmap(false) reloads audio for the current selection and re-shows its
			// title.
			if (previousHashes.Count > 0 && BeatmapLibrary.SelectedBeatmapEntry != null)
			{
				nextHashes.Push(BeatmapLibrary.SelectedBeatmapEntry.Hash);
				BeatmapLibrary.SelectedBeatmapEntry = BeatmapLibrary.FindBeatmapByHash(previousHashes.Pop());
			}
			ChooseRandomBeatmap(false);
			audioStopped = false;
		}
	}

	internal static void ChooseRandomBeatmap(bool force)
	{
		// An empty library leaves everything untouched, including audio and title.
		if (BeatmapLibrary.Beatmaps.Count <= 0)
		{
			return;
		}
		if (BeatmapLibrary.SelectedBeatmapEntry == null || force)
		{
			BeatmapEntry candidate = BeatmapLibrary.Beatmaps[GameHost.Random.Next(0, BeatmapLibrary.Beatmaps.Count)];
			int attempts = 0;
			if (BeatmapLibrary.SelectedBeatmapEntry != null)
			{
				// Redraws while the candidate shares the current display title or is unavailable.
				// The counter is tested after each redraw, so the loop stops after at most seven
				// redraws, even if the last candidate still matches.
				while (candidate.DisplayTitle == BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle || !candidate.IsAvailable)
				{
					candidate = BeatmapLibrary.Beatmaps[GameHost.Random.Next(0, BeatmapLibrary.Beatmaps.Count)];
					if (attempts++ > 5)
					{
						break;
					}
				}
			}
			if (BeatmapLibrary.SelectedBeatmapEntry != null)
			{
				previousHashes.Push(BeatmapLibrary.SelectedBeatmapEntry.Hash);
			}
			BeatmapLibrary.SelectedBeatmapEntry = candidate;
		}
		try
		{
			// Loads the selection's audio even when it was not changed here. A ValidationException
			// switches to beatmap import mode instead of propagating.
			AudioEngine.LoadAudio(BeatmapLibrary.SelectedBeatmapEntry, true, firstLoad);
		}
		catch (ValidationException)
		{
			GameHost.ChangeMode(GameMode.BeatmapImport);
		}
		firstLoad = false;
		ChatComponent.UpdateRichPresence(false, false);
		ShowBeatmapTitle(false);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private static void ShowBeatmapTitle(bool togglePin)
	{
		// With no selection, neither the pin setting nor the sprites change.
		if (BeatmapLibrary.SelectedBeatmapEntry == null)
		{
			return;
		}
		if (togglePin)
		{
			ConfigManager.KeepTitleVisible = !ConfigManager.KeepTitleVisible;
		}
		// Earlier title sprites are removed first, so repeated calls do not stack titles.
		spriteManager.RemoveSpritesByOwner(Module1.ry<string>(1699485391));
		string text = BeatmapLibrary.SelectedBeatmapEntry.DisplayTitle;
		if (text != null)
		{
			// Long titles are cut to 54 characters plus "...", so a 60-character title becomes 57
			// characters.
			if (text.Length > 54)
			{
				text = text.Substring(0, 54) + "...";
			}
			TextSprite titleSprite = new TextSprite(text, 14f, Vector2.Zero, Vector2.Zero, 0.999f, ConfigManager.KeepTitleVisible, Color.White, false);
			titleSprite.LayoutMode = FieldType.StandardNoScaleSnapRight;
			titleSprite.Tag = Module1.rx<string>(1937553560);
			float offsetX = titleSprite.GetInitialOffset().X;
			// Slides from 80 units left of the sprite's own offset to 10 units right of it over
			// 1000, with a fade running alongside. Copies retimed to 6000–8000 from now are added
			// only when the title is not pinned.
			Transformation slideIn = new Transformation(new Vector2(-80f + offsetX, 0f), new Vector2(10f + offsetX, 0f), GameHost.Time, GameHost.Time + 1000);
			slideIn.Easing = FadeDirection.In;
			Transformation fadeIn = new Transformation(TransformationType.Fade, 0f, 1f, GameHost.Time, GameHost.Time + 1000);
			slideIn.Easing = FadeDirection.In;
			Transformation slideOut = slideIn.Clone();
			slideOut.StartTime = GameHost.Time + 6000;
			slideOut.EndTime = GameHost.Time + 8000;
			Transformation fadeOut = fadeIn.Clone();
			fadeOut.StartTime = GameHost.Time + 6000;
			fadeOut.EndTime = GameHost.Time + 8000;
			titleSprite.transformations.Add(slideIn);
			titleSprite.transformations.Add(fadeIn);
			if (!ConfigManager.KeepTitleVisible)
			{
				titleSprite.transformations.Add(slideOut);
				titleSprite.transformations.Add(fadeOut);
			}
			titleSprite.Origin2 = new Vector2(0f, -2f);
			spriteManager.AddSprite(titleSprite);
			// Reuses the same transformation objects as the text, so the background's timing
			// matches the title's.
			AnimatedSprite2 titleBackground = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(1211378021)), FieldType.StandardSnapRight, Anchor.TopLeft, RestartTarget.Game, new Vector2(620f, 0f), 0.998f, ConfigManager.KeepTitleVisible, Color.White, (object)Module1.rw<string>(137222054));
			titleBackground.Origin2 = new Vector2(100f, 0f);
			titleBackground.transformations.Add(slideIn);
			titleBackground.transformations.Add(fadeIn);
			if (!ConfigManager.KeepTitleVisible)
			{
				titleBackground.transformations.Add(slideOut);
				titleBackground.transformations.Add(fadeOut);
			}
			spriteManager.AddSprite(titleBackground);
			Vector2 shift = new Vector2(0f, 20f);
			// Clears whatever is queued on each matching button, then moves it 20 units down over
			// 400. If the title is not pinned, the button returns to its initial position from
			// 7600 to 8000.
			foreach (AnimatedSprite2 item in spriteManager.FindSpritesByOwner(Module1.rx<string>(-1664404113)))
			{
				item.transformations.Clear();
				// Starting from the current Position lets a rebuild that arrives mid-animation
				// continue from where the button is now.
				Transformation moveDown = new Transformation(item.Position, item.InitialPosition + shift, GameHost.Time, GameHost.Time + 400);
				Transformation moveBack = moveDown.Clone();
				moveBack.EndVector = item.InitialPosition;
				moveBack.StartTime = GameHost.Time + 7600;
				moveBack.EndTime = GameHost.Time + 8000;
				item.transformations.Add(moveDown);
				if (!ConfigManager.KeepTitleVisible)
				{
					item.transformations.Add(moveBack);
				}
			}
		}
	}

	/// <summary>
	/// After disposal, the next open builds a fresh picker from the library as it stands then.
	/// </summary>
	internal void DisposeBeatmapSearch()
	{
		if (beatmapPicker != null)
		{
			beatmapPicker.Dispose();
			beatmapPicker = null;
		}
	}

	private void OnBeatmapPicked()
	{
		// The modal flag is cleared after the picker returns, whatever the outcome. A null entry
		// leaves the selection and the history unchanged.
		BeatmapEntry entry = beatmapPicker.PickEntry(GameHost.MainWindow);
		GameHost.ModalOpen = false;
		if (entry != null)
		{
			if (BeatmapLibrary.SelectedBeatmapEntry != null)
			{
				previousHashes.Push(BeatmapLibrary.SelectedBeatmapEntry.Hash);
			}
			BeatmapLibrary.SelectedBeatmapEntry = entry;
			// Passing false keeps the picked entry and only loads its audio and shows its title.
			ChooseRandomBeatmap(false);
			audioStopped = false;
		}
	}
}
