/*
 * A Windows Forms dialog that gathers a title, paper/cover format, background theme and layout
 * density for a photobook built from a photo library's images. Each combo-box change is pushed
 * straight into one shared PhotobookGenerator and the info label is refreshed from it. The
 * finished Document is built lazily, on the first read of the Document property after the dialog
 * closes with OK, and is then cached.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

using Fenrinix.Core;
using Fenrinix.Core.Generators;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Dialogs
{
	public class PhotobookFromFolderDialog : Form
	{
		/// <summary>
		/// Holds every choice made in the dialog; the event handlers write to it and the Document
		/// getter reads from it.
		/// </summary>
		protected PhotobookGenerator generator;

		protected ComboBox layoutComboBox, themeComboBox;
		protected CoverComboBox formatComboBox;
		protected TextBox titleTextBox;
		protected Label infoLabel;

		/// <summary>
		/// Stays null until the Document getter builds it, so a repeated read returns the same
		/// instance.
		/// </summary>
		protected Document document;

		/// <summary>
		/// Parallel to themeComboBox's items: one item is added per entry, in the same order, so a
		/// selected index maps straight back to a theme filter.
		/// </summary>
		protected string[] themes;

		#region Constructors and Destructor

		public PhotobookFromFolderDialog(PhotoLibrary photoLibrary)
		{
			document = null;

			themes = Preferences.Current.Backgrounds.CustomFilters;

			generator = new PhotobookGenerator();
			// These starting values match the default selections below: layout index 1 is Normal.
			generator.UseOnlyUniversalLayouts = true;
			generator.Layout = PhotobookLayoutStyle.Normal;
			// The first entry of the UI paper list supplies the starting paper until a format is
			// picked.
			generator.Paper = ((Duple<string, Paper>)Preferences.UI.Papers[0]).Value;
			generator.SetPhotos(photoLibrary.DataSource);

			// main label
			Label titleLabel = new Label();
			titleLabel.Location = new Point(12, 10);
			titleLabel.Size = new Size(60, 23);
			titleLabel.TabIndex = 0;
			titleLabel.Text = Localized.String["PhotobookTitle.Info"];
			titleLabel.TextAlign = ContentAlignment.MiddleLeft;

			// title textbox
			titleTextBox = new TextBox();
			titleTextBox.Location = new Point(80, 12);
			titleTextBox.Size = new Size(260, 20);
			titleTextBox.TabIndex = 0;
			titleTextBox.Text = Localized.String["PhotobookTitlePlaceholder.Info"];

			// format label
			Label formatLabel = new Label();
			formatLabel.Location = new Point(6, 19);
			formatLabel.Size = new Size(82, 23);
			formatLabel.TabStop = false;
			formatLabel.Text = Localized.String["PhotobookFormat.Info"];
			formatLabel.TextAlign = ContentAlignment.MiddleRight;

			// cover combobox
			formatComboBox = new CoverComboBox();
			formatComboBox.Location = new Point(94, 21);
			formatComboBox.Size = new Size(218, 21);
			formatComboBox.TabIndex = 1;
			formatComboBox.SelectedIndexChanged += OnPhotobookFormatChanged;

			// theme label
			Label themeLabel = new Label();
			themeLabel.Location = new Point(6, 46);
			themeLabel.Size = new Size(82, 23);
			themeLabel.TabStop = false;
			themeLabel.Text = Localized.String["PhotobookTheme.Info"];
			themeLabel.TextAlign = ContentAlignment.MiddleRight;

			// theme combobox
			themeComboBox = new ComboBox();
			themeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			themeComboBox.FormattingEnabled = true;
			themeComboBox.Location = new Point(94, 48);
			themeComboBox.Size = new Size(218, 21);
			themeComboBox.TabIndex = 3;

			foreach (string theme in themes)
			{
				string loc = theme + ".Filter";
				string dis = Localized.String[loc];
				// A lookup that returns its own key is treated as "no translation", so the raw
				// theme name is shown; for example, theme "Beach" looks up "Beach.Filter".
				themeComboBox.Items.Add(!string.Equals(loc, dis) ? dis : theme);
			}

			// With no themes the combo stays unselected, and the Document getter then passes a
			// null filter.
			if (themeComboBox.Items.Count > 0)
				themeComboBox.SelectedIndex = 0;

			// layout label
			Label layoutLabel = new Label();
			layoutLabel.Location = new Point(6, 73);
			layoutLabel.Size = new Size(82, 23);
			layoutLabel.TabStop = false;
			layoutLabel.Text = Localized.String["PhotobookLayout.Info"];
			layoutLabel.TextAlign = ContentAlignment.MiddleRight;

			// layout combobox
			layoutComboBox = new ComboBox();
			layoutComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			layoutComboBox.FormattingEnabled = true;
			layoutComboBox.Location = new Point(94, 75);
			layoutComboBox.Size = new Size(218, 21);
			layoutComboBox.TabIndex = 5;

			layoutComboBox.Items.Add(Localized.String["FewPicturesPerPage.Action"]);
			layoutComboBox.Items.Add(Localized.String["NormalPicturesPerPage.Action"]);
			layoutComboBox.Items.Add(Localized.String["ManyPicturesPerPage.Action"]);
			layoutComboBox.Items.Add(Localized.String["BasicLayoutPerPage.Action"]);

			// The handler is attached only after this selection, so it does not fire here; the
			// generator already holds Normal from the constructor's setup.
			layoutComboBox.SelectedIndex = 1;
			layoutComboBox.SelectedIndexChanged += OnPhotobookLayoutChanged;

			// options group box
			GroupBox optionsGroupBox = new GroupBox();
			optionsGroupBox.SuspendLayout();
			optionsGroupBox.Controls.Add(formatLabel);
			optionsGroupBox.Controls.Add(formatComboBox);
			optionsGroupBox.Controls.Add(themeLabel);
			optionsGroupBox.Controls.Add(themeComboBox);
			optionsGroupBox.Controls.Add(layoutLabel);
			optionsGroupBox.Controls.Add(layoutComboBox);
			optionsGroupBox.Location = new Point(12, 38);
			optionsGroupBox.Size = new Size(328, 110);
			optionsGroupBox.TabIndex = 1;
			optionsGroupBox.TabStop = false;
			optionsGroupBox.Text = Localized.String["PhotobookOptions.Info"];
			optionsGroupBox.ResumeLayout(false);

			// info label
			this.infoLabel = new Label();
			infoLabel.Location = new Point(12, 151);
			infoLabel.Size = new Size(328, 23);
			infoLabel.TabStop = false;
			infoLabel.Text = "";
			infoLabel.TextAlign = ContentAlignment.MiddleRight;
			infoLabel.Font = new Font(infoLabel.Font, FontStyle.Bold);

			// ok button
			Button okButton = new Button();
			okButton.Location = new Point(265, 177);
			okButton.Size = new Size(75, 23);
			okButton.TabIndex = 2;
			okButton.Text = Localized.String["OK.Action"];
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += OnOkButtonClicked;

			// cancel button
			Button cancelButton = new Button();
			cancelButton.Location = new Point(184, 177);
			cancelButton.Size = new Size(75, 23);
			cancelButton.TabIndex = 3;
			cancelButton.Text = Localized.String["Cancel.Action"];
			cancelButton.UseVisualStyleBackColor = true;
			cancelButton.Click += OnCancelButtonClicked;

			// dialog
			this.SuspendLayout();

			this.StartPosition = FormStartPosition.CenterScreen;
			// The dialog defaults to Cancel, so closing it any other way leaves the Document
			// getter returning null.
			this.DialogResult = DialogResult.Cancel;

			this.ClientSize = new Size(353, 213);
			this.Controls.Add(titleLabel);
			this.Controls.Add(titleTextBox);
			this.Controls.Add(optionsGroupBox);
			this.Controls.Add(infoLabel);
			this.Controls.Add(cancelButton);
			this.Controls.Add(okButton);
			this.CancelButton = cancelButton;
			this.AcceptButton = okButton;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Text = Localized.String["PhotobookFromFolderDialog.Title"];

			this.ResumeLayout(false);

			// Fills the info label once, after the generator already has its photos, paper and
			// layout.
			InvalidateInfo();
		}

		#endregion

		#region Properties

		public Document Document
		{
			get
			{
				// Building happens only after OK and only once; before OK, or after Cancel, this
				// returns null.
				if (DialogResult == DialogResult.OK && document == null)
				{
					List<Resource> photoResources;
					// The cache constructor also fills photoResources, which later replaces the
					// document's resources.
					PhotoCache cache = new PhotoCache(generator.Images, out photoResources);

					// select background
					Background background = null;

					try
					{
						// When themes is empty the filter is null; otherwise the selected combo
						// index indexes themes directly.
						string filter = themes.Length > 0 ? themes[themeComboBox.SelectedIndex] : null;
						background = Preferences.Current.Backgrounds.FindRandom(filter);

						// A bitmap background is replaced by one built from what the cache
						// resolves for its location. If FindRandom throws or returns null, the
						// catch logs it, and generation continues with background still null.
						if (background.IsBitmap)
							background = new Background(cache.Resolve(background.Location, photoResources));
					}
					catch (Exception ex)
					{
						Log.Error(ex);
					}

					// The cache is handed to the preload dialog before the document is created and
					// opened against it.
					PreloadDialog.Show(cache);

					// create photobook
					generator.CoverTitle = titleTextBox.Text;

					// set default backgrounds
					if ((generator.Cover & DocumentCover.Photo) == 0)
						generator.CoverBackground = background;

					// Pages always get the chosen background, while the check just above gives it
					// to the cover only when the Photo flag is clear in generator.Cover.
					generator.Background = background;

					// set default effect
					generator.Effect = Preferences.Current.Effects.Find("default");

					// apply arrangement
					document = generator.CreateDocument(Preferences.Current.Layouts);
					// The document is opened against the cache first, and only then is its
					// resource list swapped for the photoResources produced by the cache
					// constructor.
					document.Open(cache);

					// replace photos resources to library source
					document.Resources.Replace(photoResources);
				}

				return document;
			}
		}

		#endregion

		#region Event Handlers

		protected void OnPhotobookLayoutChanged(object sender, EventArgs e)
		{
			// The cases follow the order in which items were added to layoutComboBox; any other
			// index leaves the layout unchanged but still refreshes the info.
			switch (layoutComboBox.SelectedIndex)
			{
				case 0:
					generator.Layout = PhotobookLayoutStyle.Few;
					break;
				case 1:
					generator.Layout = PhotobookLayoutStyle.Normal;
					break;
				case 2:
					generator.Layout = PhotobookLayoutStyle.Many;
					break;
				case 3:
					generator.Layout = PhotobookLayoutStyle.Basic;
					break;
			}

			InvalidateInfo();
		}

		protected void OnPhotobookFormatChanged(object sender, EventArgs e)
		{
			// If the selection is not a paper/cover pair, the as-cast yields null and neither the
			// generator nor the info label is touched.
			Duple<Paper, DocumentCover> option = formatComboBox.SelectedValue as Duple<Paper, DocumentCover>;

			if (option != null)
			{
				generator.Paper = option.Key;
				generator.Cover = option.Value;
				InvalidateInfo();
			}
		}

		protected void OnOkButtonClicked(object sender, EventArgs e)
		{
			// Setting OK here is what allows the Document getter to build the photobook.
			DialogResult = DialogResult.OK;
			Close();
		}

		protected void OnCancelButtonClicked(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}

		#endregion

		#region Protected Methods

		protected void InvalidateInfo()
		{
			// The localized format receives the image count, the generator's PageIndex and its
			// PageCount as arguments 0, 1 and 2.
			this.infoLabel.Text = string.Format(
				Localized.String["PhotobookInfo.Info"],
				generator.Images.Count, generator.PageIndex, generator.PageCount);
		}

		#endregion
	}
}
