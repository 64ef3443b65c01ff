using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using osu.GameModes.Edit.AiMod;

/// <summary>
/// The report window of the automatic modding check. It runs every ruleset (the game's own and
/// the plugins the loader finds) over the open difficulty and lists what they report, most
/// serious first. A report is greyed out once its problem has been mended; double-clicking one
/// goes to its time and selects its objects, which the editor then outlines on the playfield.
/// </summary>
internal class ObjectEditor : BaseForm
{
    /// <summary>
    /// The reports of the last check, by the kind of ruleset that made them. Every kind has a list.
    /// </summary>
    internal Dictionary<AiModType, List<AiReport>> ReportsByType = new Dictionary<AiModType, List<AiReport>>();

    private readonly BeatmapEditorHost editor;

    private readonly AiModLoader loader;

    private readonly List<AiModRuleset> rulesets = new List<AiModRuleset>();

    private readonly ListView reportList;

    private readonly Label summaryLabel;

    private int nextCorrectionCheck;

    private static readonly Microsoft.Xna.Framework.Graphics.Color OutlineColour = new Microsoft.Xna.Framework.Graphics.Color(255, 80, 80, 110);

    internal ObjectEditor(BeatmapEditorHost host)
    {
        editor = host;

        Text = "AiMod";
        ClientSize = new Size(460, 320);
        MinimumSize = new Size(300, 200);
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;

        summaryLabel = new Label();
        summaryLabel.Dock = DockStyle.Top;
        summaryLabel.Height = 22;
        summaryLabel.TextAlign = ContentAlignment.MiddleLeft;

        reportList = new ListView();
        reportList.Dock = DockStyle.Fill;
        reportList.View = View.Details;
        reportList.FullRowSelect = true;
        reportList.HideSelection = false;
        reportList.Columns.Add("Time", 80);
        reportList.Columns.Add("Type", 80);
        reportList.Columns.Add("Problem", 280);
        reportList.ItemActivate += OnReportActivated;

        Button refreshButton = new Button();
        refreshButton.Text = "Check again";
        refreshButton.Dock = DockStyle.Bottom;
        refreshButton.Click += delegate { RefreshReports(); };

        Controls.Add(reportList);
        Controls.Add(summaryLabel);
        Controls.Add(refreshButton);

        rulesets.Add(new ErrorsRuleset());
        rulesets.Add(new UnsnapRuleset());
        rulesets.Add(new SpacingRuleset());
        rulesets.Add(new StyleRuleset());
        loader = new AiModLoader();
        rulesets.AddRange(loader.Rulesets);
        // The difficulty ruleset reads the other kinds' reports, so it runs last.
        rulesets.Add(new DifficultyRuleset());
    }

    /// <summary>
    /// Checks the open difficulty again with every ruleset and lists the reports.
    /// </summary>
    internal void RefreshReports()
    {
        ReportsByType.Clear();
        foreach (AiModType type in Enum.GetValues(typeof(AiModType)))
            ReportsByType[type] = new List<AiReport>();

        // The placement preview is not part of the map.
        editor.Selection.fys();
        List<HitObject> hitObjects = editor.Beatmap.HitObjects.FindAll(o => !o.IsGhost);

        foreach (AiModRuleset ruleset in rulesets)
        {
            try
            {
                ReportsByType[ruleset.Type].AddRange(ruleset.Run(hitObjects));
            }
            catch (Exception e)
            {
                // A failing plugin must not take the editor down; its failure is what it reports.
                ReportsByType[ruleset.Type].Add(new AiReport(Severity.Warning, e.Message));
            }
        }
        FillList();
    }

    private void FillList()
    {
        List<KeyValuePair<AiModType, AiReport>> all = new List<KeyValuePair<AiModType, AiReport>>();
        foreach (KeyValuePair<AiModType, List<AiReport>> kind in ReportsByType)
            foreach (AiReport report in kind.Value)
                all.Add(new KeyValuePair<AiModType, AiReport>(kind.Key, report));
        all.Sort((a, b) => a.Value.Severity != b.Value.Severity ? b.Value.Severity.CompareTo(a.Value.Severity) : a.Value.Time.CompareTo(b.Value.Time));

        reportList.BeginUpdate();
        reportList.Items.Clear();
        foreach (KeyValuePair<AiModType, AiReport> entry in all)
        {
            AiReport report = entry.Value;
            ListViewItem item = new ListViewItem(report.Time < 0 ? "-" : string.Format("{0:00}:{1:00}:{2:000}", report.Time / 60000, report.Time % 60000 / 1000, report.Time % 1000));
            item.SubItems.Add(entry.Key.ToString());
            item.SubItems.Add(report.Information);
            item.ForeColor = report.Severity == Severity.Unacceptable ? Color.Red : SystemColors.WindowText;
            item.Tag = report;
            reportList.Items.Add(item);
        }
        reportList.EndUpdate();
        summaryLabel.Text = all.Count == 0 ? "No problems found." : string.Format("{0} problem(s) found.", all.Count);
    }

    /// <summary>
    /// Goes to the report's time and selects the objects it is about.
    /// </summary>
    private void OnReportActivated(object sender, EventArgs e)
    {
        if (reportList.SelectedItems.Count == 0)
            return;
        AiReport report = (AiReport)reportList.SelectedItems[0].Tag;
        if (report.Time >= 0)
            AudioEngine.SeekTo(report.Time);
        if (report.RelatedHitObjects.Count == 0)
            return;
        editor.ChangeMode(EditorMode.Compose);
        editor.DeselectAll();
        foreach (HitObject hitObject in report.RelatedHitObjects)
        {
            if (editor.Beatmap.HitObjects.Contains(hitObject))
                editor.Selection.AddObject(hitObject);
        }
    }

    /// <summary>
    /// Called as the editor draws: outlines on the playfield the objects of the selected report,
    /// and every half second greys out the reports whose problems have been mended.
    /// </summary>
    internal void DrawReportHighlights()
    {
        if (IsDisposed || !Visible)
            return;

        if (GameHost.Time >= nextCorrectionCheck)
        {
            nextCorrectionCheck = GameHost.Time + 500;
            foreach (ListViewItem item in reportList.Items)
            {
                AiReport report = (AiReport)item.Tag;
                if (report.HasBeenCorrected && item.ForeColor != SystemColors.GrayText)
                    item.ForeColor = SystemColors.GrayText;
            }
        }

        if (reportList.SelectedItems.Count == 0)
            return;
        AiReport selected = (AiReport)reportList.SelectedItems[0].Tag;
        float radius = BeatmapData.HitObjectRadius * GameHost.FieldRatio;
        foreach (HitObject hitObject in selected.RelatedHitObjects)
        {
            if (!hitObject.IsWithinDisplayWindow)
                continue;
            Microsoft.Xna.Framework.Vector2 centre = GameHost.FieldToScreen(hitObject.Position);
            Microsoft.Xna.Framework.Vector2 corner = new Microsoft.Xna.Framework.Vector2(radius, radius);
            GameHost.Renderer.DrawBand(centre - corner, centre + corner, OutlineColour);
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
            loader.Dispose();
        base.Dispose(disposing);
    }
}
