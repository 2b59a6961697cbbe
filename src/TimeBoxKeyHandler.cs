using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using StudentLocalization;

/// <summary>
/// This class takes care of an annotation.
/// </summary>
internal sealed partial class TimeBoxKeyHandler : IDisposable
{
    #region fields

    /// <summary>
    /// Once set, further Dispose calls do nothing.
    /// </summary>
    private bool isDisposed;
    /// <summary>
    /// Mirrors the state last passed to SetHighlighted; the panel colour is set in the same call.
    /// </summary>
    private bool isHighlighted;

    /// <summary>
    /// This panel contains all the controls.
    /// </summary>
    public Panel RowPanel;

    /// <summary>
    /// This is the check box control.
    /// </summary>
    private CheckBox chk;

    /// <summary>
    /// This is the text control.
    /// </summary>
    public RichTextBox TextEditor;

    /// <summary>
    /// This is the text control's font.
    /// </summary>
    public Font TextFont;

    /// <summary>
    /// This panel contains the icon picture box.
    /// </summary>
    private Panel pnlIcon;

    /// <summary>
    /// This is the icon image box control.
    /// </summary>
    private PictureBox pic;

    /// <summary>
    /// This is the start time control.
    /// </summary>
    public MaskedTextBox StartBox;

    /// <summary>
    /// This is the end time control.
    /// </summary>
    public MaskedTextBox EndBox;

    /// <summary>
    /// This is the play check mark picture box.
    /// </summary>
    public PictureBox PlayButton;

    /// <summary>
    /// This is the bitmap - green check mark.
    /// </summary>
    private Bitmap bmpCheckmark;

    /// <summary>
    /// This is the bitmap - faded checkmark.
    /// </summary>
    private Bitmap bmpCheckmarkFaded;

    /// <summary>
    /// This will be raised when a keyboard event occurs, i.e. for specific keys of interest to this annotation.
    /// </summary>
    private KeyNavigationHandler keyNavigationHandler;

    /// <summary>
    /// This will be raised when a control in the annotation gets the focus.
    /// </summary>
    private FocusHandler focusHandler;

    /// <summary>
    /// This will be raised when the icon is left-clicked without an image, or when an image is to be assigned.
    /// </summary>
    private RowClickHandler rowClickHandler;

    /// <summary>
    /// This will be raised when the image of the annotation has been cleared.
    /// </summary>
    private ClearHandler clearHandler;

    /// <summary>
    /// This will be raised when the play check mark is clicked and an end time is set.
    /// </summary>
    private TimeHandler timeHandler;

    /// <summary>
    /// This will be raised before a key down in the text box is processed.
    /// </summary>
    private BeforeKeyHandler beforeKeyHandler;

    /// <summary>
    /// Indicates that the return key has been processed by the key down handler, so the following key press must be discarded.
    /// </summary>
    private bool isReturnHandled;

    /// <summary>
    /// Indicates that the following key press must be kept, e.g. for shift+return.
    /// </summary>
    private bool isEventWhereNoCharacterNeedsToBeDiscarded;

    /// <summary>
    /// This is the menu item that allows the user to "take snapshot" of the current player playback position and assign the resulting image to the annotation.
    /// </summary>
    private MenuItem mniAssignImage;

    /// <summary>
    /// This is the second menu item of the image context menu; it opens the file of the image belonging to the annotation.
    /// </summary>
    private MenuItem mniInspectImage;

    /// <summary>
    /// This is the third menu item of the image context menu.
    /// </summary>
    private MenuItem mniDeleteImage;

    /// <summary>
    /// This is the context menu holding the three menu items of the image belonging to the annotation.
    /// </summary>
    private ContextMenu cbmAnnoImage;

    /// <summary>
    /// Constants.
    /// </summary>
    private Subtitle.Constants C = new Subtitle.Constants();

    /// <summary>
    /// This is to support translation / localisation, e.g. to support switching between languages.
    /// </summary>
    private Localization loc = new Localization();

    /// <summary>
    /// Tool tip used for the controls in this annotation.
    /// </summary>
    private ToolTip tooltip = new ToolTip();

    /// <summary>
    /// Set by the window; moves the player to the time in the focused time box of this annotation.
    /// </summary>
    public MethodInvoker delegate_MovePlayerToTextCursor;

    #endregion fields

    #region constructor

    /// <summary>
    /// Constructor - initalises all fields.
    /// </summary>
    public TimeBoxKeyHandler()
    {
        // The menu items exist from construction so SetCulture can set their text. BindRow adds
        // them to the context menu and wires their clicks; all other controls are created only in
        // BindRow.
        this.mniAssignImage = new MenuItem();
        this.mniInspectImage = new MenuItem();
        this.mniDeleteImage = new MenuItem();
        this.cbmAnnoImage = new ContextMenu();
    }

    #endregion constructor

    #region delegates

    /// <summary>
    /// Delegate for row clicks.
    /// </summary>
    /// <param name="entry">The annotation.</param>
    public delegate void RowClickHandler(MediaFileEntry entry);

    /// <summary>
    /// Delegate invoked before a key down is processed.
    /// </summary>
    public delegate void BeforeKeyHandler();

