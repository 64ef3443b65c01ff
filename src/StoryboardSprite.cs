/*
 * Models a single storyboard sprite whose texture is loaded only on the first TryLoad call. The
 * path-based constructors build a new AnimatedSprite2 container and add a skin reference for the
 * file. That reference is released when the container's LoadStateChanged event fires with a false
 * sender. The other constructor wraps an existing container and is what Clone uses.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;
using osu.GameplayElements.Events;
using osu.Graphics.Sprites;
using System;
using System.IO;
using System.Runtime.CompilerServices;

internal class StoryboardSprite : StoryboardObject {
    internal StoryboardSprite(AnimatedSprite2 sprite, string path, int startTime, int endTime) {
        Container = sprite;
        clonedStartTime = 0;
        clonedStartTime = startTime;
        clonedEndTime = endTime;
        StartTime = startTime;
        EndTime = endTime;
        Kind = ElementKind.Sprite;
        // Every occurrence of the selected beatmap's folder joined with a fixed string is removed
        // from the path, and a path without it is stored unchanged.
        FilePath = path.Replace(BeatmapLibrary.SelectedBeatmapEntry.Folder + Module1.rx<string>(278622316), "");
    }

    internal StoryboardSprite(string path, Vector2 position, Anchor origin, StoryLayer layer) : this(path, position, origin, layer, false) { }

    internal StoryboardSprite(string path, Vector2 position, Anchor origin, StoryLayer layer, bool fromSkin) {
        this.position = position;
        this.origin = origin;
        this.fromSkin = fromSkin;
        Layer = layer;
        Kind = ElementKind.Sprite;
        // Depth comes only from the layer, so all sprites on one layer share the same depth value.
        depth = StoryboardController.ComputeLayerDepth(Layer);
        FilePath = path;
        // This reference is counted per path, and the handler below releases it when the container
        // unloads.
        SkinManager.AddReference(path);
        Container = new AnimatedSprite2((SkinTexture) null, FieldType.Gamefield640x480,
        origin, RestartTarget.Audio, position, depth, false, Color.White);
        Container.LoadStateChanged += (object s, EventArgs u) => {
            // The load state arrives as a boxed bool in the sender slot, and any other sender type
            // makes this cast throw.
            bool x = (bool) s;
            if (!x) {
                SkinManager.RemoveReference(FilePath);
            }
        };
    }

    /// <summary>
    /// The element's commands as the storyboard gave them.
    /// </summary>
    internal System.Collections.Generic.List<Transformation> Transformations = new System.Collections.Generic.List<Transformation>();

    internal override void SetStartTime(int tm) {
        StartTime = tm;
    }

    internal override void SetEndTime(int tm) {
        EndTime = tm;
    }

    internal override bool TryLoad() {
        // HasStarted makes loading happen once: every later call returns false without touching
        // the texture.
        if (HasStarted) {
            return false;
        }
        HasStarted = true;
        if (fromSkin) {
            // Skin lookup tries the name without its extension first and falls back to the full
            // path only when that returns null.
            Container.Texture =
            SkinManager.LoadTexture(Path.GetFileNameWithoutExtension(FilePath), true, false, true, (SkinSource) 7) ??
            SkinManager.LoadTexture(FilePath, true, false, true, (SkinSource) 7);
        } else {
            Container.Texture =
            SkinManager.LoadTexture(FilePath, (SkinSource) 4);
        }
        return true;
    }

    internal override StoryboardObject Clone() {
        AnimatedSprite2 a = Container.Clone();
        StoryboardSprite b = new StoryboardSprite(a, FilePath, StartTime, EndTime);
        // Both sprites hold the same list, so adding a command to either one changes the other.
        b.Transformations = Transformations;
        b.Kind = Kind;
        b.Layer = Layer;
        b.Persistent = Persistent;
        b.EventsByTrigger = EventsByTrigger;
        b.fromSkin = fromSkin;
        return b;
    }

    private readonly Vector2 position;

    private readonly Anchor origin;

    private bool fromSkin;

    private int clonedEndTime;

    private int clonedStartTime;

    private float depth;
}
