/*
 * Drives the main window through each row job. The test class is the player itself and records
 * each PlayerPlay and PlayerStop call as a string, which the tests compare with the calls they
 * expect. xUnit builds a new instance for each test, so every test starts from a freshly shown
 * window with one empty row and disposes it afterwards. Press calls a row's private key handlers
 * as the text box would, then pumps messages so that the work the window posts with BeginInvoke
 * has run before any assertion.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NCommon;
using Xunit;

/// <summary>
/// Each row job through the window, as the program joins it.
/// </summary>
public class ViewTests : Subtitle.PlayerInterface, IDisposable
{
    private List<string> m_Calls = new List<string>();
    private SubtitleForm.EditorView m_View;

    /// <summary>
    /// These events exist only to meet the player contract. No test raises them, and the annotation
    /// methods below do nothing.
    /// </summary>
    public event Subtitle.delegatePlayerPositionChanged OnPlayerPositionChanged;
    public event Subtitle.delegateAnnotationListComplete OnAnnotationListComplete;
    public event Subtitle.delegateAnnotationsUpdated OnAnnotationsUpdated;

    public void SetSubtitleAnnotations(List<IPlayerAnnotation> a_Annotations) { }
    public void QuerySubtitleAnnotations() { }
    public void PlayerPlay(long a_StartPosition) { this.m_Calls.Add("Play " + a_StartPosition); }
    public void PlayerStop() { this.m_Calls.Add("Stop"); }

    public ViewTests()
    {
        this.m_View = new SubtitleForm.EditorView(this);
        // Showing the form creates the handles that focus, Focused and BeginInvoke need.
        this.m_View.Show();
    }

    public void Dispose()
    {
        this.m_View.Dispose();
    }

    private List<MediaFileEntry> Entries()
    {
        // This is the window's own private list, so it follows every row that is added or removed.
        return (List<MediaFileEntry>)RowTests.Field(this.m_View, "m_Entries");
    }

    private TimeBoxKeyHandler Row(int a_Index)
    {
        return this.Entries()[a_Index].GetEditor();
    }

    private string[] Texts()
    {
        return this.Entries().ConvertAll(l_Entry => l_Entry.GetText()).ToArray();
    }

    /// <summary>
    /// Presses a key in a row's text at a_Position, as the text box raises it.
    /// </summary>
    private void Press(int a_Row, int a_Position, Keys a_Key)
    {
        // The cursor is set first because the window reads the row's selection start when the key
        // arrives, before the posted Navigate runs.
        this.Row(a_Row).TextEditor.SelectionStart = a_Position;
        RowTests.Call(this.Row(a_Row), "OnKeyDown", this.Row(a_Row).TextEditor, new KeyEventArgs(a_Key));
        if (a_Key == Keys.Return)
        {
            // Return also goes through OnKeyPress with a carriage return, as a text box raises a
            // key press after the key down.
            RowTests.Call(this.Row(a_Row), "OnKeyPress", this.Row(a_Row).TextEditor, new KeyPressEventArgs('\r'));
        }
        // Runs the posted Navigate; without this the rows would not have changed yet.
        Application.DoEvents();
    }

    [Fact]
    public void ReturnMovesTheTextAfterTheCursorToANewRowBelow()
    {
        this.Row(0).TextEditor.Text = "Hello world";
        // Position 7 falls after "Hello w", so the text splits there, and the new row at index 1
        // takes the focus.
        this.Press(0, 7, Keys.Return);
        Assert.Equal(new[] { "Hello w", "orld" }, this.Texts());
        Assert.True(this.Row(1).TextEditor.Focused);

        // Return at the start of "orld" leaves row 1 empty and moves all of "orld" down, so two
        // presses give two empty rows.
        this.Press(1, 0, Keys.Return);
        this.Press(1, 0, Keys.Return);
        Assert.Equal(new[] { "Hello w", "", "", "orld" }, this.Texts());
        Assert.Equal(new[] { 0, 1, 2, 3 }, this.Entries().ConvertAll(l_Entry => l_Entry.GetIndex()).ToArray());
        // LayoutRows puts each row at its index times the row height of 30, from a scroll position
        // of 0.
        Assert.Equal(new[] { 0, 30, 60, 90 }, this.Entries().ConvertAll(l_Entry => l_Entry.GetEditor().GetLocation().Y).ToArray());
    }

    [Fact]
    public void BackspaceAtTheStartAndDeleteAtTheEndJoinRows()
    {
        this.m_View.AddRow(1, "cd");
        this.m_View.AddRow(2, "ef");
        this.Row(0).TextEditor.Text = "ab";

        // Backspace in the first row and Delete at the end of the last row have no row to join
        // with, so nothing changes.
        this.Press(0, 0, Keys.Back);
        this.Press(2, 2, Keys.Delete);
        Assert.Equal(new[] { "ab", "cd", "ef" }, this.Texts());

        TimeBoxKeyHandler l_Removed = this.Row(1);
        // Backspace at the start of "cd" appends it to "ab" and disposes the joined row, so its
        // panel leaves the window. The cursor goes to 2, the old length of "ab", and "ef" moves up
        // to y 30.
        this.Press(1, 0, Keys.Back);
        Assert.Equal(new[] { "abcd", "ef" }, this.Texts());
        Assert.Null(l_Removed.RowPanel.Parent);
        Assert.Equal(2, this.Row(0).GetSelectionStart());
        Assert.Equal(30, this.Row(1).GetLocation().Y);

        // Delete at the end of "abcd" pulls "ef" into it and leaves the cursor at 4, where the two
        // texts meet.
        this.Press(0, 4, Keys.Delete);
        Assert.Equal(new[] { "abcdef" }, this.Texts());
        Assert.Equal(4, this.Row(0).GetSelectionStart());
    }

    [Fact]
    public void ArrowKeysMoveTheCursorBetweenRows()
    {
        this.Row(0).TextEditor.Text = "abc";
        this.m_View.AddRow(1, "de");

        // Down from position 3 lands at Math.Min(3, 2) = 2 in "de", and Up from 1 gives
        // Math.Min(1, 3) = 1. Right goes to the start of the row below, and Left goes to the end
        // of the row above and focuses it.
        this.Press(0, 3, Keys.Down);
        Assert.True(this.Row(1).TextEditor.Focused);
        Assert.Equal(2, this.Row(1).GetSelectionStart());
        this.Press(1, 1, Keys.Up);
        Assert.Equal(1, this.Row(0).GetSelectionStart());
        this.Press(0, 3, Keys.Right);
        Assert.Equal(0, this.Row(1).GetSelectionStart());
        this.Press(1, 0, Keys.Left);
        Assert.True(this.Row(0).TextEditor.Focused);
        Assert.Equal(3, this.Row(0).GetSelectionStart());
    }

    [Fact]
    public void OnlyTheFocusedRowIsHighlighted()
    {
        this.m_View.AddRow(1, string.Empty);
        // Focusing a time box highlights its row too, and moving the cursor into row 0 hands the
        // highlight over.
        this.Row(1).EndBox.Focus();
        Assert.False(this.Row(0).IsHighlighted());
        Assert.True(this.Row(1).IsHighlighted());
        this.Row(0).SetSelectionStart(0);
        Assert.True(this.Row(0).IsHighlighted());
        Assert.False(this.Row(1).IsHighlighted());
    }

    [Fact]
    public void TimeKeysMoveThePlayerToTheFocusedTimeBox()
    {
        MaskedTextBox l_End = this.Row(0).EndBox;
        // The end box has the focus, so the player follows the end time. From zero, the expected
        // calls go up a second for each Add and down a second for the Subtract.
        l_End.Focus();
        RowTests.Call(this.Row(0), "OnTimeKeyUp", l_End, new KeyEventArgs(Keys.Add));
        RowTests.Call(this.Row(0), "OnTimeKeyUp", l_End, new KeyEventArgs(Keys.Add));
        RowTests.Call(this.Row(0), "OnTimeKeyUp", l_End, new KeyEventArgs(Keys.Subtract));
        // A digit key plays from the typed text, (0 * 60 + 1) * 60 + 5 = 65 seconds, or 65000 ms,
        // and leaves the text as it is. OnTimeKeyUp alone records no Stop.
        l_End.Text = "000:01:05.000";
        RowTests.Call(this.Row(0), "OnTimeKeyUp", l_End, new KeyEventArgs(Keys.D5));
        Assert.Equal("000:01:05.000", l_End.Text);
        Assert.Equal(new[] { "Play 1000", "Play 2000", "Play 1000", "Play 65000" }, this.m_Calls);
    }

    [Fact]
    public void PlayMarkPlaysFromTheStartTimeAndTypingStops()
    {
        // With start and end still zero, this click records no call. Once 2.5 to 4 seconds are
        // set, the click plays from the start box at 2500 ms, and a letter typed in the text then
        // stops the player.
        RowTests.Call(this.Row(0), "OnPlayCheckMarkClick", null, EventArgs.Empty);
        this.Row(0).StartBox.Text = "000:00:02.500";
        this.Row(0).EndBox.Text = "000:00:04.000";
        RowTests.Call(this.Row(0), "OnPlayCheckMarkClick", null, EventArgs.Empty);
        this.Press(0, 0, Keys.A);
        Assert.Equal(new[] { "Play 2500", "Stop" }, this.m_Calls);
    }

    [Fact]
    public void AnImageIsAssignedAndCleared()
    {
        // A real 4 by 4 bitmap is written so that Image.FromFile can load it. AssignImage also
        // saves its folder into the shared settings key.
        string l_File = Path.Combine(Path.GetTempPath(), "subtitle-test.bmp");
        new Bitmap(4, 4).Save(l_File);
        MediaFileEntry l_Entry = this.Entries()[0];
        this.m_View.AssignImage(l_Entry, l_File);
        Assert.NotNull(l_Entry.GetImage());
        Assert.Equal(l_File, l_Entry.GetAudioFile().FullName);
        Assert.Equal(Path.GetTempPath().TrimEnd('/'), Subtitle.Settings.GetImageFolder());
        // UpdateIconColor shows a row that has an image in light green.
        Assert.Equal(Color.LightGreen, ((Panel)RowTests.Field(this.Row(0), "pnlIcon")).BackColor);

        ((MenuItem)RowTests.Field(this.Row(0), "mniDeleteImage")).PerformClick();
        // The menu item makes the row drop the image and the file and repaint, and the window's
        // OnClear adds nothing.
        Assert.Null(l_Entry.GetImage());
        Assert.Null(l_Entry.GetAudioFile());
        Assert.Equal(Color.Transparent, ((Panel)RowTests.Field(this.Row(0), "pnlIcon")).BackColor);
    }

    [Fact]
    public void FormatTimeAndTimeStringToLongAgree()
    {
        // Each time must come back unchanged through FormatTime and TimeStringToLong. 3723004 is 1
        // h 2 min 3 s 4 ms, and 360000007 is 100 h and 7 ms, which fills all three hour digits.
        foreach (long l_Time in new long[] { 0, 1000, 1050, 12500, 61500, 3600000, 3723004, 360000007 })
        {
            Assert.Equal(l_Time, SubtitleForm.EditorView.TimeStringToLong(this.Row(0).FormatTime(l_Time)));
        }
        Assert.Equal("001:02:03.004", this.Row(0).FormatTime(3723004));
        // A negative time is shown as zero.
        Assert.Equal("000:00:00.000", this.Row(0).FormatTime(-1000));
    }
}
