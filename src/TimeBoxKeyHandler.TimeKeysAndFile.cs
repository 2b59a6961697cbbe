/*
 * Handles two row actions: key releases in a masked time box, which shift the time or move the
 * player to it, and a request to open the row's audio file in its default application.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

internal sealed partial class TimeBoxKeyHandler : IDisposable
{
   private void OnTimeKeyUp(object sender, KeyEventArgs e)
   {
      try
      {
         MaskedTextBox aMaskedBox = (MaskedTextBox)sender;
         // A digit key moves the player to the time in the box; with a modifier held, KeyData
         // exceeds the char range, so Convert throws and the catch traces it.
         if (Char.IsNumber(Convert.ToChar((int)e.KeyData)))
         {
            delegate_MovePlayerToTextCursor();
         }
         else
         {
            if (e.KeyCode == Keys.Add)
            {
               long aInMS = SubtitleForm.EditorView.TimeStringToLong(aMaskedBox.Text);
               // Numpad plus adds one second, so 5000 ms becomes 6000 ms before FormatTime
               // rewrites the box.
               aInMS += 1000;
               aMaskedBox.Text = FormatTime(aInMS);
               delegate_MovePlayerToTextCursor();
            }
            if (e.KeyCode == Keys.Subtract)
            {
               long aInMS = SubtitleForm.EditorView.TimeStringToLong(aMaskedBox.Text);
               // No lower bound is applied, so 500 ms minus one second hands -500 to FormatTime.
               aInMS -= 1000;
               aMaskedBox.Text = FormatTime(aInMS);
               delegate_MovePlayerToTextCursor();
            }
         }
      }
      catch (Exception ex)
      {
         Trace.WriteLine("TextBox_KeyDown:" + ex.ToString());
      }
   }

   private void OnInspectImage(object sender, EventArgs e)
   {
      MediaFileEntry aEntry = (MediaFileEntry)this.RowPanel.Tag;
      try
      {
         // Opens the file with its associated application, and any failure is only traced. Mono
         // does not hand a document to the desktop, so there xdg-open is asked to open it.
         if (Environment.OSVersion.Platform == PlatformID.Unix)
         {
            Process.Start("xdg-open", "\"" + aEntry.GetAudioFile().FullName + "\"");
         }
         else
         {
            Process.Start(aEntry.GetAudioFile().FullName);
         }
      }
      catch (Exception ex)
      {
         Trace.WriteLine("LinkData.OnButtonClick Exception caught: " + ex.Message);
      }
   }
}
