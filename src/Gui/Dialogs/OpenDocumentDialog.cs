/*
 * Opens a document file, either from a given path or from a file picked in an OpenFileDialog,
 * while a progress dialog is shown. Run creates a ProgressDialog whose handler OnProgress loads
 * the file through Document.FromFile and Open. Open reports progress through OnProgressed, which
 * updates the same progress dialog. The loaded document ends up in the document field and the
 * Document property, a successful load adds the path to the recent list, and a failed one shows an
 * error alert.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Dialogs
{
    /*
	====================================================
	OpenDocumentDialog
	====================================================
    */
    public class OpenDocumentDialog
    {
        /// <summary>
        /// Set only while Run is loading; OnProgressed writes to it and needs it to be non-null at
        /// that time.
        /// </summary>
        private ProgressDialog progressDialog;
        private Document document;

        /*
        ====================================================
	    OpenDocumentDialog()
	    ====================================================
        */
        public OpenDocumentDialog()
        {
            this.progressDialog = null;
            this.document = null;
        }

        /*
	    ====================================================
	    Document
	    ====================================================
	    */
        public Document Document
        {
            get { return this.document; }
        }

        /*
	    ====================================================
	    Run()
	    ====================================================
	    */
        public bool Run(string location)
        {
            if (File.Exists(location))
            {
                // A path equal to that of the document already held is not reopened and Run
                // returns false; ShowDialog(document) stores the caller's document here first, so
                // picking that same file also returns false.
                if (this.document == null || !string.Equals(this.document.Location, location))
                {
                    this.document = null;
                    this.progressDialog = ProgressDialog.Create(
                        new ProgressHandler(this.OnProgress)
                    );
                    this.progressDialog.InfoImage = Localized.Image["Open.Medium"];
                    // Shows 0% before loading starts: a length of 0 makes the decimal division in
                    // OnProgressed throw, which is caught and leaves the percentage at 0.
                    this.OnProgressed(null, 0L, 0L);
                    // The path is given to the progress dialog and read back in OnProgress as
                    // contextInfo; afterwards document is non-null only if loading succeeded.
                    this.progressDialog.Run(location);
                    this.progressDialog = null;
                    if (this.document != null)
                    {
                        Preferences.Current.AddToRecents(location);
                        return true;
                    }
                    AlertDialog.Show(
                        string.Format(Localized.String["OpenDocumentFailedDialog.Message"], location),
                        Localized.String["OpenDocumentFailedDialog.Title"],
                        MessageBoxButtons.OK, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1
                    );
                }
            }
            return false;
        }

        /*
	    ====================================================
	    ShowDialog()
	    ====================================================
	    */
        public bool ShowDialog()
        {
            return this.ShowDialog(null);
        }
        public bool ShowDialog(Document document)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            // The picker starts in the folder of the given document, but only when that document
            // exists.
            if (document != null && document.Exists)
                dialog.InitialDirectory = Path.GetDirectoryName(document.Location);
            dialog.AddExtension = true;
            dialog.DefaultExt = "ord";
            dialog.Filter = string.Format("{0} (*.ord)|*.ord", Localized.String["DocumentFormatNames.Info"]);
            dialog.Multiselect = false;
            this.document = document;
            // The && skips Run entirely when the file dialog is cancelled.
            return (dialog.ShowDialog() == DialogResult.OK) && this.Run(dialog.FileName);
        }

        /*
	    ====================================================
	    OnProgress()
	    ====================================================
	    */
        protected void OnProgress(ProgressDialog dialog, object contextInfo)
        {
            // Anything other than a non-empty string leaves document null, which Run reports as a
            // failed open.
            string location = contextInfo as string;
            if (!string.IsNullOrEmpty(location))
            {
                this.document = Document.FromFile(location);
                if (this.document != null)
                {
                    if (this.document.Open(null, new DocumentIOEventHandler(this.OnProgressed)))
                        PreloadDialog.OnProgress(dialog, Preferences.Properties.Editor);
                    else
                    {
                        // A failed Open disposes the partly built document and clears the field so
                        // that Run sees null and shows the failure alert.
                        this.document.Dispose();
                        this.document = null;
                    }
                }
            }
        }
        protected void OnProgressed(Document document, long index, long length)
        {
            int percentage = 0;
            try
            {
                // Worked example: index 512 of length 2048 gives 512 / 2048 × 100 = 25; any
                // exception, such as a length of 0, leaves 0.
                percentage = (int)Math.Floor(index / (decimal)length * 100);
            }
            catch (Exception)
            {
            }
            this.progressDialog.InfoText = Localized.String["DocumentOpening.Info"] + string.Format(" ({0}%)", percentage);
            this.progressDialog.InfoStatus = percentage;
        }
    }
}