    /// <summary>
    /// Delegate for focus changes.
    /// </summary>
    /// <param name="entry">The annotation.</param>
    public delegate void FocusHandler(MediaFileEntry entry);

    /// <summary>
    /// Delegate for time related events.
    /// </summary>
    /// <param name="entry">The annotation.</param>
    public delegate void TimeHandler(MediaFileEntry entry);

    /// <summary>
    /// Delegate for change on special keys. This is to facilitate raising changes to outside world.
    /// </summary>
    /// <param name="key">Represents a key pressed.</param>
    /// <param name="text">The text of this annotation.</param>
    /// <param name="entry">The annotation.</param>
    public delegate void KeyNavigationHandler(Keys key, string text, MediaFileEntry entry);

    /// <summary>
    /// Delegate for the clearing of the image assigned to an annotation.
    /// </summary>
    /// <param name="entry">The annotation.</param>
    public delegate void ClearHandler(MediaFileEntry entry);

    /// <summary>
    /// Subscribes to special key events.
    /// </summary>
    /// <param name="handler">The handler to add.</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddKeyNavigationHandler(KeyNavigationHandler handler)
    {
        // Combine with a null field yields the handler itself. Adding the same handler twice makes
        // it run twice per event. Synchronized locks this instance for the update.
        this.keyNavigationHandler = (KeyNavigationHandler)Delegate.Combine(this.keyNavigationHandler, handler);
    }

    /// <summary>
    /// Unsubscribes from special key events.
    /// </summary>
    /// <param name="handler">The handler to remove.</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveKeyNavigationHandler(KeyNavigationHandler handler)
    {
        // Remove drops only the last matching registration, and leaves the field null once the
        // last handler is gone.
        this.keyNavigationHandler = (KeyNavigationHandler)Delegate.Remove(this.keyNavigationHandler, handler);
    }

    /// <summary>
    /// Subscribes to focus events.
    /// </summary>
    /// <param name="handler">The handler to add.</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddFocusHandler(FocusHandler handler)
    {
        this.focusHandler = (FocusHandler)Delegate.Combine(this.focusHandler, handler);
    }

    /// <summary>
    /// Unsubscribes from focus events.
    /// </summary>
    /// <param name="handler">The handler to remove.</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveFocusHandler(FocusHandler handler)
    {
        this.focusHandler = (FocusHandler)Delegate.Remove(this.focusHandler, handler);
    }

    /// <summary>
    /// Subscribes to row click events.
    /// </summary>
    /// <param name="handler">The handler to add.</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddRowClickHandler(RowClickHandler handler)
    {
        this.rowClickHandler = (RowClickHandler)Delegate.Combine(this.rowClickHandler, handler);
    }

    /// <summary>
    /// Unsubscribes from row click events.
    /// </summary>
    /// <param name="handler">The handler to remove.</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveRowClickHandler(RowClickHandler handler)
    {
        this.rowClickHandler = (RowClickHandler)Delegate.Remove(this.rowClickHandler, handler);
    }

    /// <summary>
    /// Subscribes to image clear events.
    /// </summary>
    /// <param name="handler">The handler to add.</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddClearHandler(ClearHandler handler)
    {
        this.clearHandler = (ClearHandler)Delegate.Combine(this.clearHandler, handler);
    }

    /// <summary>
    /// Unsubscribes from image clear events.
    /// </summary>
    /// <param name="handler">The handler to remove.</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveClearHandler(ClearHandler handler)
    {
        this.clearHandler = (ClearHandler)Delegate.Remove(this.clearHandler, handler);
    }

    /// <summary>
    /// Subscribes to time events.
    /// </summary>
    /// <param name="handler">The handler to add.</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddTimeHandler(TimeHandler handler)
    {
        this.timeHandler = (TimeHandler)Delegate.Combine(this.timeHandler, handler);
    }

    /// <summary>
    /// Unsubscribes from time events.
    /// </summary>
    /// <param name="handler">The handler to remove.</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveTimeHandler(TimeHandler handler)
    {
        this.timeHandler = (TimeHandler)Delegate.Remove(this.timeHandler, handler);
    }

    /// <summary>
    /// Subscribes to the event raised before a key down is processed.
    /// </summary>
    /// <param name="handler">The handler to add.</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddBeforeKeyHandler(BeforeKeyHandler handler)
    {
        this.beforeKeyHandler = (BeforeKeyHandler)Delegate.Combine(this.beforeKeyHandler, handler);
    }

    /// <summary>
    /// Unsubscribes from the event raised before a key down is processed.
    /// </summary>
    /// <param name="handler">The handler to remove.</param>
    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveBeforeKeyHandler(BeforeKeyHandler handler)
    {
        this.beforeKeyHandler = (BeforeKeyHandler)Delegate.Remove(this.beforeKeyHandler, handler);
    }

    #endregion delegates

    #region methods

