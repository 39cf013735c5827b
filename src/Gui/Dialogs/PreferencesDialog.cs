/*
 * Builds a fixed-size modal settings form with four tabs (measurement units and interface
 * language, web account, update checking, diagnostics), and seeds every control from
 * Preferences.Current and the current Log level. Nothing is written back until OK: OnOkButtonClick
 * reads the Selected* properties and stores them in Preferences.Current. It sets the log level
 * only if it changed, then closes the form and also closes MainWindow.Current when the chosen
 * culture differs from the one in effect before. The update check runs OnCheckForUpdatesProgress
 * inside a cancelable ProgressDialog, passing a State object through it to carry the fetched
 * manifest back. Log export copies the .txt log files into a scratch folder and zips it with
 * SharpZipLib's FastZip.
 */
using Fenrinix.Core.Net;
using Fenrinix.Core.Utils;
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Fenrinix.Gui.Dialogs
{
   public class PreferencesDialog : Form
   {
      /// <summary>
      /// Context object for the update check: OnCheckForUpdatesButtonClicked passes it to
      /// ProgressDialog.Run, and OnCheckForUpdatesProgress receives it as contextInfo and casts it
      /// back. Manifest stays null when GetManifest throws a WebServiceException or returns null,
      /// and the caller then skips the update.
      /// </summary>
      protected class State
      {
         public WebManifest Manifest;

         public State()
         {
            this.Manifest = null;
         }
      }

      protected TextBox passwordTextBox;
      protected TextBox userNameTextBox;
      protected Button editDetailsButton;
      protected CheckBox rememberMeCheckBox;
      protected ComboBox autoUpdateComboBox;
      protected ComboBox loggingLevelComboBox;
      protected ComboBox userInterfaceComboBox;
      /// <summary>
      /// Array order (Picas, Points, Centimeters, Inches, Millimeters) is not the visual or tab
      /// order; SelectedMeasurementUnits and OnMeasurementUnitsChanged walk it by position, so its
      /// length and contents must match what the constructor builds.
      /// </summary>
      protected RadioButton[] measurementUnitRadioButtons;
      /// <summary>
      /// Log level read when the dialog is built; it is used directly as the logging combo index
      /// and compared on OK so Log.SetLogLevel runs only when the user picked something different.
      /// </summary>
      protected int logLevel;

      public PreferencesDialog()
      {
         this.logLevel = Log.GetLogLevel();

         // Each button's Tag holds its Length.Units value, which SelectedMeasurementUnits casts
         // back, and each starts checked only if it equals the stored preference. TabIndex runs
         // Inches 0, Centimeters 1, Points 2 across the top row, then Picas 3 and Millimeters 4 on
         // the second row.
         this.measurementUnitRadioButtons = new RadioButton[5];
         this.measurementUnitRadioButtons[0] = new RadioButton();
         this.measurementUnitRadioButtons[0].Location = new Point(10, 49);
         this.measurementUnitRadioButtons[0].Size = new Size(104, 24);
         this.measurementUnitRadioButtons[0].TabIndex = 3;
         this.measurementUnitRadioButtons[0].TabStop = true;
         this.measurementUnitRadioButtons[0].Text = Localized.String["Picas.Info"];
         this.measurementUnitRadioButtons[0].Tag = Length.Units.Picas;
         this.measurementUnitRadioButtons[0].Checked = (Preferences.Current.MeasurementUnits == Length.Units.Picas);
         // Every unit button shares this Click handler, which unchecks the other four so that only
         // the clicked one stays selected.
         this.measurementUnitRadioButtons[0].Click += new System.EventHandler(this.OnMeasurementUnitsChanged);

         this.measurementUnitRadioButtons[1] = new RadioButton();
         this.measurementUnitRadioButtons[1].Location = new Point(230, 19);
         this.measurementUnitRadioButtons[1].Size = new Size(104, 24);
         this.measurementUnitRadioButtons[1].TabIndex = 2;
         this.measurementUnitRadioButtons[1].TabStop = true;
         this.measurementUnitRadioButtons[1].Text = Localized.String["Points.Info"];
         this.measurementUnitRadioButtons[1].Tag = Length.Units.Points;
         this.measurementUnitRadioButtons[1].Checked = (Preferences.Current.MeasurementUnits == Length.Units.Points);
         this.measurementUnitRadioButtons[1].Click += new System.EventHandler(this.OnMeasurementUnitsChanged);

         this.measurementUnitRadioButtons[2] = new RadioButton();
         this.measurementUnitRadioButtons[2].Location = new Point(120, 19);
         this.measurementUnitRadioButtons[2].Size = new Size(104, 24);
         this.measurementUnitRadioButtons[2].TabIndex = 1;
         this.measurementUnitRadioButtons[2].TabStop = true;
         this.measurementUnitRadioButtons[2].Text = Localized.String["Centimeters.Info"];
         this.measurementUnitRadioButtons[2].Tag = Length.Units.Centimeters;
         this.measurementUnitRadioButtons[2].Checked = (Preferences.Current.MeasurementUnits == Length.Units.Centimeters);
         this.measurementUnitRadioButtons[2].Click += new System.EventHandler(this.OnMeasurementUnitsChanged);

         this.measurementUnitRadioButtons[3] = new RadioButton();
         this.measurementUnitRadioButtons[3].Location = new Point(10, 19);
         this.measurementUnitRadioButtons[3].Size = new Size(104, 24);
         this.measurementUnitRadioButtons[3].TabIndex = 0;
         this.measurementUnitRadioButtons[3].TabStop = true;
         this.measurementUnitRadioButtons[3].Text = Localized.String["Inches.Info"];
         this.measurementUnitRadioButtons[3].Tag = Length.Units.Inches;
         this.measurementUnitRadioButtons[3].Checked = (Preferences.Current.MeasurementUnits == Length.Units.Inches);
         this.measurementUnitRadioButtons[3].Click += new System.EventHandler(this.OnMeasurementUnitsChanged);

         this.measurementUnitRadioButtons[4] = new RadioButton();
         this.measurementUnitRadioButtons[4].Location = new Point(120, 49);
         this.measurementUnitRadioButtons[4].Size = new Size(104, 24);
         this.measurementUnitRadioButtons[4].TabIndex = 4;
         this.measurementUnitRadioButtons[4].TabStop = true;
         this.measurementUnitRadioButtons[4].Text = Localized.String["Millimeters.Info"];
         this.measurementUnitRadioButtons[4].Tag = Length.Units.Millimeters;
         this.measurementUnitRadioButtons[4].Checked = (Preferences.Current.MeasurementUnits == Length.Units.Millimeters);
         this.measurementUnitRadioButtons[4].Click += new System.EventHandler(this.OnMeasurementUnitsChanged);

         GroupBox measurementUnitsGroupBox = new GroupBox();
         // Layout is suspended while children and bounds are set; ResumeLayout(false) resumes
         // without forcing an immediate layout pass, since the form lays out once it is shown.
         measurementUnitsGroupBox.SuspendLayout();
         {
            measurementUnitsGroupBox.Controls.Add(this.measurementUnitRadioButtons[0]);
            measurementUnitsGroupBox.Controls.Add(this.measurementUnitRadioButtons[1]);
            measurementUnitsGroupBox.Controls.Add(this.measurementUnitRadioButtons[2]);
            measurementUnitsGroupBox.Controls.Add(this.measurementUnitRadioButtons[3]);
            measurementUnitsGroupBox.Controls.Add(this.measurementUnitRadioButtons[4]);
            measurementUnitsGroupBox.Location = new Point(6, 6);
            measurementUnitsGroupBox.Size = new Size(436, 82);
            measurementUnitsGroupBox.TabIndex = 0;
            measurementUnitsGroupBox.TabStop = false;
            measurementUnitsGroupBox.Text = Localized.String["MeasurementUnits.Info"];
         }
         measurementUnitsGroupBox.ResumeLayout(false);

         this.userInterfaceComboBox = new ComboBox();
         this.userInterfaceComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
         this.userInterfaceComboBox.FormattingEnabled = true;
         this.userInterfaceComboBox.Location = new Point(10, 21);
         this.userInterfaceComboBox.Size = new Size(142, 21);
         this.userInterfaceComboBox.TabIndex = 0;
         // Item 0 is the automatic-locale entry, so each language sits one slot after its index in
         // Preferences.UI.Languages, and SelectedCulture subtracts 1 to map back. For example, a
         // match with the second language (index 1) selects combo index 2.
         this.userInterfaceComboBox.Items.Clear();
         this.userInterfaceComboBox.Items.Add(Localized.String["AutoLocale.Action"]);
         foreach (Duple<string, string> language in Preferences.UI.Languages)
         {
            this.userInterfaceComboBox.Items.Add(language.Key);
            // The stored culture is compared to each language's Value, while its Key is what gets
            // displayed; if several entries match, the last match wins because each match
            // overwrites SelectedIndex.
            if (String.Equals(Preferences.Current.Culture, language.Value))
            {
               this.userInterfaceComboBox.SelectedIndex = (this.userInterfaceComboBox.Items.Count - 1);
            }
         }
         // With no stored culture or no matching language nothing was selected, so the automatic
         // entry is chosen; this keeps SelectedIndex at 0 or above for SelectedCulture.
         if (this.userInterfaceComboBox.SelectedIndex == -1)
         {
            this.userInterfaceComboBox.SelectedIndex = 0;
         }

         Label userInterfaceLocaleHintLabel = new Label();
         userInterfaceLocaleHintLabel.ForeColor = System.Drawing.SystemColors.Highlight;
         userInterfaceLocaleHintLabel.Location = new Point(158, 19);
         userInterfaceLocaleHintLabel.Size = new Size(243, 23);
         userInterfaceLocaleHintLabel.TabIndex = 1;
         userInterfaceLocaleHintLabel.Text = Localized.String["Locale.Hint"];
         userInterfaceLocaleHintLabel.TextAlign = ContentAlignment.MiddleLeft;

         GroupBox userInterfaceGroupBox = new GroupBox();
         userInterfaceGroupBox.SuspendLayout();
         {
            userInterfaceGroupBox.Controls.Add(userInterfaceLocaleHintLabel);
            userInterfaceGroupBox.Controls.Add(this.userInterfaceComboBox);
            userInterfaceGroupBox.Location = new Point(6, 94);
            userInterfaceGroupBox.Size = new Size(436, 54);
            userInterfaceGroupBox.TabIndex = 1;
            userInterfaceGroupBox.TabStop = false;
            userInterfaceGroupBox.Text = Localized.String["Locale.Info"];
         }
         userInterfaceGroupBox.ResumeLayout(false);

         TabPage optionsTabPage = new TabPage();
         optionsTabPage.SuspendLayout();
         {
            optionsTabPage.Controls.Add(userInterfaceGroupBox);
            optionsTabPage.Controls.Add(measurementUnitsGroupBox);
            optionsTabPage.Location = new Point(4, 22);
            optionsTabPage.Padding = new Padding(3);
            optionsTabPage.Size = new Size(420, 157);
            optionsTabPage.TabIndex = 0;
            optionsTabPage.Text = Localized.String["Options.Action"];
            optionsTabPage.UseVisualStyleBackColor = true;
         }
         optionsTabPage.ResumeLayout(false);

         Label userNameLabel = new Label();
         userNameLabel.Location = new Point(6, 16);
         userNameLabel.Size = new Size(88, 23);
         userNameLabel.TabIndex = 2;
         userNameLabel.Text = Localized.String["Username.Info"];
         userNameLabel.TextAlign = ContentAlignment.MiddleRight;

         this.userNameTextBox = new TextBox();
         this.userNameTextBox.Location = new Point(100, 18);
         this.userNameTextBox.Size = new Size(98, 20);
         this.userNameTextBox.TabIndex = 3;
         // The user name is prefilled only from a stored credential; otherwise the field starts
         // empty.
         this.userNameTextBox.Text = ((Preferences.Current.WebCredential != null) ? Preferences.Current.WebCredential.Username : "");

         Label passwordLabel = new Label();
         passwordLabel.Location = new Point(6, 42);
         passwordLabel.Size = new Size(88, 23);
         passwordLabel.TabIndex = 4;
         passwordLabel.Text = Localized.String["Password.Info"];
         passwordLabel.TextAlign = ContentAlignment.MiddleRight;

         this.passwordTextBox = new TextBox();
         this.passwordTextBox.Location = new Point(100, 44);
         this.passwordTextBox.Size = new Size(98, 20);
         this.passwordTextBox.TabIndex = 5;
         this.passwordTextBox.UseSystemPasswordChar = true;
         // The focus handlers are attached only when a credential existed at construction time.
         // GotFocus empties the field if it still holds the stored password, and LostFocus puts
         // the stored password back if the field is left empty, so an untouched field still
         // matches the stored value when GetWebCredential compares them.
         if (Preferences.Current.WebCredential != null)
         {
            this.passwordTextBox.Text = Preferences.Current.WebCredential.Password;
            this.passwordTextBox.GotFocus += new System.EventHandler(this.OnPasswordTextBoxGotFocus);
            this.passwordTextBox.LostFocus += new System.EventHandler(this.OnPasswordTextBoxLostFocus);
         }

         this.editDetailsButton = new Button();
         this.editDetailsButton.Location = new Point(204, 41);
         this.editDetailsButton.Size = new Size(75, 23);
         this.editDetailsButton.TabIndex = 0;
         this.editDetailsButton.Text = Localized.String["EditUserAccount.Action"];
         this.editDetailsButton.Click += new EventHandler(this.OnEditUserAccountDetailsButtonClicked);

         LinkLabel createAccountLinkLabel = new LinkLabel();
         createAccountLinkLabel.Location = new Point(204, 15);
         createAccountLinkLabel.Size = new Size(106, 23);
         createAccountLinkLabel.TabIndex = 4;
         createAccountLinkLabel.TabStop = true;
         createAccountLinkLabel.Text = Localized.String["CreateNewAccount.Action"];
         createAccountLinkLabel.TextAlign = ContentAlignment.MiddleLeft;
         // This wires Click rather than LinkClicked, so a click anywhere on the label opens the
         // new-account editor.
         createAccountLinkLabel.Click += new EventHandler(this.OnCreateNewAccountLinkClicked);

         GroupBox userAccountGroupBox = new GroupBox();
         userAccountGroupBox.SuspendLayout();
         {
            userAccountGroupBox.Controls.Add(this.passwordTextBox);
            userAccountGroupBox.Controls.Add(passwordLabel);
            userAccountGroupBox.Controls.Add(this.userNameTextBox);
            userAccountGroupBox.Controls.Add(userNameLabel);
            userAccountGroupBox.Controls.Add(this.editDetailsButton);
            userAccountGroupBox.Controls.Add(createAccountLinkLabel);
            userAccountGroupBox.Location = new Point(6, 6);
            userAccountGroupBox.Size = new Size(436, 76);
            userAccountGroupBox.TabIndex = 2;
            userAccountGroupBox.TabStop = false;
            userAccountGroupBox.Text = Localized.String["UserAccount.Info"];
         }
         userAccountGroupBox.ResumeLayout(false);

         this.rememberMeCheckBox = new CheckBox();
         this.rememberMeCheckBox.Location = new Point(6, 88);
         this.rememberMeCheckBox.Size = new Size(262, 24);
         this.rememberMeCheckBox.TabIndex = 1;
         this.rememberMeCheckBox.Text = Localized.String["RememberUserLogin.Action"];
         // Checked means a credential is stored. Leaving it unchecked makes SelectedWebCredential
         // return null, and OK then writes null to Preferences.Current.WebCredential.
         this.rememberMeCheckBox.Checked = (Preferences.Current.WebCredential != null);

         TabPage accountTabPage = new TabPage();
         accountTabPage.SuspendLayout();
         {
            accountTabPage.Controls.Add(userAccountGroupBox);
            accountTabPage.Controls.Add(this.rememberMeCheckBox);
            accountTabPage.Location = new Point(4, 22);
            accountTabPage.Padding = new Padding(3);
            accountTabPage.Size = new Size(450, 157);
            accountTabPage.TabIndex = 1;
            accountTabPage.Text = Localized.String["UserAccount.Action"];
            accountTabPage.UseVisualStyleBackColor = true;
         }
         accountTabPage.ResumeLayout(false);

         Button checkForUpdatesNowButton = new Button();
         checkForUpdatesNowButton.Location = new Point(16, 66);
         checkForUpdatesNowButton.Size = new Size(75, 23);
         checkForUpdatesNowButton.TabIndex = 2;
         checkForUpdatesNowButton.Text = Localized.String["CheckForUpdatesNow.Action"];
         checkForUpdatesNowButton.Click += new EventHandler(this.OnCheckForUpdatesButtonClicked);

         this.autoUpdateComboBox = new ComboBox();
         this.autoUpdateComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
         this.autoUpdateComboBox.FormattingEnabled = true;
         this.autoUpdateComboBox.Location = new Point(10, 21);
         this.autoUpdateComboBox.Size = new Size(168, 21);
         this.autoUpdateComboBox.TabIndex = 0;
         this.autoUpdateComboBox.Items.Clear();
         // Items are added in Enum.GetValues order, so a combo index equals the position in that
         // array; SelectedAutoUpdateFrequency depends on this when it maps back. Each label's
         // resource key is built as "AutoUpdate" + the enum member name + ".Action".
         foreach (AutoUpdateFrequency frequency in Enum.GetValues(typeof(AutoUpdateFrequency)))
         {
            this.autoUpdateComboBox.Items.Add(Localized.String["AutoUpdate" + frequency.ToString() + ".Action"]);
            if (Preferences.Current.AutoUpdateFrequency == frequency)
            {
               this.autoUpdateComboBox.SelectedIndex = (this.autoUpdateComboBox.Items.Count - 1);
            }
         }
         // If the stored frequency matched no enum value, the first item is selected, so
         // SelectedAutoUpdateFrequency never indexes the array with -1.
         if (this.autoUpdateComboBox.SelectedIndex == -1)
         {
            this.autoUpdateComboBox.SelectedIndex = 0;
         }

         GroupBox autoUpdateGroupBox = new GroupBox();
         autoUpdateGroupBox.SuspendLayout();
         {
            autoUpdateGroupBox.Controls.Add(this.autoUpdateComboBox);
            autoUpdateGroupBox.Location = new Point(6, 6);
            autoUpdateGroupBox.Size = new Size(436, 54);
            autoUpdateGroupBox.TabIndex = 3;
            autoUpdateGroupBox.TabStop = false;
            autoUpdateGroupBox.Text = Localized.String["CheckForUpdates.Info"];
         }
         autoUpdateGroupBox.ResumeLayout(false);

         TabPage autoUpdateTabPage = new TabPage();
         autoUpdateTabPage.SuspendLayout();
         {
            autoUpdateTabPage.Controls.Add(checkForUpdatesNowButton);
            autoUpdateTabPage.Controls.Add(autoUpdateGroupBox);
            autoUpdateTabPage.Location = new Point(4, 22);
            autoUpdateTabPage.Size = new Size(450, 157);
            autoUpdateTabPage.TabIndex = 2;
            autoUpdateTabPage.Text = Localized.String["CheckForUpdates.Action"];
            autoUpdateTabPage.UseVisualStyleBackColor = true;
         }
         autoUpdateTabPage.ResumeLayout(false);

         this.loggingLevelComboBox = new ComboBox();
         this.loggingLevelComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
         this.loggingLevelComboBox.FormattingEnabled = true;
         this.loggingLevelComboBox.Location = new Point(10, 21);
         this.loggingLevelComboBox.Size = new Size(168, 21);
         this.loggingLevelComboBox.TabIndex = 0;
         this.loggingLevelComboBox.Items.Clear();
         // The two items map to log levels 0 and 1, because the level is used as the combo index
         // and the selected index is passed straight back to Log.SetLogLevel.
         this.loggingLevelComboBox.Items.Add(Localized.String["LoggingLevelDefault.Action"]);
         this.loggingLevelComboBox.Items.Add(Localized.String["LoggingLevelHigh.Action"]);
         // ComboBox.SelectedIndex throws ArgumentOutOfRangeException for values below -1 or at or
         // above the item count, so Log.GetLogLevel must return 0 or 1 here.
         this.loggingLevelComboBox.SelectedIndex = this.logLevel;

         GroupBox loggingGroupBox = new GroupBox();
         loggingGroupBox.SuspendLayout ();
         {
            loggingGroupBox.Controls.Add (this.loggingLevelComboBox);
            loggingGroupBox.Location = new Point (6, 6);
            loggingGroupBox.Size = new Size (436, 54);
            loggingGroupBox.TabIndex = 3;
            loggingGroupBox.TabStop = false;
            loggingGroupBox.Text = Localized.String["LoggingLevel.Info"];
         }
         loggingGroupBox.ResumeLayout (false);

         Button exportLogsButton = new Button ();         
         exportLogsButton.Location = new Point (16, 66);
         exportLogsButton.Size = new Size (105, 23);
         exportLogsButton.TabIndex = 2;
         exportLogsButton.Text = Localized.String["ExportLogs.Action"];
         exportLogsButton.Click += new EventHandler (this.OnExportLogsButtonClicked);
         
         TabPage diagnosticsTabPage = new TabPage ();
         diagnosticsTabPage.SuspendLayout ();
         {
            diagnosticsTabPage.Location = new Point (4, 22);
            diagnosticsTabPage.Controls.Add (loggingGroupBox);
            diagnosticsTabPage.Controls.Add (exportLogsButton);
            diagnosticsTabPage.Padding = new Padding (3);
            diagnosticsTabPage.Size = new Size (420, 157);
            diagnosticsTabPage.TabIndex = 0;
            diagnosticsTabPage.Text = Localized.String["Diagnostics.Info"];
            diagnosticsTabPage.UseVisualStyleBackColor = true;
         }
         diagnosticsTabPage.ResumeLayout (false);

         // Pages are added in display order: options, account, updates, diagnostics. The options
         // page is shown first.
         TabControl prefsTabControl = new TabControl();
         prefsTabControl.SuspendLayout();
         {
            prefsTabControl.Controls.Add(optionsTabPage);
            prefsTabControl.Controls.Add(accountTabPage);
            prefsTabControl.Controls.Add(autoUpdateTabPage);
            prefsTabControl.Controls.Add (diagnosticsTabPage);
            prefsTabControl.Location = new Point(12, 12);
            prefsTabControl.SelectedIndex = 0;
            prefsTabControl.Size = new Size (458, 183);
            prefsTabControl.TabIndex = 5;
         }
         prefsTabControl.ResumeLayout(false);

         Label applicationVersionLabel = new Label();
         applicationVersionLabel.Location = new Point(12, 204);
         applicationVersionLabel.Size = new Size(263, 23);
         applicationVersionLabel.TabIndex = 1;
         applicationVersionLabel.Text = String.Format(Localized.String["ApplicationVersion.Info"], WebVersion.CurrentVersion);
         applicationVersionLabel.TextAlign = ContentAlignment.MiddleLeft;
         // Double-clicking the version text shows the application data folder path in an alert; no
         // other control exposes it.
         applicationVersionLabel.MouseDoubleClick += new MouseEventHandler(this.OnVersionLabelMouseDoubleClick);

         Button cancelButton = new Button();
         cancelButton.Location = new Point(311, 204);
         cancelButton.Size = new Size(75, 23);
         cancelButton.TabIndex = 7;
         cancelButton.Text = Localized.String["Cancel.Action"];
         cancelButton.Click += new EventHandler(this.OnCancelButtonClick);

         Button okButton = new Button();
         okButton.Location = new Point(395, 204);
         okButton.Size = new Size(75, 23);
         okButton.TabIndex = 6;
         okButton.Text = Localized.String["OK.Action"];
         okButton.Click += new EventHandler(this.OnOkButtonClick);

         this.SuspendLayout();
         {
            // These make Enter trigger OK and Esc trigger Cancel through those buttons' Click
            // handlers. With ControlBox false there is no title-bar close box, so these two
            // buttons are the visible ways to dismiss the form.
            this.CancelButton = cancelButton;
            this.AcceptButton = okButton;

            this.ClientSize = new Size(481, 238);
            this.ControlBox = false;
            this.Controls.Add(cancelButton);
            this.Controls.Add(okButton);
            this.Controls.Add(prefsTabControl);
            this.Controls.Add(applicationVersionLabel);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Localized.String["SettingsDialog.Title"];
         }
         this.ResumeLayout(false);
      }

      /// <summary>
      /// Returns the Tag of the first checked button in array order. If none is checked, which
      /// happens when the stored unit is not one of the five, it falls back to the current
      /// preference so OK leaves it unchanged.
      /// </summary>
      public Length.Units SelectedMeasurementUnits
      {
         get
         {
            foreach (RadioButton radioButton in this.measurementUnitRadioButtons)
            {
               if (radioButton.Checked)
               {
                  return (Length.Units)radioButton.Tag;
               }
            }
            return Preferences.Current.MeasurementUnits;
         }
      }

      /// <summary>
      /// Indexes the same Enum.GetValues array that filled the combo, so item n maps to the nth
      /// enum value; the constructor guarantees SelectedIndex is at least 0.
      /// </summary>
      public AutoUpdateFrequency SelectedAutoUpdateFrequency
      {
         get { return ((AutoUpdateFrequency[])Enum.GetValues(typeof(AutoUpdateFrequency))) [this.autoUpdateComboBox.SelectedIndex]; }
      }

      /// <summary>
      /// Returns null for the automatic entry at index 0; otherwise it looks up the language one
      /// slot earlier. For example, SelectedIndex 3 returns Languages[2].Value.
      /// </summary>
      public string SelectedCulture
      {
         get
         {
            int index = (this.userInterfaceComboBox.SelectedIndex - 1);
            if (index < 0)
            {
               return null;
            }
            return ((Duple<string, string>)Preferences.UI.Languages [index]).Value;
         }
      }

      /// <summary>
      /// Null when "remember me" is unchecked; otherwise it returns whatever GetWebCredential
      /// builds, which is itself null if the name or password is blank.
      /// </summary>
      public WebCredential SelectedWebCredential
      {
         get
         {
            if (!this.rememberMeCheckBox.Checked)
            {
               return null;
            }
            return this.GetWebCredential();
         }
      }

      /// <summary>
      /// Opens the account editor without a credential. On OK with a credential it copies only the
      /// user name into the form and empties the password box for the user to type. It does not
      /// change Preferences.Current.
      /// </summary>
      protected void OnCreateNewAccountLinkClicked(object sender, EventArgs e)
      {
         using (UserEditorDialog dialog = new UserEditorDialog())
         {
            if (dialog.ShowDialog() == DialogResult.OK)
            {
               WebCredential credential = dialog.Credential;
               if (credential != null)
               {
                  this.userNameTextBox.Text = credential.Username;
                  this.passwordTextBox.Text = "";
               }
            }
         }
      }

      protected void OnVersionLabelMouseDoubleClick(object sender, MouseEventArgs e)
      {
         AlertDialog.Show(String.Format("AppData='{0}'", Preferences.AppDataFolder));
      }

      /// <summary>
      /// The user name is trimmed and lowercased and the password trimmed; both must be non-empty,
      /// otherwise null is returned. If the typed password equals the stored one (for example "abc"
      /// against a stored "abc"), the stored phone is reused with the Sha1 encryption flag. Any
      /// other password goes through the three-argument constructor.
      /// </summary>
      protected WebCredential GetWebCredential()
      {
         string userName = this.userNameTextBox.Text.Trim().ToLower();
         string password = this.passwordTextBox.Text.Trim();
         if ((userName.Length > 0) && (password.Length > 0))
         {
            WebCredential webCredential = Preferences.Current.WebCredential;
            if ((webCredential != null) && String.Equals(password, webCredential.Password))
            {
               return new WebCredential(userName, password, webCredential.Phone, WebCredential.Encryptions.Sha1);
            }
            return new WebCredential(userName, password, true);
         }
         return null;
      }

      /// <summary>
      /// The previous culture is captured before prefs.Culture is overwritten so the two can be
      /// compared after closing. Each Selected* property is read from the controls at this moment.
      /// This method is also called from the update flow before an update runs, so it commits
      /// settings and closes this dialog there too.
      /// </summary>
      protected void OnOkButtonClick(object sender, EventArgs e)
      {
         Preferences prefs = Preferences.Current;
         string prevCulture = prefs.Culture;

         prefs.AutoUpdateFrequency = this.SelectedAutoUpdateFrequency;
         prefs.WebCredential = this.SelectedWebCredential;
         prefs.Culture = this.SelectedCulture;
         prefs.MeasurementUnits = this.SelectedMeasurementUnits;

         // Only a changed selection is written, so pressing OK with the level untouched does not
         // call Log.SetLogLevel.
         if (this.loggingLevelComboBox.SelectedIndex != this.logLevel) {
            Log.SetLogLevel (this.loggingLevelComboBox.SelectedIndex);
         }

         this.DialogResult = DialogResult.OK;
         this.Close();
         // The main window is closed when switching to a different explicit culture, or when
         // switching from an explicit culture back to automatic. For example, automatic to
         // automatic or one culture to the same culture leaves it open.
         if (!String.IsNullOrEmpty(this.SelectedCulture) && !this.SelectedCulture.Equals(prevCulture))
         {
            MainWindow.Current.Close();
         }
         else if (String.IsNullOrEmpty(this.SelectedCulture) && !String.IsNullOrEmpty(prevCulture))
         {
            MainWindow.Current.Close();
         }
      }

      /// <summary>
      /// Nothing is written to Preferences here, except that OnEditUserAccountDetailsButtonClicked
      /// may already have stored a new credential while the dialog was open.
      /// </summary>
      protected void OnCancelButtonClick(object sender, EventArgs e)
      {
         this.DialogResult = DialogResult.Cancel;
         this.Close();
      }

      protected void OnExportLogsButtonClicked (object sender, EventArgs e)
      {
         // The export runs only when Log reports a logs folder; with an empty or null path the
         // button does nothing.
         string logsFolder = Log.LogsFolder ();
         if (!String.IsNullOrEmpty (logsFolder)) {
            SaveFileDialog dialog = new SaveFileDialog ();
            dialog.FileName = "Log";
            dialog.OverwritePrompt = true;
            dialog.AddExtension = true;
            dialog.DefaultExt = "zip";
            dialog.Filter = "Zip Archive (*.zip)|*.zip";
            if (dialog.ShowDialog () == DialogResult.OK) {
               try {
                  // The scratch folder sits inside the logs folder and is deleted first, so copies
                  // left by an earlier failed export are not zipped again. Its own name lacks
                  // ".txt", so the copy loop skips it.
                  string tempFolder = Path.Combine (logsFolder, "tmp");
                  FastZip fastZip = new FastZip ();
                  if (Directory.Exists (tempFolder)) {
                     Directory.Delete (tempFolder, true);
                  }

                  if (!Directory.Exists (tempFolder)) {
                     Directory.CreateDirectory (tempFolder);
                  }

                  // The match is a substring test on the full path, so a name such as "a.txt.old"
                  // is copied as well. Copying into the scratch folder means FastZip reads a
                  // snapshot rather than files the logger may still be writing.
                  foreach (string file in Directory.GetFileSystemEntries (logsFolder)) {
                     if (file.Contains (".txt")) {
                        File.Copy (file, Path.Combine (tempFolder, Path.GetFileName (file)), true);
                     }
                  }
                  // recurse is false and the filter null, so the archive holds only the files
                  // directly in the scratch folder, stored without a folder prefix.
                  fastZip.CreateZip (dialog.FileName, tempFolder, false, null);
                  if (Directory.Exists (tempFolder)) {
                     Directory.Delete (tempFolder, true);
                  }
               } catch (ICSharpCode.SharpZipLib.SharpZipBaseException err) {   
                  Log.Error (err);
                  if (File.Exists (dialog.FileName)) {
                     File.Delete (dialog.FileName);
                  }               
               } catch (Exception err) {
                  Log.Error (err);
               }
            }
         }
      }

      /// <summary>
      /// Clears the box only while it still shows the stored password, so text the user has already
      /// changed is kept.
      /// </summary>
      protected void OnPasswordTextBoxGotFocus(object sender, EventArgs e)
      {
         WebCredential webCredential = Preferences.Current.WebCredential;
         if ((webCredential != null) && String.Equals(this.passwordTextBox.Text, webCredential.Password))
         {
            this.passwordTextBox.Text = "";
         }
      }

      /// <summary>
      /// Restores the stored password when the user leaves the box empty, so focusing and leaving
      /// without typing changes nothing.
      /// </summary>
      protected void OnPasswordTextBoxLostFocus(object sender, EventArgs e)
      {
         WebCredential webCredential = Preferences.Current.WebCredential;
         if ((webCredential != null) && String.IsNullOrEmpty(this.passwordTextBox.Text))
         {
            this.passwordTextBox.Text = webCredential.Password;
         }
      }

      protected void OnMeasurementUnitsChanged(object sender, EventArgs e)
      {
         // The sender is expected to be one of the unit buttons; a null from the cast makes the
         // handler do nothing.
         RadioButton selected = (sender as RadioButton);
         if (selected != null)
         {
            foreach (RadioButton radioButton in this.measurementUnitRadioButtons)
            {
               radioButton.Checked = (radioButton == selected);
            }
         }
      }

      /// <summary>
      /// When the form does not yet hold a usable name and password, the editor opens to create a
      /// credential. That credential is saved to Preferences.Current right away, not on OK, and its
      /// name and password are copied into the form with "remember me" checked. When the form
      /// already holds a credential, UserEditorDialog.Run is given that credential instead.
      /// </summary>
      protected void OnEditUserAccountDetailsButtonClicked(object sender, EventArgs e)
      {
         WebCredential credential = this.GetWebCredential();
         if (credential == null)
         {
            using (UserEditorDialog dialog = new UserEditorDialog(credential, null))
            {
               if (dialog.ShowDialog() == DialogResult.OK)
               {
                  credential = dialog.Credential;
                  if (credential != null)
                  {
                     Preferences.Current.WebCredential = credential;
                     this.userNameTextBox.Text = credential.Username;
                     this.passwordTextBox.Text = credential.Password;
                     this.rememberMeCheckBox.Checked = true;
                  }
               }
            }
         }
         else
         {
            UserEditorDialog.Run(credential);
         }
      }

      /// <summary>
      /// The State instance is the only link between this method and the static progress callback.
      /// The update goes ahead only if the progress dialog ends with OK, a manifest was fetched and
      /// AutoUpdate.Confirm accepts it. Settings are committed through OnOkButtonClick before
      /// AutoUpdate.Run starts.
      /// </summary>
      protected void OnCheckForUpdatesButtonClicked(object sender, EventArgs e)
      {
         State state = new State();
         using (ProgressDialog dialog = ProgressDialog.CreateIndefiniteCancelable(new ProgressHandler(OnCheckForUpdatesProgress)))
         {
            dialog.InfoText = Localized.String["CheckForUpdatesInProgress.Info"];
            dialog.InfoImage = ProgressDialog.GenericImage;
            if (dialog.Run(state) == DialogResult.OK)
            {
               if ((state.Manifest != null) && AutoUpdate.Confirm(state.Manifest))
               {
                  this.OnOkButtonClick(sender, e);
                  AutoUpdate.Run(state.Manifest);
               }
            }
         }
      }

      /// <summary>
      /// Runs under the progress dialog with the State passed to Run. Only WebServiceException is
      /// caught: it leaves Manifest null, shows the failure text and waits in WaitUntilDone before
      /// returning. Any other exception from GetManifest propagates out of this callback.
      /// </summary>
      protected static void OnCheckForUpdatesProgress(ProgressDialog dialog, object contextInfo)
      {
         State state = ((State)contextInfo);
         WebService webService = Preferences.Current.WebService;
         bool unableToContactWebService = false;
         try
         {
            state.Manifest = webService.GetManifest();
         }
         catch (WebServiceException)
         {
            unableToContactWebService = true;
         }
         if (unableToContactWebService)
         {
            dialog.InfoText = Localized.String["CheckForUpdatesFailed.Info"];
            dialog.WaitUntilDone();
         }
      }
   }
}
