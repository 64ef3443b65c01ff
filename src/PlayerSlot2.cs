/*
 * Builds a score entry for one player slot whose name comes from a user panel, and stores the
 * slot's team and match scoring on it. The constructor moves the inherited sprites first (the
 * first sprite's origin 80 to the left, every other sprite 32.4 to the right). Only then does it
 * append a label and an avatar backdrop, so those two are not moved, and both start fully
 * transparent.
 */
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu.Graphics.Sprites;
using osu_common;

internal class PlayerSlot2 : ScoreEntry
{
	private readonly UserPanel userPanel;

	internal AvatarSprite Backdrop;

	internal AnimatedSprite2 Label;

	[MethodImpl(MethodImplOptions.NoInlining)]

	internal PlayerSlot2(int a, UserPanel b,MatchScoringTypes e,PlayModes h,SlotTeams k):base(a,b.Username,h)
	{
		this.Team = k;

		this.userPanel = b;
		this.MatchScoring = e;

		for(int i=0; i<this.Sprites.Count; i++)
		{
			AnimatedSprite2 sprite=this.Sprites[i];
			if(i == 0)
			{
				sprite.Origin2-=new Vector2(80f, 0f);
			}
			else
			{
				sprite.Position += new Vector2(32.4f, 0);
			}
		}
		Backdrop=new AvatarSprite(null, null, 0, this.Position+new Vector2(16.8f, 12.51f), 0.920001f);
		b.ApplyAvatar(this.Backdrop, 51f);
		this.Backdrop.Opacity = 0f;
		this.Label=new AnimatedSprite2(SkinManager.LoadTexture(Module1.sa<string>(-2067716686), true, false, true, SkinSource.All), FieldType.Standard, Anchor.TopLeft, RestartTarget.Game, this.Position+new Vector2(69f, 9f), 0.93f, true, Color.White);
		this.Label.Opacity = 0f;
		this.Label.isClipped = true;
		this.Sprites.Add(this.Label);
		this.Sprites.Add(Backdrop);
	}
}
