/*
 * Backs a folder view with a PhotoList for the current location and rebuilds that list whenever
 * the location changes. Folder labels also show how many images each folder holds.
 */
using System;
using Fenrinix.Core;
using Fenrinix.Gui;
using Fenrinix.Gui.Views;

namespace Fenrinix {
    public class PhotoLibrary : FolderViewDataSource {
        private PhotoList dataSource;

        /// <summary>
        /// A null or empty location falls back to the user's Pictures folder.
        /// </summary>
        public PhotoLibrary(string location)
            : base(string.IsNullOrEmpty(location) ? Environment.GetFolderPath(Environment.SpecialFolder.MyPictures) : location) {

            this.dataSource = null;
            this.InvalidateDataSource();
        }

        public PhotoList DataSource {
            get { return this.dataSource; }
        }

        /// <summary>
        /// True both when no list exists and when the list holds no items.
        /// </summary>
        public bool IsEmpty {
            get {
                return (this.dataSource == null || this.dataSource.Count <= 0);
            }
        }

        public override string ToString() {
            return (this.dataSource == null ? "Empty" : this.dataSource.ToString());
        }

        protected override void Dispose(bool disposing) {
            if (disposing && this.dataSource != null) {
                this.dataSource.Dispose();
                this.dataSource = null;
            }

            base.Dispose(disposing);
        }

        protected override void OnChanged(FolderViewDataSourceEventArgs e) {
            // Any other kind of change keeps the existing list.
            if (e.LocationChanged) {
                this.InvalidateDataSource();
            }

            base.OnChanged(e);
        }

        protected override string FormatNodeText(string text, string location, bool isSpecial) {
            if (!isSpecial) {
                int count = PhotoList.GetImageCount(location);
                if (count > 0) {
                    // A folder Holiday holding 12 images shows as Holiday (12). Special nodes and
                    // folders without images keep their plain text.
                    return (text + " (" + count + ")");
                }
            }

            return text;
        }

        private void InvalidateDataSource() {
            string nl = this.Location;
            // An unchanged location keeps the current list. Otherwise the old list is disposed
            // before it is replaced, and a null location leaves no list.
            if (this.dataSource == null || !object.Equals(this.dataSource.Location, nl)) {
                if (this.dataSource != null) {
                    this.dataSource.Dispose();
                }

                this.dataSource = (nl == null ? null : new PhotoList(nl));
            }
        }
    }
}
