/*
 * Defines the main window's controllers for the basket, document management, preferences and
 * updates, each taking its toolbar image, tooltip and caption from localized resources. Activate
 * runs each controller's entry work: the basket requires login and offers to drop invalid order
 * items, while preferences and updates run a modal dialog and return false. DocumentController
 * keeps the open document in a screen paginator. Setting Document disposes the old document, opens
 * the new one and sets how many pages one index step shows, and GetWidget then picks the docked
 * widgets by whether a document is attached. Deactivate asks to save a dirty document before it is
 * closed.
 */
namespace Fenrinix.Gui.Controllers {
    /// <summary>
    /// Basket controller: Activate needs stored credentials and settles pending invalid order
    /// items, and only the Fill position gets a widget.
    /// </summary>
    public class OrderController: MainWindow.Controller {
        public OrderController(MainWindow window) : base(window) {
        }

        /// <summary>
        /// Looked up through GetWidget(Type); an OrderWidget is created and added to Widgets only
        /// when that lookup returns null. Every widget property of DocumentController uses the same
        /// get-or-create pattern.
        /// </summary>
        public Fenrinix.Gui.Controllers.Widgets.OrderWidget OrderWidget {
            get {
                MainWindow.Controller.Widget widget = this.GetWidget(typeof(Fenrinix.Gui.Controllers.Widgets.OrderWidget));

                if (widget == null) {
                    widget = new Fenrinix.Gui.Controllers.Widgets.OrderWidget(this);
                    this.Widgets.Add(widget);
                }

                return widget as Fenrinix.Gui.Controllers.Widgets.OrderWidget;
            }
        }

        public override System.Drawing.Image Image {
            get { return Fenrinix.Localized.Image["Basket.Medium"]; }
        }

        public override string ToolTipText {
            get { return Fenrinix.Localized.String["Basket.Hint"]; }
        }

        public override string Text {
            get { return Fenrinix.Localized.String["Basket.Action"]; }
        }

        /// <summary>
        /// Handler for the login dialog's TryClose event. It returns true only for a non-null
        /// credential that UserEditorDialog.Validate accepts, and stores that credential in
        /// PCredentials first. A null or rejected credential returns false and leaves the
        /// preferences untouched.
        /// </summary>
        protected bool OnLoginDialogClosing(Fenrinix.Gui.Dialogs.UserLoginDialog dialog, Fenrinix.Core.Net.WebCredential credential) {
            if (credential != null && Dialogs.UserEditorDialog.Validate(credential)) {
                Preferences.Current.PCredentials = credential;
                return true;
            }

            return false;
        }

        public override bool Activate() {
            // Preloads the shopping cart data before any login or prompt is shown.
            Dialogs.PreloadDialog.Show(Preferences.Properties.ShoppingCart);

            // Without stored credentials the login dialog is shown modally, and the check is
            // repeated after it closes. If SCredentials is still null, activation fails and the
            // invalid-item prompt below is never reached.
            if (Preferences.Current.SCredentials == null) {
                using (Dialogs.UserLoginDialog dialog = new Dialogs.UserLoginDialog()) {
                    dialog.TryClose += new Dialogs.UserLoginDialogTryCloseEventHandler(this.OnLoginDialogClosing);
                    dialog.ShowDialog();
                }

                if (Preferences.Current.SCredentials == null) {
                    return false;
                }
            }

            // Invalid items are named in one prompt and then either removed or kept. Errors is
            // cleared in both cases, so the same items are not offered again on the next
            // activation.
            if (Preferences.Current.Order.Errors.Count > 0) {
                Order order = Preferences.Current.Order;
                string errorDataLabels = "";

                // Joins the quoted locations: items after the first get a comma before them, and
                // the last one gets the localized "and". With locations A, B and C the label
                // becomes "A", "B" and "C"; a single item gives just "A".
                for (int a = 0; a < order.Errors.Count; a++) {
                    if (a > 0) {
                        if (a + 1 == order.Errors.Count) {
                            errorDataLabels += " " + Fenrinix.Localized.String["and.Info"] + " ";
                        } else {
                            errorDataLabels += ", ";
                        }
                    }

                    errorDataLabels += string.Format("\"{0}\"", order.Errors[a].Attributes.Location);
                }

                // Button2 makes No the default answer, so pressing Enter keeps the items.
                System.Windows.Forms.DialogResult dialogResult = Dialogs.AlertDialog.Show(string.Format(Localized.String["ConfirmInvalidOrderItemsDeleteDialog.Message"], errorDataLabels), Localized.String["ConfirmInvalidOrderItemsDeleteDialog.Title"], System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button2);

                switch (dialogResult) {
                    case System.Windows.Forms.DialogResult.Yes:
                        // Only the items listed in Errors are removed from the order, and
                        // Invalidate runs once after all the removals.
                        foreach (Order.DataItem item in order.Errors) {
                            order.Remove(item);
                        }

                        order.Invalidate();
                        break;

                    case System.Windows.Forms.DialogResult.No:
                        break;
                }

                order.Errors.Clear();
            }

            return true;
        }

