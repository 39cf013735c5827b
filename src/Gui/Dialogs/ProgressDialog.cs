using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Threading;

namespace Fenrinix.Gui.Dialogs
{
    /// <summary>
    /// Provides a Form inspired by the ProgressBar Dialog of Mac OS X.
    /// </summary>
    public class ProgressDialog : Form
    {
        protected static Image GENERIC_IMAGE;

        protected ProgressBar progressStatusBar;
        protected Label progressInfoLabel;
        protected PictureBox progressIconBox;

        protected ProgressHandler handler;

        /// <summary>
        /// Gets a standard image for the progress dialog.
        /// </summary>
        /// <value>A standard image for the progress dialog.</value>
        public static Image GenericImage
        {
            // Built once from Preferences.Icon and then cached; while the icon is null, nothing is
            // cached and each read tries again.
            get { return GENERIC_IMAGE ?? (GENERIC_IMAGE = Preferences.Icon?.ToBitmap()); }
        }

        /// <summary>
        /// Creates a definiteal progress dialog.
        /// </summary>
        /// <param name="handler">The progress handler that will perform the
        /// actual work.</param>
        /// <returns>Definiteal progress dialog.</returns>
        public static ProgressDialog Create(ProgressHandler handler)
        {
            // Without an abort button the user can never set DialogResult to Abort. A handler run
            // under this dialog, or under CreateIndefinite, must not call WaitUntilDone, or it
            // would never return.
            return new ProgressDialog(handler, false);
        }

        /// <summary>
        /// Creates an indefiniteal progress dialog.
        /// </summary>
        /// <param name="handler">The progress handler that will perform the
        /// actual work.</param>
        /// <returns>indefiniteal progress dialog.</returns>
        public static ProgressDialog CreateIndefinite(ProgressHandler handler)
        {
            // The nested initializer sets Style on the bar the constructor already created. It
            // runs after the constructor, so Marquee replaces the default Blocks style.
            return new ProgressDialog(handler, false)
            {
                progressStatusBar = { Style = ProgressBarStyle.Marquee }
            };
        }

        /// <summary>
        /// Creates an indefiniteal cancelable progress dialog.
        /// </summary>
        /// <param name="handler">The progress handler that will perform the
        /// actual work.</param>
        /// <returns>indefiniteal cancelable progress dialog.</returns>
        public static ProgressDialog CreateIndefiniteCancelable(ProgressHandler handler)
        {
            return new ProgressDialog(handler, true)
            {
                progressStatusBar = { Style = ProgressBarStyle.Marquee }
            };
        }

        /// <summary>
        /// Creates a definiteal cancelable progress dialog.
        /// </summary>
        /// <param name="handler">The progress handler that will perform the
        /// actual work.</param>
        /// <returns>Definiteal cancelable progress dialog.</returns>
        public static ProgressDialog CreateCancelable(ProgressHandler handler)
        {
            return new ProgressDialog(handler, true);
        }

