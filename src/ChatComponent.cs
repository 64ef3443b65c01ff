using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using osu.GameplayElements;
using osu.GameplayElements.Scoring;
using osu.GameplayElements.Tags;
using osu.Graphics.Notifications;
using osu.Graphics.Sprites;
using osu.Helpers;
using osu.Online;
using osu.Online.Drawable;
using System;
using System.Collections.Generic;
using Vector2 = Microsoft.Xna.Framework.Vector2;

internal partial class ChatComponent : GameComponent
{
	/// <summary>
	/// Static, so one open channel is shared by every ChatComponent instance rather than held per
	/// instance.
	/// </summary>
	internal static ChatChannel CurrentChannel;

	/// <summary>
	/// No initializer, so this list is null until some code assigns it, and must not be read before
	/// that.
	/// </summary>
	internal static List<ColoredMessage> ChatMessages;

	private static AnimatedSprite2 HeaderLabel;

	private static AnimatedSprite2 LogoSprite;

	private static AnimatedSprite2 BackSprite;

	private static ToggleButton MainButtons;

	internal static PagedItemGrid ChannelDirectory;

	internal static ToggleButton OverlayButtons;

	private static UserInfoField Stage;

	private static int ScrollOffset;

	private static int ElapsedMs;

	private static int PendingAlertStart;

	private static int SelectedIndex;

	internal static string StatusText;

	internal static bool IsLoaded;

	internal static bool InMultiplayerRoom;

	internal static bool IsFinished;

	private static ColoredMessage LastMessage;

	private static string HoverText;

	private static ColoredMessage SelectedBeatmap;

	private static TextSprite[] MessageLabels;

	private static TextSprite[] Fragments;

	private static Color[] LabelColors;

	private static bool IsDragging;

	private static string Title;

	public static bool IsEnabled;

	public static bool IsHovered;

	internal static TextSprite CursorSprite;

	internal static SpriteManager3 Highlight;

	internal static TextSprite ShadowSprite;

	internal static ScrollBar MainPanel;

	public static bool IsActive;

	private static AnimatedSprite2 ButtonSprite;

	private static AnimatedSprite2 CloseSprite;

	internal static AnimatedSprite2 Banner;

	/// <summary>
	/// Readonly, so this can only be set here or in a constructor, and each instance keeps the same
	/// sprite for its whole lifetime.
	/// </summary>
	private readonly TextSprite outline;

	private readonly AnimatedSprite2 shadow;

	private readonly GroupSelector scroller;

	private static AnimatedSprite2 DividerSprite;

	private bool AwaitingRelease;

	private bool isDirty;

	private static AnimatedSprite2 Glow;

	private Vector2 offset;

	private static Vector2 Origin;

	private Vector2 Size;

	private string label;

	private int column;

	private int row;

	private Comparison<UserPanel> SortComparer;

	private int width;

	private int height;

	/// <summary>
	/// Static, unlike width and height, so this one counter is shared by all instances.
	/// </summary>
	private static int frame;

	private readonly ToggleButton Tooltips;

	private static bool PanelVisible;

	private static PlayerDotOverlay ModeMenuField;

	/// <summary>
	/// Compile-time constant of 160, so it cannot change at run time.
	/// </summary>
	private const int PanelWidth = 160;

	private static Overlay Backdrop;

	internal static bool AutoHide;

	private int delay;

	private bool isLoading;

	private static int attempts;

	private osu_common.bReceiveUpdates Receiver;

	internal static string[] BoundKeys;

	private TextBox2 Clock;

	private static AnimatedSprite2 Divider;

	/// <summary>
	/// Compile-time constant of 9, the same for every instance.
	/// </summary>
	private const int MaxLines2 = 9;

	private static int LastPage;

	private bool needsRefresh;

	private static AnimatedSprite2 Glyph;

	private static AnimatedSprite2 AltGlyph;

	private static AnimatedSprite2 Highlighted;

	private static AnimatedSprite2 FallbackGlyph;
}
