/*
 * Derives from Generator but builds nothing: PageIndex and PageCount both report zero, and both
 * the page factory and the document factory return null.
 */
using Fenrinix.Core.Utils;

namespace Fenrinix.Core.Generators
{
    public class PhotoCalendarGenerator : Generator
    {
        public PhotoCalendarGenerator()
        {
        }

        #region implemented abstract members of Fenrinix.Core.Generators.Generator

        public override int PageIndex {
            get {
                return 0;
            }
        }

        public override int PageCount {
            get {
                return 0;
            }
        }

        public override Page CreateXPage (Layouts layouts, PageStyle style)
        {
            return null;
        }

        /// <summary>
        /// Returns null rather than an empty Document, so a caller has to check the result before
        /// using it.
        /// </summary>
        public override Document CreateDocument (Layouts layouts)
        {
            return null;
        }


        #endregion


    }
}
