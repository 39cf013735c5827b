/*
 * Runs a multi-step wizard that collects the settings for a photobook and then builds the
 * document. Each step is a Pane subclass created by reflection from a list of types and shown as a
 * checkable tool strip button. Selecting a button swaps that pane into the central panel. Panes
 * share state through their owner: Generator gathers the choices, Validator holds photo locations,
 * and SelectedPhotos and SliderDataSource feed views. Every kind of navigation goes through the
 * SelectedPane setter, and the Document getter builds the book only after OK. BackgroundPane picks
 * the inner-page background and stores null when it matches the cover background.
 */
namespace Fenrinix.Gui.Dialogs
{
	using System;
	using System.Drawing;
	using System.Windows.Forms;
	using System.Collections.Generic;
	using Fenrinix.Core;
	using Fenrinix.Core.Generators;
	using Fenrinix.Core.Utils;
	using Fenrinix.Core.Validators;
	using Fenrinix.Gui.ToolStripRenderers;
	using Fenrinix.Gui.Views;
	using Fenrinix.Gui.Views.Specialized;
	using Fenrinix.Gui.Dialogs.PhotobookWizard;

	public class PhotobookWizardDialog : Form
	{
		/// <summary>
		/// Base for each wizard step. A subclass needs a public constructor taking exactly the
		/// owning dialog, because the dialog looks up that signature by reflection.
		/// </summary>
		public abstract class Pane : UserControl
		{
			/// <summary>
			/// Gives the pane access to the shared Generator, Validator, SelectedPhotos and slider
			/// state on the dialog.
			/// </summary>
			protected PhotobookWizardDialog owner;

			public Pane(PhotobookWizardDialog owner)
			{
				this.owner = owner;
			}
			public abstract Image Image { get; }
			public abstract string HelpText { get; }
			public abstract string ToolTipText { get; }

			/// <summary>
			/// A null value hides the side-panel button, and non-null text shows it with that
			/// label. The setter reads this once each time the pane is selected.
			/// </summary>
			public virtual string PrimaryButton
			{
				get
				{
					return null;
				}
			}
			public virtual string SecondaryButton
			{
				get
				{
					return null;
				}
			}
			/// <summary>
			/// Called from the dialog's Dispose for each pane tagged on the tool strip, including
			/// panes that were never shown.
			/// </summary>
			public virtual void CleanUp()
			{
			}
			/// <summary>
			/// Called after the pane has been docked into the central panel, before the help text
			/// and navigation buttons are updated.
			/// </summary>
			public virtual void OnAfterLayout()
			{
			}
			public virtual void OnPrimaryButtonClicked()
			{
			}
			public virtual void OnSecondaryButtonClicked()
			{
			}
		}
		/// <summary>
		/// The four public readonly fields are the state panes share; they are created once in the
		/// constructor and never replaced.
		/// </summary>
		public readonly GenericValidator Validator;
		public readonly PhotobookGenerator Generator;
		public readonly PopUpScaleSliderDataSource SliderDataSource;
		public readonly VirtualPhotoList SelectedPhotos;
		protected PhotoLibrary photoLibrary;
		protected ToolStrip toolStrip;
		protected Label helpBox;
		protected Panel panePanel;
		protected Button prevButton;
		protected Button nextButton;
		protected Button okButton;
		protected Label infoLabel;
		protected Document document;
		protected Button primaryButton;
		protected Button secondaryButton;

