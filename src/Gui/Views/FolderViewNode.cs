/*
 * Tree node for a folder view that carries a location string, can hold a single marker child as a
 * placeholder, and supports selecting by path and saving or restoring its expanded subtree. Select
 * walks down from a node, expanding each node whose location is a separator-bounded prefix of the
 * target, or that is flagged special, and recursing into its children until one matches exactly.
 * State reads the expanded subtree as nested dictionaries keyed by child location, and assigning
 * that value expands the matching children and recurses into them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Fenrinix.Gui.Views
{
	public class FolderViewNode : TreeNode
	{
		private const string PLACEHOLDER = "@@Placeholder@@";

		private bool isSpecial;
		private string location;

		public FolderViewNode()
		{
			this.isSpecial = false;
			this.location = null;
		}

		public FolderViewNode(string text, string location, bool isPlaceholder, bool isSpecial)
			: base(text)
		{
			this.isSpecial = isSpecial;
			this.location = location;

			if(isPlaceholder)
			{
				this.IsPlaceholder = true;
			}
		}

		public FolderViewNode(string text, bool isSpecial, int imageIndex, int selectedImageIndex)
			: base(text, imageIndex, selectedImageIndex)
		{
			this.isSpecial = isSpecial;
			this.location = null;
		}

		public bool IsPlaceholder
		{
			get
			{
				// A node counts as a placeholder only when its sole child carries the marker text;
				// any second child makes this false.
				return((this.Nodes.Count == 1) && string.Equals(this.Nodes[0].Text, PLACEHOLDER));
			}
			set
			{
				if(this.IsPlaceholder != value)
				{
					if(value)
					{
						this.Nodes.Add(new FolderViewNode(FolderViewNode.PLACEHOLDER, null, false, false));
					}
					else
					{
						// The getter just returned true, so the first child is the marker.
						this.Nodes[0].Remove();
					}
				}
			}
		}

		public bool IsSpecial
		{
			get
			{
				return(this.isSpecial);
			}
		}

		public string Location
		{
			get
			{
				return(this.location);
			}
			set
			{
				this.location = value;
			}
		}

		public object State
		{
			get
			{
				// Collapsed nodes yield null, and assigning null to the setter does nothing.
				if(this.IsExpanded)
				{
					Dictionary<string, object> result = new Dictionary<string, object>();

					this.ReadState(result);

					return(result);
				}

				return(null);
			}
			set
			{
				if(value != null)
				{
					Dictionary<string, object> stateTable = (Dictionary<string, object>)value;

					foreach(TreeNode n1 in this.Nodes)
					{
						FolderViewNode childNode = n1 as FolderViewNode;

						if((childNode != null) && (childNode.Location != null))
						{
							object childValue;

							if(stateTable.TryGetValue(childNode.Location, out childValue))
							{
								// Only children whose location is a key are expanded; the rest
								// keep their current expansion.
								childNode.Expand();
								childNode.State = childValue;
							}
						}
					}
				}
			}
		}

		public bool Select(string location, FolderView view)
		{
			FolderViewNode node = this.Select(location);

			if(node != null)
			{
				node.EnsureVisible();
				view.SelectedNode = node;

				return(true);
			}

			return(false);
		}

		public bool IsChildOf(TreeNode parent)
		{
			for(TreeNode node = this.Parent; node != null; node = node.Parent)
			{
				if(node == parent)
				{
					return(true);
				}
			}

			return(false);
		}

		/// <summary>
		/// Starts at the argument itself, so a node counts as its own parent here, unlike
		/// IsChildOf, which starts at this node's parent.
		/// </summary>
		public bool IsParentOf(TreeNode parent)
		{
			for(TreeNode node = parent; node != null; node = node.Parent)
			{
				if(node == this)
				{
					return(true);
				}
			}

			return(false);
		}

		private FolderViewNode Select(string location)
		{
			bool matchesRoot = false;

			if(string.Equals(this.location, location))
			{
				return(this);
			}

			// If nothing below matches, a prefix-matching node returns itself as the nearest
			// ancestor, while a special node that is not a prefix returns null.
			if((matchesRoot = this.MatchesLocationPrefix(location)) || this.IsSpecial)
			{
				FolderViewNode result = null;

				this.Expand();

				// Every child must be a FolderViewNode, since the foreach casts each one.
				foreach(FolderViewNode child in this.Nodes)
				{
					if((result = child.Select(location)) != null)
					{
						break;
					}
				}

				return((result != null) ? result : (matchesRoot) ? this : null);
			}

			return(null);
		}

		private bool MatchesLocationPrefix(string location)
		{
			if((this.location == null) || !location.StartsWith(this.location))
			{
				return(false);
			}

			// An empty location is a prefix of every path.
			if((this.location.Length == 0) || (location.Length <= this.location.Length))
			{
				return(true);
			}

			// For example, node C:\Data matches C:\Data\Sub because the next character is a
			// separator, but not C:\Database, where the next character is 'b'.
			char last = this.location[this.location.Length - 1];
			char next = location[this.location.Length];

			return((last == Path.DirectorySeparatorChar) || (last == Path.AltDirectorySeparatorChar) ||
				(next == Path.DirectorySeparatorChar) || (next == Path.AltDirectorySeparatorChar));
		}

		private void ReadState(Dictionary<string, object> state)
		{
			foreach(TreeNode childNode in this.Nodes)
			{
				FolderViewNode childTypedNode = childNode as FolderViewNode;

				if((childTypedNode != null) && childTypedNode.IsExpanded && (childTypedNode.Location != null))
				{
					Dictionary<string, object> childState = new Dictionary<string, object>();

					// A duplicate child location overwrites the earlier entry.
					state[childTypedNode.Location] = childState;
					childTypedNode.ReadState(childState);
				}
			}
		}
	}
}
