/*
 * Submits the current order to the web service and then opens the order dialog for the upload that
 * results. Run tries the cached login first, then the stored credentials, then a login dialog.
 * Each attempt opens a cancelable progress dialog whose callback, OnProgress, receives a State
 * object. For an order with no ID, OnProgress checks the user, loads products, copies each
 * document with order metadata into a compressed package and registers the upload. For an order
 * that already has an ID, it only looks up the existing upload. When a new package is registered,
 * Run records the order ID in preferences and clears the saved order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using Fenrinix;
using Fenrinix.Core;
using Fenrinix.Core.Net;
using Fenrinix.Core.Utils;
using Fenrinix.Gui.Dialogs;

namespace Fenrinix {
    public class Uploader {
        /// <summary>
        /// Result of the last attempt. Null means the attempt failed or was cancelled, which is
        /// what makes Run fall back to the login dialog.
        /// </summary>
        protected WebUpload         upload;
        protected WebCredential     credential;
        /// <summary>
        /// A clone of the saved order, so the ID that OnProgress assigns is set on this copy. The
        /// saved order is only cleared after a new package is registered.
        /// </summary>
        protected Order             order;
        protected string            path;

        /// <summary>
        /// Progress callback; contextInfo is the State passed to dialog.Run. Steps run in order:
        /// user check, product list, then package build or upload lookup. Each step runs only while
        /// message is still null, so the first failure skips the rest and its text is shown at the
        /// end.
        /// </summary>
        protected static void OnProgress( ProgressDialog dialog, object contextInfo ) {
            Uploader.State state = ( Uploader.State ) contextInfo;

            string   message = null;
            WebUser webUser = null;

            try {
                // webUser is later written into every copied document's metadata. A failure here
                // is turned into text from the exception's code.
                webUser = state.WebService.GetUser( state.Credential );
            } catch ( Fenrinix.Core.Net.WebServiceException e ) {
                message = UserEditorDialog.WebExceptionCodeToString( e.Code );
            }

            // Products is only fetched while still null. The lookup depends on the delivery
            // country, and the result is used for prices, weights, discount and shipping.
            if ( message == null && state.Products == null ) {
                try {
                    state.Products = state.WebService.GetProducts( state.Credential.Username, state.Order.DeliveryCountry );
                } catch ( WebServiceException ) {
                    message = Localized.String["UpdateProductsFailed.Info"];
                }
            }

            if ( message == null ) {
                // An order without an ID has never been submitted, so a package is built.
                // Otherwise only the upload status is fetched.
                if ( state.Order.ID == null ) {
                    List<Document>      ordered = new List<Document>();
                    // The package file name without its extension becomes packageID. That value is
                    // stored in each document's metadata and, after a successful upload, becomes
                    // the order ID.
                    string              pathToPackage = Resource.CreateFile( Preferences.Locations.Upload, ".orz", "" );
                    List<WebOrder.Item> webitems = new List<WebOrder.Item>();
                    List<WebOrder.Item> extra = new List<WebOrder.Item>();
                    List<WebHint.Item>  webhints = new List<WebHint.Item>();
                    string              packageID = Path.GetFileNameWithoutExtension( pathToPackage );

                    // One total for the whole order; its price, shipping cost and currency are
                    // stamped on every document.
                    Order.Total total = state.Order.GetTotal( state.Products );

                    long    compressedSize = 0L;
                    int     totalWeight = 0;

                    dialog.InfoStyle = ProgressBarStyle.Blocks;
                    dialog.InfoStatus = 0;

                    foreach ( Order.DataItem item in state.Order ) {
                        // Items whose location starts with "GC" are not document files. Their data
                        // goes straight into the web order as extra items and is not packaged.
                        if ( item.Attributes.Location.StartsWith( "GC" ) ) {
                            extra.Add( new WebOrder.Item( item.Data, item.Quantity ) );
                            continue;
                        }

                        Document document = Document.FromFile( item.Attributes.Location );
                        // Documents that fail to load, or that yield no order data, are skipped
                        // without a message. A failure to open or save stops the loop with one.
                        if ( document == null )
                            continue;

                        WebOrder.Data[] data = WebOrder.Data.Create( document );
                        if ( data == null )
                            continue;

                        string name = Path.GetFileName( document.Location );

                        if ( document.Open( null, new DocumentIOEventHandler( new DocumentState( dialog ).OnOpenProgressed ) ) == false ) {
                            message = string.Format( Localized.String["FailedToOpenDocument.Info"], name );
                            break;
                        }

                        document.Metadata = new Metadata(
                            packageID,
                            ordered.Count,
                            state.Order.DeliveryType.ToString(),
                            state.Order.TransferType.ToString(),
                            SystemVersion.Description,
                            item.Quantity,
                            state.Products.FindPrice( data ),
                            total.ShippingCost,
                            total.Price,
                            total.Currency,
                            state.Language,
                            state.Site,
                            state.Credential,
                            webUser
                        );

                        // Redirecting Location to a temp file makes ToFile write the stamped copy
                        // there instead of over the source. These copies are what the cleanup
                        // below deletes.
                        document.Location = Path.GetTempFileName();
                        document.Site = Preferences.Current.Site;

                        if ( document.ToFile( DocumentCompression.None, new DocumentIOEventHandler( new DocumentState( dialog ).OnSaveProgressed ) ) == false ) {
                            message = string.Format( Localized.String["FailedToCopyDocument.Info"], name );
                            break;
                        }
                        WebOrder.Item webitem = new WebOrder.Item( data, item.Quantity );

                        ordered.Add( document );
                        webitems.Add( webitem );
                        webhints.Add( new WebHint.Item( document ) );

                        // The summed weight of accepted documents selects the shipping cost
                        // product.
                        totalWeight += state.Products.FindWeight( webitem );
                    }

                    // Charge items are appended after the documents in a fixed order: discount by
                    // document count, express, shipping, then the extra items. An order made only
                    // of extra items gets no express or shipping line.
                    if (ordered.Count > 0 || extra.Count > 0) {
                        // Discount
                        WebProduct discount = state.Products.FindDiscount( WebOrder.Item.GetDocumentCount( webitems.ToArray() ) );
                        if ( discount != null) {
                            webitems.Add( discount.ToItem() );
                        }

                        
                        // Express cost
                        if (state.Order.IsExpressOrder && ordered.Count > 0) {
                            WebProduct express = state.Products.FindExpressCost();
                            if (express != null)
                                webitems.Add(express.ToItem());
                        }

                        // Shipping cost
                        if (state.Order.HasShippingCost && ordered.Count > 0) {
                            WebProduct shipping = state.Products.FindShippingCost( totalWeight, state.Order.ShippingCostPrefix );
                            if (shipping != null)
                                webitems.Add(shipping.ToItem());
                        }

                        if (extra.Count > 0) {
                            foreach (WebOrder.Item c in extra) {
                                webitems.Add(c);
                            }
                        }
                        
                        // Compress the package
                        dialog.InfoStyle = ProgressBarStyle.Marquee;
                        dialog.InfoStatus = 0;
                        dialog.InfoText = Localized.String["CompressingOrder.Info"];

                        // Only the copied documents go into the package. If the size cannot be
                        // read, compressedSize stays 0 and is still sent to CreateUpload.
                        if ( Package.ToFile( pathToPackage, ordered, null ) ) {
                            try {
                                FileInfo info = new FileInfo( pathToPackage );

                                compressedSize = info.Length;
                            } catch ( System.Exception ) {}
                        } else {
                            message = Localized.String["FailedToCompressOrder.Info"];
                        }
                    } else {
                        message = Localized.String["NoOrdersToSend.Info"];
                    }

                    if ( message == null ) {
                        try {
                            // A blank delivery country gives an empty delivery record.
                            WebDelivery delivery = !String.IsNullOrEmpty(state.Order.DeliveryCountry) ?
                                new WebDelivery(state.Order.DeliveryFirstName, state.Order.DeliveryLastName, state.Order.DeliveryCountry, 
                                                state.Order.DeliveryCounty, state.Order.DeliveryCity, state.Order.DeliveryStreet,
                                                state.Order.DeliveryBuilding, state.Order.DeliveryApartment, state.Order.DeliveryZipCode,
                                                state.Order.DeliveryComments)
                                    : new WebDelivery();
                            state.Upload = state.WebService.CreateUpload( state.Credential, packageID, new WebOrder( webitems.ToArray(), new WebHint( webhints.ToArray() ), state.Order.Code ), delivery, compressedSize );
                            // ID and Path are set only after CreateUpload returns. Run treats a
                            // non-null Path as proof that a new package was registered.
                            state.Order.ID = packageID;
                            state.Path = pathToPackage;
                        } catch ( WebServiceException ) {
                            message = Localized.String["NoConnection.Info"];
                        }
                    }

                    // On any failure the package file is removed; delete errors are logged, not
                    // thrown.
                    if (message != null) {
                        try {       File.Delete( pathToPackage );       } catch ( System.Exception x ) {    Log.Error( x ); }
                    }
                
                    // Temp copies are deleted whether or not the upload succeeded.
                    if ( ordered.Count > 0 ) {
                        dialog.InfoStyle = ProgressBarStyle.Blocks;
                        dialog.InfoStatus = 0;
                        dialog.InfoText = Localized.String["CleaningUpOrder.Info"];

                        for ( int i = 0, sz = ordered.Count; i < sz; ++i ) {
                            Document current = ordered[i];

                            // Floor of i/sz*100: with three documents this gives 0, 33, 66, so the
                            // bar never reaches 100 inside the loop.
                            dialog.InfoStatus = (int) Math.Floor( ( ( ( decimal ) i ) / ( ( decimal ) sz ) ) * ( decimal ) 100 );

                            current.Delete();
                        }
                    }
                } else {
                    try {
                        state.Upload = state.WebService.GetUpload( state.Credential, state.Order.ID );
                    } catch ( WebServiceException ) {
                        message = Localized.String["NoConnection.Info"];
                    }
                }
            }

            if ( message != null ) {
                // The failure text replaces the progress text before WaitUntilDone is called.
                dialog.InfoText = message;
                dialog.WaitUntilDone();
            }
        }

        public Uploader() {
            upload      = null;
            credential  = null;
            order       = (Order) Preferences.Current.Order.Clone();
        }

        public void Run() {
            // Credentials are tried in order: cached login, then stored credentials, then the
            // login dialog.
            credential = Preferences.Current.WebCredential;
            

            // If there is no cached log in, try the stored credentials
            if (credential == null) {
                credential = Preferences.Current.PCredentials;
            }

            if (credential != null) {
                upload = Run( credential );
            }

            if (upload == null) {
                using ( UserLoginDialog login = new UserLoginDialog() ) {
                    // Each attempt to close the login dialog runs a full upload attempt with the
                    // entered credentials.
                    login.TryClose += OnLoginDialogClosing;
                    login.ShowDialog();
                }
            }

            if ( upload != null ) {
                // The order dialog opens only while the upload waits for payment or for the file.
                if ( upload.State == WebUploadState.WaitingForCash || upload.State == WebUploadState.WaitingForFile ) {
                    using ( OrderDialog dialog = new OrderDialog( order.ID, credential, upload ) ) {
                        dialog.ShowDialog();
                    }
                }
            }
        }

        protected WebUpload Run( WebCredential credential ) {
            // A new State per attempt, so products and the user are fetched again on every try.
            State state = new State( credential, order );

            using ( ProgressDialog dialog = ProgressDialog.CreateIndefiniteCancelable( new ProgressHandler( OnProgress ) ) ) {
                dialog.InfoText = Localized.String["ConnectingToServerInProgress.Info"];
                dialog.InfoImage = ProgressDialog.GenericImage;

                // Only an OK result returns the upload; any other dialog result makes this method
                // return null.
                if ( dialog.Run( state ) == DialogResult.OK ) {
                    // Path is set only when a new package was registered, so looking up an
                    // existing order adds no second entry.
                    if ( state.Path != null ) {
                        string [] ar = Preferences.Current.WebUploads;
                        // Copies the stored IDs into an array one slot longer. Two stored IDs give
                        // a length of 3 with the new ID at index 2; null gives a length of 1.
                        string [] newar = new string [(ar != null ? ar.Length : 0) + 1];

                        if (ar != null) {
                            for (int i = 0; i < ar.Length; i++)
                                newar[i] = ar[i];
                        }

                        newar[newar.Length - 1] = order.ID;
                        Preferences.Current.WebUploads = newar;
                        Preferences.Current.ToFile();

                        Preferences.Current.Order.Code = null;
                        Preferences.Current.Order.Clear();
                        Preferences.Current.Order.Invalidate();
                    }

                    return state.Upload;
                }
            }

            return null;
        }

        protected bool OnLoginDialogClosing( UserLoginDialog dialog, WebCredential credential ) {
            // The credential is kept even when the attempt fails. The return value reports whether
            // an upload was obtained.
            upload = Run( credential );
            this.credential = credential;
            if ( upload == null ) return false;
            return true;
        }

        /// <summary>
        /// Carries input and results between Run and OnProgress: the callback fills Products,
        /// Upload and Path, and Run reads them back.
        /// </summary>
        protected class State {
            public readonly WebService WebService;
            public readonly WebCredential Credential;

            public Order Order;
            public string Path;
            public string Language;
            public string Site;
            public WebProducts Products;
            public WebUpload Upload;

            public State( WebCredential credential, Order order ) {
                WebService = Preferences.Current.WebService;
                Credential = credential;
                Order = order;

                Language = Localized.Culture.Name;
                Site = Preferences.Current.Site;
                // Null Products makes OnProgress fetch the product list.
                Products = null;

                Path = null;
                Upload = null;
            }
        }

        /// <summary>
        /// Turns document I/O progress reports into a percentage and label on the given progress
        /// dialog.
        /// </summary>
        public class DocumentState {
            protected ProgressDialog progressDialog;

            public DocumentState(ProgressDialog progressDialog) {
                this.progressDialog = progressDialog;
            }

            public void OnCompressProgressed( Document document, long index, long length ) {
                int value = 0;

                try {
                    // Floor of index/length*100, e.g. index 250 of 1000 gives 25. A zero length
                    // throws on division; the catch leaves the value at 0. The two handlers below
                    // use the same formula.
                    value = (int) Math.Floor((decimal) (((decimal) (index) / (decimal) length) * (decimal) 100));
                } catch ( Exception ) {}

                progressDialog.InfoText = Localized.String["CompressingOrder.Info"] + String.Format(" ({0}%)", value);
                progressDialog.InfoStatus = value;
            }

            public void OnOpenProgressed( Document document, long index, long length ) {
                int value = 0;

                try {
                    value = (int) Math.Floor((decimal) (((decimal) (index) / (decimal) length) * (decimal) 100));
                } catch ( Exception ) {}

                progressDialog.InfoText = Localized.String["DocumentOpening.Info"] + String.Format(" ({0}%)", value);
                progressDialog.InfoStatus = value;
            }

            public void OnSaveProgressed( Document document, long index, long length ) {
                int value = 0;

                try {
                    value = (int) Math.Floor((decimal) (((decimal) (index) / (decimal) length) * (decimal) 100));
                } catch ( Exception ) {}

                progressDialog.InfoText = Localized.String["DocumentCopying.Info"] + String.Format(" ({0}%)", value);
                progressDialog.InfoStatus = value;
            }
        }
    }
}
