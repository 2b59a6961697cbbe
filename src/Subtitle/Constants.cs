using System.Drawing;

namespace Subtitle
{
    /// <summary>
    /// Column widths and colours of an annotation editor row, laid out for rows 600 wide.
    /// </summary>
    public class Constants
    {
        /// <summary>
        /// Width of the image icon column.
        /// </summary>
        public int COLWIDTH_ICON = 30;

        /// <summary>
        /// Width of the play check mark column.
        /// </summary>
        public int COLWIDTH_PLAY = 30;

        /// <summary>
        /// Width of the start time column, wide enough for "000:00:00.000".
        /// </summary>
        public int COLWIDTH_START = 90;

        /// <summary>
        /// Width of the end time column, which also leaves room before the play check mark.
        /// </summary>
        public int COLWIDTH_DURATION = 95;

        /// <summary>
        /// Back colour of the highlighted row.
        /// </summary>
        public Color COLOR_ANNO_HILIGHT = Color.LightSteelBlue;
    }
}
