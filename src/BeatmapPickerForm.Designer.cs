using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

internal partial class BeatmapPickerForm
{
    private Button buttonOk;
    private IContainer components;
    private ListBox listBox1;
    private TextBox textBox1;
    private Button buttonCancel;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
        if (disposing && (components != null)) components.Dispose();

        base.Dispose(disposing);
    }

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        this.textBox1 = new TextBox();
        listBox1 = new ListBox();
        buttonOk = new Button();
        buttonCancel = new Button();
        SuspendLayout();

        textBox1.Dock = DockStyle.Top;
        textBox1.Location = new Point(0, 0);
        textBox1.Name = "textBoxTop";
        textBox1.Size = new Size(314, 20);
        textBox1.TabIndex = 0;
        textBox1.TextChanged += new EventHandler(textBox1_TextChanged);
        textBox1.KeyDown += 
            (s, e) =>
            {
                  e.SuppressKeyPress = true; // Avoid the 'ding'..
                  switch (e.KeyCode)
                  {
                      case Keys.Up:
                           SelectIndex(listBox1.SelectedIndex - 1);
                           break;

                      case Keys.Down:
                           SelectIndex(listBox1.SelectedIndex + 1);
                           break;

                      case Keys.Enter:
                           DialogResult = DialogResult.OK;
                           Close();
                           break;

                      case Keys.PageUp:
                           break;

                      case Keys.PageDown:
                           break;

                      default:
                           e.SuppressKeyPress = false;
                           break;
                  }
            };

        listBox1.BorderStyle = BorderStyle.None;
        listBox1.Dock = DockStyle.Bottom;
        listBox1.FormattingEnabled = true;
        listBox1.Location = new Point(0, 56);
        listBox1.Name = "scoreListBoxBottom";
        listBox1.Size = new Size(314, 247);
        listBox1.TabIndex = 2;
        listBox1.SelectedIndexChanged += new EventHandler(OnTextFocus);
        listBox1.DoubleClick += new EventHandler(buttonOk_Click);

        buttonOk.Location = new Point(4, 22);
        buttonOk.Name = "buttonOk";
        buttonOk.Size = new Size(197, 30);
        buttonOk.TabIndex = 3;
        buttonOk.Text = "Ok";
        buttonOk.UseVisualStyleBackColor = true;
        buttonOk.Click += new EventHandler(ListBoxDoubleClicked);

        buttonCancel.DialogResult = DialogResult.Cancel;
        buttonCancel.Location = new Point(207, 22);
        buttonCancel.Name = "buttonCancel";
        buttonCancel.Size = new Size(104, 30);
        buttonCancel.TabIndex = 4;
        buttonCancel.Text = "Cancel";
        buttonCancel.UseVisualStyleBackColor = true;
        buttonCancel.Click += new EventHandler(ButtonCancelClick);

        AutoScaleDimensions = new SizeF(96F, 96F);
        AutoScaleMode = AutoScaleMode.Dpi;
        CancelButton = buttonCancel;
        ClientSize = new Size(314, 303);
        Controls.Add(buttonCancel);
        Controls.Add(buttonOk);
        Controls.Add(listBox1);
        Controls.Add(textBox1);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ScoreListDialog";
        ShowIcon = false;
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Score Search";
        ResumeLayout(false);
        PerformLayout();
    }
}
