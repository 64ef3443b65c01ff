/*
 * Draws a two-team comparison for a multiplayer room: a label and a ScoreCounter on each side,
 * plus an indicator and a looping glow that slide sideways toward the leading team. UpdateScores
 * totals the blue team into the left counter and the red team into the right. WinningTeam then
 * reads the targets those calls set. The room's scoring type chooses between score mode and
 * accuracy mode.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu;
using osu.Graphics.Sprites;
using osu_common;

internal class ScoreBattleOverlay : IDisposable
{
	/// <summary>
	/// Because left holds blue and right holds red, this reflects the last UpdateScores call, and a
	/// tie in either mode goes to Red.
	/// </summary>
	internal SlotTeams WinningTeam
	{
		get
		{
			if (MultiplayerRoom2.eki.matchScoringType == MatchScoringTypes.Score)
			{
				if (this.leftScoreBar.TargetCount <= this.rightScoreBar.TargetCount)
				{
					return SlotTeams.Red;
				}
				return SlotTeams.Blue;
			}
			else
			{
				if (!(this.leftScoreBar.TargetAccuracy > this.rightScoreBar.TargetAccuracy))
				{
					return SlotTeams.Red;
				}
				return SlotTeams.Blue;
			}
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal ScoreBattleOverlay(MultiplayerRoom2 room, SpriteManager3 spriteManager)
	{
		this.room = room;
		this.spriteManager = spriteManager;
		this.leftLabel = new TextSprite(Module1.rz<string>(-664044340), 16f, new Vector2(0f, 100f), 1f, true, Color.White);
		this.leftLabel.TextBold = true;
		this.leftLabel.TextBorder = true;
		spriteManager.AddSprite(this.leftLabel);
		this.rightLabel = new TextSprite(Module1.rx<string>(-1607586080), 16f, new Vector2((float)GameHost.ScaledWidth, 100f), 1f, true, Color.White);
		this.rightLabel.TextBorder = true;
		this.rightLabel.TextBold = true;
		this.rightLabel.Anchor = Anchor.TopRight;
		spriteManager.AddSprite(this.rightLabel);
		// This flag is fixed at construction, while WinningTeam reads the room's scoring type
		// again on each call.
		this.isAccuracyScoring = (MultiplayerRoom2.eki.matchScoringType == MatchScoringTypes.Accuracy);
		this.leftScoreBar = new ScoreCounter(spriteManager, new Vector2(0f, 120f), false, 0.7f, !this.isAccuracyScoring, this.isAccuracyScoring);
		this.rightScoreBar = new ScoreCounter(spriteManager, new Vector2(0f, 120f), true, 0.7f, !this.isAccuracyScoring, this.isAccuracyScoring);
		this.indicator = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rw<string>(1243428703), false, false, true, SkinSource.All), Anchor.Centre, new Vector2((float)(GameHost.ScaledWidth / 2), 90f), 0.99f, true, Color.Yellow);
		this.indicator.scaleValue = 1.2f;
		spriteManager.AddSprite(this.indicator);
		this.indicatorGlow = new AnimatedSprite2(SkinManager.LoadTexture(Module1.rz<string>(1652242039), false, false, true, SkinSource.All), Anchor.Centre, new Vector2((float)(GameHost.ScaledWidth / 2), 90f), 1f, true, Color.Yellow);
		this.indicatorGlow.isCulled = true;
		this.indicatorGlow.isLooping = true;
		// Together with the next transform, this makes a two-second pulse: scale goes from 1.2 to
		// 1.3 over the first second and back over the next, and both transforms loop.
		Transformation item = new Transformation(TransformationType.Scale, 1.2f, 1.3f, GameHost.Time, GameHost.Time + 1000, FadeDirection.Out)
		{
			Loop = true,
			LoopDelay = 1000
		};
		this.indicatorGlow.transformations.Add(item);
		item = new Transformation(TransformationType.Scale, 1.3f, 1.2f, GameHost.Time + 1000, GameHost.Time + 2000, FadeDirection.In)
		{
			Loop = true,
			LoopDelay = 1000
		};
		this.indicatorGlow.transformations.Add(item);
		this.indicatorGlow.scaleValue = 1.2f;
		spriteManager.AddSprite(this.indicatorGlow);
	}

	internal void ResetBars()
	{
		this.leftScoreBar.UpdateDisplay();
		this.rightScoreBar.UpdateDisplay();
	}

	internal void UpdateScores()
	{
		if (this.isAccuracyScoring)
		{
			float blueAccuracy = this.GetTeamAccuracy(SlotTeams.Blue);
			float redAccuracy = this.GetTeamAccuracy(SlotTeams.Red);
			this.leftScoreBar.SetAccuracy(blueAccuracy * 100f);
			this.rightScoreBar.SetAccuracy(redAccuracy * 100f);
			// The offset grows with the ratio of the two percentages and is capped at 300 px. For
			// example, blue 0.98 and red 0.96 give (98 / 96 - 1) * 300 = 6.25, negated to -6.25
			// because blue leads, so the indicator moves left toward the blue counter. Max(1, ...)
			// keeps a zero percentage out of the divisor.
			float accuracyOffset = (blueAccuracy > redAccuracy) ? (-Math.Min(300f, (blueAccuracy * 100f / Math.Max(1f, redAccuracy * 100f) - 1f) * 300f)) : Math.Min(300f, (redAccuracy * 100f / Math.Max(1f, blueAccuracy * 100f) - 1f) * 300f);
			float xPosition = (float)(GameHost.ScaledWidth / 2) + accuracyOffset;
			this.indicator.MoveToWithEasing(new Vector2(xPosition, 90f), 1000, FadeDirection.In);
			this.indicatorGlow.MoveToWithEasing(new Vector2(xPosition, 90f), 1000, FadeDirection.In);
			return;
		}
		int blueScore = this.GetTeamScore(SlotTeams.Blue);
		int redScore = this.GetTeamScore(SlotTeams.Red);
		this.leftScoreBar.SetTargetCount(blueScore);
		this.rightScoreBar.SetTargetCount(redScore);
		this.leftScoreBar.SetAccuracy(this.GetTeamAccuracy(SlotTeams.Blue) * 100f);
		this.rightScoreBar.SetAccuracy(this.GetTeamAccuracy(SlotTeams.Red) * 100f);
		// The eks checks override the raw comparison. When it holds for Red, blue counts as
		// leading whatever the scores are. When it holds for Blue alone, the red branch is used.
		bool blueLeads = (blueScore > redScore && !MultiplayerRoom2.eks(SlotTeams.Blue)) || MultiplayerRoom2.eks(SlotTeams.Red);
		// Score mode scales the ratio by 100 rather than 300. For example, blue 1500 and red 1000
		// give -(1.5 - 1) * 100 = -50, placing the indicator 50 px left of centre. A ratio of 4 or
		// more reaches the 300 px cap.
		float scoreOffset = blueLeads ? (-Math.Min(300f, ((float)blueScore / (float)Math.Max(1, redScore) - 1f) * 100f)) : Math.Min(300f, ((float)redScore / (float)Math.Max(1, blueScore) - 1f) * 100f);
		float xposition = (float)(GameHost.ScaledWidth / 2) + scoreOffset;
		this.indicator.MoveToWithEasing(new Vector2(xposition, 90f), 1000, FadeDirection.In);
		this.indicatorGlow.MoveToWithEasing(new Vector2(xposition, 90f), 1000, FadeDirection.In);
	}

	private int GetTeamScore(SlotTeams team)
	{
		int result = 0;
		// PlayingSlots is used when set, otherwise the room-wide Players list, and null slots are
		// skipped.
		List<PlayerSlot2> list = this.room.PlayingSlots ?? MultiplayerRoom2.Players;
		int count = list.Count;
		for (int i = 0; i < count; i++)
		{
			PlayerSlot2 slot = list[i];
			if (slot != null && slot.Team == team)
			{
				// A slot with no Player object still adds its score, but a player who has not
				// passed adds nothing.
				if (slot.Player == null || slot.Player.Passed)
				{
					result += slot.Score;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// Slots without a Player add zero accuracy but still count in the divisor, which lowers the
	/// team average, and a team with no slots returns 0.
	/// </summary>
	private float GetTeamAccuracy(SlotTeams team)
	{
		float result = 0f;
		int num = 0;
		List<PlayerSlot2> list = this.room.PlayingSlots ?? MultiplayerRoom2.Players;
		int count = list.Count;
		for (int i = 0; i < count; i++)
		{
			PlayerSlot2 slot = list[i];
			if (slot != null && slot.Team == team)
			{
				if (slot.Player != null)
				{
					result += slot.Player.Accuracy;
				}
				num++;
			}
		}
		return num == 0 ? 0f : result / (float)num;
	}

	/// <summary>
	/// The indicator pair eases 20 px up while the labels jump 20 px at once, and the counters'
	/// transforms and each slot's visuals are reset.
	/// </summary>
	public void MoveUp()
	{
		this.leftScoreBar.ResetTransforms();
		this.rightScoreBar.ResetTransforms();
		this.indicator.MoveToWithEasing(this.indicator.Position + new Vector2(0f, -20f), 1000, FadeDirection.In);
		this.indicatorGlow.MoveToWithEasing(this.indicatorGlow.Position + new Vector2(0f, -20f), 1000, FadeDirection.In);
		this.leftLabel.Position += new Vector2(0f, -20f);
		this.rightLabel.Position += new Vector2(0f, -20f);
		foreach (ScoreEntry entry in this.room.PlayingSlots ?? MultiplayerRoom2.Players)
		{
			if (entry != null)
			{
				entry.ResetVisuals();
			}
		}
	}

	public void Dispose()
	{
	}

	private readonly MultiplayerRoom2 room;

	private readonly SpriteManager3 spriteManager;

	private AnimatedSprite2 indicator;

	private AnimatedSprite2 indicatorGlow;

	internal ScoreCounter leftScoreBar;

	internal ScoreCounter rightScoreBar;

	private TextSprite leftLabel;

	private TextSprite rightLabel;

	private bool isAccuracyScoring;
}
