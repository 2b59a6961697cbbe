using System;
using System.Windows.Forms;
using System.Diagnostics;

internal sealed partial class TimeBoxKeyHandler : System.IDisposable
{
   private void OnTimeKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
   {
      // Any exception from the cast, parsing or formatting is only traced, so a keystroke never
      // throws out of the handler.
      try
      {
         System.Windows.Forms.MaskedTextBox aMaskedBox = (System.Windows.Forms.MaskedTextBox)sender;
         // Keys.D0–D9 share their codes with the chars '0'–'9', so only top-row digit keys pass; a
         // modifier bit pushes the value out of digit range.
         if (Char.IsNumber(Convert.ToChar((int)e.KeyData)))
         {
            string aNewStr = aMaskedBox.Text;
            // Unfilled mask positions read as spaces, so they become zeros before padding.
            aNewStr = aNewStr.Replace(' ', '0');

            if (aNewStr.Length < 9)
            {
               aNewStr = aNewStr.PadRight(5, Convert.ToChar("0"));
            }
            delegate_MovePlayerToTextCursor();
         }
         else
         {
            if (e.KeyCode == System.Windows.Forms.Keys.Add)
            {
               // Keypad plus moves the time forward by 1000 ms, then the player follows.
               long aInMS = SubtitleForm.EditorView.TimeStringToLong(aMaskedBox.Text);
               aInMS += 1000;
               aMaskedBox.Text = FormatTime(aInMS);
               delegate_MovePlayerToTextCursor();
            }
            if (e.KeyCode == System.Windows.Forms.Keys.Subtract)
            {
               long aInMS = SubtitleForm.EditorView.TimeStringToLong(aMaskedBox.Text);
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
            System.Diagnostics.Process.Start("xdg-open", "\"" + aEntry.GetAudioFile().FullName + "\"");
         }
         else
         {
            System.Diagnostics.Process.Start(aEntry.GetAudioFile().FullName);
         }
      }
      catch (Exception ex)
      {
         Trace.WriteLine("LinkData.OnButtonClick Exception caught: " + ex.Message);
      }
   }
}
