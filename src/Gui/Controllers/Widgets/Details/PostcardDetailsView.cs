/*
 * Shows the postcard paper-format picker as a single property row and keeps it in step with the
 * document's paper in both directions. Document events select the item that matches the paper
 * code. A user choice maps the item back to a Paper and reformats the document, asking first when
 * the document is not blank. The two index switches and the item list must keep the same order.
 * Measurement-unit changes rebuild the list while the selection handler is detached, so the
 * rebuild never triggers a reformat.
 */
using System;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Dialogs;
using Fenrinix.Gui.Views;

namespace Fenrinix.Gui.Controllers.Widgets.Details
{
	public class PostcardDetailsView : DocumentActionsWidget.Details
	{
		/// <summary>
		/// Passes one localized label to the base, so the view has a single property row. The
		/// initial call fills the items and attaches the selection handler. The subscription
		/// rebuilds the items on each later measurement-unit change.
		/// </summary>
		public PostcardDetailsView (DocumentActionsWidget widget) : base (new string[] { Localized.String["PostcardFormat.Info"] }, widget)
		{
			PaperFormatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;

			OnPreferencesMeasurementUnitsChanged (Preferences.Current);
			Preferences.Current.MeasurementUnitsChanged += new PreferencesEventHandler (this.OnPreferencesMeasurementUnitsChanged);
		}

		/// <summary>
		/// Item order is K1, K2, K6, K3, K4, K5 folded, then K7 to K12 flat. Both index switches
		/// below depend on it, so index 2 is K6, not K3.
		/// </summary>
		public ComboBox PaperFormatComboBox
		{
			get
			{
				// The first and only property row of this view.
				return this[0];
			}
		}

		public override void OnDocumentChanged (Document document, DocumentEventArgs e)
		{
			// Acts only when the event reports paper or page changes. Setting SelectedIndex raises
			// SelectedValueChanged, but the paper then already matches, so no reformat follows.
			if (document != null && (e.PaperDidChange || e.PagesDidChange))
			{
                // Maps the paper code to its list position, e.g. "K6" gives index 2 and "K3" gives
                // index 3, because K6 sits third among the folded items.
                switch (document.Paper.Code)
                {
                    case "K12":
                        PaperFormatComboBox.SelectedIndex = 11;
                        break;
                    case "K11":
                        PaperFormatComboBox.SelectedIndex = 10;
                        break;
                    case "K10":
                        PaperFormatComboBox.SelectedIndex = 9;
                        break;
                    case "K9":
                        PaperFormatComboBox.SelectedIndex = 8;
                        break;
                    case "K8":
                        PaperFormatComboBox.SelectedIndex = 7;
                        break;
                    case "K7":
                        PaperFormatComboBox.SelectedIndex = 6;
                        break;
                    case "K6":
                        PaperFormatComboBox.SelectedIndex = 2;
                        break;
                    case "K5":
                        PaperFormatComboBox.SelectedIndex = 5;
                        break;
                    case "K4":
                        PaperFormatComboBox.SelectedIndex = 4;
                        break;
                    case "K3":
                        PaperFormatComboBox.SelectedIndex = 3;
                        break;
                    case "K2":
                        PaperFormatComboBox.SelectedIndex = 1;
                        break;
                    // Any code not listed, including "K1", selects the first item.
                    default:
                        PaperFormatComboBox.SelectedIndex = 0;
                        break;
                }
            }
		}