        /// <summary>
        /// The basket provides only a centre widget; every other dock position gets null.
        /// </summary>
        public override MainWindow.Controller.Widget GetWidget(System.Windows.Forms.DockStyle style) {
            switch (style) {
                case System.Windows.Forms.DockStyle.Fill:
                    return this.OrderWidget;
            }

            return null;
        }
    }

    /// <summary>
    /// Holds the edited document through its paginator and switches the docked widgets between an
    /// editing layout and a start layout, depending on whether a document is attached.
    /// </summary>
    public class DocumentController: MainWindow.Controller {
        /// <summary>
        /// Owner of the current document: Document, Title, GetWidget and Deactivate all read it
        /// from here.
        /// </summary>
        protected Fenrinix.Core.Paginators.ScreenPaginator paginator;

        public DocumentController(MainWindow window) : base(window) {
            // The change subscription is made once here, so OnPaginatorDocumentChanged receives
            // the paginator's document changes for the controller's lifetime.
            this.paginator = new DocumentViewPaginator();
            this.paginator.DocumentChanged += new Fenrinix.Core.DocumentEventHandler(this.OnPaginatorDocumentChanged);
        }

        public Fenrinix.Gui.Controllers.Widgets.ActionsWidget ActionsWidget {
            get {
                MainWindow.Controller.Widget widget = this.GetWidget(typeof(Fenrinix.Gui.Controllers.Widgets.ActionsWidget));

                if (widget == null) {
                    widget = new Fenrinix.Gui.Controllers.Widgets.ActionsWidget(this);
                    this.Widgets.Add(widget);
                }

                return widget as Fenrinix.Gui.Controllers.Widgets.ActionsWidget;
            }
        }

        public Fenrinix.Gui.Controllers.Widgets.DocumentActionsWidget DocumentActionsWidget {
            get {
                MainWindow.Controller.Widget widget = this.GetWidget(typeof(Fenrinix.Gui.Controllers.Widgets.DocumentActionsWidget));

                if (widget == null) {
                    widget = new Fenrinix.Gui.Controllers.Widgets.DocumentActionsWidget(this);
                    this.Widgets.Add(widget);
                }

                return widget as Fenrinix.Gui.Controllers.Widgets.DocumentActionsWidget;
            }
        }

        public Fenrinix.Gui.Controllers.Widgets.DocumentPhotosWidget DocumentPhotosWidget {
            get {
                MainWindow.Controller.Widget widget = this.GetWidget(typeof(Fenrinix.Gui.Controllers.Widgets.DocumentPhotosWidget));

                if (widget == null) {
                    widget = new Fenrinix.Gui.Controllers.Widgets.DocumentPhotosWidget(this);
                    this.Widgets.Add(widget);
                }

                return widget as Fenrinix.Gui.Controllers.Widgets.DocumentPhotosWidget;
            }
        }

        public Fenrinix.Gui.Controllers.Widgets.DocumentEditorWidget DocumentEditorWidget {
            get {
                MainWindow.Controller.Widget widget = this.GetWidget(typeof(Fenrinix.Gui.Controllers.Widgets.DocumentEditorWidget));

                if (widget == null) {
                    widget = new Fenrinix.Gui.Controllers.Widgets.DocumentEditorWidget(this);
                    this.Widgets.Add(widget);
                }

                return widget as Fenrinix.Gui.Controllers.Widgets.DocumentEditorWidget;
            }
        }

        public Fenrinix.Gui.Controllers.Widgets.PhotoLibraryWidget PhotoLibraryWidget {
            get {
                MainWindow.Controller.Widget widget = this.GetWidget(typeof(Fenrinix.Gui.Controllers.Widgets.PhotoLibraryWidget));

                if (widget == null) {
                    widget = new Fenrinix.Gui.Controllers.Widgets.PhotoLibraryWidget(this);
                    this.Widgets.Add(widget);
                }

                return widget as Fenrinix.Gui.Controllers.Widgets.PhotoLibraryWidget;
            }
        }

