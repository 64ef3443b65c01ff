using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.GameplayElements.HitObjects;
using osu_common;

/// <summary>
/// A note of the key mode: a head in one column, judged by the column's key. HoldNote adds the
/// body and tail of a long note.
/// </summary>
internal class ManiaHitObject : HitObject
{
    internal int Column;

    internal NoteType NoteType;

    /// <summary>
    /// When the column's key went down on this note, and whether it did.
    /// </summary>
    internal int PressTime;

    internal bool WasPressed;

    /// <summary>
    /// When the column's key came up on this note, and whether it did.
    /// </summary>
    internal int ReleaseTime;

    internal bool WasReleased;

    internal HitResult hitResult;

    /// <summary>
    /// The number of notes generated together with this one; the hit sound volume is shared
    /// among them.
    /// </summary>
    internal int VolumeDivisor = 1;

    /// <summary>
    /// Left-right balance of the note's sounds, from -1 to 1.
    /// </summary>
    internal float Balance;

    /// <summary>
    /// The note's sprites are still on the playfield.
    /// </summary>
    internal bool dii = true;

    internal ManiaHitObject(int column, int startTime, HitObjectSoundType soundType)
    {
        StartTime = startTime;
        EndTime = startTime;
        SoundType = soundType;
        Type = HitObjectType.Normal;
        NoteType = NoteType.Normal;
        Column = column;
        Position = new Vector2(ColumnLayout.ColumnPositions[column], 0);
        AnimatedSprite2 head = new AnimatedSprite2(SkinManager.LoadTexture(ColumnLayout.ColumnSpriteNames[column] + Module1.ReadString<string>(1561463953), SkinSource.Osu | SkinSource.Skin), FieldType.Standard, Anchor.BottomLeft, RestartTarget.Audio, Position, 0.81f, false, Color.White);
        head.isCulledOnScreen = true;
        SpriteCollection.Add(head);
        Balance = ColumnLayout.ColumnCount > 1 ? (float)column / (ColumnLayout.ColumnCount - 1) * 2f - 1f : 0f;
    }

    /// <summary>
    /// Moves the note to another column.
    /// </summary>
    internal void dij(int column)
    {
        Column = column;
        Position.X = ColumnLayout.ColumnPositions[column];
        foreach (AnimatedSprite2 sprite in SpriteCollection)
            sprite.Position.X = Position.X;
        UpdateDimensions(column);
    }

    /// <summary>
    /// Sizes the note's sprites to the column's width.
    /// </summary>
    internal virtual void UpdateDimensions(int column)
    {
        if (SpriteCollection.Count > 0)
            SpriteCollection[0].Scale = new Vector2(ColumnLayout.ColumnScales[column], ColumnLayout.MinColumnWidth);
    }

    protected override float StereoPan
    {
        get { return Balance; }
    }

    internal virtual void StartHoldSounds()
    {
    }

    internal virtual void StopHoldSounds()
    {
    }

    internal virtual void PlayReleaseSound()
    {
    }

    /// <summary>
    /// Judges the key coming up on the note; a plain note has nothing to judge then.
    /// </summary>
    internal virtual HitResult Release()
    {
        return HitResult.Ignore;
    }

    /// <summary>
    /// Judges the key press against the note's time with the key mode's windows; a long note is
    /// judged by its release.
    /// </summary>
    internal override HitResult Judge()
    {
        if (NoteType == NoteType.Long)
            return Release();
        if (isHitFinished)
            return HitResult.Ignore;
        isHitFinished = true;
        if (!WasPressed)
            return hitResult = HitResult.MissBemani;
        int error = Math.Abs(PressTime - StartTime);
        if (error < BeatmapData.HitWindowPerfect)
            hitResult = HitResult.BemaniHit300g;
        else if (error < BeatmapData.HitWindow300)
            hitResult = HitResult.BemaniHit300;
        else if (error < BeatmapData.HitWindow100)
            hitResult = HitResult.BemaniHit200;
        else if (error < BeatmapData.HitWindow50)
            hitResult = HitResult.BemaniHit100;
        else if (error < BeatmapData.HitWindowMiss)
            hitResult = HitResult.BemaniHit50;
        else
            hitResult = HitResult.MissBemani;
        if (hitResult > HitResult.Ignore)
            PlayHitSound();
        return hitResult;
    }

    internal override void ResetState()
    {
        base.ResetState();
        WasPressed = false;
        WasReleased = false;
        PressTime = 0;
        ReleaseTime = 0;
        hitResult = HitResult.Ignore;
    }
}