		protected void OnPaperFormatComboBoxSelectedValueChanged (object sender, EventArgs e)
		{
			try
			{
				// The document comes from the paginator reached through the owning widget, so a
				// view with no loaded document does nothing.
				Document document = widget.Controller.Paginator.Document;
				if (document != null)
				{
                    Paper targetPaper;
					// Inverse of the switch in OnDocumentChanged. An index of -1, or any unlisted
					// index, falls to the default and yields Paper.K1.
					switch (PaperFormatComboBox.SelectedIndex)
					{
						case 11:
							targetPaper = Paper.K12;
							break;
						case 10:
							targetPaper = Paper.K11;
							break;
						case 9:
							targetPaper = Paper.K10;
							break;
						case 8:
							targetPaper = Paper.K9;
							break;
						case 7:
							targetPaper = Paper.K8;
							break;
						case 6:
							targetPaper = Paper.K7;
							break;
						case 5:
							targetPaper = Paper.K5;
							break;
						case 4:
							targetPaper = Paper.K4;
							break;
						case 3:
							targetPaper = Paper.K3;
							break;
						case 2:
							targetPaper = Paper.K6;
							break;
						case 1:
							targetPaper = Paper.K2;
							break;
						default:
							targetPaper = Paper.K1;
							break;
					}

					// An unchanged paper ends here, which stops the re-selection made by
					// OnDocumentChanged from reformatting again.
					if (!document.Paper.Equals(targetPaper))
					{
						// A blank document is reformatted with this style and no prompt.
						DocumentReformatStyle style = DocumentReformatStyle.DeleteOutOfBounds;
						if (!document.IsBlank)
						{
							// Yes scales the content to the new paper. No drops content that falls
							// outside it. Cancel or closing the dialog leaves the document as it
							// is.
							switch (AlertDialog.Show(Localized.String["ConfirmPageFormatDialog.Message"], Localized.String["ConfirmPageFormatDialog.Title"], MessageBoxButtons.YesNoCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1))
							{
								case DialogResult.Yes:
									style = DocumentReformatStyle.SizeToFit;
									break;
								case DialogResult.No:
									style = DocumentReformatStyle.DeleteOutOfBounds;
									break;
								default:
									// Resets the combo box to the document's current paper by
									// faking a paper-change event, then returns before any
									// reformat.
									OnDocumentChanged (document, new DocumentEventArgs (Document.DirtyFlags.Paper, null));
									return;
							}
						}
						// The transform runs inside BeginUpdate and EndUpdate.
						document.BeginUpdate();
						document.TransformDoc(style, targetPaper);
						document.EndUpdate();
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception from lookup, dialog or transform is logged at info level and not
				// rethrown, so the event handler returns normally.
				Log.Info(ex);
			}
		}

		protected void OnPreferencesMeasurementUnitsChanged (Preferences preferences)
		{
			// On the first call from the constructor the list is still empty, so this is -1 and
			// restoring it selects nothing.
			int index = PaperFormatComboBox.SelectedIndex;
			// Detaching first keeps Clear, the refill and the index restore from reaching the
			// reformat handler. On the first call nothing is attached yet, and removing an absent
			// delegate does nothing.
			PaperFormatComboBox.SelectedValueChanged -= new EventHandler (OnPaperFormatComboBoxSelectedValueChanged);
			PaperFormatComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			// Clearing also drops the selection, which is why the index was saved above.
			PaperFormatComboBox.Items.Clear ();

            // The six folded formats carry the localized "folded" suffix after the paper name.
            PaperFormatComboBox.Items.Add(string.Format(
                "{0} {1}",
                Localized.Paper(Paper.K1),
                Localized.String["folded.Info"]
            ));
            PaperFormatComboBox.Items.Add(string.Format(
                "{0} {1}",
                Localized.Paper(Paper.K2),
                Localized.String["folded.Info"]
            ));
            PaperFormatComboBox.Items.Add(string.Format(
                "{0} {1}",
                Localized.Paper(Paper.K6),
                Localized.String["folded.Info"]
            ));
            PaperFormatComboBox.Items.Add(string.Format(
                "{0} {1}",
                Localized.Paper(Paper.K3),
                Localized.String["folded.Info"]
            ));
            PaperFormatComboBox.Items.Add(string.Format(
                "{0} {1}",
                Localized.Paper(Paper.K4),
                Localized.String["folded.Info"]
            ));
            PaperFormatComboBox.Items.Add(string.Format(
                "{0} {1}",
                Localized.Paper(Paper.K5),
                Localized.String["folded.Info"]
            ));
            // The flat formats K7 to K12 show the paper name alone.
            PaperFormatComboBox.Items.Add(Localized.Paper(Paper.K7));
            PaperFormatComboBox.Items.Add(Localized.Paper(Paper.K8));
            PaperFormatComboBox.Items.Add(Localized.Paper(Paper.K9));
            PaperFormatComboBox.Items.Add(Localized.Paper(Paper.K10));
            PaperFormatComboBox.Items.Add(Localized.Paper(Paper.K11));
            PaperFormatComboBox.Items.Add(Localized.Paper(Paper.K12));
			// Reapplies the saved position to the rebuilt list, which has the same order as
			// before.
			PaperFormatComboBox.SelectedIndex = index;
			// Reattached after every rebuild, so exactly one subscription remains.
			PaperFormatComboBox.SelectedValueChanged += new EventHandler (OnPaperFormatComboBoxSelectedValueChanged);
		}
	}
}