        public Fenrinix.Gui.Controllers.Widgets.WebBrowserWidget WebBrowserWidget {
            get {
                MainWindow.Controller.Widget widget = this.GetWidget(typeof(Fenrinix.Gui.Controllers.Widgets.WebBrowserWidget));

                if (widget == null) {
                    widget = new Fenrinix.Gui.Controllers.Widgets.WebBrowserWidget(this);
                    this.Widgets.Add(widget);
                }

                return widget as Fenrinix.Gui.Controllers.Widgets.WebBrowserWidget;
            }
        }

        public Fenrinix.Gui.Controllers.Widgets.PhotoListWidget PhotoListWidget {
            get {
                MainWindow.Controller.Widget widget = this.GetWidget(typeof(Fenrinix.Gui.Controllers.Widgets.PhotoListWidget));

                if (widget == null) {
                    widget = new Fenrinix.Gui.Controllers.Widgets.PhotoListWidget(this);
                    this.Widgets.Add(widget);
                }

                return widget as Fenrinix.Gui.Controllers.Widgets.PhotoListWidget;
            }
        }

        public Fenrinix.Core.Paginators.ScreenPaginator Paginator {
            get { return this.paginator; }
        }

        /// <summary>
        /// The getter returns whatever the paginator holds. The setter detaches and disposes the
        /// old document and opens and attaches the new one; assigning the document already held, or
        /// null when none is held, does nothing.
        /// </summary>
        public Fenrinix.Core.Document Document {
            get {
                return this.paginator.Document;
            }

            set {
                Fenrinix.Core.Document previousDocument = this.paginator.Document;

                if (!object.Equals(previousDocument, value)) {
                    if (previousDocument != null) {
                        // The index is reset while the old document still gives it a view, and the
                        // document is detached before Dispose, so the paginator never holds a
                        // disposed document.
                        this.paginator.SelectedIndex = 0;
                        this.paginator.Document = null;
                        previousDocument.Dispose();
                    }

                    // From here on the variable holds the incoming document.
                    previousDocument = value;

                    if (previousDocument != null) {
                        // A document whose Open returns false is never attached, so the paginator
                        // stays empty, yet the controllers are still invalidated below.
                        if (previousDocument.Open()) {
                            // Pages per index step: 1 for every poster style, 2 for photobooks, 1
                            // for folded postcards and 2 for unfolded ones, and 2 for calendars in
                            // duplex view or 1 otherwise. Any other style keeps the previous
                            // value. PagesPerIndex is set before the document is attached.
                            switch (previousDocument.Style) {
                                case Fenrinix.Core.DocumentStyle.Poster:
                                case Fenrinix.Core.DocumentStyle.PosterPaper:
                                case Fenrinix.Core.DocumentStyle.PosterKapa5:
                                case Fenrinix.Core.DocumentStyle.PosterKapa10:
                                case Fenrinix.Core.DocumentStyle.PosterCanvas:
                                    this.paginator.PagesPerIndex = 1;
                                    break;

                                case Fenrinix.Core.DocumentStyle.Postcard:
                                    this.paginator.PagesPerIndex = (previousDocument.IsFolded ? 1 : 2);
                                    break;

                                case Fenrinix.Core.DocumentStyle.Photobook:
                                    this.paginator.PagesPerIndex = 2;
                                    break;

                                case Fenrinix.Core.DocumentStyle.Photocalendar:
                                    // Reading DocumentEditorWidget here creates that widget if it
                                    // does not exist yet.
                                    this.paginator.PagesPerIndex = (DocumentEditorWidget.View.DuplexMode ? 2 : 1);
                                    break;
                            }

                            this.paginator.Document = previousDocument;
                        }

                        // Controllers are invalidated whether or not a document ended up attached,
                        // and the title is refreshed after either branch.
                        this.Window.InvalidateControllers();
                    } else {
                        this.Window.InvalidateControllers();
                    }

                    this.Window.InvalidateTitle();
                }
            }
        }

        public override System.Drawing.Image Image {
            get { return Localized.Image["Manager.Medium"]; }
        }

        public override string ToolTipText {
            get { return Localized.String["Manager.Hint"]; }
        }

        public override string Text {
            get { return Localized.String["Manager.Action"]; }
        }

        /// <summary>
        /// Deactivation without arguments passes close = true, so a dirty document is closed once
        /// its prompt has been resolved.
        /// </summary>
        public override bool Deactivate() {
            return this.Deactivate(true);
        }

