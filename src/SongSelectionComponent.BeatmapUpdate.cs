/*
 * Shows a status badge for the selected beatmap on the song selection screen and, when the entry
 * needs an update, turns that badge into a clickable button that starts a download. ShowStatus
 * builds the badge, stored in currentSound, and for updatable entries a pulsing ring sprite kept
 * in the badge's Tag; StartDownload and SetOverlayVisible later reach the ring through that Tag.
 * StartDownload switches off the library file watcher before touching files, and SetOverlayVisible
 * switches it back on. Draw pulses background and hover sprites to the track's beat, or to a fixed
 * one-second cycle.
 */
using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu_common.Bancho.Objects;
using osu_common.Libraries.NetLib;
using System.Drawing;
using System.IO;
using osu_common;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

internal partial class SongSelectionComponent : DrawableGameComponent
{
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void ShowStatus()
	{
		// Every later step reads the selected entry, so no badge is built without one.
		if (BeatmapLibrary.SelectedBeatmapEntry == null)
			return;
		// The badge starts fully transparent at (118,170), then fades in while easing 30 units
		// down to (118,200) over 400 ms.
		currentSound = new AnimatedSprite2(SkinManager.LoadTexture(Module1.ry<string>(-1003298098)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(118, 170), 0.12f, true, Color.TransparentWhite);
		currentSound.FadeIn(400);
		currentSound.MoveToWithEasing(currentSound.Position + new Vector2(0, 30), 400, FadeDirection.In);
		audioSample.AddSprite(currentSound);
		// The badge texture is replaced only here; when the entry is neither cached nor read-only,
		// the initial texture stays.
		if (isCached || !canEdit)
		{
			if (BeatmapLibrary.SelectedBeatmapEntry.NeedsUpdate)
			{
				currentSound.Texture = SkinManager.LoadTexture(Module1.rx<string>(2014016613));
				// The sender is the badge sprite, which StartDownload casts back. An entry whose
				// EditState is Modified first shows a confirmation dialog, and StartDownload runs
				// only from its confirm button; any other entry starts downloading at once.
				currentSound.Completed += delegate (object sender, EventArgs e)
				{
					GameHost.ModalOpen = true;
					if (BeatmapLibrary.SelectedBeatmapEntry.EditState == BeatmapEditState.Modified)
					{
						ScoreListComponent dialog = new ScoreListComponent(Messages.UpdateBeatmapPrompt, false);
						dialog.AddButton(Messages.UpdateBeatmapConfirm, Color.OrangeRed, delegate
						{
							StartDownload(sender, e);
						});
						dialog.AddButton(Messages.Cancel, Color.Gray, null);

						GameHost.ShowDialog(dialog);
					}
					else
					{
						StartDownload(sender, e);
					}
					GameHost.ModalOpen = false;
				};
				// While the badge is idle its colour cycles between white and lime green every 200
				// ms.
				currentSound.LoopTransformation = new Transformation(Color.White, Color.LimeGreen, 0, 200);
				currentSound.hasAnimations = true;

				// The ring fades in over the first 400 ms, then loops: its scale grows from 1 to 2
				// while its opacity drops from 1 to 0 over each following second. StartDownload
				// and SetOverlayVisible address these transformations by index, so their order
				// must stay as added.
				var ror = new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(489992386)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, new Vector2(118, 200), 0.13f, true, Color.TransparentWhite);
				ror.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 0, 0, GameHost.Time, GameHost.Time + 400));
				var tr = new Transformation(osu.Graphics.Sprites.TransformationType.Scale, 1, 2, GameHost.Time + 400, GameHost.Time + 1400);
				currentSound.Tag = ror;
				tr.Loop = true;
				tr.Easing = FadeDirection.In;
				ror.transformations.Add(tr);
				tr = new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1, 0, GameHost.Time + 400, GameHost.Time + 1400);
				currentSound.Tag = ror;
				tr.Loop = true;
				tr.Easing = FadeDirection.In;
				ror.transformations.Add(tr);
				audioSample.AddSprite(ror);

