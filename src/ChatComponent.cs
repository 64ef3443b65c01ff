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
	internal static List<ColoredMessage> ChatLines;

	private AnimatedSprite2 HeaderLabel;

	private AnimatedSprite2 LogoSprite;

	private AnimatedSprite2 BackSprite;

	private ToggleButton MainButtons;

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

	internal TextSprite CursorSprite;

	internal SpriteManager3 Highlight;

	internal TextSprite ShadowSprite;

	internal ScrollBar MainPanel;

	public static bool IsActive;

	private AnimatedSprite2 ButtonSprite;

	private AnimatedSprite2 CloseSprite;

	internal AnimatedSprite2 Banner;

	/// <summary>
	/// Readonly, so this can only be set here or in a constructor, and each instance keeps the same
	/// sprite for its whole lifetime.
	/// </summary>
	private readonly TextSprite outline;

	private readonly AnimatedSprite2 shadow;

	private readonly GroupSelector scroller;

	private AnimatedSprite2 DividerSprite;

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

	private PlayerDotOverlay ModeMenuField;

	/// <summary>
	/// Compile-time constant of 160, so it cannot change at run time.
	/// </summary>
	private const int PanelWidth = 160;

	private Overlay Backdrop;

	internal static bool AutoHide;

	private int delay;

	private bool isLoading;

	private static int attempts;

	private osu_common.bReceiveUpdates Receiver;

	internal static string[] BoundKeys;

	private TextBox2 Clock;

	private AnimatedSprite2 Divider;

	/// <summary>
	/// Compile-time constant of 9, the same for every instance.
	/// </summary>
	private const int MaxLines2 = 9;

	private static int LastPage;

	private bool NeedsRefresh;

	private AnimatedSprite2 Glyph;

	private AnimatedSprite2 AlternateGlyph;

	private AnimatedSprite2 Highlighted;

	private AnimatedSprite2 FallbackGlyph;

	/// <summary>
	/// The one chat, set by its constructor; the static members reach its sprites through it.
	/// </summary>
	internal static ChatComponent Instance;

	/// <summary>
	/// When the user list was last laid out; 0 lays it out on the next update.
	/// </summary>
	private static int AppState;

	private bool TooltipsEnabled;

	/// <summary>
	/// The sprites that slide up into view when the chat opens and down out of it when it closes.
	/// </summary>
	private readonly List<AnimatedSprite2> SlidingSprites = new List<AnimatedSprite2>();

	private readonly MouseEventSource MouseInput = new MouseEventSource();

	/// <summary>
	/// Set once the channel saved as the last one has been focused again.
	/// </summary>
	private static bool LastChannelRestored;

	private bool SkipLayout;

	/// <summary>
	/// Every link and channel label made for the chat lines.
	/// </summary>
	private static readonly List<AnimatedSprite2> AllLinkLabels = new List<AnimatedSprite2>();

	private const string ProtocolTag = "http://";

	private const string SecureProtocolTag = "https://";

	/// <summary>
	/// Put in front of a link that names no protocol.
	/// </summary>
	private const string DefaultProtocolTag = "http://";
}
