/*
 * Carries one reorder move as immutable values: the row and section an item comes from and the row
 * and section it goes to.
 */
namespace VesselViewMobile.UI.Controls.Common
{
    public class ReorderCommandParam
    {
        /// <summary>
        /// Values are stored as given, with no range or sign check.
        /// </summary>
        public ReorderCommandParam(int sourceRow, int sourceSection, int destinationRow, int destinationSection)
        {
            this.SourceRow = sourceRow;
            this.SourceSection = sourceSection;
            this.DestinationRow = destinationRow;
            this.DestinationSection = destinationSection;
        }

        public int SourceRow { get; }

        public int SourceSection { get; }

        public int DestinationRow { get; }

        public int DestinationSection { get; }
    }
}
