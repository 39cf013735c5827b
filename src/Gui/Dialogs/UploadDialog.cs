/*
 * Runs an FTP upload of a locally stored file and shows its progress, with pause, resume and
 * cancel. When the dialog is first shown, a nested State object starts a BackgroundWorker. The
 * worker uploads the file to a first remote path, renames it to a second path, then calls the web
 * service's DeleteUpload, retrying that call if it throws. The worker and the FTP progress
 * callback read the dialog's paused flag and its DialogResult-based cancel flag. Progress
 * callbacks are re-posted to the UI thread and refresh the labels at most once per second. When
 * the worker ends, the dialog either marks itself complete or sets a Cancel result.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;

using Fenrinix.Core.Net;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Dialogs
{
	public class UploadDialog: Form
	{
		/// <summary>
		/// Owns the background upload for one dialog and the progress bookkeeping that the
		/// UI-thread callback needs between refreshes.
		/// </summary>
		protected class State
		{
			public readonly UploadDialog Dialog;
			public readonly WebService WebService;

			/// <summary>
			/// Time of the last UI refresh; the transfer rate is averaged over the span since then.
			/// </summary>
			protected DateTime lastTime;
			/// <summary>
			/// Step counter: 0 uploads, 1 renames, and 2 to 8 counts DeleteUpload attempts after
			/// the rename; 8 ends the attempts.
			/// </summary>
			protected int state;
			/// <summary>
			/// Byte offset at the last UI refresh, subtracted from the new offset to get the bytes
			/// sent in the interval.
			/// </summary>
			protected long offset;


			public State(UploadDialog dialog)
			{
				offset = 0;
				state = 0;
				WebService = Preferences.Current.WebService;
				lastTime = DateTime.UtcNow;
				Dialog = dialog;
			}

			public void Run()
			{
				BackgroundWorker worker = new BackgroundWorker();
				// The marquee style stays until the first throttled progress update switches the
				// bar to blocks.
				Dialog.progressBar.Style = ProgressBarStyle.Marquee;

				worker.DoWork += new DoWorkEventHandler(OnDoWork);
				worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnRunWorkerCompleted);
				worker.RunWorkerAsync();
			}

			/// <summary>
			/// Called by FtpClient on the worker thread with the bytes sent so far and the total
			/// length. It returns false while the dialog is cancelled or paused.
			/// </summary>
			protected bool OnFtpClientProgress(long offset, long length)
			{
				try
				{
					if(Dialog.InvokeRequired) {
						// BeginInvoke re-posts the same call to the UI thread without waiting, so
						// the worker keeps going. The return value of the posted call is
						// discarded; the flag check at the end still runs here on the worker
						// thread.
						Dialog.BeginInvoke(new MethodInvoker(delegate { OnFtpClientProgress(offset, length); }));
						Thread.Sleep(0);
					}
					else
					{
						TimeSpan time = DateTime.UtcNow - lastTime;

						// Refreshes the labels at most once per second. lastTime and offset change
						// only inside this block, so skipped calls add to the next interval.
						if(time.TotalMilliseconds > 1000)
						{
							int i0 = 0;
							int i1 = 0;

							try
							{
								long l0 = offset - this.offset;

								if(l0 > 0)
								{
									// Bytes per second over the interval; for example, 524288
									// bytes over 2 s gives 262144.
									decimal d = (new decimal(l0) / new decimal(time.TotalSeconds));

									i0 = (int)Math.Round((double)d);

									l0 = Dialog.FileLength - offset;

									if(l0 >= 0) {
										// Remaining bytes divided by the rate gives seconds, which
										// are turned into ticks. For example, 1048576 bytes left
										// at 262144 B/s gives 4 s, or 40,000,000 ticks.
										time = new TimeSpan((long)(new decimal(l0) / d * new decimal(TimeSpan.TicksPerSecond)));
										Dialog.timeLeftTextBox.Text = Localized.TimePeriod(time);
									}
								}
								else i0 = 0;
							}
							catch(Exception e0) {
								Log.Info(e0);
							}
							try
							{
								// Scaling by 99 and flooring keeps the bar below 100 until
								// completion sets it to 100; half sent shows 49. A zero FileLength
								// throws here, and the catch leaves the value at 0.
								i1 = (int)Math.Floor((double)((new decimal(offset) / new decimal(Dialog.FileLength)) * 99));
							}
							catch(Exception e0) {
								Log.Info(e0);
							}

							Dialog.uploadProgressTextBox.Text = string.Format("{0} ({1}%)", Localized.FileSize(offset), i1);
							Dialog.progressBar.Style = ProgressBarStyle.Blocks;
							Dialog.progressBar.Value = i1;
							// Converts the rate to KB rounded to the nearest half. For example,
							// 1300 B/s gives 1300*2/1024 = 2.54, which rounds to 3 and halves to
							// 1.5.
							Dialog.transferRateTextBox.Text = string.Format("{0} {1}", (float)Math.Round(i0 * 2F / 1024F) / 2F, Localized.String["kbps.Unit"]);
							Dialog.Text = string.Format(Localized.String["UploadDialog.Title"], i1);
							lastTime = DateTime.UtcNow;
							this.offset = offset;
						}
					}
				}
				catch(Exception e1) {
					Log.Info(e1);
				}

				if(Dialog.IsCancelled || Dialog.paused) return false;
				return true;
			}

			/// <summary>
			/// Runs on the worker thread. It loops until the rename step has passed or the dialog
			/// is cancelled, and sleeps 500 ms per pass while paused or after a failed step.
			/// </summary>
			protected void OnDoWork(object sender, DoWorkEventArgs e)
			{
				// The using block disposes the FTP connection however the loop exits.
				using(FtpClient ftpClient = new FtpClient(Dialog.upload.FtpInfo))
				{
					while(!Dialog.IsCancelled && state < 2)
					{
						if(!Dialog.paused)
						{
							if(state == 0)
							{
								if(ftpClient.UploadFile(Dialog.Upload.Path1, Dialog.FileInfo.FullName, true, OnFtpClientProgress)) state++;
								else
								{
									// Logs out before the next pass retries the upload.
									ftpClient.Logout();
									Thread.Sleep(500);
								}
							}

							// Not an else branch: a successful upload goes straight on to the
							// rename in the same pass.
							if(state == 1)
							{
								if(ftpClient.RenameFile(Dialog.Upload.Path1, Dialog.Upload.Path2))
								{
									state++;

									// Each exception waits 1 s and advances the counter, so
									// DeleteUpload is tried at most six times (counter 2 to 7).
									// Success or a false result jumps straight to 8.
									while(state < 8) {
										try
										{
											if(WebService.DeleteUpload(Dialog.Credential, Path.GetFileNameWithoutExtension(Dialog.FileInfo.FullName))) {
												// The upload is marked Uploaded only when the
												// service call returns true.
												Dialog.upload = new WebUpload(Dialog.Upload, WebUploadState.Uploaded);
											}

											state = 8;
										}
										catch(Exception) {
											Thread.Sleep(1000);
											state++;
										}
									}
								}
								else Thread.Sleep(500);
							}
						}
						else Thread.Sleep(500);
					}
				}
			}

			/// <summary>
			/// BackgroundWorker raises this on the thread that started it, which is the UI thread
			/// from OnShown.
			/// </summary>
			protected void OnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
			{
				try
				{
					// A value above 2 is reached only after a successful rename. Anything else,
					// including a cancel, sets the Cancel result, which closes the modal dialog.
					if(state > 2)
					{
						Dialog.complete = true;
						Dialog.InvalidateStatus();
					}
					else Dialog.DialogResult = DialogResult.Cancel;
				}
				catch(Exception e1) {
					Log.Info(e1);
				}
			}
		}

		public readonly string ID;
		public readonly WebCredential Credential;
		/// <summary>
		/// Resolved from ID in the constructor. If that lookup throws, it stays null and FileLength
		/// stays 0.
		/// </summary>
		public readonly FileInfo FileInfo;
		public readonly long FileLength;

		protected WebUpload upload;
		protected PictureBox pictureBox;
		protected Label statusTextBox;
		protected Label fileSizeTextBox;
		protected Label timeLeftTextBox;
		protected Label transferRateTextBox;
		protected Label uploadProgressTextBox;
		protected Button multiButton;
		protected Button cancelButton;
		protected ProgressBar progressBar;

		/// <summary>
		/// Null until the first OnShown creates it, which stops a second upload from starting on a
		/// later Shown event.
		/// </summary>
		protected State state;
		protected bool paused;
		protected bool complete;

		public UploadDialog(string id, WebCredential credential, WebUpload upload)
		{
			ID = id;
			Credential = credential;
			FileInfo = null;
			FileLength = 0;
			this.upload = upload;
			state = null;
			paused = false;
			complete = false;

			Label t0;
			Label t1;
			Label t2;
			Label t3;
			Label t4;

			try
			{
				// A failure is only logged, and the dialog is still built, showing a zero size.
				FileInfo = new FileInfo(Preferences.LocationFromID(ID));
				FileLength = FileInfo.Length;
			}
			catch(Exception e0) {
				Log.Error(e0);
			}

			pictureBox = new PictureBox();
			pictureBox.Location = new System.Drawing.Point(12, 12);
			pictureBox.Size = new System.Drawing.Size(48, 117);
			pictureBox.TabIndex = 0;
			pictureBox.TabStop = false;

			t1 = new Label();
			t1.Location = new System.Drawing.Point(65, 52);
			t1.Size = new System.Drawing.Size(100, 16);
			t1.TabIndex = 2;
			t1.Text = Localized.String["UploadProgress.Info"];
			t1.TextAlign = ContentAlignment.MiddleLeft;

			uploadProgressTextBox = new Label();
			uploadProgressTextBox.Location = new System.Drawing.Point(171, 52);
			uploadProgressTextBox.Size = new System.Drawing.Size(169, 16);
			uploadProgressTextBox.TabIndex = 6;
			uploadProgressTextBox.TextAlign = ContentAlignment.MiddleLeft;
			uploadProgressTextBox.Text = Localized.FileSize(0);

			t0 = new Label();
			t0.Location = new System.Drawing.Point(65, 36);
			t0.Size = new System.Drawing.Size(100, 16);
			t0.TabIndex = 1;
			t0.Text = Localized.String["UploadFileSize.Info"];
			t0.TextAlign = ContentAlignment.MiddleLeft;

			fileSizeTextBox = new Label();
			fileSizeTextBox.Location = new System.Drawing.Point(171, 36);
			fileSizeTextBox.Size = new System.Drawing.Size(169, 16);
			fileSizeTextBox.TabIndex = 7;
			fileSizeTextBox.TextAlign = ContentAlignment.MiddleLeft;
			fileSizeTextBox.Text = Localized.FileSize(FileLength);

			t2 = new Label();
			t2.Location = new System.Drawing.Point(65, 68);
			t2.Size = new System.Drawing.Size(100, 16);
			t2.TabIndex = 3;
			t2.Text = Localized.String["UploadTransferRate.Info"];
			t2.TextAlign = ContentAlignment.MiddleLeft;

			transferRateTextBox = new Label();
			transferRateTextBox.Location = new System.Drawing.Point(171, 68);
			transferRateTextBox.Size = new System.Drawing.Size(169, 16);
			transferRateTextBox.TabIndex = 8;
			transferRateTextBox.TextAlign = ContentAlignment.MiddleLeft;
			transferRateTextBox.Text = "-";

			t3 = new Label();
			t3.Location = new System.Drawing.Point(65, 84);
			t3.Size = new System.Drawing.Size(100, 16);
			t3.TabIndex = 4;
			t3.Text = Localized.String["UploadTimeLeft.Info"];
			t3.TextAlign = ContentAlignment.MiddleLeft;

			timeLeftTextBox = new Label();
			timeLeftTextBox.Location = new System.Drawing.Point(171, 84);
			timeLeftTextBox.Size = new System.Drawing.Size(169, 16);
			timeLeftTextBox.TabIndex = 9;
			timeLeftTextBox.TextAlign = ContentAlignment.MiddleLeft;
			timeLeftTextBox.Text = Localized.String["UnknownTimeLeft.Info"];

			t4 = new Label();
			t4.Location = new System.Drawing.Point(65, 12);
			t4.Size = new System.Drawing.Size(65, 24);
			t4.TabIndex = 5;
			t4.Text = Localized.String["UploadStatus.Info"];
			t4.TextAlign = ContentAlignment.MiddleLeft;

			statusTextBox = new Label();
			statusTextBox.ForeColor = SystemColors.Highlight;
			statusTextBox.Location = new System.Drawing.Point(136, 12);
			statusTextBox.Size = new System.Drawing.Size(204, 24);
			statusTextBox.TabIndex = 10;
			statusTextBox.Text = "";
			statusTextBox.TextAlign = ContentAlignment.MiddleLeft;

			progressBar = new System.Windows.Forms.ProgressBar();
			progressBar.Location = new System.Drawing.Point(65, 109);
			progressBar.Size = new System.Drawing.Size(275, 20);
			progressBar.TabIndex = 11;
			progressBar.Minimum = 0;
			progressBar.Maximum = 100;
			progressBar.Style = System.Windows.Forms.ProgressBarStyle.Blocks;
			progressBar.Step = 1;

			cancelButton = new Button();
			cancelButton.Location = new System.Drawing.Point(266, 138);
			cancelButton.Size = new System.Drawing.Size(75, 23);
			cancelButton.TabIndex = 12;
			cancelButton.Text = Localized.String["Cancel.Action"];
			cancelButton.Click += OnCancelButtonClicked;

			multiButton = new Button();
			multiButton.Location = new System.Drawing.Point(185, 138);
			multiButton.Size = new System.Drawing.Size(75, 23);
			multiButton.TabIndex = 13;
			multiButton.Text = Localized.String["Pause.Action"];
			multiButton.Click += OnMultiButtonClicked;

			this.SuspendLayout();

			this.ClientSize = new System.Drawing.Size(354, 169);
			this.Controls.Add(multiButton);
			this.Controls.Add(cancelButton);
			this.Controls.Add(progressBar);
			this.Controls.Add(statusTextBox);
			this.Controls.Add(timeLeftTextBox);
			this.Controls.Add(transferRateTextBox);
			this.Controls.Add(fileSizeTextBox);
			this.Controls.Add(uploadProgressTextBox);
			this.Controls.Add(t4);
			this.Controls.Add(t3);
			this.Controls.Add(t2);
			this.Controls.Add(t1);
			this.Controls.Add(t0);
			this.Controls.Add(pictureBox);
			this.CancelButton = cancelButton;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Icon = Preferences.Icon;
			this.Text = string.Format(Localized.String["UploadDialog.Title"], 0);

			this.ResumeLayout(false);

			InvalidateStatus();
		}

		public WebUpload Upload { get { return upload; } }
		/// <summary>
		/// True once DialogResult is Cancel: set by the cancel button, the Escape key via
		/// CancelButton, or a worker that ends before the rename.
		/// </summary>
		public bool IsCancelled { get { return DialogResult != DialogResult.Cancel ? false : true; } }

		/// <summary>
		/// Syncs the status label with the paused flag. Once complete, it also fills every progress
		/// field with its final value.
		/// </summary>
		protected void InvalidateStatus()
		{
			if(complete)
			{
				multiButton.Enabled = false;
				cancelButton.Text = Localized.String["Close.Action"];
				uploadProgressTextBox.Text = fileSizeTextBox.Text;
				progressBar.Style = System.Windows.Forms.ProgressBarStyle.Blocks;
				progressBar.Value = 100;
				transferRateTextBox.Text = "---";
				timeLeftTextBox.Text = Localized.String["NoTimeLeft.Info"];
				this.Text = string.Format(Localized.String["UploadDialog.Title"], 100);

				statusTextBox.Text = Localized.String["UploadCompleted.Info"];
			}
			else statusTextBox.Text = Localized.String[paused? "UploadPaused.Info": "UploadInProgress.Info"];
		}

		protected override void OnShown(EventArgs e)
		{
			// An upload without FTP info shows the dialog but never starts the worker.
			if(state == null && upload.FtpInfo != null)
			{
				state = new State(this);
				state.Run();
			}

			base.OnShown(e);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// A completed upload reports OK however the window was closed.
			if(complete) DialogResult = DialogResult.OK;
		}

		protected void OnCancelButtonClicked(object sender, EventArgs e)
		{
			// After completion the same button acts as Close and returns OK.
			DialogResult = complete? DialogResult.OK: DialogResult.Cancel;

			try {
				Close();
			}
			catch(Exception e0) {
				Log.Warning(e0);
			}
		}

		protected void OnMultiButtonClicked(object sender, EventArgs e)
		{
			if(complete)
			{
				Close();
				DialogResult = DialogResult.OK;
			}
			else
			{
				// The worker reads this flag on each loop pass and through the progress callback's
				// return value.
				paused = !paused;

				if(paused) multiButton.Text = Localized.String["Resume.Action"];
				else multiButton.Text = Localized.String["Pause.Action"];

				InvalidateStatus();
			}
		}
	}
}
