/*
 * Drives a sign-in dialog: the user edits a username and password, LoginButton_Click writes them
 * into ConfigManager and locks the input, and the outcome arrives later through
 * BanchoClient.LoginResult, which closes the form on success or reopens the input on failure. The
 * username and password hash captured at construction let Cancel put the stored credentials back.
 * When no user is logged in, the form runs in single-button mode, where the logout button acts as
 * the cancel control and stays clickable while a login is pending. Closing the form unhooks the
 * event and pushes the stored username to GameHost.LocalUser.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using osu_common.Helpers;

internal class LoginForm : BaseForm {
	/// <summary>
	/// Credentials as stored when the form opened; CancelButton_Click writes them back into
	/// ConfigManager.
	/// </summary>
	private string originalUsername;

	private string originalPasswordHash;

	/// <summary>
	/// Set only in the constructor, when no user is logged in; it changes how InputEnabled treats
	/// the logout button.
	/// </summary>
	private bool singleButtonMode;

	private System.ComponentModel.IContainer components;

	private System.Windows.Forms.Button loginButton;

	private System.Windows.Forms.Label firstCaptionLabel;

	private System.Windows.Forms.Label secondCaptionLabel;

	private System.Windows.Forms.Button logoutButton;

	private System.Windows.Forms.TextBox usernameTextBox;

	private System.Windows.Forms.TextBox passwordTextBox;

	private System.Windows.Forms.LinkLabel webLinkLabel;

	private System.Windows.Forms.Label statusLabel;

	private System.Windows.Forms.GroupBox credentialsGroupBox;

	private System.Windows.Forms.Button cancelButton;

	private System.Windows.Forms.Label headerLabel;

	/// <summary>
	/// False only between LoginButton_Click and the next handler that unlocks input, so the click
	/// handlers read it to tell an idle form from a pending login.
	/// </summary>
	private bool InputEnabled {
		get {
			return this.credentialsGroupBox.Enabled;
		}
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		set {
			this.loginButton.Enabled = value;
			this.credentialsGroupBox.Enabled = value;
			// In single-button mode the logout button is never disabled; its caption is swapped
			// instead, so it can still be clicked to abandon a pending login.
			if (this.singleButtonMode) {
				this.logoutButton.Text = value ? "\u005a\u006b\u0062\u0071\u006c\u0068\u0059\u0073\u0059\u0064\u0079\u006f\u0041\u0050\u0073\u0051\u0034\u0057\u0055\u0045\u0066\u0034\u0038\u004f\u004d\u0073\u0032\u004d\u006d\u004c\u0079\u004a\u0041\u0062\u004e\u0064\u0076\u00694\u0054\u006bO\u0034Bo\x01c2z\u03e3S\u1daa;\\\u28a2\u033ej\u1541\u036d\u386bV\u02ba\x0390\u2d1cV\"\u209a\u27d0C\u1b95\u28b1~A\x0006\u1afbP\u02a0C\u0784;\\\u28a2\u033ej\u1541\u036d\u386bV\u02ba\x0390\u2d1cV\"\u209a\u27d0C\u1b95\u28b1~A\x0006\u1afbP\u02a0C\u0784=]A\u0071\u02dag\u03c9>B\x01c5" : "\u0043\u0061\u006e\u0063\u0065\u006c\u005bR\u1587\u0006~\u1c0f\u0024\u061f`\u0626J\u2bcd.\u026d\u18b1 \u1eed|\u295bz\u7190\u7821T\u7e68\u776a\u012fOrK\u444c\xffp1\x001/&\x0364\u2b5b9\"\u2771\x400E\u03ee\x01fv\u52cd'\u27c9\"\u1f86'\x001N\u03ee\x01fv\u52cd'\u27c9\"\u1f86'\x001O\u2d93'\u2772\u028ac\u049e&TK\u2399\x01cv\u52cd'\u27c9\"\u1f86&\x0349\u02a7A\u0505<RKd\u2a34\u2698 \u02a2\'w'\u27c8z\u25e9{Y\u1fa9\x403\u2130\u017e\u88c4L\u10b3t\u0413r\u60c3\x00570\u024b\u0017r\u20e8\u06e9\u0003&\x0372A\u0266\x03d1\u0505<R K3\x0350";
			}
			else {
				// Otherwise it is locked with the rest of the input, leaving the cancel button as
				// the way to interrupt a pending login.
				this.logoutButton.Enabled = value;
			}
		}
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal LoginForm()
	{
		InitializeComponent();
		// The handler is attached to an event reached through the type name, which is why
		// LoginForm_FormClosed removes it again.
		BanchoClient.LoginResult += new System.EventHandler(this.BanchoClient_LoginResult);
		this.originalUsername = ConfigManager.Username;
		this.originalPasswordHash = ConfigManager.PasswordHash;
		this.usernameTextBox.Text = ConfigManager.Username;
		// With no session, the logout button becomes the form's cancel button and is widened to
		// 180 pixels while the cancel button is hidden.
		if (!GameHost.IsLoggedIn) {
			this.singleButtonMode = true;
			this.logoutButton.Text = "\u004c\u006f\u0067X\u7980A\u234f\xffc\u272c\x00c3\u060e(\u06dbC\u04f3'\u0652B\u04c1qz\u2ee3\u25f9";
			this.CancelButton = this.logoutButton;
			this.logoutButton.Size = new System.Drawing.Size(180, this.logoutButton.Size.Height);
			this.cancelButton.Visible = false;
		}
		else {
			// When already logged in, the password box gets a fixed literal, not anything derived
			// from the stored hash; this also gives UpdateLoginButtonState a non-empty password.
			this.passwordTextBox.Text = "\u024f\u0111\u0402\u002f\u03efD\u042c\xf7\u27e6\u197d\u0213Z\u22f2(\u01c3d\u7ebb\u1c47T\u016e\u0448.\u04b4\u000bd\u250b\u0355\u07684!\u0362h\\\u02e7p\x0463h\u1f42-\u0270h\x0362|\u051e\u0301\u673e\u00ad\u0178~\"\u280f\u022e\u1988\u24e7t\u60c4\u20c8A\xff6@q\u272c\u02e2p\u82a6\u023eG\u2086\u2e04<\u2032==\u2063\u2352\u2f88t\x0350\u77ec\u007f\u0234\u02ee\u20da\u299e\u005c\u289e3\u2f5f\xffI\u2630R\u02d0?\u0232\u0162\"[\u02a3 \u274a\u1600]\u000b\u2f74T\u01b8\u214e+\x01d3\x0398k\u2cb8\u0450\x01d3\u0398\\\u27de\u0022\u2759\u1c49\u0763i\u753a<\u1a75X\u1dbb\u04a2\u0651(\u00d2\u26b4\u2e3a\u2bf4-q\u7336\xf7\u82d4}\x036d\u2028[\u27dd\u1b5d$\u1747I\u1a2cx\u018c\u0005\u0192\x0352!$\u2dea-\u06e8+\u2b5fv\r^\u281c.\u2aa6>+?\u092f\u1bd9.)\u12ce\u2e0d";
		}
		// Called explicitly because TextChanged fires only when a value actually changes, for
		// example when the stored username is empty.
		this.UpdateLoginButtonState();
		if (this.usernameTextBox.Text.Length > 0) {
			this.usernameTextBox.SelectAll();
		}
	}

	/// <summary>
	/// Login is possible only with both boxes non-empty; username "a" with an empty password leaves
	/// the button disabled.
	/// </summary>
	private void UpdateLoginButtonState()
	{
		this.loginButton.Enabled = (this.usernameTextBox.Text.Length > 0 && this.passwordTextBox.Text.Length > 0);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void LoginButton_Click(object sender, System.EventArgs e)
	{
		this.statusLabel.Text = "\u0076\u026c\u0052o\u0050\x0266\u2410\u2766\x031d\u00e2\u01d9\xf7\x0258\u0112c\u02c4\u00eb\u0103X s\xde\x005d\x0142\u1bb2\x02b4t\u2395\u1cf4\u165b\u2aa4#\u229d\u17ac^\u1660/\u0243\u1e5b\u28c3\u2ca0\u2d1b@\u2898%\u1856+\x007;\u01e2\u00ad\u02d4\u0681\x7f\"\x0295U\u2b9b\u01d8\u0501`B\u2e236\u2c41>\u2e75-";
		// Input stays locked until OnLoginFailed, OnLoginSucceeded, LogoutButton_Click or
		// CancelButton_Click unlocks it.
		this.InputEnabled = false;
		// Unless the box still holds this fixed literal, the stored hash is replaced by the MD5
		// string of the typed text; with the literal, the previous hash is kept.
		if (this.passwordTextBox.Text != "\u0644\u2fe0S\u17ab6\u0600\u0009\u01c1q\u1f6e\u0004B\u0628\u0772~\u2b31\u003b\u1e08.W\u1f3bh\u1894\u0330\u2292nR\u06d3\u120d=\u29a7*\u2fc2+\u2601\u09dd\u2b02_g3\u0003\u20c2?" + "\u0067\u005d\u0101C\u213ax\u060aj") {
			ConfigManager.PasswordHash = CryptoHelper.GetMd5String(this.passwordTextBox.Text);
		}
		ConfigManager.Username = this.usernameTextBox.Text;
		// No login call is made from this form; it waits for the LoginResult handler.
		BanchoClient.FailedAttempts = 0;
		BanchoClient.als = false;
	}

	private void BanchoClient_LoginResult(object sender, System.EventArgs e)
	{
		// Any exception from the cast or from Invoke, for example once the form's handle is gone,
		// is dropped.
		try {
			// The event passes the success flag as its sender, boxed as a bool; Invoke runs the
			// chosen method on the form's UI thread so controls can be changed.
			if ((bool)sender) {
				base.Invoke(new VoidDelegate(this.OnLoginSucceeded));
			}
			else {
				base.Invoke(new VoidDelegate(this.OnLoginFailed));
			}
		}
		catch {
		}
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void OnLoginFailed()
	{

		this.InputEnabled = true;
		// Clearing a non-empty password fires TextChanged, which disables the login button that
		// the line above just re-enabled.
		this.passwordTextBox.Text = string.Empty;
		this.statusLabel.Text = "\u0069Mu\x004cyq>4 \u225b.\x0109\xffj\x04fc\x008b\u4f85\x007f\u9abf\u8c72g\ubcbaI|\u1409\u04dbg\x078b)\x02f3\u04bey\x02f4=\u25bc1\x00a9\u002fcF\u019d2\u1f28\x270.}\u21eeb\u2c2e";
		this.passwordTextBox.Focus();

	}

	private void OnLoginSucceeded()
	{

		this.InputEnabled = true;
		// Closing raises FormClosed, which unhooks LoginResult and copies the username to the
		// local user.
		base.Close();

	}

	private void LogoutButton_Click(object sender, System.EventArgs e)
	{
		// Stored credentials are wiped whether or not a login is pending.
		BanchoClient.amd();
		ConfigManager.Username = string.Empty;
		ConfigManager.PasswordHash = string.Empty;

		// When idle the form closes; with a login pending, reachable while the button stays
		// enabled in single-button mode, only the input is unlocked.
		if (this.InputEnabled) {
			base.Close();
		}
		else {
			this.InputEnabled = true;
		}
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void WebLinkLabel_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
	{
		// The address is built by appending a fixed path to AppConstants.RootDirectory.
		GameHost.OpenUrl(AppConstants.RootDirectory + "\u04813&`ICC.-L\"]\u20e4B\u11d2\x05bd0\u02c7\xf7Y\x74c7\u1535C\u02f5t");
	}

	private void UsernameTextBox_TextChanged(object sender, System.EventArgs e)
	{
		this.UpdateLoginButtonState();
	}

	private void PasswordTextBox_TextChanged(object sender, System.EventArgs e)
	{
		this.UpdateLoginButtonState();
	}

	private void CancelButton_Click(object sender, System.EventArgs e)
	{
		// The hash is always restored, the username only when it differs from the original.
		if (ConfigManager.Username != this.originalUsername) {
			ConfigManager.Username = this.originalUsername;
		}
		ConfigManager.PasswordHash = this.originalPasswordHash;
		// If a login is pending, BanchoClient.alw(true) is called and the input is unlocked
		// instead of closing the form.
		if (this.InputEnabled) {
			base.Close();
		}
		else {
			BanchoClient.alw(true);
			this.InputEnabled = true;
		}
	}

	private void LoginForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
	{

		// Without removing the handler, the event would keep referencing this form after it
		// closes.
		BanchoClient.LoginResult -= new System.EventHandler(this.BanchoClient_LoginResult);
		GameHost.LocalUser.Username = ConfigManager.Username;
		GameHost.LocalUser.ForceRefresh();

	}

	protected override void Dispose(bool disposing)
	{

		if (disposing && this.components != null) {
			this.components.Dispose();
		}
		base.Dispose(disposing);

	}

	/// <summary>
	/// Builds the controls, with texts and layout applied from the form's resources by key. Enter
	/// triggers loginButton through AcceptButton; the constructor can override CancelButton because
	/// it runs after this method.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private void InitializeComponent()
	{

		System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
		this.loginButton = new System.Windows.Forms.Button();
		this.cancelButton = new System.Windows.Forms.Button();
		this.headerLabel = new System.Windows.Forms.Label();
		this.credentialsGroupBox = new System.Windows.Forms.GroupBox();
		this.usernameTextBox = new System.Windows.Forms.TextBox();
		this.firstCaptionLabel = new System.Windows.Forms.Label();
		this.statusLabel = new System.Windows.Forms.Label();
		this.secondCaptionLabel = new System.Windows.Forms.Label();
		this.webLinkLabel = new System.Windows.Forms.LinkLabel();
		this.passwordTextBox = new System.Windows.Forms.TextBox();
		this.logoutButton = new System.Windows.Forms.Button();
		this.credentialsGroupBox.SuspendLayout();
		base.SuspendLayout();
		componentResourceManager.ApplyResources(this.loginButton, "\u006c\u1f3f\u0023\u281bi\u1bf4\x2d9X\x06290i9\u0129\u2042");
		this.loginButton.Name = "\u006c\u1f3f\u0023\u281bi\u1bf4\x2d9X\x06290i9\u0129\u2042";
		this.loginButton.UseVisualStyleBackColor = true;
		this.loginButton.Click += new System.EventHandler(this.LoginButton_Click);
		this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		componentResourceManager.ApplyResources(this.cancelButton, "\u00a0\bB");
		this.cancelButton.Name = "\u02c6\x07_\u01d0@%\u07712";
		this.cancelButton.UseVisualStyleBackColor = true;
		this.cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
		this.headerLabel.BackColor = System.Drawing.SystemColors.ControlLightLight;
		componentResourceManager.ApplyResources(this.headerLabel, "\u0016\u02e7\u25afA\x0316R\x00f3e\u0215ecH\xf7\u013b\u0505(\u00cf\u1fb4&\u1c8dJ\x07Z\u0578\u09e1Z9\u0334n\u25e5\x02ddLu\u0268>&\u0611RG\u0080a7HU");
		this.headerLabel.Name = "\x01funLyu96\u0117\u022d\xffb\u2015\x2012a\x2080\u0232p\xffcq\x07>#\u0095\x06\"C\u7484\u2e29D\x02ec\u0769\x05c\"\xf7\u60f0\u07b9\x29973~\u7270Jk\x0075c\u001b";
		this.credentialsGroupBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
		this.credentialsGroupBox.Controls.Add(this.usernameTextBox);
		this.credentialsGroupBox.Controls.Add(this.firstCaptionLabel);
		this.credentialsGroupBox.Controls.Add(this.statusLabel);
		this.credentialsGroupBox.Controls.Add(this.secondCaptionLabel);
		this.credentialsGroupBox.Controls.Add(this.webLinkLabel);
		this.credentialsGroupBox.Controls.Add(this.passwordTextBox);
		this.credentialsGroupBox.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		componentResourceManager.ApplyResources(this.credentialsGroupBox, "\u269b\u2a13\x377&\u008d\xff1@\u00d70\u2a70\x65[\u00d3.\x06x/m\u01acl\x05\"N5\u005bBn");
		this.credentialsGroupBox.Name = "\x075\x70a\u05e7\u30b0wb4\x035\u02b5t\u0168q\u0127\x05_\u8bab\u2a77\u0068\u02c8?\u01e6\u1b71\u0486eZ\u02ea+GMf";
		this.credentialsGroupBox.TabStop = false;
		componentResourceManager.ApplyResources(this.usernameTextBox, "\u2b93\u0030\u0024\u2b1d\x0735`IF\u07eb\u2ad7 \u2007/\u4cb2\x02byRWc\u0283_\"w\u02c3}<tI\x4e78\u0034\u02cfg\x02de6 \u2c25U\u12283#\u0260");
		this.usernameTextBox.Name = "\u2b93\u0030\u0024\u2b1d\x0735`IF\u07eb\u2ad7 \u2007/\u4cb2\x02byRWc\u0283_\"w\u02c3}<tI\x4e78\u0034\u02cfg\x02de6 \u2c25U\u12283#\u0260";
		this.usernameTextBox.TextChanged += new System.EventHandler(this.UsernameTextBox_TextChanged);
		componentResourceManager.ApplyResources(this.firstCaptionLabel, "\"\u0007(?Ieo{\u44c9I\x2dw;h\u0007%\u001a\u0100\u001a)'V\xf79 \x00c4EEX\u03f7\u022d\x02b3~.+\x022aq@?\u009b\u070c\x7f\u21c9");
		this.firstCaptionLabel.Name = "\x004d\x004c\u0044d\x058c\u195b\xffb\x4026[\u7981v1\u2882\u07d7\x4080>";
		componentResourceManager.ApplyResources(this.statusLabel, "R;@h%\0062Q\u04a0\x2046{\"T|U\u1415EnH\u01a2S;`E\u43c9");
		this.statusLabel.Name = "R;@h%\0062Q\u04a0\x2046{\"T|U\u1415EnH\u01a2S;`E\u43c9";
		componentResourceManager.ApplyResources(this.secondCaptionLabel, "g5\u009f\x057,L\u000c4\u07860{4%");
		this.secondCaptionLabel.Name = "g5\u009f\x057,L\u000c4\u07860{4%";
		this.webLinkLabel.ActiveLinkColor = System.Drawing.SystemColors.Highlight;
		componentResourceManager.ApplyResources(this.webLinkLabel, "\u0198V\u21efF\x0228\"0FD\xffd}]74\xf76%F-\x001yPow\x0300q\u01b2[\x00de\u2f20");
		this.webLinkLabel.LinkColor = System.Drawing.SystemColors.HotTrack;
		this.webLinkLabel.Name = "\x00cb\u3e1a\u0267R\u02cc'+zG\x0017\x00e9Tm3wX&G\x1952\x008f\u3416@\u0423";
		this.webLinkLabel.TabStop = true;
		this.webLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.WebLinkLabel_LinkClicked);
		componentResourceManager.ApplyResources(this.passwordTextBox, "\u029f\u079d\u2f58\u009d\u079a\u19df\u037f$\'\u528f+.'Y");
		this.passwordTextBox.Name = "\x0754\u5c3c";
		this.passwordTextBox.TextChanged += new System.EventHandler(this.PasswordTextBox_TextChanged);
		componentResourceManager.ApplyResources(this.logoutButton, "\x0609\x1c34\x29b0\x2429>HH\u0264\u1401\u6ef4\u53f3]\x0041NJ\u477b");
		this.logoutButton.Name = "\x0034B\u48924\u271f#";
		this.logoutButton.UseVisualStyleBackColor = true;
		this.logoutButton.Click += new System.EventHandler(this.LogoutButton_Click);
		this.AcceptButton = this.loginButton;
		this.AutoScaleDimensions = new System.Drawing.SizeF(96f, 96f);
		this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
		this.CancelButton = this.cancelButton;
		componentResourceManager.ApplyResources(this, "\u0440B2h=\u022e+");
		base.Controls.Add(this.headerLabel);
		base.Controls.Add(this.cancelButton);
		base.Controls.Add(this.credentialsGroupBox);
		base.Controls.Add(this.logoutButton);
		base.Controls.Add(this.loginButton);
		this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
		this.MaximizeBox = false;
		this.MinimizeBox = false;
		this.Name = "\u35dbCc\xf5y\u0253\u5587";
		this.ShowIcon = false;
		this.ShowInTaskbar = false;
		this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
		this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.LoginForm_FormClosed);
		this.credentialsGroupBox.ResumeLayout(false);
		this.credentialsGroupBox.PerformLayout();
		base.ResumeLayout(false);

	}

}
