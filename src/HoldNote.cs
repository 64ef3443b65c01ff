/*
 * Implements a mania long note: it builds head, body and tail sprites from the column's skin, and
 * scales them from the scroll offset between start and end time. While the note is active it keeps
 * looping slide and whistle channels playing through BASS, and it yields a combo addition each
 * Points100 step between start and end. Press starts the tail animation and reports a miss when
 * the press falls outside the miss window. Release clamps press and release times into the note's
 * span, grades held length and press error against tiered limits, plays the release sound and
 * pauses the hold channels. Release returns its first result on every later call.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using osu;
using osu.Configuration;
using osu.Audio;
using osu.Graphics.Sprites;
using osu.Helpers;
using osu.GameplayElements;
using osu.GameplayElements.HitObjects;
using osu_common;
using Un4seen.Bass;

internal class HoldNote : ManiaHitObject
{
	/// <summary>
	/// Sound type used for the release sound, while the inherited SoundType drives the start sound.
	/// </summary>
	internal HitObjectSoundType HitSoundType;

	internal bool ShouldPlayRelease = false;

	internal AnimatedSprite Tail;

	internal AnimatedSprite2 Body;

	internal int ComboTime;

	[method: MethodImpl(MethodImplOptions.NoInlining)]
	public HoldNote(int column, int startTime, int endTime, HitObjectSoundType soundType) : base(column, startTime, soundType)
	{
		this.HitSoundType = soundType;
		this.NoteType = NoteType.Long;
		this.EndTime = endTime;
		this.ShouldPlayRelease = true;
		// The first combo tick falls one Points100 step after StartTime, and CheckComboTick moves
		// it forward.
		this.ComboTime = this.StartTime + GameConstants.Points100;
		base.SpriteCollection[0].Texture = SkinManager.LoadTexture(ColumnLayout.ColumnSpriteNames[Column]+Module1.ReadString<string>(1561463953), SkinSource.Osu | SkinSource.Skin);
		this.Body = new AnimatedSprite2(SkinManager.LoadTexture(ColumnLayout.ColumnSpriteNames[Column]+Module1.ReadText<string>(652538710), SkinSource.Osu | SkinSource.Skin), FieldType.Standard, Anchor.BottomLeft, RestartTarget.Audio, Position, 0.8f, false, Color.White);
		this.Body.isCulledOnScreen = true;
		this.Body.FlipEffects = SpriteEffects.FlipVertically;
		// Sprites are added in a fixed order (head at 0, body at 1, tail at 2), and
		// UpdateDimensions scales them by these indexes.
		base.SpriteCollection.Add(this.Body);
		this.Tail = new AnimatedSprite(SkinManager.LoadAnimation(ColumnLayout.ColumnSpriteNames[Column]+Module1.ReadString<string>(-831151223), SkinSource.Osu | SkinSource.Skin, true), FieldType.Standard, Anchor.BottomLeft, RestartTarget.Audio, Position, 0.795f, false, Color.White);
		this.Tail.SetFrameDelay(30f);
		this.Tail.IsPlaying = false;
		this.Tail.isCulledOnScreen = true;
		base.SpriteCollection.Add(this.Tail);
		this.UpdateDimensions(Column);
	}

	internal override void UpdateDimensions(int column)
	{
		// Returns early unless all three sprites exist, so the indexed scaling never reads a
		// missing slot.
		if(base.SpriteCollection.Count != 3)
		{
			return;
		}
		this.Length = ColumnLayout.ComputeScrollOffset(this.StartTime, this.EndTime - this.StartTime);
		this.Body.Tag = this.Length;
		base.SpriteCollection[0].Scale = new Vector2(ColumnLayout.ColumnScales[column], ColumnLayout.MinColumnWidth);
		base.SpriteCollection[1].Scale = new Vector2(ColumnLayout.ColumnScales[column], ColumnLayout.MinColumnWidth);
		// Index 2 gets a length-dependent height, for example Length 200, rate 0.5 and scale 1
		// give 100 plus MinColumnWidth.
		base.SpriteCollection[2].Scale = new Vector2(ColumnLayout.ColumnScales[column], this.Length * ColumnLayout.ColumnRates[column] * ColumnLayout.ColumnScales[column] + ColumnLayout.MinColumnWidth);
	}

	internal override void StartHoldSounds()
	{
		// The slide channel plays when the skin layers hit sounds or the note has no whistle. A
		// whistle note on a non-layered skin uses only the whistle channel. Channels are restarted
		// only if not already playing.
		if(SkinManager.Current.LayeredHitSounds || !((this.SoundType & HitObjectSoundType.Whistle) > HitObjectSoundType.None))
		{
			if(BASSActive.BASS_ACTIVE_PLAYING != Bass.BASS_ChannelIsActive(AudioEngine.SlideChannel))
			{
				Bass.BASS_ChannelSetAttribute(AudioEngine.SlideChannel, BASSAttribute.BASS_ATTRIB_VOL, (float)AudioEngine.EffectVolume / 100f);
				Bass.BASS_ChannelPlay(AudioEngine.SlideChannel, true);
			}
		}
		if((this.SoundType & HitObjectSoundType.Whistle) > HitObjectSoundType.None && BASSActive.BASS_ACTIVE_PLAYING != Bass.BASS_ChannelIsActive(AudioEngine.WhistleSlideChannel))
		{
			Bass.BASS_ChannelSetAttribute(AudioEngine.WhistleSlideChannel, BASSAttribute.BASS_ATTRIB_VOL, (float)AudioEngine.EffectVolume / 100f);
			Bass.BASS_ChannelPlay(AudioEngine.WhistleSlideChannel, true);
		}
		// Pan is reapplied on every call as Balance times 0.4, so a Balance of 1 pans to 0.4.
		Bass.BASS_ChannelSetAttribute(AudioEngine.SlideChannel, BASSAttribute.BASS_ATTRIB_PAN, this.Balance * 0.4f);
		Bass.BASS_ChannelSetAttribute(AudioEngine.WhistleSlideChannel, BASSAttribute.BASS_ATTRIB_PAN, this.Balance * 0.4f);
		this.PlayHitSound(true);
	}

	internal override void StopHoldSounds()
	{
		Bass.BASS_ChannelPause(AudioEngine.SlideChannel);
		Bass.BASS_ChannelPause(AudioEngine.WhistleSlideChannel);
	}

	internal override void PlayReleaseSound()
	{
		if(!this.ShouldPlayRelease)
		{
			return;
		}
		this.PlayHitSound(false);
	}

	internal void PlayHitSound(bool isStart)
	{
		BeatmapData.RecordHitSound(isStart ? this.SoundType : this.HitSoundType);
		// Looks up the timing point 2 ms past the start or end time. Without one, nothing plays,
		// but the sound is still recorded above.
		TimingPoint timingPoint = AudioEngine.TimingPointAt((isStart ? this.StartTime : this.EndTime) + 2);
		if(timingPoint == null)
		{
			return;
		}
		HitObjectSoundType soundType = isStart ? this.SoundType : this.HitSoundType;
		// An empty sound type, or any type on a layered skin, also gets the Normal sample.
		if(soundType == HitObjectSoundType.None || SkinManager.Current.LayeredHitSounds)
		{
			soundType |= HitObjectSoundType.Normal;
		}
		// The note's own sample set wins unless it is None. Additions are passed only when the
		// resolved set is not None.
		SampleSet sampleSet = this.SampleSet == SampleSet.None ? timingPoint.SampleSet : this.SampleSet;
		AudioEngine.PlayHitSound(new HitSoundInfo(soundType, sampleSet, timingPoint.CustomSamples, timingPoint.Volume / this.VolumeDivisor, sampleSet == SampleSet.None ? sampleSet : this.SampleSetAdditions), this.Balance, true);
	}

	internal HitResult CheckComboTick()
	{
		HitResult result = HitResult.Ignore;
		// Bounds are strict, and each call advances ComboTime by one step only, so a late call
		// yields one tick per call until it catches up.
		if(Clock<int>.Read(AudioEngine.CurrentTime) > this.ComboTime && Clock<int>.Read(AudioEngine.CurrentTime) < this.EndTime && Clock<int>.Read(AudioEngine.CurrentTime) > this.StartTime)
		{
			this.ComboTime += GameConstants.Points100;
			result = HitResult.ComboAddition;
		}
		return result;
	}

	internal HitResult Press()
	{
		this.Tail.IsPlaying = true;
		HitResult result = HitResult.Ignore;
		if(Math.Abs(this.PressTime - this.StartTime) > BeatmapData.HitWindowMiss)
		{
			result = HitResult.MissBemani;
		}
		return result;
	}

	internal override HitResult Release()
	{
		this.Tail.IsPlaying = false;
		if(this.isHitFinished)
		{
			return this.hitResult;
		}
		this.isHitFinished = true;
		this.hitResult = HitResult.MissBemani;
		int holdStart = 0;
		int holdEnd = 0;
		if(this.WasPressed)
		{
			// A press earlier than the miss window starts the hold at EndTime - 1, leaving about 1
			// ms held. An early press within the window is clamped to StartTime.
			if(this.PressTime < this.StartTime - BeatmapData.HitWindowMiss)
			{
				holdStart = this.EndTime - 1;
			}
			else if(this.PressTime < this.StartTime)
			{
				holdStart = this.StartTime;
			}
			else if(this.PressTime >= this.StartTime && this.PressTime <= this.EndTime)
			{
				holdStart = this.PressTime;
			}
		}
		else
		{
			holdStart = this.EndTime - 1;
		}
		if(this.WasReleased)
		{
			// A release after EndTime is clamped to EndTime. A note never released counts as held
			// to the end.
			if(this.ReleaseTime > this.EndTime)
			{
				holdEnd = this.EndTime;
			}
			else if(this.ReleaseTime <= this.EndTime && this.ReleaseTime >= this.StartTime)
			{
				holdEnd = this.ReleaseTime;
			}
		}
		else
		{
			holdEnd = this.EndTime;
		}
		int duration = this.EndTime - this.StartTime;
		int heldLength = Math.Abs(holdEnd - holdStart);
		int lengthError = Math.Abs(duration - heldLength);
		int pressError = Math.Abs(this.PressTime - this.StartTime);
		// Example: start 1000, end 2000, press 1020, release 1990. Held length is 970, lengthError
		// 30, pressError 20 and ratio 0.97, which meets the top tier.
		float ratio = (float)(holdEnd - holdStart) / (float)(this.EndTime - this.StartTime);
		if(ratio >= 0.85 && lengthError < 80 && pressError < 40)
		{
			// The top grade also needs both the press and the release within the perfect window.
			if(pressError < BeatmapData.HitWindowPerfect && Math.Abs(this.ReleaseTime - this.EndTime) < BeatmapData.HitWindowPerfect)
			{
				this.hitResult = HitResult.BemaniHit300g;
			}
			else
			{
				this.hitResult = HitResult.BemaniHit300;
			}
		}
		else if(ratio >= 0.75 && lengthError < 160 && pressError < 80)
		{
			this.hitResult = HitResult.BemaniHit200;
		}
		else if(ratio >= 0.65 && lengthError < 240 && pressError < 120)
		{
			this.hitResult = HitResult.BemaniHit100;
		}
		else if(ratio >= 0.5 && lengthError < 320 && pressError < 160)
		{
			this.hitResult = HitResult.BemaniHit50;
		}
		// The release sound plays only after a press, but both hold channels are paused in every
		// case.
		if(this.WasPressed)
		{
			this.PlayReleaseSound();
		}
		this.StopHoldSounds();
		return this.hitResult;
	}
}
