using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace SubtitleForm
{
    /// <summary>
    /// The main window: one editor row per annotation, one under another in a scrolling panel, in
    /// index order. It carries out what the user does in a row, and drives the player.
    /// </summary>
    internal class EditorView : Form
    {
        #region Fields

        /// <summary>
        /// Size of each editor row.
        /// </summary>
        private static readonly Size m_RowSize = new Size(600, 30);

        /// <summary>
        /// The player the annotations are played in.
        /// </summary>
        private Subtitle.PlayerInterface m_Player;

        /// <summary>
        /// The scrolling panel that holds the rows.
        /// </summary>
        private Panel m_RowsPanel = new Panel();

        /// <summary>
        /// The annotations in index order.
        /// </summary>
        private List<MediaFileEntry> m_Entries = new List<MediaFileEntry>();

        #endregion Fields

        #region Constructor

        /// <summary>
        /// Opens the window with one empty row.
        /// </summary>
        public EditorView(Subtitle.PlayerInterface a_Player)
        {
            this.m_Player = a_Player;
            this.ClientSize = new Size(m_RowSize.Width + SystemInformation.VerticalScrollBarWidth, 10 * m_RowSize.Height);
            this.m_RowsPanel.Dock = DockStyle.Fill;
            this.m_RowsPanel.AutoScroll = true;
            this.Controls.Add(this.m_RowsPanel);
            this.AddRow(0, string.Empty);
        }

        #endregion Constructor

        #region Methods

        /// <summary>
        /// Turns a time box's text "hhh:mm:ss.mmm" into milliseconds; unfilled positions read as
        /// spaces and count as zeros. The separators are those of the box's culture.
        /// </summary>
        public static long TimeStringToLong(string a_Time)
        {
            string[] l_Parts = Regex.Split(a_Time.Replace(' ', '0'), @"\D");
            return (((long)Val(l_Parts[0]) * 60 + (long)Val(l_Parts[1])) * 60 + (long)Val(l_Parts[2])) * 1000 + (long)Val(l_Parts[3]);
        }

        /// <summary>
        /// The number at the start of a text, as Visual Basic's Val reads it.
        /// </summary>
        public static double Val(string a_Text)
        {
            return Microsoft.VisualBasic.Conversion.Val(a_Text);
        }

        /// <summary>
        /// Creates a row for a new annotation at a_Index, with all its listeners, and lays out the rows.
        /// </summary>
        public MediaFileEntry AddRow(int a_Index, string a_Text)
        {
            MediaFileEntry l_Entry = new MediaFileEntry();
            l_Entry.SetParentControl(this.m_RowsPanel);
            l_Entry.SetSize(m_RowSize);
            l_Entry.SetIndex(a_Index);
            l_Entry.SetText(a_Text);
            l_Entry.SetFont(Subtitle.Settings.GetFont());

            TimeBoxKeyHandler l_Editor = new TimeBoxKeyHandler();
            l_Editor.AddKeyNavigationHandler(this.OnKeyNavigation);
            l_Editor.AddFocusHandler(this.OnRowFocus);
            l_Editor.AddRowClickHandler(this.OnRowClick);
            l_Editor.AddClearHandler(this.OnClear);
            l_Editor.AddTimeHandler(this.OnPlay);
            l_Editor.AddBeforeKeyHandler(this.m_Player.PlayerStop);
            l_Editor.delegate_MovePlayerToTextCursor = delegate
            {
                MaskedTextBox l_Box = l_Editor.EndBox.Focused ? l_Editor.EndBox : l_Editor.StartBox;
                this.m_Player.PlayerPlay(TimeStringToLong(l_Box.Text));
            };
            l_Editor.BindRow(l_Entry);

            this.m_Entries.Insert(a_Index, l_Entry);
            this.LayoutRows();
            return l_Entry;
        }

        /// <summary>
        /// Disposes the row of an annotation, which takes it out of the panel, and lays out the rest.
        /// </summary>
        private void RemoveRow(MediaFileEntry a_Entry)
        {
            this.m_Entries.Remove(a_Entry);
            a_Entry.GetEditor().Dispose();
            this.LayoutRows();
        }

        /// <summary>
        /// Gives every annotation its index and places its row, which rebuilds the tab order.
        /// </summary>
        private void LayoutRows()
        {
            for (int l_Index = 0; l_Index < this.m_Entries.Count; l_Index++)
            {
                this.m_Entries[l_Index].SetIndex(l_Index);
                this.m_Entries[l_Index].GetEditor().SetLocation(new Point(this.m_RowsPanel.AutoScrollPosition.X, this.m_RowsPanel.AutoScrollPosition.Y + l_Index * m_RowSize.Height));
            }
        }

        /// <summary>
        /// Assigns an image file to an annotation and saves its folder for the next dialog.
        /// </summary>
        public void AssignImage(MediaFileEntry a_Entry, string a_FileName)
        {
            a_Entry.SetImage(Image.FromFile(a_FileName));
            a_Entry.SetAudioFile(new FileInfo(a_FileName));
            Subtitle.Settings.SaveImageFolder(Path.GetDirectoryName(a_FileName));
            a_Entry.GetEditor().UpdateIconColor();
        }

        #endregion Methods

        #region Event handlers

        /// <summary>
        /// Splits, joins and moves between rows on the keys a row passes on, once the row's own key
        /// event is done, so that the key does not act again on the text or cursor set here.
        /// </summary>
        private void OnKeyNavigation(Keys a_Key, string a_Text, MediaFileEntry a_Entry)
        {
            int l_Position = a_Entry.GetEditor().GetSelectionStart();
            this.BeginInvoke((MethodInvoker)delegate { this.Navigate(a_Key, a_Text, a_Entry, l_Position); });
        }

        /// <summary>
        /// Carries out a key a row has passed on; a_Position is where its cursor stood.
        /// </summary>
        private void Navigate(Keys a_Key, string a_Text, MediaFileEntry a_Entry, int a_Position)
        {
            int l_Index = this.m_Entries.IndexOf(a_Entry);
            MediaFileEntry l_Above = l_Index > 0 ? this.m_Entries[l_Index - 1] : null;
            MediaFileEntry l_Below = l_Index < this.m_Entries.Count - 1 ? this.m_Entries[l_Index + 1] : null;
            switch (a_Key)
            {
                case Keys.Return:
                    this.AddRow(l_Index + 1, a_Text).GetEditor().SetSelectionStart(0);
                    break;
                case Keys.Back:
                    if (l_Above != null)
                    {
                        int l_Join = l_Above.GetText().Length;
                        l_Above.GetEditor().TextEditor.Text = l_Above.GetText() + a_Text;
                        this.RemoveRow(a_Entry);
                        l_Above.GetEditor().SetSelectionStart(l_Join);
                    }
                    break;
                case Keys.Delete:
                    if (l_Below != null)
                    {
                        a_Entry.GetEditor().TextEditor.Text = a_Text + l_Below.GetText();
                        this.RemoveRow(l_Below);
                        a_Entry.GetEditor().SetSelectionStart(a_Text.Length);
                    }
                    break;
                case Keys.Up:
                case Keys.Down:
                    MediaFileEntry l_Target = a_Key == Keys.Up ? l_Above : l_Below;
                    if (l_Target != null)
                    {
                        l_Target.GetEditor().SetSelectionStart(Math.Min(a_Position, l_Target.GetText().Length));
                    }
                    break;
                case Keys.Left:
                    if (l_Above != null)
                    {
                        l_Above.GetEditor().SetSelectionStart(l_Above.GetText().Length);
                    }
                    break;
                case Keys.Right:
                    if (l_Below != null)
                    {
                        l_Below.GetEditor().SetSelectionStart(0);
                    }
                    break;
            }
        }

        /// <summary>
        /// Highlights the row that holds the focus, and only it.
        /// </summary>
        private void OnRowFocus(MediaFileEntry a_Entry)
        {
            foreach (MediaFileEntry l_Entry in this.m_Entries)
            {
                l_Entry.GetEditor().SetHighlighted(l_Entry == a_Entry);
            }
        }

        /// <summary>
        /// Asks for an image file in the last image folder and assigns it to the annotation.
        /// </summary>
        private void OnRowClick(MediaFileEntry a_Entry)
        {
            using (OpenFileDialog l_Dialog = new OpenFileDialog())
            {
                l_Dialog.InitialDirectory = Subtitle.Settings.GetImageFolder();
                l_Dialog.Filter = "Images|*.bmp;*.png;*.jpg;*.jpeg;*.gif";
                if (l_Dialog.ShowDialog(this) == DialogResult.OK)
                {
                    this.AssignImage(a_Entry, l_Dialog.FileName);
                }
            }
        }

        /// <summary>
        /// The row has already cleared the image and its file, and repainted.
        /// </summary>
        private void OnClear(MediaFileEntry a_Entry)
        {
        }

        /// <summary>
        /// Plays from the start time that the row's start box shows.
        /// </summary>
        private void OnPlay(MediaFileEntry a_Entry)
        {
            this.m_Player.PlayerPlay(TimeStringToLong(a_Entry.GetEditor().StartBox.Text));
        }

        #endregion Event handlers
    }
}