        // This is a protected constructor. Use one of the create methods
        // to create an actual progress dialog.
        protected ProgressDialog(ProgressHandler handler, bool canAbort)
        {
            this.handler = handler;
            // IsCancelled reads this value, so it must start as something other than Abort.
            this.DialogResult = DialogResult.None;

            //
            // Initialize our controls
            //
            SuspendLayout();
            //
            // progressStatusBar
            //
            progressStatusBar = new ProgressBar();
            progressStatusBar.Location = new Point(73, 12);
            progressStatusBar.Size = new Size(260, 23);
            progressStatusBar.TabIndex = 0;
            // Minimum stays at the default 0, so InfoStatus takes 0 to 100. The ProgressBar throws
            // ArgumentOutOfRangeException for any other value.
            progressStatusBar.Maximum = 100;
            //
            // progressInfoLabel
            //
            progressInfoLabel = new Label();
            progressInfoLabel.Location = new Point(73, 38);
            progressInfoLabel.Size = new Size(268, 23);
            progressInfoLabel.TabIndex = 1;
            //
            // progressIconBox
            //
            progressIconBox = new PictureBox();
            progressIconBox.Location = new Point(12, 8);
            progressIconBox.Size = new Size(54, 50);
            progressIconBox.TabIndex = 2;
            progressIconBox.TabStop = false;

            Button abortButton = null;

            if (canAbort)
            {
                abortButton = new Button();
                abortButton.Location = new Point(266, 66);
                abortButton.Size = new Size(75, 23);
                abortButton.TabIndex = 3;
                abortButton.Text = Localized.String["Cancel.Action"];
                abortButton.Click += new EventHandler(OnAbortButtonClicked);
            }

            //
            // ProgressDialog
            //
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;

            // There is no close box, so the dialog ends only through the abort button or the
            // worker's completion. Each of these sets a definite DialogResult.
            ControlBox = false;

            if (abortButton != null)
            {
                // This is 23 pixels taller than the plain layout, to fit the abort button row at y
                // 66.
                ClientSize = new Size(341, 89);
                Controls.Add(abortButton);
            }
            else
                ClientSize = new Size(341, 66);

            Controls.Add(progressIconBox);
            Controls.Add(progressInfoLabel);
            Controls.Add(progressStatusBar);

            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;

            ShowIcon = false;
            ShowInTaskbar = false;

            SizeGripStyle = SizeGripStyle.Hide;
                
            TopMost = true;

            ResumeLayout(false);
        }

        /// <summary>
        /// Gets whether or not the main operation of the progress dialog was
        /// cancelled by the user.
        /// </summary>
        /// <value>
        /// True if the user cancelled the operation of this progress dialog,
        /// otherwise false.
        /// </value>
        public bool IsCancelled
        {
            // OnAbortButtonClicked, or a handler that fails, sets Abort; completion of the worker
            // otherwise sets OK, or Cancel if the handler threw.
            get { return (DialogResult == DialogResult.Abort); }
        }

        /// <summary>
        /// Gets or sets the image displayed in the left-hand side of the dialog.
        /// </summary>
        public Image InfoImage
        {
            get { return progressIconBox.Image; }
            set
            {
                // The setters may be called from the handler on the worker thread. BeginInvoke
                // only queues the change, so a read right after a cross-thread set can still see
                // the old value.
                if (InvokeRequired)
                    progressIconBox.BeginInvoke(new MethodInvoker(() => progressIconBox.Image = value));
                else
                    progressIconBox.Image = value;
            }
        }

        /// <summary>
        /// Gets or sets the text displayed unterneath the main information.
        /// </summary>
        public string InfoText
        {
            get { return progressInfoLabel.Text; }
            set
            {
                if (InvokeRequired)
                    progressInfoLabel.BeginInvoke(new MethodInvoker(() => progressInfoLabel.Text = value));
                else
                    progressInfoLabel.Text = value;
            }
        }

