/*
 * Turns the base clock control into a rotated, scaled-down bar beside the play column. The
 * constructor drops the host sprite and three references, rotates both sprites by -1.57079 rad (a
 * quarter turn), scales them to 0.7 and places them right of the column. Textures come from the
 * default and skin sources, and entering runs SortByRefresh(200).
 */
using Microsoft.Xna.Framework;
using osu_common;

internal class SkinnedScreen : ClockControl
{
    internal SkinnedScreen(SpriteManager3 spriteManager) : base(spriteManager)
    {
        // Host is removed from RangeReferences before it is disposed, so the list no longer holds
        // the disposed sprite.
        RangeReferences.Remove(Host);
        Host.Dispose();
        osuGameplaySettingsReference.Dispose();
        osuSkinReference.Dispose();
        osuOnlineSettingsReference.Dispose();

        GameContext2.rotation = -1.57079f;
        BarSprite.rotation = -1.57079f;

        GameContext2.scaleValue = 0.7f;
        BarSprite.scaleValue = 0.7f;
        GameContext2.Position = new Vector2(ColumnLayout.ColumnPadding + ColumnLayout.FullWidth + 3, 480f);
        BarSprite.Position = new Vector2(ColumnLayout.ColumnPadding + ColumnLayout.FullWidth + 10, 478f);

        // With HideToggler false, visibility is driven only by OnVisualClick and Hide setting
        // IsShown.
        HideToggler = false;
    }

    protected override SkinTexture[] GetTextureNames(string skinTargetName)
    {
        return SkinManager.LoadAnimation(skinTargetName, SkinSource.Osu | SkinSource.Skin, true);
    }

    protected override SkinTexture GetTextureName(string skinTargetName)
    {
        return SkinManager.LoadTexture(skinTargetName, SkinSource.Osu | SkinSource.Skin);
    }

    internal override void OnVisualClick()
    {
        IsShown = true;
    }

    internal override void Hide()
    {
        IsShown = false;
    }

    internal override void OnEnter()
    {
        base.OnEnter();
        SortByRefresh(200);
    }
}
