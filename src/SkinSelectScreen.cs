using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

/// <summary>
/// The skin choice that the options' skin button opens (GameMode.OptionsSkin): a dialog lists the
/// folders under Skins, the one chosen becomes the configured skin and is read at once (its images
/// and its skin.ini), and the options come back when the dialog closes.
/// </summary>
internal class SkinSelectScreen : DrawableGameComponent
{
    internal SkinSelectScreen(Game game)
        : base(game)
    {
    }

    public override void Initialize()
    {
        ScoreListComponent dialog = new ScoreListComponent(Messages.SkinTitle, false);
        foreach (DirectoryInfo folder in Directory.CreateDirectory(SkinManager.SkinsFolder).GetDirectories())
        {
            string name = folder.Name;
            dialog.AddButton(name, name.Equals(SkinManager.ActiveSkin, StringComparison.OrdinalIgnoreCase) ? Color.YellowGreen : Color.Gray, delegate
            {
                ConfigManager.Skin = name;
                SkinManager.ReloadSkin();
            });
        }
        dialog.Dismissed += delegate { GameHost.ChangeMode(GameMode.Options); };
        GameHost.ShowDialog(dialog);
        base.Initialize();
        GameHost.LoadComplete();
    }
}
