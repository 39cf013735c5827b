using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using Fenrinix.Gui.Dialogs;
using Fenrinix.Win32;

namespace Fenrinix.Gui.Views {

	using Core.Utils;
	using static Core.Utils.Resource;

	/// <summary>
	/// A tree view for showing folders.
	/// </summary>
	public class FolderView : TreeView, ITrackerClient {

		private const int WM_ERASEBKGND = 0x0014;

		private FolderViewDataSource dataSource;
		private Font alternativeFont;

		/// <summary>
		/// Constructs a new TreeView.
		/// </summary>
		public FolderView() {
			alternativeFont = null;
			dataSource = null;

			CheckBoxes = false;
			ContextMenu = new ContextMenu();
			ContextMenu.Popup += new EventHandler(OnContextMenuPopup);
			HideSelection = false;

			SetStyle(System.Windows.Forms.ControlStyles.DoubleBuffer, true);

			// Passing null builds the bold alternative font without raising SystemColorsChanged.
			OnSystemColorsChanged(null);
		}

		/// <summary>
		/// This is the list's alternative font.
		/// </summary>
		public Font AlternativeFont {
			get {
				return alternativeFont;
			}
		}

		/// <summary>
		/// This is the list's data source.
		/// </summary>
		public FolderViewDataSource DataSource {
			get {
				return dataSource;
			}
			set {
				if(dataSource != value) {
					if(null != dataSource) {
						dataSource.Changed -= new FolderViewDataSourceEventHandler(OnDataSourceChanged);
					}
					dataSource = value;
					if(null != dataSource) {
						dataSource.Changed += new FolderViewDataSourceEventHandler(OnDataSourceChanged);
					}
					// All three flags force a full rebuild for the new source. A null source
					// leaves the tree empty, and the root is expanded only if one was built.
					OnDataSourceChanged(dataSource, new FolderViewDataSourceEventArgs(true, true, true));

					if(0 < Nodes.Count) {
						Nodes[0].Expand();
					}
				}
			}
		}

		/// <summary>
		/// Called when the user clicks the refresh menu item.
		/// </summary>
		public void OnRefreshNodeClicked(object sender, EventArgs e) {
			if(sender is MenuItem) {
				string location = ((MenuItem)sender).Tag as string;

				if(null != location) {
					OnResourceTrackerChanged(Tracker.Default, new string[] { location });
				}
			}
		}