		/// <summary>
		/// The default step order is options, photos, front cover, background. The first type that
		/// yields a Pane starts selected.
		/// </summary>
		public PhotobookWizardDialog() : this(typeof(OptionsPane), typeof(PhotosPane), typeof(FrontCoverPane), typeof(BackgroundPane))
		{
		}
		public PhotobookWizardDialog(params Type[] types)
		{
			document = null;
			photoLibrary = new PhotoLibrary(Preferences.Current.PhotoLibrary.Location);
			SliderDataSource = new PopUpScaleSliderDataSource(64, 192);
			Validator = new GenericValidator();
			SelectedPhotos = new VirtualPhotoList();
			Generator = new PhotobookGenerator();
			Generator.CoverTitle = Localized.String["PhotobookTitlePlaceholder.Info"];
			Generator.CoverBackground = Preferences.Current.Backgrounds.DefaultBackground;
			Generator.Effect = Preferences.Current.Effects.Find("default");
			// If the preference is missing or not an integer, the slider keeps the value its data
			// source started with.
			if (Int32.TryParse(Preferences.Current["PhotobookWizardDialog.PhotoSize"], out int photoSize))
			{
				SliderDataSource.Value = photoSize;
			}

			toolStrip = new ToolStrip();
			toolStrip.SuspendLayout();
			toolStrip.Renderer = new WizardToolStripRenderer();
			toolStrip.AutoSize = false;
			toolStrip.GripStyle = ToolStripGripStyle.Hidden;
			toolStrip.Location = new Point(0, 0);
			toolStrip.ImageScalingSize = new Size(49, 48);
			toolStrip.Size = new Size(632, 50);
			toolStrip.TabIndex = 0;
			toolStrip.ItemClicked += OnToolStripItemClicked;
			Pane selectedPane = null;
			// Every type passed must have a public constructor taking exactly a
			// PhotobookWizardDialog. A constructed object that is not a Pane gets no button.
			Type[] ctorTypes = new Type[1] { typeof(PhotobookWizardDialog) };
			object[] args = new object[1] { (object)this };
			foreach (Type t in types)
			{
				if (t.GetConstructor(ctorTypes).Invoke(args) is Pane pane)
				{
					ToolStripButton button = new ToolStripButton();
					button.DisplayStyle = ToolStripItemDisplayStyle.Image;
					button.Image = pane.Image;
					// The Tag links the button to its pane. SelectedPane, PrevPane, NextPane and
					// Dispose all read panes back through Tag, so the item order on the tool strip
					// is the step order.
					button.Tag = pane;
					button.Text = pane.Text;
					button.TextImageRelation = TextImageRelation.ImageAboveText;
					button.ToolTipText = pane.ToolTipText;
					if (selectedPane == null)
					{
						selectedPane = pane;
					}
					toolStrip.Items.Add(button);
				}
			}
			toolStrip.ResumeLayout(false);

			panePanel = new Panel();
			panePanel.Dock = DockStyle.Fill;
			panePanel.Location = new Point(0, 0);
			panePanel.Size = new Size(455, 349);
			panePanel.TabIndex = 0;

			helpBox = new Label();
			helpBox.Dock = DockStyle.Fill;
			helpBox.Location = new Point(3, 3);
			helpBox.BackColor = Color.Transparent;
			helpBox.Size = new Size(169, 341);
			helpBox.TabIndex = 0;
			helpBox.Text = "";

			primaryButton = new Button();
			primaryButton.Anchor = AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right;
			primaryButton.Location = new Point(35, 2);
			primaryButton.Size = new Size(90, 23);
			primaryButton.TabIndex = 0;
			primaryButton.Text = "";
			primaryButton.UseVisualStyleBackColor = true;
			primaryButton.Visible = false;
			primaryButton.Click += OnPrimaryButtonClicked;

			secondaryButton = new Button();
			secondaryButton.Anchor = AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right;
			secondaryButton.Location = new Point(35, 28);
			secondaryButton.Size = new Size(90, 23);
			secondaryButton.TabIndex = 2;
			secondaryButton.Text = "";
			secondaryButton.UseVisualStyleBackColor = true;
			secondaryButton.Visible = false;
			secondaryButton.Click += OnSecondaryButtonClicked;

			Panel bottomPanel = new Panel();
			bottomPanel.SuspendLayout();
			bottomPanel.Dock = DockStyle.Bottom;
			bottomPanel.BackColor = Color.Transparent;
			bottomPanel.Size = new Size(160, 60);
			bottomPanel.Controls.Add(primaryButton);
			bottomPanel.Controls.Add(secondaryButton);
			bottomPanel.ResumeLayout(false);

			Panel panel1 = new SmartBackgroundPanel();
			panel1.SuspendLayout();
			panel1.BackColor = SystemColors.ControlLightLight;
			panel1.Controls.Add(bottomPanel);
			panel1.Controls.Add(helpBox);
			panel1.Dock = DockStyle.Right;
			panel1.Location = new Point(455, 0);
			panel1.BackgroundImage = Localized.Image["Background.Large"];
			panel1.BackgroundImageLayout = ImageLayout.Stretch;
			panel1.Padding = new Padding(3);
			panel1.Size = new Size(177, 349);
			panel1.TabIndex = 1;
			panel1.ResumeLayout(false);

			infoLabel = new Label();
			infoLabel.Anchor = AnchorStyles.Left | AnchorStyles.Bottom | AnchorStyles.Right;
			infoLabel.Font = new Font(infoLabel.Font, FontStyle.Bold);
			infoLabel.Location = new Point(3, 12);
			infoLabel.Size = new Size(293, 23);
			infoLabel.TabIndex = 3;
			infoLabel.Text = "";
			infoLabel.TextAlign = ContentAlignment.MiddleLeft;

			prevButton = new Button();
			prevButton.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			prevButton.Location = new Point(383, 12);
			prevButton.Size = new Size(75, 23);
			prevButton.TabIndex = 2;
			prevButton.Text = Localized.String["Previous.Action"];
			prevButton.UseVisualStyleBackColor = true;
			prevButton.Click += OnPrevButtonClicked;

			nextButton = new Button();
			nextButton.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			nextButton.Location = new Point(464, 12);
			nextButton.Size = new Size(75, 23);
			nextButton.TabIndex = 1;
			nextButton.Text = Localized.String["Next.Action"];
			nextButton.UseVisualStyleBackColor = true;
			nextButton.Click += OnNextButtonClicked;

			okButton = new Button();
			okButton.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			okButton.Location = new Point(545, 12);
			okButton.Size = new Size(75, 23);
			okButton.TabIndex = 0;
			okButton.Text = Localized.String["OK.Action"];
			okButton.UseVisualStyleBackColor = true;
			okButton.Click += OnOkButtonClicked;

			Button cancelButton = new Button();
			cancelButton.Anchor = AnchorStyles.Right | AnchorStyles.Bottom;
			cancelButton.Location = new Point(302, 12);
			cancelButton.Size = new Size(75, 23);
			cancelButton.TabIndex = 4;
			cancelButton.Text = Localized.String["Cancel.Action"];
			cancelButton.UseVisualStyleBackColor = true;
			cancelButton.Click += OnCancelButtonClicked;

			Panel panel2 = new Panel();
			panel2.SuspendLayout();
			panel2.Controls.Add(panePanel);
			panel2.Controls.Add(panel1);
			panel2.Dock = DockStyle.Fill;
			panel2.Location = new Point(0, 50);
			panel2.Size = new Size(632, 349);
			panel2.TabIndex = 1;
			panel2.ResumeLayout(false);

			Panel panel3 = new Panel();
			panel3.SuspendLayout();
			panel3.Controls.Add(cancelButton);
			panel3.Controls.Add(infoLabel);
			panel3.Controls.Add(prevButton);
			panel3.Controls.Add(nextButton);
			panel3.Controls.Add(okButton);
			panel3.Dock = DockStyle.Bottom;
			panel3.Location = new Point(0, 399);
			panel3.Size = new Size(632, 47);
			panel3.TabIndex = 2;
			panel3.ResumeLayout(false);

			// Fill-docked panel2 is added before the bottom panel and the tool strip, so it takes
			// only the space those two leave. Inside panel2, panePanel is added before the
			// right-docked help panel for the same reason.
			SuspendLayout();
			ClientSize = new Size(632, 446);
			CancelButton = cancelButton;
			Controls.Add(panel2);
			Controls.Add(panel3);
			Controls.Add(toolStrip);
			Icon = Preferences.Icon;
			MinimumSize = new Size(640, 480);
			StartPosition = FormStartPosition.CenterScreen;
			Text = "";
			ResumeLayout();

			// The saved size is applied after layout and overrides ClientSize. Absent or
			// unparsable values leave the 632x446 client default.
			if (Int32.TryParse(Preferences.Current["PhotobookWizardDialog.Width"], out int width))
			{
				Width = width;
			}
			if (Int32.TryParse(Preferences.Current["PhotobookWizardDialog.Height"], out int height))
			{
				Height = height;
			}
			if (bool.TryParse(Preferences.Current["PhotobookWizardDialog.Maximized"], out bool maximized))
			{
				WindowState = maximized ? FormWindowState.Maximized : FormWindowState.Normal;
			}
			// Selection happens after the form is laid out, so the pane docks into a sized panel.
			// If no type produced a pane, selectedPane is null, the setter does nothing, and all
			// navigation buttons stay enabled.
			SelectedPane = selectedPane;
			InvalidateInfo();
		}
		/// <summary>
		/// Built lazily and only when DialogResult is OK; otherwise the getter returns null. The
		/// document is created once and cached. Bitmap backgrounds are replaced by a Background
		/// made from the location the PhotoCache resolves. The preload dialog runs before
		/// CreateDocument. The document is then opened with the cache, and its resources are
		/// replaced with the list the cache produced.
		/// </summary>
		public Document Document
		{
			get
			{
				if (DialogResult == DialogResult.OK && document == null)
				{
					PhotoCache cache = new PhotoCache(Generator.Images, out List<Resource> resources);

					if (Generator.CoverBackground != null && Generator.CoverBackground.IsBitmap)
					{
						Generator.CoverBackground = new Background(cache.Resolve(Generator.CoverBackground.Location));
					}
					if (Generator.Background != null && Generator.Background.IsBitmap)
					{
						Generator.Background = new Background(cache.Resolve(Generator.Background.Location));
					}

					PreloadDialog.Show(cache);
					document = Generator.CreateDocument(Preferences.Current.Layouts);
					document.Open(cache);
					document.Resources.Replace(resources);
				}
				return document;
			}
		}
		public PhotoLibrary PhotoLibrary
		{
			get
			{
				return photoLibrary;
			}
		}
		/// <summary>
		/// Returns the pane of the first checked button, or null when none is checked.
		/// </summary>
		public Pane SelectedPane
		{
			get
			{
				foreach (ToolStripItem item in toolStrip.Items)
				{
					if (item is ToolStripButton button && button.Checked)
					{
						return button.Tag as Pane;
					}
				}
				return null;
			}
			set
			{
				// Ignoring null and the current pane means a second click on the current step does
				// not re-add it or call OnAfterLayout again.
				if (value != null && SelectedPane != value)
				{
					// Both labels are read from the incoming pane before any layout change.
					string primary = value.PrimaryButton;
					string secondary = value.SecondaryButton;

					foreach (ToolStripItem item in toolStrip.Items)
					{
						if (item is ToolStripButton button)
						{
							Pane pane = button.Tag as Pane;
							// Exactly one button ends up checked; PrevPane and NextPane depend on
							// that.
							button.Checked = pane == value;
						}
					}
					SuspendLayout();
					value.Dock = DockStyle.Fill;
					panePanel.SuspendLayout();
					// Clear only detaches the previous pane without disposing it. The pane stays
					// alive through its button Tag and is cleaned up when the dialog is disposed.
					panePanel.Controls.Clear();
					panePanel.Controls.Add(value);
					panePanel.ResumeLayout();
					value.OnAfterLayout();
					helpBox.Text = value.HelpText;
					// These are evaluated after the checked states change, so they describe the
					// new pane. With the four default panes, OK is enabled only on the background
					// step, where NextPane is null.
					prevButton.Enabled = PrevPane != null;
					nextButton.Enabled = NextPane != null;
					okButton.Enabled = !nextButton.Enabled;
					if (primary != null)
					{
						primaryButton.Text = primary;
						primaryButton.Show();
					}
					else
					{
						primaryButton.Hide();
					}
					if (secondary != null)
					{
						secondaryButton.Text = secondary;
						secondaryButton.Show();
					}
					else
					{
						secondaryButton.Hide();
					}
					Text = String.Format(Localized.String["PhotobookWizardDialog.Title"], value.Text);
					ResumeLayout();

					// Focus goes to OK on the last step and to Next otherwise. On a single-pane
					// wizard, both Previous and Next are disabled and OK gets focus.
					if (okButton.Enabled)
					{
						okButton.Focus();
					}
					else if (nextButton.Enabled)
					{
						nextButton.Focus();
					}
				}
			}
		}
		/// <summary>
		/// Walks the buttons in order, remembering the last unchecked pane, and returns it on
		/// reaching the checked one. The first step yields null, and so does a strip with nothing
		/// checked.
		/// </summary>
		public Pane PrevPane
		{
			get
			{
				Pane prevPane = null;
				foreach (ToolStripItem item in toolStrip.Items)
				{
					if (item is ToolStripButton button)
					{
						if (button.Checked)
						{
							return prevPane;
						}
						else
						{
							prevPane = button.Tag as Pane;
						}
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Returns the pane right after the checked button. It yields null on the last step or when
		/// nothing is checked.
		/// </summary>
		public Pane NextPane
		{
			get
			{
				bool selected = false;
				foreach (ToolStripItem item in toolStrip.Items)
				{
					if (item is ToolStripButton button)
					{
						if (button.Checked)
						{
							selected = true;
						}
						else if (selected)
						{
							return button.Tag as Pane;
						}
					}
				}
				return null;
			}
		}
		/// <summary>
		/// Shows the image count followed by the generator's PageIndex and PageCount in the
		/// localized format.
		/// </summary>
		public void InvalidateInfo()
		{
			infoLabel.Text = String.Format(Localized.String["PhotobookWizardDialogInfo.Info"], Generator.Images.Count, Generator.PageIndex, Generator.PageCount);
		}
		/// <summary>
		/// The images are rebuilt only when their count differs from the validator's location
		/// count; equal counts are treated as unchanged. A cover image that is no longer among the
		/// locations is cleared. SelectedPhotos and the info line are then refreshed from the new
		/// list.
		/// </summary>
		public void InvalidatePhotos()
		{
			if (Generator.Images.Count != Validator.Locations.Count)
			{
				Generator.Images.Clear();
				foreach (KeyValuePair<string, bool> p in Validator.Locations)
				{
					Generator.Images.Add(p.Key);
				}
				if (Generator.CoverImage != null && !Validator.Contains(Generator.CoverImage))
				{
					Generator.CoverImage = null;
				}
				SelectedPhotos.SetFiles(Generator.Images);
				InvalidateInfo();
			}
		}
		/// <summary>
		/// Saves the same preference keys the constructor reads. The maximized flag is stored as
		/// "True"/"False" so bool.TryParse can read it back.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Preferences pref = Preferences.Current;
				pref["PhotobookWizardDialog.Width"] = Width.ToString();
				pref["PhotobookWizardDialog.Height"] = Height.ToString();
				pref["PhotobookWizardDialog.Maximized"] = (WindowState == FormWindowState.Maximized).ToString();
				pref["PhotobookWizardDialog.PhotoSize"] = SliderDataSource.Value.ToString();
				// After disposal the PhotoLibrary property returns null.
				photoLibrary.Dispose();
				photoLibrary = null;
				SelectedPhotos.Dispose();

				foreach (ToolStripItem item in toolStrip.Items)
				{
					if (item.Tag is Pane pane)
					{
						pane.CleanUp();
					}
				}
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// The primary and secondary side buttons carry no behaviour of their own; clicks are
		/// forwarded to whichever pane is selected.
		/// </summary>
		protected void OnPrimaryButtonClicked(object sender, EventArgs e)
		{
			Pane pane = SelectedPane;
			if (pane != null)
			{
				pane.OnPrimaryButtonClicked();
			}
		}
		protected void OnSecondaryButtonClicked(object sender, EventArgs e)
		{
			Pane pane = SelectedPane;
			if (pane != null)
			{
				pane.OnSecondaryButtonClicked();
			}
		}
		protected void OnToolStripItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			if (e.ClickedItem.Tag is Pane pane)
			{
				SelectedPane = pane;
			}
		}
		protected void OnPrevButtonClicked(object sender, EventArgs e)
		{
			SelectedPane = PrevPane;
		}
		protected void OnNextButtonClicked(object sender, EventArgs e)
		{
			SelectedPane = NextPane;
		}
		/// <summary>
		/// Cancel leaves DialogResult at Cancel, so the Document getter returns null.
		/// </summary>
		protected void OnCancelButtonClicked(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			Close();
		}
		/// <summary>
		/// With no images the user must confirm, and the default button is the second one, No. Only
		/// with at least one image, or on Yes, is the library location saved and OK set, which lets
		/// Document build the book.
		/// </summary>
		protected void OnOkButtonClicked(object sender, EventArgs e)
		{
			if (Generator.Images.Count > 0 || AlertDialog.Show(Localized.String["ConfirmCreatePhotobookWithoutImages.Message"], Localized.String["ConfirmCreatePhotobookWithoutImages.Title"], MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				Preferences.Current.PhotoLibrary.Location = photoLibrary.Location;
				DialogResult = DialogResult.OK;
				Close();
			}
		}
		/// <summary>
		/// These constants match the literal preference keys used in the constructor and in
		/// Dispose.
		/// </summary>
		private class Keys
		{
			public const string Width = "PhotobookWizardDialog.Width";
			public const string Height = "PhotobookWizardDialog.Height";
			public const string Maximized = "PhotobookWizardDialog.Maximized";
			public const string PhotoSize = "PhotobookWizardDialog.PhotoSize";
		}
	}
}

namespace Fenrinix.Gui.Dialogs.PhotobookWizard
{
	using System.Drawing;
	using System.Windows.Forms;
	using Fenrinix.Core;
	using Fenrinix.Core.Generators;
	using Fenrinix.Core.Validators;
	using Fenrinix.Gui.Dialogs;
	using Fenrinix.Gui.Views;
	using Fenrinix.Gui.Views.Specialized;

	/// <summary>
	/// Lets the user pick the background for the inner pages from the preference backgrounds.
	/// Dragging is disabled.
	/// </summary>
	public class BackgroundPane : PhotobookWizardDialog.Pane
	{
		protected BackgroundDataView view;

		public BackgroundPane(PhotobookWizardDialog owner) : base(owner)
		{
			// Uses the owner's slider data source, whose value the dialog saves as PhotoSize.
			view = new BackgroundDataView(owner.SliderDataSource);
			view.AllowDrag = false;
			view.HasFilterBox = true;
			view.HasVerticalScroller = true;
			view.Dock = DockStyle.Fill;
			view.Location = new Point(0, 0);
			view.Size = new Size(455, 349);
			view.LayoutMode = DataView.LayoutModes.Vertical;
			view.ItemClicked += OnBackgroundViewItemClicked;
			view.Backgrounds = Preferences.Current.Backgrounds;
			// InvalidateValidator reads this instance back through view.Validator and keeps it
			// pointed at the background currently in effect.
			view.Validator = new BackgroundValidator();

			SuspendLayout();
			Controls.Add(view);
			Size = new Size(455, 349);
			Text = Localized.String["PhotobookWizardDialogBackgroundPane.Info"];
			ResumeLayout(false);
		}
		public override Image Image
		{
			get
			{
				return Localized.Image["BackgroundPane.Medium"];
			}
		}
		public override string HelpText
		{
			get
			{
				return Localized.String["PhotobookWizardDialogBackgroundPane.Help"];
			}
		}
		public override string ToolTipText
		{
			get
			{
				return Localized.String["PhotobookWizardDialogBackgroundPane.Hint"];
			}
		}
		/// <summary>
		/// Runs when the pane is added to or removed from the dialog's panel. This refreshes the
		/// validator with a cover background that an earlier step may have changed.
		/// </summary>
		protected override void OnParentChanged(System.EventArgs e)
		{
			InvalidateValidator();
			base.OnParentChanged(e);
		}
		protected void OnBackgroundViewItemClicked(object sender, System.EventArgs e)
		{
			// An index of -1 means nothing is selected, so the click changes nothing.
			if (view.SelectedIndex != -1)
			{
				Background background = view.SelectedBackground;
				// A null selection is replaced by a new default Background before it is compared
				// with the cover.
				if (background == null)
				{
					background = new Background();
				}
				// Choosing the same background as the cover stores null, and InvalidateValidator
				// then falls back to the cover background. For example, if the cover uses
				// background A and A is clicked here, Generator.Background becomes null.
				owner.Generator.Background = !object.Equals(background, owner.Generator.CoverBackground) ? background : null;
				InvalidateValidator();
			}
		}
		protected void InvalidateValidator()
		{
			if (view.Validator is BackgroundValidator validator)
			{
				// The validator receives the background the inner pages will actually use: the
				// chosen one, or the cover background when none is set.
				validator.Background = (owner.Generator.Background != null) ? owner.Generator.Background : owner.Generator.CoverBackground;
			}
		}
	}
}
