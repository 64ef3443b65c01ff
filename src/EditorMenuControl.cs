/*
 * Hosts the beatmap editor's menu bar as a WinForms UserControl and routes each menu click to a
 * bound BeatmapEditorHost, to its Selection or ObjectToolPanel, or to GameHost and
 * BeatmapLibrary.SelectedBeatmapEntry. State flows the other way through the Set*Checks,
 * SetEditorMode and UpdateMenuState methods, which the host calls to make check marks and enabled
 * flags match its current state. BindController must run before any menu is used, because almost
 * every handler dereferences the editor field. Timing actions either run at once or are queued on
 * GameHost.Scheduler, and the destructive ones first ask for confirmation through a message box.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using osu_common.Helpers;

internal class EditorMenuControl : UserControl
{
	/// <summary>
	/// Null until BindController stores the host, and set back to null by UnbindController and
	/// Dispose; click handlers dereference it without a check.
	/// </summary>
	private BeatmapEditorHost editor;

	private System.ComponentModel.IContainer components;


	private MenuStrip menuStrip;

	private ToolStripMenuItem fileMenu;

	private ToolStripMenuItem editMenu;

	private ToolStripMenuItem viewMenu;

	private ToolStripMenuItem composeMenu;

	private ToolStripMenuItem helpMenu;


	private ToolStripMenuItem confirmSaveItem;

	private ToolStripMenuItem saveAllItem;

	private ToolStripMenuItem resetItem;

	private ToolStripMenuItem exitItem;

	private ToolStripMenuItem deleteItem;

	private ToolStripMenuItem copyItem;

	private ToolStripMenuItem pasteItem;

	private ToolStripMenuItem deselectItem;

	private ToolStripMenuItem cloneItem;

	private ToolStripSeparator editSeparator2;

	private ToolStripMenuItem duplicateItem;

	private ToolStripSeparator editSeparator5;

	private ToolStripMenuItem helpItem;

	private ToolStripMenuItem composeModeItem;

	private ToolStripMenuItem designModeItem;

	private ToolStripMenuItem timingModeItem;

	private ToolStripMenuItem volumeMenu;

	private ToolStripMenuItem volume25Item;

	private ToolStripMenuItem volume50Item;

	private ToolStripMenuItem volume75Item;

	private ToolStripMenuItem volume100Item;

	private ToolStripMenuItem flipHorizontalItem;

	private ToolStripMenuItem flipVerticalItem;

	private ToolStripSeparator editSeparator3;

	private ToolStripMenuItem nudgeLeftItem;

	private ToolStripMenuItem nudgeRightItem;

	private ToolStripMenuItem gridSizeMenu;

	private ToolStripMenuItem gridLargeItem;

	private ToolStripMenuItem gridMediumItem;

	private ToolStripMenuItem gridSmallItem;

	private ToolStripMenuItem gridTinyItem;

	private ToolStripSeparator composeSeparator1;

	private ToolStripMenuItem gridSnapItem;

	private ToolStripMenuItem timingMenu;

	private ToolStripMenuItem bpmItem;

	private ToolStripMenuItem divisorMenu;

	private ToolStripMenuItem divisor1Item;

	private ToolStripMenuItem divisor2Item;

	private ToolStripMenuItem divisor4Item;

	private ToolStripMenuItem divisor8Item;

	private ToolStripMenuItem divisor3Item;

	private ToolStripSeparator timingSeparator1;

	private ToolStripMenuItem addInheritedPointItem;

	private ToolStripMenuItem applyTimingItem;

	private ToolStripMenuItem refreshTimingItem;

	private ToolStripSeparator timingSeparator3;

	private ToolStripMenuItem removeTimingItem;

	private ToolStripMenuItem rebuildTimingItem;

	private ToolStripSeparator timingSeparator2;

	private ToolStripMenuItem reverseItem;

	private ToolStripMenuItem showInfoItem;

	private ToolStripMenuItem sortItem;

	private ToolStripMenuItem exportItem;

	private ToolStripMenuItem divisor6Item;

	private ToolStripMenuItem rotateClockwiseItem;

	private ToolStripMenuItem rotateItem;

	/// <summary>
	/// undoItem and redoItem are the only internal fields, so other code can reach them directly;
	/// InitializeComponent creates both disabled.
	/// </summary>
	internal ToolStripMenuItem undoItem;

	internal ToolStripMenuItem redoItem;

	private ToolStripSeparator editSeparator1;

	private ToolStripMenuItem clearTimingItem;

	private ToolStripSeparator timingSeparator4;

	private ToolStripMenuItem setPreviewPointItem;

	private ToolStripMenuItem resetTimingItem;

	private ToolStripMenuItem timingOptionItem;

	private ToolStripMenuItem openEditorItem;

	private ToolStripMenuItem timeSignatureMenu;

	private ToolStripMenuItem quadrupleItem;

	private ToolStripMenuItem tripleItem;


	private ToolStripMenuItem playbackItem;

	private ToolStripMenuItem closeItem;

	private ToolStripSeparator fileSeparator2;

	private ToolStripSeparator fileSeparator5;

	private ToolStripMenuItem settingsLinkItem;

	private ToolStripMenuItem webMenu;

	private ToolStripMenuItem favouriteItem;

	private ToolStripMenuItem rankingItem;

	private ToolStripMenuItem beatmapIdItem;

	private ToolStripMenuItem openFolderItem;

	private ToolStripSeparator fileSeparator4;

	private ToolStripMenuItem openFileItem;

	private ToolStripMenuItem clearSlidersItem;

	private ToolStripMenuItem transformItem;

	private ToolStripMenuItem addTimingPointItem;

	private ToolStripMenuItem toolPanelItem;

	private ToolStripSeparator editSeparator4;

	private ToolStripMenuItem selectAllObjectsItem;

	private ToolStripMenuItem testModeItem;

	private ToolStripSeparator fileSeparator1;

	private ToolStripMenuItem saveItem;

	private ToolStripMenuItem resolutionMenu;

	private ToolStripMenuItem designMenu;

	private ToolStripMenuItem infoDialogItem;

	private ToolStripSeparator viewSeparator2;

	private ToolStripSeparator viewSeparator1;

	private ToolStripMenuItem extractItem;

	private ToolStripSeparator fileSeparator3;

	private ToolStripMenuItem resetHitObjectsItem;

	private ToolStripMenuItem resetBreaksItem;

	private ToolStripMenuItem editToolItem;

	private ToolStripMenuItem openTitleFileItem;

	private ToolStripMenuItem optionToggleItem;

	private ToolStripMenuItem composeToolItem;

	private ToolStripMenuItem gamepadItem;

	private ToolStripMenuItem lockItem;
	internal EditorMenuControl()
	{
		this.InitializeComponent();
		// At this point resolutionMenu is still empty and editor is still null, because
		// InitializeComponent adds no resolution items and BindController has not run, so the loop
		// and the editor callback both do nothing.
		this.RefreshResolutionChecks();
		this.AddResolutionItems();
	}

	internal void UpdateMenuState()
	{
		// The three web items need a nonzero BeatmapId; with an id of 0, every item in the web
		// menu is disabled.
		beatmapIdItem.Enabled = BeatmapLibrary.SelectedBeatmapEntry.BeatmapId != 0;
		favouriteItem.Enabled = BeatmapLibrary.SelectedBeatmapEntry.BeatmapId != 0;
		rankingItem.Enabled = BeatmapLibrary.SelectedBeatmapEntry.BeatmapId != 0;
		exportItem.Enabled = !BeatmapLibrary.SelectedBeatmapEntry.IsPackaged;
		// Mirrors OnOpenFolderClick: an unpackaged entry opens Folder, and a packaged one opens
		// ResourceFolder, so the item is enabled only when the chosen path can exist.
		openFolderItem.Enabled = !BeatmapLibrary.SelectedBeatmapEntry.IsPackaged || BeatmapLibrary.SelectedBeatmapEntry.ResourceFolder != null;
		openEditorItem.Enabled = !BeatmapLibrary.SelectedBeatmapEntry.IsPackaged;
		extractItem.Enabled = BeatmapLibrary.SelectedBeatmapEntry.IsPackaged;
		// Uses the same FileExists test as the guard in OnOpenTitleFileClick, so a disabled item
		// and an early return agree.
		openTitleFileItem.Enabled = BeatmapLibrary.SelectedBeatmapEntry.FileExists(BeatmapLibrary.SelectedBeatmapEntry.TitleFolder);
		optionToggleItem.Checked = ConfigManager.hch;
		UpdateAdditionalItems();
		// Skips the grid snap check while HitSoundEnabled is null, leaving its previous Checked
		// state unchanged.
		if (ComposeScreen.HitSoundEnabled != null)
		{
			gridSnapItem.Checked = ComposeScreen.HitSoundEnabled[HitObjectFlags2.GridSnap];
		}
	}

	/// <summary>
	/// ModalOpen stays true for as long as the menu bar is active, and OnMenuDeactivate clears it.
	/// The lock check is reread from editor.isLocked each time the menu opens.
	/// </summary>
	private void OnMenuActivate(object sender, EventArgs e)
	{
		GameHost.ModalOpen = true;
		lockItem.Checked = editor.isLocked;
	}

	private void OnMenuDeactivate(object sender, EventArgs e)
	{
		GameHost.ModalOpen = false;
	}

	/// <summary>
	/// Each item is checked only for its own mode, so an EditorMode outside these three leaves all
	/// three items unchecked.
	/// </summary>
	internal void SetEditorMode(EditorMode mode)
	{
		composeModeItem.Checked = mode == EditorMode.Compose;
		designModeItem.Checked = mode == EditorMode.Design;
		timingModeItem.Checked = mode == EditorMode.Timing;
	}

	/// <summary>
	/// Only the exact values 25, 50, 75 and 100 check an item. For example, SetVolumeChecks(30)
	/// clears all four items.
	/// </summary>
	internal void SetVolumeChecks(int percent)
	{
		volume25Item.Checked = percent == 25;
		volume50Item.Checked = percent == 50;
		volume75Item.Checked = percent == 75;
		volume100Item.Checked = percent == 100;
	}

	/// <summary>
	/// At most one grid size item ends up checked. InitializeComponent starts with Medium checked
	/// until this is called.
	/// </summary>
	internal void SetGridSizeChecks(BeatmapEditorHost.GridSizes size)
	{
		gridLargeItem.Checked = size == BeatmapEditorHost.GridSizes.Large;
		gridMediumItem.Checked = size == BeatmapEditorHost.GridSizes.Medium;
		gridSmallItem.Checked = size == BeatmapEditorHost.GridSizes.Small;
		gridTinyItem.Checked = size == BeatmapEditorHost.GridSizes.Tiny;
	}

	internal void SetSnapToGridChecked(bool value)
	{
		gridSnapItem.Checked = value;
	}

	internal void SetGamepadEnabled(bool value)
	{
		gamepadItem.Enabled = value;
	}

	/// <summary>
	/// Stores the host that all editor-bound handlers use; it must be called before the first menu
	/// click.
	/// </summary>
	internal void BindController(BeatmapEditorHost host)
	{
		editor = host;
	}

	internal void UnbindController()
	{
		editor = null;
	}

	private void OnConfirmSaveClick(object sender, EventArgs e)
	{
		editor.ConfirmSave();
	}

	/// <summary>
	/// Differs from OnSaveClick only in the second SaveBeatmap argument, which is true here and
	/// false there.
	/// </summary>
	private void OnSaveAllClick(object sender, EventArgs e)
	{
		editor.SaveBeatmap(true, true);
	}

	private void OnResetClick(object sender, EventArgs e)
	{
		editor.ResetEditorState();
	}

	private void OnExitClick(object sender, EventArgs e)
	{
		editor.fpy();
	}

	private void OnDeleteClick(object sender, EventArgs e)
	{
		editor.Selection.DeleteSelected();
	}

	private void OnCopyClick(object sender, EventArgs e)
	{
		editor.Copy();
	}

	private void OnPasteClick(object sender, EventArgs e)
	{
		editor.fpl();
	}

	private void OnDuplicateClick(object sender, EventArgs e)
	{
		editor.Selection.DuplicateSelected();
	}

	private void OnDeselectClick(object sender, EventArgs e)
	{
		editor.Selection.fyn();
	}

	private void OnCloneClick(object sender, EventArgs e)
	{
		editor.XCACdT43g3OEvJ0qxkk7Tl8();
	}

	private void OnHelpClick(object sender, EventArgs e)
	{
		editor.fpi();
	}

	private void OnComposeModeClick(object sender, EventArgs e)
	{
		editor.ChangeMode(EditorMode.Compose);
	}

	private void OnDesignModeClick(object sender, EventArgs e)
	{
		editor.ChangeMode(EditorMode.Design);
	}

	private void OnTimingModeClick(object sender, EventArgs e)
	{
		editor.ChangeMode(EditorMode.Timing);
	}

	private void OnVolume25Click(object sender, EventArgs e)
	{
		editor.SetVolumePercent(25);
	}

	private void OnVolume50Click(object sender, EventArgs e)
	{
		editor.SetVolumePercent(50);
	}

	private void OnVolume75Click(object sender, EventArgs e)
	{
		editor.SetVolumePercent(75);
	}

	private void OnVolume100Click(object sender, EventArgs e)
	{
		editor.SetVolumePercent(100);
	}

	private void OnFlipVerticalClick(object sender, EventArgs e)
	{
		editor.Selection.FlipVertical();
	}

	private void OnFlipHorizontalClick(object sender, EventArgs e)
	{
		editor.Selection.FlipHorizontal();
	}

	private void OnGridLargeClick(object sender, EventArgs e)
	{
		editor.SetGridSize(BeatmapEditorHost.GridSizes.Large);
	}

	private void OnGridMediumClick(object sender, EventArgs e)
	{
		editor.SetGridSize(BeatmapEditorHost.GridSizes.Medium);
	}

	private void OnGridSmallClick(object sender, EventArgs e)
	{
		editor.SetGridSize(BeatmapEditorHost.GridSizes.Small);
	}

	private void OnGridTinyClick(object sender, EventArgs e)
	{
		editor.SetGridSize(BeatmapEditorHost.GridSizes.Tiny);
	}

	/// <summary>
	/// Calls Selection.ToggleSound with HitObjectFlags2.GridSnap. The check mark is not changed
	/// here; UpdateMenuState later reads it back from ComposeScreen.HitSoundEnabled.
	/// </summary>
	private void OnGridSnapClick(object sender, EventArgs e)
	{
		editor.Selection.ToggleSound(HitObjectFlags2.GridSnap);
	}

	private void OnNudgeLeftClick(object sender, EventArgs e)
	{
		editor.Selection.NudgeLeft();
	}

	private void OnNudgeRightClick(object sender, EventArgs e)
	{
		editor.Selection.NudgeRight();
	}

	/// <summary>
	/// Each divisor item passes its own number to Selection.ApplySampleSet; SetLayerChecks checks
	/// the item for that same number.
	/// </summary>
	private void OnDivisor1Click(object sender, EventArgs e)
	{
		editor.Selection.ApplySampleSet(1);
	}

	private void OnDivisor2Click(object sender, EventArgs e)
	{
		editor.Selection.ApplySampleSet(2);
	}

	private void OnDivisor4Click(object sender, EventArgs e)
	{
		editor.Selection.ApplySampleSet(4);
	}

	private void OnDivisor8Click(object sender, EventArgs e)
	{
		editor.Selection.ApplySampleSet(8);
	}

	private void OnDivisor6Click(object sender, EventArgs e)
	{
		editor.Selection.ApplySampleSet(6);
	}

	/// <summary>
	/// Covers the values 1, 2, 3, 4, 6 and 8 one to one; any other value, such as 5, clears all six
	/// items.
	/// </summary>
	internal void SetLayerChecks(int value)
	{
		divisor1Item.Checked = (value == 1);
		divisor2Item.Checked = (value == 2);
		divisor4Item.Checked = (value == 4);
		divisor8Item.Checked = (value == 8);
		divisor3Item.Checked = (value == 3);
		divisor6Item.Checked = (value == 6);
	}

	private void OnDivisor3Click(object sender, EventArgs e)
	{
		editor.Selection.ApplySampleSet(3);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnRemoveTimingClick(object sender, EventArgs e)
	{
		// A result of 6 is DialogResult.Yes; choosing No closes the box and nothing is queued.
		if (6 == (int)MessageBox.Show(Module1.rx<string>(1593011870), Module1.ry<string>(-2061979603), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation))
		{
			// This is added to GameHost.Scheduler instead of being called here. Rebuild at 526 is the
			// one timing action on this menu that runs at once.
			GameHost.Scheduler.Add(new VoidDelegate(editor.ObjectToolPanel.ResetSliderSpeeds));
		}
	}

	/// <summary>
	/// Queues the AddInheritedPoint wrapper, which reads this.editor when the scheduler runs it
	/// rather than at click time, so the editor must still be bound then.
	/// </summary>
	private void OnAddInheritedPointClick(object sender, EventArgs e)
	{
		GameHost.Scheduler.Add(new VoidDelegate(AddInheritedPoint));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnApplyTimingClick(object sender, EventArgs e)
	{
		// Confirmed with Yes (6). The delegate is bound to the ObjectToolPanel instance that
		// exists at click time, and RestartPlayback runs later from the scheduler.
		if (6 == (int)MessageBox.Show(Module1.rw<string>(-1137033638), Module1.rx<string>(-250579550), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation))
		{
			GameHost.Scheduler.Add(new VoidDelegate(editor.ObjectToolPanel.RestartPlayback));
		}
	}

	/// <summary>
	/// Queued without confirmation. The method group binds to the current ObjectToolPanel when the
	/// delegate is created.
	/// </summary>
	private void OnRefreshTimingClick(object sender, EventArgs e)
	{
		GameHost.Scheduler.Add(new VoidDelegate(editor.ObjectToolPanel.RemoveTimingPoint));
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnRebuildTimingClick(object sender, EventArgs e)
	{
		// Proceeds only on DialogResult.Yes (6) and then passes true to SnapToGrid.
		if (6 == (int)MessageBox.Show(Module1.rz<string>(-1992133100), Module1.sa<string>(-163542319), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation))
		{
			// This runs directly on the tool panel rather than through GameHost.Scheduler.
			this.editor.ObjectToolPanel.SnapToGrid(true);
		}
	}

	private void OnBpmClick(object sender, EventArgs e)
	{
		GameHost.Scheduler.Add(new VoidDelegate(ApplyBpm));
	}

	/// <summary>
	/// The cast requires the sender to be one of the items made by AddResolutionItem, since only
	/// those are wired to this handler and carry a Size Tag.
	/// </summary>
	private void OnResolutionClick(object sender, EventArgs e)
	{
		ToolStripMenuItem item = (ToolStripMenuItem)sender;
		// The Tag was set to a Size in AddResolutionItem. The checks are refreshed afterwards so
		// they match GameHost.WindowWidth and GameHost.WindowHeight.
		Size size = (Size)item.Tag;
		GameHost.SetResolution(size.Width, size.Height);
		this.RefreshResolutionChecks();
	}

	private void AddResolutionItems()
	{
		// Uses the primary screen's working area, which excludes the taskbar, so the set of
		// offered sizes depends on the machine.
		var workingArea = Screen.PrimaryScreen.WorkingArea.Size;
		AddResolutionItem(new Size(640, 480), workingArea);
		AddResolutionItem(new Size(800, 600), workingArea);
		AddResolutionItem(new Size(1024, 768), workingArea);
		AddResolutionItem(new Size(1280, 960), workingArea);
		AddResolutionItem(new Size(1600, 1200), workingArea);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void AddResolutionItem(Size size, Size screenSize)
	{
		// Width may equal the working area, but height must be strictly smaller. For example, with
		// a 1280x984 working area, sizes up to 1280x960 are added and 1600x1200 is skipped; a
		// 1280x960 area would skip 1280x960 too.
		if (size.Width <= screenSize.Width && size.Height < screenSize.Height)
		{
			// The label is the width and height joined by a separator string. The Tag holds the
			// Size itself, which OnResolutionClick and RefreshResolutionChecks read back.
			var item = new ToolStripMenuItem((size.Width).ToString() + Module1.sa<string>(1211188194) + size.Height);
			item.Click += OnResolutionClick;
			item.Tag = size;
			resolutionMenu.DropDownItems.Add(item);
		}
	}

	/// <summary>
	/// Every entry in resolutionMenu is cast to a menu item with a Size Tag, so only
	/// AddResolutionItem may add entries to that menu.
	/// </summary>
	internal void RefreshResolutionChecks()
	{
		foreach (var entry in resolutionMenu.DropDownItems)
		{
			var item = (ToolStripMenuItem)entry;
			var size = (Size)item.Tag;
			// An item is checked only when both GameHost.WindowWidth and GameHost.WindowHeight match its size, so
			// at most one item is checked.
			item.Checked = (GameHost.WindowWidth == size.Width && GameHost.WindowHeight == size.Height);
		}
		// The editor is told about the resolution change only when one is bound; it is null during
		// construction.
		if (editor != null)
		{
			editor.OnResolutionChanged();
		}
	}

	private void OnReverseClick(object sender, EventArgs e)
	{
		this.editor.Selection.ReverseSelectedObjects();
	}

	private void OnSortClick(object sender, EventArgs e)
	{
		editor.ShowSortDialog();
	}

	private void OnShowInfoClick(object sender, EventArgs e)
	{
		editor.ShowInfoForm();
	}

	private void OnExportClick(object sender, EventArgs e)
	{
		editor.ExportZipArchive();
	}

	private void OnRotateClockwiseClick(object sender, EventArgs e)
	{
		editor.Selection.RotateClockwise();
	}

	private void OnRotateClick(object sender, EventArgs e)
	{
		editor.Selection.RotateSelected();
	}

	private void OnUndoClick(object sender, EventArgs e)
	{
		editor.Undo();
	}

	private void OnRedoClick(object sender, EventArgs e)
	{
		editor.Redo();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnClearTimingClick(object sender, EventArgs e)
	{
		// On Yes (6), snaps all objects through ObjectToolPanel.SnapAllToGrid; it runs right away,
		// not through the scheduler.
		if (6 == (int)MessageBox.Show(Module1.rw<string>(-953595813), Module1.rz<string>(3950514), MessageBoxButtons.YesNo, MessageBoxIcon.Exclamation))
		{
			editor.ObjectToolPanel.SnapAllToGrid();
		}
	}

	/// <summary>
	/// Writes the current audio time into the selected entry's PreviewTime and then flags the
	/// editor as modified.
	/// </summary>
	private void OnSetPreviewPointClick(object sender, EventArgs e)
	{
		BeatmapLibrary.SelectedBeatmapEntry.PreviewTime = Clock<int>.Read(AudioEngine.CurrentTime);
		this.editor.Modified = true;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnResetTimingClick(object sender, EventArgs e)
	{
		// Here the box is OK/Cancel, so 1 (DialogResult.OK) is the confirming result rather than
		// 6.
		if (1 == (int)MessageBox.Show(Module1.rx<string>(-2067578072), Module1.sa<string>(-163542319), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation))
		{
			editor.ObjectToolPanel.ClearTimingPoints();
		}
	}

	/// <summary>
	/// Flips the check mark first and then copies it to playTickSounds, so the two stay equal after
	/// each click. InitializeComponent starts the item checked.
	/// </summary>
	private void OnTimingOptionClick(object sender, EventArgs e)
	{
		timingOptionItem.Checked = !timingOptionItem.Checked;
		editor.ObjectToolPanel.playTickSounds = timingOptionItem.Checked;
	}

	private void OnOpenEditorClick(object sender, EventArgs e)
	{
		editor.OpenEditorWindow();
	}

	private void OnQuadrupleClick(object sender, EventArgs e)
	{
		editor.ObjectToolPanel.SetBeatDivisor(TimeSignature.SimpleQuadruple);
	}

	private void OnTripleClick(object sender, EventArgs e)
	{
		editor.ObjectToolPanel.SetBeatDivisor(TimeSignature.SimpleTriple);
	}

	/// <summary>
	/// Only SimpleTriple and SimpleQuadruple have items; any other TimeSignature leaves both
	/// unchecked.
	/// </summary>
	internal void SetPatternChecks(TimeSignature signature)
	{
		tripleItem.Checked = signature == TimeSignature.SimpleTriple;
		quadrupleItem.Checked = signature == TimeSignature.SimpleQuadruple;
	}

	private void OnPlaybackClick(object sender, EventArgs e)
	{
		editor.StartPlayback();
	}

	private void OnCloseClick(object sender, EventArgs e)
	{
		editor.CloseWithDialog();
	}

	private void OnSettingsLinkClick(object sender, EventArgs e)
	{
		GameHost.OpenUrl(EndpointUrls.SettingsUrl);
	}

	private void OnBeatmapIdClick(object sender, EventArgs e)
	{
		BeatmapLibrary.SelectedBeatmapEntry.ShowBeatmapIdMessage();
	}

	private void OnFavouriteClick(object sender, EventArgs e)
	{
		BeatmapLibrary.SelectedBeatmapEntry.ShowFavouriteMessage();
	}

	private void OnRankingClick(object sender, EventArgs e)
	{
		BeatmapLibrary.SelectedBeatmapEntry.ShowRankingMessage();
	}

	/// <summary>
	/// Has the same effect as SetSnapToGridChecked.
	/// </summary>
	public void ApplySnapToGridChecked(bool value)
	{
		gridSnapItem.Checked = value;
	}

	private void OnOpenFolderClick(object sender, EventArgs e)
	{
		// For a packaged entry, ResourceFolder is opened, which UpdateMenuState requires to be
		// non-null before it enables this item.
		GameHost.OpenUrl(BeatmapLibrary.SelectedBeatmapEntry.IsPackaged ? BeatmapLibrary.SelectedBeatmapEntry.ResourceFolder : BeatmapLibrary.SelectedBeatmapEntry.Folder);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnOpenFileClick(object sender, EventArgs e)
	{
		// An unpackaged entry is opened in place from FullFilePath; a packaged one must be
		// extracted first.
		if (!BeatmapLibrary.SelectedBeatmapEntry.IsPackaged)
		{
			GameHost.OpenWithProgram(Module1.rz<string>(-1091851868), BeatmapLibrary.SelectedBeatmapEntry.FullFilePath);
			return;
		}
		// ExtractFile returns null when nothing was produced, and the handler then silently does
		// nothing.
		string path = BeatmapLibrary.SelectedBeatmapEntry.ExtractFile(BeatmapLibrary.SelectedBeatmapEntry.FileName, false);
		if (path != null)
		{
			GameHost.OpenWithProgram(Module1.rz<string>(-1091851868), path);
		}
	}

	private void OnClearSlidersClick(object sender, EventArgs e)
	{
		editor.Selection.ClearSliders();
	}

	private void OnTransformClick(object sender, EventArgs e)
	{
		editor.fqc();
	}

	private void OnAddTimingPointClick(object sender, EventArgs e)
	{
		editor.ObjectToolPanel.AddTimingPoint(true);
	}

	private void OnToolPanelClick(object sender, EventArgs e)
	{
		editor.ObjectToolPanel.ShowTimingDialog();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnSelectAllObjectsClick(object sender, EventArgs e)
	{
		// Confirmation uses OK/Cancel, so 1 means OK; the item is drawn in red in
		// InitializeComponent.
		if (1 == (int)MessageBox.Show(Module1.sa<string>(-1023491101), Module1.rz<string>(3950514), MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation))
		{
			editor.Selection.SelectAllObjects();
		}
	}

	private void OnTestModeClick(object sender, EventArgs e)
	{
		editor.fpx();
	}

	private void OnSaveClick(object sender, EventArgs e)
	{
		editor.SaveBeatmap(true, false);
	}

	/// <summary>
	/// ShowDialog blocks until the dialog closes, and ModalOpen is true for exactly that span.
	/// </summary>
	private void OnInfoDialogClick(object sender, EventArgs e)
	{
		GameHost.ModalOpen = true;
		var dialog = new InfoDialog();
		dialog.ShowDialog();
		GameHost.ModalOpen = false;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnExtractClick(object sender, EventArgs e)
	{
		// Three guards run in order: the entry must be packaged, pending submission, and fully
		// extracted by ExtractAll with ConflictPolicy.Ask. Each failure shows its own message and
		// stops.
		if (!BeatmapLibrary.SelectedBeatmapEntry.IsPackaged)
		{
			MessageBox.Show(Module1.ry<string>(292860251));
			return;
		}
		if (!BeatmapLibrary.SelectedBeatmapEntry.IsPendingSubmission)
		{
			MessageBox.Show(Module1.rx<string>(1654364238));
			return;
		}
		if (!BeatmapLibrary.SelectedBeatmapEntry.ExtractAll(BeatmapEntry.ConflictPolicy.Ask, false))
		{
			MessageBox.Show(Module1.rz<string>(952661178));
			return;
		}
		// The program path is a format string filled from an environment variable. The arguments
		// are a fixed prefix followed by the entry's ResourceFolder.
		string path = String.Format(Module1.rx<string>(151684781), Environment.GetEnvironmentVariable(Module1.ry<string>(575065425)));
		try
		{
			var startInfo = new System.Diagnostics.ProcessStartInfo(path);
			startInfo.Arguments = Module1.rz<string>(-725925995) + BeatmapLibrary.SelectedBeatmapEntry.ResourceFolder;
			// Any exception from starting the process is caught and dropped, so the extraction
			// already done stands even if the launch fails.
			System.Diagnostics.Process.Start(startInfo);
		}
		catch
		{
		}
	}

	private void OnResetHitObjectsClick(object sender, EventArgs e)
	{
		// The edit state is committed before any object is touched. Then every hit object's
		// ComboOffset is set to 0, and the beatmap is refreshed afterwards.
		editor.CommitEditState();
		foreach (HitObject hitObject in editor.Beatmap.HitObjects)
		{
			hitObject.ComboOffset = 0;
		}
		editor.Beatmap.Refresh(false);
	}

	private void OnResetBreaksClick(object sender, EventArgs e)
	{
		editor.CommitEditState();
		foreach (BreakPeriod breakPeriod in editor.Notes.BreakPeriods)
		{
			breakPeriod.IsLocked = false;
			breakPeriod.IsDisplayed = false;
		}
		// The same pattern as the hit object reset: commit first, then clear IsLocked and
		// IsDisplayed on every break period, then call SnapCues(true, false).
		editor.SnapCues(true, false);
	}

	private void OnEditToolClick(object sender, EventArgs e)
	{
		editor.fqd();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnOpenTitleFileClick(object sender, EventArgs e)
	{
		// Returns quietly when the title file is missing. This matches the enabled test in
		// UpdateMenuState, so the return only matters if the item is clicked before that method
		// runs.
		if (!BeatmapLibrary.SelectedBeatmapEntry.FileExists(BeatmapLibrary.SelectedBeatmapEntry.TitleFolder))
		{
			return;
		}
		if (!BeatmapLibrary.SelectedBeatmapEntry.IsPackaged)
		{
			// The unpackaged path is Folder, a separator string and TitleFolder joined together. A
			// packaged entry is extracted first, and a null result is ignored.
			GameHost.OpenWithProgram(Module1.rx<string>(1133926996), BeatmapLibrary.SelectedBeatmapEntry.Folder + Module1.rw<string>(-1121543614) + BeatmapLibrary.SelectedBeatmapEntry.TitleFolder);
			return;
		}
		string path = BeatmapLibrary.SelectedBeatmapEntry.ExtractFile(BeatmapLibrary.SelectedBeatmapEntry.TitleFolder, false);
		if (path != null)
		{
			GameHost.OpenWithProgram(Module1.ry<string>(1504102403), path);
		}
	}

	private void OnToggleOptionClick(object sender, EventArgs e)
	{
		optionToggleItem.Checked = !optionToggleItem.Checked;
		ConfigManager.hch = optionToggleItem.Checked;
		// After flipping ConfigManager.hch, SaveBeatmap runs with the same arguments as Save All.
		// UpdateMenuState reads hch back into the check mark.
		editor.SaveBeatmap(true, true);
	}

	private void OnComposeToolClick(object sender, EventArgs e)
	{
		editor.CreatePolygonCircles();
	}

	private void UpdateAdditionalItems()
	{
	}

	private void OnGamepadClick(object sender, EventArgs e)
	{
		editor.ConvertSliderToStream();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	private void OnLockClick(object sender, EventArgs e)
	{
		// The lock flag lives on the editor; the check mark only mirrors it here and in
		// OnMenuActivate. The notification text is chosen from the new state and shown with a
		// duration argument of 3000.
		editor.isLocked = !editor.isLocked;
		lockItem.Checked = editor.isLocked;
		NotificationManager.ShowMessage(editor.isLocked ? Module1.rz<string>(342038233) : Module1.rz<string>(-1374060658), 3000);
	}

	/// <summary>
	/// The editor and GameHost.EditorMenu are cleared before components and the base control are disposed.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		editor = null;
		GameHost.EditorMenu = null;
		// The editor and GameHost.EditorMenu are cleared even when disposing is false; only the
		// components container depends on the flag.
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	/// <summary>
	/// Builds eight top-level menus in the order File, Edit, View, Compose, Design, Timing, Web and
	/// Help, and wires each clickable item to its handler. The starting checks are Compose mode,
	/// Medium grid, divisor 2, volume 100 and the timing option. resolutionMenu gets no items here,
	/// because the constructor fills it afterwards. Layout is suspended while items are added and
	/// resumed at the end.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{
		menuStrip = new MenuStrip();
		fileMenu = new ToolStripMenuItem();
		confirmSaveItem = new ToolStripMenuItem();
		showInfoItem = new ToolStripMenuItem();
		resetItem = new ToolStripMenuItem();
		sortItem = new ToolStripMenuItem();
		fileSeparator1 = new ToolStripSeparator();
		saveItem = new ToolStripMenuItem();
		saveAllItem = new ToolStripMenuItem();
		fileSeparator2 = new ToolStripSeparator();
		playbackItem = new ToolStripMenuItem();
		testModeItem = new ToolStripMenuItem();
		fileSeparator3 = new ToolStripSeparator();
		openEditorItem = new ToolStripMenuItem();
		exportItem = new ToolStripMenuItem();
		extractItem = new ToolStripMenuItem();
		fileSeparator4 = new ToolStripSeparator();
		openFolderItem = new ToolStripMenuItem();
		openFileItem = new ToolStripMenuItem();
		openTitleFileItem = new ToolStripMenuItem();
		fileSeparator5 = new ToolStripSeparator();
		exitItem = new ToolStripMenuItem();
		editMenu = new ToolStripMenuItem();
		undoItem = new ToolStripMenuItem();
		redoItem = new ToolStripMenuItem();
		editSeparator1 = new ToolStripSeparator();
		deleteItem = new ToolStripMenuItem();
		copyItem = new ToolStripMenuItem();
		pasteItem = new ToolStripMenuItem();
		deselectItem = new ToolStripMenuItem();
		editSeparator2 = new ToolStripSeparator();
		cloneItem = new ToolStripMenuItem();
		duplicateItem = new ToolStripMenuItem();
		editSeparator3 = new ToolStripSeparator();
		reverseItem = new ToolStripMenuItem();
		flipHorizontalItem = new ToolStripMenuItem();
		flipVerticalItem = new ToolStripMenuItem();
		rotateClockwiseItem = new ToolStripMenuItem();
		rotateItem = new ToolStripMenuItem();
		transformItem = new ToolStripMenuItem();
		editToolItem = new ToolStripMenuItem();
		editSeparator4 = new ToolStripSeparator();
		clearSlidersItem = new ToolStripMenuItem();
		selectAllObjectsItem = new ToolStripMenuItem();
		resetHitObjectsItem = new ToolStripMenuItem();
		resetBreaksItem = new ToolStripMenuItem();
		editSeparator5 = new ToolStripSeparator();
		nudgeLeftItem = new ToolStripMenuItem();
		nudgeRightItem = new ToolStripMenuItem();
		viewMenu = new ToolStripMenuItem();
		composeModeItem = new ToolStripMenuItem();
		designModeItem = new ToolStripMenuItem();
		timingModeItem = new ToolStripMenuItem();
		viewSeparator1 = new ToolStripSeparator();
		closeItem = new ToolStripMenuItem();
		toolPanelItem = new ToolStripMenuItem();
		viewSeparator2 = new ToolStripSeparator();
		gridSizeMenu = new ToolStripMenuItem();
		gridLargeItem = new ToolStripMenuItem();
		gridMediumItem = new ToolStripMenuItem();
		gridSmallItem = new ToolStripMenuItem();
		gridTinyItem = new ToolStripMenuItem();
		resolutionMenu = new ToolStripMenuItem();
		optionToggleItem = new ToolStripMenuItem();
		composeMenu = new ToolStripMenuItem();
		divisorMenu = new ToolStripMenuItem();
		divisor1Item = new ToolStripMenuItem();
		divisor2Item = new ToolStripMenuItem();
		divisor4Item = new ToolStripMenuItem();
		divisor8Item = new ToolStripMenuItem();
		divisor3Item = new ToolStripMenuItem();
		divisor6Item = new ToolStripMenuItem();
		volumeMenu = new ToolStripMenuItem();
		volume25Item = new ToolStripMenuItem();
		volume50Item = new ToolStripMenuItem();
		volume75Item = new ToolStripMenuItem();
		volume100Item = new ToolStripMenuItem();
		gridSnapItem = new ToolStripMenuItem();
		composeSeparator1 = new ToolStripSeparator();
		composeToolItem = new ToolStripMenuItem();
		gamepadItem = new ToolStripMenuItem();
		lockItem = new ToolStripMenuItem();
		designMenu = new ToolStripMenuItem();
		infoDialogItem = new ToolStripMenuItem();
		timingMenu = new ToolStripMenuItem();
		timeSignatureMenu = new ToolStripMenuItem();
		quadrupleItem = new ToolStripMenuItem();
		tripleItem = new ToolStripMenuItem();
		timingOptionItem = new ToolStripMenuItem();
		timingSeparator1 = new ToolStripSeparator();
		addTimingPointItem = new ToolStripMenuItem();
		addInheritedPointItem = new ToolStripMenuItem();
		applyTimingItem = new ToolStripMenuItem();
		refreshTimingItem = new ToolStripMenuItem();
		rebuildTimingItem = new ToolStripMenuItem();
		timingSeparator2 = new ToolStripSeparator();
		bpmItem = new ToolStripMenuItem();
		timingSeparator3 = new ToolStripSeparator();
		clearTimingItem = new ToolStripMenuItem();
		resetTimingItem = new ToolStripMenuItem();
		removeTimingItem = new ToolStripMenuItem();
		timingSeparator4 = new ToolStripSeparator();
		setPreviewPointItem = new ToolStripMenuItem();
		webMenu = new ToolStripMenuItem();
		beatmapIdItem = new ToolStripMenuItem();
		favouriteItem = new ToolStripMenuItem();
		rankingItem = new ToolStripMenuItem();
		helpMenu = new ToolStripMenuItem();
		helpItem = new ToolStripMenuItem();
		settingsLinkItem = new ToolStripMenuItem();
		menuStrip.SuspendLayout();
		SuspendLayout();
		menuStrip.Items.AddRange(new ToolStripItem[]
		{
			fileMenu,
			editMenu,
			viewMenu,
			composeMenu,
			designMenu,
			timingMenu,
			webMenu,
			helpMenu
		});
		menuStrip.Location = new Point(0, 0);
		menuStrip.Name = Module1.rx<string>(-1462214689);
		menuStrip.Size = new Size(800, 24);
		menuStrip.TabIndex = 0;
		menuStrip.Text = Module1.rz<string>(-763437713);
		menuStrip.MenuActivate += OnMenuActivate;
		menuStrip.MenuDeactivate += OnMenuDeactivate;
		fileMenu.DropDownItems.AddRange(new ToolStripItem[]
		{
			confirmSaveItem,
			showInfoItem,
			resetItem,
			sortItem,
			fileSeparator1,
			saveItem,
			saveAllItem,
			fileSeparator2,
			playbackItem,
			testModeItem,
			fileSeparator3,
			openEditorItem,
			exportItem,
			extractItem,
			fileSeparator4,
			openFolderItem,
			openFileItem,
			openTitleFileItem,
			fileSeparator5,
			exitItem,
		});
		fileMenu.Name = Module1.rz<string>(-838461149);
		fileMenu.Size = new Size(37, 20);
		fileMenu.Text = Module1.rz<string>(1477825230);
		confirmSaveItem.Name = Module1.ry<string>(1158027960);
		confirmSaveItem.ShortcutKeyDisplayString = Module1.sa<string>(766744052);
		confirmSaveItem.Size = new Size(257, 22);
		confirmSaveItem.Text = Module1.rw<string>(142980192);
		confirmSaveItem.Click += OnConfirmSaveClick;
		showInfoItem.Name = Module1.rw<string>(-815533381);
		showInfoItem.ShortcutKeyDisplayString = Module1.ry<string>(721319353);
		showInfoItem.Size = new Size(257, 22);
		showInfoItem.Text = Module1.rx<string>(125390909);
		showInfoItem.Click += OnShowInfoClick;
		resetItem.Name = Module1.rw<string>(2008644747);
		resetItem.ShortcutKeyDisplayString = Module1.rx<string>(-681558826);
		resetItem.Size = new Size(257, 22);
		resetItem.Text = Module1.rw<string>(2023319773);
		resetItem.Click += OnResetClick;
		sortItem.Name = Module1.sa<string>(-930239905);
		sortItem.Size = new Size(257, 22);
		sortItem.Text = Module1.ry<string>(1001471350);
		sortItem.Click += OnSortClick;
		fileSeparator1.Name = Module1.rz<string>(586984135);
		fileSeparator1.Size = new Size(254, 6);
		saveItem.Name = Module1.ry<string>(93039736);
		saveItem.ShortcutKeyDisplayString = Module1.rz<string>(61820083);
		saveItem.Size = new Size(257, 22);
		saveItem.Text = Module1.ry<string>(1988181269);
		saveItem.Click += OnSaveClick;
		saveAllItem.Name = Module1.rx<string>(1712996507);
		saveAllItem.ShortcutKeyDisplayString = Module1.sa<string>(304695173);
		saveAllItem.Size = new Size(257, 22);
		saveAllItem.Text = Module1.rx<string>(499549642);
		saveAllItem.Click += OnSaveAllClick;
		fileSeparator2.Name = Module1.sa<string>(1271640274);
		fileSeparator2.Size = new Size(254, 6);
		playbackItem.Name = Module1.ry<string>(910837186);
		playbackItem.ShortcutKeyDisplayString = Module1.ry<string>(507089802);
		playbackItem.Size = new Size(257, 22);
		playbackItem.Text = Module1.sa<string>(479433954);
		playbackItem.Click += OnPlaybackClick;
		testModeItem.Name = Module1.sa<string>(-1279717467);
		testModeItem.ShortcutKeyDisplayString = Module1.rw<string>(231030348);
		testModeItem.Size = new Size(257, 22);
		testModeItem.Text = Module1.ry<string>(1291926029);
		testModeItem.Click += OnTestModeClick;
		fileSeparator3.Name = Module1.rz<string>(-1373065338);
		fileSeparator3.Size = new Size(254, 6);
		openEditorItem.Name = Module1.rz<string>(-1185506748);
		openEditorItem.ShortcutKeyDisplayString = Module1.rx<string>(-1409626945);
		openEditorItem.Size = new Size(257, 22);
		openEditorItem.Text = Module1.rz<string>(1655943683);
		openEditorItem.Click += OnOpenEditorClick;
		exportItem.Name = Module1.rx<string>(1271440881);
		exportItem.Size = new Size(257, 22);
		exportItem.Text = Module1.rz<string>(-510295824);
		exportItem.Click += OnExportClick;
		extractItem.Name = Module1.rz<string>(-622830978);
		extractItem.Size = new Size(257, 22);
		extractItem.Text = Module1.rz<string>(389985408);
		extractItem.Click += OnExtractClick;
		fileSeparator4.Name = Module1.sa<string>(1493004653);
		fileSeparator4.Size = new Size(254, 6);
		openFolderItem.Name = Module1.rx<string>(-1166937572);
		openFolderItem.Size = new Size(257, 22);
		openFolderItem.Text = Module1.rx<string>(169214029);
		openFolderItem.Click += OnOpenFolderClick;
		openFileItem.Name = Module1.rw<string>(1145518843);
		openFileItem.Size = new Size(257, 22);
		openFileItem.Text = Module1.rz<string>(-997201668);
		openFileItem.Click += OnOpenFileClick;
		openTitleFileItem.Name = Module1.ry<string>(1215700901);
		openTitleFileItem.Size = new Size(257, 22);
		openTitleFileItem.Text = Module1.ry<string>(912890363);
		openTitleFileItem.Click += OnOpenTitleFileClick;
		fileSeparator5.Name = Module1.rz<string>(-1109736822);
		fileSeparator5.Size = new Size(254, 6);
		exitItem.Name = Module1.rw<string>(1105544710);
		exitItem.ShortcutKeyDisplayString = Module1.rx<string>(-1087451629);
		exitItem.Size = new Size(257, 22);
		exitItem.Text = Module1.ry<string>(1596789744);
		exitItem.Click += OnExitClick;
		editMenu.DropDownItems.AddRange(new ToolStripItem[]
		{
			undoItem,
			redoItem,
			editSeparator1,
			deleteItem,
			copyItem,
			pasteItem,
			deselectItem,
			editSeparator2,
			cloneItem,
			duplicateItem,
			editSeparator3,
			reverseItem,
			flipHorizontalItem,
			flipVerticalItem,
			rotateClockwiseItem,
			rotateItem,
			transformItem,
			editToolItem,
			editSeparator4,
			clearSlidersItem,
			selectAllObjectsItem,
			resetHitObjectsItem,
			resetBreaksItem,
			editSeparator5,
			nudgeLeftItem,
			nudgeRightItem,
		});
		editMenu.Name = Module1.rx<string>(248699972);
		editMenu.Size = new Size(39, 20);
		editMenu.Text = Module1.rz<string>(1469131583);
		undoItem.Enabled = false;
		undoItem.Name = Module1.sa<string>(1647565621);
		undoItem.ShortcutKeyDisplayString = Module1.sa<string>(-697969607);
		undoItem.Size = new Size(246, 22);
		undoItem.Text = Module1.rw<string>(-1265057927);
		undoItem.Click += OnUndoClick;
		redoItem.Enabled = false;
		redoItem.Name = Module1.rx<string>(1046885083);
		redoItem.ShortcutKeyDisplayString = Module1.rw<string>(2034708231);
		redoItem.Size = new Size(246, 22);
		redoItem.Text = Module1.rx<string>(-1373964122);
		redoItem.Click += OnRedoClick;
		editSeparator1.Name = Module1.rx<string>(-844762256);
		editSeparator1.Size = new Size(243, 6);
		deleteItem.Name = Module1.ry<string>(352586369);
		deleteItem.ShortcutKeyDisplayString = Module1.rx<string>(-1920695236);
		deleteItem.Size = new Size(246, 22);
		deleteItem.Text = Module1.rx<string>(-1113745501);
		deleteItem.Click += OnDeleteClick;
		copyItem.Name = Module1.rw<string>(1098207197);
		copyItem.ShortcutKeyDisplayString = Module1.rw<string>(-855507514);
		copyItem.Size = new Size(246, 22);
		copyItem.Text = Module1.rz<string>(-1325366993);
		copyItem.Click += OnCopyClick;
		pasteItem.Name = Module1.rz<string>(765849078);
		pasteItem.ShortcutKeyDisplayString = Module1.rx<string>(482624721);
		pasteItem.Size = new Size(246, 22);
		pasteItem.Text = Module1.rz<string>(578290488);
		pasteItem.Click += OnPasteClick;
		deselectItem.Name = Module1.rw<string>(1544445175);
		deselectItem.ShortcutKeyDisplayString = Module1.ry<string>(2023195669);
		deselectItem.Size = new Size(246, 22);
		deselectItem.Text = Module1.ry<string>(2124132515);
		deselectItem.Click += OnDeselectClick;
		editSeparator2.Name = Module1.rz<string>(-1550437301);
		editSeparator2.Size = new Size(243, 6);
		cloneItem.Name = Module1.ry<string>(1652409508);
		cloneItem.ShortcutKeyDisplayString = Module1.rw<string>(-1147657719);
		cloneItem.Size = new Size(246, 22);
		cloneItem.Text = Module1.sa<string>(-2142505453);
		cloneItem.Click += OnCloneClick;
		duplicateItem.Name = Module1.rx<string>(-1815519748);
		duplicateItem.ShortcutKeyDisplayString = Module1.rz<string>(-1381758985);
		duplicateItem.Size = new Size(246, 22);
		duplicateItem.Text = Module1.ry<string>(-1554911023);
		duplicateItem.Click += OnDuplicateClick;
		editSeparator3.Name = Module1.rx<string>(1663733189);
		editSeparator3.Size = new Size(243, 6);
		reverseItem.Name = Module1.rx<string>(-1017334637);
		reverseItem.ShortcutKeyDisplayString = Module1.sa<string>(-794999058);
		reverseItem.Size = new Size(246, 22);
		reverseItem.Text = Module1.ry<string>(1226003583);
		reverseItem.Click += OnReverseClick;
		flipHorizontalItem.Name = Module1.rx<string>(-1295082506);
		flipHorizontalItem.ShortcutKeyDisplayString = Module1.ry<string>(1024129891);
		flipHorizontalItem.Size = new Size(246, 22);
		flipHorizontalItem.Text = Module1.ry<string>(-1072885334);
		flipHorizontalItem.Click += OnFlipHorizontalClick;
		flipVerticalItem.Name = Module1.rx<string>(-1572830375);
		flipVerticalItem.ShortcutKeyDisplayString = Module1.rz<string>(118709735);
		flipVerticalItem.Size = new Size(246, 22);
		flipVerticalItem.Text = Module1.rx<string>(839254206);
		flipVerticalItem.Click += OnFlipVerticalClick;
		rotateClockwiseItem.Name = Module1.rz<string>(-331430881);
		rotateClockwiseItem.ShortcutKeyDisplayString = Module1.rx<string>(-514426643);
		rotateClockwiseItem.Size = new Size(246, 22);
		rotateClockwiseItem.Text = Module1.rx<string>(292523092);
		rotateClockwiseItem.Click += OnRotateClockwiseClick;
		rotateItem.Name = Module1.rx<string>(-2128326113);
		rotateItem.ShortcutKeyDisplayString = Module1.rx<string>(-523191267);
		rotateItem.Size = new Size(246, 22);
		rotateItem.Text = Module1.rx<string>(283758468);
		rotateItem.Click += OnRotateClick;
		transformItem.Name = Module1.sa<string>(1391339255);
		transformItem.ShortcutKeyDisplayString = Module1.rz<string>(-1747436028);
		transformItem.Size = new Size(246, 22);
		transformItem.Text = Module1.rz<string>(1290017810);
		transformItem.Click += OnTransformClick;
		editToolItem.Name = Module1.sa<string>(692384131);
		editToolItem.ShortcutKeyDisplayString = Module1.ry<string>(-341615694);
		editToolItem.Size = new Size(246, 22);
		editToolItem.Text = Module1.rw<string>(-1455833265);
		editToolItem.Click += OnEditToolClick;
		editSeparator4.Name = Module1.sa<string>(-290102836);
		editSeparator4.Size = new Size(243, 6);
		clearSlidersItem.Name = Module1.rw<string>(-1931421295);
		clearSlidersItem.ShortcutKeyDisplayString = "";
		clearSlidersItem.Size = new Size(246, 22);
		clearSlidersItem.Text = Module1.rw<string>(-1924083782);
		clearSlidersItem.Click += OnClearSlidersClick;
		selectAllObjectsItem.ForeColor = Color.Red;
		selectAllObjectsItem.Name = Module1.rx<string>(-1765652103);
		selectAllObjectsItem.Size = new Size(246, 22);
		selectAllObjectsItem.Text = Module1.rw<string>(424506316);
		selectAllObjectsItem.Click += OnSelectAllObjectsClick;
		resetHitObjectsItem.ForeColor = Color.Red;
		resetHitObjectsItem.Name = Module1.rw<string>(-1002257774);
		resetHitObjectsItem.Size = new Size(246, 22);
		resetHitObjectsItem.Text = Module1.ry<string>(-969895311);
		resetHitObjectsItem.Click += OnResetHitObjectsClick;
		resetBreaksItem.ForeColor = Color.Red;
		resetBreaksItem.Name = Module1.rz<string>(709705916);
		resetBreaksItem.Size = new Size(246, 22);
		resetBreaksItem.Text = Module1.sa<string>(1119571023);
		resetBreaksItem.Click += OnResetBreaksClick;
		editSeparator5.Name = Module1.ry<string>(-318957153);
		editSeparator5.Size = new Size(243, 6);
		nudgeLeftItem.Name = Module1.sa<string>(1896235477);
		nudgeLeftItem.ShortcutKeyDisplayString = Module1.rz<string>(-1644092181);
		nudgeLeftItem.Size = new Size(246, 22);
		nudgeLeftItem.Text = Module1.rw<string>(-2019471451);
		nudgeLeftItem.Click += OnNudgeLeftClick;
		nudgeRightItem.Name = Module1.rw<string>(365806212);
		nudgeRightItem.ShortcutKeyDisplayString = Module1.sa<string>(2070974258);
		nudgeRightItem.Size = new Size(246, 22);
		nudgeRightItem.Text = Module1.rx<string>(1947525583);
		nudgeRightItem.Click += OnNudgeRightClick;
		viewMenu.DropDownItems.AddRange(new ToolStripItem[]
		{
			composeModeItem,
			designModeItem,
			timingModeItem,
			viewSeparator1,
			closeItem,
			toolPanelItem,
			viewSeparator2,
			gridSizeMenu,
			resolutionMenu,
			optionToggleItem
		});
		viewMenu.Name = Module1.rw<string>(-1521870882);
		viewMenu.Size = new Size(44, 20);
		viewMenu.Text = Module1.sa<string>(502103484);
		composeModeItem.Checked = true;
		composeModeItem.CheckState = CheckState.Checked;
		composeModeItem.Name = Module1.ry<string>(-510528163);
		composeModeItem.ShortcutKeyDisplayString = Module1.rz<string>(-537620915);
		composeModeItem.Size = new Size(173, 22);
		composeModeItem.Text = Module1.sa<string>(-196851640);
		composeModeItem.Click += OnComposeModeClick;
		designModeItem.Name = Module1.ry<string>(-712401855);
		designModeItem.ShortcutKeyDisplayString = Module1.rz<string>(-1062784967);
		designModeItem.Size = new Size(173, 22);
		designModeItem.Text = Module1.rw<string>(1515095123);
		designModeItem.Click += OnDesignModeClick;
		timingModeItem.Name = Module1.rz<string>(1291013130);
		timingModeItem.ShortcutKeyDisplayString = Module1.rz<string>(-87480299);
		timingModeItem.Size = new Size(173, 22);
		timingModeItem.Text = Module1.rz<string>(-124992017);
		timingModeItem.Click += OnTimingModeClick;
		viewSeparator1.Name = Module1.rw<string>(1953995588);
		viewSeparator1.Size = new Size(170, 6);
		closeItem.Name = Module1.rx<string>(178582980);
		closeItem.ShortcutKeyDisplayString = Module1.rz<string>(1703642028);
		closeItem.Size = new Size(173, 22);
		closeItem.Text = Module1.rw<string>(-1850708652);
		closeItem.Click += OnCloseClick;
		toolPanelItem.Name = Module1.rw<string>(1976008127);
		toolPanelItem.ShortcutKeyDisplayString = Module1.rz<string>(475195471);
		toolPanelItem.Size = new Size(173, 22);
		toolPanelItem.Text = Module1.ry<string>(622435684);
		toolPanelItem.Click += OnToolPanelClick;
		viewSeparator2.Name = Module1.sa<string>(-1909377463);
		viewSeparator2.Size = new Size(170, 6);
		gridSizeMenu.DropDownItems.AddRange(new ToolStripItem[]
		{
			gridLargeItem,
			gridMediumItem,
			gridSmallItem,
			gridTinyItem
		});
		gridSizeMenu.Name = Module1.rx<string>(1228222088);
		gridSizeMenu.ShortcutKeyDisplayString = Module1.ry<string>(1407271911);
		gridSizeMenu.Size = new Size(173, 22);
		gridSizeMenu.Text = Module1.rz<string>(-1803579190);
		gridLargeItem.Name = Module1.rx<string>(690255598);
		gridLargeItem.Size = new Size(158, 22);
		gridLargeItem.Text = Module1.rz<string>(-1128368266);
		gridLargeItem.Click += OnGridLargeClick;
		gridMediumItem.Checked = true;
		gridMediumItem.CheckState = CheckState.Checked;
		gridMediumItem.Name = Module1.ry<string>(-1497238082);
		gridMediumItem.Size = new Size(158, 22);
		gridMediumItem.Text = Module1.rx<string>(1479676085);
		gridMediumItem.Click += OnGridMediumClick;
		gridSmallItem.Name = Module1.rx<string>(2017642575);
		gridSmallItem.Size = new Size(158, 22);
		gridSmallItem.Text = Module1.rw<string>(490543933);
		gridSmallItem.Click += OnGridSmallClick;
		gridTinyItem.Name = Module1.rw<string>(14955903);
		gridTinyItem.Size = new Size(158, 22);
		gridTinyItem.Text = Module1.rx<string>(-1865387393);
		gridTinyItem.Click += OnGridTinyClick;
		resolutionMenu.Name = Module1.rw<string>(-234519539);
		resolutionMenu.Size = new Size(173, 22);
		resolutionMenu.Text = Module1.rw<string>(1682507607);
		optionToggleItem.Name = Module1.rw<string>(255743517);
		optionToggleItem.Size = new Size(173, 22);
		optionToggleItem.Text = Module1.rx<string>(1874084165);
		optionToggleItem.Click += OnToggleOptionClick;
		composeMenu.DropDownItems.AddRange(new ToolStripItem[]
		{
			divisorMenu,
			volumeMenu,
			gridSnapItem,
			composeSeparator1,
			composeToolItem,
			gamepadItem,
			lockItem
		});
		composeMenu.Name = Module1.rw<string>(1638482529);
		composeMenu.Size = new Size(70, 20);
		composeMenu.Text = Module1.rx<string>(-72871017);
		divisorMenu.DropDownItems.AddRange(new ToolStripItem[]
		{
			divisor1Item,
			divisor2Item,
			divisor4Item,
			divisor8Item,
			divisor3Item,
			divisor6Item
		});
		divisorMenu.Name = Module1.rx<string>(529167940);
		divisorMenu.ShortcutKeyDisplayString = Module1.rz<string>(-1710173140);
		divisorMenu.Size = new Size(267, 22);
		divisorMenu.Text = Module1.rz<string>(-1747684858);
		divisor1Item.Name = Module1.rx<string>(251420071);
		divisor1Item.Size = new Size(179, 22);
		divisor1Item.Text = Module1.sa<string>(1115792768);
		divisor1Item.Click += OnDivisor1Click;
		divisor2Item.Checked = true;
		divisor2Item.CheckState = CheckState.Checked;
		divisor2Item.Name = Module1.rz<string>(-584821600);
		divisor2Item.Size = new Size(179, 22);
		divisor2Item.Text = Module1.rx<string>(1578807048);
		divisor2Item.Click += OnDivisor2Click;
		divisor4Item.Name = Module1.rx<string>(-1371244023);
		divisor4Item.Size = new Size(179, 22);
		divisor4Item.Text = Module1.sa<string>(1290531549);
		divisor4Item.Click += OnDivisor4Click;
		divisor8Item.Name = Module1.sa<string>(-278339225);
		divisor8Item.Size = new Size(179, 22);
		divisor8Item.Text = Module1.rw<string>(-315232182);
		divisor8Item.Click += OnDivisor8Click;
		divisor3Item.Name = Module1.rz<string>(1693953061);
		divisor3Item.Size = new Size(179, 22);
		divisor3Item.Text = Module1.rz<string>(1843999933);
		divisor3Item.Click += OnDivisor3Click;
		divisor6Item.Name = Module1.rw<string>(-300557156);
		divisor6Item.Size = new Size(179, 22);
		divisor6Item.Text = Module1.rw<string>(1770557763);
		divisor6Item.Click += OnDivisor6Click;
		volumeMenu.DropDownItems.AddRange(new ToolStripItem[]
		{
			volume25Item,
			volume50Item,
			volume75Item,
			volume100Item
		});
		volumeMenu.Name = Module1.rz<string>(-2132242175);
		volumeMenu.Size = new Size(267, 22);
		volumeMenu.Text = Module1.ry<string>(914943540);
		volume25Item.Name = Module1.ry<string>(309322464);
		volume25Item.Size = new Size(102, 22);
		volume25Item.Text = Module1.rx<string>(1414999291);
		volume25Item.Click += OnVolume25Click;
		volume50Item.Name = Module1.rw<string>(314443621);
		volume50Item.Size = new Size(102, 22);
		volume50Item.Text = Module1.rz<string>(-1719613277);
		volume50Item.Click += OnVolume50Click;
		volume75Item.Name = Module1.sa<string>(1131334634);
		volume75Item.Size = new Size(102, 22);
		volume75Item.Text = Module1.ry<string>(-195361766);
		volume75Item.Click += OnVolume75Click;
		volume100Item.Checked = true;
		volume100Item.CheckState = CheckState.Checked;
		volume100Item.Name = Module1.rz<string>(-1907171867);
		volume100Item.Size = new Size(102, 22);
		volume100Item.Text = Module1.sa<string>(-437536140);
		volume100Item.Click += OnVolume100Click;
		gridSnapItem.Name = Module1.rx<string>(-216429427);
		gridSnapItem.ShortcutKeyDisplayString = Module1.sa<string>(-1722875071);
		gridSnapItem.Size = new Size(267, 22);
		gridSnapItem.Text = Module1.rx<string>(-1561345652);
		gridSnapItem.Click += OnGridSnapClick;
		composeSeparator1.Name = Module1.sa<string>(1589605258);
		composeSeparator1.Size = new Size(264, 6);
		composeToolItem.Name = Module1.sa<string>(416837644);
		composeToolItem.ShortcutKeyDisplayString = Module1.rw<string>(775356625);
		composeToolItem.Size = new Size(267, 22);
		composeToolItem.Text = Module1.rx<string>(-233958675);
		composeToolItem.Click += OnComposeToolClick;
		gamepadItem.Name = Module1.rz<string>(1759536360);
		gamepadItem.Size = new Size(267, 22);
		gamepadItem.Text = Module1.rw<string>(270418543);
		gamepadItem.Click += OnGamepadClick;
		lockItem.Name = Module1.rw<string>(-1631933577);
		lockItem.ShortcutKeyDisplayString = Module1.rx<string>(1093428302);
		lockItem.Size = new Size(269, 22);
		lockItem.Text = Module1.sa<string>(859566402);
		lockItem.Click += OnLockClick;
		designMenu.DropDownItems.AddRange(new ToolStripItem[]
		{
			infoDialogItem
		});
		designMenu.Name = Module1.rw<string>(-1874071506);
		designMenu.Size = new Size(55, 20);
		designMenu.Text = Module1.sa<string>(1356477268);
		infoDialogItem.Name = Module1.rx<string>(1213412939);
		infoDialogItem.Size = new Size(219, 22);
		infoDialogItem.Text = Module1.rz<string>(-1616269430);
		infoDialogItem.Click += OnInfoDialogClick;
		timingMenu.DropDownItems.AddRange(new ToolStripItem[]
		{
			timeSignatureMenu,
			timingOptionItem,
			timingSeparator1,
			addTimingPointItem,
			addInheritedPointItem,
			applyTimingItem,
			refreshTimingItem,
			rebuildTimingItem,
			timingSeparator2,
			bpmItem,
			timingSeparator3,
			clearTimingItem,
			resetTimingItem,
			removeTimingItem,
			timingSeparator4,
			setPreviewPointItem
		});
		timingMenu.Name = Module1.rw<string>(-1427833528);
		timingMenu.Size = new Size(57, 20);
		timingMenu.Text = Module1.sa<string>(-1385161120);
		timeSignatureMenu.DropDownItems.AddRange(new ToolStripItem[]
		{
			quadrupleItem,
			tripleItem
		});
		timeSignatureMenu.Name = Module1.rw<string>(-469319955);
		timeSignatureMenu.Size = new Size(268, 22);
		timeSignatureMenu.Text = Module1.sa<string>(2001250284);
		quadrupleItem.Name = Module1.sa<string>(-154004297);
		quadrupleItem.Size = new Size(183, 22);
		quadrupleItem.Text = Module1.rw<string>(1930632734);
		quadrupleItem.Click += OnQuadrupleClick;
		tripleItem.Name = Module1.rx<string>(918135822);
		tripleItem.Size = new Size(183, 22);
		tripleItem.Text = Module1.rw<string>(1886607656);
		tripleItem.Click += OnTripleClick;
		timingOptionItem.Checked = true;
		timingOptionItem.CheckState = CheckState.Checked;
		timingOptionItem.Name = Module1.rx<string>(-704528272);
		timingOptionItem.Size = new Size(268, 22);
		timingOptionItem.Text = Module1.rw<string>(942769109);
		timingOptionItem.Click += OnTimingOptionClick;
		timingSeparator1.Name = Module1.ry<string>(-2144069886);
		timingSeparator1.Size = new Size(265, 6);
		addTimingPointItem.Name = Module1.rz<string>(1675321617);
		addTimingPointItem.ShortcutKeyDisplayString = Module1.sa<string>(-678220640);
		addTimingPointItem.Size = new Size(268, 22);
		addTimingPointItem.Text = Module1.rx<string>(-1251259386);
		addTimingPointItem.Click += OnAddTimingPointClick;
		addInheritedPointItem.Name = Module1.sa<string>(-884043153);
		addInheritedPointItem.ShortcutKeyDisplayString = Module1.rz<string>(2125462233);
		addInheritedPointItem.Size = new Size(268, 22);
		addInheritedPointItem.Text = Module1.ry<string>(-170650048);
		addInheritedPointItem.Click += OnAddInheritedPointClick;
		applyTimingItem.Name = Module1.rz<string>(465506504);
		applyTimingItem.ShortcutKeyDisplayString = "";
		applyTimingItem.Size = new Size(268, 22);
		applyTimingItem.Text = Module1.rz<string>(578041658);
		applyTimingItem.Click += OnApplyTimingClick;
		refreshTimingItem.Name = Module1.sa<string>(2110043346);
		refreshTimingItem.ShortcutKeyDisplayString = Module1.rz<string>(-1888291593);
		refreshTimingItem.Size = new Size(268, 22);
		refreshTimingItem.Text = Module1.sa<string>(-45211235);
		refreshTimingItem.Click += OnRefreshTimingClick;
		rebuildTimingItem.ForeColor = Color.Black;
		rebuildTimingItem.Name = Module1.sa<string>(-1027698202);
		rebuildTimingItem.Size = new Size(268, 22);
		rebuildTimingItem.Text = Module1.rx<string>(997017438);
		rebuildTimingItem.Click += OnRebuildTimingClick;
		timingSeparator2.Name = Module1.ry<string>(-665031596);
		timingSeparator2.Size = new Size(265, 6);
		bpmItem.Name = Module1.ry<string>(-1169715826);
		bpmItem.ShortcutKeyDisplayString = Module1.rw<string>(-1887396217);
		bpmItem.Size = new Size(268, 22);
		bpmItem.Text = Module1.rx<string>(-1970562881);
		bpmItem.Click += OnBpmClick;
		timingSeparator3.Name = Module1.rz<string>(1815928352);
		timingSeparator3.Size = new Size(265, 6);
		clearTimingItem.ForeColor = Color.Red;
		clearTimingItem.Name = Module1.rz<string>(1703393198);
		clearTimingItem.Size = new Size(268, 22);
		clearTimingItem.Text = Module1.rw<string>(-864195342);
		clearTimingItem.Click += OnClearTimingClick;
		resetTimingItem.ForeColor = Color.Red;
		resetTimingItem.Name = Module1.rz<string>(1478322890);
		resetTimingItem.Size = new Size(268, 22);
		resetTimingItem.Text = Module1.rw<string>(1008806726);
		resetTimingItem.Click += OnResetTimingClick;
		removeTimingItem.ForeColor = Color.Red;
		removeTimingItem.Name = Module1.ry<string>(669805943);
		removeTimingItem.Size = new Size(268, 22);
		removeTimingItem.Text = Module1.rx<string>(1760144053);
		removeTimingItem.Click += OnRemoveTimingClick;
		timingSeparator4.Name = Module1.rw<string>(1981995325);
		timingSeparator4.Size = new Size(265, 6);
		setPreviewPointItem.Name = Module1.sa<string>(2125585212);
		setPreviewPointItem.Size = new Size(268, 22);
		setPreviewPointItem.Text = Module1.rz<string>(-987263871);
		setPreviewPointItem.Click += OnSetPreviewPointClick;
		webMenu.DropDownItems.AddRange(new ToolStripItem[]
		{
			beatmapIdItem,
			favouriteItem,
			rankingItem
		});
		webMenu.Name = Module1.rz<string>(953905328);
		webMenu.Size = new Size(43, 20);
		webMenu.Text = Module1.rz<string>(841370174);
		beatmapIdItem.Name = Module1.sa<string>(-785379677);
		beatmapIdItem.Size = new Size(249, 22);
		beatmapIdItem.Text = Module1.ry<string>(-718524589);
		beatmapIdItem.Click += OnBeatmapIdClick;
		favouriteItem.Name = Module1.rz<string>(-837216999);
		favouriteItem.Size = new Size(249, 22);
		favouriteItem.Text = Module1.rz<string>(-724681845);
		favouriteItem.Click += OnFavouriteClick;
		rankingItem.Name = Module1.rz<string>(-2103175274);
		rankingItem.Size = new Size(249, 22);
		rankingItem.Text = Module1.rz<string>(-1953128402);
		rankingItem.Click += OnRankingClick;
		helpMenu.DropDownItems.AddRange(new ToolStripItem[]
		{
			helpItem,
			settingsLinkItem
		});
		helpMenu.Name = Module1.rw<string>(1451758136);
		helpMenu.Size = new Size(44, 20);
		helpMenu.Text = Module1.rz<string>(-11959203);
		helpItem.Name = Module1.rx<string>(-338529836);
		helpItem.Size = new Size(177, 22);
		helpItem.Text = Module1.rx<string>(-1952429306);
		helpItem.Click += OnHelpClick;
		settingsLinkItem.Name = Module1.rw<string>(-494619062);
		settingsLinkItem.Size = new Size(177, 22);
		settingsLinkItem.Text = Module1.ry<string>(-191181818);
		settingsLinkItem.Click += OnSettingsLinkClick;
		AutoScaleDimensions = new SizeF(96f, 96f);
		AutoScaleMode = AutoScaleMode.Dpi;
		Controls.Add(menuStrip);
		Name = Module1.rw<string>(-487281549);
		Size = new Size(800, 24);
		menuStrip.ResumeLayout(false);
		menuStrip.PerformLayout();
		ResumeLayout(false);
		PerformLayout();
	}

	/// <summary>
	/// Passes false to AddTimingPoint, while OnAddTimingPointClick passes true directly. This
	/// wrapper exists so the scheduled call reads this.editor when it runs.
	/// </summary>
	private void AddInheritedPoint()
	{
		this.editor.ObjectToolPanel.AddTimingPoint(false);
	}

	/// <summary>
	/// Opens the timing dialog with TimingSource.BPM. OnToolPanelClick calls the same dialog with
	/// no argument.
	/// </summary>
	private void ApplyBpm()
	{
		this.editor.ObjectToolPanel.ShowTimingDialog(TimingSource.BPM);
	}
}