		/// <summary>
		/// Called on changes to the trackers.		
		/// </summary>
		public void OnResourceTrackerChanged(Tracker fileWatcher, string[] locations) {

			// A data source is required. The selection is read before the rebuild and restored
			// after it, and Changed stays detached in between.
			string select = this.dataSource.Location;
			this.dataSource.Changed -= new FolderViewDataSourceEventHandler(OnDataSourceChanged);

			BeginUpdate();
			Cursor.Current = Cursors.WaitCursor;

			try {
				foreach(string location in locations) {
					FolderViewNode node = this.FindNode(location);

					if(Log.IsDebugEnabled()) {
						Log.Debug("'{0}' changed", location);
					}

					if(null != node) {
						FolderViewNode parent = (FolderViewNode)node.Parent;
						object state = (parent != null ? parent.State : node.State);

						// A change below a first-level folder reloads only its parent. The old
						// children's trackers are removed first, then the children are requested
						// again, the saved state is restored and the new children are watched.
						if(null != parent && (!object.ReferenceEquals(parent, (FolderViewNode)Nodes[0]))) {
							this.ClearNodes(parent, fileWatcher, true);
							try {
								this.dataSource.RequestSubDirs(this, parent);
							}
							catch(Exception e) { Log.Debug(e); }
							parent.State = state;
							this.AddNodes(parent, fileWatcher);
						}
						else {
							// A change at the root or one of its direct children rebuilds the
							// whole tree. Only the root location is watched again, and expanding
							// the root registers its children through OnAfterExpand.
							fileWatcher.Remove(this); // remove the root tracker(s)
							Nodes.Clear();
							this.dataSource.Synchronize(this);
							fileWatcher.Add(this, ((FolderViewNode)Nodes[0]).Location); // re-add the root tracker(s)
							Nodes[0].Expand();
							((FolderViewNode)Nodes[0]).State = state;
						}
					}
				}
			}
			catch(Exception e) { Log.Fatal(e); }

			// An error skips the remaining locations, but redraw, the handler and the selection
			// are still restored.
			EndUpdate();

			this.dataSource.Changed += new FolderViewDataSourceEventHandler(OnDataSourceChanged);

			if(null != select) {
				Select(select);
			}

			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Releases any resources held by the list.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing) {
				// This removes every tracker of this view. The data source is only detached, not
				// disposed.
				Tracker.Default.Remove(this);
				
				if(null != dataSource) {
					dataSource.Changed -= new FolderViewDataSourceEventHandler(OnDataSourceChanged);
					dataSource = null;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Processes Windows messages.
		/// </summary>
		protected override void WndProc(ref Message msg) {
			// Rewriting the message to 0 (WM_NULL) makes base.WndProc skip the background erase.
			// Together with DoubleBuffer, the tree paints without a clearing pass.
			if(WM_ERASEBKGND == msg.Msg) { // disable visual clear
				msg.Msg = 0;
			}
			base.WndProc(ref msg);
		}

		/// <summary>
		/// This method sets the virtual tracker if the node is collapsed.
		/// </summary>
		protected override void OnAfterCollapse(TreeViewEventArgs e) {
			base.OnAfterCollapse(e);
			if(null != e.Node) {
				// Children are kept but no longer watched. Expanding again re-registers them
				// without reloading.
				this.ClearNodes((FolderViewNode)e.Node, Tracker.Default, false);
			}
		}

		/// <summary>
		/// This method sets the virtual trackers if the node is expanded.
		/// </summary>
		protected override void OnAfterExpand(TreeViewEventArgs e) {
			base.OnAfterExpand(e);
			if(null != e.Node) {
				this.AddNodes((FolderViewNode)e.Node, Tracker.Default);
			}
		}

		/// <summary>
		/// This method sets the data source's location when a new node is selected.
		/// </summary>
		protected override void OnAfterSelect(TreeViewEventArgs e) {
			base.OnAfterSelect(e);
			if(null != dataSource) {
				FolderViewNode node = e.Node as FolderViewNode;

				// Changed is detached so that the view's own selection does not come back as a
				// Select call through OnDataSourceChanged. Other subscribers are still notified.
				dataSource.Changed -= new FolderViewDataSourceEventHandler(OnDataSourceChanged);
				dataSource.Location = null != node ? node.Location : null;
				dataSource.Changed += new FolderViewDataSourceEventHandler(OnDataSourceChanged);
			}
		}

		/// <summary>
		/// This method is called before a node is expanded.
		/// </summary>
		protected override void OnBeforeExpand(TreeViewCancelEventArgs e) {
			FolderViewNode folder = e.Node as FolderViewNode;
			Cursor.Current = Cursors.WaitCursor;
			// Children load before BeforeExpand subscribers run. A load failure sets e.Cancel, and
			// the node stays collapsed.
			this.GetSubDirs(folder, e);
			Cursor.Current = Cursors.Default;
			base.OnBeforeExpand(e);
		}

		/// <summary>
		/// This method is called when the context menu pops up.
		/// </summary>
		protected void OnContextMenuPopup(object sender, EventArgs e) {
			this.OnContextMenuPopup(e);
		}

		/// <summary>
		/// This method is called when the context menu comes up.
		/// </summary>
		protected void OnContextMenuPopup(EventArgs e) {
			if(null != this.dataSource) {
				// The menu is rebuilt on every popup for the node under the cursor, which may
				// differ from the selected node. Empty space gives an empty menu.
				FolderViewNode node = this.GetNodeAt(PointToClient(Cursor.Position)) as FolderViewNode;

				ContextMenu.MenuItems.Clear();

				if(null != node) {
					this.dataSource.QueryContextMenuItems(this, node);
				}
			}
		}

		/// <summary>
		/// This method is called when the data source changes its state.
		/// </summary>
		protected void OnDataSourceChanged(FolderViewDataSource dataSource, FolderViewDataSourceEventArgs e) {
			if(e.FilterChanged || e.RootFolderChanged) {
				try {
					this.BeginUpdate();
					// Trackers are dropped before their nodes. After the rebuild only the root
					// location is watched until nodes are expanded.
					Tracker.Default.Remove(this);
					Nodes.Clear();
					Cursor.Current = Cursors.WaitCursor;
					ImageList = null;

					if(null != dataSource) {
						dataSource.Synchronize(this);
						Tracker.Default.Add(this, ((FolderViewNode)Nodes[0]).Location);
					}
				}
				catch(Exception x) { Core.Utils.Log.Fatal(x); }
				finally {
					this.EndUpdate();
				}

				Cursor.Current = Cursors.Default;
			}
			if(e.FilterChanged || e.RootFolderChanged || e.LocationChanged) {
				if(null != dataSource) {
					this.Select(this.dataSource.Location);
				}
			}
		}

		/// <summary>
		/// This method is called when the list is double clicked.
		/// </summary>
		protected override void OnDoubleClick(EventArgs e) {
			if(null != SelectedNode) {
				FolderViewNode node = SelectedNode as FolderViewNode;

				if(null != node) {
					// A leaf whose location has at most 3 characters, such as "C:\", is a drive
					// root and is marked as a placeholder again. Double clicks on any other node
					// never raise DoubleClick.
					if(0 == node.Nodes.Count && node.Location.Length <= 3) {
						node.IsPlaceholder = true;
						base.OnDoubleClick(e);
					}
				}
			}
		}

		/// <summary>
		/// This method is called when the system colors are changed.
		/// </summary>
		protected override void OnSystemColorsChanged(EventArgs e) {
			if(null != e) {
				base.OnSystemColorsChanged(e);
			}
			alternativeFont = new Font(this.Font, FontStyle.Bold);
		}

		private void ClearNodes(FolderViewNode pnode, Tracker fileWatcher, bool delete) {
			foreach(TreeNode node in pnode.Nodes) {
				FolderViewNode cnode = node as FolderViewNode;
				if(null != cnode) {
					fileWatcher.Remove(this, cnode.Location);
					// AddNodes registered trackers only for expanded children, so only those are
					// walked. Trackers are removed before the nodes are cleared.
					if(cnode.IsExpanded) {
						this.ClearNodes(cnode, fileWatcher, delete);
					}
				}
			}
			if(delete) {
				pnode.Nodes.Clear();
			}
		}

		private void AddNodes(FolderViewNode pnode, Tracker fileWatcher) {
			foreach(TreeNode node in pnode.Nodes) {
				FolderViewNode cnode = node as FolderViewNode;
				if(null != cnode) {
					fileWatcher.Add(this, cnode.Location);
					if(cnode.IsExpanded) {
						this.AddNodes(cnode, fileWatcher);
					}
				}
			}
		}

		private FolderViewNode FindNode(string location) {
			if(!string.IsNullOrEmpty(location)) {
				TreeNodeCollection nodes = Nodes[0].Nodes;
				ArrayList hierarchy = new ArrayList();
				string query = location;

				// This builds the ancestor chain, deepest first. "C:\A\B" gives "C:\A\B", "C:\A",
				// "C:\". GetDirectoryName returns null for a root, which ends the loop.
				do {
					hierarchy.Add(query);
					query = Path.GetDirectoryName(query);
				}
				while(!string.IsNullOrEmpty(query));

				// Matching starts below the desktop node at the outermost ancestor and ignores
				// case. A level without a match keeps searching the same collection, so unmatched
				// ancestors are skipped. A matched but collapsed ancestor yields null.
				for(int hindex = hierarchy.Count - 1; hindex >= 0; --hindex) {
					foreach(FolderViewNode node in nodes) {
						if(String.Compare(node.Location, (string)hierarchy[hindex], true) == 0) {
							nodes = node.Nodes;
							if(hindex == 0) {
								return node;
							}
							else if(!node.IsExpanded) {
								return null;
							}
						}
					}
				}

				return null;
			}
			else {
				return Nodes[0] as FolderViewNode;
			}
		}

		private void Select(string location) {
			if(null != this.dataSource) {
				Cursor.Current = Cursors.WaitCursor;
				try {
					this.BeginUpdate();
					foreach(FolderViewNode node in Nodes) {
						if(node.Select(location, this)) {
							break;
						}
					}
				}
				catch(Exception e) { Core.Utils.Log.Fatal(e); }
				finally {
					this.EndUpdate();
				}
				Cursor.Current = Cursors.Default;
			}
		}

		private void GetSubDirs(FolderViewNode parent, TreeViewCancelEventArgs e) {
			if(null != parent.Location) {
				try {
					this.BeginUpdate();
					parent.IsPlaceholder = false;
					// Children that are already loaded are not requested again, so re-expanding
					// does not duplicate them.
					if(parent.Nodes.Count == 0) {
						this.dataSource.RequestSubDirs(this, parent);
					}
				}
				catch(Exception x) {
					// Cancelling keeps the node collapsed after a load error, such as a denied
					// path or a failed permission demand.
					e.Cancel = true;
					Core.Utils.Log.Info(x);
					AlertDialog.Show(Localized.String["FileSystemErrorDialog.Message"], Localized.String["FileSystemErrorDialog.Title"]);
				}
				finally {
					this.EndUpdate();
				}
			}
		}
	}

	/// <summary>
	/// This class provides the data for a folder view.
	/// </summary>
	public class FolderViewDataSource : IDisposable {

		/// <summary>
		/// These are the available disk drive types.
		/// </summary>
		public enum DiskDrives {
			/// <summary>
			/// These values match the Win32_LogicalDisk DriveType codes used in the WMI query.
			/// </summary>
			NoRootDirectory = 1,
			RemovableDisk = 2,
			LocalDisk = 3,
			NetworkDrive = 4,
			CompactDisc = 5,
			RAMDisk = 6
		};

		/// <summary>
		/// These are the available filters.
		/// </summary>
		[Flags]
		public enum Filters {
			/// <summary>
			/// Each single flag must have a DiskDrives member of the same name, because
			/// GetWMIQueryStatement maps by name. All is the sum of the six flags, 63, and has no
			/// such member.
			/// </summary>
			NoRootDirectory = 1,
			RemovableDisk = 2,
			LocalDisk = 4,
			NetworkDrive = 8,
			CompactDisc = 16,
			RAMDisk = 32,
			All = 63
		};

		private Filters filter;
		private string location;
		private Environment.SpecialFolder rootFolder;
		private SystemImageList systemImageList;

		/// <summary>
		/// This event is raised when the data source is changed.
		/// </summary>
		public event FolderViewDataSourceEventHandler Changed;

		/// <summary>
		/// Constructs a new data source.
		/// </summary>
		public FolderViewDataSource() : this(null) {
		}

		/// <summary>
		/// Constructs a new data source.
		/// </summary>
		public FolderViewDataSource(string location) {
			filter = Filters.All;
			this.location = location;
			rootFolder = Environment.SpecialFolder.Desktop;
			systemImageList = null;

			if(null == this.location) {
				this.location = Environment.GetFolderPath(rootFolder);
			}
		}

		/// <summary>
		/// Disposes the folder data source.
		/// </summary>
		public void Dispose() {
			this.Dispose(true);
		}

		/// <summary>
		/// This method adds the context menu items for the given node.
		/// </summary>
		public void QueryContextMenuItems(FolderView view, FolderViewNode node) {
			view.ContextMenu.MenuItems.Add(Localized.String["Refresh.Action"], new EventHandler(view.OnRefreshNodeClicked)).Tag = node.Location;
		}

		/// <summary>
		/// This method request sub directory information for the given node.
		/// </summary>
		public void RequestSubDirs(FolderView view, FolderViewNode parent) {
			// The computer node is recognised by the same MyComputer path that Synchronize gave
			// it. Its children are the drives the filter admits.
			if(String.Equals(Environment.GetFolderPath(Environment.SpecialFolder.MyComputer), parent.Location)) { // find logical disk drives
				foreach(Fenrinix.Win32.ROOT.CIMV2.Win32.Logicaldisk instance in Win32.ROOT.CIMV2.Win32.Logicaldisk.GetInstances(null, this.GetWMIQueryStatement(view))) {
					string description = instance.Description;
					// The trailing backslash makes the location a root path such as "C:\".
					// Description "Local Disk" with name "C:" gives "Local Disk (C:\)", and an
					// empty description shows just "C:\".
					string name = instance.Name + @"\";
					FolderViewNode node = this.CreateNode(view, description + (description.Length > 0 ? " (" + name + ")" : name), name, true, false);
					this.SetIcon(view, node);
					parent.Nodes.Add(node);
				}
			}
			else if(!string.IsNullOrEmpty(parent.Location)) { // find all subfolders
				DirectoryInfo dir = new DirectoryInfo(parent.Location);
				// This throws when path discovery is not granted, and GetSubDirs turns that into a
				// cancelled expansion.
				new System.Security.Permissions.FileIOPermission(System.Security.Permissions.FileIOPermissionAccess.PathDiscovery, dir.FullName).Demand();

				foreach(DirectoryInfo dirInfo in dir.GetDirectories()) {
					if((dirInfo.Attributes & FileAttributes.System) == 0 && (dirInfo.Attributes & FileAttributes.Hidden) == 0) {
						FolderViewNode node = this.CreateNode(view, dirInfo.Name, dirInfo.FullName, false, false);
						this.SetIcon(view, node);
						parent.Nodes.Add(node);
						// The probe counts every subfolder, hidden and system ones included. If
						// the probe fails, the node gets no placeholder.
						try {
							if(dirInfo.GetDirectories().GetLength(0) > 0) {
								node.IsPlaceholder = true;
							}
						}
						catch { // access permission probably denied						
						}
					}
				}
			}
		}

		/// <summary>
		/// Synchronizes the folders whenever the properties changed.
		/// </summary>
		public void Synchronize(FolderView view) {
			FolderViewNode desktop = this.CreateNode(view, null, Environment.GetFolderPath(Environment.SpecialFolder.Desktop), false, true);
			FolderViewNode personal = this.CreateNode(view, null, Environment.GetFolderPath(Environment.SpecialFolder.Personal), true, false);
			FolderViewNode computer = this.CreateNode(view, Localized.String["MyComputer.Info"], Environment.GetFolderPath(Environment.SpecialFolder.MyComputer), true, true);

			this.SetIcon(view, desktop);
			this.SetIcon(view, computer);
			this.SetIcon(view, personal);

			// The desktop must be the first root node, because FindNode and the tracker refresh
			// read Nodes[0] as the desktop.
			view.Nodes.Add(desktop);
			view.Nodes[0].Nodes.Add(personal);
			view.Nodes[0].Nodes.Add(computer);

			// Desktop subfolders are loaded at once and follow the Documents and computer nodes.
			this.RequestSubDirs(view, desktop);
		}

		/// <summary>
		/// This method performs the disposing actions.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if(disposing) {
				if(null != systemImageList) {
					systemImageList.Dispose();
					systemImageList = null;
				}
			}
		}

