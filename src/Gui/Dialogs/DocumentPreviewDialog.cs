/*
 * Shows a document in a maximized form through a DocumentPreview control fed by a
 * DocumentPreviewPaginator. The constructor builds the paginator, chooses how many pages each
 * index step covers from the document's style, docks the preview to fill the form and hooks the
 * close and document-change events. It then calls the title handler once so the caption is correct
 * before any change arrives. Dispose unhooks both handlers and detaches the paginator from the
 * preview.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Paginators;
using Fenrinix.Core.Utils;
using Fenrinix.Gui;
using Fenrinix.Gui.Views.Specialized;

namespace Fenrinix.Gui.Dialogs
{
	public class DocumentPreviewDialog : Form
	{
	    #region Protected Controls
		
		protected DocumentPreview preview;
		
		#endregion // Protected Controls
	
	    #region Constructors and Destructors

        public DocumentPreviewDialog(Document document)
		{
 			DocumentPreviewPaginator paginator = new DocumentPreviewPaginator();
		    paginator.Document = document;
		    
		    // Poster and postcard styles step one page at a time and every other style steps two;
		    // for example PosterCanvas gives 1 and any style not listed gives 2.
		    paginator.PagesPerIndex = (document.Style == DocumentStyle.Poster ||
		                               document.Style == DocumentStyle.PosterPaper ||
		                               document.Style == DocumentStyle.PosterKapa5 ||
		                               document.Style == DocumentStyle.PosterKapa10 ||
		                               document.Style == DocumentStyle.PosterCanvas ||
		                               document.Style == DocumentStyle.Postcard)
		                              ? 1
		                              : 2;
		    
			#region Instances

            this.preview = new DocumentPreview();

		    #endregion // Instances
		    
			#region Layout

            //
            // preview
            //
            this.preview.AllowDrop = false;
            this.preview.AutoScroll = true;
            this.preview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.preview.DoubleBuffer = true;
            this.preview.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.preview.HasZoomBox = false;
            this.preview.UseMnemonic = true;
            this.preview.Location = new System.Drawing.Point(0, 0);
            this.preview.Paginator = paginator;
            this.preview.Size = new System.Drawing.Size(598, 382);
            this.preview.TabIndex = 0;
            this.preview.HasNavigator = true; 
		    this.preview.CloseClicked += new EventHandler(OnCloseButtonClicked);

            this.SuspendLayout();

            this.ClientSize = new System.Drawing.Size(598, 382);
            this.MinimumSize = new System.Drawing.Size(640, 480);
            this.WindowState = FormWindowState.Maximized;
            //
            // DocumentPreviewDialog
            //
            this.Controls.Add(this.preview);
            this.Icon = Preferences.Icon;
            this.Text = "";
    		
            this.ResumeLayout(false);
			this.PerformLayout();
				
			#endregion // Layout
			
			if (paginator != null)
			{
	            this.preview.OptimizeResizing = true;
	            // Keeps the window title in step with later document changes; Dispose removes this
	            // same subscription.
	            paginator.DocumentChanged += new DocumentEventHandler(OnPaginatorDocumentChanged);
		    }
		    
		    // The handler only fires on later changes, so it is called here directly to set the
		    // initial title.
		    OnPaginatorDocumentChanged(paginator.Document, new DocumentEventArgs());
		}	

		protected override void Dispose(bool disposing)
		{
			if (disposing) {
                // The paginator is read before the property is cleared, so its event handler can
                // still be removed below.
                Paginator paginator = this.preview.Paginator;
				this.preview.CloseClicked -= new EventHandler(this.OnCloseButtonClicked);

                if (paginator != null) {
                    this.preview.Paginator = null;
				    this.preview.OptimizeResizing = false;
    			    // Removing with a fresh delegate works because delegates compare equal when
    			    // their target and method match.
    			    paginator.DocumentChanged -= new DocumentEventHandler(OnPaginatorDocumentChanged);
    			}
			}
			
			base.Dispose(disposing);
		}
		
		#endregion //Constructors and Destructors
		
		#region Event Handlers
 
		protected void OnCloseButtonClicked(Object sender, EventArgs e)
		{
		    this.Close();
		}
		
		protected void OnPaginatorDocumentChanged(Document document, DocumentEventArgs e)
		{
		    // A null document gives an empty title; otherwise the localized pattern is filled with
		    // a title built from the document's location and dirty flag.
		    this.Text = (document != null) ? String.Format(Localized.String["DocumentPreviewDialog.Title"], Localized.DocumentTitle(document.Location, document.IsDirty)) : "";
		}
		
		#endregion // Event Handlers
	}
}
