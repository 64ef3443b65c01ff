using Microsoft.Xna.Framework;
using osu_common;

internal class SkinnedScreen : ClockControl
{
    internal SkinnedScreen(SpriteManager3 spriteManager) : base(spriteManager)
    {
        // Taken out of RangeReferences before disposal, so the list never holds a disposed
        // reference.
        RangeReferences.Remove(osuScaleReference);
        osuScaleReference.Dispose();
        osuGameplaySettingsReference.Dispose();
        osuSkinReference.Dispose();
        osuOnlineSettingsReference.Dispose();

        // About -π/2 radians, a quarter turn for both option references.
        visualOptionsReference.rotation = -1.57079f;
        audioOptionsReference.rotation = -1.57079f;

        visualOptionsReference.scaleValue = 0.7f;
        audioOptionsReference.scaleValue = 0.7f;
        visualOptionsReference.Position = new Vector2(ColumnLayout.ColumnPadding + ColumnLayout.FullWidth + 3, 480f);
        audioOptionsReference.Position = new Vector2(ColumnLayout.ColumnPadding + ColumnLayout.FullWidth + 10, 478f);

        HideToggler = false;
    }

    protected override SkinTexture[] getLoadableSprites(string skinTargetName)
    {
        return SkinManager.LoadAllSources(skinTargetName, SkinSource.Osu | SkinSource.Skin, true);
    }

    protected override SkinTexture getLoadableSprite(string skinTargetName)
    {
        return SkinManager.Load(skinTargetName, SkinSource.Osu | SkinSource.Skin);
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
        // Runs after the base entry logic, so the sort sees the state the base leaves.
        SortByRefresh(200);
    }
}