		/// <summary>
		/// This method performs the work of the changed event.
		/// </summary>
		/// <param name="e">Event data.</param>
		protected virtual void OnChanged(FolderViewDataSourceEventArgs e) {
			if(null != Changed) {
				Changed(this, e);
			}
		}

		/// <summary>
		/// This is the data source's filter bitmap which decides which root elements (disc drives) to display.
		/// </summary>
		public FolderViewDataSource.Filters Filter {
			get {
				return filter;
			}
			set {
				if(filter != value) {
					filter = value;
					OnChanged(new FolderViewDataSourceEventArgs(true, false, false));
				}
			}
		}

		/// <summary>
		/// Gets or sets the location searched by the data source.
		/// </summary>
		public string Location {
			get {
				return location;
			}
			set {
				// The comparison is case-sensitive, so a change in case alone raises Changed.
				if(false == String.Equals(location, value)) {
					location = value;
					OnChanged(new FolderViewDataSourceEventArgs(false, true, false));
				}
			}
		}

		/// <summary>
		/// This is the data source's root folder.
		/// </summary>
		public Environment.SpecialFolder RootFolder {
			get {
				return rootFolder;
			}
			set {
				if(rootFolder != value) {
					rootFolder = value;
					OnChanged(new FolderViewDataSourceEventArgs(false, false, true));
				}
			}
		}