    /// <summary>
    /// Creates a faded copy of a bitmap.
    /// </summary>
    /// <param name="bmpSrc">In: Image to convert.</param>
    /// <returns>Faded version of an image.</returns>
    public static Bitmap MakeGrayscale(Bitmap bmpSrc)
    {
        int width = bmpSrc.Width;
        int height = bmpSrc.Height;

        // Create new bitmap and define the area to draw it into.
        Bitmap bmpNew = new Bitmap(width, height);
        Rectangle rectangle = new Rectangle(0, 0, width, height);

        // Copy the original image into the new bitmap.
        Graphics g = Graphics.FromImage(bmpNew);
        // Each output channel is 0.8 × (R + G + B), capped at 255, so the result is grey. A pixel
        // (100, 50, 25) becomes 0.8 × 175 = 140 on all three channels; white saturates at 255. The
        // fourth row keeps alpha unchanged.
        ColorMatrix cm = new ColorMatrix(new float[][]
        {
            // Define 'fading': factor of 0.8.
            new float[] { 0.8f, 0.8f, 0.8f, 0, 0 },
            new float[] { 0.8f, 0.8f, 0.8f, 0, 0 },
            new float[] { 0.8f, 0.8f, 0.8f, 0, 0 },
            new float[] { 0, 0, 0, 1, 0 },
            new float[] { 0, 0, 0, 0, 1 }
        });
        ImageAttributes attributes = new ImageAttributes();
        attributes.SetColorMatrix(cm);
        g.DrawImage(bmpSrc, rectangle, 0, 0, width, height, GraphicsUnit.Pixel, attributes);
        g.Dispose();

        // The source bitmap is left untouched; the caller owns the new one.
        return bmpNew;
    }

