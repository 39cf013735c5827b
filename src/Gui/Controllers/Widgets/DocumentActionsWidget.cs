/*
 * Builds the document side panel: a page list bound to the controller's paginator, a footer with
 * the unit price, a cancel button and an add-to-cart button, and one style-specific details view
 * docked above. On each document change, the style picks a details view. That view is created on
 * first use, kept in a field and swapped in as the single child named "Details". The change is
 * then forwarded to it. The unit price is recomputed from the document and the current web
 * products whenever paper, pages or cover change, or the product list changes. Add-to-cart
 * validates, optionally saves, drops the document into the order and switches to the order
 * controller. The nested Details base gives each details view a back-reference to this widget.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Fenrinix.Core;
using Fenrinix.Gui.Dialogs;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Views.Specialized;
using Order = Fenrinix.Order;

namespace Fenrinix.Gui.Controllers.Widgets
{
	using DetailViews = Fenrinix.Gui.Controllers.Widgets.Details;

	public class DocumentActionsWidget : DocumentWidget
	{
		/// <summary>
		/// Details views are created lazily in OnDocumentChanged and reused afterwards. They stay
		/// null until their document style first appears.
		/// </summary>
		protected DetailViews.PhotobookDetailsView photobookDetails;
		protected DetailViews.PhotocalendarDetailsView photocalendarDetails;
		protected DetailViews.PostcardDetailsView postcardDetails;
		protected DetailViews.PosterDetailsView posterDetails;
		protected PageDataView pageView;
		protected Label priceTextBox;
		/// <summary>
		/// Each flag is set once in OnResumeRedraw when its view first gets an initial update, so
		/// that update is not repeated.
		/// </summary>
		protected bool photobookLoaded;
		protected bool photocalendarLoaded;
		protected bool posterLoaded;
		protected bool postcardLoaded;

		public DocumentActionsWidget (DocumentController controller) : base (controller)
		{
			photobookLoaded = false;
			photocalendarLoaded = false;
			posterLoaded = false;
			postcardLoaded = false;
			photobookDetails = null;
			photocalendarDetails = null;
			posterDetails = null;
			postcardDetails = null;

			HeaderView pageHeader = new HeaderView();
			pageHeader.Dock = DockStyle.Top;
			pageHeader.Location = new Point(0, 0);
			pageHeader.Size = new Size(150, 20);
			pageHeader.TabIndex = 0;
			pageHeader.Text = Localized.String["Pages.Info"];

			pageView = new PageDataView();
			pageView.AlternateRowBackgrounds = true;
			pageView.ContextMenuProvider = new DataViewContextMenuHandler (this.ContextMenuProvider);
			pageView.AutoRowHeight = true;
			pageView.Dock = DockStyle.Fill;
			pageView.Location = new Point(0, 20);
			pageView.Size = new Size (150, 43);
			pageView.Paginator = controller.Paginator;
			pageView.TabIndex = 1;

			// pageView is added before its header, which places it at index 0. WinForms docks the
			// lowest index last, so the top header is placed first and the list fills the rest.
			Panel pagePanel = new Panel ();
			pagePanel.SuspendLayout ();
			pagePanel.AutoScroll = false;
			pagePanel.Dock = DockStyle.Fill;
			pagePanel.Controls.Add (pageView);
			pagePanel.Controls.Add (pageHeader);
			pagePanel.Location = new Point (0, 136);
			pagePanel.Size = new Size(150, 63);
			pagePanel.TabIndex = 1;
			pagePanel.ResumeLayout (false);

			HeaderView priceHeader = new HeaderView ();
			priceHeader.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			priceHeader.Location = new Point (0, 0);
			priceHeader.Size = new Size (150, 20);
			priceHeader.TabIndex = 0;
			priceHeader.Text = Localized.String["UnitCost.Info"];

			Button cancelButton = new Button();
			cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			cancelButton.Location = new Point(3, 114);
			cancelButton.Size = new Size(69, 23);
			cancelButton.TabIndex = 1;
			cancelButton.Text = Localized.String["Cancel.Action"];
			cancelButton.Click += new EventHandler(this.OnCancelButtonClicked);
			MainWindow.SetToolTip (cancelButton, Localized.String["CloseProject.Hint"]);

			priceTextBox = new Label ();
			priceTextBox.Enabled = false;
			priceTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			priceTextBox.Location = new Point (0, 0);
			priceTextBox.Size = new Size (150, 44);
			priceTextBox.TabIndex = 0;
			priceTextBox.Text = "";
			priceTextBox.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// Filled later by OnDocumentChanged and OnProductsChanged; it stays empty until a
			// change with paper, pages or cover flags, or a products change.
			priceTextBox.Font = new Font (priceTextBox.Font.SystemFontName, 14.0F, FontStyle.Bold);

			Button okButton = new ButtonView();
			okButton.Anchor = AnchorStyles.None;
			okButton.Location = new Point(10, 0);
			okButton.Size = new Size(130, 35);
			okButton.TabIndex = 2;
			okButton.BackgroundImage = Fenrinix.Localized.Image["Button.Medium"];
			okButton.Text = Localized.String["AddToCart.Action"];
			okButton.Font = new System.Drawing.Font (okButton.Font.FontFamily, Preferences.ImportantSize, System.Drawing.FontStyle.Bold);
			okButton.ForeColor = Preferences.ImportantColor;
			okButton.Click += new EventHandler (this.OnOkButtonClicked);

			Panel summaryPanel1 = new Panel ();
			summaryPanel1.SuspendLayout ();
			summaryPanel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			summaryPanel1.Location = new Point (0, 44);
			summaryPanel1.Size = new Size (150, 45);
			summaryPanel1.Controls.Add (okButton);
			summaryPanel1.ResumeLayout (false);

			Panel summaryPanel = new Panel ();
			summaryPanel.SuspendLayout ();
			summaryPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			summaryPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
			summaryPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			summaryPanel.Controls.Add (priceTextBox);
			summaryPanel.Controls.Add (summaryPanel1);
			summaryPanel.Location = new System.Drawing.Point(0, 20);
			summaryPanel.Size = new System.Drawing.Size(150, 89);
			summaryPanel.TabIndex = 3;
			summaryPanel.ResumeLayout (false);

			Panel footerPanel = new Panel ();
			footerPanel.SuspendLayout ();
			footerPanel.Dock = DockStyle.Bottom;
			footerPanel.Controls.Add (priceHeader);
			footerPanel.Controls.Add (cancelButton);
			footerPanel.Controls.Add (summaryPanel);
			footerPanel.Location = new System.Drawing.Point(0, 135);
			footerPanel.Size = new System.Drawing.Size(150, 140);
			footerPanel.TabIndex = 2;
			footerPanel.ResumeLayout (false);

			SuspendLayout ();

			// pagePanel fills, footerPanel docks bottom. A details view added later by
			// InvalidateDetails lands at a higher index and is docked at the top before the fill
			// panel takes the remaining space.
			Controls.Add (pagePanel);
			Controls.Add (footerPanel);

			Size = new System.Drawing.Size(150, 235);
			Text = Localized.String["DocumentProperties.Info"];

			ResumeLayout (false);

			// Recomputes the displayed price whenever the web product list changes.
			Preferences.Current.ProductsChanged += new PreferencesEventHandler (this.OnProductsChanged);
		}

		/// <summary>
		/// Each details view that already exists gets one update with default event arguments, on
		/// the first redraw resume after its creation.
		/// </summary>
		public override void OnResumeRedraw (MainWindow window)
		{
			if (!photobookLoaded && photobookDetails != null)
			{
				photobookLoaded = true;
				photobookDetails.OnDocumentChanged (Controller.Document, new DocumentEventArgs());
			}
			if (!photocalendarLoaded && photocalendarDetails != null)
			{
				photocalendarLoaded = true;
				photocalendarDetails.OnDocumentChanged (Controller.Document, new DocumentEventArgs());
			}
			if (!posterLoaded && posterDetails != null)
			{
				posterLoaded = true;
				posterDetails.OnDocumentChanged (Controller.Document, new DocumentEventArgs());
			}
			if (!postcardLoaded && postcardDetails != null)
			{
				postcardLoaded = true;
				postcardDetails.OnDocumentChanged(Controller.Document, new DocumentEventArgs());
			}
		}

		/// <summary>
		/// Swaps in the details view for the document's style and forwards the event to it.
		/// </summary>
		public override void OnDocumentChanged (Document document, DocumentEventArgs e)
		{
			if (document != null)
			{
				// A style missing from this switch leaves the current details view in place.
				switch (document.Style)
				{
				case DocumentStyle.Photobook:
					if (photobookDetails == null)
					{
						photobookDetails = new DetailViews.PhotobookDetailsView (this);
					}
					InvalidateDetails (photobookDetails);
					photobookDetails.OnDocumentChanged (document, e);
					break;

				case DocumentStyle.Photocalendar:
					if (photocalendarDetails == null)
					{
						photocalendarDetails = new DetailViews.PhotocalendarDetailsView (this);
					}
					InvalidateDetails (photocalendarDetails);
					photocalendarDetails.OnDocumentChanged (document, e);
					break;

				case DocumentStyle.Poster:
					if (posterDetails == null)
					{
						posterDetails = new DetailViews.PosterDetailsView (this);
					}
					InvalidateDetails (posterDetails);
					posterDetails.OnDocumentChanged (document, e);
					break;
				
				// These poster variants have no details view, so any shown one is removed.
				case DocumentStyle.PosterPaper:
				case DocumentStyle.PosterKapa5:
				case DocumentStyle.PosterKapa10:
				case DocumentStyle.PosterCanvas:
					InvalidateDetails(null);
					break;

				case DocumentStyle.Postcard:
					if (postcardDetails == null) {
						postcardDetails = new DetailViews.PostcardDetailsView(this);
					}
					InvalidateDetails(postcardDetails);
					postcardDetails.OnDocumentChanged(document, e);
					break;
				}

				// The price depends on paper, pages and cover, so other changes skip the
				// recalculation.
				if (e.PaperDidChange || e.PagesDidChange || e.CoverDidChange)
				{
					Fenrinix.Core.Net.WebProducts products = Preferences.Current.Products;
					priceTextBox.Text = Localized.FractionToMoney (new Order.DataItem (document).GetUnitPrice (products), products.Currency);
				}
			}

			// Runs even with a null document, so the page list always follows the paginator's
			// selection.
			pageView.SelectedIndex = Controller.Paginator.SelectedIndex;
		}

		/// <summary>
		/// Uses the products passed with the event rather than reading Preferences.Current again.
		/// </summary>
		protected void OnProductsChanged (Preferences preferences)
		{
			Document document = Controller.Document;
			if (document != null)
			{
				Fenrinix.Core.Net.WebProducts products = preferences.Products;
				priceTextBox.Text = Localized.FractionToMoney (new Order.DataItem (document).GetUnitPrice (products), products.Currency);
			}
		}

		/// <summary>
		/// When the widget is placed into a parent, it does a full refresh for the current document
		/// before the base handler runs.
		/// </summary>
		protected override void OnParentChanged (EventArgs e)
		{
			if (Parent != null)
			{
				Document document = Controller.Document;
				if (document != null)
				{
					OnDocumentChanged (document, new DocumentEventArgs ());
				}
			}
			base.OnParentChanged (e);
		}

		/// <summary>
		/// The document is cleared only if the controller agrees to deactivate.
		/// </summary>
		protected void OnCancelButtonClicked (object sender, EventArgs e)
		{
			if (Controller.Deactivate ())
			{
				Controller.Document = null;
			}
		}

		/// <summary>
		/// Flow: validate and confirm, save if needed, then drop the document into the order and
		/// hand over to the order controller.
		/// </summary>
		protected void OnOkButtonClicked (object sender, EventArgs e)
		{
			Document document = Controller.Document;
			// The preload dialog is shown even when no document is loaded.
			PreloadDialog.Show (Preferences.Properties.ShoppingCart);
			if (document != null)
			{
				Order order = Preferences.Current.Order;
				DocumentValidationResult result = document.ValidationResult;
				if (result != DocumentValidationResult.OK)
				{
					// Deletion is offered only for non-calendar documents with at least 12 pages
					// and more than one empty page. For example, 14 pages with 3 empty ones get
					// the offer, while 10 pages never do.
					if ((result & DocumentValidationResult.BlankPages) != 0 &&
						document.Style != DocumentStyle.Photocalendar &&
						document.Pages.EmptyCount > 1 &&
						document.Pages.Count >= 12 &&
                        AlertDialog.Show(Localized.String["ConfirmDeleteEmptyPagesDialog.Message"], Localized.String["ConfirmDeleteEmptyPagesDialog.Title"], MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
						Controller.DocumentEditorWidget.View.DeleteEmptyPages (false);
					}
					// Shown for any non-OK result, using the result read before any deletion.
					// Cancel is the default button, and choosing it stops the add.
					if (AlertDialog.Show (
                            string.Format(Localized.String["ConfirmAddToCartIgnoringWarningsDialog.Message"], Localized.DocumentWarnings(result)),
                            Localized.String["ConfirmAddToCartIgnoringWarningsDialog.Title"],
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
                    {
						return;
					}
				}
				// Only a document that has a location and unsaved changes is saved. A failed save
				// reports the location and stops the add.
				if (!string.IsNullOrEmpty (document.Location) && document.IsDirty)
				{
					if (!new SaveDocumentDialog (document).Run())
					{
                        AlertDialog.Show(
                            string.Format(Localized.String["SaveDocumentFailedDialog.Message"], document.Location),
                            Localized.String["SaveDocumentFailedDialog.Title"],
                            MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1
                        );
                        return;
					}
					// After a successful save the undo history is dropped.
					document.ClearUndo();
				}
				// A document that does not yet exist is added only if the user confirms closing
				// it.
				if (document.Exists || Controller.Deactivate(
                    Localized.String["ConfirmDocumentCloseBeforeAddingToCartDialog.Title"],
                    Localized.String["ConfirmDocumentCloseBeforeAddingToCartDialog.Message"],
                    MessageBoxButtons.OKCancel, false))
                {
					MainWindow window = Controller.Window;
					// The document goes into the order before the controller lookup, so it is
					// added even when no OrderController is present.
					order.Drop (document);
					MainWindow.Controller controller;
					if ((controller = window.GetController (typeof (OrderController))) != null)
					{
						window.SelectedController = controller;
						if (Controller.Deactivate())
						{
							Controller.Document = null;
						}
					}
				}
			}
		}

		protected void OnPageViewSelectedIndexChanged (object sender, EventArgs e)
		{
			Controller.Paginator.SelectedIndex = pageView.SelectedIndex;
		}

		/// <summary>
		/// Returns null, which means no menu, unless every condition below holds.
		/// </summary>
		protected ContextMenuStrip ContextMenuProvider (DataViewSelection selection)
		{
			ContextMenuStrip menu = null;
			Document document = Controller.Document;
			if (document != null)
			{
				// Only normal photobook pages get sheet actions, and only while two more pages
				// still fit under 310. For example, 308 pages shows the menu and 309 does not.
				if (document.Style == DocumentStyle.Photobook && pageView.GetPageAtPoint (selection.Location) is Page page && page.Style == PageStyle.Normal
                    && document.Pages.Count + 2 <= 310)
                {
					menu = new ContextMenuStrip();
					menu.Tag = page;
                    menu.Items.Add(Localized.String["PageViewInsertSheet.Action"], null, new EventHandler(this.OnAddSheetClicked));
                    // Removing a sheet is offered only from 12 pages upward.
                    if (document.Pages.Count >= 12)
                    {
                        menu.Items.Add(Localized.String["PageViewRemoveSheet.Action"], null, new EventHandler(this.OnRemoveSheetClicked));
                    }
                }
            }
			return menu;
		}

		/// <summary>
		/// The target page comes from the menu's Tag, set in ContextMenuProvider, reached through
		/// the clicked item's owner.
		/// </summary>
		protected void OnAddSheetClicked (object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			if (item != null)
			{
				ContextMenuStrip menu = item.Owner as ContextMenuStrip;
				Page page = menu != null ? menu.Tag as Page : null;
				if (page != null)
				{
					page.InsertSheet();
				}
			}
		}

		protected void OnRemoveSheetClicked (object sender, EventArgs e)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			if (item != null)
			{
				ContextMenuStrip menu = item.Owner as ContextMenuStrip;
				Page page = menu != null ? menu.Tag as Page : null;
				if (page != null)
				{
					page.RemoveSheet();
				}
			}
		}

		/// <summary>
		/// The details slot is found through the control named "Details". A null argument clears
		/// the slot.
		/// </summary>
		private void InvalidateDetails (Details details)
		{
			if (details == null)
			{
				if (Controls["Details"] != null)
				{
					SuspendLayout ();
					Controls.RemoveByKey ("Details");
					ResumeLayout (true);
				}
			}
			else if (!Controls.Contains (details))
			{
				// A view already in Controls is left alone. Otherwise it is named and docked, and
				// it replaces whatever view held the slot. The replaced view is not disposed and
				// stays in its field for reuse.
				SuspendLayout ();
				details.Name = "Details";
				details.Dock = DockStyle.Top;
				if (Controls["Details"] != null)
				{
					Controls.RemoveByKey("Details");
				}
				Controls.Add (details);
				ResumeLayout (true);
			}
		}

		/// <summary>
		/// Base for style-specific detail panels. The widget reference gives subclasses the
		/// controller, the paginator and the page list.
		/// </summary>
		public abstract class Details : PropertyView
		{
			protected DocumentActionsWidget widget;

			public Details (string[] properties, DocumentActionsWidget widget) : base (properties)
			{
				this.widget = widget;
			}

			/// <summary>
			/// Default does nothing. Subclasses react to paper, page or style changes here.
			/// </summary>
			public virtual void OnDocumentChanged (Document document, DocumentEventArgs e)
			{
			}

			protected void FocusDocument ()
			{
				widget.Controller.DocumentEditorWidget.View.Focus();
			}

			/// <summary>
			/// Works because a nested class can read the outer widget's protected page list.
			/// </summary>
			protected void FocusPages ()
			{
				widget.pageView.Focus();
			}
		}
	}
}
