/*
 * Checks an editor row bound to an entry outside the window: what its boxes and play mark show,
 * the settings kept in the current user's registry, the locale texts chosen by the UI culture, and
 * the grey fading of the check mark. Call and Field reach private members by reflection. Bind
 * builds a row with no listeners. IsGrey samples one pixel.
 */
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The editor row bound on its own, the settings, the locale files and the faded check mark.
/// </summary>
public class RowTests
{
    /// <summary>
    /// Calls a private member of an object (or, with a type, a static one) by name.
    /// </summary>
    internal static object Call(object a_Target, string a_Name, params object[] a_Args)
    {
        // A Type as target means a static call with a null instance. The name must match exactly
        // one method, or GetMethod returns null or throws on an overload.
        System.Type l_Type = a_Target as System.Type ?? a_Target.GetType();
        return l_Type.GetMethod(a_Name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).Invoke(a_Target is System.Type ? null : a_Target, a_Args);
    }

    /// <summary>
    /// Looks the field up on the runtime type only, so a private field declared in a base class is
    /// not found.
    /// </summary>
    internal static object Field(object a_Target, string a_Name)
    {
        return a_Target.GetType().GetField(a_Name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(a_Target);
    }

    /// <summary>
    /// Gives the entry its own parent panel and binds a fresh row to it with none of the handlers
    /// that EditorView.AddRow adds.
    /// </summary>
    private static TimeBoxKeyHandler Bind(string a_Text, long a_Start, long a_End, string a_Note)
    {
        MediaFileEntry l_Entry = new MediaFileEntry();
        l_Entry.SetParentControl(new Panel());
        l_Entry.SetSize(new Size(600, 30));
        l_Entry.SetText(a_Text);
        l_Entry.SetStartTime(a_Start);
        l_Entry.SetEndTime(a_End);
        l_Entry.SetNote(a_Note);
        TimeBoxKeyHandler l_Row = new TimeBoxKeyHandler();
        l_Row.BindRow(l_Entry);
        return l_Row;
    }

    /// <summary>
    /// A pixel counts as grey when its three channels are equal, as MakeGrayscale makes them. The
    /// image must be at least 9 by 9 pixels for the sample at (8, 8).
    /// </summary>
    private static bool IsGrey(Image a_Image)
    {
        Color l_Pixel = ((Bitmap)a_Image).GetPixel(8, 8);
        return l_Pixel.R == l_Pixel.G && l_Pixel.G == l_Pixel.B;
    }

    [Fact]
    public void BoundRowShowsItsEntry()
    {
        // 61500 ms shows as one minute and 1.5 seconds, and TimeStringToLong reads it back as ((0
        // * 60 + 1) * 60 + 1) * 1000 + 500 = 61500.
        TimeBoxKeyHandler l_Row = Bind("Hello", 61500, 62500, "a note");
        Assert.Equal("Hello", l_Row.TextEditor.Text);
        Assert.Equal(61500, SubtitleForm.EditorView.TimeStringToLong(l_Row.StartBox.Text));
        Assert.Equal(62500, SubtitleForm.EditorView.TimeStringToLong(l_Row.EndBox.Text));
        Assert.False(IsGrey(l_Row.PlayButton.Image));

        // With empty text and an end time of zero, the play mark shows the faded image.
        Assert.True(IsGrey(Bind("", 61500, 0, "a note").PlayButton.Image));
    }

