/*
 * Builds and animates one row of a song-selection style list: a node stands for a beatmap, a named
 * group, or a directory entry, and may hold child nodes. Each constructor stores its source before
 * calling InitializeSprites, because that method chooses what to draw from which source field is
 * set. The skin textures and the screen-size flag are static and shared by every node. ShowAll and
 * HideAll walk the child tree recursively, and IsAnimating gates SetAnimationState and AnimateOut
 * so each only acts when the other ran last.
 */
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;
using osu_common;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

internal class ScoreNode
{
	internal BeatmapEntry Beatmap;
	internal List<ScoreNode> Children;
	internal int Rank;
	internal bool IsAnimating;
	internal int Position;
	internal bool IsSelected;
	internal ScoreNode Parent;
	public bool IsHidden;
	public bool IsHighlighted;
	/// <summary>
	/// Beatmap nodes fill this in the order title background, subtitle text, artist text, then the
	/// rest; group nodes have only the first two, and directory nodes have none.
	/// </summary>
	internal List<AnimatedSprite2> Sprites;
	internal AnimatedSprite2 TitleSprite;
	internal TextSprite SubtitleText;
	internal DirectoryNode ScoreData;
	internal Color BaseColor;
	internal AnimatedSprite2 ValueSprite;
	public static Color HighlightColor;
	public static Color DefaultColor;
	internal TextSprite ArtistText;
	internal string Name;
	private static SkinTexture backgroundTexture;
	private static SkinTexture starTexture;
	private static bool smallScreen;
	internal AnimatedSprite2 ModeSprite;
	internal bool IsShown = true;

	internal static Color LimeColor = new Color(163, 240, 44, 255);
	internal static Color DarkBlueColor = new Color(35, 50, 143, 255);
	internal static Color CrimsonColor = new Color(Color.Crimson.R, Color.Crimson.G, Color.Crimson.B, 220);
	internal static Color ChocolateColor = new Color(Color.Chocolate.R, Color.Chocolate.G, Color.Chocolate.B, 220);
	internal static Color BlueAccentColor = new Color(0, 91, 194, 220);
	internal static Color LightBlueAccentColor = new Color(68, 156, 255, 220);
	internal static Color WhiteAccentColor = new Color(255, 255, 255, 220);
	internal static Color PinkAccentColor = new Color(241, 139, 159, 230);
	internal static Color SlateBlueColor = new Color(Color.MediumSlateBlue.R, Color.MediumSlateBlue.G, Color.MediumSlateBlue.B, 220);
	/// <summary>
	/// One shared instance loops on every node's title sprite: scale goes from 1 to 1.4 between
	/// times 0 and 200.
	/// </summary>
	private static Transformation PulseTransformation = new Transformation(TransformationType.Scale, 1f, 1.4f, 0, 200);

	internal ScoreNode(string region, int zIndex)
	{
		// Name must be set before InitializeSprites, because the group branch builds its subtitle
		// text from it.
		this.Name = region;
		this.Position = zIndex;
		this.InitializeSprites();
		this.Children = new List<ScoreNode>();
	}

	internal ScoreNode(BeatmapEntry a, int b, ScoreNode e)
	{
		this.Parent = e;
		this.Beatmap = a;
		this.Position = b;
		this.InitializeSprites();
		this.Children = new List<ScoreNode>();
	}

	internal ScoreNode(DirectoryNode a, int b)
	{
		// With ScoreData set first, InitializeSprites returns at once and leaves Sprites empty.
		this.ScoreData = a;
		this.Position = b;
		this.InitializeSprites();
		this.Children = new List<ScoreNode>();
	}