				ror.isLooping = true;
			}
			else
			{
				// Statuses without a case here, and Ranked or Approved entries that can be edited,
				// keep the initial texture.
				switch (BeatmapLibrary.SelectedBeatmapEntry.SubmissionStatus)
				{
				case SubmissionStatus.NotSubmitted:
					currentSound.Texture = SkinManager.LoadTexture(Module1.ry<string>(-1172210567));
					break;
				case SubmissionStatus.Pending:
					currentSound.Texture = SkinManager.LoadTexture(Module1.sa<string>(2043321294));
					break;
				case SubmissionStatus.Ranked:
				case SubmissionStatus.Approved:
					if (!canEdit)
					{
						currentSound.Texture = SkinManager.LoadTexture(Module1.rz<string>(-655848353));
					}
					break;
				}
			}
		}
	}

	private void ResetSprites()
	{
		// Each pending sprite stops animating, moves 0.01 further back in depth and fades out over
		// 100 ms before the list is emptied.
		pendingSprites.ForEach(delegate (AnimatedSprite2 sprite)
		{
			sprite.hasAnimations = false;
			sprite.LoopTransformation = null;
			sprite.DrawDepth -= 0.01f;
			sprite.FadeOut(100);
			sprite.isFlipped = false;
		});
		pendingSprites.Clear();
		animationManager.Rebuild();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void StartDownload(object sender, EventArgs e)
	{
		// The state object carries the owner, arguments and entry to OnImportFinished, the
		// callback that runs when the file request finishes.
		CompletionState state = new CompletionState();
		state.owner = this;
		state.eventArgs = e;

		AnimatedSprite2 sprite = (AnimatedSprite2)sender;

		// The badge dims from 1 to 0.2 over 400 ms and its colour loop stops.
		sprite.transformations.Add(new Transformation(osu.Graphics.Sprites.TransformationType.Fade, 1, 0.2f, GameHost.Time, GameHost.Time + 400));
		if (sprite.Tag != null)
		{
			((AnimatedSprite2)sprite.Tag).transformations[0] = ((AnimatedSprite2)sprite.Tag).transformations[0].Clone();
			((AnimatedSprite2)sprite.Tag).transformations[1] = ((AnimatedSprite2)sprite.Tag).transformations[1].Clone();
		}
		sprite.hasAnimations = false;

		BeatmapEntry beatmap = BeatmapLibrary.SelectedBeatmapEntry;
		state.beatmap = beatmap;

		try
		{
			// Unpackaged entries are fetched as a single file and the watcher stays off until a
			// later SetOverlayVisible call; packaged entries are extracted in place, asking on
			// conflicts, and the watcher is restored straight after.
			if (!beatmap.IsPackaged)
			{
				backupFileName = beatmap.FileName + Module1.ry<string>(1062956269);
				FileNetRequest req = new FileNetRequest(string.Format(Module1.rz<string>(1660438026), beatmap.Folder, beatmap.FileName),
					EndpointUrls.ModsUrl + Path.GetFileName(beatmap.FileName.Replace(Module1.rx<string>(-66522446), Module1.sa<string>(1837498781))));
				req.onFinish += state.OnImportFinished;
				BeatmapLibrary.Watcher.EnableRaisingEvents = false;
				NetManager.AddRequest(req);
			}
			else
			{
				DataNetRequest req = new DataNetRequest(EndpointUrls.ModsUrl + Path.GetFileName(beatmap.FileName.Replace(Module1.ry<string>(-224511011), Module1.rz<string>(1585414590))));
				BeatmapLibrary.Watcher.EnableRaisingEvents = false;
				beatmap.RequireMapPackage();
				beatmap.ExtractAll(BeatmapEntry.ConflictPolicy.Ask, true);
				BeatmapLibrary.Watcher.EnableRaisingEvents = true;
			}
		}
		catch (Exception)
		{
			// Any exception restores the badge, shows an error and re-enables the watcher.
			SetOverlayVisible(false);
		}
	}

	private void SetOverlayVisible(bool visible)
	{
		if (visible)
		{
			CommitScoreResults();
		}
		else
		{
			// currentSound is null when ShowStatus returned early because nothing was selected.
			if (currentSound != null)
			{
				currentSound.hasAnimations = true;
				currentSound.FadeIn(100);
				if (currentSound.Tag != null)
				{
					((AnimatedSprite2)currentSound.Tag).transformations[0] = ((AnimatedSprite2)currentSound.Tag).transformations[0].Clone();
				}
			}

			NotificationManager.ShowErrorNotification(Messages.UpdateFailed);
		}

		// Both branches end here, so every call leaves the file watcher enabled.
		BeatmapLibrary.Watcher.EnableRaisingEvents = true;
	}

	private void OnRankChosen(object sender, EventArgs e)
	{
		if (isMatchSetup)
		{
			return;
		}

		AudioEngine.PlaySample(AudioEngine.SampleClick);
		// Score badges keep their Score in Tag; the rank screen reads it from InputState.
		InputState.SelectedScore = (Score)((AnimatedSprite2)sender).Tag;
		InputState.ScoreRequested = true;
		GameHost.ChangeMode(GameMode.Rank);
	}

	public override void Draw()
	{
		if (hasNoBeatmaps)
		{
			return;
		}
		// Without a playing track, one cycle lasts 60000/60 = 1000 ms, so at time 12345 the
		// progress is 345. With a track, CurrentTime 5000, BeatOffset 200 and BeatLength 500 give
		// (5000-200) % 500 = 300 within a 500 ms beat.
		int beatProgress = (int)(GameHost.Time % (60000 / 60));
		int beatLength = (60000 / 60);
		if (BeatmapLibrary.SelectedBeatmapEntry != null && !isLayoutDone && AudioEngine.IsTrackLoaded && (int)AudioEngine.CurrentTime - AudioEngine.BeatOffset > 0)
		{
			beatProgress = (int)(((int)AudioEngine.CurrentTime - AudioEngine.BeatOffset) % (int)AudioEngine.BeatLength);
			beatLength = (int)AudioEngine.BeatLength;
		}
		backgroundSprite.scaleValue = SpriteManager3.EaseIn(beatProgress, 0.45f, 0.40f, beatLength);
		hoverSound.Opacity = SpriteManager3.EaseIn(beatProgress, 0.70f, 0.00f, beatLength);
		hoverSound.scaleValue = SpriteManager3.EaseIn(beatProgress, 0.45f, 0.49f, beatLength);

		base.Draw();
		audioSample.DrawSprites();
		animationManager.RefreshTrack();
	}

	public override void Initialize()
	{
		base.Initialize();
		SpectatorManager.SendReplayBundle(ReplayAction.SongSelect);
		if (!hasNoBeatmaps)
		{
			GameHost.LoadComplete();
		}

		ModFlags.ResolveModConflicts();
		IsInitialized = true;
	}

	private void HandleSelectionChanged(object sender, EventArgs e)
	{
		// Unsubscribing around Select means any SelectionChanged it raises does not run the
		// handler; the handler then runs exactly once, directly.
		centerRenderer.SelectionChanged -= OnGroupModeChanged;
		centerRenderer.Select(sender);
		OnGroupModeChanged(sender, null);
		centerRenderer.SelectionChanged += OnGroupModeChanged;
	}
	private static Rectangle StatusBounds = new Rectangle(270, 300, 142, 200);

	private sealed partial class CompletionState
	{
		public BeatmapEntry beatmap;
		public SongSelectionComponent owner;
		public EventArgs eventArgs;
	}
}