    [Fact]
    public void SettingsReadBackWhatTheySaveAndFallBackOtherwise()
    {
        // GetRegistryKeyPath is private, so it is reached through Call. Deleting its tree, which
        // raises no error when the tree is missing, makes every getter return its fallback. This
        // wipes the real saved settings, and the tests share this key, so they run one at a time.
        string l_Path = (string)Call(typeof(Subtitle.Settings), "GetRegistryKeyPath");
        Registry.CurrentUser.DeleteSubKeyTree(l_Path, false);
        Assert.Equal(string.Empty, Subtitle.Settings.GetSubtitleFolder());
        Assert.Equal(string.Empty, Subtitle.Settings.GetImageFolder());
        Assert.Null(Subtitle.Settings.GetSeparatorString());
        Assert.Equal(SystemFonts.DefaultFont, Subtitle.Settings.GetFont());

        // The key exists now, but the folder value was never saved.
        Assert.True(Subtitle.Settings.SaveSeparatorString(";"));
        Assert.Null(Subtitle.Settings.GetSubtitleFolder());
        Assert.Equal(SystemFonts.DefaultFont, Subtitle.Settings.GetFont());

        Assert.True(Subtitle.Settings.SaveImageFolder("images"));
        Assert.True(Subtitle.Settings.SaveSubtitleFolder("subtitles"));
        Assert.True(Subtitle.Settings.SaveFont(new Font(SystemFonts.DefaultFont.Name, 13.5f)));
        // A null font is refused with false and leaves the 13.5 point font saved just before.
        Assert.False(Subtitle.Settings.SaveFont(null));
        Assert.Equal("images", Subtitle.Settings.GetImageFolder());
        Assert.Equal("subtitles", Subtitle.Settings.GetSubtitleFolder());
        Assert.Equal(";", Subtitle.Settings.GetSeparatorString());
        Assert.Equal(SystemFonts.DefaultFont.Name, Subtitle.Settings.GetFont().Name);
        Assert.Equal(13.5f, Subtitle.Settings.GetFont().Size);
    }

    [Fact]
    public void RowShowsTheTextsOfTheUserInterfacesLanguage()
    {
        // A row takes the thread's UI culture when it is built, so each Bind runs under its own
        // culture. The finally block restores the thread's culture even if a Bind throws.
        CultureInfo l_Culture = Thread.CurrentThread.CurrentUICulture;
        TimeBoxKeyHandler l_German;
        TimeBoxKeyHandler l_French;
        try
        {
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("de-DE");
            l_German = Bind("", 0, 0, "Hello");
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("fr-FR");
            l_French = Bind("", 0, 0, "de");
        }
        finally
        {
            Thread.CurrentThread.CurrentUICulture = l_Culture;
        }
        // The test host starts from another folder than the program, so the rows read the locale
        // files of the culture they chose from the tests' own folder, beside the program.
        foreach (TimeBoxKeyHandler l_Row in new[] { l_German, l_French })
        {
            StudentLocalization.Localization l_Loc = (StudentLocalization.Localization)Field(l_Row, "loc");
            // Init keeps the culture the row chose and reloads the texts from the given folder.
            // SetCulture then puts them on the row before they are checked.
            l_Loc.Init("Controls.AZP.Locale.Main", System.AppDomain.CurrentDomain.BaseDirectory);
            l_Row.SetCulture(l_Loc.Culture);
        }
        Assert.Equal("Bild zuweisen...", ((MenuItem)Field(l_German, "mniAssignImage")).Text);
        Assert.Equal("Assign image...", ((MenuItem)Field(l_French, "mniAssignImage")).Text);
        Assert.StartsWith("Endzeit", ((ToolTip)Field(l_German, "tooltip")).GetToolTip(l_German.EndBox));
        Assert.StartsWith("End time", ((ToolTip)Field(l_French, "tooltip")).GetToolTip(l_French.EndBox));
    }

    [Fact]
    public void MakeGrayscaleSumsTheChannelsTimesEightTenths()
    {
        Bitmap l_Source = new Bitmap(3, 1);
        l_Source.SetPixel(0, 0, Color.FromArgb(100, 50, 25));
        l_Source.SetPixel(1, 0, Color.White);
        l_Source.SetPixel(2, 0, Color.FromArgb(128, 100, 50, 25));
        // 100 + 50 + 25 = 175, and 175 * 0.8 = 140 in each channel. White gives 3 * 255 * 0.8 =
        // 612, which is held at 255. Alpha 128 passes through, and the source bitmap is left as it
        // was.
        Bitmap l_Faded = TimeBoxKeyHandler.MakeGrayscale(l_Source);
        Assert.Equal(Color.FromArgb(140, 140, 140), l_Faded.GetPixel(0, 0));
        Assert.Equal(Color.FromArgb(255, 255, 255), l_Faded.GetPixel(1, 0));
        Assert.Equal(128, l_Faded.GetPixel(2, 0).A);
        Assert.Equal(Color.FromArgb(100, 50, 25), l_Source.GetPixel(0, 0));
    }
}
