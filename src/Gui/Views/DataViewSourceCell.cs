namespace Fenrinix.Gui.Views
{
    /// <summary>
    /// Cell architecture used to convert business objects into visual cell representations.
    /// </summary>
    /// <remarks>This architecture is used by <code>DataViewColumn</code> objects which render
    /// <code>DataView</code> cells.</remarks>
    public abstract class DataViewSourceCell
    {
        #region Public Constructors

        /// <summary>
        /// Constructs an unbound <code>DataViewSourceCell</code> instance.
        /// </summary>
        public DataViewSourceCell()
        {
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets and sets the managed business object.
        /// </summary>
        public abstract object Item
        {
            get;
            set;
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the text value representing the managed business object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            // Item is read once so that the null check and the ToString call use the same value.
            object item = Item;

            if (item == null)
            {
                // An unbound cell gives an empty string rather than null, so callers that render
                // the text need no null check.
                return "";
            }

            return item.ToString();
        }
        #endregion
    }
}