    /// <summary>
    /// This creates the user interface for the annotation, i.e. all of the controls, add them to the panel, add tooltips, attach event handlers, and so forth.
    /// </summary>
    /// <param name="entry">Annotation editor info.</param>
    public void BindRow(MediaFileEntry entry)
    {
        // Only the first call builds the row. Later calls, even with another entry, change
        // nothing, so a row stays bound to one entry for its lifetime.
        if (this.RowPanel == null)
        {
            // Add the annotation image context menu items.
            this.cbmAnnoImage.MenuItems.Add(this.mniAssignImage);
            this.mniAssignImage.Click += this.OnAssignImage;
            this.cbmAnnoImage.MenuItems.Add(this.mniInspectImage);
            this.mniInspectImage.Click += this.OnInspectImage;
            this.cbmAnnoImage.MenuItems.Add(this.mniDeleteImage);
            this.mniDeleteImage.Click += this.OnDeleteImage;

            // Create the panel.
            this.RowPanel = new Panel();
            // The entry's parent control and size must be set before binding.
            entry.GetParentControl().Controls.Add(this.RowPanel);
            this.RowPanel.Parent = entry.GetParentControl();
            this.RowPanel.Size = entry.GetSize();
            this.RowPanel.BorderStyle = BorderStyle.None;
            this.RowPanel.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            // Every handler reads the entry back from Tag; Dispose clears it.
            this.RowPanel.Tag = entry;
            this.RowPanel.TabStop = true;

            // Create the check box.
            this.chk = new CheckBox();
            this.RowPanel.Controls.Add(this.chk);
            this.chk.Parent = this.RowPanel;
            this.chk.Text = string.Empty;
            this.chk.Width = 20;
            // Centres the check box vertically; a panel 30 high and a box 24 high give a top of 3.
            this.chk.Location = new Point(5, (this.RowPanel.Height - this.chk.Height) / 2);
            this.chk.TabStop = false;

            // Create the text box.
            this.TextEditor = new RichTextBox();
            this.RowPanel.Controls.Add(this.TextEditor);
            this.TextEditor.Parent = this.RowPanel;
            this.TextEditor.Text = entry.GetText();
            this.TextEditor.Font = new Font(@"Text.Font", 8, FontStyle.Regular);
            this.TextFont = entry.GetFont();
            // The text box starts where the check box ends. It sits 2 px lower and is 4 px
            // shorter, so it stays within the check box's height band.
            this.TextEditor.Location = new Point(this.chk.Left + this.chk.Width, this.chk.Top + 2);
            // Width is what remains after the right-hand columns. A panel 600 wide, columns 60,
            // 30, 30 and 80, and a left of 25 give 600 − 200 − 25 = 375.
            this.TextEditor.Size = new Size((this.TextEditor.Parent.Width - this.C.COLWIDTH_DURATION - this.C.COLWIDTH_ICON - this.C.COLWIDTH_PLAY - this.C.COLWIDTH_START) - this.TextEditor.Left, this.chk.Height - 4);
            this.TextEditor.BorderStyle = BorderStyle.FixedSingle;
            this.TextEditor.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.TextEditor.Multiline = true;

            // Set up change handlers for this annotation.
            this.TextEditor.KeyPress += this.OnKeyPress;
            this.TextEditor.KeyDown += this.OnKeyDown;
            this.TextEditor.GotFocus += this.OnTextBoxGotFocus;
            this.TextEditor.TextChanged += this.OnTextChanged;
            // Each row takes three consecutive tab slots: text, start, end. Index 4 gives 12, 13
            // and 14, so rows tab in index order. SetLocation reapplies the same rule.
            this.TextEditor.TabIndex = (entry.GetIndex() * 3);

            // Create a new panel for the icon controls, and add to the left panel.
            this.pnlIcon = new Panel();
            this.RowPanel.Controls.Add(this.pnlIcon);
            this.pnlIcon.Parent = this.RowPanel;
            this.pnlIcon.Size = new Size(this.C.COLWIDTH_ICON, 22);
            this.pnlIcon.Location = new Point(this.TextEditor.Left + this.TextEditor.Width, this.chk.Top);
            // At bind time green marks an attached audio file; UpdateIconColor later colours by
            // image instead.
            if (entry.GetAudioFile() == null)
            {
                this.pnlIcon.BackColor = Color.Transparent;
            }
            else
            {
                this.pnlIcon.BackColor = Color.LightGreen;  // indicate a file is available
            }
            this.pnlIcon.Anchor = AnchorStyles.Right;
            this.pnlIcon.GotFocus += this.OnTextBoxGotFocus;

            // Create the picture box.
            this.pic = new PictureBox();
            this.pnlIcon.Controls.Add(this.pic);
            this.pic.Parent = this.pnlIcon;
            this.pic.Image = new Bitmap(this.LoadIconStream(@"picAnno.bmp"));
            this.pic.SizeMode = PictureBoxSizeMode.AutoSize;
            // AutoSize on the line before has already resized the box to the image, so this
            // centres the image in the icon panel.
            this.pic.Location = new Point((this.pic.Parent.Width - this.pic.Width) / 2, (this.pic.Parent.Height - this.pic.Height) / 2);
            this.pic.BackColor = Color.Transparent;
            this.pic.GotFocus += this.OnTextBoxGotFocus;
            this.pic.MouseClick += this.OnMouseClick;

            // Attach the image context menu to the icon.
            this.pic.ContextMenu = this.cbmAnnoImage;

            // Create the start time control.
            this.StartBox = new MaskedTextBox();
            this.RowPanel.Controls.Add(this.StartBox);
            this.StartBox.Parent = this.RowPanel;
            this.StartBox.Size = new Size(this.C.COLWIDTH_START, this.TextEditor.Height);
            // The start box sits 3 px right of the icon panel, 1 px from the top.
            this.StartBox.Location = new Point((this.pnlIcon.Left + this.pnlIcon.Width) + 3, 1);
            this.StartBox.BorderStyle = BorderStyle.FixedSingle;
            this.StartBox.Anchor = AnchorStyles.Right;
            this.StartBox.TabIndex = this.TextEditor.TabIndex + 1;
            this.StartBox.TextAlign = HorizontalAlignment.Center;
            this.StartBox.GotFocus += this.OnTextBoxGotFocus;

            // NOTE: hh:mm:ss:mmm
            this.StartBox.Mask = "900:00:00.000";

            // Subscribe to key up events for the start time control.
            this.StartBox.PromptChar = '-';
            this.StartBox.AllowPromptAsInput = true;
            // Overwrite mode makes typed digits replace existing ones, so the fixed layout of the
            // mask is kept.
            this.StartBox.InsertKeyMode = InsertKeyMode.Overwrite;
            // Set after the prompt settings, which empty the text under Mono.
            this.StartBox.Text = this.FormatTime(entry.GetStartTime());
            // Both time boxes share this KeyUp handler.
            this.StartBox.KeyUp += this.OnTimeKeyUp;

            // Create the end time control.
            this.EndBox = new MaskedTextBox();
            this.RowPanel.Controls.Add(this.EndBox);
            this.EndBox.Parent = this.RowPanel;
            // Same size as the start box, so both time columns line up.
            this.EndBox.Size = this.StartBox.Size;
            this.EndBox.Location = new Point((this.StartBox.Left + this.StartBox.Width) + 2, this.StartBox.Top);
            this.EndBox.BorderStyle = BorderStyle.FixedSingle;
            this.EndBox.Anchor = AnchorStyles.Right;
            this.EndBox.TextAlign = HorizontalAlignment.Center;
            this.EndBox.TabIndex = this.TextEditor.TabIndex + 2;
            this.EndBox.GotFocus += this.OnTextBoxGotFocus;

            // NOTE: hh:mm:ss:mmm
            this.EndBox.Mask = "900:00:00.000";
            this.EndBox.PromptChar = '-';
            this.EndBox.AllowPromptAsInput = true;
            this.EndBox.InsertKeyMode = InsertKeyMode.Overwrite;

            // Subscribe to key up events for the end time control.
            this.EndBox.KeyUp += this.OnTimeKeyUp;

            // Create the play preview control.
            this.PlayButton = new PictureBox();
            this.RowPanel.Controls.Add(this.PlayButton);
            this.PlayButton.Parent = this.RowPanel;
            this.bmpCheckmark = new Bitmap(this.LoadIconStream(@"picCheckmarkPlay.bmp"));
            this.bmpCheckmarkFaded = MakeGrayscale(this.bmpCheckmark);
            // Starts faded; the call after SetEditor sets the right image for the end time.
            this.PlayButton.Image = this.bmpCheckmarkFaded;
            // AutoSize must act before the location below, which uses the button's height.
            this.PlayButton.SizeMode = PictureBoxSizeMode.AutoSize;
            // Half a play column plus 8 px in from the right edge, centred on the end box. A panel
            // 600 wide with a play column of 30 gives x = 600 − 15 − 8 = 577.
            this.PlayButton.Location = new Point((this.PlayButton.Parent.Width - (this.C.COLWIDTH_PLAY / 2)) - 8, (this.EndBox.Top + ((this.EndBox.Height - this.PlayButton.Height) / 2)));
            this.PlayButton.BackColor = Color.Transparent;
            this.PlayButton.Anchor = AnchorStyles.Right;
            this.PlayButton.GotFocus += this.OnTextBoxGotFocus;

            // Any click events on the control are being raised to all subscribers.
            this.PlayButton.Click += this.OnPlayCheckMarkClick;

            // Set the end time text.
            this.EndBox.Text = this.FormatTime(entry.GetEndTime());

            // Must precede SetCulture, which reads localized strings. The locale files are looked
            // up relative to the executable's folder.
            this.loc.Init("Controls.AZP.Locale.Main", Application.StartupPath);
            // The language of the user interface picks the locale file.
            this.SetCulture(CultureInfo.CurrentUICulture.TwoLetterISOLanguageName);
            this.tooltip.ShowAlways = true;

            // Associate the user interface with the annotation object so that the annotation object has a handle to user interface controls.
            entry.SetEditor(this);

            // Show the play check mark faded or solid depending on the end time.
            this.UpdatePlayCheckMark(null, null);

            // When end time is changed the play check mark is updated.
            this.EndBox.TextChanged += this.UpdatePlayCheckMark;
        }
    }

