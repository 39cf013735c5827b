/*
 * Saves a Document to a user-chosen .ord file while showing a progress dialog. ShowDialog asks for
 * a path, assigns it to the document and calls Run. Run creates the progress dialog, whose
 * OnProgress callback writes the file and records success in the shared status field. The write
 * reports progress through OnProgressed, which updates the dialog's text and bar. On success the
 * document is synchronized and the path added to recents; on failure the old location is restored
 * and an alert shown.
 */
using Fenrinix.Core;

using System.IO;
using System.Windows.Forms;

using InvalidOperationException = System.InvalidOperationException;
using Math = System.Math;
using Exception = System.Exception;

namespace Fenrinix.Gui.Dialogs
{
  public class SaveDocumentDialog
  {
    // Properties
    public readonly Document Document;
    private ProgressDialog progressDialog;
    private bool status;

    // Constructor
    public SaveDocumentDialog(
      Document document)
    {
      this.Document =   document;
      this.progressDialog = null;
      this.status = false;
    }

    // Methods
    public bool Run()
    {
      this.progressDialog = ProgressDialog.Create(
        new ProgressHandler(this.OnProgress));
      this.progressDialog.InfoImage = Localized.Image["Save.Medium"];
      // The progress dialog must exist before this call, because OnProgressed writes to it; the 0
      // of 0 here divides by zero and shows 0%.
      this.OnProgressed(this.Document, 0, 0);
      this.progressDialog.Run();
      // Run reads the status set by OnProgress only after the progress dialog returns.
      this.progressDialog = null;
      if(this.status)
      {
        this.Document.Synchronize();
        return true;
      }
      return false;
    }

    public bool ShowDialog()
    {
      SaveFileDialog saveFileDialog = new SaveFileDialog();
      string location = this.Document.Location;
      if(!string.IsNullOrEmpty(location))
      {
        saveFileDialog.InitialDirectory = Path.GetDirectoryName(location);
        saveFileDialog.FileName = Path.GetFileName(location);
      }
      else
        saveFileDialog.FileName = Localized.String["UntitledDocument.Info"];
      saveFileDialog.OverwritePrompt = true;
      saveFileDialog.AddExtension = true;
      saveFileDialog.DefaultExt = "ord";
      saveFileDialog.Filter = Localized.String["DocumentFormatNames.Info"]+
        " (*.ord)|*.ord";
      // Cleared so that a cancelled file dialog cannot report an earlier save's result.
      this.status = false;
      if(saveFileDialog.ShowDialog() == DialogResult.OK)
      {
        // The previous location is kept so it can be put back if the save fails.
        string _location = this.Document.Location;
        this.Document.Location = saveFileDialog.FileName;
        if(this.Run())
        {
           Preferences.Current.AddToRecents(this.Document.Location);
          return true;
        }
        this.Document.Location = _location;
        AlertDialog.Show(
        /* Message */  string.Format(Localized.String["SaveDocumentFailedDialog.Message"],saveFileDialog.FileName),
        /* Title   */  Localized.String["SaveDocumentFailedDialog.Title"],
        /* Buttons */  MessageBoxButtons.OK,
        /* Icon    */  MessageBoxIcon.Hand,
        /* Default */  MessageBoxDefaultButton.Button1);
      }
      return false;
    }

    // Event Handlers
    protected void OnProgress(
      ProgressDialog dialog,
      object contextInfo)
    {
      // The document is written with its own compression setting, and progress is reported through
      // OnProgressed as it goes.
      if(this.Document.ToFile(
        this.Document.Compression,
        new DocumentIOEventHandler(this.OnProgressed)))
      {
        this.status = true;
        return;
      }
      this.status = false;
    }

    protected void OnProgressed(
      Document document,
      long index,
      long length)
    {
      int progress = 0;
      try
      {
        // Decimal division keeps large byte counts exact; for example, 512 of 2048 gives 25. A
        // zero length throws and is swallowed, leaving progress at 0.
        progress = (int)Math.Floor((double)(index/((decimal)length)*100));
      }
      catch(Exception)
      {}
      this.progressDialog.InfoText = 
        Localized.String["DocumentSaving.Info"] + 
        string.Format(" ({0}%)", progress);
      this.progressDialog.InfoStatus = progress;
    }
  }
}
