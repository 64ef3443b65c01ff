/*
 * Shows a prompt whose only entry is a skin-loaded animated sprite at the game's horizontal
 * offset, scaled to 1.3, added before the base fade-in runs.
 */
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using osu;
using osu_common;

internal class LoadingScreen : ScoreListComponent
{
	internal LoadingScreen()
		: base("", true)
	{
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal override void FadeInEntries()
	{
		base.entries.Add(new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(1116650460), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, new Vector2((float)GameHost.OffsetX, 0f), 0.95f, true, Color.White)
		{
			scaleValue = 1.3f
		});
		base.FadeInEntries();
	}

	protected override void OnStateChanged(bool A_1)
	{
		base.OnStateChanged(A_1);
	}

	internal override bool OnKeyDown(Keys A_1)
	{
		// Any key closes the screen and counts as handled, without being offered to the base
		// first.
		this.Close();
		return true;
	}
}
