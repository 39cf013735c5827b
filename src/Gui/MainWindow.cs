/*
 * Hosts the main form: a toolbar with one button per controller type passed from Main, plus
 * open-file, resume-uploads and logo items, above a header and a content panel. Selecting a
 * controller first asks it to Activate; if it agrees, InvalidateControllers lays out its left,
 * fill and right widgets either in the three-column ColumnView or as a single filling widget, with
 * redraw suspended during the swap. Window size, maximized state and splitter positions are read
 * from Preferences in the constructor and written back from its Saving event. On first show the
 * window opens a file argument, checks for updates, shows help on first launch and offers to
 * resume uploads. Closing asks each controller to deactivate before preferences are saved.
 */
namespace Fenrinix.Gui
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Data;
    using System.Windows.Forms;
    using System.Reflection;
    using System.Threading;
    using System.Diagnostics;
    using Microsoft.Win32;
    using ICSharpCode.SharpZipLib;
    using Fenrinix.Core;
    using Fenrinix.Core.Net;
    using Fenrinix.Core.Utils;
    using Fenrinix.Gui.Controllers;
    using Fenrinix.Win32;

    public class MainWindow: Form, IDocumentSynchronizationContext
    {
        /// <summary>
        /// Filled in toolbar order from the types given to the constructor; the first entry becomes
        /// the initial selection.
        /// </summary>
        public readonly List<Controller> Controllers;
        /// <summary>
        /// Set by the constructor to the window being built; OnShown uses it to bring the window to
        /// the front.
        /// </summary>
        public static MainWindow Current = null;
        /// <summary>
        /// When non-null at a close that is not cancelled, OnMainWindowClosing passes it to
        /// AutoUpdate.Show.
        /// </summary>
        public static WebManifest Manifest = null;

        /// <summary>
        /// Preference key names written in OnPreferencesSaving and read back in the constructor;
        /// renaming one loses the values saved under the old name.
        /// </summary>
        private class Keys
        {
            public const string Width = "MainWindow.Width";
            public const string Height = "MainWindow.Height";
            public const string Maximized = "MainWindow.Maximized";
            public const string LeftSplitter = "MainWindow.ManagerPane.LeftSlitter";
            public const string RightSplitter = "MainWindow.ManagerPane.RightSplitter";
        }

        // declarations

        protected string[] args = null;
        protected Panel contentView = null;
        protected ColumnView columnView = null;
        protected Views.Specialized.MainHeaderView headerView = null;
        /// <summary>
        /// Backing field for SelectedController; the constructor sets it directly to the first
        /// controller without calling Activate.
        /// </summary>
        protected Controller selectedController = null;
        protected string titleBase = null;
        /// <summary>
        /// Starts as an empty string rather than null, so the Title setter can call Equals on it.
        /// </summary>
        protected string title = null;
        protected ToolStrip toolStrip = null;
        
		/// <summary>
		/// A new ToolTip is created on each call; delays are in milliseconds, so the tip appears
		/// after 1 s and stays 5 s.
		/// </summary>
		public static void SetToolTip(Control control, string text)
        {
			new ToolTip ()
            {
                AutoPopDelay = 5000,
                InitialDelay = 1000,
                ReshowDelay = 500,
                ShowAlways = true
            }.SetToolTip(control, text);
        }

		/// <summary>
		/// Launches the URL with the program registered as the HTTP open command. Any failure,
		/// including a missing registry key, is logged and reported through URLLoadErrorDialog.
		/// </summary>
		public static void ShowURL (string url)
        {
            try
            {
                Process process = new Process();
                string cmdline = string.Empty;

				// >= IE 7
				// "HKEY_CLASSES_ROOT\HTTP\shell\open\command"

				RegistryKey key = null;
				try
				{
					key = Registry.ClassesRoot.OpenSubKey(@"HTTP\shell\open\command", false);
					// The command is lowercased and stripped of quotes; if it does not end in exe,
					// everything after the last .exe is cut, e.g. c:\apps\browser.exe -nohome %1
					// becomes c:\apps\browser.exe.
					cmdline = ((string)key.GetValue(null)).ToLower().Replace("\"", "");

					if (!cmdline.EndsWith("exe"))
						cmdline = cmdline.Substring(0, cmdline.LastIndexOf(".exe") + 4);
				}
				finally
				{
					if (key != null)
						key.Close();
				}
			
                process.StartInfo.FileName = cmdline;
                // Inner quotes become %22 so the whole URL stays one quoted argument; a null URL
                // starts the program with no arguments.
                process.StartInfo.Arguments = (url != null) ? "\"" + url.Replace("\"", "%22") + "\"" : null;
                process.Start();
            }
            catch (Exception exception)
            {
                Log.Error(exception);
                Dialogs.URLLoadErrorDialog.Show(url);
            }
        }


		[STAThread]
		private static void Main(string[] args)
		{
            Process localProcess = Process.GetCurrentProcess();

            // Exits without a message whenever a process with this hard-coded name is running.
            if (Process.GetProcessesByName("EvlenoUpdater2").Length > 0) return;
            // The count includes this process, so more than one means another instance is already
            // running.
            if (Process.GetProcessesByName(localProcess.ProcessName).Length > 1)
            {
                Dialogs.AlertDialog.Show(string.Format(Localized.String["ApplicationAlreadyRunningDialog.Message"], localProcess.ProcessName), localProcess.ProcessName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
			Application.DoEvents();

            // Stops HTTP requests from sending an Expect: 100-continue header and waiting for the
            // server's interim reply.
            System.Net.ServicePointManager.Expect100Continue = false;
            
            // If the logger cannot be created, start-up continues without replacing Log.Handler.
            try { Log.Handler = new L4NLogger(); }
            catch (Exception) { }

			// The order of this array is the toolbar order; the first type is selected at start,
			// and the open-file button is inserted right after it.
			Application.Run ( new MainWindow (args, new Type[]
			{
				typeof(DocumentController),
				typeof(OrderController),
				typeof(PreferencesController),
				typeof(UpdateController),
				typeof(HelpController)
			}));
		}

		public static void Beep ()
		{
			System.Media.SystemSounds.Beep.Play ();
		}

		/// <summary>
		/// Nearly opaque, with alpha 245 of 255.
		/// </summary>
		public static Color TintColor
		{
			get
			{
				return Color.FromArgb (245, 218, 134, 94);
			}
		}
        
        public static void ShowValidationError(string title, string text)
        {
            Dialogs.AlertDialog.Show(text, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }


		/// <summary>
		/// Current and the document synchronization context are set before any controller is
		/// constructed, so controller constructors can already use them; the initial widget layout
		/// runs only after the form's own controls have been added.
		/// </summary>
		public MainWindow (string[] args, Type[] types)
		{
            Current = this;
			Document.SynchronizationContext = this;
            this.args = args;
			this.Controllers = new List<Controller> ();

			// toolstrip
			{
				Type[] parameters = new Type[] { typeof (MainWindow) };
				object[] arguments = new object[] { this };
				bool isFirst = false;

				this.toolStrip = new ToolStrip ();
				this.toolStrip.SuspendLayout ();

				this.toolStrip.CanOverflow = false;
				this.toolStrip.BackgroundImage = Localized.Image["Rainbow.Small"];
                this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
				this.toolStrip.ImageScalingSize = new System.Drawing.Size (48, 35);
				this.toolStrip.Location = new System.Drawing.Point (0, 0);
				this.toolStrip.Renderer = new Fenrinix.Gui.ToolStripRenderers.MainToolStripRenderer ();
				this.toolStrip.RightToLeft = System.Windows.Forms.RightToLeft.No;
				this.toolStrip.Size = new System.Drawing.Size (572, 39);
				this.toolStrip.Stretch = true;
				
				this.toolStrip.TabIndex = 1;
				this.toolStrip.Text = Localized.String["Tools.Info"];
				this.toolStrip.ItemClicked += new ToolStripItemClickedEventHandler (this.OnToolbarItemClicked);

				foreach (Type type in types)
				{
					// Each type needs a public constructor taking exactly one MainWindow; an
					// object that is not a Controller is skipped and gets no button.
					Controller controller = type.GetConstructor(parameters).Invoke(arguments) as Controller;
					if (controller == null) continue;
				
					ToolStripButton button = new ToolStripButton ();
					button.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
					button.Image = controller.Image;
					button.Tag = controller;
					button.Text = controller.Text;
					button.TextImageRelation = TextImageRelation.ImageAboveText;
					button.ToolTipText = controller.ToolTipText;
						
					// Only the first controller's button starts checked, matching the
					// selectedController assignment further down.
					if (!isFirst)
					{
						button.Checked = true;
						isFirst = true;
					}

					toolStrip.Items.Add (button);					
					this.Controllers.Add (controller);	
				}


				// dynamic controllers
				{
					// openfile
					ToolStripButton button = new ToolStripButton();
					button.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
					button.Image = Localized.Image["Open.Large2"];
					button.Text = Localized.String["OpenFile.Action"];
					button.TextImageRelation = TextImageRelation.ImageAboveText;
					button.ToolTipText = Localized.String["OpenFile.Hint"];
					button.Click += new EventHandler(OnToolStripOpenFileClicked);

					// Index 1 places Open after the first controller's button and before the
					// remaining ones.
					toolStrip.Items.Insert(1, button);
				}

				// resume uploads
				{
					ToolStripButton button = new ToolStripButton();
					button.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
					button.Image = Localized.Image["Transportation.Medium"];
					button.Text = Localized.String["UploadOrders.Action"];
					button.TextImageRelation = TextImageRelation.ImageAboveText;
					button.ToolTipText = Localized.String["UploadOrders.Hint"];
					button.Click += new EventHandler(OnToolStripUploadsClicked);

					// Appended after all controller buttons. ItemClicked also fires for it, but
					// OnToolbarItemClicked ignores it because its Tag is null.
					toolStrip.Items.Add(button);
				}

				// logo
				{
					System.Windows.Forms.PictureBox logoBox = new System.Windows.Forms.PictureBox();
					logoBox.BackColor = System.Drawing.Color.Transparent;
					logoBox.Image = Localized.Image["Logo.Medium", true];
					logoBox.Click += new EventHandler(OnLogoBoxClicked);
					System.Windows.Forms.ToolStripControlHost logoHost = new System.Windows.Forms.ToolStripControlHost(logoBox);
					logoHost.Size = new Size(167, 50);
					logoHost.AutoSize = false;
					// Right alignment pins the logo to the far end of the toolstrip.
					logoHost.Alignment = ToolStripItemAlignment.Right;
					toolStrip.Items.Add(logoHost);
				}


				this.toolStrip.ResumeLayout (false);
			}

			// others
			{
				this.columnView = new ColumnView (DockStyle.Fill);
				this.columnView.Dock = DockStyle.Fill;

				this.headerView = new Views.Specialized.MainHeaderView (this.columnView.LeftSplitter, this.columnView.RightSplitter);
				this.headerView.Dock = DockStyle.Top;
				this.headerView.Size = new System.Drawing.Size(472, 20);

				this.contentView = new Panel();
				this.contentView.Dock = DockStyle.Fill;
				this.contentView.Location = new System.Drawing.Point(0, 39);
				this.contentView.Size = new System.Drawing.Size(472, 295);
				this.contentView.TabIndex = 2;

				Panel rootView = new System.Windows.Forms.Panel();
				rootView.SuspendLayout ();

				rootView.Dock = DockStyle.Fill;
				rootView.Size = new System.Drawing.Size(472, 315);
				rootView.Controls.Add(this.contentView);
				// WinForms docks the last-added control first, so the header claims the top before
				// contentView fills the rest; likewise toolStrip, added after rootView below,
				// takes the top of the form.
				rootView.Controls.Add(this.headerView);

				rootView.ResumeLayout(false);
				this.SuspendLayout ();

				this.Controls.Add(rootView);
				this.Controls.Add(this.toolStrip);
				this.DoubleBuffered = true;
				this.FormClosing += new FormClosingEventHandler(this.OnMainWindowClosing);
				this.MinimumSize = new System.Drawing.Size (1100, 480);
				this.ClientSize = new System.Drawing.Size(672, 454);
				this.titleBase = Localized.String["MainWindow.Title"];
				this.StartPosition = FormStartPosition.CenterScreen;
				this.title = "";
				this.Text = this.titleBase;
				this.Icon = Preferences.Icon;
	
				// This second ClientSize is the one that takes effect, and saved Width and Height
				// then override it when they parse as integers.
				this.ClientSize = new System.Drawing.Size(872, 654);
				int dimension;
				// Missing or non-integer values leave the default size.
				if (int.TryParse (Preferences.Current[Keys.Width], out dimension)) this.Width = dimension;
				if (int.TryParse (Preferences.Current[Keys.Height], out dimension)) this.Height = dimension;

				bool maximized;
				if (bool.TryParse (Preferences.Current[Keys.Maximized], out maximized)) this.WindowState = maximized ? FormWindowState.Maximized : FormWindowState.Normal;

				this.ResumeLayout (false);

			
				// Uses the field rather than the setter, so the first controller is not asked to
				// Activate at start.
				this.selectedController = (Controllers.Count > 0) ? Controllers[0] : null;
				// The handler runs after layout resumes and columnView is in place, so the
				// restored splitter positions apply to splitters that already have their size;
				// missing or unparsable values are ignored.
				this.InvalidateControllers (new EventHandler 
                (
                    delegate (object sender, EventArgs e)
                    {
                        string serialized = null;
                        if ((serialized = Preferences.Current[Keys.LeftSplitter]) != null)
                        {
                            try { this.columnView.LeftSplitPosition = int.Parse(serialized); }
                            catch (Exception) { }
                        }
                        if ((serialized = Preferences.Current[Keys.RightSplitter]) != null)
                        {
                            try { this.columnView.RightSplitPosition = int.Parse(serialized); }
                            catch (Exception) { }
                        }
                    }
                ));

                // Removed again in Dispose, where a new delegate with the same target and method
                // compares equal to this one.
                Preferences.Current.Saving += new PreferencesEventHandler(OnPreferencesSaving);
			}
		}

		
		protected override void Dispose(bool disposing)
		{
			if (disposing) Preferences.Current.Saving -= new PreferencesEventHandler (OnPreferencesSaving);
			base.Dispose(disposing);
		}

		/// <summary>
		/// Setting null or the current value does nothing, so a controller whose Title is null
		/// leaves the previous title showing. A non-empty title is put before the base title, e.g.
		/// Order 12 becomes Order 12 - followed by the base title; an empty one shows the base
		/// title alone.
		/// </summary>
		public string Title
		{
			get
			{
				return this.title;
			}
			set
			{
				if (value == null) return;
				if (this.title.Equals (value)) return;
			
				this.title = value;
				this.Text = (this.title.Length > 0) ? string.Format("{0} - {1}", this.title, this.titleBase) : this.titleBase;
			}				
		}

		/// <summary>
		/// Setting the current value does nothing. When Activate returns false, nothing is selected
		/// and the check marks stay as they are; HelpController relies on this. Otherwise the
		/// button tagged with the new controller is checked and the others cleared, then widgets
		/// and title are rebuilt. A null value skips Activate.
		/// </summary>
		public Controller SelectedController
		{
			get
			{
				return this.selectedController;
			}
			set
			{
				if (this.selectedController == value) return;
				if (value != null && !value.Activate ()) return;

				// this factory has changed
				foreach (ToolStripItem item in this.toolStrip.Items)
				{
					ToolStripButton button = item as ToolStripButton;
					if (button == null) continue;

					button.Checked = (button.Tag as Controller == value);
				}

				this.selectedController = value;
				this.InvalidateControllers ();
				this.InvalidateTitle ();
			}
		}

		/// <summary>
		/// Matches the exact runtime type, so a subclass instance is not found; returns the first
		/// match, or null when none matches.
		/// </summary>
		public Controller GetController (Type type)
		{
			foreach (Controller controller in this.Controllers)
				if (controller.GetType () == type) return controller;
			return null;
		}
		
		/// <summary>
		/// Rebuilds the header texts from the selected controller's current widgets: three texts
		/// when left, fill and right all exist, the fill text alone when only fill exists, and no
		/// change otherwise.
		/// </summary>
		public void InvalidateControllerWidgetTitle (Controller.Widget widget)
		{
            Controller.Widget leftWidget = (this.selectedController != null) ? this.selectedController.GetWidget(DockStyle.Left) : null;
            Controller.Widget fillWidget = (this.selectedController != null) ? this.selectedController.GetWidget(DockStyle.Fill) : null;
            Controller.Widget rightWidget = (this.selectedController != null) ? this.selectedController.GetWidget(DockStyle.Right) : null;

			if (leftWidget != null && fillWidget != null && rightWidget != null)
				this.headerView.Invalidate (leftWidget.Text, fillWidget.Text, rightWidget.Text);
			else if (fillWidget != null)
				this.headerView.Invalidate (null, fillWidget.Text, null);
		}

		public void InvalidateControllers ()
		{
			this.InvalidateControllers (null);
		}

		/// <summary>
		/// Lays out the selected controller's widgets with redraw and layout suspended. With all
		/// three widgets the shared columnView hosts them; with only a fill widget it fills
		/// contentView directly; otherwise contentView is emptied. Existing hosts are reused, so
		/// repeating the call for the same controller does not re-add controls.
		/// </summary>
		public void InvalidateControllers (EventHandler handler)
		{
			Controller.Widget leftWidget = (this.selectedController != null) ? this.selectedController.GetWidget (DockStyle.Left) : null;
			Controller.Widget fillWidget = (this.selectedController != null) ? this.selectedController.GetWidget (DockStyle.Fill) : null;
			Controller.Widget rightWidget = (this.selectedController != null) ? this.selectedController.GetWidget (DockStyle.Right) : null;
            
			this.SuspendRedraw ();
            this.SuspendLayout();
            this.contentView.SuspendLayout();

			if (leftWidget != null && fillWidget != null && rightWidget != null)
            {
	            // contentView is cleared only when columnView is not already in it, so switching
	            // between three-column controllers does not remove and re-add it.
	            if (!this.contentView.Controls.Contains(this.columnView))
	            {
                    this.contentView.Controls.Clear();
                    this.contentView.Controls.Add (this.columnView);
	            }
				
	            this.headerView.Invalidate (leftWidget.Text, fillWidget.Text, rightWidget.Text);
	            this.columnView.Items[0].Layout (leftWidget);
	            this.columnView.Items[1].Layout (fillWidget);
	            this.columnView.Items[2].Layout (rightWidget);
            }
			else if (fillWidget != null)
            {
	            if (!this.contentView.Controls.Contains (fillWidget))
	            {
                    // Adding the widget to contentView takes it out of any column panel that held
                    // it, and Clear also removes columnView.
                    fillWidget.Dock = DockStyle.Fill;

                    this.contentView.Controls.Clear();
                    this.contentView.Controls.Add (fillWidget);
	            }
				
				this.headerView.Invalidate (null, fillWidget.Text, null);
            }
			else
            {
                this.contentView.Controls.Clear();
            }

            this.contentView.ResumeLayout(true);
            this.ResumeLayout(true);

	        // Invoked after ResumeLayout, so the handler sees final sizes; its exceptions are
	        // logged instead of stopping the redraw resume below.
	        if (handler != null)
	        {
		        try { handler.Invoke (this, EventArgs.Empty); }
				catch (Exception exception) { Log.Error (exception); }
	        }

			// Widgets are notified while window redraw is still off; the repaint follows in
			// ResumeRedraw.
			if (leftWidget != null) leftWidget.OnResumeRedraw(this);
			if (fillWidget != null) fillWidget.OnResumeRedraw(this);
			if (rightWidget != null) rightWidget.OnResumeRedraw(this);

			this.ResumeRedraw ();
		}

		public void InvalidateTitle ()
		{
			this.Title = (this.selectedController != null) ? this.selectedController.Title : null;
		}

        
		/// <summary>
		/// Creating a SharpZipLib type makes the runtime load that assembly; if it is absent, the
		/// load fails when this method is compiled, which surfaces at its call in OnShown.
		/// </summary>
		protected static void SharpZipLibTest()
		{
			SharpZipBaseException sharpZipTest = new SharpZipBaseException();
		}
        
		/// <summary>
		/// WM_SETREDRAW with 0 stops the window from painting. Calls are not counted, so one
		/// ResumeRedraw undoes any number of them.
		/// </summary>
		public void SuspendRedraw ()
		{
			External.SendMessage (this.Handle, External.WM_SETREDRAW, 0, 0);
		}

		/// <summary>
		/// Turning drawing back on does not repaint what changed meanwhile, so Invalidate and
		/// Refresh force an immediate full paint.
		/// </summary>
		public void ResumeRedraw ()
		{
			External.SendMessage (this.Handle, External.WM_SETREDRAW, 1, 0);
			this.Invalidate ();
			this.Refresh ();
		}

        
        /// <summary>
        /// Control characters 1 to 26 map to the letters a to z, e.g. 17 + 97 - 1 = 113, the code
        /// of q. Any other key falls through to the base handling.
        /// </summary>
        protected override bool ProcessMnemonic(char charCode)
        {
            if (charCode > 0 && charCode <= 26)
            {
                int keyCode = charCode + 97 - 1;
                switch (keyCode)
                {
				case 113: // ctrl + q
					this.Close ();
					return true;
				}
            }
            return base.ProcessMnemonic(charCode);
        }

        protected override void OnShown(EventArgs e)
		{
			base.OnShown (e);

            // Runs only while the preference flag is unset and the AutoUpdate admin check is true.
            // The flag is set afterwards whether this block ran, was skipped or failed.
            if (!Preferences.Current.HotFix_0_91 && AutoUpdate.IsVistaAdmin)
            {
                try
                {
                    string execFolder = Preferences.AppFolder;
                    string[] files = System.IO.Directory.GetFiles(execFolder);
                    // EndsWith checks the suffix without a dot, so any name ending in exe or dll
                    // qualifies.
                    foreach (string file in files)
                        if (file.EndsWith("exe") || file.EndsWith("dll"))
                            AutoUpdate.FixPermissions(file);

                    AutoUpdate.FixPermissions(System.IO.Path.Combine(execFolder, @"et\Evleno.resources.dll"));
                }
                catch (Exception exception) { Log.Error(exception); }
            }
            Preferences.Current.HotFix_0_91 = true;


            // A missing SharpZipLib assembly only produces an alert, and start-up continues.
            try
            {
                MainWindow.SharpZipLibTest();
            }
            catch (Exception)
            {
                Dialogs.AlertDialog.Show(Localized.String["SharpZipLibMissingDialog.Message"], Localized.String["SharpZipLibMissingDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

			// argument support
			if (this.args != null)
			{
                // preferences
                AutoUpdateFrequency updateFrequency = Preferences.Current.AutoUpdateFrequency;
                // Read before args is cleared; any stored uploads are offered for resumption at
                // the end of this block.
                string[] uploads = Preferences.Current.WebUploads;


				if (this.args.Length > 0)
				{
					DocumentController documentController = GetController(typeof(Fenrinix.Gui.Controllers.DocumentController)) as Fenrinix.Gui.Controllers.DocumentController;
					string extension = this.args[0];

					// The first argument is opened only if it is an existing path ending in ord;
					// other arguments are ignored.
					if (documentController != null && File.Exists(extension) && extension.EndsWith("ord"))
					{
						Dialogs.OpenDocumentDialog openDocumentDialog = new Dialogs.OpenDocumentDialog();
						if (openDocumentDialog.Run(extension))
						{
                            documentController.Document = openDocumentDialog.Document;
						}
					}
				}

                // free some memory
				this.args = null;

                // autoupdates
                if (updateFrequency != AutoUpdateFrequency.Never)
                {
                    DateTime lastUpdate = Preferences.Current.LastUpdate;
                    // With no recorded update (DateTime.MinValue) or the every-launch setting, the
                    // check runs immediately.
                    if (lastUpdate == DateTime.MinValue || updateFrequency == AutoUpdateFrequency.EveryLaunch)
                    {
                        // run now
                        AutoUpdate.CheckForUpdates();
                    }
                    else
                    {
                        try
                        {
                            // Fractional days are compared with each threshold: with EveryWeek and
                            // a last update 8.5 days ago, 8.5 >= 7 and a check runs; at 6.9 days
                            // it does not.
                            double delta = DateTime.UtcNow.Subtract(lastUpdate).TotalDays;
                            if ((updateFrequency == AutoUpdateFrequency.EveryDay && delta >= 1) ||
                                (updateFrequency == AutoUpdateFrequency.EveryWeek && delta >= 7) ||
                                (updateFrequency == AutoUpdateFrequency.EveryMonth && delta >= 30))
                            {
                                // run now
                                AutoUpdate.CheckForUpdates();
                            }
                        }
                        catch (Exception exception)
                        {
                            // If the age cannot be computed, the check runs anyway.
                            Log.Error(exception);
                            AutoUpdate.CheckForUpdates();
                        }
                    }
                } // no else needed

                // bring to front
                MainWindow.Current.Activate();

                // show help
                if (Preferences.Current.IsFirstLauch)
                {
					// Calling Activate directly opens the help dialog without changing the
					// selected controller.
					Controller helpController = GetController(typeof(HelpController));
					if (helpController != null) helpController.Activate();
				}

                // begin uploads
                if (uploads != null)
                {
                    // Shown modally, so OnShown returns only after the dialog closes.
                    using (Dialogs.ResumeOrderDialog resumeDialog = new Dialogs.ResumeOrderDialog(uploads))
                        resumeDialog.ShowDialog();
                } // no else needed
			}
		}

		protected void OnLogoBoxClicked (object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Shows the resume dialog for the uploads stored in preferences, or an information alert
		/// when none are stored.
		/// </summary>
		protected void OnToolStripUploadsClicked (object sender, EventArgs e)
		{
            string[] uploads = Preferences.Current.WebUploads;
            if (uploads != null)
            {
                using (Dialogs.ResumeOrderDialog resumeDialog = new Dialogs.ResumeOrderDialog(uploads))
                    resumeDialog.ShowDialog();
            }
            else
            {
                Dialogs.AlertDialog.Show(Localized.String["ResumeOrderNone.Message"], Localized.String["ResumeOrderNone.Title"], MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
		}

		protected void OnToolStripOpenFileClicked(object sender, EventArgs e)
		{
			DocumentController documentController = GetController (typeof(DocumentController)) as DocumentController;
			// The document controller must agree to Deactivate(false) before the open dialog
			// appears; a refusal leaves everything unchanged.
			if (!documentController.Deactivate(false)) return;

			Dialogs.OpenDocumentDialog openDocumentDialog = new Dialogs.OpenDocumentDialog();
			// The dialog receives the document currently shown. On success the new document is
			// assigned and the document controller selected, which calls its Activate if it was
			// not already current.
			if (openDocumentDialog.ShowDialog(documentController.Paginator.Document))
			{
				documentController.Document = openDocumentDialog.Document;
				this.SelectedController = documentController;
			}
		}
        
		/// <summary>
		/// Each controller is asked in list order; the first refusal cancels the close and the rest
		/// are not asked. Only a close that goes ahead saves preferences, which raises
		/// OnPreferencesSaving, then deletes the resource directory and shows any pending update
		/// manifest.
		/// </summary>
		protected void OnMainWindowClosing (object sender, FormClosingEventArgs e)
		{
			foreach (Controller controller in this.Controllers)
			{
				if (controller.Deactivate()) continue;
				e.Cancel = true;
				break;
			}

            if (!e.Cancel)
            {
                Preferences.Current.Save();
                Resource.DeleteDirectory();

                if (Manifest != null) 
                    AutoUpdate.Show(Manifest);

            }
		}


		protected void OnPreferencesSaving (Preferences preferences)
		{
			// Values are stored as strings and parsed back in the constructor; the bool becomes
			// True or False, which bool.TryParse accepts.
			preferences[Keys.Width] = this.Width.ToString();
			preferences[Keys.Height] = this.Height.ToString();
			preferences[Keys.Maximized] = (this.WindowState == FormWindowState.Maximized).ToString();
			preferences[Keys.LeftSplitter] = this.columnView.LeftSplitPosition.ToString();
			preferences[Keys.RightSplitter] = this.columnView.RightSplitPosition.ToString();
		}

		/// <summary>
		/// ItemClicked fires for every item, but only controller buttons carry a Controller in Tag.
		/// Clicking the document button while it is already selected clears the current document if
		/// the controller agrees to deactivate; any other click selects that controller.
		/// </summary>
		protected void OnToolbarItemClicked (object sender, ToolStripItemClickedEventArgs e)
		{
			DocumentController documentController = GetController(typeof(DocumentController)) as DocumentController;
			Controller controller = e.ClickedItem.Tag as Controller;
			if (controller == null) return;
			if (controller.Equals(documentController) && controller.Equals(this.SelectedController))
			{
				if (documentController.Deactivate())
				{
					documentController.Document = null;
				}
			}
			else
			{
				this.SelectedController = controller;
			}
		}

		/// <summary>
		/// With DockStyle.Fill it holds three column panels (left, centre, right) separated by two
		/// draggable splitters; any other style yields a single panel and no splitters.
		/// </summary>
		protected class ColumnView: Panel
		{
			/// <summary>
			/// Owns one docked panel that hosts at most one view at a time.
			/// </summary>
			public class Item
			{
				private Panel container;

				public Item (DockStyle dock)
				{
					this.container = new Panel ();
					this.container.SuspendLayout ();

					this.container.Dock = dock;
					this.container.Size = new System.Drawing.Size (150, 100);

					this.container.ResumeLayout (false);
				}

				public Panel Container
				{
					get
					{
						return this.container;
					}
				}

				/// <summary>
				/// Does nothing if the view is already hosted; otherwise removes the previous view
				/// and docks this one to fill the panel.
				/// </summary>
				public void Layout (Control view)
				{
					if (this.container.Controls.Contains (view)) return;

					view.Dock = DockStyle.Fill;
					this.container.SuspendLayout ();
					this.container.Controls.Clear ();
					this.container.Controls.Add (view);
					this.container.ResumeLayout (true);
				}
			}


			public readonly Item[] Items;
			protected Splitter leftSplitter;
			protected Splitter rightSplitter;

			public ColumnView (DockStyle style)
			{
				this.SuspendLayout ();
				this.Size = new System.Drawing.Size(472, 299);

				if (style == DockStyle.Fill)
				{
					this.Items = new Item[]
					{
						new Item (DockStyle.Left),
						new Item (DockStyle.Fill),
						new Item (DockStyle.Right)
					};

					this.leftSplitter = new Splitter();
					this.leftSplitter.Dock = DockStyle.Left;
					this.leftSplitter.Location = new System.Drawing.Point(140, 0);
					// The left column cannot shrink below 140 pixels, and the area beside it keeps
					// at least 150.
					this.leftSplitter.MinExtra = 150;
					this.leftSplitter.MinSize = 140;
					this.leftSplitter.Size = new System.Drawing.Size (2, 299);
					this.leftSplitter.TabIndex = 0;
					this.leftSplitter.TabStop = false;

					this.rightSplitter = new Splitter();
					this.rightSplitter.Dock = DockStyle.Right;
					this.rightSplitter.Location = new System.Drawing.Point(330, 0);
					this.rightSplitter.MinExtra = 150;
					// The right column keeps at least 150 pixels, as does the area beside it.
					this.rightSplitter.MinSize = 150;
					this.rightSplitter.Size = new System.Drawing.Size (2, 299);
					this.rightSplitter.TabIndex = 1;
					this.rightSplitter.TabStop = false;

					this.Controls.Add (this.leftSplitter);
					this.Controls.Add (this.rightSplitter);
					this.Controls.Add (this.Items[1].Container);
					this.Controls.Add (this.Items[2].Container);
					this.Controls.Add (this.Items[0].Container);
				}
				else
				{
					this.leftSplitter = null;
					this.rightSplitter = null;
					this.Items = new Item[] { new Item (style) };
					
					this.Controls.Add (this.Items[0].Container);
				}

				this.ResumeLayout (false);
			}

            public Splitter LeftSplitter { get { return this.leftSplitter; } }
            public Splitter RightSplitter { get { return this.rightSplitter; } }
			/// <summary>
			/// These need a ColumnView built with DockStyle.Fill, because the splitters are null
			/// otherwise.
			/// </summary>
			public int LeftSplitPosition { set { this.leftSplitter.SplitPosition = value; } get { return this.leftSplitter.SplitPosition; } }
			public int RightSplitPosition { set { this.rightSplitter.SplitPosition = value; } get { return this.rightSplitter.SplitPosition; } }
		}

		/// <summary>
		/// Base for the toolbar-selectable modes. MainWindow calls Activate before selecting one
		/// and Deactivate before closing, and InvalidateControllers lays out the left, fill and
		/// right widgets returned by GetWidget(DockStyle).
		/// </summary>
		public abstract class Controller
		{
			public readonly MainWindow Window;
			public readonly List<Widget> Widgets;
	
			public Controller (MainWindow window)
			{
				this.Window = window;
				this.Widgets = new List<Widget> ();
			}

			public abstract Image Image { get; }
			public abstract string Text { get; }
			/// <summary>
			/// Null by default, which leaves the window title unchanged when this controller is
			/// selected.
			/// </summary>
			public virtual string Title { get { return null; } }
			public virtual string ToolTipText { get { return this.Text; } }

			/// <summary>
			/// Returning null for every style, as here, makes InvalidateControllers clear the
			/// content area.
			/// </summary>
			public virtual Widget GetWidget (DockStyle style)
			{
				return null;
			}

			/// <summary>
			/// Searches only the Widgets list and matches the exact type.
			/// </summary>
			public Widget GetWidget (Type type)
			{
				foreach (Widget widget in this.Widgets)
					if (widget.GetType () == type) return widget;
				return null;
			}

			/// <summary>
			/// Returns the widgets in left, fill, right order, skipping any that are null.
			/// </summary>
			public Widget[] GetWidgets ()
			{
				List<Widget> layout = new List<Widget> ();
			
				Widget widget;
				if ((widget = this.GetWidget (DockStyle.Left)) != null) layout.Add (widget);
				if ((widget = this.GetWidget (DockStyle.Fill)) != null) layout.Add (widget);
				if ((widget = this.GetWidget (DockStyle.Right)) != null) layout.Add (widget);

				return layout.ToArray ();
			}

			/// <summary>
			/// Returning false keeps MainWindow from selecting this controller.
			/// </summary>
			public virtual bool Activate ()
			{
				return true;
			}

			/// <summary>
			/// Only widgets in the Widgets list are consulted; any one whose CanClose is false
			/// blocks deactivation, and an empty list allows it.
			/// </summary>
			public virtual bool Deactivate ()
			{
				foreach (Widget widget in this.Widgets)
					if (!widget.CanClose) return false;
				return true;
			}

			public abstract class Widget: UserControl
			{
				public Widget()
				{
				}

				/// <summary>
				/// Returning false lets a widget block its controller's Deactivate and therefore
				/// the window's close.
				/// </summary>
				public virtual bool CanClose { get { return true; } }
				/// <summary>
				/// Called from InvalidateControllers after layout, while window redraw is still
				/// off.
				/// </summary>
				public virtual void OnResumeRedraw(MainWindow window) { }
			}

			public abstract class Widget<T>: Widget
			{
				public readonly T Controller;

				public Widget (T controller)
				{
					this.Controller = controller;
				}
				
				/// <summary>
				/// Does nothing when T is not a Controller type; otherwise asks the owning window
				/// to refresh the header texts.
				/// </summary>
				public void InvalidateTitle ()
				{
					Controller controller = this.Controller as Controller;
					if (controller == null) return;
					controller.Window.InvalidateControllerWidgetTitle (this);
				}
			}
		}
	}
}
