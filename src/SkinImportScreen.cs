/*
 * Lists the selected beatmap's .osz and .mp3 files as a grid of preview tiles inside a scrollable
 * track, and lets the user pick one by clicking a tile or through a file dialog. The constructor
 * collects the file list. Each Update then builds at most one tile every 40 ms of game time until
 * the list is empty. A run of numbered files that load as textures becomes one animated tile.
 * Clicking a tile or importing a file fills SelectedFilePath, plus IsMultiFrame, FrameIndex and
 * Delay for an animation, and then RunBenchmark closes the screen.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using osu_common;
using osu_common.Helpers;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using Vector2 = Microsoft.Xna.Framework.Vector2;

#endregion

internal class SkinImportScreen : ScoreListComponent
{
    /// <summary>
    /// These hold the x and y position of the tile being placed, despite their names.
    /// </summary>
    private float state, buttxd;
    private List<string> filesToPlay;
    private int currentPlayDrawable;
    private int startedPlayingWhen;
    internal string SelectedFilePath;
    internal bool IsMultiFrame;
    internal int FrameIndex;
    public double Delay;
    private string beatmaps;
    private readonly ScrollBar playModeSelector = new ScrollBar(new Rectangle(0, 50, 640, 360), new Vector2(640, 480), false);
    private bool isPlaying = true;

    internal SkinImportScreen()
        : base(TextStorage.Ui.MainMenu.Select.Benchmarkin, true)
    {
        // A packaged entry is extracted first, so that the directory scans below have real files
        // to find.
        if (BeatmapLibrary.SelectedBeatmapEntry.IsPackaged)
        {
            BeatmapLibrary.SelectedBeatmapEntry.ExtractAll(BeatmapEntry.ConflictPolicy.OverwriteIfNewer, false);
            this.beatmaps = BeatmapLibrary.SelectedBeatmapEntry.ResourceFolder;
        }
        else
            this.beatmaps = BeatmapLibrary.SelectedBeatmapEntry.Folder;

        filesToPlay = new List<string>();
        TextButton i = new TextButton(TextStorage.Ui.MainMenu.Select.SelectSample,
            new Vector2(40, 440), new Vector2(240, 30), 1f, Color.Gray, delegate (object n, EventArgs o) { RunBenchmark(); });

        entries.AddRange(i.Buttons);
        i = new TextButton(TextStorage.Ui.Select.LoadFile, new Vector2(
            360, 440), new Vector2(240, 30), 1, Color.Orange, delegate (object x, EventArgs e) { SelectFile(); });
        entries.AddRange(i.Buttons);

        // Both scans search subfolders, and every .osz path is queued ahead of every .mp3 path, so
        // tiles appear in that order.
        string[] result = Directory.GetFiles(beatmaps, "*.osz", SearchOption.AllDirectories);

        filesToPlay.AddRange(result);

        string[] soundTestFiles = Directory.GetFiles(beatmaps, "*.mp3", SearchOption.AllDirectories);
        filesToPlay.AddRange(soundTestFiles);
    }

    private void SelectFile()
    {
        OpenFileDialog ofd = new OpenFileDialog
        {
            Filter = "Beatmaps (*.osz/*.osu)|*.osz;*.osu|Sound File (*.mp3)|*.mp3|All Files (*.*)|*.*",
            InitialDirectory = Path.GetFullPath(beatmaps),
            RestoreDirectory = true
        };

        // This is reset before the dialog opens, so a cancelled dialog still leaves IsMultiFrame
        // false.
        IsMultiFrame = false;

        if (DialogResult.OK == ofd.ShowDialog((IWin32Window) GameHost.MainWindow))
        {
            string input = ofd.FileName;

            // A file already under the beatmap folder leaves SelectedFilePath as it was, and
            // nothing is scheduled.
            if (input.StartsWith(beatmaps))
                return;

            string output = beatmaps + @"\" + Path.GetFileName(input);

            // For a name containing "[1]", the loop copies numbered siblings into the folder. It
            // replaces "[1]" with 0.osz, 1.osz and so on, and stops at the first one that does not
            // exist. FrameIndex ends at that count, and IsMultiFrame becomes true once a second
            // file was copied.
            if (input.Contains(@"[1]"))
            {
                for (FrameIndex = 0; ; FrameIndex++)
                {
                    string newFile = input.Replace("[1]", FrameIndex.ToString() + ".osz");
                    if (!File.Exists(newFile))
                        break;

                    try
                    {
                        // The target is deleted before the copy because File.Copy without
                        // overwrite fails on an existing file. Any failure is swallowed, and the
                        // loop moves on.
                        File.Delete(beatmaps + @"\" + Path.GetFileName(newFile));
                        File.Copy(newFile, beatmaps + "/" + Path.GetFileName(newFile));
                    }
                    catch (Exception)
                    {
                    }

                    if (FrameIndex > 0)
                        IsMultiFrame = true;
                }
            }
            else
            {
                try
                {
                    File.Delete(output);
                    File.Copy(input, output);
                }
                catch
                {
                }
            }

            // The copied name is recorded even in the numbered case. RunBenchmark is scheduled
            // rather than called, so the screen closes on a later scheduler pass.
            SelectedFilePath = output;
            GameHost.Scheduler.Add(new VoidDelegate(RunBenchmark));
        }
    }

    /// <summary>
    /// A file was picked (SelectedFilePath, with IsMultiFrame, FrameIndex and Delay for an
    /// animation): the picker closes and whoever opened it reads the choice.
    /// </summary>
    internal void RunBenchmark()
    {
        // With nothing selected, the screen stays open.
        if (string.IsNullOrEmpty(SelectedFilePath))
            return;
        Close();
    }

    internal override void ResetLayer()
    {
        base.ResetLayer();
        playModeSelector.RefreshTrack();
    }

    public override void Update()
    {
        ItemClickState itemState = new ItemClickState();
        itemState.Owner = this;
        // Tiles are built lazily, one per pass, and only once 40 ms have passed since the last
        // one.
        if (isPlaying &&
            GameHost.Time - startedPlayingWhen > 40)
        {
            if (filesToPlay.Count > 0)
            {
                // Tiles fill six 100-pixel columns. For example, the eighth tile (counter 7) goes
                // at column 1, row 1, which is x 180, y 150.
                state = 80 + 100*(currentPlayDrawable%6);
                buttxd = 50 + ((currentPlayDrawable/6)*100);
                currentPlayDrawable++;

                // The label and lookup path are relative to the beatmap folder.
                itemState.FilePath = filesToPlay[0].Replace(beatmaps + @"\", "");

                itemState.Item = null;

                itemState.Duration = 0;

                // This check looks at the character just before a four-character extension, so a
                // name like anim0.osz starts a frame run.
                if (filesToPlay.Count > 1 &&
                    itemState.FilePath[itemState.FilePath.Length - 5] == '0')
                {
                    List<SkinTexture> iterskins = new List<SkinTexture>{};
                    int skinindex = 0;
                    // Frames are loaded by replacing "[0]" with 0.osu, 1.osu and so on. The loop
                    // ends when the path has no "[0]" (the replacement changes nothing) or when a
                    // frame fails to load. Each loaded frame is removed from the queue so it does
                    // not get its own tile.
                    while(true)
                    {
                        string framePath = itemState.FilePath.Replace("[0]", (skinindex++)+".osu");
                        if (framePath == itemState.FilePath)
                            break;

                        SkinTexture skindoll = SkinManager.LoadTexture(framePath, true, true, true, SkinSource.Beatmap);
                        if (skindoll == null)
                            break;

                        filesToPlay.Remove(framePath);

                        iterskins.Add(skindoll);
                    }

                    // A single loaded frame is not animated and falls through to the static tile
                    // below.
                    if (iterskins.Count > 1)
                    {
                        AnimatedSprite newSkinDolls = new AnimatedSprite(iterskins.ToArray(), FieldType.StandardGamefieldScale, Anchor.Centre, RestartTarget.Game, new Vector2(state, buttxd), 0.98F, true, Color.White, null);

                        // The scale fits the larger texture side into 98 pixels.
                        newSkinDolls.scaleValue = 98F / Math.Max(newSkinDolls.textureWidth, newSkinDolls.textureHeight);

                        playModeSelector.Track.AddSprite(newSkinDolls);

                        itemState.Item = newSkinDolls;

                        itemState.FilePath = itemState.FilePath.Replace("[0]", ".osu");

                        // The frame delay spreads twice the current track's length over the
                        // frames. For example, a 3000 ms track with 4 frames gives 1500. With no
                        // track, the delay is 500.
                        itemState.Duration = (int) (AudioEngine.CurrentTrack != null ? AudioEngine.CurrentTrack.TotalLength*2d / iterskins.Count : 500d);

                        newSkinDolls.SetFrameDelay(itemState.Duration);
                    }
                }

                // there aren't multiple skin files 
                if (itemState.Item == null)
                {
                    itemState.Item = new AnimatedSprite2(SkinManager.LoadTexture(itemState.FilePath, true, true, true, SkinSource.Beatmap), FieldType.StandardGamefieldScale, Anchor.Centre, RestartTarget.Game, new Vector2(state, buttxd), 0.98F, true, Color.White);
                    itemState.Item.scaleValue = 98F / Math.Max(itemState.Item.textureWidth,
                        itemState.Item.textureHeight);

                    playModeSelector.Track.AddSprite(itemState.Item);
                }

                // background frame
                AnimatedSprite2 bframe = new AnimatedSprite2(GameHost.WhitePixel, FieldType.StandardGamefieldScale, Anchor.TopLeft, RestartTarget.Game, new Vector2(state - 39, buttxd - 39), 0.9F, true, new Color(15,15,15,255));
                bframe.LoopTransformation = new Transformation(bframe.Colour, new Color(50,50,50,255), 0, 100);
                bframe.Tag = itemState.Item;
                bframe.Completed += itemState.OnItemClicked;
                bframe.hasAnimations = true;
                bframe.isCulledOnScreen = true;
                bframe.isActive = true;
                bframe.Scale = new Vector2(100, 100);

                playModeSelector.Track.AddSprite(bframe);

                TextSprite selectedFileLabel = new TextSprite(itemState.FilePath,
                        8f,
                        new Vector2(state - 39, buttxd - 50), new Vector2(100, 100), 1f, true, Color.White, true);

                selectedFileLabel.TextShadow = false;

                selectedFileLabel.Multiline = false;

                selectedFileLabel.BackgroundShadow = true;

                playModeSelector.Track.AddSprite(selectedFileLabel);

                // The queue head is removed only after its tile is built, so the same file cannot
                // be drawn twice.
                filesToPlay.RemoveAt(0);
            }

            // The content size grows to cover the newest tile, so the scroll bar can reach it.
            playModeSelector.SetContentSize(new Vector2(state + 100, buttxd + 100));

            startedPlayingWhen = GameHost.Time;
            // Once the queue is empty, tile building stops for the life of the screen.
            if (filesToPlay.Count == 0)
                isPlaying = false;
        }

        playModeSelector.Update();

        base.Update();
    }

    protected override void Dispose(bool disposing)
    {
        // The track is disposed before the base class tears down the rest of the screen.
        playModeSelector.Dispose();
        base.Dispose(disposing);
    }

    /// <summary>
    /// This is a per-tile snapshot of the sprite, relative path and frame delay, handed back to the
    /// owner when the tile fires.
    /// </summary>
    private sealed class ItemClickState
    {
        public SkinImportScreen Owner;
        public AnimatedSprite2 Item;
        public string FilePath;
        public int Duration;
        internal void OnItemClicked(object sender, EventArgs e)
        {
            Owner.IsMultiFrame = Item is AnimatedSprite;

            Owner.SelectedFilePath = FilePath;

            if (Owner.IsMultiFrame)
            {
                Owner.Delay = Duration;
                // For an animation, FrameIndex is the frame the sprite is showing at the moment of
                // the click.
                Owner.FrameIndex = ((AnimatedSprite) Item).Iterator;
            }
            Owner.RunBenchmark();
        }
    }
}
