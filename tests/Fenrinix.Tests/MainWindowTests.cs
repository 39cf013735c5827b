using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Generators;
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

        public void Dispose()
        {
            Document.SynchronizationContext = context;
        }

        // The controller list of MainWindow.Main, in its order, and shown as Application.Run
        // shows it. No command line: null skips OnShown's start-up jobs (update check, first-launch
        // help), which open windows of their own.
        static MainWindow NewMainWindow()
        {
            MainWindow window = new MainWindow(null, new Type[] {
                typeof(DocumentController), typeof(OrderController), typeof(PreferencesController),
                typeof(UpdateController), typeof(HelpController) });
            window.Show();
            return window;
        }

        static ToolStripItem ActionButton(ActionsWidget widget, string operation)
        {
            return widget.Controls.OfType<ToolStrip>().Single().Items.Cast<ToolStripItem>()
                .Single(item => item.Tag != null && item.Tag.ToString() == operation);
        }

        // Mono's PerformClick raises no ItemClicked, so the strip is told of the click as a mouse
        // click would.
        static void Click(ActionsWidget widget, string operation)
        {
            ToolStripItem button = ActionButton(widget, operation);
            typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(button.Owner, new object[] { new ToolStripItemClickedEventArgs(button) });
        }

        // A user's pick from the list, which commits the selection.
        static void Choose(ComboBox box, object value)
        {
            box.SelectedValue = value;
            typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(box, new object[] { EventArgs.Empty });
        }

        [Fact]
        public void StartsOnTheDocumentControllerShowingActionsAndPhotosWithoutDocument()
        {
            using (MainWindow window = NewMainWindow())
            {
                Assert.Equal(5, window.Controllers.Count);
                DocumentController controller = (DocumentController)window.SelectedController;
                Assert.Null(controller.Document);

                Assert.Same(controller.ActionsWidget, controller.GetWidget(DockStyle.Left));
                Assert.Same(controller.PhotoListWidget, controller.GetWidget(DockStyle.Right));
                Assert.NotNull(controller.ActionsWidget.Parent);
                Assert.NotNull(controller.PhotoListWidget.Parent);
                Assert.NotNull(ActionButton(controller.ActionsWidget, "NewPhotobookWithWizard"));
            }
        }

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
                Assert.Null(controller.ActionsWidget.Parent);

                TabPage[] tools = controller.DocumentEditorWidget.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().ToArray();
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
                Assert.Equal(document.Paper, details.PaperFormatComboBox.SelectedValue);
                Assert.Equal(document.Cover, details.CoverComboBox.SelectedValue);
                Assert.Equal(document.Pages.Count, details.PageCountComboBox.SelectedItem);

                controller.Document = null;
                Assert.NotNull(controller.ActionsWidget.Parent);
            }
        }

        // A start page link, as the browser reports it before it goes there.
        static void Navigate(DocumentController controller, string url)
        {
            typeof(WebBrowserWidget).GetMethod("OnWebBrowserNavigating", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(controller.WebBrowserWidget, new object[] { null, new WebBrowserNavigatingEventArgs(new Uri(url), null) });
        }

        [Fact]
        public void StartPagePostcardAndPosterShowTheirOwnFormat()
        {
            using (MainWindow window = NewMainWindow())
            {
                DocumentController controller = (DocumentController)window.SelectedController;
                Navigate(controller, "http://open/postcard/15_10");
                Assert.Equal(Paper.K8, controller.Document.Paper);
                PostcardDetailsView postcard = Assert.IsType<PostcardDetailsView>(controller.DocumentActionsWidget.Controls["Details"]);
                Assert.Equal(Localized.Paper(Paper.K8), postcard.PaperFormatComboBox.Text);

                Navigate(controller, "http://open/poster/a4");
                Assert.Equal(Paper.A4, controller.Document.Paper);
                PosterDetailsView poster = Assert.IsType<PosterDetailsView>(controller.DocumentActionsWidget.Controls["Details"]);
                Assert.Equal(Paper.A4, poster.PaperFormatComboBox.SelectedValue);
            }
        }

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

                Paper paper = document.Paper.Equals(Paper.LS3) ? Paper.PT3 : Paper.LS3;
                Choose(details.PaperFormatComboBox, paper);
                Assert.Equal(paper, document.Paper);
                Choose(details.CoverComboBox, DocumentCover.Laminated);
                Assert.Equal(DocumentCover.Laminated, document.Cover);

                int count = document.Pages.Count + 4;
                details.PageCountComboBox.SelectedItem = count;
                Assert.Equal(count, document.Pages.Count);
                controller.Document = null;
            }
        }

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
                Point point = Enumerable.Range(entry.X, entry.Width).Select(x => new Point(x, entry.Y + entry.Height / 3))
                    .First(p => document.Pages.IndexOf(pages.GetPageAtPoint(p)) == 0);
                ContextMenuStrip menu = pages.ContextMenuProvider(new DataViewSelection(pages, point, new[] { 1 }));
                Assert.NotNull(menu);

                int count = document.Pages.Count;
                menu.Items[0].PerformClick();
                Assert.Equal(count + 2, document.Pages.Count);
                controller.Document = null;
            }
        }

        [Fact]
        public void OpeningACalendarKeepsItsLanguageAndWidePaper()
        {
            using (MainWindow window = NewMainWindow())
            {
                DocumentController controller = (DocumentController)window.SelectedController;
                PreloadDialog.Show(Preferences.Properties.Templates);
                Document calendar = new Document(Preferences.Current.Templates.FindAll(DocumentStyle.Photocalendar)
                    .Single(template => template.Paper.Equals(Paper.Cal[2])));
                // Not the first language of the details' list, which the list selects as it binds.
                Calendar.Locale locale = Localized.Calendars.Last();
                calendar.Calendar.Localized = locale;

                controller.Document = calendar;
                Assert.Same(locale, calendar.Calendar.Localized);
                // The details show a wide paper as MAXI without reformatting the calendar.
                Assert.Equal(Paper.Cal[2], calendar.Paper);
                controller.Document = null;
            }
        }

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
    }
}
