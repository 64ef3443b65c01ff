using System;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu;

internal class KeyPromptScreen : ScoreListComponent
{
	/// <summary>
	/// keyHandler receives the chosen key boxed as sender, with null event args.
	/// </summary>
	internal KeyPromptScreen(EventHandler keyHandler, string title)
		: base("", true)
	{
		this.title = title;
		this.keyHandler = keyHandler;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal override void FadeInEntries()
	{
		// Three lines centred on half the screen width at y 120, 240 and 360, with the title on
		// top.
		base.entries.Add(new TextSprite(this.title, 40f, new Vector2((float)(GameHost.ScaledWidth / 2), 120f), 1f, true, Color.Orange)
		{
			TextBorder = true,
			TextBold = true,
			TextBounds = new Vector2(1024f, 0f),
			TextAlignment = HorizontalAnchor.Centre,
			Anchor = Anchor.Centre
		});
		base.entries.Add(new TextSprite(Module1.sa<string>(2083595561), 40f, new Vector2((float)(GameHost.ScaledWidth / 2), 240f), 1f, true, Color.White)
		{
			TextBorder = true,
			TextBounds = new Vector2(1024f, 0f),
			TextAlignment = HorizontalAnchor.Centre,
			Anchor = Anchor.Centre
		});
		base.entries.Add(new TextSprite(Module1.rw<string>(738490621), 30f, new Vector2((float)(GameHost.ScaledWidth / 2), 360f), 1f, true, Color.LightYellow)
		{
			TextBorder = true,
			TextBounds = new Vector2(1024f, 0f),
			TextAlignment = HorizontalAnchor.Centre,
			Anchor = Anchor.Centre
		});
		base.FadeInEntries();
	}

	protected override void OnStateChanged(bool A_1)
	{
		base.OnStateChanged(A_1);
	}

	/// <summary>
	/// The base gets the key first. If it handles the key, it is reported handled and the binding
	/// stays unchanged. Otherwise the key goes to keyHandler as the sender, and then the prompt closes.
	/// </summary>
	internal override bool OnKeyDown(Keys A_1)
	{
		if (base.OnKeyDown(A_1))
		{
			return true;
		}
		this.keyHandler(A_1, null);
		this.Close();
		return true;
	}

	private EventHandler keyHandler;

	private string title;
}
