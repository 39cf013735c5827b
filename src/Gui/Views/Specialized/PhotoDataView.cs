using System;
using System.Drawing;

using Fenrinix.Core;
using Fenrinix.Core.Utils;
using Fenrinix.Core.Validators;

namespace Fenrinix.Gui.Views.Specialized {
    /// <summary>
    /// Tile view of a PhotoList's thumbnails, labelled with the file names. Like the other tool
    /// views it serves its own rows: GetCellItem and GetDragItem store the row in index, which
    /// Label, Photo and DrawCell then read. Thumbnails load in the background and each loaded
    /// photo repaints its own tile; a change of the list's files rebuilds the view.
    /// </summary>
    public class PhotoDataView: ToolDataView, IDataViewSource, IPhotoClient {

        public static readonly string LoadText = Localized.String["LoadingPlaceholder.Info"];
        public static readonly Image BrokenImage = Localized.Image["BrokenImage.Medium"];
        public static readonly Image ValidatedImage = Localized.Image["Checked.Small"];

        protected PhotoList photoList;
        protected int index;
        protected Validator validator;

        public PhotoDataView(): this((PopUpScaleSliderDataSource) null){}

        /// <summary>
        /// A data source puts the size slider beside the horizontal scroller, as ToolDataView does.
        /// </summary>
        public PhotoDataView(PopUpScaleSliderDataSource dataSource): base(dataSource) {
            index = -1;
            photoList = null;
            validator = null;
            ToolTipMember = "Label";
            DataSource = this;
            Columns.Add(new DataViewIconColumn(delegate(DataViewIconColumn column) {
                column.DataMember = "Value";
                column.LabelMember = "Label";
            }));
        }

        public int Count {
            get {
                return photoList != null ? photoList.Count : 0;
            }
        }

        /// <summary>
        /// The Changed handler moves from the old list to the new one, and the selection is
        /// cleared, since old indices mean nothing in the new list.
        /// </summary>
        public PhotoList PhotoList {
            get {
                return photoList;
            }
            set {
                if (photoList != value) {
                    if (photoList != null) {
                        photoList.Changed -= OnPhotoListChanged;
                    }

                    photoList = value;

                    if (photoList != null) {
                        photoList.Changed += OnPhotoListChanged;
                    }

                    index = -1;
                    RefreshDataSource();
                    SelectedIndex = -1;
                }
            }
        }

        public Photo SelectedPhoto {
            get {
                return photoList != null ? photoList[SelectedIndex] : null;
            }
        }

        public Validator Validator {
            get {
                return validator;
            }
            set {
                if (validator != value) {
                    if (validator != null) {
                        validator.Invalidated -= OnValidatorInvalidated;
                    }

                    validator = value;

                    if (validator != null) {
                        validator.Invalidated += OnValidatorInvalidated;
                    }
                }
            }
        }

        /// <summary>
        /// A square as wide as the cell, centred in it.
        /// </summary>
        public Rectangle GetCellRect(int index, Rectangle rect) {
            return Rectangle.Round(Geometry.AlignAndFitRectangle(rect, ContentAlignment.MiddleCenter, new Size(rect.Width, rect.Width)));
        }

        public object GetCellItem(int index) {
            this.index = index;

            if (index < 0 || index >= Count) {
                return null;
            }

            return this;
        }

        public object GetDataItem(int index) {
            return photoList != null ? photoList[index] : null;
        }

        /// <summary>
        /// Only a loaded, valid photo can be dragged onto the document, as a PhotoData with its
        /// location and pixel size.
        /// </summary>
        public object GetDragItem(int index) {
            this.index = index;

            Photo photo = Photo;

            if (photo == null || photo.State != PhotoState.Valid) {
                return null;
            }

            return new PhotoData(photo.Location, photo.Size);
        }

        public object Value {
            get {
                return new DataViewDrawCellHandler(DrawCell);
            }
        }

        public string Label {
            get {
                Photo photo = Photo;

                return photo != null ? photo.Name : null;
            }
        }

        public void OnPhotoLoaded(Photo photo) {
            int index = photoList != null ? photoList.IndexOf(photo.Location) : -1;

            if (index != -1) {
                InvalidateFrame(GetItemRect(index));
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                PhotoList = null;
                Validator = null;
            }

            base.Dispose(disposing);
        }

        protected Photo Photo {
            get {
                return photoList != null ? photoList[index] : null;
            }
        }

        /// <summary>
        /// Draws inside a 3 px inset: the thumbnail, the broken image for an invalid photo, or
        /// loading text while the thumbnail is on its way. Photos the validator holds get a check
        /// mark at the bottom left, and every photo a border.
        /// </summary>
        protected void DrawCell(DataViewColumn column, Graphics graphics, RectangleF bounds, bool highlight) {
            Photo photo = Photo;

            bounds.Inflate(-3, -3);

            RectangleF imageBounds = Rectangle.Round(Geometry.AlignAndFitRectangle(bounds, ContentAlignment.MiddleCenter, new Size((int) bounds.Width, (int) bounds.Width)));

            if (photo != null) {
                Image image = photo.GetThumbnail(this);

                if (image != null) {
                    graphics.DrawImage(image, Rectangle.Round(Geometry.AlignAndFitRectangle(imageBounds, ContentAlignment.MiddleCenter, image.Size)));
                } else if (photo.State == PhotoState.Invalid) {
                    if (BrokenImage != null) {
                        graphics.DrawImage(BrokenImage, Rectangle.Round(Geometry.AlignRectangle(imageBounds, ContentAlignment.MiddleCenter, BrokenImage.Size)));
                    }
                } else {
                    using (Brush brush = new SolidBrush(ForeColor)) {
                        graphics.DrawString(LoadText, Font, brush, imageBounds, column.TextFormat);
                    }
                }
                if (validator != null && ValidatedImage != null && validator.Contains(photo.Location)) {
                    graphics.DrawImage(ValidatedImage, Geometry.AlignRectangle(RectangleF.Inflate(imageBounds, -2, -1), ContentAlignment.BottomLeft, ValidatedImage.Size));
                }
                graphics.DrawRectangle(SystemPens.ActiveBorder, imageBounds.X, imageBounds.Y, imageBounds.Width, imageBounds.Height);
            }
        }

        /// <summary>
        /// Raised by the list when its folder changes on disk; the rows are rebuilt and the
        /// selection cleared.
        /// </summary>
        protected void OnPhotoListChanged(PhotoList sender, string[] files) {
            index = -1;
            RefreshDataSource();
            SelectedIndex = -1;
        }

        protected void OnValidatorInvalidated(object sender, EventArgs e) {
            InvalidateFrame();
        }
    }
}