        /// <summary>
        /// Uses the localized close confirmation with Yes, No and Cancel buttons.
        /// </summary>
        public bool Deactivate(bool close) {
            return this.Deactivate(Localized.String["ConfirmDocumentCloseDialog.Title"], Localized.String["ConfirmDocumentCloseDialog.Message"], System.Windows.Forms.MessageBoxButtons.YesNoCancel, close);
        }

        public bool Deactivate(string title, string message, System.Windows.Forms.MessageBoxButtons buttons, bool close) {
            // The document is captured before base.Deactivate runs. If the base refuses, false is
            // returned without any prompt.
            Fenrinix.Core.Document currentDocument = this.paginator.Document;
            bool result = base.Deactivate();

            if (result && currentDocument != null) {
                // Only a dirty document is prompted for, cleared of undo history and optionally
                // closed; a clean document is left as it is and stays attached to the paginator.
                if (currentDocument.IsDirty) {
                    switch (Dialogs.AlertDialog.Show(message, title, buttons, System.Windows.Forms.MessageBoxIcon.Exclamation, System.Windows.Forms.MessageBoxDefaultButton.Button1)) {
                        case System.Windows.Forms.DialogResult.OK:
                        case System.Windows.Forms.DialogResult.Yes:
                            // On Yes or OK, saving is required: if the save dialog returns false,
                            // deactivation is refused and the document keeps its undo history.
                            if (!new Dialogs.SaveDocumentDialog(currentDocument).ShowDialog()) {
                                return false;
                            }
                            break;

                        case System.Windows.Forms.DialogResult.Cancel:
                            return false;

                        // No discards the changes without saving but still goes on to clear the
                        // undo history and close.
                        case System.Windows.Forms.DialogResult.No:
                            break;
                    }

                    currentDocument.ClearUndo();

                    if (close) {
                        currentDocument.Close();

                        if (currentDocument.Location == null) {
                            currentDocument.Location = "";
                        }
                    }
                }
            }

            // Once any prompt has been resolved, the base result is returned unchanged.
            return result;
        }

        /// <summary>
        /// With a document: photos on the left, editor in the centre, actions on the right. Without
        /// one: the create and open actions on the left, the start page in the centre and the
        /// library's photos on the right.
        /// </summary>
        public override MainWindow.Controller.Widget GetWidget(System.Windows.Forms.DockStyle style) {
            Fenrinix.Core.Document document = this.paginator.Document;

            if (document != null) {
                switch (style) {
                    case System.Windows.Forms.DockStyle.Left:
                        return this.DocumentPhotosWidget;

                    case System.Windows.Forms.DockStyle.Fill:
                        return this.DocumentEditorWidget;

                    case System.Windows.Forms.DockStyle.Right:
                        return this.DocumentActionsWidget;
                }
            }

            if (document == null) {
                switch (style) {
                    case System.Windows.Forms.DockStyle.Left:
                        return this.ActionsWidget;

                    case System.Windows.Forms.DockStyle.Fill:
                        return this.WebBrowserWidget;

                    case System.Windows.Forms.DockStyle.Right:
                        return this.PhotoListWidget;
                }
            }

            // Top, Bottom, None and any other dock style get null in both layouts.
            return null;
        }

        /// <summary>
        /// Built from the document's location and dirty flag by Localized.DocumentTitle, and empty
        /// with no document. The Document setter refreshes it through Window.InvalidateTitle.
        /// </summary>
        public override string Title {
            get {
                Fenrinix.Core.Document document = this.paginator.Document;

                if (document != null) {
                    return Localized.DocumentTitle(document.Location, document.IsDirty);
                }

                return "";
            }
        }

        /// <summary>
        /// A paper change on a postcard re-applies the same folded/unfolded page count that the
        /// Document setter uses. The change is then passed to each DocumentWidget in Widgets, along
        /// with the paginator's current document rather than the event's document argument.
        /// </summary>
        protected void OnPaginatorDocumentChanged(Fenrinix.Core.Document document, Fenrinix.Core.DocumentEventArgs e) {
            if (document != null && document.Style == Fenrinix.Core.DocumentStyle.Postcard && e.PaperDidChange) {
                this.paginator.PagesPerIndex = (document.IsFolded ? 1 : 2);
            }

            foreach (Widget widget in this.Widgets) {
                if (widget is Fenrinix.Gui.Controllers.Widgets.DocumentWidget) {
                    ((Fenrinix.Gui.Controllers.Widgets.DocumentWidget) widget).OnDocumentChanged(this.paginator.Document, e);
                }
            }
        }
    }

