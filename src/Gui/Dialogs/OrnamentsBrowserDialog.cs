/*
 * Specializes the resource browser for ornaments. The base class is given the remote ornaments
 * location, downloads go to the user's ornaments folder, and the list offers only image files not
 * yet installed. The data view shows an Ornaments collection built on the shared cache, and the
 * filter combo box drives that collection's Filter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Fenrinix.Core;
using Fenrinix.Gui.Views;
using Fenrinix.Gui.Views.Specialized;
using Fenrinix.Core.Utils;

namespace Fenrinix.Gui.Dialogs
{
    public class OrnamentsBrowserDialog : ResourcesBrowserDialog
    {
        public OrnamentsBrowserDialog()
            : base(Preferences.Locations.RemoteOrnaments)
        {
            Text = Localized.String["OrnamentsBrowserDialog.Title"];
        }

        public override string Destination
        {
            get { return Preferences.Locations.UserOrnaments; }
        }
        /// <summary>
        /// Returns the Location of every ornament in the current data view, in view order.
        /// </summary>
        public override string[] Locations
        {
            get
            {
                Ornaments o = ((OrnamentDataView)dataView).Ornaments;
                String[] l = new String[o.Count];
                for (int i = 0; i < o.Count; i++) { l[i] = o[i].Location; }
                return l;
            }
        }

        /// <summary>
        /// Builds the candidate files. Thumbnails and anything not ending in .png, .bmp or .gif
        /// (case-sensitive) are dropped, and '/' is turned into the platform separator. Files
        /// Similar to an ornament already installed are left out.
        /// </summary>
        protected override List<String> Files
        {
            get
            {
                PhotoList currentOrnaments = Preferences.Current.Ornaments.Photos;
                List<String> u = new List<String>();
                String l;
                foreach (String p in GetFiles())
                {
                    if (!p.Contains("thumbnail."))
                    {
                        if (p.EndsWith(".png") || p.EndsWith(".bmp") || p.EndsWith(".gif"))
                        {
                            l = p.Replace('/', System.IO.Path.DirectorySeparatorChar);
                            if (!currentOrnaments.Similar(l)) { u.Add(l); }
                        }
                    }
                }
                return u;
            }
        }

        protected override void Synchronize()
        {
            Preferences.Current.Ornaments.Refresh();
        }
        protected override void UpToDate()
        {
            AlertDialog.Show(Localized.String["OrnamentsUpToDateDialog.Message"], Localized.String["OrnamentsUpToDateDialog.Title"], MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        /// <summary>
        /// Adds the candidate Files to the cache before building the ornament collection over it.
        /// Combo item i stands for Filters[i + 1], so the first item is selected and the collection
        /// starts on filters[1]. The filter setup is skipped when there are fewer than two filters.
        /// </summary>
        protected override ToolDataView CreateDataView()
        {
            OrnamentDataView v = new OrnamentDataView(null);
            Ornaments z = new Ornaments(cache);
            cache.Add(Files);

            String[] filters = z.Filters;
            if (!ReferenceEquals(filters, null) && filters.Length > 1)
            {
                z.Filter = filters[1];

                filterBox.Items.Clear();
                foreach (String f in filters)
                {
                    if (!ReferenceEquals(f, null))
                    {
                        // A filter's label is looked up under its name plus ".Filter". When the
                        // lookup returns the key unchanged, the raw filter name is shown.
                        String f1 = f + ".Filter";
                        String f2 = Localized.String[f1];
                        filterBox.Items.Add(String.Equals(f1, f2) ? f : f2);
                    }
                }
                filterBox.SelectedIndex = 0;
            }

            v.AllowDoubleClick = true;
            v.HasHorizontalScroller = false;
            v.HasVerticalScroller = true;
            v.LayoutMode = DataView.LayoutModes.Vertical;
            v.Ornaments = z;
            v.Validator = validator;

            return v;
        }
        /// <summary>
        /// Keeps the Filters[i + 1] mapping from CreateDataView, then reloads the view. A bad index
        /// or view type is only logged.
        /// </summary>
        protected override void OnFilterComboBoxSelectedValueChanged(object sender, EventArgs e)
        {
            try
            {
                Ornaments o = ((OrnamentDataView)dataView).Ornaments;
                o.Filter = o.Filters[filterBox.SelectedIndex + 1];
                dataView.RefreshDataSource();
            }
            catch (Exception x) { Log.Error(x); }
        }
    }
}
