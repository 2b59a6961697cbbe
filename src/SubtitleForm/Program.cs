using System;
using System.Windows.Forms;

namespace SubtitleForm
{
    /// <summary>
    /// The program's start.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Opens the editor window with the player stand-in.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new EditorView(new Subtitle.ConsolePlayer()));
        }
    }
}
