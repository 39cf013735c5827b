/*
 * Edits an existing web-service user profile or creates a new account through a WinForms form. The
 * static Run and Validate methods first fetch the profile inside a cancelable progress dialog,
 * using OnReadInProgress and a State object passed as context; Run then opens the editor prefilled
 * with the fetched user. A null credential puts the constructor into creation mode: it adds a
 * username field and places the credentials group above the profile group. Pressing OK validates
 * the fields locally and fills a fresh State with the user and an optional password. It then runs
 * OnWriteInProgress, which calls CreateUser or UpdateUser, and turns the returned WebUserResult
 * into either closing the form or an alert.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Fenrinix.Core.Net;
using System.Windows.Forms;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Dialogs {
    public class UserEditorDialog: Form {
        /// <summary>
        /// Carries inputs and outputs between the code that opens a progress dialog and the static
        /// handler it runs, which receives this object as contextInfo; the handler fills User or
        /// Result, and the caller reads them after Run returns.
        /// </summary>
        protected class State {
            /// <summary>
            /// Read from Preferences once, at construction, so the state keeps using the service
            /// that was current when it was created.
            /// </summary>
            public readonly WebService WebService;

            public WebUser User;
            /// <summary>
            /// Stays Unknown unless a write call returns, so a write that threw leaves Unknown here
            /// for the OK handler to see.
            /// </summary>
            public WebUserResult Result;
            public WebCredential Credential;

            /// <summary>
            /// Null when no new password was entered; only the update path passes it to the
            /// service.
            /// </summary>
            public string Password;

            /// <summary>
            /// Chooses CreateUser over UpdateUser in OnWriteInProgress; set only by the OK handler
            /// in creation mode.
            /// </summary>
            public bool Create;

            public State (WebCredential credential) {
                WebService = Preferences.Current.WebService;

                Credential = credential;
                Result = WebUserResult.Unknown;

                Password = null;
                User = null;

                Create = false;
            }
        }

        /// <summary>
        /// Uses the reading-failed text as the fallback, so every code without a specific message
        /// reads as a failed profile fetch.
        /// </summary>
        public static string WebExceptionCodeToString (WebServiceExceptionCode code) {
            return WebExceptionCodeToString (code, Localized.String ["ReadingUserInfoFailed.Info"]);
        }

        /// <summary>
        /// Only InvalidCredential, InactiveCredential and NoConnection get their own localized
        /// text; every other code returns def unchanged.
        /// </summary>
        public static string WebExceptionCodeToString (WebServiceExceptionCode code, string def) {
            switch (code) {
                case WebServiceExceptionCode.InvalidCredential:
                    return Localized.String ["InvalidCredentials.Info"];
                case WebServiceExceptionCode.InactiveCredential:
                    return Localized.String ["InactiveCredentials.Info"];
                case WebServiceExceptionCode.NoConnection:
                    return Localized.String ["NoConnection.Info"];
            }

            return def;
        }

        protected TextBox usernameTextBox;

        protected TextBox phoneTextBox;
        protected TextBox phoneAreaTextBox;
        
        protected TextBox zipCodeTextBox;
        protected ComboBox countryComboBox;
        protected TextBox countyTextBox;
        protected TextBox cityTextBox;
        protected TextBox streetTextBox;
        
        protected TextBox buildingTextBox;
        protected TextBox apartmentTextBox;
        
        protected TextBox passwordTextBox2;
        protected TextBox passwordTextBox1;
        
        protected TextBox firstNameTextBox;
        protected TextBox emailTextBox;
        protected TextBox lastNameTextBox;
        protected TextBox commentsTextBox;

        protected CheckBox subscribeCheckBox;

        protected WebCredential credential;

        /// <summary>
        /// Fetch handler shared by Run and Validate. Any WebServiceException leaves state.User
        /// null, and both callers read that as a failed fetch.
        /// </summary>
        protected static void OnReadInProgress (ProgressDialog dialog, object contextInfo) {
            State state = (State) contextInfo;
            string err = null;

            try {
                state.User = state.WebService.GetUser (state.Credential);
                // The credential's Phone flag is true only when a user came back with a non-empty
                // phone; a null user clears it.
                state.Credential.Phone = (state.User != null) && !String.IsNullOrEmpty (state.User.Phone);
            } catch (WebServiceException ex) {
                err = WebExceptionCodeToString (ex.Code);
            }

            // On failure the message goes onto the progress dialog, and WaitUntilDone is called
            // before the handler returns.
            if (err != null) {
                dialog.InfoText = err;
                dialog.WaitUntilDone ();
            }
        }

        /// <summary>
        /// Write handler run from OnOkButtonClicked; state.Create selects the service call, and
        /// state.Result carries the outcome back to the OK handler.
        /// </summary>
        protected static void OnWriteInProgress (ProgressDialog dialog, object contextInfo) {
            State state = (State) contextInfo;
            string err = null;

            try {
                if (state.Create) {
                    state.Result = state.WebService.CreateUser (state.Credential, state.User);
                } else {
                    // Only the update path sends state.Password; account creation takes the
                    // password from the credential built in OnOkButtonClicked.
                    state.Result = state.WebService.UpdateUser (state.Credential, state.User, state.Password);
                }

                // Only an OK result refreshes the phone flag and the stored preference; other
                // results, ValidateEmail included, leave both untouched.
                if (state.Result == WebUserResult.OK) {
                    state.Credential.Phone = !String.IsNullOrEmpty (state.User.Phone);
                    
                    // The preference stores the flag as the literal strings "true" or "false".
                    Preferences.Current ["Global.WebService.Phone"] = state.Credential.Phone ? "true" : "false";
                }
            } catch (WebServiceException ex) {
                // Only InvalidCredential gets a specific message; every other exception code gets
                // the generic writing-failed text.
                err = (ex.Code == WebServiceExceptionCode.InvalidCredential)
                    ? Localized.String ["InvalidCredentials.Info"]
                    : Localized.String ["WritingUserInfoFailed.Info"];
                
                // During account creation an InvalidCredential error is reported as a username
                // that must be changed instead.
                if (state.Create && ex.Code == WebServiceExceptionCode.InvalidCredential) {
                    err = Localized.String ["ChooseDifferentUsername.Info"];
                }
            }

            if (err != null) {
                dialog.InfoText = err;
                dialog.WaitUntilDone ();
            }
        }

        /// <summary>
        /// A null credential only shows an alert. Otherwise the profile is fetched first, and the
        /// editor opens only when the progress dialog returns OK and a user came back. A cancel, a
        /// service error or a null user all end without showing the editor.
        /// </summary>
        public static void Run (WebCredential credential) {
            if (credential != null) {
                State state = new State (credential);
                ProgressHandler handler = new ProgressHandler (OnReadInProgress);

                using (ProgressDialog progressDialog = ProgressDialog.CreateIndefiniteCancelable (handler)) {
                    progressDialog.InfoText = Localized.String ["ReadingUserInfoInProgress.Info"];
                    progressDialog.InfoImage = ProgressDialog.GenericImage;

                    // The editor gets state.Credential, whose Phone flag the fetch may have just
                    // updated.
                    if (progressDialog.Run (state) == DialogResult.OK && state.User != null)
                        using (UserEditorDialog dialog = new UserEditorDialog (state.Credential, state.User))
                            dialog.ShowDialog ();
                }
            } else {
                AlertDialog.Show (Localized.String ["NoWebCredentialDialog.Message"], Localized.String ["NoWebCredentialDialog.Title"]);
            }
        }

        /// <summary>
        /// Performs the same fetch as Run without opening the editor. It returns true only when the
        /// progress dialog returns OK and a user was fetched; a null credential shows the alert and
        /// returns false.
        /// </summary>
        public static bool Validate (WebCredential credential) {
            if (credential != null) {
                State state = new State (credential);
                ProgressHandler handler = new ProgressHandler (OnReadInProgress);

                using (ProgressDialog progressDialog = ProgressDialog.CreateIndefiniteCancelable (handler)) {
                    progressDialog.InfoText = Localized.String ["ReadingUserInfoInProgress.Info"];
                    progressDialog.InfoImage = ProgressDialog.GenericImage;

                    return progressDialog.Run (state) == DialogResult.OK && state.User != null;
                }
            } else {
                AlertDialog.Show (Localized.String ["NoWebCredentialDialog.Message"], Localized.String ["NoWebCredentialDialog.Title"]);
            }

            return false;
        }

        /// <summary>
        /// With no credential and no user, the form opens in creation mode with empty fields.
        /// </summary>
        public UserEditorDialog ():
            this(null, null) {
        }

        /// <summary>
        /// Builds the profile group and the credentials group in code. When credential is null,
        /// offset becomes 26 to make room for a username row, and it shifts the password rows, the
        /// buttons, the client size and the minimum size. For example, in creation mode the
        /// credentials group is 78 + 26 = 104 high and the client area is 476 + 26 = 502 high.
        /// </summary>
        public UserEditorDialog (WebCredential credential, WebUser user) {
            int offset = 0;

            this.credential = credential;

            Label label1 = new Label ();
            label1.Location = new Point (6, 16);
            label1.Size = new Size (100, 23);
            label1.TabIndex = 0;
            label1.Text = Localized.String ["FirstName.Info"];
            label1.TextAlign = ContentAlignment.MiddleRight;
            firstNameTextBox = new TextBox ();
            firstNameTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            firstNameTextBox.Location = new Point (112, 19);
            firstNameTextBox.Size = new Size (269, 20);
            firstNameTextBox.TabIndex = 1;
            // Each text field is prefilled from user when both the user and that property are
            // non-null, and is empty otherwise; the same pattern repeats for the fields below.
            firstNameTextBox.Text = (user != null && user.FirstName != null) ? user.FirstName : "";

            Label label2 = new Label ();
            label2.Location = new Point (6, 42);
            label2.Size = new Size (100, 23);
            label2.TabIndex = 2;
            label2.Text = Localized.String ["LastName.Info"];
            label2.TextAlign = ContentAlignment.MiddleRight;
            lastNameTextBox = new TextBox ();
            lastNameTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            lastNameTextBox.Location = new Point (112, 45);
            lastNameTextBox.Size = new Size (269, 20);
            lastNameTextBox.TabIndex = 3;
            lastNameTextBox.Text = (user != null && user.LastName != null) ? user.LastName : "";

            Label label3 = new Label ();
            label3.Location = new Point (6, 68);
            label3.Size = new Size (100, 23);
            label3.TabIndex = 4;
            label3.Text = Localized.String ["Email.Info"];
            label3.TextAlign = ContentAlignment.MiddleRight;
            emailTextBox = new TextBox ();
            emailTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            emailTextBox.Location = new Point (112, 71);
            emailTextBox.Size = new Size (269, 20);
            emailTextBox.TabIndex = 5;
            emailTextBox.Text = (user != null && user.Email != null) ? user.Email : "";

            Label label4 = new Label ();
            label4.Location = new Point (6, 95);
            label4.Size = new Size (100, 23);
            label4.TabIndex = 6;
            label4.Text = Localized.String ["Country.Info"];
            label4.TextAlign = ContentAlignment.MiddleRight;
            countryComboBox = new ComboBox ();
            countryComboBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            countryComboBox.FormattingEnabled = true;
            countryComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            countryComboBox.Location = new Point (112, 97);
            countryComboBox.Size = new Size (269, 21);
            countryComboBox.TabIndex = 7;

            // A separate BindingContext gives this combo its own currency manager, so its
            // selection does not follow other controls bound to the same Countries.List instance.
            countryComboBox.BindingContext = new BindingContext ();
            countryComboBox.DataSource = Countries.List;
            // Items show their Key and yield their Value, so SelectedValue is the country value
            // that Country and WebUser use.
            countryComboBox.DisplayMember = "Key";
            countryComboBox.ValueMember = "Value";

            try {
                // Selects the user's stored country, or else the lower-cased two-letter code of
                // the current region; any exception while selecting is logged, and the first item
                // is selected instead.
                countryComboBox.SelectedValue = (user != null && user.Country != null) ? user.Country : RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLower ();
            } catch (Exception ex) {
                Log.Warning (ex);
                countryComboBox.SelectedIndex = 0;
            }

            // Attached after the initial selection, so building the form does not overwrite a
            // stored PhoneArea, and so it runs only after phoneAreaTextBox exists.
            countryComboBox.SelectedIndexChanged +=
                delegate (object sender, EventArgs e) {
                    string phone;

                    // Looks up the dialing prefix for the newly selected country and adds a
                    // leading "+" if it is missing, so "49" becomes "+49"; a country without an
                    // entry leaves just "+".
                    if (Preferences.Current.Phones.TryGetValue (Country, out phone))
                        phoneAreaTextBox.Text = (phone.StartsWith ("+")) ? phone : "+" + phone;
                    else
                        phoneAreaTextBox.Text = "+";
                };

            Label label5 = new Label ();
            label5.Location = new Point (6, 122);
            label5.Size = new Size (100, 23);
            label5.TabIndex = 8;
            label5.Text = Localized.String ["Phone.Info"];
            label5.TextAlign = ContentAlignment.MiddleRight;
            phoneAreaTextBox = new TextBox ();
            phoneAreaTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            phoneAreaTextBox.Location = new Point (112, 124);
            phoneAreaTextBox.Size = new Size (60, 20);
            phoneAreaTextBox.TabIndex = 9;
            phoneAreaTextBox.Text = (user != null && user.PhoneArea != null) ? user.PhoneArea : "";

            // A new user gets a dialing prefix from the current region. Unlike the combo handler,
            // a region without an entry leaves the box empty rather than "+".
            if (user == null) {
                string country = RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLower ();
                string value = null;

                if (Preferences.Current.Phones.TryGetValue (country, out value))
                    phoneAreaTextBox.Text = (value.StartsWith ("+")) ? value : "+" + value;
            }

            phoneTextBox = new TextBox ();
            phoneTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            phoneTextBox.Location = new Point (182, 124);
            phoneTextBox.Size = new Size (199, 20);
            phoneTextBox.TabIndex = 9;
            phoneTextBox.Text = (user != null && user.Phone != null) ? user.Phone : "";

            Label label12 = new Label ();
            label12.Location = new Point (6, 147);
            label12.Size = new Size (100, 23);
            label12.TabIndex = 15;
            label12.Text = Localized.String ["Street.Info"];
            label12.TextAlign = ContentAlignment.MiddleRight;
            streetTextBox = new TextBox ();
            streetTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            streetTextBox.Location = new Point (112, 150);
            streetTextBox.Size = new Size (269, 20);
            streetTextBox.TabIndex = 16;
            streetTextBox.Text = (user != null && user.Street != null) ? user.Street : "";

            Label label11 = new Label ();
            label11.Location = new Point (6, 173);
            label11.Size = new Size (100, 23);
            label11.TabIndex = 13;
            label11.Text = Localized.String ["Building.Info"];
            label11.TextAlign = ContentAlignment.MiddleRight;
            buildingTextBox = new TextBox ();
            buildingTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            buildingTextBox.Location = new Point (112, 176);
            buildingTextBox.Size = new Size (100, 20);
            buildingTextBox.TabIndex = 9;
            buildingTextBox.Text = (user != null && user.Building != null) ? user.Building : "";

            Label label13 = new Label ();
            label13.Location = new Point (220, 173);
            label13.Size = new Size (75, 23);
            label13.TabIndex = 13;
            label13.Text = Localized.String ["Apartment.Info"];
            label13.TextAlign = ContentAlignment.MiddleRight;
            apartmentTextBox = new TextBox ();
            apartmentTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            apartmentTextBox.Location = new Point (300, 176);
            apartmentTextBox.Size = new Size (80, 20);
            apartmentTextBox.TabIndex = 9;
            apartmentTextBox.Text = (user != null && user.Apartment != null) ? user.Apartment : "";

            Label label14 = new Label ();
            label14.Location = new Point (6, 199);
            label14.Size = new Size (100, 38);
            label14.TabIndex = 15;
            label14.Text = Localized.String ["Comments.Info"];
            label14.TextAlign = ContentAlignment.MiddleRight;
            commentsTextBox = new TextBox ();
            commentsTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            commentsTextBox.Location = new Point (112, 202);
            commentsTextBox.Size = new Size (269, 38);
            commentsTextBox.Multiline = true;
            commentsTextBox.TabIndex = 16;
            commentsTextBox.Text = (user != null && user.Comments != null) ? user.Comments : "";

            Label label10 = new Label ();
            label10.Location = new Point (6, 243);
            label10.Size = new Size (100, 23);
            label10.TabIndex = 11;
            label10.Text = Localized.String ["ZipCode.Info"];
            label10.TextAlign = ContentAlignment.MiddleRight;
            zipCodeTextBox = new TextBox ();
            zipCodeTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Top;
            zipCodeTextBox.Location = new Point (112, 246);
            zipCodeTextBox.Size = new Size (60, 38);
            zipCodeTextBox.TabIndex = 12;
            zipCodeTextBox.Text = (user != null && user.ZipCode != null) ? user.ZipCode : "";

            Label label9 = new Label ();
            label9.Location = new Point (180, 243);
            label9.Size = new Size (60, 23);
            label9.TabIndex = 13;
            label9.Text = Localized.String ["City.Info"];
            label9.TextAlign = ContentAlignment.MiddleRight;
            cityTextBox = new TextBox();
            cityTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            cityTextBox.Location = new Point (240, 246);
            cityTextBox.Size = new Size (140, 20);
            cityTextBox.TabIndex = 14;
            cityTextBox.Text = (user != null && user.City != null) ? user.City : "";

            Label label8 = new Label ();
            label8.Location = new Point (6, 269);
            label8.Size = new Size (100, 23);
            label8.TabIndex = 4;
            label8.Text = Localized.String ["County.Info"];
            label8.TextAlign = ContentAlignment.MiddleRight;
            countyTextBox = new TextBox ();
            countyTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            countyTextBox.Location = new Point (112, 272);
            countyTextBox.Size = new Size (269, 20);
            countyTextBox.TabIndex = 5;
            countyTextBox.Text = (user != null && user.County != null) ? user.County : "";
            
            subscribeCheckBox = new CheckBox ();
            subscribeCheckBox.Text = Localized.String ["Subscribe.Action"];
            subscribeCheckBox.TabIndex = 17;
            subscribeCheckBox.Location = new Point (112, 295);
            subscribeCheckBox.Size = new Size (269, 20);
            // Checked by default when creating; for an existing user, only a Subscribe value of
            // exactly "1" checks it.
            subscribeCheckBox.Checked = (user == null || user.Subscribe == "1");
            
            Label privacyLabel = new Label ();
            privacyLabel.ForeColor = SystemColors.Highlight;
            privacyLabel.Location = new Point (6, 268);
            privacyLabel.Size = new Size (375, 43);
            privacyLabel.TabIndex = 18;
            privacyLabel.Text = Localized.String ["PrivacyNotice.Info"];

            GroupBox groupBox4 = new GroupBox ();
            groupBox4.SuspendLayout ();
            groupBox4.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            groupBox4.Controls.Add (label1);
            groupBox4.Controls.Add (firstNameTextBox);
            groupBox4.Controls.Add (label2);
            groupBox4.Controls.Add (lastNameTextBox);
            groupBox4.Controls.Add (label3);
            groupBox4.Controls.Add (emailTextBox);
            groupBox4.Controls.Add (label4);
            groupBox4.Controls.Add (countryComboBox);
            groupBox4.Controls.Add (label5);
            groupBox4.Controls.Add (phoneAreaTextBox);
            groupBox4.Controls.Add (phoneTextBox);
            groupBox4.Controls.Add (label12);
            groupBox4.Controls.Add (streetTextBox);
            groupBox4.Controls.Add (label11);
            groupBox4.Controls.Add (buildingTextBox);
            groupBox4.Controls.Add (label13);
            groupBox4.Controls.Add (apartmentTextBox);
            groupBox4.Controls.Add (label14);
            groupBox4.Controls.Add (commentsTextBox);
            groupBox4.Controls.Add (label14);
            groupBox4.Controls.Add (commentsTextBox);
            groupBox4.Controls.Add (label9);
            groupBox4.Controls.Add (cityTextBox);
            groupBox4.Controls.Add (label10);
            groupBox4.Controls.Add (zipCodeTextBox);
            groupBox4.Controls.Add (label8);
            groupBox4.Controls.Add (countyTextBox);
            groupBox4.Controls.Add (subscribeCheckBox);
            groupBox4.Location = new Point (12, 12);
            groupBox4.Size = new Size (387, 344);
            groupBox4.TabIndex = 2;
            groupBox4.TabStop = false;
            groupBox4.Text = Localized.String ["AccountDetails.Info"];
            groupBox4.ResumeLayout (false);

            // Remains null in edit mode; only the creation path creates it and the username box.
            Label label6 = null;

            if (credential == null) {
                label6 = new Label ();
                label6.Location = new Point (6, 16);
                label6.Size = new Size (100, 23);
                label6.TabIndex = 0;
                label6.Text = Localized.String ["Username.Info"];
                label6.TextAlign = ContentAlignment.MiddleRight;
                usernameTextBox = new TextBox ();
                usernameTextBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
                usernameTextBox.Location = new Point (112, 19);
                usernameTextBox.Size = new Size (143, 20);
                // Username input is capped at 16 characters before ValidateUsername ever sees it.
                usernameTextBox.MaxLength = 16;
                usernameTextBox.TabIndex = 1;
                offset = 26;
            }

            Label label7 = new Label ();
            label7.Location = new Point (6, 16 + offset);
            label7.Size = new Size (100, 23);
            // In edit mode the fields set an optional new password, so the label reads NewPassword
            // instead of Password.
            label7.Text = Localized.String [(credential != null) ? "NewPassword.Info" : "Password.Info"];
            label7.TextAlign = ContentAlignment.MiddleRight;
            passwordTextBox1 = new TextBox ();
            passwordTextBox1.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            passwordTextBox1.Location = new Point (112, 19 + offset);
            passwordTextBox1.Size = new Size (143, 20);
            passwordTextBox1.TabIndex = 2;
            passwordTextBox1.UseSystemPasswordChar = true;
            passwordTextBox2 = new TextBox ();
            passwordTextBox2.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            passwordTextBox2.Location = new Point (112, 45 + offset);
            passwordTextBox2.Size = new Size (143, 20);
            passwordTextBox2.TabIndex = 3;
            passwordTextBox2.UseSystemPasswordChar = true;
            Label label15 = new Label ();
            label15.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            label15.Location = new Point (261, 43 + offset);
            label15.Size = new Size (120, 23);
            label15.Text = Localized.String ["RetypePassword.Hint"];
            label15.TextAlign = ContentAlignment.MiddleLeft;

            GroupBox groupBox3 = new GroupBox ();
            groupBox3.SuspendLayout ();
            groupBox3.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;

            // usernameTextBox is non-null only after the creation branch above, so this adds the
            // username row only in creation mode.
            if (usernameTextBox != null) {
                groupBox3.Controls.Add (label6);
                groupBox3.Controls.Add (usernameTextBox);
            }

            groupBox3.Controls.Add (label7);
            groupBox3.Controls.Add (passwordTextBox1);
            groupBox3.Controls.Add (passwordTextBox2);
            groupBox3.Controls.Add (label15);
            groupBox3.Location = new Point (12, 362);
            groupBox3.Size = new Size (387, 78 + offset);
            groupBox3.TabIndex = 3;
            groupBox3.TabStop = false;
            groupBox3.Text = Localized.String [(credential != null) ? "ChangePassword.Info" : "Credentials.Info"];
            groupBox3.ResumeLayout (false);

            Button cancelButton = new Button ();
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.Location = new Point (243, 446 + offset);
            cancelButton.Size = new Size (75, 23);
            cancelButton.TabIndex = 4;
            cancelButton.Text = Localized.String ["Cancel.Action"];
            cancelButton.UseVisualStyleBackColor = true;
            cancelButton.Click += new EventHandler (OnCancelButtonClicked);

            Button okButton = new Button ();
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.Location = new Point (324, 446 + offset);
            okButton.Size = new Size (75, 23);
            okButton.TabIndex = 5;
            okButton.Text = Localized.String ["OK.Action"];
            okButton.UseVisualStyleBackColor = true;
            okButton.Click += new EventHandler (OnOkButtonClicked);

            SuspendLayout ();
            StartPosition = FormStartPosition.CenterScreen;
            Icon = Preferences.Icon;
            ClientSize = new Size (411, 476 + offset);
            Controls.Add (groupBox4);
            Controls.Add (groupBox3);
            Controls.Add (cancelButton);
            Controls.Add (okButton);
            // Setting CancelButton lets Escape trigger OnCancelButtonClicked.
            CancelButton = cancelButton;
            MinimumSize = new Size (419, 510 + offset);
            Text = Localized.String [(credential != null) ? "UserEditorDialog.Title" : "UserCreatorDialog.Title"];

            // In creation mode the two groups swap places. The credentials group takes the profile
            // group's position and tab index 1, and the profile group moves below it with a
            // 6-pixel gap: 12 + 104 + 6 = 122.
            if (credential == null) {
                Point p;

                p = groupBox4.Location;
                groupBox3.Location = p;
                groupBox3.TabIndex = 1;

                groupBox4.Location = new Point (p.X, p.Y + groupBox3.Size.Height + 6);
            }

            ResumeLayout (false);
        }

        /// <summary>
        /// After a successful creation this returns the credential built from the new username and
        /// password; otherwise it returns the one passed in.
        /// </summary>
        public WebCredential Credential {
            get {
                return credential;
            }
        }

        /// <summary>
        /// Returns the combo's SelectedValue cast to string. If the cast or read throws, the error
        /// is logged and a hard-coded fallback code is returned; a null SelectedValue casts without
        /// error and yields null.
        /// </summary>
        public string Country {
            get {
                string country = "ee";

                try {
                    country = (string) countryComboBox.SelectedValue;
                } catch (Exception ex) {
                    Log.Error (ex);
                }

                return country;
            }
        }

        /// <summary>
        /// Builds a new WebUser from the trimmed fields on every call, in the same argument order
        /// as OnOkButtonClicked, without running any validation.
        /// </summary>
        public WebUser User {
            get {
                return new WebUser (firstNameTextBox.Text.Trim (),
                                    lastNameTextBox.Text.Trim (),
                                    phoneAreaTextBox.Text.Trim (),
                                    phoneTextBox.Text.Trim (),
                                    emailTextBox.Text.Trim (),
                                    Country,
                                    countyTextBox.Text.Trim (),
                                    cityTextBox.Text.Trim (),
                                    streetTextBox.Text.Trim (),
                                    buildingTextBox.Text.Trim (),
                                    apartmentTextBox.Text.Trim (),
                                    zipCodeTextBox.Text.Trim (),
                                    commentsTextBox.Text.Trim (),
                                    subscribeCheckBox.Checked ? "1" : "0");
            }
        }

        /// <summary>
        /// Validates the form in a fixed order: first name, last name, email, phone, zip code,
        /// city, street, then the username and passwords when creating. The first failure shows an
        /// alert and returns with the form still open. Only input that passes every check is
        /// written through OnWriteInProgress.
        /// </summary>
        protected void OnOkButtonClicked (object sender, EventArgs e) {
            State state = new State (credential);

            // Passwords are trimmed like the other fields, so leading and trailing spaces are
            // never part of the password sent.
            string password1 = passwordTextBox1.Text.Trim ();
            string password2 = passwordTextBox2.Text.Trim ();
            string firstName = firstNameTextBox.Text.Trim ();
            string lastName = lastNameTextBox.Text.Trim ();
            string phoneArea = phoneAreaTextBox.Text.Trim ();
            string phone = phoneTextBox.Text.Trim ();
            string email = emailTextBox.Text.Trim ();
            // Read through the Country property, so a failed combo read falls back to the same
            // hard-coded code.
            string country = Country;
            string county = countyTextBox.Text.Trim ();
            string city = cityTextBox.Text.Trim ();
            string street = streetTextBox.Text.Trim ();
            string building = buildingTextBox.Text.Trim ();
            string apartment = apartmentTextBox.Text.Trim ();
            string comments = commentsTextBox.Text.Trim ();
            string zipCode = zipCodeTextBox.Text.Trim ();
            string subscribe = subscribeCheckBox.Checked ? "1" : "0";

            if (!WebUser.ValidateName (firstName)) {
                AlertDialog.Show (Localized.String ["FirstNameValidationErrorDialog.Message"], Localized.String ["ValidationErrorDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            if (!WebUser.ValidateName (lastName)) {
                AlertDialog.Show (Localized.String ["LastNameValidationErrorDialog.Message"], Localized.String ["ValidationErrorDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            if (!WebUser.ValidateEmail (email)) {
                AlertDialog.Show (Localized.String ["EmailValidationErrorDialog.Message"], Localized.String ["ValidationErrorDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            
            if (!WebUser.ValidatePhone (phone)) {
                AlertDialog.Show (Localized.String ["PhoneValidationErrorDialog.Message"], Localized.String ["ValidationErrorDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            if (!WebDelivery.ValidateZipCode (zipCode)) {
                AlertDialog.Show (Localized.String ["ZipCodeValidationErrorDialog.Message"], Localized.String ["ValidationErrorDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            if (!WebDelivery.ValidateCity (city)) {
                AlertDialog.Show (Localized.String ["CityValidationErrorDialog.Message"], Localized.String ["ValidationErrorDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            if (!WebDelivery.ValidateStreet (street)) {
                AlertDialog.Show (Localized.String ["StreetValidationErrorDialog.Message"], Localized.String ["ValidationErrorDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            if (credential == null) {
                // Usernames are trimmed and lower-cased before validation, so " User1 " is checked
                // and stored as "user1".
                string username = usernameTextBox.Text.Trim ().ToLower ();

                if (!WebUser.ValidateUsername (username)) {
                    AlertDialog.Show (Localized.String ["UsernameValidationErrorDialog.Message"], Localized.String ["ValidationErrorDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                // Creation requires both password fields to be non-empty; whether they match is
                // checked in the shared block below.
                if (password1.Length == 0 || password2.Length == 0) {
                    AlertDialog.Show (Localized.String ["PasswordValidationErrorDialog.Message"], Localized.String ["ValidationErrorDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }

                state.Create = true;
                // The new credential's Phone flag depends only on whether a phone number was
                // typed, not on the area prefix.
                state.Credential = new WebCredential (username, password1, phone.Length > 0);
            }

            // Typing into either field forces the two fields to match; leaving both blank in edit
            // mode keeps state.Password null, and the update call receives null.
            if (password1.Length > 0 || password2.Length > 0) {
                if(password1.Equals (password2)) {
                    // Sends the Password property of a WebCredential built from the text, not the
                    // raw field text.
                    state.Password = new WebCredential (password1).Password;
                } else {
                    AlertDialog.Show (Localized.String ["PasswordFieldsMismatchDialog.Message"], Localized.String ["PasswordFieldsMismatchDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    return;
                }
            }

            state.User = new WebUser (firstName,
                                      lastName,
                                      phoneArea,
                                      phone,
                                      email,
                                      country,
                                      county,
                                      city,
                                      street,
                                      building,
                                      apartment,
                                      zipCode,
                                      comments,
                                      subscribe);

            ProgressHandler handler = new ProgressHandler (OnWriteInProgress);

            using (ProgressDialog progressDialog = ProgressDialog.CreateIndefiniteCancelable (handler)) {
                progressDialog.InfoText = Localized.String ["WritingUserInfoInProgress.Info"];
                progressDialog.InfoImage = ProgressDialog.GenericImage;

                // Anything other than OK from the progress dialog, such as a cancel, skips result
                // handling and leaves the form open. A write that threw leaves Result at Unknown,
                // which matches no case, so no further alert appears.
                if (progressDialog.Run (state) == DialogResult.OK) {
                    string issue = null;

                    switch (state.Result) {
                    // An email-validation result is treated as success after the notice, so it
                    // falls through to the OK branch.
                    case WebUserResult.ValidateEmail:
                        AlertDialog.Show (Localized.String ["ValidateEmailDialog.Message"], Localized.String ["ValidateEmailDialog.Title"]);
                        goto case WebUserResult.OK;
                    case WebUserResult.OK:
                        // In creation mode the form adopts the newly created credential, so the
                        // Credential property returns it after the form closes.
                        if (credential == null)
                            credential = state.Credential;

                        DialogResult = DialogResult.OK;
                        Close ();

                        break;
                    // A rejected username gets its own alert and title; the field-specific results
                    // below share the validation-error title through issue.
                    case WebUserResult.InvalidUsername:
                        AlertDialog.Show (Localized.String ["ChooseDifferentUsernameDialog.Message"], Localized.String ["ChooseDifferentUsernameDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                        break;
                    case WebUserResult.InvalidFirstName:
                        issue = Localized.String ["InvalidFirstNameField.Info"];
                        break;
                    case WebUserResult.InvalidLastName:
                        issue = Localized.String ["InvalidLastNameField.Info"];
                        break;
                    case WebUserResult.InvalidPassword:
                        issue = Localized.String ["InvalidPasswordField.Info"];
                        break;
                    case WebUserResult.InvalidPhone:
                        issue = Localized.String ["InvalidPhoneField.Info"];
                        break;
                    case WebUserResult.InvalidEmail:
                        issue = Localized.String ["InvalidEmailField.Info"];
                        break;
                    case WebUserResult.InvalidZipCode:
                        issue = Localized.String ["InvalidZipCodeField.Info"];
                        break;
                    case WebUserResult.InvalidCountry:
                        issue = Localized.String ["InvalidCountryField.Info"];
                        break;
                    case WebUserResult.InvalidCity:
                        issue = Localized.String ["InvalidCityField.Info"];
                        break;
                    case WebUserResult.InvalidStreet:
                        issue = Localized.String ["InvalidStreetField.Info"];
                        break;
                    }

                    // Results not listed above leave issue null and show nothing, so the form
                    // stays open with no further message.
                    if (issue != null)
                        AlertDialog.Show (issue, Localized.String ["ValidationErrorDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
        }

        /// <summary>
        /// Closes with DialogResult.Cancel and sends nothing to the service.
        /// </summary>
        protected void OnCancelButtonClicked (object sender, EventArgs e) {
            DialogResult = DialogResult.Cancel;
            Close ();
        }
    }

}
