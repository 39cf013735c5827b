/*
 * Builds a modal login form that collects a username and password, prefilled from the credential
 * saved in preferences. Edits to either box run OnCredentialsChanged, which enables OK only for a
 * valid normalized username and a non-empty password. OK builds a WebCredential and passes it to
 * the TryClose subscriber, and only an accepted credential is saved (or cleared) in preferences
 * before the form closes with OK. The two links open the reset-password dialog, seeded with the
 * typed username, and the optional account-creation dialog, whose new credential fills the
 * username box.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Fenrinix.Gui.Dialogs
{
	public class UserLoginDialog: Form
	{
		/// <summary>
		/// Shows the create-account link by default.
		/// </summary>
		public UserLoginDialog(): this(true)
		{}
		
		public UserLoginDialog(bool allowCreateAccount)
		{
			// A non-null saved credential means the user chose to be remembered, so it both
			// prefills the username and ticks the remember-me box below.
			Core.Net.WebCredential credential = Preferences.Current.WebCredential;
			
			// usernameLabel
			
			Label usernameLabel = new Label();
			usernameLabel.Location = new Point(11, 17);
			usernameLabel.Size = new Size(83, 23);
			usernameLabel.TabIndex = 10;
			usernameLabel.Text = Localized.String["Username.Info"];
			usernameLabel.TextAlign = ContentAlignment.MiddleRight;
			
			// usernameTextBox
			
			usernameTextBox = new TextBox();
	        usernameTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
	        usernameTextBox.Location = new Point(100, 19);
	        usernameTextBox.Size = new Size(126, 20);
	        usernameTextBox.TabIndex = 11;
	        usernameTextBox.MaxLength = 12;
	        
	        if(credential != null) usernameTextBox.Text = credential.Username;
	        
	        // Attached only after the prefill because OnCredentialsChanged reads okButton, which
	        // is still null at this point; a handler firing on the prefill would throw.
	        usernameTextBox.TextChanged += OnCredentialsChanged;

			// passwordLabel
			
			Label passwordLabel = new Label();
			passwordLabel.Location = new Point(11, 43);
			passwordLabel.Size = new Size(83, 23);
			passwordLabel.TabIndex = 12;
			passwordLabel.Text = Localized.String["Password.Info"];
			passwordLabel.TextAlign = ContentAlignment.MiddleRight;
			
			// passwordTextBox
			
			passwordTextBox = new TextBox();
	        passwordTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
	        passwordTextBox.Location = new Point(100, 45);
	        passwordTextBox.Size = new Size(126, 20);
	        passwordTextBox.TabIndex = 13;
	        passwordTextBox.UseSystemPasswordChar = true;
	        
	        passwordTextBox.TextChanged += OnCredentialsChanged;
	
			// rememberMeCheckBox
			
			rememberMeCheckBox = new CheckBox();
			rememberMeCheckBox.Location = new Point(100, 71);
			rememberMeCheckBox.Size = new Size(126, 24);
			rememberMeCheckBox.TabIndex = 14;
			rememberMeCheckBox.Text = Localized.String["RememberUserLogin.Action"];
			rememberMeCheckBox.UseVisualStyleBackColor = true;
			
			// Keeps remembering by default, so pressing OK re-saves the credential unless the user
			// unticks this.
			if(credential != null) rememberMeCheckBox.Checked = true;
			
			// groupBox
			
			GroupBox groupBox = new GroupBox();
			
			// Layout is suspended while children are added and resumed without forcing an
			// immediate pass, because the form lays everything out at the end.
			groupBox.SuspendLayout();
			groupBox.Controls.Add(rememberMeCheckBox);
			groupBox.Controls.Add(passwordTextBox);
			groupBox.Controls.Add(passwordLabel);
			groupBox.Controls.Add(usernameTextBox);
			groupBox.Controls.Add(usernameLabel);
			groupBox.Location = new Point(12, 12);
			groupBox.Size = new Size(232, 102);
			groupBox.TabIndex = 0;
			groupBox.TabStop = false;
			groupBox.Text = Localized.String["Login.Info"];
			
			groupBox.ResumeLayout(false);
			
			// lostPasswordLinkLabel
			
			LinkLabel lostPasswordLinkLabel = new LinkLabel();
			lostPasswordLinkLabel.Location = new Point(200, 117);
			lostPasswordLinkLabel.Size = new Size(130, 23);
			lostPasswordLinkLabel.TabIndex = 3;
			lostPasswordLinkLabel.TabStop = true;
			lostPasswordLinkLabel.Text = Localized.String["LostPassword.Action"];
			lostPasswordLinkLabel.TextAlign = ContentAlignment.MiddleRight;
        	lostPasswordLinkLabel.Click += OnLostPasswordLinkClicked;
			
			// createNewAccountLinkLabel
			
			LinkLabel createNewAccountLinkLabel = new LinkLabel();
			createNewAccountLinkLabel.Location = new Point(12, 117);
			createNewAccountLinkLabel.Size = new Size(106, 23);
			createNewAccountLinkLabel.TabIndex = 4;
			createNewAccountLinkLabel.TabStop = true;
			createNewAccountLinkLabel.Text = Localized.String["CreateNewAccount.Action"];
			createNewAccountLinkLabel.TextAlign = ContentAlignment.MiddleLeft;
			createNewAccountLinkLabel.Click += OnCreateNewAccountLinkClicked;
			
			// cancelButton
			
        	Button cancelButton = new Button();
	        cancelButton.Location = new Point(250, 57);
	        cancelButton.Size = new Size(75, 23);
	        cancelButton.TabIndex = 2;
	        cancelButton.Text = Localized.String["Cancel.Action"];
	        cancelButton.UseVisualStyleBackColor = true;
			cancelButton.Click += OnCancelButtonClicked;

			// okButton
			
			okButton = new Button();
	        okButton.Location = new Point(250, 28);
	        okButton.Size = new Size(75, 23);
	        okButton.TabIndex = 1;
	        okButton.Text = Localized.String["OK.Action"];
	        okButton.UseVisualStyleBackColor = true;
			okButton.Click += OnOkButtonClicked;
			
			// UserLoginDialog
			
			SuspendLayout();
			
			ClientSize = new Size(337, 146);
			// The link is created either way but only placed on the form when account creation is
			// allowed, so it can never be clicked otherwise.
			if(allowCreateAccount) Controls.Add(createNewAccountLinkLabel);
			Controls.Add(lostPasswordLinkLabel);
			Controls.Add(groupBox);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			// Enter triggers OK, but only while OnCredentialsChanged keeps it enabled, and Escape
			// triggers Cancel.
			AcceptButton = okButton;
			CancelButton = cancelButton;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = Localized.String["UserLoginDialog.Title"];
			
			ResumeLayout(false);
			
			// Brings OK's enabled state in line with any prefilled text; null sender and args are
			// fine because the handler ignores both.
			OnCredentialsChanged(null, null);
		}
		
		protected void OnCredentialsChanged(object sender, System.EventArgs e)
		{
			// Uses the same trim-and-lowercase as OnOkButtonClicked so the check matches what is
			// sent, e.g. "  Alice " is validated as "alice".
			string username = usernameTextBox.Text.Trim().ToLower();
			string password = passwordTextBox.Text.Trim();
			
			// The password is trimmed but not lowercased, so a password of only spaces counts as
			// empty and keeps OK disabled.
			okButton.Enabled = Core.Net.WebUser.ValidateUsername(username) && password.Length > 0;
		}
		
		protected void OnLostPasswordLinkClicked(object sender, System.EventArgs e)
		{
			// Passes the username trimmed but with its case intact; the reset dialog lowercases it
			// itself on OK.
			using(UserResetPasswordDialog dialog = new UserResetPasswordDialog(usernameTextBox.Text.Trim()))
				dialog.ShowDialog();
		}

		protected void OnCreateNewAccountLinkClicked(object sender, System.EventArgs e)
		{
			using(UserEditorDialog dialog = new UserEditorDialog())
			{
				// Only an OK result with a credential updates the box; setting Text fires
				// OnCredentialsChanged, and the password box is left for the user to fill.
				if(dialog.ShowDialog() == DialogResult.OK)
				{
					Core.Net.WebCredential credential = dialog.Credential;
					
					if(credential != null) usernameTextBox.Text = credential.Username;
				}
			}
		}

		protected void OnCancelButtonClicked(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		protected void OnOkButtonClicked(object sender, System.EventArgs e)
		{
			// With no TryClose subscriber, or one returning false, the form stays open and
			// preferences are untouched.
			Core.Net.WebCredential credential = new Core.Net.WebCredential(usernameTextBox.Text.Trim().ToLower(), passwordTextBox.Text.Trim(), true);
			
			// Try closing - invoke registered subscriber functions.
			
			if(TryClose != null && TryClose(this, credential))
			{
				// Update the preferences.
				
				Preferences.Current.WebCredential = (rememberMeCheckBox.Checked ? credential : null);
				
				// End.

				DialogResult = DialogResult.OK;
				Close();
			}
		}

		/// <summary>
		/// A delegate field that callers attach to check the credential; it must return true for
		/// the form to close, and with several subscribers only the last one's return value counts.
		/// </summary>
		public UserLoginDialogTryCloseEventHandler TryClose;
		protected TextBox passwordTextBox;
		protected TextBox usernameTextBox;
		protected CheckBox rememberMeCheckBox;
		/// <summary>
		/// Kept as a field because OnCredentialsChanged toggles its Enabled state.
		/// </summary>
		protected Button okButton;
	}
}