    #endregion methods

    #region event handlers

    /// <summary>
    /// Handler that discards the character following a processed return key, as this is handled by the key down handler.
    /// </summary>
    /// <param name="sender">Ignored object.</param>
    /// <param name="e">In / Out argument, 'e.Handled' is set if the character is discarded.</param>
    private void OnKeyPress(object sender, KeyPressEventArgs e)
    {
        // Runs only for the KeyPress right after a Return that OnKeyDown handled without Shift. It
        // drops a line break left at the end of the text and marks the key handled, so no line
        // break stays in the box.
        if (this.isReturnHandled && !this.isEventWhereNoCharacterNeedsToBeDiscarded)
        {
            // Remove a line break from the text, since this key was handled by the KeyDown event.
            int length = this.TextEditor.TextLength;
            if (length > 0 && this.TextEditor.Text[length - 1] == '\n')
            {
                this.TextEditor.Text = this.TextEditor.Text.Substring(0, length - 1);
            }
            e.Handled = true;
            this.isEventWhereNoCharacterNeedsToBeDiscarded = false;
        }
    }

    /// <summary>
    /// Key navigation in the text box; on special keys, raise an event to allow other handlers to handle the key event.
    /// </summary>
    /// <param name="sender">Ingored object.</param>
    /// <param name="e">Argument in, which has the key (KeyCode) and any modifiers if applicable (Modifiers).</param>
    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Raised with no null check on every key down, so a handler must be subscribed before the
        // text box gets keys. The other key events below are raised the same way.
        this.beforeKeyHandler();

        string caption = string.Empty;

        MediaFileEntry ai = (MediaFileEntry)this.RowPanel.Tag;

        // Signal that no return key has been processed yet.
        this.isReturnHandled = false;

