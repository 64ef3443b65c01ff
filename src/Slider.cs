/*
 * Shows a horizontal value slider built from a track sprite and a knob sprite. The mouse or the
 * Left and Right keys move its value between minValue and maxValue. The constructor attaches
 * handlers to static InputManager and KeyboardHandler events, and only Dispose detaches them. A
 * press on the hit area starts tracking, mouse moves while the left button is down update the
 * value, and release ends tracking. Every change from input goes through SetValue, which moves the
 * knob and raises ValueChanged.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu;
using osu.Graphics.Sprites;

internal partial class Slider : IDisposable {
  private readonly double initialValue;

  internal double sliderLength;

  internal bool isTracking;

  internal double currentValue;

  private int width;

  internal Color tint;

  internal double maxValue;

  internal double minValue;

  internal AnimatedSprite2 knobSprite;

  internal bool keyboardEnabled;

  internal AnimatedSprite2 trackSprite;

  private bool mouseHandled;

  private Vector2 TrackPosition {
    get {
      return trackSprite.Position;
    }
  }

  internal bool CanInteract {
    get {
      if (!isTracking) {
        return HitArea.Contains(InputManager.MousePosition);
      }
      return true;
    }
  }

  internal bool IsEnabled {
    get {
      // The knob's isFinishedFlag must also be set, so this can read false while enabled is true.
      return enabled && knobSprite.isFinishedFlag;
    }
    set {
      // Returning early on an unchanged value keeps repeated sets from restarting the fades.
      if (enabled == value) {
        return;
      }
      enabled = value;
      if (enabled) {
        knobSprite.FadeIn(100);
        trackSprite.FadeIn(100);
        return;
      }
      knobSprite.FadeOut(100);
      trackSprite.FadeOut(100);
    }
  }

  internal event EventHandler ValueChanged;

  private bool enabled = true;

  internal bool applyPadding = true;

  internal System.Collections.Generic.List<AnimatedSprite2> sprites = new System.Collections.Generic.List<AnimatedSprite2>();

  [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
  internal Slider(SpriteManager3 spriteManager, double min, double max, double value, Vector2 position, int length) : base() {
    minValue = min;
    maxValue = max;
    // Only initialValue is clamped; currentValue takes the argument as given.
    initialValue = Math.Max(min, Math.Min(max, value));
    currentValue = value;
    width = length;
    tint = Color.White;
    InputManager.MouseMoved += new EventHandler(OnMouseMove);
    InputManager.OnClick += new EventHandler(OnMouseDown);
    InputManager.OnClickUp += new EventHandler(OnMouseUp);
    KeyboardHandler.OnKeyPressed += new KeyboardHandler.KeyPressHandler(OnKeyPressed);
    trackSprite = new AnimatedSprite2(GameHost.WhitePixel, position, 0.9f, true, tint);
    trackSprite.isCulledOnScreen = true;
    trackSprite.isInteractive = true;
    trackSprite.Scale = new Vector2(length * 1.6f, 1f);
    // KnobPosition reads trackSprite.Position, so the track must be created before this line.
    knobSprite = new AnimatedSprite2(SkinManager.LoadTexture(default(string)), FieldType.Standard, Anchor.Centre, RestartTarget.Game, KnobPosition, 1f, true, Color.White, null);
    knobSprite.Opacity = 0.7f;
    knobSprite.LoopTransformation = new Transformation(TransformationType.Fade, 0.7f, 1f, 0, 50);
    knobSprite.hasAnimations = true;
    sprites.Add(trackSprite);
    sprites.Add(knobSprite);
    // A null manager is allowed; both sprites are still kept in the sprites list.
    if (spriteManager != null) {
      spriteManager.AddSprite(trackSprite);
      spriteManager.AddSprite(knobSprite);
    }
  }

  private void OnMouseUp(object sender, EventArgs e) {
    isTracking = false;
    mouseHandled = false;
  }

  private void OnMouseDown(object sender, EventArgs e) {
    // mouseHandled stays set until OnClickUp, so later clicks before a release cannot start
    // tracking.
    if (!mouseHandled && CanInteract && !isTracking && Microsoft.Xna.Framework.Game.IsActive && IsEnabled) {
      isTracking = true;
    }
    mouseHandled = true;
    // A press that starts tracking at once jumps the value to the cursor.
    if (isTracking) {
      UpdateFromMouse();
    }
  }

  private void UpdateFromMouse() {
    if (IsEnabled) {
      // Maps the cursor's offset from the track's left screen edge onto the range, then clamps it.
      // With min 0, max 100 and a hit width of 200, a cursor 50 pixels in gives 0 + 50 / 200 × 100
      // = 25.
      SetValue(Math.Min(maxValue, Math.Max(minValue, minValue + (double)(InputManager.CursorPosition.X - (TrackPosition.X * GameHost.WindowRatio + (applyPadding ? GameHost.OffsetX : 0))) / (double)HitArea.Width * (maxValue - minValue))));
    }
  }

  private Rectangle HitArea {
    get {
      // The box spans 10 units above and below the track's Y position. OffsetY is always added,
      // while OffsetX is added only with applyPadding, which matches UpdateFromMouse.
      return new Rectangle((int)(TrackPosition.X * GameHost.WindowRatio + (applyPadding ? GameHost.OffsetX : 0)), (int)((TrackPosition.Y - 10f) * GameHost.WindowRatio + GameHost.OffsetY), (int)(GameHost.WindowRatio * width), (int)(GameHost.WindowRatio * 20f));
    }
  }

  private Vector2 KnobPosition {
    get {
      // With width 200 and value 25 in the range 0 to 100, the knob sits 200 × 0.25 = 50 units
      // right of the track.
      return TrackPosition + new Vector2((float)width, 0f) * (float)((currentValue - minValue) / (maxValue - minValue));
    }
  }

  private void OnKeyPressed(object sender, Keys key, bool repeat) {
    if (!keyboardEnabled || !CanInteract) {
      return;
    }
    if (key == Keys.Left) {
      // Each key press steps by exactly 1 whatever the range, and the result is clamped to the
      // ends.
      SetValue(Math.Min(maxValue, Math.Max(minValue, (double)(currentValue - 1))));
    }
    if (key == Keys.Right) {
      SetValue(Math.Min(maxValue, Math.Max(minValue, (double)(currentValue + 1))));
    }
  }

  private void OnMouseMove(object sender, EventArgs e) {
    if (InputManager.LeftButtonDown && CanInteract) {
      UpdateFromMouse();
    }
  }

  public void Dispose() {
    // The delegates built here compare equal to the ones added in the constructor, so each handler
    // is removed.
    StopTracking();
    InputManager.OnClick -= new EventHandler(OnMouseDown);
    InputManager.OnClickUp -= new EventHandler(OnMouseUp);
    InputManager.MouseMoved -= new EventHandler(OnMouseMove);
    KeyboardHandler.OnKeyPressed -= new KeyboardHandler.KeyPressHandler(OnKeyPressed);
  }

  internal void StopTracking() {
    isTracking = false;
  }

  /// <summary>
  /// Sets the range and the value in it, without raising ValueChanged.
  /// </summary>
  internal void SetRange(double min, double max, double value) {
    // No clamping is done and ValueChanged is not raised.
    minValue = min;
    maxValue = max;
    currentValue = value;
    knobSprite.Position = KnobPosition;
  }

  /// <summary>
  /// Moves the knob to the value and raises ValueChanged when it differs from the current one.
  /// </summary>
  internal void SetValue(double value) {
    // Exact equality means setting the same value again raises no event.
    if (value == currentValue) {
      return;
    }
    currentValue = value;
    knobSprite.Position = KnobPosition;
    if (ValueChanged != null) {
      ValueChanged(this, EventArgs.Empty);
    }
  }
}