		/// <summary>
		/// This formats the node's text. Can be used to extend the text.
		/// </summary>
		protected virtual string FormatNodeText(string text, string location, bool isSpecial) {
			return text;
		}

		private FolderViewNode CreateNode(FolderView view, string text, string location, bool isPlaceholder, bool isSpecial) {
			// A null text takes the last segment of the location.
			string nodeLabel = (null == text && null != location) ? Path.GetFileName(location) : text;
			string nodeText = this.FormatNodeText(nodeLabel, location, isPlaceholder);
			FolderViewNode node = new FolderViewNode(nodeText, location, isPlaceholder, isSpecial);

			// Text altered by FormatNodeText is drawn in the bold alternative font.
			if(nodeLabel != nodeText) {
				node.NodeFont = view.AlternativeFont;
			}

			return node;
		}

		private void SetIcon(FolderView view, FolderViewNode node) {
			try {
				if(null == systemImageList) {
					systemImageList = new SystemImageList(SystemImageListSize.SmallIcons);
				}
				// view.Tag marks that the image list is attached. A view whose Tag is already set
				// never gets the list attached here.
				if(null == view.Tag) {
					view.Tag = new Object(); // First time sign of live                 
					SystemImageListHelper.SetTreeViewImageList(view, this.systemImageList, false);
				}

				node.ImageIndex = systemImageList.IconIndex(node.Location, true);
				node.SelectedImageIndex = node.ImageIndex;
			}
			catch(Exception) {
				node.ImageIndex = -1;
				node.SelectedImageIndex = -1;
			}
		}

