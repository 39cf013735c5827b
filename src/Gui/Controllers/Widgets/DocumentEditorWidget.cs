/*
 * Hosts the editing document view, a tab control of editing tools above it, and a splitter between
 * them. The view's display switches, the splitter position and the tool size are read from
 * Preferences.Current under the Keys strings and written back when preferences save. Values travel
 * as strings, so a missing or unparsable entry falls back to a built-in default. The first
 * OnResumeRedraw finishes setup once: it restores the splitter, tells each tool it has been drawn,
 * and subscribes to saving. Document changes are forwarded to every tool tab.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Fenrinix.Gui.Controllers.Widgets.Tools;
using Fenrinix.Gui.Dialogs;

namespace Fenrinix.Gui.Controllers.Widgets
{
    /// <summary>
    /// Represents a document editor widget.
    /// </summary>
    public class DocumentEditorWidget: DocumentWidget
    {
        #region Private Classes

        /// <summary>
        /// The same key is used for reading at start-up and for writing on save, so renaming one
        /// abandons the value already stored under it.
        /// </summary>
        private class Keys
        {
            public const string ShowGrid = "MainWindow.ManagerPane.Editor.Grid";
            public const string ShowNavigator = "MainWindow.ManagerPane.Editor.Navigator";
            public const string ShowPageNumbers = "MainWindow.ManagerPane.Editor.PageNumbers";
            public const string SnapToGuides = "MainWindow.ManagerPane.Editor.SnapToGuides";
            public const string DuplexMode = "MainWindow.ManagerPane.Editor.DuplexMode";
            public const string Splitter = "MainWindow.ManagerPane.Editor.Splitter";
            public const string ToolSize = "MainWindow.ManagerPane.Editor.ToolSize";
        }

        #endregion

        #region Public Classes

        /// <summary>
        /// Represents an editor tool.
        /// </summary>
        public abstract class Tool: TabPage
        {
            #region Fields

            /// <summary>
            /// The widget that created this tool.
            /// </summary>
            public readonly DocumentEditorWidget Widget;

            #endregion

            #region Protected Constructors

            /// <summary>
            /// Initializes a new instance of the <see cref="Tool"/> class.
            /// </summary>
            /// <param name="widget">The widget that created this tool</param>
            public Tool(DocumentEditorWidget widget): base() {
                Dock = DockStyle.Fill;
                Widget = widget;
            }

            #endregion

            #region Public Virtual Methods

            /// <summary>
            /// Called by the widget on every document change, for each tab page that is a Tool; the
            /// default ignores it.
            /// </summary>
            public virtual void OnDocumentChanged(Core.Document document, Core.DocumentEventArgs e) {}

            /// <summary>
            /// Called once, from the widget's first OnResumeRedraw, after the window has been
            /// drawn.
            /// </summary>
            public virtual void OnDrawnFirstTime(MainWindow window) {}

            #endregion
        }

        #endregion

        #region Public Fields

        /// <summary>
        /// Its Value is restored from Keys.ToolSize in the constructor and saved back under the
        /// same key.
        /// </summary>
        public readonly Views.Specialized.PopUpScaleSliderDataSource SliderDataSource;

        #endregion

        #region Protected Fields

        protected TabControl tools;
        protected Splitter splitter;
        protected Views.Specialized.DocumentView view;
        /// <summary>
        /// Stays false until the first OnResumeRedraw has run its one-time setup.
        /// </summary>
        protected bool loaded;

        #endregion

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentEditorWidget"/> class.
        /// </summary>
        /// <param name="controller">The controller</param>
        public DocumentEditorWidget(DocumentController controller): base(controller) {
            Preferences preferences = Preferences.Current;

            SliderDataSource = new Views.Specialized.PopUpScaleSliderDataSource(64, 192);

            int toolSize;
            // A missing or non-numeric stored size keeps whatever Value the data source starts
            // with.
            if(int.TryParse(preferences[Keys.ToolSize], out toolSize)) {
                SliderDataSource.Value = toolSize;
            }

            loaded = false;

            #region 'tools'

            tools = new TabControl();
            tools.SuspendLayout();
            tools.Controls.Add(new LayoutTool(this));
            tools.Controls.Add(new EffectTool(this));
            tools.Controls.Add(new BackgroundTool(this));
            tools.Controls.Add(new OrnamentTool(this));
            tools.Controls.Add(new ObjectTool(this));
            // Index 2 is the third tab added, BackgroundTool, which is selected at start-up.
            tools.SelectedIndex = 2;
            tools.Size = new Size(300, 150);
            tools.Dock = DockStyle.Top;
            tools.ResumeLayout(false);

            #endregion
            #region 'splitter'

            splitter = new Splitter();
            splitter.Dock = DockStyle.Top;
            splitter.Location = new Point(0, 150);
            splitter.MinExtra = 181;
            splitter.MinSize = 150;
            splitter.Size = new System.Drawing.Size(150, 1);
            splitter.TabIndex = 1;
            splitter.TabStop = false;

            #endregion
            #region 'view'

            view = new Views.Specialized.DocumentView();
            view.HasHorizontalScroller = true;
            view.HasVerticalScroller = true;

            bool result;
            // A switch takes its default when its entry is missing or is not "True"/"False": the
            // grid starts off and the other four start on. bool.ToString in OnPreferencesSaving
            // writes exactly the strings TryParse accepts here.
            view.HasGrid = bool.TryParse(preferences[Keys.ShowGrid], out result)? result: false;
            view.HasNavigator = bool.TryParse(preferences[Keys.ShowNavigator], out result)? result: true;
            view.HasPageNumbers = bool.TryParse(preferences[Keys.ShowPageNumbers], out result)? result: true;
            view.SnapToGuides = bool.TryParse(preferences[Keys.SnapToGuides], out result)? result: true;
            view.DuplexMode = bool.TryParse(preferences[Keys.DuplexMode], out result)? result: true;
            
            view.HasZoomBox = true;
            view.DoubleBuffer = true;
            view.Dock = DockStyle.Fill;
            view.Location = new Point(4, 0);
            view.Size = new Size(300, 150);
            view.TabIndex = 0;
            view.OpenClicked += OnOpenClicked;
            view.SaveClicked += OnSaveClicked;
            view.UseMnemonic = true;

            // The view renders the controller's paginator, the same object whose Document the open
            // and save handlers use.
            view.Paginator = Controller.Paginator;

            #endregion
            #region 'editor'

            SuspendLayout();
            Controls.Add(splitter);
            Controls.Add(view);
            Controls.Add(view.ToolStrip);
            Controls.Add(tools);
            Padding = new Padding(2, 0, 2, 0);
            Size = new Size(300, 331);
            Text = Localized.String["Tools.Info"];
            ResumeLayout(false);

            #endregion
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets whether the controller may be closed.
        /// </summary>
        public override bool CanClose {
            get {
                // Because this getter ends any running operation, even asking CanClose has an
                // effect, though the answer is always true.
                view.Complete(); // end any current operations
                return true;
            }
        }

        public Views.Specialized.DocumentView View {
            get {
                return view;
            }
        }

        #endregion

        #region Public Methods

        public override void OnDocumentChanged(Core.Document document, Core.DocumentEventArgs e) {
            foreach(TabPage obj in tools.TabPages) {
                Tool tool = obj as Tool;
                // Tab pages that are not Tool instances are skipped.
                if(tool != null) {
                    tool.OnDocumentChanged(document, e);
                }
            }
        }

        #endregion

        #region Protected Methods

        protected void OnOpenClicked(object sender, EventArgs e) {
            // Nothing is shown unless Controller.Deactivate(false) returns true. A cancelled open
            // dialog keeps the current document.
            if(Controller.Deactivate(false)) {
                OpenDocumentDialog dialog = new OpenDocumentDialog();
                if(dialog.ShowDialog(Controller.Paginator.Document)) {
                    Controller.Document = dialog.Document;
                }
            }
        }

        protected override void OnParentChanged(EventArgs e) {
            // OptimizeResizing is on only while the widget sits in a parent.
            view.OptimizeResizing = (Parent != null);
            base.OnParentChanged(e);
        }

        protected override void Dispose(bool disposing) {
            if(disposing) {
                // Saving is subscribed in the first OnResumeRedraw, not in the constructor, so
                // this removal pairs with that one subscription.
                Preferences.Current.Saving -= OnPreferencesSaving;
            }
            base.Dispose(disposing);
        }

        protected void OnPreferencesSaving(Preferences preferences) {
            preferences[Keys.ShowGrid] = view.HasGrid.ToString();
            preferences[Keys.ShowPageNumbers] = view.HasPageNumbers.ToString();
            preferences[Keys.ShowNavigator] = view.HasNavigator.ToString();
            preferences[Keys.SnapToGuides] = view.SnapToGuides.ToString();
            preferences[Keys.DuplexMode] = view.DuplexMode.ToString();
            preferences[Keys.Splitter] = splitter.SplitPosition.ToString();
            preferences[Keys.ToolSize] = SliderDataSource.Value.ToString();
        }

        public override void OnResumeRedraw(MainWindow window) {
            if(!loaded) {
                Preferences preferences = Preferences.Current;
                // loaded is set before the work starts, so if a tool's OnDrawnFirstTime throws,
                // the setup is not retried on later redraws.
                loaded = true;

                int splitPosition;
                if(int.TryParse(preferences[Keys.Splitter], out splitPosition)) {
                    splitter.SplitPosition = splitPosition;
                }

                foreach(TabPage obj in tools.TabPages) {
                    Tool tool = obj as Tool;
                    if(tool != null) {
                        tool.OnDrawnFirstTime(window);
                    }
                }

                // Subscribing last means that a preferences save before the first draw leaves the
                // stored entries untouched. It does not write the splitter position from before
                // its restore.
                preferences.Saving += OnPreferencesSaving;
            }
        }

        protected void OnSaveClicked(object sender, EventArgs e) {
            Core.Document document = Controller.Paginator.Document;
            // Only a confirmed save clears the undo history and refreshes the window title.
            if(new SaveDocumentDialog(document).ShowDialog()) {
                document.ClearUndo();
                Controller.Window.InvalidateTitle();
            }
        }

        #endregion
    }
}
