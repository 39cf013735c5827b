/*
 * Drives the main window as a user would and checks what its controllers show and do. Buttons,
 * combo picks, browser links and dialog buttons are reached through protected or private handlers
 * found by reflection. Each test builds a window with NewMainWindow, acts on its
 * DocumentController or OrderController, and sets the controller's Document back to null before
 * the window is disposed. Modal dialogs are answered by a handler that WhenShown registers on
 * Application.Idle before the action that opens them. Shared state (synchronization context,
 * preferences, library folder, desktop variable, generator defaults) is saved and put back in
 * Dispose or in finally blocks, so the next test starts from the same state.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Generators;
using Fenrinix.Core.Net;
using Fenrinix.Core.Utils;
using Fenrinix.Gui;
using Fenrinix.Gui.Controllers;
using Fenrinix.Gui.Controllers.Widgets;
using Fenrinix.Gui.Controllers.Widgets.Details;
using Fenrinix.Gui.Controllers.Widgets.Tools;
using Fenrinix.Gui.Dialogs;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Views.Specialized;
using Xunit;

namespace Fenrinix.Tests
{
    /// <summary>
    /// Needs a display: run under xvfb-run.
    /// </summary>
    public class MainWindowTests : IDisposable
    {
        // A main window makes itself the documents' synchronization context. Once disposed it
        // would swallow the completions that later tests wait for, so the old one comes back.
        readonly IDocumentSynchronizationContext context = Document.SynchronizationContext;
        // A test's photo folder is made the library's and the desktop's; both get theirs back.
        readonly string library = Preferences.Current.PhotoLibrary.Location;
        /// <summary>
        /// Null when the variable is unset; setting it back to null in Dispose removes the variable
        /// again.
        /// </summary>
        readonly string desktop = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
        /// <summary>
        /// Set only by NewLibraryPhotos; while it is null, Dispose leaves the library and the
        /// desktop variable alone and deletes nothing.
        /// </summary>
        string folder;

        public void Dispose()
        {
            // Restored on every test, whether or not it made a library folder.
            Document.SynchronizationContext = context;
            if (folder != null)
            {
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
                // The library and its shared tree go back to the old location before the test
                // folder and its photos are deleted.
                SetLibrary(library);
                Directory.Delete(folder, true);
            }
        }

        // The controller list of MainWindow.Main, in its order, and shown as Application.Run
        // shows it. No command line (null) skips OnShown's start-up jobs (update check,
        // first-launch help), which open windows of their own.
        static MainWindow NewMainWindow(string[] args = null)
        {
            // These five types make up the Controllers count of 5 that the first test checks.
            MainWindow window = new MainWindow(args, new Type[] {
                typeof(DocumentController), typeof(OrderController), typeof(PreferencesController),
                typeof(UpdateController), typeof(HelpController) });
            // Show returns at once, unlike Application.Run, so the test keeps driving the window
            // from its own thread.
            window.Show();
            return window;
        }

        static ToolStripItem ActionButton(ActionsWidget widget, string operation)
        {
            // Single throws unless there is exactly one strip and exactly one item whose Tag, in
            // its string form, equals the operation name.
            return widget.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>()
                .Single(item => item.Tag != null && item.Tag.ToString() == operation);
        }

        // Mono's PerformClick raises no ItemClicked, so the strip is told of the click as a mouse
        // click would.
        static void Click(ActionsWidget widget, string operation)
        {
            ToolStripItem button = ActionButton(widget, operation);
            // The handler is invoked on the item's owning strip, which is where the widget listens
            // for ItemClicked.
            typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(button.Owner, new object[] { new ToolStripItemClickedEventArgs(button) });
        }

        // A user's pick from the list, which commits the selection.
        static void Choose(ComboBox box, object value)
        {
            // Setting SelectedValue changes the selection, but SelectionChangeCommitted is raised
            // only for a user's pick, so it is raised here by hand.
            box.SelectedValue = value;
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(box, new object[] { EventArgs.Empty });
        }

        // A handler the program keeps to itself, called as its event calls it.
        static void Call(object target, string method, params object[] args)
        {
            // GetMethod returns null when no such method is found, and the call then fails with a
            // NullReferenceException that names no method.
            target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, args);
        }

        // A start page link, as the browser reports it before it goes there.
        static void Navigate(DocumentController controller, string url)
        {
            // Null sender and null target frame; only the URL matters to the handler.
            Call(controller.WebBrowserWidget, "OnWebBrowserNavigating", null, new WebBrowserNavigatingEventArgs(new Uri(url), null));
        }

        static T Field<T>(object target, string name)
        {
            // Finds the field on the object's runtime type; a name that is missing there fails
            // with a NullReferenceException, a wrong T with an InvalidCastException.
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        // Answers the modal dialog of type T that the next action shows: the user's picks, then
        // its OK button's handler, which a failed pick doesn't keep from closing it. Mono raises
        // Idle in the dialog's own message loop.
        static void WhenShown<T>(Action<T> choose) where T : Form
        {
            // Declared as null first so that the delegate can refer to itself when it
            // unsubscribes.
            EventHandler idle = null;
            idle = delegate
            {
                // Idle fires again and again until a visible form of type T exists; one that is
                // open but not yet shown is passed over.
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(form => form.Visible);
                if (dialog != null)
                {
                    // Unsubscribed before the picks, so later Idle events, or the picks themselves
                    // running the message loop, cannot answer the dialog a second time.
                    Application.Idle -= idle;
                    try
                    {
                        choose(dialog);
                    }
                    finally
                    {
                        // The dialog itself is passed as sender, as its button's Click would give
                        // it.
                        Call(dialog, "OnOkButtonClicked", dialog, EventArgs.Empty);
                    }
                }
            };
            // Registered before the action, because the action blocks in the dialog's modal loop
            // until the dialog closes.
            Application.Idle += idle;
        }

        // Photos in a new folder, made the library's current folder. Mono roots a folder tree at
        // XDG_DESKTOP_DIR, so the trees built from now on show the folder at their top.
        string[] NewLibraryPhotos(int count)
        {
            // A random name under the temp folder, so runs and tests do not share a library.
            folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // For a count of 3 the files are p0.jpg, p1.jpg and p2.jpg in that folder.
            string[] photos = Enumerable.Range(0, count).Select(i => Path.Combine(folder, "p" + i + ".jpg")).ToArray();
            foreach (string photo in photos)
            {
                // A blank 64 by 48 bitmap is enough to be a readable JPEG photo.
                using (Bitmap bitmap = new Bitmap(64, 48))
                    bitmap.Save(photo, ImageFormat.Jpeg);
            }
            // Set before SetLibrary, so the tree that SetLibrary rebuilds already has the new
            // folder at its top.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", folder);
            SetLibrary(folder);
            return photos;
        }

        // The library's folder tree, one for all windows, takes the library to a folder it shows:
        // it is built again around the new folder.
        static void SetLibrary(string location)
        {
            // One tree serves every window, so changing it here reaches the window the test builds
            // next.
            FolderView tree = PhotoLibraryWidget.SharedFolderView;
            // The location is changed while the tree has no source, and attaching the library
            // again makes the tree build from the new location.
            tree.DataSource = null;
            Preferences.Current.PhotoLibrary.Location = location;
            tree.DataSource = Preferences.Current.PhotoLibrary;
        }

        /// <summary>
        /// Checks that the window takes its size from preferences, then that it opens on the
        /// document controller with the actions and photo list docked and no document.
        /// </summary>
        [Fact]
        public void StartsOnTheDocumentControllerShowingActionsAndPhotosWithoutDocument()
        {
            // The size the window saved when the last session closed.
            string width = Preferences.Current["MainWindow.Width"], height = Preferences.Current["MainWindow.Height"];
            // Preferences store text, so the size is written as digit strings.
            Preferences.Current["MainWindow.Width"] = "1208";
            Preferences.Current["MainWindow.Height"] = "827";
            try
            {
                using (MainWindow window = NewMainWindow())
                    Assert.Equal(new Size(1208, 827), window.Size);
            }
            finally
            {
                // Restored in finally, so a failed size check does not leave this size for later
                // windows.
                Preferences.Current["MainWindow.Width"] = width;
                Preferences.Current["MainWindow.Height"] = height;
            }
            using (MainWindow window = NewMainWindow())
            {
                // The window built here uses the preferences as restored above.
                Assert.Equal(5, window.Controllers.Count);
                DocumentController controller = (DocumentController)window.SelectedController;
                Assert.Null(controller.Document);

                // Actions on the left and the photo list on the right, each placed in a parent,
                // are the start state without a document.
                Assert.Same(controller.ActionsWidget, controller.GetWidget(DockStyle.Left));
                Assert.Same(controller.PhotoListWidget, controller.GetWidget(DockStyle.Right));
                Assert.NotNull(controller.ActionsWidget.Parent);
                Assert.NotNull(controller.PhotoListWidget.Parent);
                Assert.NotNull(ActionButton(controller.ActionsWidget, "NewPhotobookWithWizard"));
            }
        }

        /// <summary>
        /// A plain new photobook replaces the actions with the editor, with its five tools and
        /// photobook details bound to the document.
        /// </summary>
        [Fact]
        public void NewPhotobookFromActionsOpensInTheEditorWithItsToolsAndDetails()
        {
            using (MainWindow window = NewMainWindow())
            {
                DocumentController controller = (DocumentController)window.SelectedController;
                Click(controller.ActionsWidget, "NewPhotobook");

                Document document = controller.Document;
                Assert.NotNull(document);
                Assert.Equal(DocumentStyle.Photobook, document.Style);
                Assert.NotNull(controller.DocumentEditorWidget.Parent);
                // The editor and the actions widget take turns: showing one removes the other from
                // its parent.
                Assert.Null(controller.ActionsWidget.Parent);

                TabPage[] tools = controller.DocumentEditorWidget.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().ToArray();
                // The tool pages are compared by type and in this order, so the indexes used below
                // rely on it.
                Assert.Equal(new[] { typeof(LayoutTool), typeof(EffectTool), typeof(BackgroundTool), typeof(OrnamentTool), typeof(ObjectTool) },
                    tools.Select(tool => tool.GetType()));
                // The document reached the views: layouts and backgrounds follow its paper, and a
                // photobook is offered no calendar field.
                Assert.Equal(document.Paper, ((LayoutDataView)tools[0].Controls[0]).Filter);
                Assert.Equal(document.Paper, ((BackgroundDataView)tools[2].Controls[0]).Filter);
                Assert.Equal(2, ((ObjectDataView)tools[4].Controls[0]).Count);

                PhotobookDetailsView details = Assert.IsType<PhotobookDetailsView>(controller.DocumentActionsWidget.Controls["Details"]);
                // Opening the book neither reformats it nor changes its cover.
                Assert.Equal(PhotobookGenerator.Blank.Paper, document.Paper);
                Assert.Equal(PhotobookGenerator.Blank.Cover, document.Cover);
                // The details' boxes show the document's own paper, cover and page count.
                Assert.Equal(document.Paper, details.PaperFormatComboBox.SelectedValue);
                Assert.Equal(document.Cover, details.CoverComboBox.SelectedValue);
                Assert.Equal(document.Pages.Count, details.PageCountComboBox.SelectedItem);

                // Clearing the document brings the actions widget back.
                controller.Document = null;
                Assert.NotNull(controller.ActionsWidget.Parent);
            }
        }

        /// <summary>
        /// Start page links name the product and its paper in the path; the postcard link here
        /// gives K8, the poster link A4.
        /// </summary>
        [Fact]
        public void StartPagePostcardAndPosterShowTheirOwnFormat()
        {
            using (MainWindow window = NewMainWindow())
            {
                DocumentController controller = (DocumentController)window.SelectedController;
                Navigate(controller, "http://open/postcard/15_10");
                Assert.Equal(Paper.K8, controller.Document.Paper);
                PostcardDetailsView postcard = Assert.IsType<PostcardDetailsView>(controller.DocumentActionsWidget.Controls["Details"]);
                // The postcard box is checked by its shown text, the localized name of the paper,
                // rather than by its value.
                Assert.Equal(Localized.Paper(Paper.K8), postcard.PaperFormatComboBox.Text);

                Navigate(controller, "http://open/poster/a4");
                Assert.Equal(Paper.A4, controller.Document.Paper);
                PosterDetailsView poster = Assert.IsType<PosterDetailsView>(controller.DocumentActionsWidget.Controls["Details"]);
                Assert.Equal(Paper.A4, poster.PaperFormatComboBox.SelectedValue);
                controller.Document = null;
            }
        }

        /// <summary>
        /// When a changed format is refused, the document keeps its paper and the box goes back to
        /// the index it had.
        /// </summary>
        [Fact]
        public void CancelledPostcardFormatLeavesTheKeptFormatShown()
        {
            using (MainWindow window = NewMainWindow())
            {
                DocumentController controller = (DocumentController)window.SelectedController;
                Click(controller.ActionsWidget, "NewPostcard");
                Document document = controller.Document;
                // A card with a text on it, so a new format is asked about first.
                document.Pages[0].Graphics.Add(new TextField { Bounds = new RectangleF(10, 10, 100, 40), Text = "Hello" });
                PostcardDetailsView details = Assert.IsType<PostcardDetailsView>(controller.DocumentActionsWidget.Controls["Details"]);
                int kept = details.PaperFormatComboBox.SelectedIndex;

                // The user picks another format, then cancels the question.
                EventHandler idle = null;
                // The question dialog is found by its localized title, since nothing else names
                // it.
                idle = delegate
                {
                    Form question = Application.OpenForms.Cast<Form>().FirstOrDefault(form => form.Visible && form.Text == Localized.String["ConfirmPageFormatDialog.Title"]);
                    if (question != null)
                    {
                        Application.Idle -= idle;
                        // Setting DialogResult on the modal form closes it with Cancel.
                        question.DialogResult = DialogResult.Cancel;
                    }
                };
                Application.Idle += idle;
                // The assignment raises the question and returns only after the Idle handler has
                // cancelled it.
                details.PaperFormatComboBox.SelectedIndex = kept + 1;
                Assert.Equal(PostcardGenerator.Blank.Paper, document.Paper);
                Assert.Equal(kept, details.PaperFormatComboBox.SelectedIndex);
                controller.Document = null;
            }
        }

        /// <summary>
        /// The actions' postcard and poster buttons make documents of their own style, and the
        /// poster takes its paper from the shared generator's size.
        /// </summary>
        [Fact]
        public void PostcardAndPosterFromActionsHaveTheirStyleAndPaper()
        {
            // Blank is shared by every window, so its size is saved and put back in finally.
            PosterSize size = PosterGenerator.Blank.Size;
            using (MainWindow window = NewMainWindow())
            {
                DocumentController controller = (DocumentController)window.SelectedController;
                Click(controller.ActionsWidget, "NewPostcard");
                Assert.Equal(DocumentStyle.Postcard, controller.Document.Style);
                Assert.Equal(PostcardGenerator.Blank.Paper, controller.Document.Paper);
                controller.Document = null;

                // The size the start page's poster/a3 link leaves on the shared generator.
                PosterGenerator.Blank.Size = PosterSize.A3;
                try
                {
                    Click(controller.ActionsWidget, "NewPoster");
                }
                finally
                {
                    PosterGenerator.Blank.Size = size;
                }
                Assert.Equal(DocumentStyle.Poster, controller.Document.Style);
                // A3 as the generator's size gives the A3 paper.
                Assert.Equal(Paper.A3, controller.Document.Paper);
                controller.Document = null;
            }
        }

        /// <summary>
        /// On a blank photobook, committed picks change paper and cover, and the page count box
        /// changes the number of pages.
        /// </summary>
        [Fact]
        public void PhotobookDetailsReformatAndResizeTheDocument()
        {
            using (MainWindow window = NewMainWindow())
            {
                DocumentController controller = (DocumentController)window.SelectedController;
                Click(controller.ActionsWidget, "NewPhotobook");
                Document document = controller.Document;
                PhotobookDetailsView details = (PhotobookDetailsView)controller.DocumentActionsWidget.Controls["Details"];
                // A blank book is reformatted without asking.
                Assert.True(document.IsBlank);

                // Always a paper other than the current one, so the change can be seen: LS3 unless
                // the book already uses LS3, then PT3.
                Paper paper = document.Paper.Equals(Paper.LS3) ? Paper.PT3 : Paper.LS3;
                Choose(details.PaperFormatComboBox, paper);
                Assert.Equal(paper, document.Paper);
                Choose(details.CoverComboBox, DocumentCover.Laminated);
                Assert.Equal(DocumentCover.Laminated, document.Cover);

                int count = document.Pages.Count + 4;
                // Unlike the paper and cover boxes, the page count box acts on a plain
                // SelectedItem assignment with no commit, as the next assertion checks.
                details.PageCountComboBox.SelectedItem = count;
                Assert.Equal(count, document.Pages.Count);
                controller.Document = null;
            }
        }

        /// <summary>
        /// The page list's menu on page 1 of a photobook offers to add a sheet, which is two pages.
        /// </summary>
        [Fact]
        public void PageListOffersASheetOnAnInnerPhotobookPage()
        {
            using (MainWindow window = NewMainWindow())
            {
                DocumentController controller = (DocumentController)window.SelectedController;
                Click(controller.ActionsWidget, "NewPhotobook");
                Document document = controller.Document;
                PageDataView pages = controller.DocumentActionsWidget.Controls.OfType<Panel>()
                    .SelectMany(panel => panel.Controls.OfType<PageDataView>()).Single();

                // The second entry shows the inside front cover beside page 1: the menu is offered
                // on page 1 only, which the generator makes Regular and the list tests as Normal.
                Rectangle entry = pages.GetItemRect(1);
                // Scans the entry's width at a third of its height and takes the first point over
                // the document's first page; First throws if no point of the row is on it.
                Point point = Enumerable.Range(entry.X, entry.Width).Select(x => new Point(x, entry.Y + entry.Height / 3))
                    .First(p => document.Pages.IndexOf(pages.GetPageAtPoint(p)) == 0);
                // The selection carries the point and the item index 1 of the entry.
                ContextMenuStrip menu = pages.ContextMenuProvider(new DataViewSelection(pages, point, new[] { 1 }));
                Assert.NotNull(menu);

                int count = document.Pages.Count;
                // The first item adds the sheet; the count grows by exactly 2.
                menu.Items[0].PerformClick();
                Assert.Equal(count + 2, document.Pages.Count);
                controller.Document = null;
            }
        }

        /// <summary>
        /// The wizard adds every photo of the library folder, puts the chosen cover photo on a
        /// special page, and gives every page the chosen background.
        /// </summary>
        [Fact]
        public void PhotobookWizardPutsTheChosenPhotosCoverAndBackgroundIntoTheBook()
        {
            // Six photos, so the third photo of the cover pane exists.
            string[] photos = NewLibraryPhotos(6);
            // Filled in by the wizard's answer and checked after the book is made.
            string cover = null;
            Background background = null;
            using (MainWindow window = NewMainWindow())
            {
                DocumentController controller = (DocumentController)window.SelectedController;
                WhenShown<PhotobookWizardDialog>(wizard =>
                {
                    // Photos pane: all of the library's folder.
                    wizard.SelectedPane = wizard.NextPane;
                    // The photos pane's primary button takes all photos of the folder.
                    Call(wizard, "OnPrimaryButtonClicked", null, EventArgs.Empty);
                    // Front cover pane: the third photo, not the first that a book without a choice
                    // gets.
                    wizard.SelectedPane = wizard.NextPane;
                    // The pane's own view is read from its private field.
                    PhotoDataView covers = Field<PhotoDataView>(wizard.SelectedPane, "photoView");
                    covers.SelectedIndex = 2;
                    cover = covers.SelectedPhoto.Location;
                    Call(wizard.SelectedPane, "OnPhotoViewItemClicked", covers, EventArgs.Empty);
                    // Background pane: a colour, not the cover's picture.
                    wizard.SelectedPane = wizard.NextPane;
                    BackgroundDataView backgrounds = Field<BackgroundDataView>(wizard.SelectedPane, "view");
                    // The first entry that is a colour; null entries are passed over, and First
                    // throws if no colour is offered.
                    backgrounds.SelectedIndex = Enumerable.Range(0, backgrounds.Count).First(i => backgrounds[i] != null && backgrounds[i].IsColor);
                    background = backgrounds.SelectedBackground;
                    Call(wizard.SelectedPane, "OnBackgroundViewItemClicked", backgrounds, EventArgs.Empty);
                });
                // The click opens the wizard, which the handler above answers inside its modal
                // loop.
                Click(controller.ActionsWidget, "NewPhotobookWithWizard");

                Document book = controller.Document;
                Assert.All(photos, photo => Assert.True(book.Resources.IsIncluded(photo), photo));
                // Resolve gives the location the book uses for the cover photo, the one its image
                // fields hold.
                Assert.Contains(book.Resources.Resolve(cover), book.SpecialPages.Cast<Page>()
                    .SelectMany(page => page.Graphics.OfType<ImageField>()).Select(field => field.Location));
                Assert.All(book.Pages, page => Assert.Equal(background, page.Background));
                controller.Document = null;
            }
        }

        /// <summary>
        /// With the dialog's defaults, every photo of the folder lands in the book, each page
        /// holding a count within the normal layout's range.
        /// </summary>
        [Fact]
        public void PhotobookFromFolderPutsEveryPhotoOfTheLibraryFolderOnAPage()
        {
            string[] photos = NewLibraryPhotos(5);
            using (MainWindow window = NewMainWindow())
            {
                DocumentController controller = (DocumentController)window.SelectedController;
                // The dialog's defaults: first paper, first theme, normal layout.
                WhenShown<PhotobookFromFolderDialog>(dialog => { });
                Click(controller.ActionsWidget, "NewPhotobookFromFolder");

                Document book = controller.Document;
                Assert.All(photos, photo => Assert.True(book.Resources.IsIncluded(photo), photo));
                // The size carries the fewest photos a page holds in Width and the most in Height.
                Size range = PhotobookGenerator.ImagesPerPage(PhotobookLayoutStyle.Normal);
                // Counts the filled image fields of each page and drops pages with none, so pages
                // without photos do not fall below the range.
                int[] counts = book.Pages.Cast<Page>().Select(page => page.Graphics.OfType<ImageField>().Count(field => !field.IsEmpty))
                    .Where(count => count > 0).ToArray();
                // Five photos in all across the pages that hold any.
                Assert.Equal(photos.Length, counts.Sum());
                Assert.All(counts, count => Assert.InRange(count, range.Width, range.Height));
                controller.Document = null;
            }
        }

        /// <summary>
        /// Opening a wide calendar in the editor changes neither its language nor its paper.
        /// </summary>
        [Fact]
        public void OpeningACalendarKeepsItsLanguageAndWidePaper()
        {
            using (MainWindow window = NewMainWindow())
            {
                DocumentController controller = (DocumentController)window.SelectedController;
                // Templates are loaded before they are searched.
                PreloadDialog.Show(Preferences.Properties.Templates);
                // Single demands exactly one calendar template on this paper.
                Document calendar = new Document(Preferences.Current.Templates.FindAll(DocumentStyle.Photocalendar)
                    .Single(template => template.Paper.Equals(Paper.Cal[2])));
                // Not the first language of the details' list, which the list selects as it binds.
                Calendar.Locale locale = Localized.Calendars.Last();
                calendar.Calendar.Localized = locale;

                controller.Document = calendar;
                // Same, not Equal: the very locale object set before opening stays.
                Assert.Same(locale, calendar.Calendar.Localized);
                // The details show a wide paper as MAXI without reformatting the calendar.
                Assert.Equal(Paper.Cal[2], calendar.Paper);
                controller.Document = null;
            }
        }

        /// <summary>
        /// An empty basket offers a link to resume unfinished orders.
        /// </summary>
        [Fact]
        public void EmptyBasketOffersTheUnfinishedOrders()
        {
            using (MainWindow window = NewMainWindow())
            {
                OrderWidget basket = ((OrderController)window.GetController(typeof(OrderController))).OrderWidget;
                // The panel shown for an empty cart carries the link that resumes pending uploads.
                Panel empty = (Panel)typeof(OrderWidget).GetField("noDataPanel", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(basket);
                Assert.Equal(Localized.String["ResumeOrderDialog.Action"], empty.Controls.OfType<LinkLabel>().Single().Text);
            }
        }

        /// <summary>
        /// The basket's save step writes an order file to a folder that exists and reports Abort
        /// for one that does not.
        /// </summary>
        [Fact]
        public void OrderSavedToTheHardDriveIsWrittenOrReportedAsFailed()
        {
            using (MainWindow window = NewMainWindow())
            {
                OrderWidget basket = ((OrderController)window.GetController(typeof(OrderController))).OrderWidget;
                // A postcard document is written to a temp order file and dropped into a new
                // order, as the basket would hold it.
                Document document = new PostcardGenerator().CreateDocument(Preferences.Current.Layouts);
                Assert.True(document.Open());
                document.Location = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ord");
                Assert.True(document.ToFile(DocumentCompression.None, null));
                Order order = new Order();
                order.Drop(document);
                string saved = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".orz");
                // The save step of the basket's order button, with the file the user named.
                Func<string, DialogResult> save = file =>
                {
                    // The basket's private progress handler is bound to this basket as the
                    // dialog's worker.
                    ProgressHandler handler = (ProgressHandler)Delegate.CreateDelegate(typeof(ProgressHandler), basket,
                        typeof(OrderWidget).GetMethod("OnOrderSaveInProgress", BindingFlags.NonPublic | BindingFlags.Instance));
                    // The private nested State type is built with the order and the target file as
                    // constructor arguments.
                    object state = Activator.CreateInstance(typeof(OrderWidget).GetNestedType("State", BindingFlags.NonPublic), order, file);
                    // The dialog runs the handler with that state and returns its result as a
                    // DialogResult.
                    using (ProgressDialog dialog = ProgressDialog.CreateIndefinite(handler))
                        return dialog.Run(state);
                };
                try
                {
                    // A successful save gives OK and a non-empty file.
                    Assert.Equal(DialogResult.OK, save(saved));
                    Assert.True(new FileInfo(saved).Length > 0);
                    // A folder that isn't there: the basket must keep the order and say so.
                    Assert.Equal(DialogResult.Abort, save(Path.Combine(saved + ".missing", "order.orz")));
                }
                finally
                {
                    // File.Delete does not throw for a missing file, so the cleanup also holds
                    // when a save failed.
                    File.Delete(saved);
                    File.Delete(document.Location);
                }
            }
        }

        /// <summary>
        /// The large poster link opens the poster dialog, and the document gets the chosen kind's
        /// style and the very paper chosen.
        /// </summary>
        [Fact]
        public void LargePosterLinkMakesTheChosenKindOnItsPaper()
        {
            using (MainWindow window = NewMainWindow())
            {
                DocumentController controller = (DocumentController)window.SelectedController;
                // Set by the dialog's answer and compared with the document's paper afterwards.
                Paper paper = null;
                WhenShown<PosterHQDialog>(dialog =>
                {
                    // A 10 mm board, upright, the third size.
                    Field<RadioButton>(dialog, "base10mmRadioButton").Checked = true;
                    // Checking the radio buttons lets their handlers fill the size list before one
                    // is selected.
                    Field<RadioButton>(dialog, "sizePortraitRadioButton").Checked = true;
                    DataView sizes = Field<DataView>(dialog, "posterView");
                    sizes.SelectedIndex = 2;
                    paper = (Paper)sizes.SelectedDataItem;
                });
                // The link opens the dialog, which the handler above answers.
                Navigate(controller, "http://open/posterhq/kapa");

                Assert.Equal(DocumentStyle.PosterKapa10, controller.Document.Style);
                Assert.True(paper.IsPortrait);
                // Same, not Equal: the document holds the paper object the list gave.
                Assert.Same(paper, controller.Document.Paper);
                controller.Document = null;
            }
        }

        /// <summary>
        /// The gift card link adds one card to the preferences' order and switches the window to
        /// the basket.
        /// </summary>
        [Fact]
        public void GiftCardLinkPutsTheCardIntoTheBasketAndShowsIt()
        {
            // The shared order is used directly, so the count before the link can be compared and
            // the card removed afterwards.
            Order order = Preferences.Current.Order;
            WebCredential credential = Preferences.Current.PCredentials;
            // What the login dialog's OK keeps, so the basket opens without asking.
            Preferences.Current.PCredentials = new WebCredential("giftcard", "secret", true);
            using (MainWindow window = NewMainWindow())
            {
                DocumentController controller = (DocumentController)window.SelectedController;
                int count = order.Count;
                try
                {
                    Navigate(controller, "http://open/card/10");
                    Assert.Equal(count + 1, order.Count);
                    // The card's base id comes from the value the link carries, 10 giving GC10.
                    Assert.Equal("GC10", order.Last().BaseID);
                    // The basket's controller is selected after the card is added.
                    Assert.Same(window.GetController(typeof(OrderController)), window.SelectedController);
                }
                finally
                {
                    Preferences.Current.PCredentials = credential;
                    // Only a card that was added is removed, then the order is invalidated.
                    if (order.Count > count)
                    {
                        order.RemoveAt(order.Count - 1);
                        order.Invalidate();
                    }
                }
            }
        }

        /// <summary>
        /// Selecting help opens its text window and leaves the previous controller selected.
        /// </summary>
        [Fact]
        public void HelpShowsTheHelpText()
        {
            using (MainWindow window = NewMainWindow())
            {
                MainWindow.Controller help = window.GetController(typeof(HelpController));
                window.SelectedController = help;
                // Help opens its window beside the current controller, which stays selected.
                Assert.IsType<DocumentController>(window.SelectedController);
                // Disposing the dialog closes the help window that selecting the controller
                // opened.
                using (RichTextDialog dialog = Field<RichTextDialog>(help, "dialog"))
                {
                    Assert.True(dialog.Visible);
                    Assert.Equal(Localized.String["HelpDialog.Title"], dialog.Text);
                    Assert.Contains("Choose a product on the start page", Field<RichTextBox>(dialog, "textBox").Text);
                }
            }
        }

        [Fact]
        public void DocumentNamedOnTheCommandLineOpensInTheEditor()
        {
            string location = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ord");
            // A postcard is written to a temp order file and disposed before the window opens it
            // from the command line.
            using (Document card = new PostcardGenerator().CreateDocument(Preferences.Current.Layouts))
            {
                Assert.True(card.Open());
                card.Location = location;
                Assert.True(card.ToFile(DocumentCompression.None, null));
            }
            // Unfinished uploads would be offered in a modal dialog at start-up.
            string[] uploads = Preferences.Current.WebUploads;
            // With no unfinished uploads, start-up shows no modal dialog that would block the
            // test.
            Preferences.Current.WebUploads = null;
            try
            {
                // A non-null command line makes the window run its start-up jobs and open the
                // named document.
                using (MainWindow window = NewMainWindow(new[] { location }))
                {
                    DocumentController controller = (DocumentController)window.SelectedController;
                    Assert.Equal(location, controller.Document.Location);
                    Assert.Equal(DocumentStyle.Postcard, controller.Document.Style);
                    Assert.NotNull(controller.DocumentEditorWidget.Parent);
                    controller.Document = null;
                    // A first launch also opens the help.
                    Form help = Field<Form>(window.GetController(typeof(HelpController)), "dialog");
                    // Null when this is not a first launch and the help was not opened.
                    if (help != null)
                        help.Dispose();
                }
            }
            finally
            {
                // The uploads and the temp file are restored and removed even if opening the
                // document failed.
                Preferences.Current.WebUploads = uploads;
                File.Delete(location);
            }
        }
    }
}
