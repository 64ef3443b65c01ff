/*
 * Runs one MigrationStep on a BackgroundWorker while showing a progress bar. The constructor picks
 * the DoWork handler for the step and starts the worker at once. The work method reports a
 * percentage per file, Worker_ProgressChanged moves the bar, and Worker_RunWorkerCompleted shows
 * any error, sets DialogResult to Abort in that case, and closes the form. A step with no matching
 * case attaches no work, so the worker completes straight away and the form closes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

public class MaintenanceForm : BaseForm {
	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.ProgressBar progressBar;

	private System.Windows.Forms.Label statusLabel;

	private System.ComponentModel.BackgroundWorker worker = new System.ComponentModel.BackgroundWorker();

	public MaintenanceForm(MigrationStep step)
	{

		InitializeComponent();

		switch (step) {

			case MigrationStep.AvatarFix:
				worker.DoWork += new System.ComponentModel.DoWorkEventHandler(DeleteAvatarCache);
				break;
			case MigrationStep.RestoreLocalScoresFromReplays:
				worker.DoWork += new System.ComponentModel.DoWorkEventHandler(RestoreScoresFromReplays);
				break;

		}
		// ReportProgress throws unless WorkerReportsProgress is true, so it is set before the
		// worker starts.
		worker.WorkerReportsProgress = true;
		worker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(Worker_ProgressChanged);
		worker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(Worker_RunWorkerCompleted);
		worker.RunWorkerAsync();

	}

	private void Worker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
	{

		// An exception thrown in DoWork arrives here as e.Error; Abort lets the caller tell
		// failure from normal completion.
		if (e.Error != null) {
			MessageBox.Show(this, e.Error.Message);
			this.DialogResult = DialogResult.Abort;
		}

		Close();

	}

	private void Worker_ProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e)
	{

		progressBar.Value = e.ProgressPercentage;

	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void DeleteAvatarCache(object sender, System.ComponentModel.DoWorkEventArgs e)
	{

		if (System.IO.Directory.Exists("AVATAR_DIRECTORY_PLACEHOLDER")) {

			String[] files = System.IO.Directory.GetFiles("AVATAR_DIRECTORY_PLACEHOLDER");
			int count = files.Length;

			for (int i = 0; i < count; i++) {
				System.IO.File.Delete(files[i]);
				// Reports the percentage of files done before this one; with 4 files it reports 0,
				// 25, 50 and 75.
				worker.ReportProgress((int)((float)i / (float)count * 100f));
			}
			// The recursive delete also removes subfolders, which GetFiles above does not list.
			System.IO.Directory.Delete("AVATAR_DIRECTORY_PLACEHOLDER", true);

		}

	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void RestoreScoresFromReplays(object sender, System.ComponentModel.DoWorkEventArgs e) {

		// The in-memory scores are cleared first, so if the replay folder is missing they are left
		// empty.
		ScoreStore.scoresByBeatmap.Clear();

		if (!System.IO.Directory.Exists("REPLAY_DIRECTORY_PLACEHOLDER")) {

			return;

		}

		String[] files = System.IO.Directory.GetFiles("REPLAY_DIRECTORY_PLACEHOLDER");
		int length = files.Length;

		for (int i = 0; i < length; i++)
		{

			String file = files[i];

			// An exception from a single file ends the whole step and reaches
			// Worker_RunWorkerCompleted as an error.
			ScoreStore.LoadScoreFromFile(file, false);
			worker.ReportProgress((int)((float)i / (float)length * 100f));

		}

	}

	private void MaintenanceForm_Load(object sender, System.EventArgs e)
	{
	}

	protected override void Dispose(bool disposing)
	{

		if (disposing && this.components != null) {

			this.components.Dispose();

		}

		base.Dispose(disposing);

	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{

		progressBar = new System.Windows.Forms.ProgressBar();
		statusLabel = new System.Windows.Forms.Label();
		this.SuspendLayout();
		progressBar.Location = new System.Drawing.Point(12, 37);
		progressBar.Name = "\u0073\u0031\u0030\u0056\u0065\u0065\u006b\u0071\u0069\u006f\u006a\u0078\u006c\u0070\u007a\u004d\u0069\u0032\u0039\u0077\u006c\u0063\u0067\u0076\u0071\u0038\u0065\u006a\u0064\u0078\u006c\u0037\u0079\u004b\u0037\u004b\u0034\u0035\u0077\u0044\u005a\u0069\u0067\u0038\u0033\u0056\u004c\u0041\u004a\u0032";
		progressBar.Size = new System.Drawing.Size(344, 26);
		progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
		progressBar.TabIndex = 0;
		statusLabel.AutoSize = true;
		statusLabel.Location = new System.Drawing.Point(13, 9);
		statusLabel.Name = "\u006c\u0062\u006c\u0050\u0078\u0068\u0031\u0062\u006d\u0044\u0065\u0045\u0067\u0045\u0061\u0064\u0077\u0031\u0076\u006c\u0066\u0065\u006c\u0064\u005a\u006b\u0044\u0073\u0079\u006c\u0036\u0046\u0077\u0075";
		statusLabel.Size = new System.Drawing.Size(282, 13);
		statusLabel.TabIndex = 1;
		statusLabel.Text = "\u004c\u006f\u0061\u0064\u0069\u006e\u0067\u0020\u6e2d\u6b3c\u6c33\u6e79\u6c3a\u6b28\u6b44\u6b64\u6b3d\u6b44\u6b5a\u6b69\u6b3d\u6e17\u6b3a\u6b53\u6902\u6e17\u663d\u696e\u6f2c\u692e\u6077\u7931\u7628\u6267\u5e02\u5c0d\u5e23\u5e04\u5c0c\u590f\u5e03\u5ddf\u5cc8\u6055\u5d2a\u5c20\u5d18\u5cee\u66d0\u0064\u004c\u0068\u0043\u0065\u0051\u036fZ\u004c\u006c\u0039\u0038\u004b\u02e6\u01efz\u03d8\u03a6\u2e25W9\u0132t\u013dP\u007ci\u0074d\u038e l\u030b\u2ee9E\u0518z\u055bf\u2e56\u2c46\u0100[\x0342\u1a80\u2732\u1121[\u0100P\u04aaC' \u2c35D\u250c:\u246cC\u24dc\u2618";
		this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		this.ClientSize = new System.Drawing.Size(368, 78);
		this.ControlBox = false;
		this.Controls.Add(this.statusLabel);
		this.Controls.Add(this.progressBar);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "\u006b\u006d\u0077\u0032\u0063\u004e\u0048\u0047\u0076\u004d\u0075\u0078\u0039\u0072\u0057\u0075\u0073";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
		this.Text = "\u0101W\u0294\u0160\u0114";
		this.Load += new System.EventHandler(this.MaintenanceForm_Load);
		this.ResumeLayout(false);
		this.PerformLayout();

	}
}