	internal string Title
	{
		get
		{
			return this.Name;
		}
		set
		{
			((AnimatedSprite2)this.Sprites[1]).Text = value;
			this.Name = value;
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal void InitializeSprites()
	{
		// The list is always replaced, even for directory nodes that return right after with no
		// sprites.
		this.Sprites = new List<AnimatedSprite2>();
		if (this.ScoreData != null)
		{
			return;
		}
		// The textures load once and are loaded again only if either one was disposed; smallScreen
		// is re-read only at that point.
		if (ScoreNode.backgroundTexture == null || ScoreNode.backgroundTexture.IsDisposed || ScoreNode.starTexture.IsDisposed)
		{
			ScoreNode.backgroundTexture = SkinManager.LoadTexture(Module1.sa<string>(-1572868691), true, false, true, SkinSource.All);
			ScoreNode.starTexture = SkinManager.LoadTexture(Module1.sa<string>(1739611638), true, false, true, SkinSource.All);
			ScoreNode.smallScreen = GameHost.WindowWidth <= 640;
		}
		if (this.Beatmap != null)
		{
			Color color;
			if (!this.Beatmap.HasSkin)
			{
				color = ScoreNode.SlateBlueColor;
			}
			else
			{
				color = ScoreNode.CrimsonColor;
			}
			string title = this.Beatmap.DisplayTitle;
			// An empty artist string falls back to fixed text so the artist line is never blank.
			string text = (this.Beatmap.Artist.Length > 0) ? this.Beatmap.Artist : Module1.rz<string>(112022131);
			this.TitleSprite = new AnimatedSprite2(ScoreNode.backgroundTexture, FieldType.Standard, Anchor.CentreLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(300f, 0f), BeatmapCollection.CurrentDepth, true, color, this);
			this.Sprites.Add(this.TitleSprite);
			this.BaseColor = color;
			// Text sprites are created one depth step after their background, so they draw at a
			// separate depth from it.
			BeatmapCollection.NextDepth();
			this.SubtitleText = new TextSprite(title, 14f, new Microsoft.Xna.Framework.Vector2(310f, 0f), Microsoft.Xna.Framework.Vector2.Zero, BeatmapCollection.CurrentDepth, true, ScoreNode.DefaultColor, false);
			this.SubtitleText.isInteractive = ScoreNode.smallScreen;
			// Offsets are scaled by WindowRatio and truncated to whole pixels; non-Osu modes get a
			// larger left shift (-50 instead of -20).
			this.SubtitleText.Origin2 = new Microsoft.Xna.Framework.Vector2((float)((int)((this.Beatmap.Mode != PlayModes.Osu ? -50 : -20) * GameHost.WindowRatio)), (float)((int)(39f * GameHost.WindowRatio)));
			this.Sprites.Add(this.SubtitleText);
			this.ArtistText = new TextSprite(text, 14f, new Microsoft.Xna.Framework.Vector2(310f, 0f), Microsoft.Xna.Framework.Vector2.Zero, BeatmapCollection.CurrentDepth, true, ScoreNode.DefaultColor, false);
			this.ArtistText.isInteractive = ScoreNode.smallScreen;
			this.ArtistText.Origin2 = new Microsoft.Xna.Framework.Vector2((float)((int)(-280f * GameHost.WindowRatio)), (float)((int)(10f * GameHost.WindowRatio)));
			this.Sprites.Add(this.ArtistText);
			// Ranking values above 7 get no texture; otherwise the texture name includes the
			// ranking's ToString text.
			this.ValueSprite = new AnimatedSprite2(((int)this.Beatmap.Ranking > 7) ? null : SkinManager.LoadTexture(Module1.sa<string>(757124671) + this.Beatmap.Ranking.ToString() + Module1.rx<string>(-1723339173), true, false, true, SkinSource.All), Microsoft.Xna.Framework.Vector2.Zero, BeatmapCollection.CurrentDepth, true, Color.White);
			this.ValueSprite.Anchor = Anchor.Custom;
			this.ValueSprite.Origin2 = new Microsoft.Xna.Framework.Vector2(-20f, 12f);
			this.Sprites.Add(this.ValueSprite);
			int num = 0;
			// Each loop pass uses up 1.0 of the difficulty: above 0.75 it adds a full star, above
			// 0.25 a half star, and at or below 0.25 nothing, without moving the slot index. For
			// 3.6 that gives three full stars and one half star at x offsets -75, -127, -179 and
			// -231; for 2.2 it gives two full stars only.
			double num2 = (double)this.Beatmap.StarDifficulty;
			while (num2 > 0.0)
			{
				if (num2 > 0.75)
				{
					AnimatedSprite2 star = new AnimatedSprite2(ScoreNode.starTexture, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(300f, 0f), BeatmapCollection.CurrentDepth, true, Color.White, this.Beatmap);
					star.scaleValue = 0.8f;
					star.Lifetime = -20;
					star.Origin2 = new Microsoft.Xna.Framework.Vector2((float)(-75 - num++ * 52), 14f);
					this.Sprites.Add(star);
				}
				else if (num2 > 0.25)
				{
					AnimatedSprite2 halfStar = new AnimatedSprite2(ScoreNode.starTexture, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(300f, 0f), BeatmapCollection.CurrentDepth, true, Color.White, this.Beatmap);
					// The narrower layoutWidth is what makes this sprite a half star; position and
					// scale match a full star.
					halfStar.layoutWidth = 26;
					halfStar.scaleValue = 0.8f;
					halfStar.Lifetime = -20;
					halfStar.Origin2 = new Microsoft.Xna.Framework.Vector2((float)(-75 - num++ * 52), 14f);
					this.Sprites.Add(halfStar);
				}
				num2 -= 1.0;
			}
			if (this.Beatmap.Mode != PlayModes.Osu)
			{
				SkinTexture skinTexture = null;
				// Any mode not listed leaves skinTexture null, and the sprite is still created.
				switch (this.Beatmap.Mode)
				{
					case PlayModes.Taiko:
						skinTexture = SkinManager.LoadTexture(Module1.rx<string>(-708455770));
						break;
					case PlayModes.CatchTheBeat:
						skinTexture = SkinManager.LoadTexture(Module1.rw<string>(2105611791));
						break;
					case PlayModes.OsuMania:
						skinTexture = SkinManager.LoadTexture(Module1.rz<string>(-847885883));
						break;
				}
				this.ModeSprite = new AnimatedSprite2(skinTexture, FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(300f, 0f), BeatmapCollection.CurrentDepth, true, Color.White, this.Beatmap);
				this.ModeSprite.scaleValue = 0.8f;
				this.ModeSprite.Lifetime = -20;
				this.ModeSprite.Origin2 = new Microsoft.Xna.Framework.Vector2(-25f, 50f);
				this.Sprites.Add(this.ModeSprite);
			}
		}
		else
		{
			this.TitleSprite = new AnimatedSprite2(ScoreNode.backgroundTexture, FieldType.Standard, Anchor.CentreLeft, RestartTarget.Game, new Microsoft.Xna.Framework.Vector2(300f, 0f), BeatmapCollection.CurrentDepth, true, ScoreNode.DarkBlueColor, this);
			this.Sprites.Add(this.TitleSprite);
			this.BaseColor = ScoreNode.DarkBlueColor;
			BeatmapCollection.NextDepth();
			// Group headers use a larger 24-point text and no artist line or stars.
			this.SubtitleText = new TextSprite(Module1.ry<string>(2136010013) + this.Name + Module1.sa<string>(-1891262521), 24f, new Microsoft.Xna.Framework.Vector2(300f, 0f), Microsoft.Xna.Framework.Vector2.Zero, BeatmapCollection.CurrentDepth, true, ScoreNode.DefaultColor, false);
			this.SubtitleText.Origin2 = new Microsoft.Xna.Framework.Vector2((float)((int)(-20f * GameHost.WindowRatio)), (float)((int)(24f * GameHost.WindowRatio)));
			this.SubtitleText.isInteractive = ScoreNode.smallScreen;
			this.Sprites.Add(this.SubtitleText);
		}
		this.TitleSprite.hasAnimations = true;
		this.TitleSprite.LoopTransformation = ScoreNode.PulseTransformation;
		this.TitleSprite.sequenceDuration = 9001;
		// Advancing depth here gives the next node built a fresh depth.
		BeatmapCollection.NextDepth();
	}

	internal void SetAnimationState(bool rising)
	{
		// A second call with no AnimateOut in between does nothing.
		if (this.IsAnimating)
		{
			return;
		}
		this.IsAnimating = true;
		if (rising)
		{
			// Rising hides all sprites instantly: pending transformations are dropped and opacity
			// is set to zero.
			this.Sprites.ForEach(delegate(AnimatedSprite2 sprite)
			{
				sprite.transformations.Clear();
				sprite.Opacity = 0f;
			});
			return;
		}
		// The fade-out is skipped when the first sprite is already fully transparent.
		if (this.Sprites[0].Opacity != 0f)
		{
			this.Sprites.ForEach(delegate(AnimatedSprite2 sprite)
			{
				sprite.FadeOut(200);
			});
		}
	}

	internal void AnimateOut()
	{
		// This only acts after SetAnimationState, and it resets the flag so the next
		// SetAnimationState call can run.
		if (!this.IsAnimating)
		{
			return;
		}
		this.IsAnimating = false;
		// Only the first three sprites fade back in over 200; stars, the value sprite and the mode
		// icon stay as they are.
		for (int i = 0; i < 3; i++)
		{
			((AnimatedSprite2)this.Sprites[i]).FadeIn(200);
		}
	}

	internal void ShowAll()
	{
		this.IsShown = true;
		foreach (ScoreNode current in this.Children)
		{
			// Each child is faded out and then handled recursively, so the whole subtree is
			// reached.
			current.SetAnimationState(false);
			current.ShowAll();
		}
	}

	internal void HideAll()
	{
		this.IsShown = false;
		foreach (ScoreNode current in this.Children)
		{
			// Children get AnimateOut, which fades their first sprites back in, before recursing.
			current.AnimateOut();
			current.HideAll();
		}
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	public static void LoadColours()
	{
		// InitializeSprites reads DefaultColor when it builds text sprites, so nodes built before
		// this call keep whatever DefaultColor held at that time.
		ScoreNode.HighlightColor = SkinManager.Colours[Module1.rz<string>(-461089096)];
		ScoreNode.DefaultColor = SkinManager.Colours[Module1.rw<string>(-885214444)];
	}
}