		private string GetWMIQueryStatement(FolderView view) {
			string statement = string.Empty;

			if((filter & Filters.All) != 0) {

				Array values = Enum.GetValues(typeof(Filters));
				foreach(Filters value in values) {
					// Enum.GetValues yields ascending values. The filter LocalDisk | NetworkDrive
					// gives "drivetype = 3 OR drivetype = 4", and a filter of 0 gives an empty
					// statement.
					if((filter & value) == value && Core.Utils.Converter.IsBase2((int)value)) {					
						if((statement.Length > 0)) {
							statement += " OR ";
						}

						statement += "drivetype = " + Enum.Format(typeof(DiskDrives), Enum.Parse(typeof(DiskDrives), value.ToString(), true), "d");
					}
				}
			}

			return statement;
		}
	}



	/// <summary>
	/// This class provides information for the changed event of a folder view data source.
	/// </summary>
	public class FolderViewDataSourceEventArgs {
		public bool FilterChanged;
		public bool LocationChanged;
		public bool RootFolderChanged;

		/// <summary>
		/// Constructs a new instance.
		/// </summary>
		public FolderViewDataSourceEventArgs(bool filter, bool location, bool rootFolder) {
			FilterChanged = filter;
			LocationChanged = location;
			RootFolderChanged = rootFolder;
		}
	}
}
