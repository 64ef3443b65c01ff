/*
 * Replaces a slider with a run of hit circles placed along its path. When the dialog is shown, it
 * commits the edit state, pushes an undo state and removes the slider. Every later control change
 * calls updateFromUI, which removes the circles it made before and adds new ones. In circle mode a
 * fixed count is spread over the path length; in slider mode the spacing comes from slider
 * velocity, beat length, a multiplier and a per-beat divisor. Paired controls mirror each other,
 * and the firing flag stops them from echoing back.
 */
using Microsoft.Xna.Framework;
using osu_common.Helpers;
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class SnapDialog : BaseForm
{
    /// <summary>
    /// The slider passed in; its start time, path length, velocity and combo flag drive every
    /// generated circle.
    /// </summary>
    private SliderObject beatmap;
    /// <summary>
    /// Set while one control writes to its partner, so the partner's handler returns early. It is
    /// also set in the constructor, so choosing noteFactor there does not regenerate before
    /// OnShown.
    /// </summary>
    private bool firing;
    private double lastPeriod;
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private IContainer components;

    internal SnapDialog(SliderObject q)
    {
        InitializeComponent();

        beatmap = q;
        firing = true;
        // SavedRate 3 or 6 picks index 2, which gives a divisor of 3 in noteCountPerSecond; any
        // other value picks index 3, which gives 4.
        int rule = BeatmapEditorHost.Instance.SavedRate;
        if (rule == 3 || rule == 6)
        {
            noteFactor.SelectedIndex = 2;
        }
        else
        {
            noteFactor.SelectedIndex = 3;
        }
        firing = false;
    }

    protected override void OnShown(EventArgs e)
    {
        // The undo state is pushed while the slider is still in the beatmap, and only then is the
        // slider removed.
        BeatmapEditorHost.Instance.CommitEditState();
        BeatmapEditorHost.Instance.PushUndoState();
        BeatmapEditorHost.Instance.Beatmap.RemoveHitObject(beatmap, false);
        updateFromUI();
        base.OnShown(e);
    }

    private void selectCircles_CheckedChanged(object sender, EventArgs e)
    {
        if (this.selectCircles.Checked)
        {
            selectSliders.Checked = false;
            circlesDistance.Enabled = true;
            circlesSpacing.Enabled = true;
            slidersSpeed.Enabled = false;
            slidersLength.Enabled = false;
            updateFromUI();
        }
    }

    /// <summary>
    /// Clamps the value into the control's range, e.g. 20 on a 1..17 bar becomes 17.
    /// </summary>
    private void setTrackBarValue(TrackBar bar, int value)
    {
        if (value <= bar.Minimum) bar.Value = bar.Minimum;
        else if (value >= bar.Maximum) bar.Value = bar.Maximum;
        else bar.Value = value;
    }

    private void setTrackBarValue(NumericUpDown bar, decimal value)
    {
        if (value <= bar.Minimum) bar.Value = bar.Minimum;
        else if (value >= bar.Maximum) bar.Value = bar.Maximum;
        else bar.Value = value;
    }

    private void slidersSpeed_Scroll(object sender, EventArgs e)
    {
        if (firing) return;
        firing = true;
        // The trackbar holds hundredths, so 150 sets the multiplier to 1.50.
        setTrackBarValue(slidersLength, slidersSpeed.Value * 1E-02M);
        firing = false;
        updateFromUI();
    }

    private void circlesDistance_Scroll(object sender, EventArgs e)
    {
        if (firing) return;
        firing = true;
        // This handler is wired to circlesSpacing.ValueChanged and copies the count onto the
        // trackbar, clamped to 1..17.
        setTrackBarValue(circlesDistance, (int)circlesSpacing.Value);
        firing = false;
        updateFromUI();
    }

    private void cancel_Click(object sender, EventArgs e)
    {
        // Undo is queued on the game scheduler rather than called here; the dialog closes through
        // its Cancel DialogResult.
        VoidDelegate act = BeatmapEditorHost.Instance.Undo;
        GameHost.Scheduler.Add(act);
    }

    private void updateFromUI()
    {
        int time = beatmap.StartTime;
        double length = beatmap.PixelLength;
        double n = noteCountPerSecond();

        double increment;
        int noteCount;
        if (selectCircles.Checked)
        {
            noteCount = (int)circlesSpacing.Value;
            // The first circle sits at 0 and the last at the full length: length 200 with 5
            // circles gives 50, so circles fall at 0, 50, 100, 150, 200. A count of 1 divides by 1
            // and places one circle.
            increment = length / Math.Max(1, noteCount - 1);
        }
        else
        {
            increment = beatmap.SliderVelocity * AudioEngine.BeatLengthAt(time, false) * (double)slidersLength.Value / (n * 1000);
            // Velocity 1.4, beat length 500, multiplier 1 and n 4 give 0.175. For length 100 and
            // increment 25, (101/25) truncates to 4, plus 1 gives 5 circles; the +1 on length lets
            // one land on the end despite rounding.
            noteCount = (int)((length + 1) / increment) + 1;
        }

        if (increment == lastPeriod)
            return;

        double currentPos = 0;
        // Circle timing does not depend on spacing: beat length 500 with n 4 gives 125 between
        // circles.
        double dt = AudioEngine.BeatLengthAt(time, false) / n;

        double actual_time = time;
        // Clearing the earlier generated objects makes each call replace the run instead of
        // stacking a new one.
        if (BeatmapEditorHost.Instance.Selection.GeneratedObjects.Count > 0)
        {
            BeatmapEditorHost.Instance.Beatmap.Remove(BeatmapEditorHost.Instance.Selection.GeneratedObjects.ToArray());
            BeatmapEditorHost.Instance.Selection.GeneratedObjects.Clear();
        }
        for (int i = 0; i < noteCount; i++)
        {
            Vector2 ps = beatmap.GetPositionAtDistance((float)currentPos);
            // Only the first circle carries the slider's new-combo flag.
            HitCircle obj = new HitCircle(ps, (int)actual_time, i == 0 && beatmap.NewCombo, false, false, false, 0);
            BeatmapEditorHost.Instance.Beatmap.Add(obj, false);
            BeatmapEditorHost.Instance.Selection.AddGenerated(obj);
            actual_time += dt;
            currentPos += increment;
        };

        // A single refresh runs after all adds.
        BeatmapEditorHost.Instance.Beatmap.Refresh(true);
    }

    private int noteCountPerSecond()
    {
        // Indexes 0 to 5 map to 1, 2, 3, 4, 6 and 8; any other index, including -1 with nothing
        // selected, gives 1.
        switch (noteFactor.SelectedIndex)
        {
            case 0:
                return 1;
            case 1:
                return 2;
            case 2:
                return 3;
            case 3:
                return 4;
            case 4:
                return 6;
            case 5:
                return 8;
            default:
                return 1;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null))
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void InitializeComponent()
    {
        this.ok = new System.Windows.Forms.Button();
        this.cancel = new System.Windows.Forms.Button();
        this.noteFactor = new System.Windows.Forms.DomainUpDown();
        this.label2 = new System.Windows.Forms.Label();
        this.label1 = new System.Windows.Forms.Label();
        this.slidersLength = new System.Windows.Forms.NumericUpDown();
        this.selectCircles = new System.Windows.Forms.RadioButton();
        this.circlesSpacing = new System.Windows.Forms.NumericUpDown();
        this.selectSliders = new System.Windows.Forms.RadioButton();
        this.slidersSpeed = new System.Windows.Forms.TrackBar();
        this.circlesDistance = new System.Windows.Forms.TrackBar();
        ((System.ComponentModel.ISupportInitialize)(this.slidersLength)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.circlesSpacing)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.slidersSpeed)).BeginInit();
        ((System.ComponentModel.ISupportInitialize)(this.circlesDistance)).BeginInit();
        this.SuspendLayout();
        // 
        // ok
        // 
        this.ok.DialogResult = System.Windows.Forms.DialogResult.OK;
        this.ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.ok.Location = new System.Drawing.Point(12, 138);
        this.ok.Name = "ok";
        this.ok.Size = new System.Drawing.Size(170, 34);
        this.ok.TabIndex = 8;
        this.ok.Text = "Fire!";
        this.ok.UseVisualStyleBackColor = true;
        this.ok.Click += new System.EventHandler((object sender, EventArgs e) =>
        {
            updateFromUI();
            Close();
        });
        // 
        // cancel
        // 
        this.cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        this.cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.cancel.Location = new System.Drawing.Point(188, 138);
        this.cancel.Name = "cancel";
        this.cancel.Size = new System.Drawing.Size(110, 34);
        this.cancel.TabIndex = 9;
        this.cancel.Text = "Cancel";
        this.cancel.UseVisualStyleBackColor = true;
        this.cancel.Click += new System.EventHandler(this.cancel_Click);
        // 
        // noteFactor
        // 
        this.noteFactor.Items.Add("std");
        this.noteFactor.Items.Add("taiko");
        this.noteFactor.Items.Add("ctb");
        this.noteFactor.Items.Add("ctb2");
        this.noteFactor.Items.Add("mania");
        this.noteFactor.Items.Add("mania5");
        this.noteFactor.Location = new System.Drawing.Point(236, 102);
        this.noteFactor.Name = "noteFactor";
        this.noteFactor.Size = new System.Drawing.Size(50, 20);
        this.noteFactor.TabIndex = 7;
        this.noteFactor.Text = "mania";
        this.noteFactor.SelectedItemChanged += new System.EventHandler((object sender, EventArgs e) =>
        {
            if (firing) return;
            updateFromUI();
        });
        // 
        // label2
        // 
        this.label2.AutoSize = true;
        this.label2.Location = new System.Drawing.Point(130, 104);
        this.label2.Name = "label2";
        this.label2.Size = new System.Drawing.Size(99, 15);
        this.label2.TabIndex = 8;
        this.label2.Text = "Current rule set";
        // 
        // label1
        // 
        this.label1.AutoSize = true;
        this.label1.Location = new System.Drawing.Point(286, 54);
        this.label1.Name = "label1";
        this.label1.Size = new System.Drawing.Size(12, 15);
        this.label1.TabIndex = 7;
        this.label1.Text = "x";
        // 
        // slidersLength
        // 
        this.slidersLength.DecimalPlaces = 2;
        this.slidersLength.Increment = new decimal(new int[] {
        1,
        0,
        0,
        65536});
        this.slidersLength.Location = new System.Drawing.Point(236, 57);
        this.slidersLength.Maximum = new decimal(new int[] {
        9,
        0,
        0,
        0});
        this.slidersLength.Minimum = new decimal(new int[] {
        1,
        0,
        0,
        65536});
        this.slidersLength.Name = "slidersLength";
        this.slidersLength.Size = new System.Drawing.Size(50, 20);
        this.slidersLength.TabIndex = 6;
        this.slidersLength.Value = new decimal(new int[] {
        10,
        0,
        0,
        65536});
        this.slidersLength.ValueChanged += new System.EventHandler((object sender, EventArgs e) =>
        {
            if (firing) return;
            firing = true;
            setTrackBarValue(slidersSpeed, (int)(slidersLength.Value * 100M));
            firing = false;
            updateFromUI();
        });
        // 
        // selectCircles
        // 
        this.selectCircles.AutoSize = true;
        this.selectCircles.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.selectCircles.Location = new System.Drawing.Point(12, 12);
        this.selectCircles.Name = "selectCircles";
        this.selectCircles.Size = new System.Drawing.Size(114, 20);
        this.selectCircles.TabIndex = 0;
        this.selectCircles.Text = "Spaced circles";
        this.selectCircles.UseVisualStyleBackColor = true;
        this.selectCircles.CheckedChanged += new System.EventHandler(this.selectCircles_CheckedChanged);
        // 
        // circlesSpacing
        // 
        this.circlesSpacing.Enabled = false;
        this.circlesSpacing.Location = new System.Drawing.Point(236, 12);
        this.circlesSpacing.Minimum = new decimal(new int[] {
        1,
        0,
        0,
        0});
        this.circlesSpacing.Name = "circlesSpacing";
        this.circlesSpacing.Size = new System.Drawing.Size(50, 20);
        this.circlesSpacing.TabIndex = 4;
        this.circlesSpacing.Value = new decimal(new int[] {
        5,
        0,
        0,
        0});
        this.circlesSpacing.ValueChanged += new System.EventHandler(this.circlesDistance_Scroll);
        // 
        // selectSliders
        // 
        this.selectSliders.AutoSize = true;
        this.selectSliders.Checked = true;
        this.selectSliders.FlatStyle = System.Windows.Forms.FlatStyle.System;
        this.selectSliders.Location = new System.Drawing.Point(12, 57);
        this.selectSliders.Name = "selectSliders";
        this.selectSliders.Size = new System.Drawing.Size(119, 20);
        this.selectSliders.TabIndex = 1;
        this.selectSliders.TabStop = true;
        this.selectSliders.Text = "Spaced sliders";
        this.selectSliders.UseVisualStyleBackColor = true;
        this.selectSliders.CheckedChanged += new System.EventHandler((object sender, EventArgs e) =>
        {
            if (selectSliders.Checked)
            {
                selectCircles.Checked = false;
                circlesDistance.Enabled = false;
                circlesSpacing.Enabled = false;
                slidersSpeed.Enabled = true;
                slidersLength.Enabled = true;
                updateFromUI();
            }
        });
        // 
        // slidersSpeed
        // 
        this.slidersSpeed.Location = new System.Drawing.Point(125, 52);
        this.slidersSpeed.Maximum = 500;
        this.slidersSpeed.Minimum = 10;
        this.slidersSpeed.Name = "slidersSpeed";
        this.slidersSpeed.Size = new System.Drawing.Size(104, 45);
        this.slidersSpeed.TabIndex = 5;
        this.slidersSpeed.TickFrequency = 50;
        this.slidersSpeed.Value = 100;
        this.slidersSpeed.Scroll += new System.EventHandler(this.slidersSpeed_Scroll);
        // 
        // circlesDistance
        // 
        this.circlesDistance.Enabled = false;
        this.circlesDistance.LargeChange = 4;
        this.circlesDistance.Location = new System.Drawing.Point(125, 7);
        this.circlesDistance.Maximum = 17;
        this.circlesDistance.Minimum = 1;
        this.circlesDistance.Name = "circlesDistance";
        this.circlesDistance.Size = new System.Drawing.Size(104, 45);
        this.circlesDistance.TabIndex = 3;
        this.circlesDistance.TickFrequency = 4;
        this.circlesDistance.Value = 5;
        this.circlesDistance.ValueChanged += new System.EventHandler((object sender, EventArgs e) =>
        {
            if (firing) return;
            firing = true;
            setTrackBarValue(circlesSpacing, circlesDistance.Value);
            firing = false;
            updateFromUI();
        });
        // 
        // SnapDialog
        // 
        this.AcceptButton = this.ok;
        this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
        this.CancelButton = this.cancel;
        this.ClientSize = new System.Drawing.Size(310, 184);
        this.Controls.Add(this.cancel);
        this.Controls.Add(this.ok);
        this.Controls.Add(this.noteFactor);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.slidersLength);
        this.Controls.Add(this.selectCircles);
        this.Controls.Add(this.circlesSpacing);
        this.Controls.Add(this.selectSliders);
        this.Controls.Add(this.slidersSpeed);
        this.Controls.Add(this.circlesDistance);
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
        this.MaximizeBox = false;
        this.MinimizeBox = false;
        this.Name = "ShineBench";
        this.Text = "Map Benchmark";
        ((System.ComponentModel.ISupportInitialize)(this.slidersLength)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.circlesSpacing)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.slidersSpeed)).EndInit();
        ((System.ComponentModel.ISupportInitialize)(this.circlesDistance)).EndInit();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #endregion

    private System.Windows.Forms.RadioButton selectCircles;
    private System.Windows.Forms.RadioButton selectSliders;
    private System.Windows.Forms.TrackBar circlesDistance;
    /// <summary>
    /// The range 10..500 matches slidersLength times 100, but slidersLength allows up to 9, so 7.00
    /// clamps this bar to 500.
    /// </summary>
    private System.Windows.Forms.TrackBar slidersSpeed;
    private System.Windows.Forms.NumericUpDown circlesSpacing;
    private System.Windows.Forms.NumericUpDown slidersLength;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.DomainUpDown noteFactor;
    private System.Windows.Forms.Button ok;
    private System.Windows.Forms.Button cancel;
}