        // Find special keys and invoke client delegate method.
        switch (e.KeyCode)
        {
            case Keys.Return:

                // If shift key together with return key, allow that processing.
                if (e.Modifiers != Keys.Shift)
                {
                    // Store the part of the text after the cursor.
                    caption = this.TextEditor.Text.Substring(this.TextEditor.SelectionStart, this.TextEditor.Text.Length - this.TextEditor.SelectionStart);

                    // Invoke the delegated event with the text after the cursor.
                    this.keyNavigationHandler(e.KeyCode, caption, ai);

                    // Only keep the first part of caption in the text box, i.e. up until selection start.
                    if (this.TextEditor.TextLength > 0)
                    {
                        // The box keeps only what was before the cursor, "Hello " in that example,
                        // and the caret moves to its end.
                        this.TextEditor.Text = this.TextEditor.Text.Substring(0, this.TextEditor.SelectionStart);
                        this.TextEditor.SelectionStart = this.TextEditor.TextLength;
                    }

                    // Signal that we have processed return key event, so the following character is discarded.
                    this.isReturnHandled = true;
                    this.isEventWhereNoCharacterNeedsToBeDiscarded = false;
                }
                else
                {
                    // Keep the character for shift+return.
                    this.isEventWhereNoCharacterNeedsToBeDiscarded = true;
                }

                return;

            case Keys.Back:

                caption = this.TextEditor.Text;
                // Backspace at the very start goes to the listener with the whole text; anywhere
                // else the box handles it alone.
                if (this.TextEditor.SelectionStart == 0)
                {
                    // Only raise event if we are at the beginning of the text.

                    // Invoke the delegate event..
                    this.keyNavigationHandler(e.KeyCode, caption, ai);
                }
                break;

            case Keys.Delete:

                caption = this.TextEditor.Text;
                // Delete at the very end goes to the listener with the whole text; anywhere else
                // the box handles it alone.
                if (this.TextEditor.SelectionStart == this.TextEditor.TextLength)
                {
                    // Only raise event if we are at the end of the text.

                    // Invoke the delegate event..
                    this.keyNavigationHandler(e.KeyCode, caption, ai);
                }
                break;

            // Up and Down are always passed on, with an empty text.
            case Keys.Up:
            case Keys.Down:

                // Invoke the delegate event..
                this.keyNavigationHandler(e.KeyCode, caption, ai);
                break;

            case Keys.Left:
                // Left is passed on only at the start, with the whole text.
                if (this.TextEditor.SelectionStart == 0)
                {
                    caption = this.TextEditor.Text;

                    // Invoke the delegate event..
                    this.keyNavigationHandler(e.KeyCode, caption, ai);
                }
                break;

            case Keys.Right:
                // Right is passed on only at the end, and with an empty text, unlike Left.
                if (this.TextEditor.SelectionStart == this.TextEditor.TextLength)
                {
                    // Invoke the delegate event..
                    this.keyNavigationHandler(e.KeyCode, caption, ai);
                }
                // No branch sets e.Handled, so after the listener has run the text box still
                // applies the key itself.
                break;
        }
    }

    /// <summary>
    /// Determines whether the play check mark button needs to be faded or made solid.
    /// </summary>
    /// <param name="sender">Ignored source object of this event.</param>
    /// <param name="e">Ignored argument.</param>
    private void UpdatePlayCheckMark(object sender, EventArgs e)
    {
        // Any end box text that converts to a non-zero value shows the solid mark; zero shows the
        // faded copy.
        if (SubtitleForm.EditorView.TimeStringToLong(this.EndBox.Text) != 0)
        {
            this.PlayButton.Image = this.bmpCheckmark;
        }
        else
        {
            this.PlayButton.Image = this.bmpCheckmarkFaded;
        }
    }

    /// <summary>
    /// Handler that update data in the annotation info object.
    /// </summary>
    /// <param name="sender">Ignored.</param>
    /// <param name="e">Ignored.</param>
    private void OnTextChanged(object sender, EventArgs e)
    {
        MediaFileEntry ai = (MediaFileEntry)this.RowPanel.Tag;

        // This will collect the changes in the text and encapsulate into the editor info object to be retrieved when save.
        ai.SetText(this.TextEditor.Text);
    }

    /// <summary>
    /// Event handler that raises the focus event.
    /// </summary>
    /// <param name="sender">Ignored.</param>
    /// <param name="e">Ignored.</param>
    private void OnTextBoxGotFocus(object sender, EventArgs e)
    {
        // Get the annotation editor info attached to the master panel.
        MediaFileEntry ai = (MediaFileEntry)this.RowPanel.Tag;

        // All focusable parts of the row end up here. Raised with no null check, so a focus
        // handler must be subscribed.
        this.focusHandler(ai);
    }

    /// <summary>
    /// Event handler for clicks on the icon.
    /// </summary>
    /// <param name="sender">Ignored.</param>
    /// <param name="e">The mouse button pressed.</param>
    private void OnMouseClick(object sender, MouseEventArgs e)
    {
        // Get the annotation editor info attached to the master panel.
        MediaFileEntry anno = (MediaFileEntry)this.RowPanel.Tag;

        // With no image, a left click asks the listener to assign one. With an image, a left click
        // opens the image menu. A right click shows the menu through the ContextMenu property.
        if (anno.GetImage() == null)
        {
            if (e.Button == MouseButtons.Left)
            {
                this.rowClickHandler(anno);
            }
        }
        else
        {
            if (e.Button == MouseButtons.Left)
            {
                this.cbmAnnoImage.Show(this.pic, this.pic.Location);
            }
        }
    }

    /// <summary>
    /// Event handler that raises the row click event to assign an image.
    /// </summary>
    /// <param name="sender">Ignored.</param>
    /// <param name="e">Ignored.</param>
    private void OnAssignImage(object sender, EventArgs e)
    {
        // Get the annotation editor info attached to the master panel.
        MediaFileEntry anno = (MediaFileEntry)this.RowPanel.Tag;

        this.rowClickHandler(anno);
    }

    /// <summary>
    /// Event handler that clears the image and file of the annotation and raises the clear event.
    /// </summary>
    /// <param name="sender">Ignored.</param>
    /// <param name="e">Ignored.</param>
    private void OnDeleteImage(object sender, EventArgs e)
    {
        // Get the annotation editor info attached to the master panel.
        MediaFileEntry ad = (MediaFileEntry)this.RowPanel.Tag;

        // Wired to mniDeleteImage in BindRow. The entry is cleared and the icon updated before
        // listeners are told, so they see the emptied entry.
        ad.SetImage(null);
        ad.SetAudioFile(null);
        this.UpdateIconColor();
        this.clearHandler(ad);
    }

    /// <summary>
    /// Event handler for playback check mark click; raises the time event when an end time is set.
    /// </summary>
    /// <param name="sender">Ignored.</param>
    /// <param name="e">Ignored.</param>
    private void OnPlayCheckMarkClick(object sender, EventArgs e)
    {
        MediaFileEntry anno = (MediaFileEntry)this.RowPanel.Tag;

        // The same test as the play mark, so clicking a faded mark raises nothing. This event,
        // unlike the others, may have no subscriber.
        if (SubtitleForm.EditorView.TimeStringToLong(this.EndBox.Text) != 0 && this.timeHandler != null)
        {
            this.timeHandler(anno);
        }
    }

    /// <summary>
    /// Reads a bitmap from an embedded resource in an EXE/DLL.
    /// </summary>
    /// <param name="name">Name of the embedded resource.</param>
    /// <returns>The embedded resource.</returns>
    private Stream LoadIconStream(string name)
    {
        // Returns the first resource whose name ends with the given name, in manifest order. It
        // returns null if none matches, and the Bitmap constructors in BindRow fail on that.
        string[] resources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
        for (int i = 0; i < resources.Length; i++)
        {
            if (resources[i].EndsWith(name))
            {
                // The stream is not closed here: a Bitmap built from a stream needs it open for
                // the bitmap's lifetime.
                return Assembly.GetExecutingAssembly().GetManifestResourceStream(resources[i]);
            }
        }

        return null;
    }

    /// <summary>
    /// Changes the tool tip for the icon depending on whether the icon image exists or not.
    /// </summary>
    private void changeAnnoIconTooltip()
    {
        MediaFileEntry ad = (MediaFileEntry)this.RowPanel.Tag;

        // The tooltip offers a new icon when no image is set and selection when one is.
        if (ad.GetImage() == null)
        {
            this.tooltip.SetToolTip(this.pic, this.loc.GetString(@"Anno", @"TTNewIcon"));
        }
        else
        {
            this.tooltip.SetToolTip(this.pic, this.loc.GetString(@"Anno", @"TTSelectIcon"));
        }
    }

    #endregion event handlers

    #region code methods

    /// <summary>
    /// Changes the culture information used to localise messages, e.g. tool tips.
    /// </summary>
    /// <param name="culture">The new culture to use for localisation.</param>
    public void SetCulture(string culture)
    {
        // Call only after BindRow, since it sets tooltips on controls created there. The culture
        // is set first so every lookup below uses it. Calling again re-localizes all texts of the
        // row.
        this.loc.Culture = culture;
        this.changeAnnoIconTooltip();
        this.tooltip.SetToolTip(this.PlayButton, this.loc.GetString(@"Anno", @"TTPlay"));
        string strPut = this.loc.GetString(@"Time", @"TTPut");
        this.tooltip.SetToolTip(this.StartBox, this.loc.GetString(@"Anno", @"TTStartTime") + Environment.NewLine + strPut);
        this.tooltip.SetToolTip(this.EndBox, this.loc.GetString(@"Anno", @"TTEndTime") + Environment.NewLine + strPut);
        this.tooltip.SetToolTip(this.chk, this.loc.GetString(@"Anno", @"TTReserved"));
        this.mniAssignImage.Text = this.loc.GetString(@"Anno", @"AssignImage");
        this.mniInspectImage.Text = this.loc.GetString(@"Anno", @"InspectImage");
        this.mniDeleteImage.Text = this.loc.GetString(@"Anno", @"DeleteImage");
    }

    /// <summary>
    /// Changes the icon background to indicate wether an image is attached to the annotation or not.
    /// </summary>
    public void UpdateIconColor()
    {
        MediaFileEntry ai = (MediaFileEntry)this.RowPanel.Tag;

        // Call after any change to the entry's image; the tooltip is refreshed as well.
        if (ai.GetImage() == null)
        {
            this.pnlIcon.BackColor = Color.Transparent;  // indicate image icon is not available
        }
        else
        {
            this.pnlIcon.BackColor = Color.LightGreen;  // indicate image icon is available
        }

        this.changeAnnoIconTooltip();
    }

    /// <summary>
    /// Converts a long value into a text string with a specific format.
    /// </summary>
    /// <param name="eventTime">The long value in milliseconds.</param>
    /// <returns>A converted text string.</returns>
    public string FormatTime(long eventTime)
    {
        // eventTime is in milliseconds: 0 gives "000:00:00.000" and 61,500 gives "000:01:01.500".
        // A negative value gives zero.
        TimeSpan time = new TimeSpan(Math.Max(eventTime, 0) * TimeSpan.TicksPerMillisecond);
        // A fresh NumberFormatInfo keeps the digits independent of the current culture.
        NumberFormatInfo nf = new NumberFormatInfo();
        nf.NumberDecimalDigits = 0;
        return ((long)time.TotalHours).ToString("000", nf) + ":" + time.Minutes.ToString("00", nf) + ":"
            + time.Seconds.ToString("00", nf) + "." + time.Milliseconds.ToString("000", nf);
    }

    /// <summary>
    /// Dispose of this object instance.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        // No finalizer exists, so nothing needs to run after an explicit dispose.
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Dispose of this object instance.
    /// </summary>
    /// <param name="disposing">Dispose of managed resources, i.e. we are calling fom outside D'tor.</param>
    private void Dispose(bool disposing)
    {
        // Expects BindRow to have run; before that the controls released here are null.
        if (!this.isDisposed)
        {
            if (disposing)
            {
                // Deal here with IDisposable objects and free resources.
                this.EndBox.TypeValidationCompleted -= this.onTypeValidationTime;
                this.StartBox.TypeValidationCompleted -= this.onTypeValidationTime;

                // Child controls are released before the panel that holds them.
                this.TextEditor.Dispose();
                this.StartBox.Dispose();
                this.EndBox.Dispose();
                this.chk.Dispose();
                this.pic.Image.Dispose();
                this.pic.Dispose();
                this.PlayButton.Dispose();
                this.bmpCheckmark.Dispose();
                this.bmpCheckmarkFaded.Dispose();
                this.tooltip.Dispose();
                this.pnlIcon.Dispose();

                // Detached from its parent first, so the parent's control list no longer holds a
                // disposed panel. Clearing Tag breaks the link to the entry.
                this.RowPanel.Parent = null;
                this.RowPanel.Tag = null;
                this.RowPanel.Dispose();
            }

            this.isDisposed = true;
        }
    }

    /// <summary>
    /// Used to ensure the time contol has the correct format.
    /// Actually, this method is never subscribed, only unsubscribed.
    /// </summary>
    /// <param name="sender">The masked text box.</param>
    /// <param name="e">In / out, to cancel the validation.</param>
    private void onTypeValidationTime(object sender, TypeValidationEventArgs e)
    {
        MaskedTextBox mtx = (MaskedTextBox)sender;
        mtx.Text = mtx.Text.Trim();
        int m = mtx.Text.IndexOf(':');
        if (mtx.Text.Substring(0, m).Trim().Length < 2)
        {
            e.Cancel = true;
        }

        string stmp = mtx.Text.Substring(m + 1);
        if (stmp.Length < 2)
        {
            e.Cancel = true;
        }

        if (SubtitleForm.EditorView.Val(stmp) > 59)
        {
            e.Cancel = true;
        }
    }

    #endregion code methods

    #region properties

    /// <summary>
    /// Gets the current location of the UI part of the annotation in the workspace.
    /// </summary>
    /// <returns>The current position in a point object, i.e. x and y coordinate of the y'th annotation, as in nth row in the editor to the right).</returns>
    public Point GetLocation()
    {
        return this.RowPanel.Location;
    }

    /// <summary>
    /// Updates the location of the UI part of the annotation in the workspace, i.e. set to a new x and y coordinate of the y'th annotation, as in nth row in the editor to the right.
    /// </summary>
    /// <param name="location">A point object with a new (x, y) position of the this annotation, i.e. x and y coordinate of the y'th annotation, as in nth row in the editor to the right.</param>
    public void SetLocation(Point location)
    {
        // Call after the entry's index has changed; the tab order is rebuilt from it. Index 4
        // gives 12, 13 and 14.
        this.RowPanel.Location = location;
        MediaFileEntry annotationEditorInfo = (MediaFileEntry)this.RowPanel.Tag;

        this.TextEditor.TabIndex = (annotationEditorInfo.GetIndex() * 3);
        this.StartBox.TabIndex = (this.TextEditor.TabIndex + 1);
        this.EndBox.TabIndex = (this.TextEditor.TabIndex + 2);
    }

    /// <summary>
    /// Gets a value indicating whether the annotation has been highlighted.
    /// </summary>
    /// <returns>true if annotation is highligheted, false if not.</returns>
    public bool IsHighlighted()
    {
        return this.isHighlighted;
    }

    /// <summary>
    /// Changes the highlight state and updates the UI to reflect this annotation being in highlighted or non-highlighted state.
    /// </summary>
    /// <param name="isHighlighted">Indicates whether this instance of the annotation editor is highlighted or not.</param>
    public void SetHighlighted(bool isHighlighted)
    {
        this.isHighlighted = isHighlighted;
        // The highlight colour comes from the constants; not highlighted means transparent.
        if (this.isHighlighted)
        {
            this.RowPanel.BackColor = this.C.COLOR_ANNO_HILIGHT;
        }
        else
        {
            this.RowPanel.BackColor = Color.Transparent;
        }
    }

    /// <summary>
    /// Gets the position of the cursor in the annotation text box.
    /// </summary>
    /// <returns>The cursor position in the text.</returns>
    public int GetSelectionStart()
    {
        return this.TextEditor.SelectionStart;
    }

    /// <summary>
    /// Updates the position of the cursor in the annotation text box.
    /// </summary>
    /// <param name="pos">The new cursor position.</param>
    public void SetSelectionStart(int pos)
    {
        this.TextEditor.SelectionStart = pos;
        // If the box was not focused, this raises GotFocus and so the focus listeners.
        this.TextEditor.Focus();
    }

    /// <summary>
    /// Gets the check box control.
    /// </summary>
    /// <returns>The check box control.</returns>
    public CheckBox GetSelectBox()
    {
        return this.chk;
    }
    #endregion properties
}
