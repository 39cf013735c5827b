namespace Fenrinix.Gui.Controllers.Widgets {
    public class WebBrowserWidget: MainWindow.Controller.Widget<DocumentController> {
        protected System.Windows.Forms.WebBrowser view;

        public WebBrowserWidget(DocumentController controller): base(controller) {
            string guiFolder = null;

            this.view = new System.Windows.Forms.WebBrowser();
            // The browser sits 2 pixels in from the left and is 4 pixels narrower than the
            // 300-pixel widget. Drop, context menu and shortcuts are disabled, so the page is used
            // through its links.
            this.view.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.view.Location = new System.Drawing.Point(2, 0);
            this.view.Margin = new System.Windows.Forms.Padding(0);
            this.view.Size = new System.Drawing.Size(296, 300);
            this.view.AllowWebBrowserDrop = false;
            this.view.IsWebBrowserContextMenuEnabled = false;
            this.view.WebBrowserShortcutsEnabled = false;
            this.view.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.OnWebBrowserDocumentCompleted);
            this.view.TabIndex = 0;
            this.view.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.OnWebBrowserNavigating);

            this.SuspendLayout();

            this.Controls.Add(this.view);
            this.Size = new System.Drawing.Size(300, 300);
            this.Text = "";

            this.ResumeLayout(false);

            try {
                System.Resources.ResourceManager resourceManager = new System.Resources.ResourceManager("Fenrinix.Resources.Main", System.Reflection.Assembly.GetExecutingAssembly());
                System.Resources.ResourceSet resources = resourceManager.GetResourceSet(Localized.Culture, true, true);

                // The UI folder is deleted and recreated on each construction, so it holds only
                // the images extracted below. If either step throws, the outer catch logs it and
                // extraction is skipped.
                guiFolder = System.IO.Path.Combine(Preferences.AppDataFolder, "UI");
                if (System.IO.Directory.Exists(guiFolder)) {
                    System.IO.Directory.Delete(guiFolder, true);
                }

                if (!System.IO.Directory.Exists(guiFolder)) {
                    System.IO.Directory.CreateDirectory(guiFolder);
                }

                // Entries that are not bitmaps are skipped. A name without a dot gets .png
                // appended. The format is JPEG if the name contains .jpg, GIF if it contains .gif
                // and PNG otherwise, so "logo" is saved as logo.png and "bg.jpg" as a JPEG. A
                // failing entry is logged and the loop moves on.
                foreach (System.Collections.DictionaryEntry entry in resources) {
                    try {
                        string fileName = (string) entry.Key;
                        System.Drawing.Bitmap bitmap = resourceManager.GetObject(fileName) as System.Drawing.Bitmap;

                        if (bitmap != null) {
                            bitmap.Save(System.IO.Path.Combine(guiFolder, fileName.Contains(".") ? fileName : fileName + ".png"), (fileName.Contains(".jpg") ? System.Drawing.Imaging.ImageFormat.Jpeg : fileName.Contains(".gif") ? System.Drawing.Imaging.ImageFormat.Gif : System.Drawing.Imaging.ImageFormat.Png));
                        }
                    } catch (System.Exception exception) {
                        System.Console.WriteLine("{0}", exception);
                        Core.Utils.Log.Error(exception);
                    }
                }

                resourceManager.ReleaseAllResources();
            } catch (System.Exception exception) {
                Core.Utils.Log.Error(exception);
            }

            {
                {
                    // Second step, reading the page template: the byte resource Main from the Bin
                    // set is decoded as UTF-8, and each $Key$ placeholder is replaced by the
                    // localized string of the same key.
                    System.Resources.ResourceManager resourceManager = null;

                    try {
                        resourceManager = new System.Resources.ResourceManager("Fenrinix.Resources.Bin", System.Reflection.Assembly.GetExecutingAssembly());
                        System.Text.StringBuilder html = new System.Text.StringBuilder(System.Text.Encoding.UTF8.GetString(resourceManager.GetObject("Main") as byte[]));

                        html.Replace("$OpenProject.Info$", Localized.String["OpenProject.Info"]);
                        html.Replace("$CreateProject.Info$", Localized.String["CreateProject.Info"]);

                        html.Replace("$Photobook.Info$", Localized.String["Photobook.Info"]);
                        html.Replace("$Photocalendar.Action$", Localized.String["Photocalendar.Action"]);
                        html.Replace("$Photocalendar.Info$", Localized.String["Photocalendar.Info"]);
                        html.Replace("$Poster.Info$", Localized.String["Poster.Info"]);
                        html.Replace("$PosterHQ.Info$", Localized.String["PosterHQ.Info"]);
                        html.Replace("$Postcard.Info$", Localized.String["Postcard.Info"]);
                        html.Replace("$Postcard.1.Action$", Localized.String["Postcard.1.Action"]);
                        html.Replace("$Postcard.2.Action$", Localized.String["Postcard.2.Action"]);
                        html.Replace("$Giftcard.Info$", Localized.String["Giftcard.Info"]);
                        html.Replace("$SmallFormats.Info$", Localized.String["SmallFormats.Info"]);
                        html.Replace("$LargeFormats.Info$", Localized.String["LargeFormats.Info"]);
                        html.Replace("gfx/", "file://" + guiFolder.Replace(":", "|").Replace("\\", "/") + "/");

                        this.view.DocumentText = html.ToString();
                        resourceManager.ReleaseAllResources();
                    } catch (System.Exception) {
                        Core.Utils.Log.Error("Resource Main could not be read");
                    }

                    // Subscribed whether or not the page loaded.
                    Preferences.Current.RecentsChanged += new PreferencesEventHandler(this.OnRecentsChanged);
                }
            }
        }

        protected void UpdateRecents() {
            System.Windows.Forms.HtmlElement recents = this.view.Document.GetElementById("recents");
            System.Text.StringBuilder html = new System.Text.StringBuilder();

            try {
                html.Append("<ul>");

                foreach (string recent in Preferences.Current.Recents) {
                    string title = System.IO.Path.GetFileName(recent);

                    html.Append("<li><a href=\"");
                    html.Append(System.Uri.EscapeDataString(recent));
                    html.Append("\">");
                    html.Append(title.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;"));
                    html.Append("</a></li>");
                }

                html.Append("<li class=\"browse\"><a href=\"http://open/file\">");
                html.Append(Localized.String["OpenFile.Action"]);
                html.Append("</a></li>");

                html.Append("</ul>");
            } catch (System.Exception exception) {
                Core.Utils.Log.Error(exception);
            }

            recents.InnerHtml = html.ToString();
        }

        /// <summary>
        /// Picks the poster block id by UI language: et, ru and de have their own blocks, and any
        /// other language uses posterhq. The chosen element's inline style is then overwritten.
        /// </summary>
        protected void UpdateHomePage() {
            string posterBlockId = "posterhq";

            switch (Localized.Culture.TwoLetterISOLanguageName) {
                case "et":
                    posterBlockId = "posterhq_est";
                    break;

                case "ru":
                    posterBlockId = "posterhq_rus";
                    break;

                case "de":
                    posterBlockId = "posterhq_ger";
                    break;
            }

            System.Windows.Forms.HtmlElement posterBlock = this.view.Document.GetElementById(posterBlockId);

            posterBlock.Style = "display:''";
        }

        protected override void Dispose(bool disposing) {
            // The browser control is disposed only on explicit disposal, before the base releases
            // the rest.
            if (disposing) {
                this.view.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs UpdateHomePage after each completed load, when the page's elements can be looked
        /// up.
        /// </summary>
        protected void OnWebBrowserDocumentCompleted(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e) {
            this.UpdateHomePage();
        }

        protected void OnRecentsChanged(Preferences preferences) {
        }

        /// <summary>
        /// Every navigation passes through here; anything not intercepted below goes ahead
        /// normally.
        /// </summary>
        protected void OnWebBrowserNavigating(object sender, System.Windows.Forms.WebBrowserNavigatingEventArgs e) {
            string action = e.Url.ToString().Trim();

            // An about: URL whose remainder is longer than 10 characters is taken as a document
            // path and opened. Shorter ones, such as about:blank with its 5-character remainder,
            // fall through uncancelled, so the page load that setting DocumentText starts goes
            // ahead.
            if (action.StartsWith("about:")) {
                string path = action.Substring(6);

                if (path.Length > 10) {
                    try {
                        try {
                            Dialogs.OpenDocumentDialog dialog = new Dialogs.OpenDocumentDialog();

                            dialog.Run(path);

                            // The controller's document is replaced only when the dialog produced
                            // one; errors are logged, and the navigation is cancelled either way.
                            if (dialog.Document != null) {
                                this.Controller.Document = dialog.Document;
                            }
                        } catch (System.Exception exception) {
                            Core.Utils.Log.Error(exception);
                        }
                    } finally {
                        e.Cancel = true;
                    }

                    return;
                }
            }

            if (action.Contains("http://")) {
                try {
                    try {
                        string[] urlParts = action.Substring("http://".Length).Split('/');

                        if (urlParts.Length > 0 && urlParts[0].Equals("open")) {
                            if (urlParts.Length > 1) {
                                if (urlParts[1].Equals("file")) {
                                    // Only the bare open/file form shows the open dialog, which is
                                    // given the current document; the new document is set only
                                    // when the dialog returns true.
                                    if (urlParts.Length <= 2) {
                                        Dialogs.OpenDocumentDialog dialog = new Dialogs.OpenDocumentDialog();

                                        if (dialog.ShowDialog(this.Controller.Paginator.Document)) {
                                            this.Controller.Document = dialog.Document;
                                        }
                                    }
                                } else if (urlParts[1].Equals("photobook")) {
                                    if (urlParts.Length > 2) {
                                        // The size segment must split on '_' into exactly two
                                        // integers, such as 20_30. Each is passed through
                                        // Length.CM and rounded to look up the photobook paper. A
                                        // non-integer part makes int.Parse throw, and the outer
                                        // catch logs it.
                                        string[] chunks = urlParts[2].Split('_');

                                        if (chunks.Length == 2) {
                                            Dialogs.PreloadDialog.Show(Preferences.Properties.Editor);

                                            // Settings made on a Blank generator stay in place
                                            // until they are changed again, so any value not set
                                            // here carries over from earlier use.
                                            Core.Generators.PhotobookGenerator.Blank.CoverBackground = Preferences.Current.Backgrounds.DefaultBackground;
                                            Core.Generators.PhotobookGenerator.Blank.Paper = Core.Paper.Find((int) System.Math.Round(Core.Utils.Length.CM(int.Parse(chunks[0]))), (int) System.Math.Round(Core.Utils.Length.CM(int.Parse(chunks[1]))), Core.DocumentStyle.Photobook);
                                            this.Controller.Document = Core.Generators.PhotobookGenerator.Blank.CreateDocument(Preferences.Current.Layouts);
                                        }
                                    }
                                } else if (urlParts[1].Equals("photocalendar")) {
                                    Core.Paper paper = null;

                                    Dialogs.PreloadDialog.Show(Preferences.Properties.Backgrounds | Preferences.Properties.Effects | Preferences.Properties.Fonts | Preferences.Properties.Layouts | Preferences.Properties.Products | Preferences.Properties.Templates);

                                    // maxi selects the second calendar paper and any other third
                                    // segment selects the first; without a third segment, null is
                                    // passed to the dialog.
                                    if (urlParts.Length > 2) {
                                        if (urlParts[2].Equals("maxi")) {
                                            paper = Core.Paper.Cal[1];
                                        } else {
                                            paper = Core.Paper.Cal[0];
                                        }
                                    }

                                    using (Dialogs.PhotocalendarFromTemplateDialog dialog = new Dialogs.PhotocalendarFromTemplateDialog(paper)) {
                                        if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                                            this.Controller.Document = dialog.Document;
                                        }
                                    }
                                } else if (urlParts[1].Equals("posterhq")) {
                                    Dialogs.PreloadDialog.Show(Preferences.Properties.Editor);

                                    if (urlParts.Length > 2) {
                                        // The third segment is handed to PosterHQDialog as it is;
                                        // without one, nothing is shown after the preload.
                                        using (Dialogs.PosterHQDialog dialog = new Dialogs.PosterHQDialog(urlParts[2])) {
                                            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                                                this.Controller.Document = dialog.Document;
                                            }
                                        }
                                    }
                                } else if (urlParts[1].Equals("poster")) {
                                    Dialogs.PreloadDialog.Show(Preferences.Properties.Editor);

                                    if (urlParts.Length > 2) {
                                        // a4 selects A4 and any other third segment selects A3.
                                        // With no third segment, the generator keeps whatever size
                                        // it held before.
                                        Core.Generators.PosterGenerator.Blank.Size = (urlParts[2].Equals("a4")) ? Core.Generators.PosterSize.A4 : Core.Generators.PosterSize.A3;
                                    }

                                    Core.Generators.PosterGenerator.Blank.Style = Core.DocumentStyle.Poster;
                                    Core.Generators.PosterGenerator.Blank.Background = Preferences.Current.Backgrounds.DefaultBackground;
                                    this.Controller.Document = Core.Generators.PosterGenerator.Blank.CreateDocument(Preferences.Current.Layouts);
                                } else if (urlParts[1].Equals("postcard")) {
                                    // Uses the same two-number size format as the photobook
                                    // branch, here looked up among postcard papers.
                                    string[] chunks = urlParts[2].Split('_');

                                    if (chunks.Length == 2) {
                                        Dialogs.PreloadDialog.Show(Preferences.Properties.Editor);

                                        Core.Generators.PostcardGenerator.Blank.Background = Preferences.Current.Backgrounds.DefaultBackground;
                                        Core.Generators.PostcardGenerator.Blank.Paper = Core.Paper.Find((int) System.Math.Round(Core.Utils.Length.CM(int.Parse(chunks[0]))), (int) System.Math.Round(Core.Utils.Length.CM(int.Parse(chunks[1]))), Core.DocumentStyle.Postcard);
                                        this.Controller.Document = Core.Generators.PostcardGenerator.Blank.CreateDocument(Preferences.Current.Layouts);
                                    }
                                } else if (urlParts[1].Equals("card")) {
                                    int productCode = 0;

                                    // A numeric third segment adds one item with that product code
                                    // to the order, invalidates the order and switches the window
                                    // to the basket controller if the window has one. A
                                    // non-numeric code does nothing.
                                    if (urlParts.Length > 2 && int.TryParse(urlParts[2], out productCode)) {
                                        Order order = Preferences.Current.Order;
                                        MainWindow window = this.Controller.Window;

                                        order.Add(new Order.DataItem(productCode));
                                        order.Invalidate();

                                        MainWindow.Controller controller;

                                        if ((controller = window.GetController(typeof(OrderController))) != null) {
                                            window.SelectedController = controller;
                                        }
                                    }
                                }
                            }
                        }
                    } catch (System.Exception exception) {
                        // Exceptions from any branch are logged as fatal, and the finally block
                        // still cancels the navigation.
                        System.Console.WriteLine("{0}", exception);
                        Core.Utils.Log.Fatal(exception);
                    }
                } finally {
                    e.Cancel = true;
                }
            }
        }

        protected override void OnParentChanged(System.EventArgs e) {
            base.OnParentChanged(e);
        }
    }
}
