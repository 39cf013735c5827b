/*
 * Requests a password reset for a username and email through the web service in preferences. OK
 * validates both locally and, on failure, shows an alert and keeps the form open. A valid pair is
 * packed into a State and handed to an indefinite, cancelable ProgressDialog, which calls the
 * static OnProgress with it. OnProgress turns a WebServiceException into a message in that
 * progress dialog, and this form closes with OK only when the progress run returns OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Fenrinix.Gui.Dialogs
{
	public class UserResetPasswordDialog: Form
	{
		/// <summary>
		/// Carries the input into OnProgress, which is static and receives only an object context.
		/// </summary>
		protected class State
		{
			public readonly string Username;
			public readonly string Email;
			
			public State(string username, string email)
			{
				Username = username;
				Email = email;
			}
		}
		
		/// <summary>
		/// Runs as the progress callback; contextInfo must be a State or the cast throws, and
		/// exceptions other than WebServiceException propagate out of it.
		/// </summary>
		protected static void OnProgress(ProgressDialog dialog, object contextInfo)
		{
			State state = (State)contextInfo;
			Core.Net.WebService webService = Preferences.Current.WebService;
			string infoText = null;
			
			// On success infoText stays null, so the progress dialog text is left as it was.
			try{webService.ResetPassword(state.Username, state.Email);}
			
			catch(Core.Net.WebServiceException e)
			{
				// A NoConnection code gets the connection message; every other service error gets
				// the generic reset-failure message.
				infoText = (e.Code == Core.Net.WebServiceExceptionCode.NoConnection ? Localized.String["NoConnection.Info"] : Localized.String["ResetPasswordFailed.Info"]);
			}
			
			if(infoText != null)
			{
				dialog.InfoText = infoText;
				dialog.WaitUntilDone();
			}
		}
		
		/// <summary>
		/// Opens with an empty username box; the cast selects the string constructor.
		/// </summary>
		public UserResetPasswordDialog(): this((string)null)
		{}
		
		public UserResetPasswordDialog(string username)
		{
			// emailLabel
			
			Label emailLabel = new Label();
			emailLabel.Location = new Point(6, 42);
			emailLabel.Size = new Size(90, 23);
			emailLabel.TabIndex = 2;
			emailLabel.Text = Localized.String["Email.Info"];
			emailLabel.TextAlign = ContentAlignment.MiddleRight;
			
			// emailTextBox
			
			emailTextBox = new TextBox();
	        emailTextBox.Location = new Point(102, 45);
	        emailTextBox.Size = new Size(145, 20);
	        emailTextBox.TabIndex = 3;
			
			// usernameLabel
			
			Label usernameLabel = new Label();
			usernameLabel.Location = new Point(6, 16);
			usernameLabel.Size = new Size(90, 23);
			usernameLabel.TabIndex = 0;
			usernameLabel.Text = Localized.String["Username.Info"];
			usernameLabel.TextAlign = ContentAlignment.MiddleRight;

			// usernameTextBox
			
			usernameTextBox = new TextBox();
	        usernameTextBox.Location = new Point(102, 19);
	        usernameTextBox.Size = new Size(145, 20);
	        usernameTextBox.MaxLength = 16;
	        usernameTextBox.TabIndex = 1;
	        // Maps a null username to an empty box.
	        usernameTextBox.Text = (username != null ? username : string.Empty);
			
			// hintLabel
			
			Label hintLabel = new Label();
			// The hint is tinted with the system highlight color so it stands out from the field
			// labels.
			hintLabel.ForeColor = SystemColors.Highlight;
			hintLabel.Location = new Point(6, 68);
			hintLabel.Size = new Size(253, 40);
			hintLabel.TabIndex = 4;
			hintLabel.Text = Localized.String["UserResetPasswordDialog.Hint"];
			
			// groupBox
			
			GroupBox groupBox = new GroupBox();

			groupBox.SuspendLayout();
			groupBox.Controls.Add(usernameLabel);
			groupBox.Controls.Add(usernameTextBox);
			groupBox.Controls.Add(emailLabel);
			groupBox.Controls.Add(emailTextBox);
			groupBox.Controls.Add(hintLabel);
			groupBox.Location = new Point(12, 12);
			groupBox.Size = new Size(265, 115);
			groupBox.TabIndex = 2;
			groupBox.TabStop = false;
			groupBox.Text = Localized.String["ResetPassword.Info"];
			
			groupBox.ResumeLayout(false);
			
			// cancelButton

        	Button cancelButton = new Button();
	        cancelButton.Location = new Point(121, 134);
	        cancelButton.Size = new Size(75, 23);
	        cancelButton.TabIndex = 1;
	        cancelButton.Text = Localized.String["Cancel.Action"];
	        cancelButton.UseVisualStyleBackColor = true;
			cancelButton.Click += OnCancelButtonClicked;

			// okButton

			Button okButton = new Button();
	        okButton.Location = new Point(202, 134);
	        okButton.Size = new Size(75, 23);
	        okButton.TabIndex = 0;
	        okButton.Text = Localized.String["OK.Action"];
	        okButton.UseVisualStyleBackColor = true;
			okButton.Click += OnOkButtonClicked;
			
			// UserResetPasswordDialog

			SuspendLayout();
			
			ClientSize = new Size(290, 165);
			Controls.Add(groupBox);
			Controls.Add(cancelButton);
			Controls.Add(okButton);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = Localized.String["UserResetPasswordDialog.Title"];

			ResumeLayout(false);
		}
		
		protected void OnCancelButtonClicked(object sender, System.EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		protected void OnOkButtonClicked(object sender, System.EventArgs e)
		{
			// Normalized like the login dialog, e.g. " Bob " becomes "bob"; the email is trimmed
			// but keeps its case.
			string username = usernameTextBox.Text.Trim().ToLower();
			string email = emailTextBox.Text.Trim();
			
			// The username is checked before the email, so only the first failing field's alert is
			// shown.
			if(!Core.Net.WebUser.ValidateUsername(username))
			{
				AlertDialog.Show(Localized.String["UsernameValidationErrorDialog.Message"], Localized.String["ValidationErrorDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			if(!Core.Net.WebUser.ValidateEmail(email))
			{
				AlertDialog.Show(Localized.String["EmailValidationErrorDialog.Message"], Localized.String["ValidationErrorDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Error);
				return;
			}
			
			// The using block disposes the progress dialog; any result other than OK leaves this
			// form open so the user can edit and retry.
			using(ProgressDialog dialog = ProgressDialog.CreateIndefiniteCancelable(OnProgress))
			{
				dialog.InfoText = Localized.String["ResetPasswordInProgress.Info"];
				dialog.InfoImage = ProgressDialog.GenericImage;
	
				if(dialog.Run(new State(username, email)) == DialogResult.OK)
				{
					DialogResult = DialogResult.OK;
					Close();
				}
			}
		}

		protected TextBox emailTextBox;
		/// <summary>
		/// Read only by OnOkButtonClicked.
		/// </summary>
		protected TextBox usernameTextBox;
	}
}
