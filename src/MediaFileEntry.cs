using System.Drawing;
using System.IO;
using System.Windows.Forms;
using NCommon;

/// <summary>
/// This class holds the data of an annotation shown in an annotation editor row.
/// </summary>
internal sealed class MediaFileEntry
{
    #region fields

    /// <summary>
    /// The control the row panel is added to.
    /// </summary>
    private Control parentControl;

    /// <summary>
    /// The size of the row panel.
    /// </summary>
    private Size size;

    /// <summary>
    /// The index of the annotation.
    /// </summary>
    private int index;

    /// <summary>
    /// The image assigned to the annotation.
    /// </summary>
    private Image image;

    /// <summary>
    /// The editor row showing the annotation.
    /// </summary>
    private TimeBoxKeyHandler editor;

    /// <summary>
    /// The file assigned to the annotation.
    /// </summary>
    private FileInfo audioFile;

    /// <summary>
    /// The note of the annotation.
    /// </summary>
    private string note;

    /// <summary>
    /// The player annotation.
    /// </summary>
    private IPlayerAnnotation annotation;

    /// <summary>
    /// The font of the text.
    /// </summary>
    private Font font;

    /// <summary>
    /// The start time.
    /// </summary>
    private long startTime;

    /// <summary>
    /// The end time.
    /// </summary>
    private long endTime;

    /// <summary>
    /// The text of the annotation.
    /// </summary>
    private string text = string.Empty;

    /// <summary>
    /// The remark of the annotation.
    /// </summary>
    private string remark = string.Empty;

    #endregion fields

    #region methods

    /// <summary>
    /// A plain holder. Every getter returns the stored value, and every setter stores its argument
    /// as given, with no range check and null allowed.
    /// </summary>
    public Control GetParentControl()
    {
        return this.parentControl;
    }

    /// <summary>
    /// Parent control and size must be set before the entry is bound to an editor row.
    /// </summary>
    public void SetParentControl(Control parentControl)
    {
        this.parentControl = parentControl;
    }

    public long GetStartTime()
    {
        return this.startTime;
    }

    public void SetStartTime(long startTime)
    {
        this.startTime = startTime;
    }

    /// <summary>
    /// As read by the editor row, both times are in milliseconds.
    /// </summary>
    public long GetEndTime()
    {
        return this.endTime;
    }

    public void SetEndTime(long endTime)
    {
        this.endTime = endTime;
    }

    public Size GetSize()
    {
        return this.size;
    }

    public void SetSize(Size size)
    {
        this.size = size;
    }

    public Image GetImage()
    {
        return this.image;
    }

    /// <summary>
    /// Images and fonts are kept by reference, so the entry shares the caller's instance.
    /// </summary>
    public void SetImage(Image image)
    {
        this.image = image;
    }

    public TimeBoxKeyHandler GetEditor()
    {
        return this.editor;
    }

    /// <summary>
    /// Set by the editor row when it is bound, giving a two-way link.
    /// </summary>
    public void SetEditor(TimeBoxKeyHandler editor)
    {
        this.editor = editor;
    }

    public string GetText()
    {
        return this.text;
    }

    /// <summary>
    /// The editor row calls this on every text change.
    /// </summary>
    public void SetText(string text)
    {
        this.text = text;
    }

    public string GetRemark()
    {
        return this.remark;
    }

    public void SetRemark(string remark)
    {
        this.remark = remark;
    }

    public int GetIndex()
    {
        return this.index;
    }

    /// <summary>
    /// The editor row derives its tab order from this: index × 3.
    /// </summary>
    public void SetIndex(int index)
    {
        this.index = index;
    }

    public FileInfo GetAudioFile()
    {
        return this.audioFile;
    }

    public void SetAudioFile(FileInfo audioFile)
    {
        this.audioFile = audioFile;
    }

    public string GetNote()
    {
        return this.note;
    }

    public void SetNote(string note)
    {
        this.note = note;
    }

    public IPlayerAnnotation GetAnnotation()
    {
        return this.annotation;
    }

    public void SetAnnotation(IPlayerAnnotation annotation)
    {
        this.annotation = annotation;
    }

    public Font GetFont()
    {
        return this.font;
    }

    public void SetFont(Font font)
    {
        this.font = font;
    }

    #endregion methods
}