        /// <summary>
        /// Gets or sets the current progress value.
        /// </summary>
        public int InfoStatus
        {
            get { return progressStatusBar?.Value ?? 0; }
            set
            {
                // Update the progress bar only if there actually a progress bar on the
                // Dialog. In case this is a progress dialog without a progress bar, this action
                // will be simply ignored.
                if (progressStatusBar != null)
                {
                    if (InvokeRequired)
                        progressStatusBar.BeginInvoke(new MethodInvoker(() => progressStatusBar.Value = value));
                    else
                        progressStatusBar.Value = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the current progress style
        /// </summary>
        public ProgressBarStyle InfoStyle
        {
            get { return progressStatusBar?.Style ?? ProgressBarStyle.Blocks; }
            set
            {
                if (progressStatusBar != null)
                {
                    // Update the progress bar only if there actually a progress bar on the
                    // Dialog. In case this is a progress dialog without a progress bar, this action
                    // will be simply ignored.
                    if (InvokeRequired)
                        progressStatusBar.BeginInvoke(new MethodInvoker(() => progressStatusBar.Style = value));
                    else
                        progressStatusBar.Style = value;
                }
            }
        }

        /// <summary>
        /// Waits with the destruction of the dialog until the user closes the
        /// dialog.
        /// </summary>
        /// <!--
        /// We use this spinlock synchronization method: IsCancelled has to be
        /// periodically checked whether it has changed. Alternatively, we could
        /// add an event handler for the 'Close' event, but this is way less
        /// elegant than checking the return value of a public method.
        /// -->
        public void WaitUntilDone()
        {
            // Abort all progress bar animations, so that the progress bar
            // gives realistic information once the user has this function
            // called..
            CompleteAnimations();

            // Spinlock wait until the dialog has been closed.
            // We use this spinlock synchronization method: IsCancelled has to be
            // periodically checked whether it has changed. Alternatively, we could
            // add an event handler for the 'Close' event, but this is way less
            // elegant than checking the return value of a public method.
            while (!IsCancelled)
            {
                // This is meant for the handler on the worker thread. Blocking it keeps the worker
                // from completing, so the dialog stays open with its last text until the user
                // presses Cancel. Noticing the press can take up to 200 ms.
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Completes all progress animations in the dialog.
        /// </summary>
        public void CompleteAnimations()
        {
            if (progressStatusBar != null)
            {
                if (InvokeRequired)
                    progressStatusBar.BeginInvoke(new MethodInvoker(() =>
                        {
                            // Style is set first because a marquee bar shows no value. Switching
                            // to Blocks and filling to Maximum then shows a full bar.
                            progressStatusBar.Style = ProgressBarStyle.Blocks;
                            progressStatusBar.Value = progressStatusBar.Maximum;
                        }));
                else
                {
                    progressStatusBar.Style = ProgressBarStyle.Blocks;
                    progressStatusBar.Value = progressStatusBar.Maximum;
                }
            }
        }

        /// <summary>
        /// Shows the ProgressDialog and starts the ProgressHandler. Once this method
        /// returns the dialog has shutted down due to either the cancellation of the
        /// user or the completation of the handler.
        /// </summary>
        /// <returns>
        /// DialogResult.Abort, if the user cancelled the progress or the handler set it,
        /// DialogResult.Cancel if the handler threw, otherwise DialogResult.OK
        /// </returns>
        public DialogResult Run()
        {
            return Run(null);
        }
        /// <summary>
        /// Shows the ProgressDialog and starts the ProgressHandler. Once this method
        /// returns the dialog has shutted down due to either the cancellation of the
        /// user or the completation of the handler.
        /// </summary>
        /// <param name="contextInfo">The context information provided to the <see cref="ProgressHandler"/>.</param>
        /// <returns>
        /// DialogResult.Abort, if the user cancelled the progress or the handler set it,
        /// DialogResult.Cancel if the handler threw, otherwise DialogResult.OK
        /// </returns>
        public DialogResult Run(object contextInfo)
        {
            // Created and started on the UI thread, so RunWorkerCompleted is raised back on that
            // thread, where Close may be called.
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += new DoWorkEventHandler(DoWork);
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);

            // Run is the only method that can start the progress dialog. Therefor
            // we start this dialog here...
            CenterToScreen();
            // The worker starts before ShowDialog because ShowDialog blocks until the dialog
            // closes. A completion that arrives early waits in the message queue and is handled by
            // ShowDialog's own loop.
            worker.RunWorkerAsync(contextInfo);

            // ...and we show ourselves here.
            return ShowDialog();
        }

        protected void OnAbortButtonClicked(object sender, EventArgs e)
        {
            // Abort is assigned both before and after Close. That way IsCancelled, which the
            // worker polls, reads Abort whatever closing does to DialogResult.
            DialogResult = DialogResult.Abort;

            try
            {
                Close();
                DialogResult = DialogResult.Abort;
            }
            catch (Exception ex)
            {
                Core.Utils.Log.Warning(ex);
            }
        }

        private void DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. The handler may touch the dialog only through the Info
            // setters and CompleteAnimations, which marshal to the UI thread.
            handler(this, e.Argument);
        }

        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // OK, Cancel when the handler threw, or the Abort that the handler set is assigned
            // after Close so that it, not whatever Close leaves behind, is the value ShowDialog
            // returns.
            if (e.Error != null)
                Core.Utils.Log.Warning(e.Error);
            DialogResult result = e.Error != null ? DialogResult.Cancel : DialogResult == DialogResult.Abort ? DialogResult.Abort : DialogResult.OK;
            Close();
            DialogResult = result;
        }
    }
}
