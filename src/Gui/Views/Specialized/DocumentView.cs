/*
 * Displays and edits the pages that a Paginator currently selects, drawing them as a scaled spread
 * inside a scrolling view. Mouse, keyboard, menu and drag-and-drop input become changes on the
 * shared Document. The pages array and the parallel pageRects array, rebuilt by CalculateLayout
 * from the zoom and spacing, are the map every hit test uses to turn view points into page units
 * and back. Mouse gestures run through a single active Editor object; while one is active, most
 * commands beep or first commit it. Context menus keep the clicked object and point as ContextData
 * in their Tag, and each handler reads it back through GetContextMenuData, falling back to the
 * current selection for toolbar and keyboard calls.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Core.Paginators;
using Fenrinix.Core.Utils;
using static Fenrinix.Core.Utils.Holidays;
using Fenrinix.Gui.Dialogs;
using Fenrinix.Gui.Views.Specialized.DocumentEditors;
using Knob = Fenrinix.Core.Utils.Knob;

namespace Fenrinix.Gui.Views.Specialized
{
    public class DocumentView : ScrollView, IDeviceDelegate
    {
        /// <summary>
        /// Internal clipboard entry filled by OnCopyClicked. It holds a cloned graphic or a page
        /// copy, the document it came from, the index of the slot it was copied from, and the
        /// running offset for repeated pastes. OnPaginatorDocumentChanged drops the entry when a
        /// different document appears.
        /// </summary>
        protected class CopyData
        {
            public readonly Document Document;
            public readonly Item Data;
            /// <summary>
            /// Index into the pages array, used as the paste target when no menu gives a page.
            /// GetPageIndex yields -1 for a page that is not on screen, and OnPasteClicked treats
            /// that as out of range.
            /// </summary>
            public int Hint;
            /// <summary>
            /// Accumulated paste offset in page units. It grows by PasteDelta on each keyboard or
            /// toolbar paste and goes back to empty once the offset would move the copy's centre
            /// out of the page.
            /// </summary>
            public PointF Delta;

            public CopyData(Document document, Item data, int hint)
            {
                this.Document = document;
                this.Data = data;
                this.Hint = hint;
                this.Delta = PointF.Empty;
            }
        }
        
        /// <summary>
        /// Payload kept in a context menu's Tag: the object the menu was opened for and the click
        /// point in content coordinates. Insert and paste handlers use that point as the position
        /// for new graphics.
        /// </summary>
        protected class ContextData
        {
            public readonly Object Value;
            public readonly PointF Location;

            /// <summary>
            /// Returns the value only when it is an Item, so callers get null both for a missing
            /// menu and for non-item values such as data-view payloads or fragments.
            /// </summary>
            public static Item Convert(ContextData data)
            {
                if (data == null)
                    return null;
                
                return data.Value as Item;
            }

            /// <summary>
            /// Returns the raw value of any type; used where the value may be a GraphicFragment
            /// rather than an Item.
            /// </summary>
            public static Object Cast(ContextData data)
            {
                if (data == null)
                    return null;
                
                return data.Value;
            }
            
            public ContextData(Object value)
                : this(value, PointF.Empty)
            {
            }

            public ContextData(Object value, PointF location)
            {
                this.Value = value;
                this.Location = location;
            }

            public override Int32 GetHashCode()
            {
                return base.GetHashCode();
            }

            public override Boolean Equals(Object obj)
            {
                return this.Equals(obj as ContextData);
            }

            /// <summary>
            /// Two instances are equal when they hold the same object reference, compared with !=,
            /// and the same location.
            /// </summary>
            public Boolean Equals(ContextData data)
            {
                if (data == null)
                    return false;
                
                if (data == this)
                    return true;

                if (this.Value != data.Value)
                    return false;
                
                if (this.Location != data.Location)
                    return false;
                
                return true;
            }
        }

        /// <summary>
        /// Base for mouse gestures, such as the move, resize and rotate editors created in
        /// OnMouseDown. While the owner's editor field holds an instance, mouse, key, wheel and
        /// paint events go to it instead of the view's own handling. Subclasses reach the view only
        /// through the protected helpers below.
        /// </summary>
        public abstract class Editor
        {
            private DocumentView owner;

            public Editor(DocumentView owner)
            {
                this.owner = owner;
            }

            /// <summary>
            /// False means the owner ends the editor with a commit on the next mouse up. True keeps
            /// it active across clicks until Commit or Rollback is called.
            /// </summary>
            public virtual Boolean IsPersistent
            {
                get
                {
                    return false;
                }
            }

            /// <summary>
            /// Called when the owner drops the editor, with true to keep or false to discard its
            /// changes. By then the owner's editor field is already null.
            /// </summary>
            public virtual void Complete(Boolean commit)
            {
            }
            
            public virtual Boolean IsInputKey(Keys key)
            {
                return false;
            }

            public virtual void OnKeyDown(KeyEventArgs e)
            {
            }

            public virtual void OnMouseDown(MouseEventArgs e)
            {
            }

            public virtual void OnMouseMove(MouseEventArgs e)
            {
            }

            public virtual void OnMouseUp(MouseEventArgs e)
            {
            }

            public virtual void OnMouseWheel(MouseEventArgs e)
            {
            }
            
            public virtual void OnPaint(ScrollViewPaintFrameEventArgs e)
            {
            }

            /// <summary>
            /// Read through Owner.Document, so it needs a paginator that has a document.
            /// </summary>
            protected Paper Paper
            {
                get
                {
                    return this.Owner.Document.Paper;
                }
            }

            /// <summary>
            /// The setter writes the owner's selection field directly, without the repaint that
            /// DocumentView.Select performs. The getter yields null when a GraphicFragment is
            /// selected.
            /// </summary>
            protected virtual Graphic Selection
            {
                get
                {
                    return this.owner.selection as Graphic;
                }

                set
                {
                    this.owner.selection = value;
                }
            }

            protected Boolean SnapToPoint
            {
                get
                {
                    return this.owner.SnapToPoint;
                }
            }

            protected UndoManager UndoManager
            {
                get
                {
                    return this.owner.Document.UndoManager;
                }
            }

            protected DocumentView Owner
            {
                get
                {
                    return this.owner;
                }
            }

			/// <summary>
			/// These wrappers expose the owner's hit tests. Points are in the view's content
			/// coordinates, the form ConvertPoint produces.
			/// </summary>
			protected virtual Graphic GetGraphic(Point point)
			{
				return this.owner.GetGraphic(point);
			}
            
            protected GraphicFragment GetGraphicFragment(Point point)
            {
                return this.owner.GetGraphicFragment(point);
            }
			
            protected virtual List<Graphic> GetGraphics(Point point)
            {
				return this.owner.GetGraphics(point);
            }
            
            protected Page GetPage(Point point)
            {
                return this.owner.GetPage(point);
            }

            protected Rectangle GetPageRect(Page page)
            {
                return this.owner.GetPageRect(page);
            }
            
            /// <summary>
            /// Converts a client point, such as MouseEventArgs.Location, into the coordinate space
            /// of pageRects, which every hit test here expects.
            /// </summary>
            protected virtual Point ConvertPoint(Point point)
            {
                return this.owner.ConvertPoint(point);
            }

            protected void Focus(Object focus)
            {
                this.owner.Focus(focus);
            }

            protected void Select(Graphic selection)
            {
                this.owner.Select(selection);
            }

            /// <summary>
            /// Ends this editor through the owner and discards its changes; Commit does the same
            /// but keeps them. Both clear the owner's field before Complete runs.
            /// </summary>
            protected void Rollback()
            {
                this.owner.ClearEditor(false);
            }

            protected void Commit()
            {
                this.owner.ClearEditor(true);
            }

            /// <summary>
            /// Brackets a batch of document changes; each BeginUpdate needs a matching EndUpdate.
            /// </summary>
            protected void BeginUpdate()
            {
                this.owner.Document.BeginUpdate();
            }

            protected void EndUpdate()
            {
                this.owner.Document.EndUpdate();
            }
            
            /// <summary>
            /// Repaints the whole frame. Editors that draw overlays in OnPaint rely on this to
            /// refresh them.
            /// </summary>
            protected void Invalidate()
            {
                this.owner.InvalidateFrame();
            }
        }

        /// <summary>
        /// Normal paints at full quality. Every other mode makes OnPaintFrame add PaintThumbnails;
        /// OptimizedTemporary does so only while the client size differs from the size recorded
        /// when resizing began.
        /// </summary>
        public enum DrawMode
        {
            Normal,
            Optimized,
            OptimizedTemporary,
            Fast
        }

        [Flags]
        public enum Snaps
        {
            None = 0,
            ToPoint = 1
        }
        
        /// <summary>
        /// Screen resolution used in CalculateLayout to turn the point-based zoom into pixels:
        /// zoom100 × 96 / 72.
        /// </summary>
        public const Int32 PixelsPerInch = 96;
        /// <summary>
        /// Offset in page units added per repeated paste, so successive pastes cascade by 10 units
        /// in each direction.
        /// </summary>
        public static readonly PointF PasteDelta = new PointF(10, 10);
        /// <summary>
        /// Preset zoom levels in hundredths of a percent, so 20000 is 200%. They are in descending
        /// order, which OnZoomInClicked and OnZoomOutClicked depend on, and the zoom box and zoom
        /// menu list them in that order.
        /// </summary>
        public static readonly Int32[] ZoomFactors = new Int32[] { 20000, 15000, 12500, 10000, 7500, 5000, 2500 };

        /// <summary>
        /// Internal clipboard. It is null until something is copied, and it is cleared when the
        /// paginator changes, when a different document appears, or when a save leaves the document
        /// clean.
        /// </summary>
        protected CopyData copy;
        protected ToolStrip toolStrip;
        /// <summary>
        /// Checkbox created together with the tool strip; the AutoLayout property reads its state.
        /// </summary>
        protected CheckBox autoLayout;
        protected Paginator paginator;
        /// <summary>
        /// The active gesture editor, or null. While it is set, most commands beep instead of
        /// acting. ClearEditor and OnMouseUp end it by clearing the field before calling Complete.
        /// </summary>
        protected DocumentView.Editor editor;
        /// <summary>
        /// focus is the drag-and-drop highlight target: a page, a graphic or a GraphicFragment.
        /// selection is the selected Graphic or GraphicFragment. Both are handed to the paint
        /// device on every frame.
        /// </summary>
        protected Object focus, selection;
        /// <summary>
        /// Form whose resize events are hooked while OptimizeResizing is on; null otherwise.
        /// </summary>
        protected Form form;
        /// <summary>
        /// Client size captured when an interactive resize starts. It is compared with the current
        /// size to decide on thumbnail painting and on the final repaint.
        /// </summary>
        protected Size resize;
        /// <summary>
        /// Pages of the current paginator selection, one slot per displayed position. A slot
        /// becomes null when its page is removed from the document.
        /// </summary>
        protected Page[] pages;
        /// <summary>
        /// Screen rectangles parallel to pages: the same index belongs to the same page.
        /// CalculateLayout rebuilds them whenever the pages, the zoom or the size change.
        /// </summary>
        protected Rectangle[] pageRects;
        protected Size spacing;
        /// <summary>
        /// Zoom in hundredths of a percent, where 10000 means 100%. The value 0 means the spread is
        /// fitted into the visible area.
        /// </summary>
        protected Int32 zoom100;
        protected DocumentView.DrawMode drawMode;
        protected DocumentView.Snaps snap;
        protected Boolean hasPageNumbers;
        protected Boolean useMnemonic;
	    /// <summary>
	    /// Whether calendar pages are shown two per paginator index. Only
	    /// OnToggleDuplexModeButtonClicked acts on it, and only for a ScreenPaginator.
	    /// </summary>
	    protected Boolean duplexMode;
		
        /// <summary>
        /// Optional previous/next overlay, painted and hit-tested only for photobooks; null when
        /// hidden.
        /// </summary>
        protected DocumentNavigator    navigator;
        protected PointF               navigatorLocation;
        /// <summary>
        /// Grid appearance and snap switches, initialised from the current preferences.
        /// </summary>
        protected Grid                 grid;

        public event EventHandler SelectedZoomChanged;
        public event EventHandler OpenClicked;
        public event EventHandler SaveClicked;
        public event EventHandler CloseClicked;

        /// <summary>
        /// Every field starts in an empty state so the view works before a paginator is assigned.
        /// The layout arrays are empty rather than null because every loop reads their Length.
        /// </summary>
        public DocumentView()
        {
            Preferences preferences = Preferences.Current;

            this.copy = null;
            this.toolStrip = null;
            this.autoLayout = null;
            this.editor = null;
            this.paginator = null;
            this.focus = null;
            this.form = null;
            this.useMnemonic = false;
            this.selection = null;
            this.resize = Size.Empty;
	        this.duplexMode = true;
			this.drawMode = DocumentView.DrawMode.Normal;
			this.snap = DocumentView.Snaps.ToPoint;
            this.spacing = new Size(0, 0);
            this.pages = new Page[] { };
            this.pageRects = new Rectangle[] { };
            this.hasPageNumbers = false;
            this.navigator = null;
            this.navigatorLocation = PointF.Empty;
            this.zoom100 = 0;
            // Colour, size and front placement come from the preferences;
            // OnEditGridSettingsClicked reloads the same three values after the settings dialog.
            this.grid = new Grid();
            this.grid.Color = preferences.GridColor;
            this.grid.Size = preferences.GridSize;
            this.grid.ShowGridInFront = preferences.GridInFront;

            // Drop support is needed for the drag handling of photos, effects, layouts,
            // backgrounds, ornaments and objects in OnDragOver and OnDragDrop.
            this.AllowDrop = true;
            // Scrolling is driven by ContentSize, which CalculateLayout sets, rather than by the
            // automatic scrolling of child controls.
            this.AutoScroll = false;
            // This font is used for the page labels drawn under photobook pages in OnPaintFrame.
            this.Font = new Font(FontFamily.GenericSerif, 14, System.Drawing.FontStyle.Bold, GraphicsUnit.Point);
            this.Opaque = true;
            this.BackColor = Color.LightGray;
        }

        /// <summary>
        /// True only when the checkbox exists and is fully checked; an indeterminate state reads as
        /// false.
        /// </summary>
        public Boolean AutoLayout
        {
            get
            {
                if (this.autoLayout == null || this.autoLayout.CheckState != CheckState.Checked)
                    return false;
                
                return true;
            }
            set
            {
                if (this.AutoLayout != value)
                {
                    if (value)
                    {
                        // The checkbox is created by the ToolStrip getter; reading ToolStrip here
                        // ensures the checkbox exists before it is checked. The Tag assignment is
                        // only a way to touch the property.
                        if (this.autoLayout == null)
                            this.ToolStrip.Tag = null;
                        
                        this.autoLayout.CheckState = CheckState.Checked;
                    }
                    else
                    {
                        // Without a checkbox the value is already false, so there is nothing to
                        // clear.
                        if (this.autoLayout != null)
                            this.autoLayout.CheckState = CheckState.Unchecked;
                    }
                }
            }
        }
        
        /// <summary>
        /// Null whenever no paginator is assigned; almost every command checks this before acting.
        /// </summary>
        public Document Document
        {
            get
            {
                if (this.paginator == null)
                    return null;
                
                return this.paginator.Document;
            }
        }

	    public Boolean DuplexMode
	    {
		    get
		    {
			    return this.duplexMode;
		    }
		    set
		    {
				this.duplexMode = value;
	    	}
	    }

		public Grid Grid
		{
			get
			{
				return this.grid;
			}
		}

        /// <summary>
        /// Counts the displayed slots whose page passes Page.TestTransformable, so a two-page
        /// spread with one locked page counts 1. ContextMenuProvider picks its one-page or two-page
        /// wording from this count.
        /// </summary>
        public Int32 LogicalPageCount
        {
            get
            {
                Int32 result = 0;
                foreach (Page page in this.pages)
                {
                    if (Page.TestTransformable(page))
                        result++;
				}
				
                return result;
            }
        }

        /// <summary>
        /// Subclasses make the view read-only by overriding IsReadOnly, and a disabled control is
        /// treated as read-only too.
        /// </summary>
        public Boolean IsEditable
        {
            get
            {
                if (this.IsReadOnly || !this.Enabled)
                    return false;
                
                return true;
            }
        }

        public Boolean HasNavigator
        {
            get
            {
                if (this.navigator == null)
                    return false;

                return true;
            }
            set
            {
                if (this.HasNavigator != value)
                {
                    // Clearing the callbacks releases the navigator's references to this view's
                    // handlers before the instance is dropped.
                    if (this.navigator != null)
                    {
                        this.navigator.CloseClicked = null;
                        this.navigator.PrevPageClicked = null;
                        this.navigator.NextPageClicked = null;
                        this.navigator = null;
                    }
                    else
                    {
                        this.navigator = new DocumentNavigator();

                        // Close is wired only when the subclass allows closing; otherwise the
                        // navigator gets no close handler.
                        if (this.CanClose)
                            this.navigator.CloseClicked = OnCloseClicked;
                        
                        this.navigator.PrevPageClicked = OnPrevPageClicked;
                        this.navigator.NextPageClicked = OnNextPageClicked;
                        // Gives a subclass the chance to refresh navigator state after it is
                        // created; the base implementation does nothing.
                        this.InvalidateNavigator();
                    }

                    InvalidateFrame();
                }
            }
        }

        public Boolean HasPageNumbers
        {
            get
            {
                return this.hasPageNumbers;
            }
            set
            {
                if (this.hasPageNumbers != value)
                {
                    this.hasPageNumbers = value;
                    this.InvalidateFrame();
                }
            }
        }
		
        public Boolean HasGrid
        {
            get
            {
                return this.grid.ShowGrid;
            }
            set
            {
				if (this.grid.ShowGrid != value)
				{
					this.grid.ShowGrid = value;
					this.InvalidateFrame();
				}
            }
        }

        public Boolean HasGridInFront
        {
            get
            {
                return this.grid.ShowGridInFront;
            }
            set
            {
				if (this.grid.ShowGridInFront != value)
				{
					this.grid.ShowGridInFront = value;
					
					// Moving a hidden grid between layers changes nothing on screen, so the frame
					// is repainted only while the grid is shown.
					if (this.grid.ShowGrid)
						this.InvalidateFrame();
				}
            }
        }

        /// <summary>
        /// The zoom box is the scroll view's HorizontalWidget, so any widget in that place counts
        /// as having one.
        /// </summary>
        public Boolean HasZoomBox
        {
            get
            {
                if (this.HorizontalWidget == null)
                    return false;

                return true;
            }
            set
            {
                if (this.HasZoomBox != value)
                {
                    if (value)
                    {
                        // Item 0 is the localized Auto entry, which means fit (zoom100 = 0). The
                        // remaining items are the ZoomFactors, so 20000 is shown as "200%".
                        ComboBox comboBox = new ComboBox();
                        comboBox.Items.Add(Localized.String["Auto.Info"]);
                        foreach (Int32 zoomFactor in ZoomFactors)
                            comboBox.Items.Add(String.Format("{0}%", zoomFactor / 100.0f));

                        comboBox.DropDownStyle = ComboBoxStyle.DropDownList;
                        comboBox.IntegralHeight = false;
                        comboBox.SelectedIndex = 0;
                        comboBox.TabStop = false;
                        comboBox.Width = 55;
                        comboBox.Font = Control.DefaultFont;
                        // Rejects typed text that is neither Auto, in English or localized, nor a
                        // number from 25 to 400 once whitespace and the percent sign are trimmed.
                        // A parse failure also cancels, which keeps focus in the box.
                        comboBox.Validating += delegate(Object sender, CancelEventArgs e)
                        {
                            try
                            {
                                // For example, " 150% " becomes "150" and "AUTO" becomes "auto".
                                String zoomText = ((ComboBox)sender).Text.ToLower().Trim('\n', '\t', '\r', ' ', '%');
                                if (!zoomText.Equals("auto") && !zoomText.Equals(Localized.String["Auto.Info"].ToLower()))
                                {
                                    // The cast truncates, so "99.9" counts as 99.
                                    Int32 zoom100 = (Int32)Double.Parse(zoomText);
                                    if (zoom100 < 25 || zoom100 > 400)
                                        e.Cancel = true;
                                }
                            }
                            catch (Exception)
                            {
                                e.Cancel = true;
                            }
                        };
                        // Applies the chosen entry. A percentage p becomes zoom100 = p × 100, so
                        // 150% gives 15000; Auto gives 0; then the layout is recomputed. This path
                        // writes the field directly and does not raise SelectedZoomChanged.
                        comboBox.SelectedValueChanged += delegate(Object sender, EventArgs e)
                        {
                            try
                            {
                                String zoomText = ((ComboBox)sender).Text.ToLower().Trim('\n', '\t', '\r', ' ', '%');
                                if (!zoomText.Equals("auto") && !zoomText.Equals(Localized.String["Auto.Info"].ToLower()))
                                {
                                    Int32 zoom100 = (Int32)Double.Parse(zoomText);
                                    if (this.zoom100 != zoom100 && zoom100 >= 25 && zoom100 <= 400)
                                    {
                                        this.zoom100 = zoom100 * 100;
                                        this.CalculateLayout();
                                    }
                                }
                                else
                                {
                                    this.zoom100 = 0;
                                    this.CalculateLayout();
                                }
                                
                                // Hands keyboard focus back to the view, so arrow and page keys go
                                // to the document rather than to the combo box.
                                this.Focus();
                            }
                            catch (Exception)
                            {
                            }
                        };

                        this.HorizontalWidget = comboBox;
                    }
                    else
                    {
                        this.HorizontalWidget = null;
                    }
                }
            }
        }

        /// <summary>
        /// When on, interactive resizing of the containing form switches painting to thumbnails;
        /// see OnResizeBegin and OnResizeEnd.
        /// </summary>
        public Boolean OptimizeResizing
        {
            get
            {
                if (this.form == null)
                    return false;

                return true;
            }
            set
            {
                if (value)
                {
                    // FindForm returns null while the control is not on a form. In that case
                    // nothing is hooked and the getter stays false.
                    Form form = this.FindForm();
                    if (this.form != form)
                    {
                        // Unhooks the previous form first, through the false branch, so no stale
                        // ResizeBegin or ResizeEnd handlers remain.
                        if (this.form != null)
                            this.OptimizeResizing = false;
                        this.form = form;
                        if (this.form != null)
                        {
                            this.form.ResizeBegin += this.OnResizeBegin;
                            this.form.ResizeEnd += this.OnResizeEnd;
                        }
                    }
                }
                else
                {
                    if (this.form != null)
                    {
                        this.form.ResizeBegin -= this.OnResizeBegin;
                        this.form.ResizeEnd -= this.OnResizeEnd;
                        this.form = null;
                    }
                }
            }
        }

        public Paginator Paginator
        {
            get
            {
                return this.paginator;
            }
            set
            {
                if (this.paginator != value)
                {
                    if (this.paginator != null)
                    {
                        // The old subscriptions are removed so the previous paginator no longer
                        // drives this view.
                        this.paginator.DocumentChanged -= this.OnPaginatorDocumentChanged;
                        this.paginator.SelectedIndexChanged -= this.OnPaginatorSelectedIndexChanged;
                    }
                    
                    this.paginator = value;
                    // The clipboard entry belongs to the old paginator's document, so it is
                    // dropped.
                    this.copy = null;

                    if (this.paginator != null)
                    {
                        this.paginator.DocumentChanged += this.OnPaginatorDocumentChanged;
                        this.paginator.SelectedIndexChanged += this.OnPaginatorSelectedIndexChanged;
                    }

                    // Pulls the new paginator's current selection into pages and recomputes the
                    // layout, the same path used when the selection changes later.
                    this.OnPaginatorSelectedIndexChanged(null, null);
                }
            }
        }

        /// <summary>
        /// The single transformable page on screen, or null when there is none or more than one.
        /// Single-page insert and background commands target it.
        /// </summary>
        public Page SelectedPage
        {
            get
            {
                Page result = null;
                
                foreach (Page page in this.pages)
                {
                    if (Page.TestTransformable(page))
                    {
                        if (result != null)
                            return null;
                        
                        result = page;
                    }
                }

                return result;
            }
        }

		public Boolean SnapToPoint
		{
			get
			{
				return this.grid.SnapToPoint;
			}
			set
			{
				this.grid.SnapToPoint = value;
			}
		}

		public Boolean SnapToGrid
		{
			get
			{
				return this.grid.SnapToGrid;
			}
			set
			{
				this.grid.SnapToGrid = value;
			}
		}

		public Boolean SnapToGuides
		{
			get
			{
				return this.grid.SnapToGuides;
			}
			set
			{
				this.grid.SnapToGuides = value;
			}
		}

        /// <summary>
        /// Built on first access, together with the AutoLayout checkbox. The buttons call the same
        /// handlers as the context menus with the button as sender, so GetContextMenuData returns
        /// null and the handlers act on the current selection.
        /// </summary>
        public ToolStrip ToolStrip
        {
            get
            {
                if (this.toolStrip == null)
                {
                    ToolStripButton open = new ToolStripButton();
                    open.Click += this.OnOpenClicked;
                    open.DisplayStyle = ToolStripItemDisplayStyle.Image;
                    open.Image = ((Image)Localized.Image["Open.Small"]);
                    open.Text = Localized.String["OpenFile.Action"];
                    open.Alignment = ToolStripItemAlignment.Right;
                    open.TextImageRelation = TextImageRelation.ImageBeforeText;

                    ToolStripButton save = new ToolStripButton();
                    save.Click += this.OnSaveClicked;
                    save.DisplayStyle = ToolStripItemDisplayStyle.Image;
                    save.Image = ((Image)Localized.Image["Save.Small"]);
                    save.Text = Localized.String["SaveFile.Action"];
                    save.Alignment = ToolStripItemAlignment.Right;
                    save.TextImageRelation = TextImageRelation.ImageBeforeText;

                    ToolStripButton preview = new ToolStripButton();
                    preview.Click += this.OnPreviewClicked;
                    preview.DisplayStyle = ToolStripItemDisplayStyle.Image;
                    preview.Image = ((Image)Localized.Image["Preview.Small"]);
                    preview.Text = Localized.String["Preview.Action"];
                    preview.Alignment = ToolStripItemAlignment.Right;
                    preview.TextImageRelation = TextImageRelation.ImageBeforeText;

                    this.autoLayout = new CheckBox();
                    this.autoLayout.CheckStateChanged += this.OnAutoLayoutCheckStateChanged;
                    this.autoLayout.Size = new Size(100, 31);
                    this.autoLayout.Text = Localized.String["SmartLayout.Info"];
                    
					ToolStripControlHost autoLayout = new ToolStripControlHost(this.autoLayout);
                    autoLayout.Alignment = ToolStripItemAlignment.Left;

                    ToolStripSeparator separator = new ToolStripSeparator();
                    separator.Alignment = ToolStripItemAlignment.Right;
                    separator.AutoSize = false;
                    separator.Height = 20;

					ToolStripButton paste = new ToolStripButton();
					paste.Click += this.OnPasteClicked;
					paste.DisplayStyle = ToolStripItemDisplayStyle.Image;
					paste.Image = ((Image)Localized.Image["Paste.Small"]);
					paste.Text = Localized.String["Paste.Action"];
					paste.Alignment = ToolStripItemAlignment.Right;
					paste.TextImageRelation = TextImageRelation.ImageBeforeText;

					ToolStripButton copy = new ToolStripButton();
					copy.Click += this.OnCopyClicked;
					copy.DisplayStyle = ToolStripItemDisplayStyle.Image;
					copy.Image = ((Image)Localized.Image["Copy.Small"]);
					copy.Text = Localized.String["Copy.Action"];
					copy.Alignment = ToolStripItemAlignment.Right;
					copy.TextImageRelation = TextImageRelation.ImageBeforeText;

					ToolStripButton cut = new ToolStripButton();
					cut.Click += this.OnCutClicked;
					cut.DisplayStyle = ToolStripItemDisplayStyle.Image;
					cut.Image = ((Image)Localized.Image["Cut.Small"]);
					cut.Text = Localized.String["Cut.Action"];
					cut.Alignment = ToolStripItemAlignment.Right;
					cut.TextImageRelation = TextImageRelation.ImageBeforeText;

					ToolStripButton delete = new ToolStripButton();
					delete.Click += this.OnDeleteClicked;
					delete.DisplayStyle = ToolStripItemDisplayStyle.Image;
					delete.Image = ((Image)Localized.Image["Delete.Small"]);
					delete.Text = Localized.String["Delete.Action"];
					delete.Alignment = ToolStripItemAlignment.Right;
					delete.TextImageRelation = TextImageRelation.ImageBeforeText;

                    ToolStripSeparator separator2 = new ToolStripSeparator();
                    separator2.Alignment = ToolStripItemAlignment.Right;
                    separator2.AutoSize = false;
                    separator2.Height = 20;

                    ToolStripButton undo = new ToolStripButton();
                    undo.Click += this.OnUndoClicked;
                    undo.DisplayStyle = ToolStripItemDisplayStyle.Image;
                    undo.Image = ((Image)Localized.Image["Undo.Small"]);
                    undo.Text = Localized.String["Undo.Action"];
                    undo.Alignment = ToolStripItemAlignment.Right;
                    undo.TextImageRelation = TextImageRelation.ImageBeforeText;
                    
                    ToolStripButton redo = new ToolStripButton();
                    redo.Click += this.OnRedoClicked;
                    redo.DisplayStyle = ToolStripItemDisplayStyle.Image;
                    redo.Image = ((Image)Localized.Image["Redo.Small"]);
                    redo.Text = Localized.String["Redo.Action"];
                    redo.Alignment = ToolStripItemAlignment.Right;
                    redo.TextImageRelation = TextImageRelation.ImageBeforeText;

                    this.toolStrip = new ToolStrip();
                    // Layout is suspended while the properties are set and resumed without forcing
                    // an immediate layout pass.
                    this.toolStrip.SuspendLayout();
                    this.toolStrip.AutoSize = false;
                    this.toolStrip.CanOverflow = false;
                    this.toolStrip.Dock = DockStyle.Bottom;
                    this.toolStrip.GripStyle = ToolStripGripStyle.Hidden;
                    this.toolStrip.ImageScalingSize = new Size(16, 16);
                    // WinForms lays out right-aligned items from the right edge in collection
                    // order, so save ends up at the far right and undo sits furthest left of the
                    // group.
                    this.toolStrip.Items.AddRange(new ToolStripItem[] { save, open, preview, separator, paste, copy, cut, delete, separator2, redo, undo });
                    this.toolStrip.Location = new Point(0, 0);
                    this.toolStrip.Renderer = new Fenrinix.Gui.ToolStripRenderers.SimpleToolStripRenderer();
                    this.toolStrip.Padding = new Padding(2, 4, 18, 0);
                    this.toolStrip.Size = new Size(300, 31);
                    this.toolStrip.Stretch = true;
                    this.toolStrip.TabIndex = 1;
                    this.toolStrip.ResumeLayout(false);
                }
                
                return this.toolStrip;
            }
        }

        /// <summary>
        /// Centre of whichever is larger in each direction, the scrollable content or the visible
        /// frame. PaintGrid uses it as the grid origin so a line passes through the centre of the
        /// layout.
        /// </summary>
        public Point MidPoint
        {
			get
			{
                return Point.Round(Geometry.Mid(Geometry.Max(this.ContentSize, this.FrameRectangle.Size)));
			}
        }

        public Boolean UseMnemonic
        {
            get
            {
                return this.useMnemonic;
            }
            set
            {
                this.useMnemonic = value;            
            }
        }

        /// <summary>
        /// The zoom actually in effect, in hundredths of a percent. In fit mode it is derived from
        /// the visible size and the unscaled layout size, using the layout's larger dimension. For
        /// example, a layout 1000 wide and 700 tall in an 800-pixel-wide view gives 800 / 1000 ×
        /// 10000 = 8000, that is 80%.
        /// </summary>
        public Int32 ActualZoom
        {
			get
			{
                if (this.zoom100 == 0 && Document != null)
                {
                    try
                    {
                        Size clientSize = this.VisibleRectangle.Size;
                        Size layoutSize = Document.Paper.GetLayoutSize(this.pages, 0, this.spacing);
                        if (layoutSize.Width > layoutSize.Height)
                            return (Int32)Math.Round(((Double)clientSize.Width / (Double)layoutSize.Width) * 10000);
                        else
                            return (Int32)Math.Round(((Double)clientSize.Height / (Double)layoutSize.Height) * 10000);
                    }
                    catch (Exception e)
                    {
                        // A failure while measuring is logged, and the stored 0 is returned
                        // instead.
                        Log.Warning(e);
                    }
                }
                return this.zoom100;
			}
		}
        
        /// <summary>
        /// Pixels per page unit, taken from the first non-null slot: a page 500 units wide drawn
        /// 250 pixels wide gives 0.5. Returns 1 when nothing is displayed.
        /// </summary>
        public Single ScaleFactor
        {
            get
            {
                for (Int32 i = 0; i < this.pages.Length; i++)
                {
                    Page page = this.pages[i];
                    if (page != null)
                        return (Single)this.pageRects[i].Width / (Single)page.Size.Width;
                }
                return 1;
            }
        }

        /// <summary>
        /// Accepts 0 (fit) up to 40000 (400%); an unchanged value or one outside that range is
        /// ignored.
        /// </summary>
        public Int32 Zoom
        {
            get
            {
                return this.zoom100;
            }
            set
            {
                if (this.zoom100 != value && value >= 0 && value <= 40000)
                {
                    // The combo box shows, for example, "125%" for 12500. Fit mode selects the
                    // Auto entry at index 0.
                    String zoomText = (value == 0 ? null : String.Format("{0}%", value / 100.0f));
                    ComboBox comboBox = this.HorizontalWidget as ComboBox;
                    
                    this.zoom100 = value;

                    if (comboBox != null)
                    {
                        Int32 index = (zoomText == null ? 0 : comboBox.FindStringExact(zoomText));
                        // A preset is selected by index; any other value is written as free text
                        // into the box.
                        if (index != -1)
                            comboBox.SelectedIndex = index;
                        else
                            comboBox.Text = zoomText;
                    }
                    
                    // The layout is computed before the event fires, so listeners already see the
                    // new page rectangles.
                    this.CalculateLayout();
                    this.OnSelectedZoomChanged(EventArgs.Empty);
                    
                    // With AutoScroll on, the layout is computed a second time after the listeners
                    // have run.
                    if (this.AutoScroll)
                        this.CalculateLayout();
                }
            }
        }

        public Size Spacing
        {
            get
            {
                return this.spacing;
            }
            set
            {
                if (!this.spacing.Equals(value))
                {
                    this.spacing = value;

                    // A fixed zoom recomputes the layout with the new spacing; in fit mode only a
                    // repaint is requested.
                    if (this.zoom100 != 0)
                        this.CalculateLayout();
                    else
                        this.InvalidateFrame();
                }
            }
        }

        /// <summary>
        /// Public way to commit and end the active editor; does nothing when no editor is active.
        /// </summary>
        public void Complete()
        {
            if (editor != null)
                this.ClearEditor(true);
        }

	    /// <summary>
	    /// Recomputes the page rectangles and repaints without reloading the pages array from the
	    /// paginator.
	    /// </summary>
	    public void RefreshDataSource()
	    {
		    this.CalculateLayout();
	    }
		
        /// <summary>
        /// Builds the menu offered for an item picked in a data view: a background, photo, effect,
        /// layout or ornament. It returns null for any other payload. Each menu stores the payload
        /// as ContextData with an empty location, and the click handlers read it back through
        /// GetContextMenuData.
        /// </summary>
        public ContextMenuStrip ContextMenuProvider(DataViewSelection selection)
        {
            Object data = selection.DragItem;
            
            ContextMenuStrip result = null;
            Int32 pageCount = this.LogicalPageCount;
            Boolean isCalendar = false;
            // Calendars are kept out of the left/right wording and out of the two-page background
            // spread options below.
            if (Document != null && Document.Style == DocumentStyle.Photocalendar)
                isCalendar = true;

            if (data is BackgroundData)
            {
                result = new ContextMenuStrip();
                result.Tag = new ContextData(data);

                // With two editable pages on screen, the menu offers both, left and right; the
                // separator divides these from the all-pages items.
                if (pageCount == 2)
                {
                    result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyBackgroundToBothPages.Action"], null, this.OnApplyBackgroundToSelectedPagesClicked));
                    result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyBackgroundToLeftPage.Action"], null, this.OnApplyBackgroundToLeftPageClicked));
                    result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyBackgroundToRightPage.Action"], null, this.OnApplyBackgroundToRightPageClicked));
                    result.Items.Add(new ToolStripSeparator());
                }
                
                // With one editable page, the label names its side when two slots are shown: left
                // when slot 0 is filled, otherwise right. Single-slot views and calendars get
                // "selected page" instead. All three labels run the same handler.
                if (pageCount == 1 && this.pages[0] != null)
                {
                    Boolean left = (!isCalendar && this.pages.Length == 2 && this.pages[0] != null);
                    Boolean right = (!isCalendar && this.pages.Length == 2 && this.pages[1] != null);
                    
                    if (left)
                        result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyBackgroundToLeftPage.Action"], null, this.OnApplyBackgroundToSelectedPagesClicked));
                    else if (right)
                        result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyBackgroundToRightPage.Action"], null, this.OnApplyBackgroundToSelectedPagesClicked));
                    else
                        result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyBackgroundToSelectedPage.Action"], null, this.OnApplyBackgroundToSelectedPagesClicked));
                }

                result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyBackgroundToAllPages.Action"], null, this.OnApplyBackgroundToAllPagesClicked));
                
                // The paired spread over all pages is offered only when both displayed pages are
                // editable.
                if (pageCount == 2)
                    result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyBackgroundBothToAllPages.Action"], null, this.OnApplyBackgroundBothToAllPagesClicked));
            }
            else if (data is PhotoData)
            {
                result = new ContextMenuStrip();
                result.Tag = new ContextData(data);

                // Offered only while an image field is selected, because
                // OnInsertPhotoToSelectedObjectClicked fills the selection.
                if (this.selection is ImageField)
                    result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToSelectedObject.Action"], null, this.OnInsertPhotoToSelectedObjectClicked));

                if (pageCount == 2)
                {
                    // With two editable pages, each side is offered only if its page is
                    // transformable, and the background for both pages is always added.
                    Boolean left = false, right = false;
                    
                    if (Page.TestTransformable(this.pages[0]))
                    {
                        result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToLeftPage.Action"], null, this.OnInsertPhotoToLeftPageClicked));
                        left = true;
                    }
                    if (Page.TestTransformable(this.pages[1]))
                    {
                        result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToRightPage.Action"], null, this.OnInsertPhotoToRightPageClicked));
                        right = true;
                    }
                    
                    if (left && right)
                        result.Items.Add(new ToolStripSeparator());

                    if (left)
                        result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToLeftPageAsBackground.Action"], null, this.OnInsertPhotoToLeftPageAsBackgroundClicked));
                    if (right)
                        result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToRightPageAsBackground.Action"], null, this.OnInsertPhotoToRightPageAsBackgroundClicked));
                    
                    result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToBothPagesAsBackground.Action"], null, this.OnInsertPhotoToBothPagesAsBackgroundClicked));
                }

                if (pageCount == 1)
                {
                    // Side detection for a single editable page in a two-slot, non-calendar view.
                    // The "both background" entries reuse the selected-page background handler,
                    // which spreads the image.
                    Boolean left = (!isCalendar && this.pages.Length == 2 ? Page.TestTransformable(this.pages[0])   : false);
                    Boolean right = (!isCalendar && this.pages.Length == 2 ? Page.TestTransformable(this.pages[1])  : false);
                    
                    if (left)
                    {
                        result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToLeftPage.Action"], null, this.OnInsertPhotoToSelectedPageClicked));
                        result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToLeftPageAsBackground.Action"], null, this.OnInsertPhotoToLeftPageAsBackgroundClicked));
                        result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToLeftPageAsBothBackground.Action"], null, this.OnInsertPhotoToSelectedPageAsBackgroundClicked));
                    }
                    else if(right)
                    {
                        result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToRightPage.Action"], null, this.OnInsertPhotoToSelectedPageClicked));
                        result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToRightPageAsBackground.Action"], null, this.OnInsertPhotoToRightPageAsBackgroundClicked));
                        result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToRightPageAsBothBackground.Action"], null, this.OnInsertPhotoToSelectedPageAsBackgroundClicked));
                    }
					else
					{
						result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToSelectedPage.Action"], null, this.OnInsertPhotoToSelectedPageClicked));
						result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToSelectedPageAsBackground.Action"], null, this.OnInsertPhotoToSelectedPageAsBackgroundClicked));
					}
				}

                result.Items.Add(new ToolStripSeparator());
				result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToAllPagesAsBackground.Action"], null, this.OnInsertPhotoAsBackgroundToAllPagesClicked));

                // Spread backgrounds across all pages need a two-slot view and are never offered
                // for calendars.
                if (!isCalendar && this.pages.Length == 2)
					result.Items.Add(new ToolStripMenuItem(Localized.String["InsertPhotoToAllPagesAsBothBackground.Action"], null, this.OnInsertPhotoAsBothBackgroundToAllPagesClicked));
			}
            else if (data is EffectData)
            {
                result = new ContextMenuStrip();
                result.Tag = new ContextData(data);
                // An effect goes either to the selected image field or to every editable image
                // field in the document.
                result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyEffectToSelectedImageFields.Action"], null, this.OnApplyEffectToSelectedImageFieldsClicked));
                result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyEffectToAllImageFields.Action"], null, this.OnApplyEffectToAllImageFieldsClicked));
            }
            else if (data is LayoutData)
            {
                result = new ContextMenuStrip();
                result.Tag = new ContextData(data);

                if (pageCount == 2)
                {
                    result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyLayoutToBothPages.Action"], null, this.OnApplyLayoutToSelectedPagesClicked));
                    result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyLayoutToLeftPage.Action"], null, this.OnApplyLayoutToLeftPageClicked));
                    result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyLayoutToRightPage.Action"], null, this.OnApplyLayoutToRightPageClicked));
                    result.Items.Add(new ToolStripSeparator());
                }
                
                // A single editable page gets one entry for the selected page.
                if (pageCount == 1 && this.pages[0] != null)
                {
                    result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyLayoutToSelectedPage.Action"], null, this.OnApplyLayoutToSelectedPagesClicked));
                }

                result.Items.Add(new ToolStripMenuItem(Localized.String["ApplyLayoutToAllPages.Action"], null, this.OnApplyLayoutToAllPagesClicked));
            }
            else if (data is OrnamentData)
            {
                result = new ContextMenuStrip();
                result.Tag = new ContextData(data);
                // Ornaments go onto one side or onto the single selected page; there is no
                // all-pages option.
                if (pageCount == 2)
                {
                    result.Items.Add(new ToolStripMenuItem(Localized.String["InsertOrnamentToLeftPage.Action"], null, this.OnInsertOrnamentToLeftPageClicked));
                    result.Items.Add(new ToolStripMenuItem(Localized.String["InsertOrnamentToRightPage.Action"], null, this.OnInsertOrnamentToRightPageClicked));
                }
                if (pageCount == 1)
                {
                    result.Items.Add(new ToolStripMenuItem(Localized.String["InsertOrnamentToSelectedPage.Action"], null, this.OnInsertOrnamentToSelectedPageClicked));
                }
            }

            return result;
        }
        
        public Boolean IsCalendar
        {
            get
            {
				Document document = this.Document;
				if (document == null || document.Style != DocumentStyle.Photocalendar)
					return false;

				return true;
            }
        }

        public Boolean IsPhotobook
        {
            get
            {
				Document document = this.Document;
				if (document == null || document.Style != DocumentStyle.Photobook)
					return false;

				return true;
            }
        }
        
        /// <summary>
        /// Device delegate callbacks: OnPaintFrame makes this view the device delegate. The grid is
        /// drawn here either behind a page's graphics (Before) or over them (After), only on
        /// editable pages and only while the grid is shown.
        /// </summary>
        public void BeforeGraphics(Device device, Page page)
        {
            if (this.grid.ShowGrid && !this.grid.ShowGridInFront && page.Editable)
            {
                this.PaintGrid(device, this.GetPageRect(page));
            }
        }

        public void AfterGraphics(Device device, Page page)
        {
            if (this.grid.ShowGrid && this.grid.ShowGridInFront && page.Editable)
            {
                this.PaintGrid(device, this.GetPageRect(page));
            }
        }
        
        /// <summary>
        /// Draws vertical and horizontal lines across rect, spaced by the grid size converted to
        /// pixels. The origin is the layout midpoint reduced modulo that spacing. Example: grid
        /// size 40 at scale 0.5 gives 20 pixels, and a midpoint x of 410 gives origin 10. With
        /// rect.X = 105 and width 200, the loop runs from start 5 to stop 16 and draws x = 110,
        /// 130, up to 310.
        /// </summary>
        protected void PaintGrid(Device device, Rectangle rect)
        {
			Single size = this.grid.Size * this.ScaleFactor;
			PointF origo = (PointF)this.MidPoint;
			origo.X = origo.X % size;
			origo.Y = origo.Y % size;
			
            using (Pen pen = new Pen(this.grid.Color))
            {
				Int32 start = (Int32)Math.Floor(rect.X / size);
				Int32 stop  = (Int32)Math.Ceiling((rect.X + rect.Width) / size);
				
				for (; start < stop; start++)
				{
					Single x = (Single)Math.Round(size * start + origo.X);
					device.DrawLine(pen, new PointF(x, rect.Y), new PointF(x, rect.Y + rect.Height), 0);
				}

				start = (Int32)Math.Floor(rect.Y / size);
				stop  = (Int32)Math.Ceiling((rect.Y + rect.Height) / size);
				
				for (; start < stop; start++)
				{
					Single y = (Single)Math.Round(size * start + origo.Y);
					device.DrawLine(pen, new PointF(rect.X, y), new PointF(rect.X + rect.Width, y), 0);
				}
			}
        }

        /// <summary>
        /// Overridden by subclasses. The base view is editable and has no close action, so Ctrl+X
        /// cuts and the navigator gets no close button.
        /// </summary>
        protected virtual Boolean IsReadOnly
        {
            get
            {
                return false;
            }
        }
        
        protected virtual Boolean CanClose
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returning true makes WinForms deliver these keys to OnKeyDown instead of using them for
        /// dialog navigation. Page keys always belong to the view. While an editor is active it
        /// decides; otherwise arrows, Tab, Back and Delete are claimed for moving, cycling and
        /// deleting the selection.
        /// </summary>
        protected override Boolean IsInputKey(Keys key)
        {
            switch (key)
            {
                case Keys.PageDown:
                case Keys.PageUp:
                    return true;
				default:
					if (this.editor != null)
					{
						if (this.editor.IsInputKey(key))
							return true;
					}
					else
					{
						switch (key)
						{
							case Keys.Back:
							case Keys.Tab:
							case Keys.Left:
							case Keys.Up:
							case Keys.Right:
							case Keys.Down:
							case Keys.Delete:
								return true;
						}
					}
					break;
            }

            return base.IsInputKey(key);
        }

        protected virtual void InvalidateNavigator()
        {
        }
        
        /// <summary>
        /// Unsubscribes from the paginator so it keeps no references to this disposed control.
        /// </summary>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                if (this.paginator != null)
                {
                    this.paginator.DocumentChanged -= this.OnPaginatorDocumentChanged;
                    this.paginator.SelectedIndexChanged -= this.OnPaginatorSelectedIndexChanged;
                    this.paginator = null;
                }
            }
            
            base.Dispose(disposing);
        }

        /// <summary>
        /// With UseMnemonic set, Ctrl+letter shortcuts arrive as control characters 1 to 26. Adding
        /// 'a' − 1 maps them back to letters, so 15 becomes 'o' and 19 becomes 's'.
        /// </summary>
        protected override Boolean ProcessMnemonic(Char charCode)
        {
            if (this.useMnemonic)
            {
                if (charCode > 0 && charCode <= 26)
                {
                    switch (charCode + 'a' - 1)
                    {
                        case 'o':
                            this.OnOpenClicked(null, null);
                            return true;

                        case 'p':
                            this.OnPreviewClicked(null, null);
                            return true;

                        case 's':
                            this.OnSaveClicked(null, null);
                          	return true;
                            
                        // Ctrl+X closes the view when the subclass allows closing; otherwise it
                        // cuts.
                        case 'x':
                            if (this.CanClose)
                                this.OnCloseClicked(null, null);
                            else
                                this.OnCutClicked(null, null);
                          	return true;
                            
                        case 'c':
                            this.OnCopyClicked(null, null);
                          	return true;
                            
                        case 'v':
                            this.OnPasteClicked(null, null);
                          	return true;

                        case 'z':
                            this.OnUndoClicked(null, null);
                            return true;
                            
                        case 'y':
                            this.OnRedoClicked(null, null);
                            return true;
                    }
                }
            }
            return base.ProcessMnemonic(charCode);
        }

        /// <summary>
        /// Wrappers around the document's update batch that do nothing when no document is shown;
        /// the background drop uses them.
        /// </summary>
        private void BeginUpdate()
        {
            Document document = this.Document;
            if (document != null)
                document.BeginUpdate();
        }

        private void EndUpdate()
        {
            Document document = this.Document;
            if (document != null)
                document.EndUpdate();
        }

        /// <summary>
        /// Adds a clone of graphic to page, centred on point, a content-space position such as a
        /// drop point or a menu click. With textImage the graphic's bounds are read as pixels and
        /// scaled into page units first; dropped objects use this. Otherwise the bounds are page
        /// units and only their size is kept. Example: a 200×100 field at a point mapping to page
        /// (500, 300) gets bounds (400, 250, 200, 100).
        /// </summary>
        private void InsertGraphic(Graphic graphic, Page page, PointF point, Boolean textImage)
        {
            Document document = this.Document;
            if (document != null && graphic != null)
            {
                RectangleF pageBounds = page.Bounds;
                RectangleF pageRect   = this.GetPageRect(page);
                RectangleF graphicRect = textImage ? Geometry.ConvertRect(graphic.Bounds, pageRect, pageBounds) : graphic.Bounds;

                PointF center = Geometry.ConvertPoint(point, pageRect, pageBounds);

				// Only the clone is added, so the caller's instance is never placed on the page.
				graphic = (Graphic)graphic.Clone();
                graphic.Bounds = new RectangleF(center.X - (graphicRect.Width / 2), center.Y - (graphicRect.Height / 2), graphicRect.Width, graphicRect.Height);
            
		        // With snap to point on, Graphic.Round is applied before the graphic is added.
		        if (this.SnapToPoint)
			        graphic.Round();
                
                page.Graphics.Add(graphic);

                // Only transformable graphics become the selection.
                if (Graphic.TestTransformable(graphic))
                    this.Select(graphic);
            }
        }

	    /// <summary>
	    /// A non-null EventArgs is what enables the warning dialog in OnDeleteEmptyPagesClicked, so
	    /// ui chooses between an interactive and a silent run.
	    /// </summary>
	    public void DeleteEmptyPages(Boolean ui)
	    {
		    this.OnDeleteEmptyPagesClicked(null, ui ? EventArgs.Empty : null);
	    }

        /// <summary>
        /// Called wherever a command is refused because an editor is active.
        /// </summary>
        private void Beep()
        {
        }

        /// <summary>
        /// The field is cleared before Complete runs, so anything Complete triggers sees no active
        /// editor and cannot end it a second time.
        /// </summary>
        private void ClearEditor(Boolean commit)
        {
            if (this.editor != null)
            {
                DocumentView.Editor editor = this.editor;
                this.editor = null;
                editor.Complete(commit);
            }
        }

	    /// <summary>
	    /// Moves a transformable graphic by vector in page units; OnKeyDown passes 5-unit steps.
	    /// </summary>
	    private void MoveGraphic(Graphic graphic, PointF vector)
	    {
		    Document document = this.Document;
		    if (document != null)
		    {
			    // The arrow keys pass a vector whose Y points up, while page Y grows downward.
			    if (Graphic.TestTransformable(graphic))
				    graphic.Bounds = Geometry.Offset(graphic.Bounds, vector.X, -vector.Y);
		    }
	    }

        /// <summary>
        /// Sets the drag highlight after giving the control keyboard focus. The old and new
        /// highlight rectangles are repainted, each inflated by 2 pixels for the outline. A
        /// rectangle lying fully inside the other is skipped, since the other repaint already
        /// covers it.
        /// </summary>
        private void Focus(Object focus)
        {
            this.Focus();
    
            if (!Object.Equals(this.focus, focus))
            {
                Rectangle focusRectangle = this.GetFocusRect(this.focus);
                Rectangle value = this.GetFocusRect(focus);

                this.focus = focus;
                
                if (!focusRectangle.IsEmpty && !value.Contains(focusRectangle))
                    this.InvalidateFrame(Rectangle.Inflate(focusRectangle, 2, 2));
                
                if (!value.IsEmpty && !focusRectangle.Contains(value))
                    this.InvalidateFrame(Rectangle.Inflate(value, 2, 2));
            }
        }

        /// <summary>
        /// Cycles the selection through the transformable graphics in page order, then container
        /// order. Forward picks the graphic after the selection, or the first one when nothing is
        /// selected or the last is selected. Backward picks the one before, or the last. Example
        /// with A, B, C and B selected: forward gives C and backward gives A; with C selected,
        /// forward wraps to A.
        /// </summary>
        private void Select(Boolean forward)
        {
            Document document = this.Document;
            if (document != null)
            {
                Graphic first = null, last = null;
            
                foreach (Page page in this.pages)
                {
                    if (page != null)
                    {
                        foreach (Graphic graphic in page.Graphics)
                        {
                            if (Graphic.TestTransformable(graphic))
                            {
                                if (graphic == this.selection && !forward && last != null)
                                {
                                    this.Select(last);
                                    return;
                                }

                                // Also true when nothing is selected and last is still null, which
                                // makes forward pick the first graphic found.
                                if (last == this.selection)
                                {
                                    if (forward)
                                    {
                                        this.Select(graphic);
                                        return;
                                    }
                                }

                                if (first == null)
                                    first = graphic;

                                last = graphic;
                            }
                        }
                    }
                }

                if (forward && first != null)
                    this.Select(first);

                if (!forward && last != null)
                    this.Select(last);
            }
        }

        /// <summary>
        /// Sets the selection to a transformable graphic, a fragment or null; a non-transformable
        /// graphic becomes null. The old and new areas are repainted, inflated by knob size plus
        /// rotation distance so handles drawn outside the bounds are cleared too.
        /// </summary>
        private void Select(Object selection)
        {
            if (selection is Graphic && !Graphic.TestTransformable(selection as Graphic))
                selection = null;

            if (!Object.Equals(this.selection, selection))
            {
                Rectangle[] rectangles = this.GetGraphicRects(new Graphic[] { this.selection as Graphic, selection as Graphic });
                // A fragment is highlighted as its own portion of the graphic, so its rectangle
                // replaces the whole-graphic one.
                if (this.selection is GraphicFragment)
                {
                    GraphicFragment fragment = (this.selection as GraphicFragment);
                    rectangles[0] = this.GetGraphicRect(fragment.Graphic, fragment.Portion);
                }
                
                if (selection is GraphicFragment)
                {
                    GraphicFragment fragment = (selection as GraphicFragment);
                    rectangles[1] = this.GetGraphicRect(fragment.Graphic, fragment.Portion);
                }

                this.selection = selection;

                if (!rectangles[0].IsEmpty && !rectangles[1].Contains(rectangles[0]))
                    this.InvalidateFrame(Rectangle.Inflate(rectangles[0], (Int32)(Knob.Size + Knob.RotDist), (Int32)(Knob.Size + Knob.RotDist)));
                
                if (!rectangles[1].IsEmpty && !rectangles[0].Contains(rectangles[1]))
                    this.InvalidateFrame(Rectangle.Inflate(rectangles[1], (Int32)(Knob.Size + Knob.RotDist), (Int32)(Knob.Size + Knob.RotDist)));

                // A non-null selection takes keyboard focus so that arrow keys and Tab reach the
                // view.
                if (this.selection != null)
                    this.Focus();
            }
        }

        /// <summary>
        /// Builds the shared view menu from optional groups. It returns null when there is no
        /// paginator or the paginator is empty. The other overloads start from this menu or fall
        /// back to it.
        /// </summary>
        protected ContextMenuStrip GetContextMenu(Boolean zoomActions, Boolean viewActions, Boolean undoActions, Boolean editActions, Boolean deleteAction, Boolean fileActions)
        {
            ContextMenuStrip result = null;
            if (this.paginator != null && this.paginator.Count > 0)
            {
                List<KeyValuePair<String, Page[]>> namedPages = this.paginator.LocalizedData;
                
                result = new ContextMenuStrip();
                
                // Page navigation appears only for documents with more than one page. The page
                // list comes from the paginator's localized names; each entry's Tag is its
                // paginator index, and the current index is checked.
                if (this.paginator.Document != null && this.paginator.Document.Pages.Count > 1)
                {
                    result.Items.Add(new ToolStripMenuItem(Localized.String["NextPage.Action"], Localized.Image["NextPage.Small"], this.OnNextPageClicked));
                    result.Items.Add(new ToolStripMenuItem(Localized.String["PrevPage.Action"], Localized.Image["PrevPage.Small"], this.OnPrevPageClicked));

                    if (namedPages != null)
                    {
                        ToolStripMenuItem pagesItem = new ToolStripMenuItem(Localized.String["SelectPage.Action"]);
                        Int32 selectedIndex = this.paginator.SelectedIndex;
                        
                        for (Int32 i = 0; i < namedPages.Count; i++)
                        {
                            KeyValuePair<String, Page[]> pair = namedPages[i];
                            ToolStripMenuItem pageItem = new ToolStripMenuItem(pair.Key, null, this.OnSetSelectedPageIndexClicked);
                            
                            pageItem.Tag = i;
                            
                            if (i == selectedIndex)
                                pageItem.Checked = true;
                            
                            pagesItem.DropDownItems.Add(pageItem);
                        }
                        result.Items.Add(pagesItem);
                    }
                }

                if (zoomActions)
                {
                    // The title shows a fixed zoom, for example "Zoom (125%)", and nothing extra
                    // in fit mode. Fit is tagged 0, and each preset carries its factor as Tag for
                    // OnSetZoomClicked.
                    ToolStripMenuItem zoomItem = new ToolStripMenuItem(Localized.String["Zoom.Action"] + (this.zoom100 == 0 ? "" : String.Format(" ({0}%)", this.zoom100 / 100.0f)));
                    ToolStripMenuItem zoomSubItem = new ToolStripMenuItem(Localized.String["ZoomToFit.Action"], null, this.OnSetZoomClicked);
                    zoomSubItem.Tag = 0;
                    zoomSubItem.Checked = (this.zoom100 == 0 ? true : false);
                    
                    zoomItem.DropDownItems.Add(new ToolStripMenuItem(Localized.String["ZoomOut.Action"], Localized.Image["ZoomOut.Small"], this.OnZoomOutClicked));
                    zoomItem.DropDownItems.Add(new ToolStripMenuItem(Localized.String["ZoomIn.Action"], Localized.Image["ZoomIn.Small"], this.OnZoomInClicked));
                    zoomItem.DropDownItems.Add(zoomSubItem);
                    zoomItem.DropDownItems.Add(new ToolStripSeparator());

                    foreach (Int32 factor in ZoomFactors)
                    {
                        zoomSubItem = new ToolStripMenuItem(String.Format("{0}%", factor / 100.0f), null, this.OnSetZoomClicked);
                        zoomSubItem.Tag = factor;
                        zoomSubItem.Checked = (this.zoom100 == factor);
                        zoomItem.DropDownItems.Add(zoomSubItem);
                    }

                    result.Items.Add(zoomItem);
                }
                
                if (viewActions)
                {
                    ToolStripMenuItem viewItem = new ToolStripMenuItem(Localized.String["View.Action"]);
              		if (this.IsCalendar)
                    {
                        ToolStripMenuItem duplexItem = new ToolStripMenuItem(Localized.String["ToggleDuplexMode.Action"], null, this.OnToggleDuplexModeButtonClicked);
			            // Duplex shows as checked while the current index holds two slots.
			            duplexItem.Checked = (pages.Length == 2);
                        viewItem.DropDownItems.Add(duplexItem);
                    }
                    else
                    {
						ToolStripMenuItem pageNumbers = new ToolStripMenuItem(Localized.String["TogglePageNumbersVisible.Action"], null, this.OnTogglePageNumbersVisibleClicked);
						pageNumbers.Checked = this.HasPageNumbers;
						viewItem.DropDownItems.Add(pageNumbers);

						ToolStripMenuItem navigator = new ToolStripMenuItem(Localized.String["ToggleNavigatorVisible.Action"], null, this.OnTogglePrevNextButtonVisibleClicked);
						navigator.Checked = this.HasNavigator;
						viewItem.DropDownItems.Add(navigator);
                    }
                    
                    ToolStripMenuItem guide = new ToolStripMenuItem(Localized.String["ToggleGridVisible.Action"], null, this.OnToggleGridVisibleClicked);
                    guide.Checked = this.HasGrid;
                    viewItem.DropDownItems.Add(guide);
					
					viewItem.DropDownItems.Add(new ToolStripSeparator());
					viewItem.DropDownItems.Add(new ToolStripMenuItem(Localized.String["EditGridSettings.Action"], null, this.OnEditGridSettingsClicked));

					// The separator goes just before the zoom item added above, which sets zoom
					// and view apart from the page navigation group.
					if (zoomActions)
						result.Items.Insert(result.Items.Count - 1, new ToolStripSeparator());

                    result.Items.Add(viewItem);
                }

                if (undoActions)
                {
                    result.Items.Add(new ToolStripSeparator());
                    // The Keys argument sets each item's shortcut, shown beside its text.
                    result.Items.Add(new ToolStripMenuItem(Localized.String["Undo.Action"], Localized.Image["Undo.Small"], this.OnUndoClicked, Keys.Control | Keys.Z));
                    result.Items.Add(new ToolStripMenuItem(Localized.String["Redo.Action"], Localized.Image["Redo.Small"], this.OnRedoClicked, Keys.Control | Keys.Y));
                }

                if (editActions)
                {
                    result.Items.Add(new ToolStripSeparator());
                    result.Items.Add(new ToolStripMenuItem(Localized.String["Paste.Action"], Localized.Image["Paste.Small"], this.OnPasteClicked, Keys.Control | Keys.V));
                    result.Items.Add(new ToolStripMenuItem(Localized.String["Copy.Action"], Localized.Image["Copy.Small"], this.OnCopyClicked, Keys.Control | Keys.C));
                    result.Items.Add(new ToolStripMenuItem(Localized.String["Cut.Action"], Localized.Image["Cut.Small"], this.OnCutClicked, Keys.Control | Keys.X));
                    if (deleteAction)
                        result.Items.Add(new ToolStripMenuItem(Localized.String["Delete.Action"], Localized.Image["Delete.Small"], this.OnDeleteClicked));

					// Holiday import is offered only for calendars, and only when the country
					// preference is "ee".
					if (IsCalendar && String.Equals(Preferences.Country, "ee"))
					{
						result.Items.Add(new ToolStripSeparator());
						result.Items.Add(new ToolStripMenuItem(Localized.String["AddHolidays.Action"], null, this.OnAddHolidaysClicked));
					}
				}

				if (fileActions)
				{
					result.Items.Add(new ToolStripSeparator());
					result.Items.Add(new ToolStripMenuItem(Localized.String["Preview.Action"], Localized.Image["Preview.Small"], this.OnPreviewClicked, Keys.Control | Keys.P));
					result.Items.Add(new ToolStripMenuItem(Localized.String["OpenFile.Action"], Localized.Image["Open.Small"], this.OnOpenClicked, Keys.Control | Keys.O));
					result.Items.Add(new ToolStripMenuItem(Localized.String["SaveFile.Action"], Localized.Image["Save.Small"], this.OnSaveClicked, Keys.Control | Keys.S));
				}
			}
            
            return result;
        }

        /// <summary>
        /// The full default menu, plus deleting empty pages for any document other than a calendar.
        /// </summary>
        protected virtual ContextMenuStrip GetContextMenu()
        {
            ContextMenuStrip result = this.GetContextMenu(true, true, true, true, true, true);
            if (this.Document != null && this.Document.Style != DocumentStyle.Photocalendar)
            {
                result.Items.Add(new ToolStripSeparator());
                result.Items.Add(new ToolStripMenuItem(Localized.String["DeleteEmptyPages.Action"], null, this.OnDeleteEmptyPagesClicked));
            }
            return result;
        }

        /// <summary>
        /// Menu for a graphic. Insert items come first when its page is transformable, with sheets
        /// only on plain photobook pages. Arrange, layout, transform and clipboard items follow
        /// when the graphic itself is transformable. OnMouseDown replaces the Tag set here with
        /// ContextData holding the graphic and the click point.
        /// </summary>
        private ContextMenuStrip GetContextMenu(Graphic graphic)
        {
            ContextMenuStrip result = new ContextMenuStrip();
            result.Tag = graphic;

            if (Page.TestTransformable(graphic.Page))
            {
                ToolStripMenuItem insert = new ToolStripMenuItem(Localized.String["Insert.Action"]);
                insert.DropDownItems.Add(Localized.String["InsertImage.Action"], Localized.Image["InsertImageField.Small"], this.OnInsertImageClicked);
                insert.DropDownItems.Add(Localized.String["InsertText.Action"], Localized.Image["InsertTextField.Small"], this.OnInsertTextClicked);
                if (graphic.Page.Style == PageStyle.None && this.IsPhotobook)
                {
                    insert.DropDownItems.Add(new ToolStripSeparator());
                    insert.DropDownItems.Add(Localized.String["InsertSheet.Action"], null, this.OnInsertSheetClicked);
                }
                result.Items.Add(insert);
                result.Items.Add(new ToolStripSeparator());
            }

            if (Graphic.TestTransformable(graphic))
            {
                ToolStripMenuItem arrange = new ToolStripMenuItem(Localized.String["Arrange.Action"]);
                ToolStripMenuItem transform = new ToolStripMenuItem(Localized.String["Transform.Action"]);
                ToolStripMenuItem layout = new ToolStripMenuItem(Localized.String["Layout.Action"]);

                arrange.DropDownItems.Add(Localized.String["BringToFront.Action"], Localized.Image["BringToFront.Small"], this.OnBringToFrontClicked);
                arrange.DropDownItems.Add(Localized.String["BringForward.Action"], Localized.Image["BringForward.Small"], this.OnBringForwardClicked);
                arrange.DropDownItems.Add(Localized.String["SendBackward.Action"], Localized.Image["SendBackward.Small"], this.OnSendBackwardClicked);
                arrange.DropDownItems.Add(Localized.String["SendToBack.Action"], Localized.Image["SendToBack.Small"], this.OnSendToBackClicked);
                result.Items.Add(arrange);

                layout.DropDownItems.Add(Localized.String["SizeToFit.Action"], Localized.Image["SizeToFit.Small"], this.OnSizeToFitPageClicked);
                layout.DropDownItems.Add(new ToolStripSeparator());
                layout.DropDownItems.Add(Localized.String["AlignLeft.Action"], Localized.Image["AlignLeft.Small"], this.OnAlignLeftClicked);
                layout.DropDownItems.Add(Localized.String["AlignCenter.Action"], Localized.Image["AlignCenter.Small"], this.OnAlignCenterClicked);
                layout.DropDownItems.Add(Localized.String["AlignRight.Action"], Localized.Image["AlignRight.Small"], this.OnAlignRightClicked);
                layout.DropDownItems.Add(new ToolStripSeparator());
                layout.DropDownItems.Add(Localized.String["AlignTop.Action"], Localized.Image["AlignTop.Small"], this.OnAlignTopClicked);
                layout.DropDownItems.Add(Localized.String["AlignMiddle.Action"], Localized.Image["AlignMiddle.Small"], this.OnAlignMiddleClicked);
                layout.DropDownItems.Add(Localized.String["AlignBottom.Action"], Localized.Image["AlignBottom.Small"], this.OnAlignBottomClicked);
                result.Items.Add(layout);

                transform.DropDownItems.Add(Localized.String["FlipHorizontally.Action"], null, this.OnFlipHorizontallyClicked);
                transform.DropDownItems.Add(Localized.String["FlipVertically.Action"], null, this.OnFlipVerticallyClicked);
                transform.DropDownItems.Add(new ToolStripSeparator());
                transform.DropDownItems.Add(Localized.String["Rotate90CW.Action"], Localized.Image["Rotate90CW.Small"], this.OnRotate90CWClicked);
                transform.DropDownItems.Add(Localized.String["Rotate90CCW.Action"], Localized.Image["Rotate90CCW.Small"], this.OnRotate90CCWClicked);
                transform.DropDownItems.Add(Localized.String["SetCustomRotation.Action"], null, this.OnSetCustomRotationClicked);
                transform.DropDownItems.Add(new ToolStripSeparator());
                transform.DropDownItems.Add(Localized.String["ResetTransform.Action"], null, this.OnResetTransformClicked);
                result.Items.Add(transform);

                result.Items.Add(new ToolStripSeparator());
                result.Items.Add(new ToolStripMenuItem(Localized.String["Paste.Action"], Localized.Image["Paste.Small"], this.OnPasteClicked, Keys.Control | Keys.V));
                result.Items.Add(new ToolStripMenuItem(Localized.String["Copy.Action"], Localized.Image["Copy.Small"], this.OnCopyClicked, Keys.Control | Keys.C));
                result.Items.Add(new ToolStripMenuItem(Localized.String["Cut.Action"], Localized.Image["Cut.Small"], this.OnCutClicked, Keys.Control | Keys.X));
                result.Items.Add(Localized.String["Delete.Action"], Localized.Image["Delete.Small"], this.OnDeleteClicked);
            }

            return result;
        }

        /// <summary>
        /// Editable image fields add items for editing the image and for clearing its effect and
        /// its image.
        /// </summary>
        private ContextMenuStrip GetContextMenu(ImageField imageField)
        {
            ContextMenuStrip result = this.GetContextMenu((Graphic)imageField);
            if (Graphic.TestEditable(imageField))
            {
                result.Items.Add(Localized.String["EditImage.Action"], null, this.OnEditClicked);
                result.Items.Add(new ToolStripSeparator());
                result.Items.Add(Localized.String["ClearEffect.Action"], null, this.OnClearEffectClicked);
                result.Items.Add(Localized.String["ClearImage.Action"], null, this.OnClearImageClicked);
            }
            return result;
        }

        private ContextMenuStrip GetContextMenu(OrnamentField ornamentField)
        {
            return this.GetContextMenu((Graphic)ornamentField);
        }

        /// <summary>
        /// Editable text fields add background presets, vertical alignment, and text edit and clear
        /// items.
        /// </summary>
        private ContextMenuStrip GetContextMenu(TextField textField)
        {
            ContextMenuStrip result = this.GetContextMenu((Graphic)textField);
            if (Graphic.TestEditable(textField))
            {
                ToolStripMenuItem background = new ToolStripMenuItem(Localized.String["Background.Action"]);
                ToolStripMenuItem verticalAlign = new ToolStripMenuItem(Localized.String["VerticalAlign.Action"]);
                Color current = textField.Background;

                String[] colorKeys = new String[]
                {
                    "BackgroundBlack100.Action", "BackgroundBlack75.Action", "BackgroundBlack50.Action", "BackgroundBlack25.Action",
                    "BackgroundWhite100.Action", "BackgroundWhite75.Action", "BackgroundWhite50.Action", "BackgroundWhite25.Action"
                };
                // Black and white presets at alpha 255, 191, 128 and 64, matching the 100/75/50/25
                // labels. Each item carries its colour as Tag and is checked when the colour
                // equals the field's current background.
                Color[] colors = new Color[]
                {
                    Color.FromArgb(255, 0, 0, 0), Color.FromArgb(191, 0, 0, 0), Color.FromArgb(128, 0, 0, 0), Color.FromArgb(64, 0, 0, 0),
                    Color.FromArgb(255, 255, 255, 255), Color.FromArgb(191, 255, 255, 255), Color.FromArgb(128, 255, 255, 255), Color.FromArgb(64, 255, 255, 255)
                };

                ToolStripMenuItem item = new ToolStripMenuItem(Localized.String["BackgroundTransparent.Action"], null, this.OnSetStandardBackgroundClicked);
                // Color.Empty is the transparent choice, checked while the field has no background
                // colour.
                item.Checked = current.IsEmpty;
                item.Tag = Color.Empty;
                background.DropDownItems.Add(item);

                for (Int32 i = 0; i < colors.Length; i++)
                {
                    // A separator opens each group of four, so one comes before the black presets
                    // and one before the white presets.
                    if (i % 4 == 0)
                        background.DropDownItems.Add(new ToolStripSeparator());

                    item = new ToolStripMenuItem(Localized.String[colorKeys[i]], null, this.OnSetStandardBackgroundClicked);
                    item.Checked = current.Equals(colors[i]);
                    item.Tag = colors[i];
                    background.DropDownItems.Add(item);
                }

                background.DropDownItems.Add(new ToolStripSeparator());
                background.DropDownItems.Add(Localized.String["BackgroundCustom.Action"], null, this.OnSetCustomBackgroundClicked);

                if (result.Items.Count > 0)
                    result.Items.Add(new ToolStripSeparator());

                String[] alignKeys = new String[] { "VerticalAlignTop.Action", "VerticalAlignMiddle.Action", "VerticalAlignBottom.Action" };
                KnobStyle[] alignments = new KnobStyle[] { KnobStyle.MinY, KnobStyle.MidY, KnobStyle.MaxY };

                for (Int32 i = 0; i < alignments.Length; i++)
                {
                    item = new ToolStripMenuItem(Localized.String[alignKeys[i]], null, this.OnSetVerticalAlignClicked);
                    // Only the vertical bits are compared, so a field aligned MaxX|MidY has the
                    // middle entry checked.
                    item.Checked = ((textField.Alignment & KnobStyle.Ys) == alignments[i]);
                    item.Tag = alignments[i];
                    verticalAlign.DropDownItems.Add(item);
                }

                result.Items.Add(background);
                result.Items.Add(verticalAlign);
                result.Items.Add(new ToolStripSeparator());
                result.Items.Add(Localized.String["EditText.Action"], null, this.OnEditClicked);
                result.Items.Add(Localized.String["ClearText.Action"], null, this.OnClearTextClicked);
            }
            return result;
        }

        private ContextMenuStrip GetContextMenu(CalendarField calendarField)
        {
            return this.GetContextMenu((Graphic)calendarField);
        }

        /// <summary>
        /// Menu for one part of a calendar field. The fragment itself is stored as ContextData so
        /// handlers find both the field and the tag. Image items appear when the part's event has
        /// an image location; otherwise, if it has text, a clear-text item appears.
        /// </summary>
        private ContextMenuStrip GetContextMenu(GraphicFragment fragment)
        {
            ContextMenuStrip result = new ContextMenuStrip();
            result.Tag = new ContextData(fragment);

            if (fragment.Graphic is CalendarField)
            {
                CalendarField calendar = (CalendarField)fragment.Graphic;
                CalendarEvent calendarEvent = calendar.GetFragmentEvent(fragment.Tag);

                result.Items.Add(Localized.String["EditText.Action"], null, this.OnCalendarEventEditTextClicked);

                if (calendarEvent != null)
                {
                    if (!String.IsNullOrEmpty(calendarEvent.Location))
                    {
                        ToolStripMenuItem item = new ToolStripMenuItem(Localized.String["TextOverImage.Action"], null, this.OnCalendarEventTextOverImageClicked);
                        item.Checked = calendarEvent.TextOverImage;
                        result.Items.Add(Localized.String["EditCalendarImage.Action"], null, this.OnCalendarEventEditImageClicked);
                        result.Items.Add(item);

                        item = new ToolStripMenuItem(Localized.String["ShowsDayNumber.Action"], null, this.OnCalendarEventDayNumberClicked);
                        item.Checked = calendarEvent.DayNumber;
                        result.Items.Add(item);

                        result.Items.Add(new ToolStripSeparator());
                        result.Items.Add(Localized.String["ClearImage.Action"], null, this.OnCalendarEventClearImageClicked);

                        // Clear effect is offered only while the image carries an effect.
                        if (calendarEvent.Effect != null)
                            result.Items.Add(Localized.String["ClearEffect.Action"], null, this.OnCalendarEventClearEffectClicked);
                    }
                    else if (!String.IsNullOrEmpty(calendarEvent.Text))
                    {
                        result.Items.Add(Localized.String["ClearText.Action"], null, this.OnCalendarEventClearTextClicked);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Page menu: the default groups without file actions, with delete only for plain pages,
        /// plus insert, move and clearing items. The insert submenu and a separator go at the top.
        /// The move submenu goes at index 1, between insert and that separator.
        /// </summary>
        private ContextMenuStrip GetContextMenu(Page page)
        {
            ContextMenuStrip result = this.GetContextMenu(true, true, true, true, page != null && page.Style == PageStyle.None, false);
            Boolean isPhotobook = this.IsPhotobook;
            result.Tag = page;

            if (Page.TestTransformable(page))
            {
                ToolStripMenuItem insert = new ToolStripMenuItem(Localized.String["Insert.Action"]);
                insert.DropDownItems.Add(Localized.String["InsertImage.Action"], Localized.Image["InsertImageField.Small"], this.OnInsertImageClicked);
                insert.DropDownItems.Add(Localized.String["InsertText.Action"], Localized.Image["InsertTextField.Small"], this.OnInsertTextClicked);
                if (page.Style == PageStyle.None && isPhotobook)
                {
                    insert.DropDownItems.Add(new ToolStripSeparator());
                    insert.DropDownItems.Add(Localized.String["InsertSheet.Action"], null, this.OnInsertSheetClicked);
                }
                result.Items.Insert(0, insert);
                result.Items.Insert(1, new ToolStripSeparator());

                if (page.Style == PageStyle.None && page.Document != null && isPhotobook)
                {
                    ToolStripMenuItem move = new ToolStripMenuItem(Localized.String["Move.Action"]);
                    move.DropDownItems.Add(Localized.String["Front.Action"], null, this.OnMoveFrontClicked);
                    move.DropDownItems.Add(Localized.String["Forward.Action"], null, this.OnMoveForwardClicked);
                    move.DropDownItems.Add(Localized.String["Backward.Action"], null, this.OnMoveBackwardClicked);
                    move.DropDownItems.Add(Localized.String["Back.Action"], null, this.OnMoveBackClicked);
                    result.Items.Insert(1, move);
                }
            }

            // The editing items need Page.TestEditable, a separate check from the transformable
            // test that guards insertion.
            if (Page.TestEditable(page))
            {
                if (page.Style == PageStyle.None && isPhotobook)
                {
                    result.Items.Add(new ToolStripSeparator());
                    result.Items.Add(new ToolStripMenuItem(Localized.String["PageNumberStyle.Action"], null, this.OnEditPageNumberStyleClicked));
                }
                result.Items.Add(new ToolStripSeparator());
                result.Items.Add(Localized.String["ClearBackground.Action"], null, this.OnClearBackgroundClicked);
                result.Items.Add(Localized.String["ClearContents.Action"], null, this.OnClearContentsClicked);
            }

            return result;
        }

        /// <summary>
        /// Recovers the ContextData behind a click. A ContextData passed directly as sender, as in
        /// programmatic calls, is returned unchanged. A menu item is followed up through OwnerItem
        /// until its Owner is the ContextMenuStrip, whose Tag holds the data. Tool strip buttons,
        /// keys and null senders yield null.
        /// </summary>
        private ContextData GetContextMenuData(Object sender)
        {
            if (sender is ContextData)
                return (ContextData)sender;

            while (sender is ToolStripItem)
            {
                ToolStripItem item = (ToolStripItem)sender;
                // Items in a submenu are owned by the dropdown rather than the strip, so the loop
                // climbs to the parent item until it reaches the top-level menu.
                if (item.Owner is ContextMenuStrip)
                {
                    sender = item.Owner;
                    break;
                }
                sender = item.OwnerItem;
            }

            ContextMenuStrip menu = sender as ContextMenuStrip;
            if (menu != null)
                return menu.Tag as ContextData;

            return null;
        }

        /// <summary>
        /// Hit test in content coordinates. The first displayed page whose rectangle contains point
        /// is asked for the graphic at the matching page position; points between pages give null.
        /// </summary>
        protected Graphic GetGraphic(Point point)
        {
            Document document = this.Document;
            if (document != null)
            {
                for (Int32 i = 0; i < this.pages.Length; i++)
                {
                    if (this.pages[i] != null && this.pageRects[i].Contains(point))
                        return this.pages[i].FindGraphic(Geometry.ConvertPoint(point, this.pageRects[i], this.pages[i].Bounds));
                }
            }
            return null;
        }

        /// <summary>
        /// Like GetGraphic, but for a graphic implementing IFragment it returns the part under the
        /// point. A tag of 0 means no part and gives null.
        /// </summary>
        protected GraphicFragment GetGraphicFragment(Point point)
        {
            Document document = this.Document;
            if (document != null)
            {
                for (Int32 i = 0; i < this.pages.Length; i++)
                {
                    if (this.pages[i] != null && this.pageRects[i].Contains(point))
                    {
                        Graphic graphic = this.pages[i].FindGraphic(Geometry.ConvertPoint(point, this.pageRects[i], this.pages[i].Bounds));
                        if (graphic != null && graphic is IFragment)
                        {
                            // The point goes through the graphic's device-to-unit transform, so a
                            // rotated or flipped graphic is hit-tested in its own coordinates.
                            Int32 tag = ((IFragment)graphic).GetFragmentTag(graphic.GetD2U(this.GetPageRect(graphic.Page)).Apply(point));
                            if (tag != 0)
                                return new GraphicFragment(graphic, tag);
                        }
                    }
                }
            }
            return null;
        }

        protected List<Graphic> GetGraphics(Point point)
        {
            Document document = this.Document;
            if (document != null)
            {
                for (Int32 i = 0; i < this.pages.Length; i++)
                {
                    if (this.pages[i] != null && this.pageRects[i].Contains(point))
                        return this.pages[i].FindGraphics(Geometry.ConvertPoint(point, this.pageRects[i], this.pages[i].Bounds));
                }
            }
            return null;
        }

        /// <summary>
        /// True when point lies on the rotation handle of the selected graphic. The handle is
        /// placed from the graphic's bounds and unit-to-device transform at Knob.RotDist, and its
        /// hit radius is one less than a resize knob's.
        /// </summary>
        protected Boolean IsKnobRot(Point point)
        {
            Graphic graphic = this.selection as Graphic;
            if (graphic != null)
            {
                PointF location = Knob.FindRot(graphic.Bounds, graphic.GetU2D(this.GetPageRect(graphic.Page)), Knob.RotDist);
                return new Knob(KnobStyle.Undefined, location).HitTest(point, Knob.Size - 1);
            }
            return false;
        }

        /// <summary>
        /// Returns the resize knob under point among the four corners and four edge midpoints of
        /// the selected graphic. Gives Knob.Empty when none is hit or no graphic is selected.
        /// </summary>
        protected Knob GetKnob(Point point)
        {
            Graphic graphic = this.selection as Graphic;
            if (graphic != null)
            {
                Knob[] knobs = Knob.Find(graphic.Bounds, graphic.GetU2D(this.GetPageRect(graphic.Page)), new KnobStyle[]
                {
                    KnobStyle.MinXMinY, KnobStyle.MinXMaxY, KnobStyle.MaxXMinY, KnobStyle.MaxXMaxY,
                    KnobStyle.MinXMidY, KnobStyle.MidXMinY, KnobStyle.MidXMaxY, KnobStyle.MaxXMidY
                });

                foreach (Knob knob in knobs)
                {
                    if (knob.HitTest(point, Knob.Size))
                        return knob;
                }
            }
            return Knob.Empty;
        }

        protected Page GetPage(Point point)
        {
            for (Int32 i = 0; i < this.pages.Length; i++)
            {
                if (this.pages[i] != null && this.pageRects[i].Contains(point))
                    return this.pages[i];
            }
            return null;
        }

        /// <summary>
        /// Screen rectangle for a highlight target: a graphic's drawn area, a page's rectangle, or
        /// a fragment's own area (the whole graphic when it has no fragment support). Anything
        /// else, including null and pages not on screen, gives an empty rectangle.
        /// </summary>
        protected Rectangle GetFocusRect(Object focus)
        {
            if (focus is Graphic)
                return this.GetGraphicRects(new Graphic[] { (Graphic)focus })[0];

            if (focus is Page)
            {
                Page page = (Page)focus;
                for (Int32 i = 0; i < this.pages.Length; i++)
                {
                    if (this.pages[i] == page)
                        return this.pageRects[i];
                }
            }
            else if (focus is GraphicFragment)
            {
                GraphicFragment fragment = (GraphicFragment)focus;
                if (fragment.Graphic is IFragment)
                {
                    RectangleF rect = ((IFragment)fragment.Graphic).GetFragmentRectangle(fragment.Tag);
                    if (!rect.IsEmpty)
                        return this.GetGraphicRect(fragment.Graphic, rect);
                }
                else
                {
                    return this.GetFocusRect(fragment.Graphic);
                }
            }

            return Rectangle.Empty;
        }

        /// <summary>
        /// Single-graphic form of GetGraphicRects.
        /// </summary>
        protected RectangleF GetGraphicRect(Graphic graphic)
        {
            return this.GetGraphicRects(new Graphic[] { graphic })[0];
        }

        /// <summary>
        /// Maps portion, given in the graphic's own units, through its transform into page units
        /// and then into the page's screen rectangle. Graphics not on a displayed page give an
        /// empty rectangle.
        /// </summary>
        protected Rectangle GetGraphicRect(Graphic graphic, RectangleF portion)
        {
            Document document = this.Document;
            if (document != null && graphic != null)
            {
                for (Int32 i = 0; i < this.pages.Length; i++)
                {
                    if (graphic.Page != null && graphic.Page == this.pages[i])
                    {
                        RectangleF rect = graphic.Transform.Apply(portion);
                        return Rectangle.Round(Geometry.ConvertRect(rect, this.pages[i].Bounds, this.pageRects[i]));
                    }
                }
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// Returns one screen rectangle per input, in the same order. Null entries, graphics on
        /// pages not displayed and empty drawing bounds give empty rectangles. Without a document
        /// the whole result is null.
        /// </summary>
        protected Rectangle[] GetGraphicRects(Graphic[] graphics)
        {
            Document document = this.Document;
            if (document != null)
            {
                Rectangle[] result = new Rectangle[graphics.Length];
                for (Int32 i = 0; i < graphics.Length; i++)
                {
                    Graphic graphic = graphics[i];
                    result[i] = Rectangle.Empty;

                    if (graphic != null)
                    {
                        for (Int32 j = 0; j < this.pages.Length; j++)
                        {
                            if (graphic.Page != null && graphic.Page == this.pages[j])
                            {
                                RectangleF bounds = graphic.DrawingBounds;
                                if (!bounds.IsEmpty)
                                    result[i] = Rectangle.Round(Geometry.ConvertRect(bounds, this.pages[j].Bounds, this.pageRects[j]));
                                break;
                            }
                        }
                    }
                }
                return result;
            }
            return null;
        }

        /// <summary>
        /// Returns -1 when the page is not displayed; a copy's Hint of -1 then counts as out of
        /// range.
        /// </summary>
        protected Int32 GetPageIndex(Page page)
        {
            for (Int32 i = 0; i < this.pages.Length; i++)
            {
                if (this.pages[i] == page)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Empty for pages that are not on screen.
        /// </summary>
        protected Rectangle GetPageRect(Page page)
        {
            for (Int32 i = 0; i < this.pages.Length; i++)
            {
                if (this.pages[i] == page)
                    return this.pageRects[i];
            }
            return Rectangle.Empty;
        }

        /// <summary>
        /// Rebuilds pageRects and the scrollable content size from the zoom, the visible rectangle
        /// and the spacing, then repaints. Fit mode lays the pages into the visible area less an
        /// 8-pixel margin and sets no content size, so it never scrolls. A fixed zoom asks the
        /// paginator for the size at that zoom and centres it in each direction where it is smaller
        /// than the view.
        /// </summary>
        private void CalculateLayout()
        {
            Rectangle visible = this.VisibleRectangle;
            Document document = this.Document;
            Rectangle layout;

            if (this.zoom100 == 0)
            {
                // Example: an 800×600 view gives the layout rectangle (8, 8, 784, 584).
                layout = new Rectangle(Point.Empty, visible.Size);
                layout.Inflate(-8, -8);
            }
            else
            {
                // zoom100 is scaled by 96/72 before it reaches the paginator, so 10000 becomes
                // 13333.
                layout = (this.paginator != null ? new Rectangle(Point.Empty, this.paginator.GetLayoutSize(this.pages, this.zoom100 * PixelsPerInch / 72, this.spacing)) : Rectangle.Empty);

                // Example: a 600-pixel-wide layout in a 1000-pixel view starts at x = 200.
                if (layout.Width < visible.Width)
                    layout.X = (visible.Width - layout.Width) / 2;

                if (layout.Height < visible.Height)
                    layout.Y = (visible.Height - layout.Height) / 2;
            }

            // Without a document or pages, every slot gets an empty rectangle, so pageRects keeps
            // the same length as pages.
            if (document != null && this.pages.Length > 0)
            {
                this.pageRects = this.paginator.GetLayoutRects(this.pages, layout, this.spacing);
            }
            else
            {
                this.pageRects = new Rectangle[this.pages.Length];
                for (Int32 i = 0; i < this.pageRects.Length; i++)
                    this.pageRects[i] = Rectangle.Empty;
            }

            if (this.zoom100 != 0 && document != null)
                this.ContentSize = layout.Size;
            else
                this.ContentSize = Size.Empty;

            this.InvalidateFrame();
        }
        
		/// <summary>
		/// After confirmation, loads the holidays for the "ee" country in the current culture and
		/// writes one calendar event per holiday, all inside a single update batch.
		/// </summary>
		protected void OnAddHolidaysClicked(Object sender, EventArgs e)
		{
			if (this.IsEditable)
			{
				if (this.editor == null)
				{
					Document document = this.Document;
					Calendar calendar = (document != null ? document.Calendar : null);
					
					if (calendar != null)
					{
						if (AlertDialog.Show(Localized.String["ConfirmAddEstonianHolidaysDialog.Message"],
						                     Localized.String["ConfirmAddEstonianHolidaysDialog.Title"],
						                     MessageBoxButtons.OKCancel) == DialogResult.OK)
						{
							Country country = Preferences.Current.Holidays.Find("ee");
							if (country != null)
							{
								Holiday[] holidays = country.GetData(Localized.Culture.Name);
								if (holidays != null)
								{
									document.BeginUpdate();
									
									// Events with the same IDs are removed first, so running the
									// command again replaces them instead of adding duplicates.
									foreach (Holiday holiday in holidays)
										calendar.Remove(holiday.ID);
									
									foreach (Holiday holiday in holidays)
										calendar[holiday.ID] = new CalendarEvent(holiday);
									
									document.EndUpdate();
								}
							}
						}
					}
				}
				else
				{
					this.Beep();
				}
			}
		}
		
		/// <summary>
		/// Moves the graphic vertically so the bottom of its transformed bounds meets the page
		/// bottom. If the page ends at y = 1000 and the transformed extent ends at 940, the bounds
		/// move down by 60.
		/// </summary>
		protected void OnAlignBottomClicked(Object sender, EventArgs e)
		{
			if (this.IsEditable)
			{
				if (this.editor == null)
				{
					Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
					if (Graphic.TestTransformable(graphic))
					{
						graphic.Bounds = Geometry.Offset(graphic.Bounds, new PointF(0, Geometry.Max(graphic.Page.Bounds).Y - Geometry.Max(graphic.Transform.Apply(graphic.Bounds)).Y));
					}
				}
				else
				{
					this.Beep();
				}
			}
		}

	    /// <summary>
	    /// Gives the left slot of a two-slot view the background on its own, with Spread None,
	    /// inside the page's update bracket.
	    /// </summary>
	    protected void OnApplyBackgroundToLeftPageClicked(Object sender, EventArgs e)
	    {
		    if (this.editor == null)
		    {
			    DocumentView.ContextData data = this.GetContextMenuData(sender);
			    
			    if (data != null && data.Value is BackgroundData && this.pages.Length == 2)
			    {
				    Page page = this.pages[0];
				    if (Page.TestTransformable(page))
				    {
					    BackgroundData background = (BackgroundData)data.Value;

					    page.BeginUpdate();
					    page.Spread = PageSpreadStyle.None;
					    page.Background = background.Value;
					    page.EndUpdate();
				    }
			    }
		    }
		    else
		    {
			    this.Beep();
		    }
	    }

	    /// <summary>
	    /// Same as the left-page version, for slot 1.
	    /// </summary>
	    protected void OnApplyBackgroundToRightPageClicked(Object sender, EventArgs e)
	    {
		    if (this.editor == null)
		    {
			    DocumentView.ContextData data = this.GetContextMenuData(sender);
			    
			    if (data != null && data.Value is BackgroundData && this.pages.Length == 2)
			    {
				    Page page = this.pages[1];
				    if (Page.TestTransformable(page))
				    {
					    BackgroundData background = (BackgroundData)data.Value;
					    
					    page.BeginUpdate();
					    page.Spread = PageSpreadStyle.None;
					    page.Background = background.Value;
					    page.EndUpdate();
				    }
			    }
		    }
		    else
		    {
			    this.Beep();
		    }
	    }

	    /// <summary>
	    /// Menu entry point. It asks for a spread, but the overload still drops the spread outside
	    /// photobooks.
	    /// </summary>
	    protected void OnApplyBackgroundToSelectedPagesClicked(Object sender, EventArgs e)
	    {
            OnApplyBackgroundToSelectedPagesClicked(sender, e, true);
	    }
		
        /// <summary>
        /// Applies the background to every transformable displayed page. In a photobook showing two
        /// slots with spread on, both pages share one image: the left page gets LeftToRight and the
        /// right page RightToLeft. Otherwise each page gets the background with Spread None.
        /// </summary>
        protected void OnApplyBackgroundToSelectedPagesClicked(Object sender, EventArgs e, Boolean spread)
        {
		    if (this.editor == null)
		    {
			    ContextData data = this.GetContextMenuData(sender);
			    
			    if (data != null && data.Value is BackgroundData && this.pages.Length > 0)
			    {
				    BackgroundData background = (BackgroundData)data.Value;
				    Document document = this.Document;

				    if (document != null)
				    {
					    document.BeginUpdate();
					    if (document.Style != DocumentStyle.Photobook)
						    spread = false;
					    
					    if (spread && this.pages.Length == 2)
					    {
						    if (Page.TestTransformable(this.pages[0]))
						    {
							    this.pages[0].Background = background.Value;
							    this.pages[0].Spread = PageSpreadStyle.LeftToRight;
						    }
						    
						    if (Page.TestTransformable(this.pages[1]))
						    {
							    this.pages[1].Background = background.Value;
							    this.pages[1].Spread = PageSpreadStyle.RightToLeft;
						    }
					    }
					    else
					    {
						    foreach (Page page in this.pages)
						    {
							    if (Page.TestTransformable(page))
							    {
								    page.Background = background.Value;
								    page.Spread = PageSpreadStyle.None;
							    }
						    }
					    }
					    document.EndUpdate();
				    }
			    }
		    }
		    else
		    {
			    this.Beep();
		    }
	    }

	    protected void OnApplyBackgroundBothToAllPagesClicked(Object sender, EventArgs e)
	    {
		    OnApplyBackgroundToAllPagesClicked(sender, e, true);
	    }

	    protected void OnApplyBackgroundToAllPagesClicked(Object sender, EventArgs e)
	    {
		    OnApplyBackgroundToAllPagesClicked(sender, e, false);
	    }
		
        /// <summary>
        /// Applies the background to every transformable page of the document, then to the special
        /// pages, in one update batch.
        /// </summary>
        protected void OnApplyBackgroundToAllPagesClicked(Object sender, EventArgs e, Boolean spread)
        {
            if (this.editor == null)
            {
                ContextData data = this.GetContextMenuData(sender);
                
                if (data != null && data.Value is BackgroundData)
                {
                    BackgroundData background = (BackgroundData)data.Value;
                    Document document = this.Document;
                    
					if (document != null)
					{
						document.BeginUpdate();
						if (document.Style != DocumentStyle.Photobook)
							spread = false;
					    
						for (Int32 i = 0; i < document.Pages.Count; i++)
						{
							Page page = document.Pages[i];
					    
							if (Page.TestTransformable(page))
							{
								page.Background = background.Value;
							    // Spreads pair pages by index parity: odd indices get LeftToRight
							    // and even ones RightToLeft. So index 0 stands alone as a right
							    // half, while 1–2, 3–4 and so on form spreads.
							    if (spread && this.pages.Length == 2)
							    {
								    page.Spread = (i % 2 == 1 ? PageSpreadStyle.LeftToRight : PageSpreadStyle.RightToLeft);
							    }
							    else
							    {
								    page.Spread = PageSpreadStyle.None;
							    }
							}
						}

					    // The covers follow the spread too: the photo cover only takes the image,
					    // the front cover gets RightToLeft and the back cover LeftToRight.
					    if (spread && this.pages.Length == 2)
					    {
					        if (Page.TestTransformable(document.SpecialPages[PageStyle.PhotoCover]))
					            document.SpecialPages[PageStyle.PhotoCover].Background = background.Value;

						    if (Page.TestTransformable(document.SpecialPages[PageStyle.FrontCover]))
						    {
							    document.SpecialPages[PageStyle.FrontCover].Background = background.Value;
							    document.SpecialPages[PageStyle.FrontCover].Spread = PageSpreadStyle.RightToLeft;
						    }
						    
						    if (Page.TestTransformable(document.SpecialPages[PageStyle.BackCover]))
						    {
							    document.SpecialPages[PageStyle.BackCover].Background = background.Value;
							    document.SpecialPages[PageStyle.BackCover].Spread = PageSpreadStyle.LeftToRight;
						    }
					    }
					    else
					    {
						    foreach (Page page in document.SpecialPages)
						    {
							    if (Page.TestTransformable(page))
							    {
								    page.Background = background.Value;
								    page.Spread = PageSpreadStyle.None;
							    }
						    }
					    }
						document.EndUpdate();
					}
                }
            }
            else
            {
                this.Beep();
            }
        }

		/// <summary>
		/// Applies the effect to every editable image field in the document, batched in one update;
		/// nothing happens when the document has none.
		/// </summary>
		protected void OnApplyEffectToAllImageFieldsClicked(Object sender, EventArgs e)
		{
            if (this.editor == null)
            {
                ContextData data = this.GetContextMenuData(sender);
                
                if (data != null && data.Value is EffectData)
                {
            		EffectData effect = (EffectData)data.Value;
                    Document document = this.Document;
                    
					if (document != null)
					{
						ImageField[] fields = document.FindImageFields();
					    
						if (fields.Length > 0)
						{
							document.BeginUpdate();
						    
							foreach (ImageField field in fields)
							{
								if (Graphic.TestEditable(field))
									field.Effect = effect.Value;
							}
						    
							document.EndUpdate();
						}
					}
                }
            }
            else
            {
                this.Beep();
            }
		}

	    /// <summary>
	    /// Applies only to the current selection, and only when it is an editable image field.
	    /// </summary>
	    protected void OnApplyEffectToSelectedImageFieldsClicked(Object sender, EventArgs e)
	    {
		    if (this.editor == null)
		    {
			    ContextData data = this.GetContextMenuData(sender);
			    
			    if (data != null && data.Value is EffectData)
			    {
				    EffectData effect = (EffectData)data.Value;
				    Document document = this.Document;
				    
				    if (document != null && Graphic.TestEditable(this.selection as ImageField))
					    ((ImageField)this.selection).Effect = effect.Value;
			    }
		    }
		    else
		    {
			    this.Beep();
		    }
	    }
		
        /// <summary>
        /// Applies the layout to each transformable page except the photo cover, passing the
        /// preferences' default effect to ApplyMatch.
        /// </summary>
        protected void OnApplyLayoutToAllPagesClicked(Object sender, EventArgs e)
        {
            if (editor == null)
            {
				ContextData data = this.GetContextMenuData(sender);
				Document document = this.Document;
		        
				if (data != null && data.Value is LayoutData && document != null)
				{
					LayoutData background = (LayoutData)data.Value;
					document.BeginUpdate();
					foreach (Page page in document)
					{
						if (Page.TestTransformable(page) && page.Style != PageStyle.PhotoCover)
						{
							background.Value.ApplyMatch(page, document.Paper, Preferences.Current.Effects.Find("default"));
						}
					}
					document.EndUpdate();
				}
			}
            else
            {
                this.Beep();
            }
        }

	    /// <summary>
	    /// Applies the layout to slot 0 of a two-slot view; the right-page version below uses slot
	    /// 1.
	    /// </summary>
	    protected void OnApplyLayoutToLeftPageClicked(Object sender, EventArgs e)
	    {
		    if (this.editor == null)
		    {
			    ContextData data = this.GetContextMenuData(sender);
			    
			    if (data != null && data.Value is LayoutData && this.pages.Length == 2 && Page.TestTransformable(this.pages[0]))
			    {
				    LayoutData layout = (LayoutData)data.Value;
				    Page page = this.pages[0];

				    layout.Value.ApplyMatch(page, page.Document.Paper, Preferences.Current.Effects.Find("default"));
			    }
		    }
		    else
		    {
			    this.Beep();
		    }
	    }

	    protected void OnApplyLayoutToRightPageClicked(Object sender, EventArgs e)
	    {
		    if (this.editor == null)
		    {
			    ContextData data = this.GetContextMenuData(sender);
			    
			    if (data != null && data.Value is LayoutData && this.pages.Length == 2 && Page.TestTransformable(this.pages[1]))
			    {
				    LayoutData layout = (LayoutData)data.Value;
				    Page page = this.pages[1];

				    layout.Value.ApplyMatch(page, page.Document.Paper, Preferences.Current.Effects.Find("default"));
			    }
		    }
		    else
		    {
			    this.Beep();
		    }
	    }
	    
	    /// <summary>
	    /// Same as the all-pages version, but limited to the displayed pages.
	    /// </summary>
	    protected void OnApplyLayoutToSelectedPagesClicked(Object sender, EventArgs e)
        {
            if (this.editor == null)
            {
                ContextData data = this.GetContextMenuData(sender);
                Document document = this.Document;

                if (data != null && data.Value is LayoutData && document != null)
                {
                    LayoutData layout = (LayoutData)data.Value;
                    
                    document.BeginUpdate();

                    foreach (Page page in this.pages)
                    {
                        if (Page.TestTransformable(page) && page.Style != PageStyle.PhotoCover)
                        {
                            layout.Value.ApplyMatch(page, page.Document.Paper, Preferences.Current.Effects.Find("default"));
                        }
                    }

                    document.EndUpdate();
                }
            }
            else
            {
                this.Beep();
            }
        }

        protected void OnAutoLayoutCheckStateChanged(Object sender, EventArgs e)
        {
        }
        
		/// <summary>
		/// The step passed to Container.Move is +1 here, +2 for bring to front, and −1 and −2 for
		/// the two send commands.
		/// </summary>
		protected void OnBringForwardClicked(Object sender, EventArgs e)
		{
		    if (this.editor == null)
		    {
                Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
                if (Graphic.TestTransformable(graphic))
                {
                    graphic.Container.Move(graphic, 1);
                }
            }
            else
            {
                this.Beep();
            }
        }

		protected void OnBringToFrontClicked(Object sender, EventArgs e)
		{
            if (this.editor == null)
            {
                Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
                if (Graphic.TestTransformable(graphic))
                {
                    graphic.Container.Move(graphic, 2);
                }
            }
            else
            {
                this.Beep();
            }
        }

		/// <summary>
		/// Same as the bottom alignment, using the left edges of the page and of the transformed
		/// bounds.
		/// </summary>
		protected void OnAlignLeftClicked(Object sender, EventArgs e)
		{
            if (this.editor == null)
            {
                Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
                if (Graphic.TestTransformable(graphic))
                {
                    graphic.Bounds = Geometry.Offset(graphic.Bounds, new PointF(Geometry.Min(graphic.Page.Bounds).X - Geometry.Min(graphic.Transform.Apply(graphic.Bounds)).X, 0));
                }
            }
            else
            {
                this.Beep();
            }
		}
		
        /// <summary>
        /// Centres horizontally by the difference between the page midpoint and the midpoint of the
        /// untransformed bounds.
        /// </summary>
        protected void OnAlignCenterClicked(Object sender, EventArgs e)
        {
            if (this.editor == null)
            {
                Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
                if (Graphic.TestTransformable(graphic))
                {
                    graphic.Bounds = Geometry.Offset(graphic.Bounds, Geometry.Sub((PointF)Geometry.Mid(graphic.Page.Bounds), Geometry.Mid(graphic.Bounds)).X, 0);
                }
            }
            else
            {
                this.Beep();
            }
        }

		/// <summary>
		/// Aligns the right edge of the transformed bounds with the page's right edge.
		/// </summary>
		protected void OnAlignRightClicked(Object sender, EventArgs e)
		{
            if (this.editor == null)
            {
                Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
                if (Graphic.TestTransformable(graphic))
                {
                    graphic.Bounds = Geometry.Offset(graphic.Bounds, new PointF(Geometry.Max(graphic.Page.Bounds).X - Geometry.Max(graphic.Transform.Apply(graphic.Bounds)).X, 0));
                }
            }
            else
            {
                this.Beep();
            }
		}

		/// <summary>
		/// Aligns the top of the transformed bounds with the page top.
		/// </summary>
		protected void OnAlignTopClicked(Object sender, EventArgs e)
        {
            if (this.editor == null)
            {
                Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
                if (Graphic.TestTransformable(graphic))
                {
                    graphic.Bounds = Geometry.Offset(graphic.Bounds, new PointF(0, Geometry.Min(graphic.Page.Bounds).Y - Geometry.Min(graphic.Transform.Apply(graphic.Bounds)).Y));
                }
            }
            else
            {
                this.Beep();
            }
        }

		/// <summary>
		/// Centres vertically using the untransformed bounds, as the horizontal centring does.
		/// </summary>
		protected void OnAlignMiddleClicked(Object sender, EventArgs e)
        {
            if (this.editor == null)
            {
                Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
                if (Graphic.TestTransformable(graphic))
                {
                    graphic.Bounds = Geometry.Offset(graphic.Bounds, 0, Geometry.Sub((PointF)Geometry.Mid(graphic.Page.Bounds), Geometry.Mid(graphic.Bounds)).Y);
                }
            }
            else
            {
                this.Beep();
            }
		}
		
        /// <summary>
        /// Toggles the day number on the clicked part of a calendar field; turning it on also turns
        /// on text over image.
        /// </summary>
        protected void OnCalendarEventDayNumberClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    GraphicFragment fragment = ContextData.Cast(this.GetContextMenuData(sender)) as GraphicFragment;
				    
				    if (fragment != null && fragment.Graphic is CalendarField)
				    {
					    CalendarEvent calendarEvent = ((CalendarField)fragment.Graphic).GetFragmentEvent(fragment.Tag);
					    calendarEvent.DayNumber = !calendarEvent.DayNumber;
					    if (calendarEvent.DayNumber)
						    calendarEvent.TextOverImage = true;
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }

        protected void OnCalendarEventTextOverImageClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    GraphicFragment fragment = ContextData.Cast(this.GetContextMenuData(sender)) as GraphicFragment;

				    if (fragment != null && fragment.Graphic is CalendarField)
				    {
					    CalendarEvent calendarEvent = ((CalendarField)fragment.Graphic).GetFragmentEvent(fragment.Tag);
					    calendarEvent.TextOverImage = !calendarEvent.TextOverImage;
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }

	    /// <summary>
	    /// Removes the effect of the clicked part's image by passing null to SetPhotoEffect.
	    /// </summary>
	    protected void OnCalendarEventClearEffectClicked(Object sender, EventArgs e)
	    {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    GraphicFragment fragment = ContextData.Cast(this.GetContextMenuData(sender)) as GraphicFragment;

				    if (fragment != null && fragment.Graphic is CalendarField)
						((CalendarField)fragment.Graphic).SetPhotoEffect(fragment.Tag, null);
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
	    }

        /// <summary>
        /// Removes the clicked part's image by setting a null location.
        /// </summary>
        protected void OnCalendarEventClearImageClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    GraphicFragment fragment = ContextData.Cast(this.GetContextMenuData(sender)) as GraphicFragment;

				    if (fragment != null && fragment.Graphic is CalendarField)
						((CalendarField)fragment.Graphic).SetPhotoLocation(fragment.Tag, null, false);
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }

        /// <summary>
        /// Clears the part's text inside the calendar field's update bracket.
        /// </summary>
        protected void OnCalendarEventClearTextClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    GraphicFragment fragment = ContextData.Cast(this.GetContextMenuData(sender)) as GraphicFragment;

				    if (fragment != null && fragment.Graphic is CalendarField)
				    {
					    CalendarField calendar = (CalendarField)fragment.Graphic;
					    calendar.BeginUpdate();
					    calendar.GetFragmentEvent(fragment.Tag, true).Text = null;
					    calendar.EndUpdate();
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }

        /// <summary>
        /// Opens the text editor for the part's event inside an undo group. Ungroup receives
        /// whether the dialog ended with OK.
        /// </summary>
        protected void OnCalendarEventEditTextClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    GraphicFragment fragment = ContextData.Cast(this.GetContextMenuData(sender)) as GraphicFragment;
				    Document document = this.Document;

				    if (document != null && fragment != null && fragment.Graphic is CalendarField)
				    {
					    CalendarField calendar = (CalendarField)fragment.Graphic;
					    document.UndoManager.Group(true);
					    
					    CalendarEvent calendarEvent = calendar.GetFragmentEvent(fragment.Tag, true);
					    // An event that already has an image gets text over image turned on before
					    // editing.
					    if (!String.IsNullOrEmpty(calendarEvent.Location))
						    calendarEvent.TextOverImage = true;
					    
					    TextEditorDialog dialog = new TextEditorDialog(calendarEvent.TextEditor);
					    dialog.AllowPreview = true;

					    document.UndoManager.Ungroup(dialog.ShowDialog() == DialogResult.OK);
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }

        /// <summary>
        /// Starts an interactive CalendarFieldEditor for the part's image, but only when the event
        /// has an image that is not set to fit its bounds; otherwise nothing happens.
        /// </summary>
        protected void OnCalendarEventEditImageClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    GraphicFragment fragment = ContextData.Cast(this.GetContextMenuData(sender)) as GraphicFragment;
				    Document document = this.Document;

				    if (document != null && fragment != null && fragment.Graphic is CalendarField)
				    {
					    CalendarField calendar = (CalendarField)fragment.Graphic;
					    CalendarEvent calendarEvent = calendar.GetFragmentEvent(fragment.Tag, true);
					    if (!String.IsNullOrEmpty(calendarEvent.Location) && !calendarEvent.FitToBounds)
						    this.editor = new CalendarFieldEditor(this, calendar, calendarEvent);
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }
		
        /// <summary>
        /// Removes the background of an editable page taken from the menu.
        /// </summary>
        protected void OnClearBackgroundClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    Object page = ContextData.Convert(this.GetContextMenuData(sender));
				    if (Page.TestEditable(page as Page))
				    {
					    ((Page)page).Background = null;
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
			}
        }
        
        /// <summary>
        /// Removes every graphic from the page the menu was opened for. Without menu data, the
        /// selection field is read and cleared directly, bypassing Select's repaint.
        /// </summary>
        protected void OnClearContentsClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    Object item = ContextData.Convert(this.GetContextMenuData(sender));

				    if (item == null)
				    {
					    item = this.selection as Graphic;
					    this.selection = null;
				    }
                    
                    if (Page.TestTransformable(item as Page))
                    {
                        Page page = (Page)item;
                        page.Graphics.Clear();
                    }
                }
		        else
		        {
		            this.Beep();
		        }
		    }
        }
		
        /// <summary>
        /// Sets the effect of an editable image field to null.
        /// </summary>
        protected void OnClearEffectClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    ImageField field = ContextData.Convert(this.GetContextMenuData(sender)) as ImageField;
				    if (Graphic.TestEditable(field))
				    {
					    field.Effect = null;
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }

        /// <summary>
        /// Removes the image of an editable image field by setting a null location.
        /// </summary>
        protected void OnClearImageClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    ImageField field = ContextData.Convert(this.GetContextMenuData(sender)) as ImageField;
				    if (Graphic.TestEditable(field))
				    {
					    field.Location = null;
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }

        protected void OnClearTextClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    TextField field = ContextData.Convert(this.GetContextMenuData(sender)) as TextField;
				    if (Graphic.TestEditable(field))
				    {
					    field.Text = null;
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }
        
        protected void OnCloseClicked(Object sender, EventArgs e)
        {
            if (this.CloseClicked != null)
                this.CloseClicked(this, e);
        }

        /// <summary>
        /// Stores a clone of the clicked or selected graphic, or a new Page built from the clicked
        /// page, with the index of its slot as the paste hint.
        /// </summary>
        protected void OnCopyClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    Item item = ContextData.Convert(this.GetContextMenuData(sender));

				    if (item == null)
					    item = this.selection as Graphic;
                    
                    if (Graphic.TestTransformable(item as Graphic))
                    {
                        Graphic graphic = (Graphic)item;
                        this.copy = new CopyData(this.Document, (Graphic)graphic.Clone(), this.GetPageIndex(graphic.Page));
                    }
                    else if (Page.TestTransformable(item as Page))
                    {
                        this.copy = new CopyData(this.Document, new Page((Page)item), this.GetPageIndex((Page)item));
                    }
                }
		        else
		        {
		            this.Beep();
		        }
		    }
        }

        /// <summary>
        /// Copies and then deletes with the same sender, so both act on the same menu target or
        /// selection.
        /// </summary>
        protected void OnCutClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    this.OnCopyClicked(sender, e);
				    this.OnDeleteClicked(sender, e);
				}
			    else
			    {
				    this.Beep();
			    }
		    }
        }

        /// <summary>
        /// Deletes the clicked item, or the selection when there is no menu data. Graphics leave
        /// their container, and pages remove their sheet except in calendars. A selected fragment
        /// loses its image through the calendar handler, called with a ContextData as sender.
        /// </summary>
        protected void OnDeleteClicked(Object sender, EventArgs e)
        {
            if (this.IsEditable)
            {
				if (this.editor == null)
				{
				    Object item = DocumentView.ContextData.Cast(this.GetContextMenuData(sender));

				    if (item == null)
				    {
					    // The selection field is cleared directly, without Select's repaint.
					    item = this.selection;
					    this.selection = null;
				    }

                    if (Graphic.TestTransformable(item as Graphic))
                    {
                        Graphic graphic = (Graphic)item;
                        graphic.Container.Remove(graphic);
                    }
                    else if (Page.TestTransformable(item as Page) && !this.IsCalendar)
                    {
                        Page page = (Page)item;
                        page.RemoveSheet();
                    }
			     	else if (item is GraphicFragment)
				    {
                         OnCalendarEventClearImageClicked(new ContextData(item), e);
                         InvalidateFrame();
                    }
                }
				else
				{
					this.Beep();
				}
            }
        }

	    /// <summary>
	    /// Removes empty pages from a non-calendar document while keeping at least 10 pages and
	    /// removing an even number. Example: 24 pages with 18 empty allow 24 − 10 = 14 removals; 30
	    /// pages with 5 empty give 5, rounded down to 4.
	    /// </summary>
	    protected void OnDeleteEmptyPagesClicked(Object sender, EventArgs e)
        {
            Document document = this.Document;

            if (document != null && document.Style != DocumentStyle.Photocalendar)
            {
			    Page[] empty = document.Pages.Empty;
                if (empty.Length > 0)
                {
                    Int32 count = document.Pages.Count;
                    Int32 remove = empty.Length;
                    
                    // When the document holds fewer than 10 pages this goes negative, and nothing
                    // is removed.
                    if (count - remove < 10)
                        remove = count - 10;
                    
                    if (remove % 2 == 1)
                        remove--;

                    if (remove > 0)
                    {
                        document.BeginUpdate();
                        for (Int32 i = 0; i < remove; i++)
                            document.Pages.Remove(empty[i]);
                        document.EndUpdate();
                    }

                    // A null EventArgs means a silent run; otherwise the user is told when some
                    // empty pages had to stay.
                    if (e != null)
                    {
                        if (remove < empty.Length)
                        {
                            AlertDialog.Show(Localized.String["CouldNotDeleteAllEmptyPagesDialog.Message"]
                                , Localized.String["CouldNotDeleteAllEmptyPagesDialog.Title"]);
                        }
                    }
                }
            }
        }

	    /// <summary>
	    /// Loads the paginator's current selection into pages. Object.Equals on arrays compares
	    /// references, so any new array from the paginator counts as a change. An active editor is
	    /// committed first, since its graphic may leave the screen, and a null selection becomes an
	    /// empty array.
	    /// </summary>
	    protected void OnPaginatorSelectedIndexChanged(Object sender, EventArgs e)
	    {
		    Page[] pages = this.paginator != null ? this.paginator.SelectedItem : null;
		    
		    if (!Object.Equals(this.pages, pages))
		    {
			    if (this.editor != null)
				    this.ClearEditor(true);
			    
			    if (pages != null)
			    {
				    this.pages = pages;
			    }
			    else
			    {
				    this.pages = new Page[] { };
			    }
			    
			    this.CalculateLayout();
		    }
		    
		    // The navigator is refreshed even when the pages did not change.
		    this.InvalidateNavigator();
	    }
		
		/// <summary>
		/// Reacts to document edits. It drops a clipboard entry from another document and blanks
		/// slots whose page left the document. It then either recomputes the whole layout (paper,
		/// calendar or cover changes) or repaints only the changed areas, and finally re-reads the
		/// selection from the paginator.
		/// </summary>
		protected virtual void OnPaginatorDocumentChanged(Document document, DocumentEventArgs e)
        {
            if (this.copy != null && this.copy.Document != document)
                this.copy = null;
            
			if (e.PagesDidChange)
			{
				for (Int32 i = 0; i < this.pages.Length; i++)
				{
					Page page = this.pages[i];

					// The slot is set to null rather than removed, so the indices stay aligned
					// with pageRects.
					if (page != null && page.Document == null)
						this.pages[i] = null;
				}
			}
			
		    if (e.PaperDidChange || e.CalendarDidChange || e.CoverDidChange)
		    {
			    this.CalculateLayout();
		    }
		    else if (e.RectsDidChange)
		    {
			    RectangleF rect = RectangleF.Empty;
				
				foreach (Document.DirtyRect data in e.DirtyRects)
				{
				    // A dirty rect tied to a graphic is mapped from page units into its page's
				    // screen rectangle; one without a graphic repaints the whole page. Each is
				    // grown by the knob margin so selection handles repaint, and all of them merge
				    // into one rectangle.
				    RectangleF other = data.Graphic != null ? Geometry.ConvertRect(data.Data, data.PageBounds, GetPageRect(data.Page)) : GetPageRect(data.Page);
				    other.Inflate(Knob.Size + Knob.RotDist, Knob.Size + Knob.RotDist);
				    
				    rect = (!rect.IsEmpty ? RectangleF.Union(other, rect) : other);
                }
				
				if (!rect.IsEmpty)
					this.InvalidateFrame(Rectangle.Round(rect));
		    }
			
			this.OnPaginatorSelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Applies a dropped payload at the drop point. The screen position is converted to client
        /// and then content coordinates, the drag highlight is cleared, and the first payload type
        /// found decides the action.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs e)
        {
			base.OnDragDrop(e);
			
			if (this.editor != null)
				this.ClearEditor(true);
			
            if (this.IsEditable && this.pages.Length > 0 && this.Document != null)
            {
				Point point = this.ConvertPoint(this.PointToClient(new Point(e.X, e.Y)));
				
                Boolean background = false;
				Boolean layout = false;
				Boolean objects = false;
				
                this.Focus(null);

                if (e.Data.GetDataPresent(typeof(PhotoData).FullName))
                {
                    PhotoData data = PhotoData.Convert(e.Data.GetData(typeof(PhotoData).FullName));
                    if (data != null)
                    {
                        Graphic graphic = null;
                        Page page = null;

                        // A Ctrl+drop of a photo on a transformable page makes it that page's
                        // background with no spread. A warning comes first when the photo is
                        // smaller than Paper.MinSize, and declining it cancels the whole drop.
                        if ((Control.ModifierKeys & Keys.Control) == Keys.Control)
                        {
                            page = this.GetPage(point);
                            if (page != null && Page.TestTransformable(page))
                            {
                                if (!Photo.IsLargeEnough(Paper.MinSize, data.Size))
                                {
                                    if (AlertDialog.Show(Localized.String["ConfirmLowQualityBackgroundDialog.Message"]
                                                         , Localized.String["ConfirmLowQualityBackgroundDialog.Title"]
                                                         , MessageBoxButtons.YesNo
                                                         , MessageBoxIcon.Warning) != DialogResult.Yes)
                                        return;
                                }
                                page.BeginUpdate();
                                page.Spread = PageSpreadStyle.None;
                                page.Background = new Background(data.Location);
                                page.EndUpdate();
                                return;
                            }
                        }

                        // Without Shift, an editable image field under the cursor simply takes the
                        // photo.
                        if ((Control.ModifierKeys & Keys.Shift) == 0)
                        {
                            graphic = this.GetGraphic(point);
                            if (graphic != null && ImageField.TestEditable(graphic as ImageField))
                            {
                                ((ImageField)graphic).Location = data.Location;
                                return;
                            }
                        }

                        // graphic is only set when Shift was not held, so a Shift+drop skips the
                        // calendar case and creates a new field.
                        if (CalendarField.TestEditable(graphic as CalendarField))
                        {
                            Transform transform = graphic.GetD2U(GetPageRect(graphic.Page));
                            Int32 tag = ((CalendarField)graphic).GetFragmentTag(transform.Apply(point));
                            if (tag != 0)
                                ((CalendarField)graphic).SetPhotoLocation(tag, data.Location, false);
                        }
                        else
                        {
                            page = this.GetPage(point);
                            if (page != null && Page.TestTransformable(page))
                            {
                                RectangleF rect = Geometry.AlignAndFitRectangle(page.Bounds, ContentAlignment.MiddleCenter, data.Size);
                                ImageField field = new ImageField();
                                
                                // InsertGraphic recentres the clone on the drop point, so only the
                                // size matters: 75% of the photo fitted into the page. A 400×300
                                // fit gives a 300×225 field.
                                field.Bounds = new RectangleF(rect.Width * -0.5f, rect.Height * -0.5f, rect.Width * 0.75f, rect.Height * 0.75f);
                                // PNG and GIF files, and any photo in a poster canvas, get no
                                // default effect; every other photo gets the preferences' default
                                // effect.
                                String lowcasename = Path.GetExtension(data.Location.ToLower());
                                if (lowcasename != ".png" && lowcasename != ".gif" && !this.Document.Style.Equals(DocumentStyle.PosterCanvas))
                                {
                                    field.Effect = Preferences.Current.Effects.Find("default");
                                }
                                field.Location = data.Location;

                                this.InsertGraphic(field, page, point, false);
                            }
                        }
                    }
                }
				else if(e.Data.GetDataPresent(typeof(OrnamentData).FullName))
				{
					OrnamentData data = (OrnamentData)e.Data.GetData(typeof(OrnamentData).FullName);
					if (data != null)
				    {
					    Graphic graphic = null;
					    Page page = null;
					    
						// A day under the cursor of an editable calendar takes the ornament as
						// its image, as highlighted while dragging.
						graphic = (Control.ModifierKeys & (Keys.Shift | Keys.Control)) == 0 ? this.GetGraphic(point) : null;
						if (CalendarField.TestEditable(graphic as CalendarField))
						{
							Int32 dayTag = ((CalendarField)graphic).GetFragmentTag(graphic.GetD2U(GetPageRect(graphic.Page)).Apply(point));
							if (dayTag != 0)
							{
								((CalendarField)graphic).SetPhotoLocation(dayTag, data.Location, true);
								return;
							}
						}
						
						page = this.GetPage(point);
	                	if (page != null && Page.TestTransformable(page))
	                	{
	                		// Unlike photos, ornaments start from their own size, aligned rather
	                		// than fitted, before the 75% reduction.
	                		RectangleF rect = Geometry.AlignRectangle(page.Bounds, ContentAlignment.MiddleCenter, data.Size);
				            OrnamentField field = new OrnamentField();
				    
				            field.Bounds = new RectangleF(rect.Width * -0.5f, rect.Height * -0.5f, rect.Width * 0.75f, rect.Height * 0.75f);
				            field.Location = data.Location;
				            
				            this.InsertGraphic(field, page, point, false);
					    } 
					    else
					    {
		            		// With no transformable page under the cursor, a calendar part there
		            		// may still take the ornament.
		            		graphic = this.GetGraphic(point);

		            		if (graphic != null && CalendarField.TestEditable(graphic as CalendarField))
		            		{
		                		Transform transform = graphic.GetD2U(GetPageRect(graphic.Page));
		                		Int32 tag = ((CalendarField)graphic).GetFragmentTag(transform.Apply(point));
		                		if (tag != 0)
		                			((CalendarField)graphic).SetPhotoLocation(tag, data.Location, true);
		            		}
					    }
				    }
				}
                else if (e.Data.GetDataPresent(typeof(EffectData).FullName))
                {
                    Graphic graphic = this.GetGraphic(point);
                    if (ImageField.TestEditable(graphic as ImageField))
                    {
                        ((ImageField)graphic).Effect = EffectData.Convert(e.Data.GetData(typeof(EffectData).FullName));
                    }
                    else if (CalendarField.TestEditable(graphic as CalendarField))
                    {
                        Transform transform = graphic.GetD2U(GetPageRect(graphic.Page));
                        Int32 tag = ((CalendarField)graphic).GetFragmentTag(transform.Apply(point));
                        if (tag != 0)
                        {
                        	Effect effect = EffectData.Convert(e.Data.GetData(typeof(EffectData).FullName));
                        	
                        	// An effect carrying a CID is replaced by the instance with the same
                        	// CID from the preferences. An unknown CID is logged, and the dropped
                        	// effect is used as is.
                        	if (effect != null && !String.IsNullOrEmpty(effect.CID))
                        	{
                        		Effect match = Preferences.Current.Effects.Find(effect.CID);
                        		
                        		if (match != null)
                        			effect = match;
                        		else
                        			Log.Warning("Encountered unknown effect calendar ID ('{0}')", effect.CID);
                        	}
                            ((CalendarField)graphic).SetPhotoEffect(tag, effect);
                        }
                    }
                }
				else if ((background = e.Data.GetDataPresent(typeof(BackgroundData).FullName)) || 
				         (layout      = e.Data.GetDataPresent(typeof(LayoutData).FullName)) || 
				         (objects     = e.Data.GetDataPresent(typeof(ObjectData).FullName)))
				{
		            // Because || short-circuits, only the first present type among background,
		            // layout and objects is set to true. The others stay false, so one drop
		            // applies one kind.
		            for (Int32 i = 0; i < this.pages.Length; i++)
		            {
		                if (this.pages[i] != null && this.pageRects[i].Contains(point))
		                {
		                    Page page = this.pages[i];
		                    if (Page.TestTransformable(page))
		                    {
	                            // A layout is never applied to the photo cover; when ApplyMatch
	                            // reports success, the drop ends here.
	                            if (layout && page.Style != PageStyle.PhotoCover)
			                    {
				                    Layout data = LayoutData.Convert(e.Data.GetData(typeof(LayoutData).FullName));
				                    if (data != null)
                                    {
                                        Paper paper = page.Document.Paper;
				                        
                                        if (data.ApplyMatch(page, paper, Preferences.Current.Effects.Find("default")))
                                            return;
                                    }
				                }
	                            
				                if (objects)
				                {
				                    Graphic data = ObjectData.Convert(e.Data.GetData(typeof(ObjectData).FullName));
				                    if (data != null)
                                    {
                                        // Objects are inserted with textImage, so their bounds are
                                        // scaled from pixels into page units.
                                        this.InsertGraphic((Graphic)data.Clone(), page, point, true);
                                    }
				                }
				            }

		                    // A background drop replaces the page's background with no spread,
		                    // inside one document update.
		                    if (background && Page.TestTransformable(page))
		                    {
                                Background value = BackgroundData.Convert(e.Data.GetData(typeof(BackgroundData).FullName));

                                this.BeginUpdate();
                                page.Background = value;
                                page.Spread = PageSpreadStyle.None;
                                this.EndUpdate();
		                    }
		                }
		            }
                }
            }
        }

		/// <summary>
		/// An active editor is committed before the drag is processed.
		/// </summary>
		protected override void OnDragEnter(DragEventArgs e)
		{
			if (this.editor != null)
				this.ClearEditor(true);

			base.OnDragEnter(e);
		}

        /// <summary>
        /// Clears the drop highlight when the drag leaves an enabled view.
        /// </summary>
        protected override void OnDragLeave(EventArgs e)
        {
            if (this.Enabled)
                this.Focus(null);

            base.OnDragLeave(e);
        }

        /// <summary>
        /// Mirrors OnDragDrop to choose the highlight and the effect. Each payload type highlights
        /// the target its drop would change and allows Copy; in every other case the highlight is
        /// cleared and the effect is None.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
			if (this.editor != null)
				this.ClearEditor(true);

            base.OnDragOver(e);

            if (this.IsEditable && this.pages.Length > 0)
            {
                if (e.Data.GetDataPresent(typeof(PhotoData).FullName))
                {
                    Point point = this.ConvertPoint(this.PointToClient(new Point(e.X, e.Y)));

                    for (Int32 i = 0; i < this.pages.Length; i++)
                    {
                        if (this.pages[i] != null && this.pageRects[i].Contains(point))
                        {
                            // With Shift or Ctrl the drop makes a new field or a page background,
                            // so only the page is highlighted.
                            Graphic graphic = (Control.ModifierKeys & (Keys.Shift | Keys.Control)) == 0 ? this.GetGraphic(point) : null;
							
                            Object focus = null;
							
                            if (graphic != null)
                            {
		                        if (ImageField.TestEditable(graphic as ImageField))
		                        {
                                    focus = graphic;
		                        }
                                else if (CalendarField.TestEditable(graphic as CalendarField))
                                {
                                    Transform transform = graphic.GetD2U(this.pageRects[i]);
                                    Int32 tag = ((CalendarField)graphic).GetFragmentTag(transform.Apply(point));
                                    if (tag != 0)
                                        focus = new GraphicFragment(graphic, tag);
                                }
                            }

                            if (focus == null && Page.TestTransformable(this.pages[i]))
                            {
                                focus = this.pages[i];
                            }

                            if (focus != null)
                            {
                                this.Focus(focus);
                                e.Effect = DragDropEffects.Copy;
                                return;
                            }

                            // Only the first page under the point is considered.
                            break;
                        }
                    }
                }
				else if (e.Data.GetDataPresent(typeof(EffectData).FullName))
				{
                    Point point = this.ConvertPoint(this.PointToClient(new Point(e.X, e.Y)));

                    for (Int32 i = 0; i < this.pages.Length; i++)
                    {
                        if (this.pages[i] != null && this.pageRects[i].Contains(point))
                        {
                            Graphic graphic = this.GetGraphic(point);
                            if (ImageField.TestEditable(graphic as ImageField))
                            {
                                this.Focus(graphic);
                                e.Effect = DragDropEffects.Copy;
                                return;
                            }
                            else if (CalendarField.TestEditable(graphic as CalendarField))
                            {
                                Transform transform = graphic.GetD2U(this.pageRects[i]);
                                Int32 tag = ((CalendarField)graphic).GetFragmentTag(transform.Apply(point));
                                if (tag != 0)
                                {
                                    this.Focus(new GraphicFragment(graphic, tag));
                                    e.Effect = DragDropEffects.Copy;
                                    return;
                                }
                            }
                        }
                    }
				}
				else if (e.Data.GetDataPresent(typeof(LayoutData).FullName) || e.Data.GetDataPresent(typeof(ObjectData).FullName))
				{
                    Point point = this.ConvertPoint(this.PointToClient(new Point(e.X, e.Y)));

                    for (Int32 i = 0; i < this.pages.Length; i++)
                    {
                        // Layouts and objects highlight transformable pages other than the photo
                        // cover.
                        if (this.pageRects[i].Contains(point) && Page.TestTransformable(this.pages[i]) && this.pages[i].Style != PageStyle.PhotoCover)
						{
                            e.Effect = DragDropEffects.Copy;
                            this.Focus(this.pages[i]);
                            return;
						}
                    }
				}
				else if (e.Data.GetDataPresent(typeof(BackgroundData).FullName))
				{
                    Point point = this.ConvertPoint(this.PointToClient(new Point(e.X, e.Y)));
						
                    for (Int32 i = 0; i < this.pages.Length; i++)
                    {
                        if (this.pageRects[i].Contains(point) && Page.TestTransformable(this.pages[i]))
						{
                            e.Effect = DragDropEffects.Copy;
                            this.Focus(this.pages[i]);
                            return;
						}
                    }
                }
                else if (e.Data.GetDataPresent(typeof(OrnamentData).FullName))
				{
                    Point point = this.ConvertPoint(this.PointToClient(new Point(e.X, e.Y)));

                    for (Int32 i = 0; i < this.pages.Length; i++)
                    {
                        if (this.pages[i] != null && this.pageRects[i].Contains(point))
                        {
                            Graphic graphic = (Control.ModifierKeys & (Keys.Shift | Keys.Control)) == 0 ? this.GetGraphic(point) : null;
							
                            Object focus = null;
                            
                            if (graphic != null)
                            {
                                if (CalendarField.TestEditable(graphic as CalendarField))
                                {
                                    Transform transform = graphic.GetD2U(this.pageRects[i]);
                                    Int32 tag = ((CalendarField)graphic).GetFragmentTag(transform.Apply(point));
                                    if (tag != 0)
                                        focus = new GraphicFragment(graphic, tag);
                                }
                            }

                            if (focus == null && Page.TestTransformable(this.pages[i]))
                            {
                                focus = this.pages[i];
                            }

                            if (focus != null)
                            {
                                this.Focus(focus);
                                e.Effect = DragDropEffects.Copy;
                                return;
                            }

                            break;
                        }
                    }
                }

                this.Focus(null);
            }

            e.Effect = DragDropEffects.None;
        }

        /// <summary>
        /// Edits the clicked or selected item. Text fields open a modal text editor inside an undo
        /// group; image fields that have a photo start an interactive ImageFieldEditor.
        /// </summary>
        protected void OnEditClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
                {
                    Graphic item = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;

                    if (item == null)
                        item = this.selection as Graphic;

                    if (TextField.TestEditable(item as TextField))
                    {
                        Document document = this.Document;
                        if (document != null)
                        {
                            TextEditorDialog dialog = new TextEditorDialog((TextField)item);
                            dialog.AllowPreview = true;
                            document.UndoManager.Group(true);
                            // Ungroup receives whether the dialog ended with OK.
                            document.UndoManager.Ungroup(dialog.ShowDialog() == DialogResult.OK);
                        }
                    }

                    if (ImageField.TestEditable(item as ImageField) && (((ImageField) item).Photo != null))
                    {
                        this.editor = new ImageFieldEditor(this, (ImageField)item);
                    }
                }
		        else
		        {
		            this.Beep();
		        }
		    }
        }

        /// <summary>
        /// After OK, the grid reloads colour, size and front placement from the preferences and
        /// repaints if it is shown.
        /// </summary>
        protected void OnEditGridSettingsClicked(Object sender, EventArgs e)
		{
		    using (GridSettingsDialog dialog = new GridSettingsDialog())
		    {
		        if (dialog.ShowDialog() == DialogResult.OK)
		        {
					Preferences preferences = Preferences.Current;
					this.grid.Color = preferences.GridColor;
					this.grid.Size = preferences.GridSize;
					this.grid.ShowGridInFront = preferences.GridInFront;
		            
					if (this.HasGrid)
						this.InvalidateFrame();
		        }
		    }
		}
		
        /// <summary>
        /// Edits the page-number style of a plain, non-calendar page inside an undo group. With
        /// "apply to all pages", the paginator applies the chosen style using this page as
        /// reference. OK ends the group with true, cancel with false.
        /// </summary>
        protected void OnEditPageNumberStyleClicked(Object sender, EventArgs e)
		{
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    Page page = (ContextData.Convert(this.GetContextMenuData(sender)) as Page);
				    if (Page.TestTransformable(page) && page.Style == PageStyle.None && !this.IsCalendar)
				    {
						PageNumberStyleDialog dialog = new PageNumberStyleDialog(page);
						UndoManager manager = page.Document.UndoManager;
						dialog.AllowPreview = true;
						manager.Group(true);
						
						if (dialog.ShowDialog() == DialogResult.OK)
						{
							if (dialog.ApplyToAllPages && this.paginator != null)
								this.paginator.SetPageNumberStyle(dialog.NumberStyle, page);
							manager.Ungroup(true);
						}
						else
						{
							manager.Ungroup(false);
						}
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
			}
		}

        /// <summary>
        /// Toggles the horizontal flip of a transformable graphic; the vertical version below works
        /// the same way.
        /// </summary>
        protected void OnFlipHorizontallyClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
				    if (Graphic.TestTransformable(graphic))
				    {
					    graphic.FlipHorizontally = !graphic.FlipHorizontally;
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }

        protected void OnFlipVerticallyClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
				    if (Graphic.TestTransformable(graphic))
				    {
					    graphic.FlipVertically = !graphic.FlipVertically;
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }

        /// <summary>
        /// Inserts an empty image field half the page's size, centred where the menu was opened.
        /// The target is the clicked page or the clicked graphic's page.
        /// </summary>
        protected void OnInsertImageClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    DocumentView.ContextData data = this.GetContextMenuData(sender);
				    Page page = null;
                    
				    if (data != null)
				    {
					    if (data.Value is Graphic)
						    page = ((Graphic)data.Value).Page;
					    else
						    page = data.Value as Page;
				    }
                    
					if (Page.TestTransformable(page))
					{
						ImageField field = new ImageField();
						field.Bounds = new RectangleF(PointF.Empty, Geometry.Mul(page.Size, 0.5f));
						
						this.InsertGraphic(field, page, data.Location, false);
					}
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
		}
		
		/// <summary>
		/// Inserts the ornament at its own size, centred on the single selected page.
		/// </summary>
		protected void OnInsertOrnamentToSelectedPageClicked(Object sender, EventArgs e)
        {
			if (this.editor == null)
			{
			    ContextData data = this.GetContextMenuData(sender);
			    
			    if (data != null && data.Value is OrnamentData && Page.TestTransformable(this.SelectedPage))
			    {
					OrnamentField field = new OrnamentField();
					OrnamentData ornament = (OrnamentData)data.Value;
					Page page = this.SelectedPage;

					field.Bounds = Geometry.AlignRectangle(page.Bounds, ContentAlignment.MiddleCenter, ornament.Size);
					field.Location = ornament.Location;
					                            
					InsertGraphic(field, page, Geometry.Mid(this.GetPageRect(page)), false);
			    }
		    }
		    else
		    {
			    this.Beep();
		    }
		}

		/// <summary>
		/// Same as the selected-page version, for slot 0; the right-page version uses slot 1.
		/// </summary>
		protected void OnInsertOrnamentToLeftPageClicked(Object sender, EventArgs e)
		{
		    if (this.editor == null)
		    {
			    ContextData data = this.GetContextMenuData(sender);
			    
			    if (data != null && data.Value is OrnamentData && this.pages.Length == 2 && Page.TestTransformable(this.pages[0]))
			    {
					OrnamentField field = new OrnamentField();
					OrnamentData ornament = (OrnamentData)data.Value;
					Page page = this.pages[0];

					field.Bounds = Geometry.AlignRectangle(page.Bounds, ContentAlignment.MiddleCenter, ornament.Size);
					field.Location = ornament.Location;

					InsertGraphic(field, page, Geometry.Mid(this.GetPageRect(page)), false);
			    }
		    }
		    else
		    {
			    this.Beep();
		    }
		}

		protected void OnInsertOrnamentToRightPageClicked(Object sender, EventArgs e)
		{
		    if (this.editor == null)
		    {
			    ContextData data = this.GetContextMenuData(sender);
			    
			    if (data != null && data.Value is OrnamentData && this.pages.Length == 2 && Page.TestTransformable(this.pages[1]))
			    {
					OrnamentField field = new OrnamentField();
					OrnamentData ornament = (OrnamentData)data.Value;
					Page page = this.pages[1];

					field.Bounds = Geometry.AlignRectangle(page.Bounds, ContentAlignment.MiddleCenter, ornament.Size);
					field.Location = ornament.Location;

					InsertGraphic(field, page, Geometry.Mid(this.GetPageRect(page)), false);
			    }
		    }
		    else
		    {
			    this.Beep();
		    }
		}

		/// <summary>
		/// Inserts a sheet at the clicked page; never in calendars.
		/// </summary>
		protected void OnInsertSheetClicked(Object sender, EventArgs e)
        {
            if (this.IsEditable && !this.IsCalendar)
            {
				if (this.editor == null)
				{
    				DocumentView.ContextData data = this.GetContextMenuData(sender);
    				Page page = null;

    				if (data != null)
    				{
    					if (data.Value is Graphic)
    						page = ((Graphic)data.Value).Page;
    					else
    						page = data.Value as Page;
					}

					if (Page.TestTransformable(page))
					    page.InsertSheet();
			    }
			    else
			    {
				    this.Beep();
			    }
			}
        }

		/// <summary>
		/// Creates an image field 75% the size of the photo fitted into the left page, centred on
		/// it. It gets the default effect unless the file is PNG or GIF or the document is a poster
		/// canvas.
		/// </summary>
		protected void OnInsertPhotoToLeftPageClicked(Object sender, EventArgs e)
		{
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    ContextData data = this.GetContextMenuData(sender);
				    Page page = this.pages.Length == 2 ? this.pages[0] : null;
				    Document document = this.Document;
				    
				    if (Page.TestTransformable(page) && document != null && data != null && data.Value is PhotoData)
				    {
					    PhotoData photo = data.Value as PhotoData;
                        RectangleF rect = Geometry.AlignAndFitRectangle(page.Bounds, ContentAlignment.MiddleCenter, photo.Size);
                        
					    ImageField field = new ImageField();
					    field.Bounds = new RectangleF(rect.Width * -0.5f, rect.Height * -0.5f, rect.Width * 0.75f, rect.Height * 0.75f);
					    field.Location = photo.Location;
					    String lowcasename = Path.GetExtension(photo.Location.ToLower());
					    if (lowcasename != ".png" && lowcasename != ".gif" && !this.Document.Style.Equals(DocumentStyle.PosterCanvas))
					    {
						    field.Effect = Preferences.Current.Effects.Find("default");
					    }
					    this.InsertGraphic(field, page, Geometry.Mid(this.GetPageRect(page)), false);
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
		}

	    protected void OnInsertPhotoToRightPageClicked(Object sender, EventArgs e)
	    {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    ContextData data = this.GetContextMenuData(sender);
				    Page page = this.pages.Length == 2 ? this.pages[1] : null;
				    Document document = this.Document;
				    
				    if (Page.TestTransformable(page) && document != null && data != null && data.Value is PhotoData)
				    {
					    PhotoData photo = data.Value as PhotoData;
                        RectangleF rect = Geometry.AlignAndFitRectangle(page.Bounds, ContentAlignment.MiddleCenter, photo.Size);
                        
					    ImageField field = new ImageField();
					    field.Bounds = new RectangleF(rect.Width * -0.5f, rect.Height * -0.5f, rect.Width * 0.75f, rect.Height * 0.75f);
					    field.Location = photo.Location;
					    String lowcasename = Path.GetExtension(photo.Location.ToLower());
					    if (lowcasename != ".png" && lowcasename != ".gif" && !this.Document.Style.Equals(DocumentStyle.PosterCanvas))
					    {
						    field.Effect = Preferences.Current.Effects.Find("default");
					    }
					    this.InsertGraphic(field, page, Geometry.Mid(this.GetPageRect(page)), false);
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
	    }
		
		/// <summary>
		/// Uses the photo as a background spanning both displayed pages. The quality check needs
		/// one and a half times Paper.MinSize's width, and the warning appears only when that check
		/// fails. The background is then applied through the selected-pages handler with spread on.
		/// </summary>
		protected void OnInsertPhotoToBothPagesAsBackgroundClicked(Object sender, EventArgs e)
		{
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    ContextData data = this.GetContextMenuData(sender);
				    Document document = this.Document;

					if (document != null && data != null && data.Value is PhotoData)
					{
						PhotoData photo = data.Value as PhotoData;
                        if (Photo.IsLargeEnough(new SizeF(Paper.MinSize.Width * 1.5f, Paper.MinSize.Height), photo.Size) || AlertDialog.Show(Localized.String["ConfirmLowQualityBackgroundDialog.Message"]
															 , Localized.String["ConfirmLowQualityBackgroundDialog.Title"]
															 , MessageBoxButtons.YesNo
															 , MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            // The new ContextData carries the original menu location, and the
                            // handler gets it back because GetContextMenuData returns a
                            // ContextData sender unchanged.
                            this.OnApplyBackgroundToSelectedPagesClicked(new ContextData(new BackgroundData(new Background(photo.Location)), data.Location), e, true);
                        }
                    }
			    }
			    else
			    {
				    this.Beep();
			    }
            }
		}
        
		/// <summary>
		/// Same check as above, then the background goes to all pages as spreads.
		/// </summary>
		protected void OnInsertPhotoAsBothBackgroundToAllPagesClicked(Object sender, EventArgs e)
		{
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    ContextData data = this.GetContextMenuData(sender);
				    Document document = this.Document;

					if (document != null && data != null && data.Value is PhotoData)
					{
						PhotoData photo = data.Value as PhotoData;
                        if (Photo.IsLargeEnough(new SizeF(Paper.MinSize.Width * 1.5f, Paper.MinSize.Height), photo.Size) || AlertDialog.Show(Localized.String["ConfirmLowQualityBackgroundDialog.Message"]
															 , Localized.String["ConfirmLowQualityBackgroundDialog.Title"]
															 , MessageBoxButtons.YesNo
															 , MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            this.OnApplyBackgroundToAllPagesClicked(new ContextData(new BackgroundData(new Background(photo.Location)), data.Location), e, true);
                        }
					}
			    }
			    else
			    {
				    this.Beep();
			    }
            }
		}

		/// <summary>
		/// Same check as above, then the background goes to all pages without spreads.
		/// </summary>
		protected void OnInsertPhotoAsBackgroundToAllPagesClicked(Object sender, EventArgs e)
		{
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    ContextData data = this.GetContextMenuData(sender);
				    Document document = this.Document;

					if (document != null && data != null && data.Value is PhotoData)
					{
						PhotoData photo = data.Value as PhotoData;
                        if (Photo.IsLargeEnough(new SizeF(Paper.MinSize.Width * 1.5f, Paper.MinSize.Height), photo.Size) || AlertDialog.Show(Localized.String["ConfirmLowQualityBackgroundDialog.Message"]
															 , Localized.String["ConfirmLowQualityBackgroundDialog.Title"]
															 , MessageBoxButtons.YesNo
															 , MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            this.OnApplyBackgroundToAllPagesClicked(new ContextData(new BackgroundData(new Background(photo.Location)), data.Location), e, false);
                        }
					}
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }
		
		/// <summary>
		/// Gives the selected editable image field the photo from the menu.
		/// </summary>
		protected void OnInsertPhotoToSelectedObjectClicked(Object sender, EventArgs e)
		{
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    ContextData data = this.GetContextMenuData(sender);
				    ImageField field = this.selection as ImageField;

				    if (Graphic.TestEditable(field) && data != null && data.Value is PhotoData)
				    {
					    PhotoData photo = data.Value as PhotoData;
						field.Location = photo.Location;
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
		}

	    /// <summary>
	    /// Like the left-page insert, but centred on the single selected page.
	    /// </summary>
	    protected void OnInsertPhotoToSelectedPageClicked(Object sender, EventArgs e)
	    {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    ContextData data = this.GetContextMenuData(sender);
				    Page page = this.SelectedPage;
				    Document document = this.Document;
				    
				    if (Page.TestTransformable(page) && document != null && data != null && data.Value is PhotoData)
				    {
					    PhotoData photo = data.Value as PhotoData;
                        RectangleF rect = Geometry.AlignAndFitRectangle(page.Bounds, ContentAlignment.MiddleCenter, photo.Size);
                        
					    ImageField field = new ImageField();
					    field.Bounds = new RectangleF(rect.Width * -0.5f, rect.Height * -0.5f, rect.Width * 0.75f, rect.Height * 0.75f);
					    field.Location = photo.Location;
					    String lowcasename = Path.GetExtension(photo.Location.ToLower());
					    if (lowcasename != ".png" && lowcasename != ".gif" && !this.Document.Style.Equals(DocumentStyle.PosterCanvas))
					    {
						    field.Effect = Preferences.Current.Effects.Find("default");
					    }
					    this.InsertGraphic(field, page, Geometry.Mid(this.GetPageRect(page)), false);
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
	    }

		/// <summary>
		/// The single-page check uses Paper.MinSize itself, and the left-page handler applies the
		/// background with no spread.
		/// </summary>
		protected void OnInsertPhotoToLeftPageAsBackgroundClicked(Object sender, EventArgs e)
		{
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    ContextData data = this.GetContextMenuData(sender);
				    Page page = this.pages.Length == 2 ? this.pages[0] : null;
				    Document document = this.Document;

					if (Page.TestTransformable(page) && document != null && data != null && data.Value is PhotoData)
					{
						PhotoData photo = data.Value as PhotoData;
                        if (Photo.IsLargeEnough(Paper.MinSize, photo.Size) || AlertDialog.Show(Localized.String["ConfirmLowQualityBackgroundDialog.Message"]
															 , Localized.String["ConfirmLowQualityBackgroundDialog.Title"]
															 , MessageBoxButtons.YesNo
															 , MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            this.OnApplyBackgroundToLeftPageClicked(new ContextData(new BackgroundData(new Background(photo.Location)), data.Location), e);
                        }
					}
			    }
			    else
			    {
				    this.Beep();
			    }
            }
        }

		protected void OnInsertPhotoToRightPageAsBackgroundClicked(Object sender, EventArgs e)
		{
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    ContextData data = this.GetContextMenuData(sender);
				    Page page = this.pages.Length == 2 ? this.pages[1] : null;
				    Document document = this.Document;
				    
					if (Page.TestTransformable(page) && document != null && data != null && data.Value is PhotoData)
					{
						PhotoData photo = data.Value as PhotoData;
                        if (Photo.IsLargeEnough(Paper.MinSize, photo.Size) || AlertDialog.Show(Localized.String["ConfirmLowQualityBackgroundDialog.Message"]
															 , Localized.String["ConfirmLowQualityBackgroundDialog.Title"]
															 , MessageBoxButtons.YesNo
															 , MessageBoxIcon.Warning) == DialogResult.Yes)
                        {
                            this.OnApplyBackgroundToRightPageClicked(new ContextData(new BackgroundData(new Background(photo.Location)), data.Location), e);
                        }
                    }
			    }
			    else
			    {
				    this.Beep();
			    }
            }
        }
        
		/// <summary>
		/// The two-argument handler asks for a spread, which takes effect only in a photobook
		/// showing two slots.
		/// </summary>
		protected void OnInsertPhotoToSelectedPageAsBackgroundClicked(Object sender, EventArgs e)
		{
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    ContextData data = this.GetContextMenuData(sender);
				    Document document = this.Document;
				    Page page = this.SelectedPage;

					if (Page.TestTransformable(page) && document != null && data != null && data.Value is PhotoData)
					{
						PhotoData photo = data.Value as PhotoData;
                        if (Photo.IsLargeEnough(Paper.MinSize, photo.Size) || AlertDialog.Show(Localized.String["ConfirmLowQualityBackgroundDialog.Message"]
															 , Localized.String["ConfirmLowQualityBackgroundDialog.Title"]
															 , MessageBoxButtons.YesNo
															 , MessageBoxIcon.Warning) == DialogResult.Yes)
                        {                            
                            this.OnApplyBackgroundToSelectedPagesClicked(new ContextData(new BackgroundData(new Background(photo.Location)), data.Location), e);
                        }
                    }
			    }
			    else
			    {
				    this.Beep();
			    }
            }
        }
        
		/// <summary>
		/// Inserts an empty text field 60% of the page wide and 10% high, centred on the menu
		/// point.
		/// </summary>
		protected void OnInsertTextClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    DocumentView.ContextData data = this.GetContextMenuData(sender);
				    Page page = null;
                    
				    if (data != null)
				    {
					    if (data.Value is Graphic)
						    page = ((Graphic)data.Value).Page;
					    else
						    page = data.Value as Page;
				    }
                    
					if (Page.TestTransformable(page))
					{
						TextField field = new TextField();
						field.Bounds = new RectangleF(PointF.Empty, Geometry.Mul(page.Size, new SizeF(0.6f, 0.1f)));
						
						this.InsertGraphic(field, page, data.Location, false);
					}
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }

        /// <summary>
        /// Home, End, PageUp and PageDown change the paginator selection whenever a document is
        /// shown, even when the view is read-only. Editing keys go to the active editor if there is
        /// one; otherwise arrows move the selection 5 page units, Back and Delete delete it, and
        /// Tab or Shift+Tab cycle it.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            Document document = this.Document;

            base.OnKeyDown(e);

            if (document != null)
            {
                switch (e.KeyCode)
                {
                    case Keys.Home:
                        if (this.paginator != null)
                            this.paginator.SelectedIndex = 0;
                        break;
                        
                    case Keys.End:
                        if (this.paginator != null)
                            this.paginator.SelectedIndex = this.paginator.Count - 1;
                        break;
                        
                    case Keys.PageDown:
                        this.OnNextPageClicked(this, EventArgs.Empty);
                        break;
                        
                    case Keys.PageUp:
                        this.OnPrevPageClicked(this, EventArgs.Empty);
                        break;
                }
            }

            if (this.IsEditable && document != null)
            {
				if (this.editor != null)
				{
					this.editor.OnKeyDown(e);
				}
				else
				{
					switch (e.KeyCode)
					{
						case Keys.Down:
							// Down passes y = −5, which MoveGraphic negates to +5, a move down the
							// page.
							this.MoveGraphic(this.selection as Graphic, new PointF(0, -5));
							break;
							
						case Keys.Up:
							this.MoveGraphic(this.selection as Graphic, new PointF(0, 5));
							break;
							
						case Keys.Left:
							this.MoveGraphic(this.selection as Graphic, new PointF(-5, 0));
							break;
							
						case Keys.Right:
							this.MoveGraphic(this.selection as Graphic, new PointF(5, 0));
							break;
							
						case Keys.Back:
						case Keys.Delete:
							this.OnDeleteClicked(null, EventArgs.Empty);
							break;

						case Keys.Tab:
							this.Select(!e.Shift);
							break;
					}
				}
            }
        }

	    /// <summary>
	    /// Starts gestures and shows menus. A read-only view only offers the default menu on right
	    /// click. In an editable view the active editor takes the press; otherwise photobooks give
	    /// the navigator the first chance, then left and right clicks are handled.
	    /// </summary>
	    protected override void OnMouseDown(MouseEventArgs e)
	    {
		    base.OnMouseDown(e);
		    if (this.IsEditable)
		    {
			    Document document = this.Document;
			    this.Focus();
			    
			    if (this.editor != null)
			    {
				    this.editor.OnMouseDown(e);
			    }
			    else
			    {
				    Point point = this.ConvertPoint(e.Location);

				    if (this.navigator != null && document != null && document.Style == DocumentStyle.Photobook)
				    {
					    if (this.navigator.OnMouseDown(point))
						    return;
				    }
				    
				    if (e.Button == MouseButtons.Left)
				    {
                        Knob knob = this.GetKnob(point);
					    
					    // Pressing a resize knob with Ctrl or Alt starts a rotation instead, and
					    // Shift is passed on to the resize editor.
					    if (!knob.IsEmpty)
					    {
						    Keys modifierKeys = Control.ModifierKeys;
						    
						    this.editor = ((modifierKeys & Keys.Control) != 0 || (modifierKeys & Keys.Alt) != 0) ? 
						        (DocumentView.Editor)new GraphicRotateEditor(this, point) : 
						        new GraphicResizeEditor(this, point, knob, ((modifierKeys & Keys.Shift) != 0));
					    }
					    else if (this.IsKnobRot(point))
					    {
						    this.editor = new GraphicRotateEditor(this, point);
					    }
                        else
					    {
                            // A double click inside the content area of a lone, editable photo
                            // cover edits the document's title through OnEditClicked.
                            if (e.Clicks > 1 && this.pages.Length == 1 && Page.TestEditable(this.pages[0]) && this.pages[0].Style == PageStyle.PhotoCover)
                            {
                                RectangleF bounds = this.pages[0].Bounds;
                                Rectangle backgroundArea;
                                Rectangle titleArea;
                                Rectangle contentArea;
                                Page.GetCoverLayout(bounds, this.pages[0].Margin, out backgroundArea, out titleArea, out contentArea);
                                if (contentArea.Contains(Point.Round(Geometry.ConvertPoint(point, GetPageRect(this.pages[0]), bounds))))
                                {
                                    OnEditClicked(new ContextData(Document.TitleEditor, point), e);
                                    return;
                                }
                            }

						    Graphic graphic = this.GetGraphic(point);

						    // A transformable graphic is selected. A double click on a text or
						    // image field opens its editor; otherwise a move gesture starts and
						    // lasts until mouse up.
						    if (Graphic.TestTransformable(graphic))
						    {
							    this.Select(graphic);
		                        if (e.Clicks > 1 && (graphic is TextField || graphic is ImageField))
		                        {
                                    this.OnEditClicked(null, e);
                                    return;
		                        }
							    
							    if (this.editor == null)
								    this.editor = new GraphicMoveEditor(this, point);
							
							    return;
						    }

						    // A graphic that is editable but not transformable selects the part
						    // under the pointer. A double click edits the part's image if it has
						    // one, and its text otherwise.
						    if (Graphic.TestEditable(graphic) && graphic is IFragment)
						    {
							    Int32 tag = ((IFragment)graphic).GetFragmentTag(graphic.GetD2U(GetPageRect(graphic.Page)).Apply(point));
							    if (tag != 0)
							    {
								    GraphicFragment focus = new GraphicFragment(graphic, tag);
								    this.Select(focus);
								    if (e.Clicks > 1)
								    {
					                    CalendarEvent calendarEvent = ((CalendarField)graphic).GetFragmentEvent(focus.Tag);
					                    
									    if (calendarEvent != null && !String.IsNullOrEmpty(calendarEvent.Location))
									    {
					                    	this.OnCalendarEventEditImageClicked(new ContextData(focus, point), e);
						                    return;
									    }
									    else
									    {
                                            this.OnCalendarEventEditTextClicked(new ContextData(focus, point), e);
						                    return;
									    }
								    }
								    return;
							    }
						    }

						    // A double click on an image field that is editable but not
						    // transformable still opens its editor.
						    if (e.Clicks > 1 && ImageField.TestEditable(graphic as ImageField))
						    {
							    this.OnEditClicked(new ContextData(graphic, point), e);
							    return;
						    }
						    
						    // Clicking empty space clears the selection.
						    this.Select(null);
					    }
				    }
				    else if (e.Button == MouseButtons.Right)
				    {
					    // The menu is shown at the client point, while the ContextData it carries
					    // stores the content point used by the insert and paste handlers.
					    Graphic current = this.GetGraphic(point);
					    ContextMenuStrip menu = null;
					    Int32 target = 0;
					    
					    // Select clicked object and create appropriate context menu for it.
					    if (Item.Test(current))
					    {
						    if (current is ImageField)
						    {
							    this.Select(current);
							    menu = this.GetContextMenu((ImageField)current);
						    }
						    else if (current is TextField)
						    {
							    this.Select(current);
							    menu = this.GetContextMenu((TextField)current);
						    }
                            else if (current is CalendarField)
                            {
							    // A calendar part keeps the fragment menu and its fragment Tag;
							    // the rest of the field gets the plain graphic menu.
							    target = ((CalendarField)current).GetFragmentTag(current.GetD2U(GetPageRect(current.Page)).Apply(point));
							    if (target != 0)
							    {
								    GraphicFragment focus = new GraphicFragment(current, target);
								    this.Select(focus);
								    menu = this.GetContextMenu(focus);
							    }
							    else
							    {
							        menu = this.GetContextMenu((CalendarField) current);   
							    }
                            }
						    else if (current is OrnamentField)
						    {
							    this.Select(current);
							    menu = this.GetContextMenu((OrnamentField)current);
						    }
						    else
						    {
							    this.Select(current);
							    menu = null;
						    }

						    // A menu with no items is discarded so that the page menu is tried
						    // instead.
						    if (menu != null && menu.Items.Count == 0)
							    menu = null;
						    
						    // Replaces the graphic Tag with ContextData so handlers know the click
						    // point; fragment menus keep their own Tag.
						    if (menu != null && target == 0)
							    menu.Tag = new ContextData(current, point);
					    }

					    // Else create new context menu for page.
					    if (menu == null)
					    {
						    Page page = this.GetPage(point);
						    if (Item.Test(page))
						    {
							    menu = this.GetContextMenu(page);
							    menu.Tag = new ContextData(page, point);
						    }
					    }

					    // Else create default context menu.
					    if (menu == null)
						    menu = this.GetContextMenu();

					    // Show context menu if not null.
					    if (menu != null)
						    menu.Show(this, e.Location);
				    }
			    }
		    }
		    else
		    {
		        if (e.Button == MouseButtons.Right && Enabled)
		        {
                    ContextMenuStrip menu = this.GetContextMenu();
                    if (menu != null)
                        menu.Show(this, e.Location);
		        }
		    }
	    }

	    /// <summary>
	    /// An active editor consumes moves; otherwise the navigator gets hover updates in content
	    /// coordinates.
	    /// </summary>
	    protected override void OnMouseMove(MouseEventArgs e)
	    {
		    base.OnMouseMove(e);
		    
		    if (this.editor != null)
		    {
			    this.editor.OnMouseMove(e);
			    return;
		    }
		    
		    if (this.navigator != null)
		    {
			    this.navigator.OnMouseMove(this.ConvertPoint(e.Location));
		    }
	    }

	    /// <summary>
	    /// A persistent editor only receives the release. Any other editor is detached first, then
	    /// receives the release and is completed with commit, so a drag gesture ends at mouse up.
	    /// </summary>
	    protected override void OnMouseUp(MouseEventArgs e)
	    {
		    base.OnMouseUp(e);

		    if (this.editor != null)
		    {
			    if (this.editor.IsPersistent)
			    {
				    this.editor.OnMouseUp(e);
			    }
			    else
			    {
					DocumentView.Editor editor = this.editor;
					this.editor = null;
					editor.OnMouseUp(e);
					editor.Complete(true);
			    }
		    }
		    else
		    {
			    if (this.navigator != null)
			    {
				    this.navigator.OnMouseUp(this.ConvertPoint(e.Location));
			    }
		    }
	    }

        /// <summary>
        /// While an editor is active, the wheel goes to it and the view does not scroll.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            if (this.editor != null)
            {
                this.editor.OnMouseWheel(e);
                return;
            }

            base.OnMouseWheel(e);
        }

        /// <summary>
        /// Moves a plain page to the start of a non-calendar document. An active editor is
        /// committed first instead of the command being refused.
        /// </summary>
        protected void OnMoveFrontClicked(Object sender, EventArgs e)
        {
            if (this.IsEditable)
            {
	                Item item = ContextData.Convert(this.GetContextMenuData(sender));

	                if (this.editor != null)
                        this.ClearEditor(true);
                        
					if (item == null)
					{
						item = this.selection as Graphic;
						this.selection = null;
					}
                    
                    if (Page.TestTransformable(item as Page))
                    {
		                Page reference = (Page)item;
		                Document document = reference.Document;
	                    
		                if (reference.Style == PageStyle.None && document != null && document.Style != DocumentStyle.Photocalendar)
		                {
			                Int32 index = document.Pages.IndexOf(reference);

							// Index 0 is already the front, and -1 means the page is not in the
							// list.
							if (index > 0)
							    document.Pages.Move(0, reference);
		                }
                    }
            }
        }

        /// <summary>
        /// Moves the page one position toward the front (index − 1).
        /// </summary>
        protected void OnMoveForwardClicked(Object sender, EventArgs e)
        {
            if (this.IsEditable)
            {
	                Item item = ContextData.Convert(this.GetContextMenuData(sender));
                    
	                if (this.editor != null)
                        this.ClearEditor(true);
                        
					if (item == null)
					{
						item = this.selection as Graphic;
						this.selection = null;
					}
                    
                    if (Page.TestTransformable(item as Page))
                    {
		                Page reference = (Page)item;
		                Document document = reference.Document;
		                
		                if (reference.Style == PageStyle.None && document != null && document.Style != DocumentStyle.Photocalendar)
		                {
			                Int32 index = document.Pages.IndexOf(reference);

							if (index > 0)
							    document.Pages.Move(index - 1, reference);
		                }
                    }
            }
        }

        /// <summary>
        /// Moves the page to the last index unless it is already last.
        /// </summary>
        protected void OnMoveBackClicked(Object sender, EventArgs e)
        {
            if (this.IsEditable)
            {
	                Item item = ContextData.Convert(this.GetContextMenuData(sender));
                    
	                if (this.editor != null)
                        this.ClearEditor(true);
                        
					if (item == null)
					{
						item = this.selection as Graphic;
						this.selection = null;
					}
                    
                    if (Page.TestTransformable(item as Page))
                    {
		                Page reference = (Page)item;
		                Document document = reference.Document;
		                
		                if (reference.Style == PageStyle.None && document != null && document.Style != DocumentStyle.Photocalendar)
		                {
			                Int32 index = document.Pages.IndexOf(reference);

							if (index + 1 < document.Pages.Count)
							    document.Pages.Move(document.Pages.Count - 1, reference);
		                }
                    }
            }
        }

        /// <summary>
        /// Moves the page one position toward the end (index + 1).
        /// </summary>
        protected void OnMoveBackwardClicked(Object sender, EventArgs e)
        {
            if (this.IsEditable)
            {
	                Item item = ContextData.Convert(this.GetContextMenuData(sender));
                    
	                if (this.editor != null)
                        this.ClearEditor(true);
                        
					if (item == null)
					{
						item = this.selection as Graphic;
						this.selection = null;
					}
                    
                    if (Page.TestTransformable(item as Page))
                    {
		                Page reference = (Page)item;
		                Document document = reference.Document;
		                
		                if (reference.Style == PageStyle.None && document != null && document.Style != DocumentStyle.Photocalendar)
		                {
			                Int32 index = document.Pages.IndexOf(reference);

							if (index >= 0 && index + 1 < document.Pages.Count)
							    document.Pages.Move(index + 1, reference);
		                }
                    }
            }
        }

        /// <summary>
        /// Steps the paginator's selected index by one; the selection-changed handler then reloads
        /// the pages.
        /// </summary>
        protected void OnNextPageClicked(Object sender, EventArgs e)
        {
            if (this.paginator != null)
                this.paginator.SelectedIndex++;
        }

        /// <summary>
        /// Any editor is committed before the host handles opening.
        /// </summary>
        protected void OnOpenClicked(Object sender, EventArgs e)
        {
            if (this.editor != null)
                this.ClearEditor(true);
                
            if (this.OpenClicked != null)
                this.OpenClicked(this, e);
        }

        /// <summary>
        /// Pastes the internal copy. The target is the clicked page; else the page under the menu
        /// point, which also becomes the new hint; else the page at the stored hint. If that page
        /// is not transformable, the first transformable displayed page is used.
        /// </summary>
        protected void OnPasteClicked(Object sender, EventArgs e)
        {
            if (this.IsEditable)
            {
	            if (this.editor == null && this.copy != null)
	            {
	                DocumentView.ContextData data = this.GetContextMenuData(sender);
		            Item selection = ContextData.Convert(data);
		            Page page = null;
				    
		            if (selection is Page)
		            {
			            page = (Page)selection;
		            }
		            else if (data != null)
		            {
			            page = this.GetPage(Point.Round(data.Location));
			            if (page != null)
				            this.copy.Hint = this.GetPageIndex(page);
		            }
		            else if (this.copy.Hint >= 0 && this.copy.Hint < this.pages.Length)
		            {
			            page = this.pages[this.copy.Hint];
		            }
				    
					if (!Page.TestTransformable(page))
					{
						page = null;
				    
						foreach (Page iterator in this.pages)
						{
							if (Page.TestTransformable(iterator))
							{
								page = iterator;
								break;
							}
						}
					}

		            if (page != null)
		            {
						// A copied page pastes only onto the very page the menu was opened for.
						// Its graphics replace that page's graphics, and anything outside the page
						// size is deleted.
						if (this.copy.Data is Page)
						{
							if (selection == page)
							{
								page.BeginUpdate();
								page.Graphics.Clear();
								page.Graphics.Add(((Page)this.copy.Data).Graphics);
								page.TransformDoc(page.Size, DocumentReformatStyle.DeleteOutOfBounds);
								page.EndUpdate();
							}
						}
						else if (this.copy.Data is Graphic)
						{
							RectangleF rect = Rectangle.Inflate(page.Bounds, -30, -30);
							Graphic element  = (Graphic)((Graphic)this.copy.Data).Clone();
							RectangleF bounds = element.Bounds;
							
							// A menu paste centres the copy at the click point.
							if (data != null)
							{
								this.InsertGraphic(element, page, data.Location, false);
							}
							else
							{
								// Keyboard and toolbar pastes cascade: each adds PasteDelta to the
								// running offset, so a copy at (100, 100) lands at (110, 110),
								// then (120, 120). When the next centre would fall outside the
								// page inset by 30 units, the offset resets and that copy lands on
								// the original position.
								this.copy.Delta = Geometry.Add(this.copy.Delta, PasteDelta);
								bounds.Location = Geometry.Add(bounds.Location, this.copy.Delta);
								
								if (rect.Contains(Geometry.Mid(bounds)))
									element.Bounds = bounds;
								else
									this.copy.Delta = PointF.Empty;
								
								page.Graphics.Add(element);
								Select(element);
							}
							
						}
		            }
		        }
		        else
		        {
		            this.Beep();
		        }
	        }
        }

        /// <summary>
        /// While the modal preview is open, the view paints in Optimized mode, which adds
        /// thumbnails; the previous mode is restored afterwards.
        /// </summary>
        protected void OnPreviewClicked(Object sender, EventArgs e)
        {
            if (this.IsEditable && this.paginator != null)
            {
                DocumentView.DrawMode mode = this.drawMode;
                this.drawMode = DocumentView.DrawMode.Optimized;
                
                using (DocumentPreviewDialog preview = new DocumentPreviewDialog(this.paginator.Document))
                    preview.ShowDialog();
					
                this.drawMode = mode;
            }
        }

        protected void OnPrevPageClicked(Object sender, EventArgs e)
        {
            if (this.paginator != null)
                this.paginator.SelectedIndex--;
        }

        /// <summary>
        /// Commits any editor before the host saves, and drops the internal copy if the document is
        /// clean afterwards. Nothing happens without a SaveClicked handler.
        /// </summary>
        protected void OnSaveClicked(Object sender, EventArgs e)
        {
            if (this.editor != null)
                this.ClearEditor(true);
                
            if (this.SaveClicked != null)
            {
                this.SaveClicked(this, e);
                Document document = this.Document;
                if (document != null && !document.IsDirty)
                    this.copy = null;
            }
        }

        /// <summary>
        /// Moves the graphic one step back within its container.
        /// </summary>
        protected void OnSendBackwardClicked(Object sender, EventArgs e)
        {
            if (this.IsEditable)
            {
                if (this.editor == null)
                {
                    Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
                    if (Graphic.TestTransformable(graphic))
                    {
                        graphic.Container.Move(graphic, -1);
                    }
                }
                else
                {
                    this.Beep();
                }
            }
        }

        protected void OnSendToBackClicked(Object sender, EventArgs e)
        {
            if (this.IsEditable)
            {
                if (this.editor == null)
                {
                    Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
                    if (Graphic.TestTransformable(graphic))
                    {
                        graphic.Container.Move(graphic, -2);
                    }
                }
                else
                {
                    this.Beep();
                }
            }
        }

        /// <summary>
        /// Paints every displayed page that has a non-empty rectangle through one BitmapDevice
        /// limited to the dirty area. Then it draws the device marks, the active editor's overlay
        /// and, for photobooks, the navigator.
        /// </summary>
        protected override void OnPaintFrame(ScrollViewPaintFrameEventArgs e)
        {
			DeviceFlags flags = DeviceFlags.PaintBackground
				| DeviceFlags.PaintBorder
				| DeviceFlags.PaintHints
                | DeviceFlags.PaintPlaceholdersWithoutImages;
            
			Document document = this.Document;
            
			// Thumbnails are used in every mode but Normal, except that OptimizedTemporary uses
			// them only once the size has changed since the resize began.
			if (this.drawMode != DocumentView.DrawMode.Normal)
			{
				if (this.drawMode != DocumentView.DrawMode.OptimizedTemporary || !this.resize.Equals(this.ClientRectangle.Size))
					flags |= DeviceFlags.PaintThumbnails;
			}

            if(document != null)
            {
	            Device device = new BitmapDevice(e.Graphics, flags, e.DirtyRect, this.focus, this.selection);
				// As delegate, this view gets the BeforeGraphics and AfterGraphics calls that draw
				// the grid.
				device.Delegate = this;
				
                // The event of a running calendar editor is passed to the device.
                if (this.editor is CalendarFieldEditor)
	                device.EditingCalendarEvent = ((CalendarFieldEditor)this.editor).CalendarEvent;
                
            	for (Int32 i = 0; i < this.pages.Length; i++)
            	{
	                Page page = this.pages[i];
	                
	                if (page != null)
	                {
		                Rectangle rect = this.pageRects[i];
					
						if (rect.Width > 0 && rect.Height > 0)
						{
			                device.BeginPage(page.Size, page.Margin, rect, i);
			                page.Paint(device);
							device.EndPage();

                            if (HasPageNumbers && document.Style == DocumentStyle.Photobook)
                            {
                                // A label may hold several lines separated by CRLF. Each line is
                                // drawn side by side in an equal cell 20 pixels tall, 10 pixels
                                // below the page; two labels under a 300-pixel page get 150-pixel
                                // cells.
                                String pageLabel = DocumentViewPaginator.GetLocalizedString(page, false);
                                if (pageLabel != null)
                                {
                                    String[] lables = Regex.Split(pageLabel, "\r\n");
                                    rect = new Rectangle(rect.X, rect.Y + rect.Height + 10, rect.Width / lables.Length ,20);
                                    e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.AntiAlias;
                                    for (int j = 0; j < lables.Length; j++ )
                                    {
                                        e.Graphics.DrawString(lables[j].Trim(), Font, DeviceBrushes.PlaceholderText, rect, Device.Formatter);
                                        rect.X += rect.Width;
                                    }
                                }
                            }
                        }
	                }
	            }
				
				// Marks are shown once, after all pages have been painted.
				device.ShowMarks();

				if (this.editor != null)
					this.editor.OnPaint(e);

				if (this.navigator != null && document != null && document.Style == DocumentStyle.Photobook && this.pages.Length > 0)
			    {
				    // The navigator is hidden while a persistent editor runs.
				    if (this.editor == null || !this.editor.IsPersistent)
				    {
					   Rectangle rect = this.pageRects[0];
				       // Centred under the spread: the left edge of the first rectangle plus half
				       // the span to the right edge of the last, minus half the navigator width.
				       // Pages spanning x = 50 to 850 with a 100-pixel navigator give 50 + 400 −
				       // 50 = 400.
				       this.navigator.Location = new Point(this.pageRects[0].X + ((this.pageRects[this.pageRects.Length - 1].Right - this.pageRects[0].Left) / 2) - (this.navigator.Size.Width / 2), rect.Y + rect.Height + 10);
				       this.navigator.OnPaint(e.Graphics, e.DirtyRect);
					}
			    }
            }
        }
        
        /// <summary>
        /// Refused with a beep while an editor runs or when no document is shown; undo below
        /// follows the same rule.
        /// </summary>
        protected void OnRedoClicked(Object sender, EventArgs e)
        {
            if (this.IsEditable)
            {
                Document document = this.Document;
                if (this.editor == null && document != null)
                {
                    document.Redo();
                }
                else
                {
			        this.Beep();
		        }
            }
        }
        
        /// <summary>
        /// Resets the transform of a transformable graphic.
        /// </summary>
        protected void OnResetTransformClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
				    if (Graphic.TestTransformable(graphic))
				    {
					    graphic.ResetTransform();
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }

	    /// <summary>
	    /// Switches to temporary thumbnail painting only from Normal, so a mode chosen elsewhere is
	    /// left alone, and records the starting size.
	    /// </summary>
	    protected virtual void OnResizeBegin(Object sender, EventArgs e)
	    {
		    if (this.drawMode == DocumentView.DrawMode.Normal)
		    {
			    this.drawMode = DocumentView.DrawMode.OptimizedTemporary;
			    this.resize = this.ClientRectangle.Size;
		    }
	    }

	    /// <summary>
	    /// Returns to Normal, and repaints at full quality only if the size actually changed.
	    /// </summary>
	    protected virtual void OnResizeEnd(Object sender, EventArgs e)
	    {
		    if (this.drawMode == DocumentView.DrawMode.OptimizedTemporary)
		    {
			    this.drawMode = DocumentView.DrawMode.Normal;
			    
				if (!this.resize.Equals(this.ClientRectangle.Size))
					this.InvalidateFrame();
		    }
	    }

        /// <summary>
        /// Every resize recomputes the page rectangles, because fit mode depends on the visible
        /// size.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);

            this.CalculateLayout();
        }

        /// <summary>
        /// Adds 90 degrees to the rotation; the counter-clockwise command subtracts 90.
        /// </summary>
        protected void OnRotate90CWClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
				    if (Graphic.TestTransformable(graphic))
				    {
					    graphic.Rotation += 90;
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }

	    protected void OnRotate90CCWClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
				    if (Graphic.TestTransformable(graphic))
				    {
					    graphic.Rotation -= 90;
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }
        
        /// <summary>
        /// Raised by the Zoom setter after the layout has been recomputed.
        /// </summary>
        protected void OnSelectedZoomChanged(EventArgs e)
        {
            if (this.SelectedZoomChanged != null)
                this.SelectedZoomChanged(this, e);
        }

        /// <summary>
        /// A colour with alpha 0 is stored as Color.Empty, the transparent choice in the presets
        /// menu. The dialog starts from the field's Color.
        /// </summary>
        protected void OnSetCustomBackgroundClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    TextField field = ContextData.Convert(this.GetContextMenuData(sender)) as TextField;
				    if (Graphic.TestEditable(field))
				    {
					    using (ColorDialog dialog = new ColorDialog())
					    {
						    dialog.AllowFullOpen = true;
						    dialog.SolidColorOnly = true;
						    dialog.FullOpen = true;
						    dialog.Color = field.Color;
                            
						    if (dialog.ShowDialog() == DialogResult.OK)
						    {
							    Color color = dialog.Color;
			                    
							    field.Background = (color.A > 0 ? color : Color.Empty);
						    }
					    }
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }
		
		/// <summary>
		/// Opens the rotation dialog with preview inside an undo group; the OK result goes to
		/// Ungroup.
		/// </summary>
		protected void OnSetCustomRotationClicked(Object sender, EventArgs e)
		{
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
				    Document document = this.Document;

				    if (document != null && Graphic.TestEditable(graphic))
				    {
					    using (GraphicRotationEditorDialog dialog = new GraphicRotationEditorDialog(graphic))
					    {
						    dialog.AllowPreview = true;
						    document.UndoManager.Group(true);
						    document.UndoManager.Ungroup(dialog.ShowDialog() == DialogResult.OK);
					    }
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
		}
		
        /// <summary>
        /// The menu item's Tag holds the preset colour, with Color.Empty meaning transparent.
        /// </summary>
        protected void OnSetStandardBackgroundClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    TextField field = ContextData.Convert(this.GetContextMenuData(sender)) as TextField;
				    ToolStripMenuItem item = sender as ToolStripMenuItem;
				    
				    if (Graphic.TestEditable(field) && item != null && item.Tag is Color)
				    {
					    field.Background = (Color)item.Tag;
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }
		
        /// <summary>
        /// Keeps the horizontal alignment bits and replaces the vertical ones with the item's Tag,
        /// so MinX|MaxY with MidY chosen becomes MinX|MidY.
        /// </summary>
        protected void OnSetVerticalAlignClicked(Object sender, EventArgs e)
        {
		    if (this.IsEditable)
		    {
				if (this.editor == null)
				{
				    TextField field = ContextData.Convert(this.GetContextMenuData(sender)) as TextField;
				    ToolStripMenuItem item = sender as ToolStripMenuItem;
				    if (Graphic.TestEditable(field) && item != null && item.Tag is KnobStyle)
				    {
					    field.Alignment = (field.Alignment & KnobStyle.Xs) | (KnobStyle)item.Tag;
				    }
			    }
			    else
			    {
				    this.Beep();
			    }
		    }
        }

        /// <summary>
        /// A Tag of 0 selects fit; other tags are preset factors.
        /// </summary>
        protected void OnSetZoomClicked(Object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (item != null && item.Tag is Int32)
            {
                this.Zoom = (Int32)item.Tag;
            }
        }

        /// <summary>
        /// The item's Tag is the paginator index assigned when the page list was built.
        /// </summary>
        protected void OnSetSelectedPageIndexClicked(Object sender, EventArgs e)
        {
            ToolStripMenuItem item = sender as ToolStripMenuItem;
            if (this.paginator != null && item != null && item.Tag is Int32)
            {
                this.paginator.SelectedIndex = (Int32)item.Tag;
            }
        }

        /// <summary>
        /// Resets the transform, then sets bounds starting at (−10, −10) and 20 units wider and
        /// taller than the page: a 1000×700 page gives (−10, −10, 1020, 720). Both steps share one
        /// update bracket.
        /// </summary>
        protected void OnSizeToFitPageClicked(Object sender, EventArgs e)
        {
            if (this.IsEditable)
            {
	            if (this.editor == null)
	            {
		            Graphic graphic = ContextData.Convert(this.GetContextMenuData(sender)) as Graphic;
		            if (Graphic.TestTransformable(graphic))
		            {
						graphic.BeginUpdate();
						graphic.ResetTransform();
						Rectangle bounds = new Rectangle(-10, -10, graphic.Page.Bounds.Width + 20, graphic.Page.Bounds.Height + 20);
						graphic.Bounds = bounds;
						graphic.EndUpdate();
		            }
	            }
	            else
	            {
		            this.Beep();
	            }
            }
        }

		/// <summary>
		/// Repaints when the system colours change.
		/// </summary>
		protected override void OnSystemColorsChanged(EventArgs e)
        {
			base.OnSystemColorsChanged(e);
			this.InvalidateFrame();
		}

        protected void OnUndoClicked(Object sender, EventArgs e)
        {
            if (this.IsEditable)
            {
                Document document = this.Document;
                if (this.editor == null && document != null)
                {
                    document.Undo();
                }
                else
                {
			        this.Beep();
		        }
            }
        }

        protected void OnToggleSnapToGuidesClicked(Object sender, EventArgs e)
		{
		    this.SnapToGuides = !this.SnapToGuides;
		}
		
        /// <summary>
        /// Only a ScreenPaginator supports changing pages per index; it gets 2 in duplex mode and 1
        /// otherwise.
        /// </summary>
        protected void OnToggleDuplexModeButtonClicked(Object sender, EventArgs e)
	    {
            ScreenPaginator screenPaginator = this.paginator as ScreenPaginator;
			if (screenPaginator != null)
			{
				this.duplexMode = !this.duplexMode;
				screenPaginator.PagesPerIndex = (this.duplexMode ? 2 : 1);
			}
	    }

        protected void OnTogglePageNumbersVisibleClicked(Object sender, EventArgs e)
        {
            this.HasPageNumbers = !this.HasPageNumbers;
        }

        protected void OnTogglePrevNextButtonVisibleClicked(Object sender, EventArgs e)
        {
            this.HasNavigator = !this.HasNavigator;
        }

		protected void OnToggleGridVisibleClicked(Object sender, EventArgs e)
		{
			this.HasGrid = !this.HasGrid;
		}

        /// <summary>
        /// Walks ZoomFactors from the smallest upward and takes the first one more than 2000 above
        /// the actual zoom, or the largest when none is. At 10000, 10000 is not above 12000 but
        /// 12500 is, so 12500 is chosen.
        /// </summary>
        protected void OnZoomInClicked(Object sender, EventArgs e)
        {
            Int32 actual = this.ActualZoom;
            for (Int32 i = ZoomFactors.Length; i > 0; i--)
            {
                Int32 value = ZoomFactors[i - 1];

                if (value > actual + 2000 || i == 1)
                {
                    this.Zoom = value;
                    break;
                }
            }
        }

        /// <summary>
        /// Walks from the largest down and takes the first factor more than 2000 below the actual
        /// zoom, or the smallest when none is. At 10000, the first value under 8000 is 7500.
        /// </summary>
        protected void OnZoomOutClicked(Object sender, EventArgs e)
        {
            Int32 actual = this.ActualZoom;
            for (Int32 i = 0; i < ZoomFactors.Length; i++)
            {
                Int32 value = ZoomFactors[i];

                if (value < actual - 2000 || i + 1 == ZoomFactors.Length)
                {
                    this.Zoom = value;
                    break;
                }
            }
        }
    }
}