    /// <summary>
    /// Toolbar entry that opens the preferences dialog modally.
    /// </summary>
    public class PreferencesController: MainWindow.Controller {
        public PreferencesController(MainWindow window): base(window) {
        }

        public override System.Drawing.Image Image {
            get { return Localized.Image["Settings.Medium"]; }
        }

        public override string ToolTipText {
            get { return Localized.String["Settings.Hint"]; }
        }

        public override string Text {
            get { return Localized.String["Settings.Action"]; }
        }

        /// <summary>
        /// Returns false once the dialog closes, whatever the dialog's result.
        /// </summary>
        public override bool Activate() {
            new Fenrinix.Gui.Dialogs.PreferencesDialog().ShowDialog();
            return false;
        }
    }

    /// <summary>
    /// Refreshes the product catalogue and checks for an application update behind a cancelable
    /// progress dialog.
    /// </summary>
    public class UpdateController: MainWindow.Controller {
        public UpdateController(MainWindow window) : base(window) {
        }

        public override System.Drawing.Image Image {
            get { return Localized.Image["Update.Medium"]; }
        }

        public override string ToolTipText {
            get { return Localized.String["Update.Hint"]; }
        }

        public override string Text {
            get { return Localized.String["Update.Action"]; }
        }

        public override bool Activate() {
            // State carries results from OnProgress back here: Run receives it, and the handler
            // casts its contextInfo back to State.
            State state = new State();

            using (Dialogs.ProgressDialog dialog = Dialogs.ProgressDialog.CreateIndefiniteCancelable(new Dialogs.ProgressHandler(this.OnProgress))) {
                dialog.InfoText = Fenrinix.Localized.String["UpdateProductsInProgress.Info"];
                dialog.InfoImage = Dialogs.ProgressDialog.GenericImage;

                // Results are applied only when the dialog ends with OK. Products replace the
                // stored ones only if they were fetched, and the update runs only when a manifest
                // arrived and AutoUpdate.Confirm accepts it.
                if (dialog.Run(state) == System.Windows.Forms.DialogResult.OK) {
                    if (state.Products != null) {
                        Preferences.Current.Products = state.Products;
                    }

                    if (state.Manifest != null && AutoUpdate.Confirm(state.Manifest, false)) {
                        AutoUpdate.Run(state.Manifest);
                    }
                }
            }

            // Always returns false, whether or not anything was fetched or installed.
            return false;
        }

        /// <summary>
        /// Runs inside the progress dialog. It fetches products first and fetches the manifest only
        /// if that succeeded, and each failure sets the dialog's info text. Only
        /// WebServiceException is caught here; any other exception leaves this method.
        /// </summary>
        protected void OnProgress(Dialogs.ProgressDialog dialog, object contextInfo) {
            State state = (State) contextInfo;
            Core.Net.WebService service = Preferences.Current.WebService;
            bool failed = false;

            try {
                Core.Net.WebCredential credentials = Preferences.Current.SCredentials;
                // The country is chosen in this order: the order's delivery country, then the
                // logged-in user's country from the service, then the system region. For a system
                // region of DE, the last fallback yields "de".
                string country = Preferences.Current.Order.DeliveryCountry;

                if (string.IsNullOrEmpty(country) && credentials != null) {
                    Core.Net.WebUser user = null;

                    user = service.GetUser(credentials);
                    country = user.Country;
                }

                if (string.IsNullOrEmpty(country)) {
                    country = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName.ToLower();
                }

                // Without credentials the products are requested with a null username.
                state.Products = service.GetProducts(credentials == null ? null : credentials.Username, country);
            } catch (Core.Net.WebServiceException) {
                failed = true;
            }

            if (failed) {
                dialog.InfoText = Localized.String["UpdateProductsFailed.Info"];
            } else {
                try {
                    state.Manifest = service.GetManifest();
                } catch (Core.Net.WebServiceException) {
                    dialog.InfoText = Fenrinix.Localized.String["CheckForUpdatesFailed.Info"];
                    failed = true;
                }
            }

            // WaitUntilDone is called only after a failure, once the failure text is in place.
            if (failed) {
                dialog.WaitUntilDone();
            }
        }

        /// <summary>
        /// Both results start as null. A field that is still null after the run means that step
        /// failed or never ran, and Activate checks for this.
        /// </summary>
        protected class State {
            public Core.Net.WebManifest Manifest;
            public Core.Net.WebProducts Products;

            public State() {
                this.Manifest = null;
                this.Products = null;
            }
        }
    }
}
