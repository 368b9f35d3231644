/*
 * Shows modal message boxes and small custom dialogs that are forced above other windows, and
 * returns the button the user pressed plus any extra choices made. The plain overloads put the
 * standard MessageBox on a tiny topmost owner form. Each richer overload builds a form by hand on
 * a fresh STA thread and lays it out from fixed pixel sizes. The caller waits on Join under a
 * shared lock, so only one custom dialog is open at a time. The button handlers write DialogResult
 * to the shared static topmostForm, which holds that one open form, and closing it returns the
 * result through the waiting thread.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Management;
using System.Linq;
using System.Threading;

namespace Eu.Teltaza.MilleCommons.Utility
{
    /// <summary>
    /// Static helper with no instance state; the only shared state is the current custom form and
    /// the lock that serialises the threads that show it.
    /// </summary>
    public static class TopMostMessageBox
    {
        /// <summary>
        /// The custom form currently open. Every click handler below sets DialogResult on this
        /// field rather than on the sender's form, so it must point at the dialog being shown; the
        /// lock around each thread start keeps a second dialog from replacing it while the first is
        /// open.
        /// </summary>
        private static System.Windows.Forms.Form topmostForm;

        /// <summary>
        /// Delegates to the three-argument overload with an empty title and a single OK button.
        /// </summary>
        public static System.Windows.Forms.DialogResult Show(string message)
        {
            return Show(message, string.Empty, System.Windows.Forms.MessageBoxButtons.OK);
        }

        /// <summary>
        /// Delegates to the three-argument overload with a single OK button.
        /// </summary>
        public static System.Windows.Forms.DialogResult Show(string message, string title)
        {
            return Show(message, title, System.Windows.Forms.MessageBoxButtons.OK);
        }

        /// <summary>
        /// Shows the standard MessageBox owned by a 1x1 topmost form, so the box appears above
        /// other windows. message must not be null, because its Length is read before truncation.
        /// </summary>
        public static System.Windows.Forms.DialogResult Show(string message, string title, System.Windows.Forms.MessageBoxButtons buttons)
        {
            // This local shadows the static topmostForm field, so this overload leaves the field
            // untouched and needs no lock or extra thread.
            using (Form topmostForm = new Form())
            {
                // Create a tiny form that is effectively invisible
                // to serve as the owner of the real message box.
                topmostForm.Size = new System.Drawing.Size(1, 1);
                topmostForm.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                // VirtualScreen is the bounding rectangle of all monitors together, so its edges
                // come from the whole desktop rather than the primary screen only.
                var rect = System.Windows.Forms.SystemInformation.VirtualScreen;
                topmostForm.Location = new System.Drawing.Point(rect.Bottom + 10, rect.Right + 10);
                topmostForm.Show();

                // Show our modal dialog and report its result.
                topmostForm.Focus();
                topmostForm.BringToFront();
                // An owned window is kept above its owner, so making the owner topmost also lifts
                // the message box passed this owner over other applications' windows.
                topmostForm.TopMost = true;

                // Caps the text at 60000 characters and marks the cut with " [...]"; for example,
                // a 70000-character message is shown as its first 60000 characters followed by
                // that marker.
                string messageTruncated = message.Length <= 60000 ? message : message.Substring(0, 60000) + " [...]";

                // The owner is disposed as soon as this call returns, because the using block ends
                // here.
                return System.Windows.Forms.MessageBox.Show(topmostForm, messageTruncated, title, buttons);
            }
        }

        /// <summary>
        /// Same as the three-argument overload, with the extra icon passed through to
        /// MessageBox.Show.
        /// </summary>
        public static System.Windows.Forms.DialogResult Show(string message, string title, System.Windows.Forms.MessageBoxButtons buttons, System.Windows.Forms.MessageBoxIcon icon)
        {
            using (Form topmostForm = new Form())
            {
                // Create a tiny form that is effectively invisible
                // to serve as the owner of the real message box.
                topmostForm.Size = new System.Drawing.Size(1, 1);
                topmostForm.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
                var rect = System.Windows.Forms.SystemInformation.VirtualScreen;
                topmostForm.Location = new System.Drawing.Point(rect.Bottom + 10, rect.Right + 10);
                topmostForm.Show();

                // Show our modal dialog and report its result.
                topmostForm.Focus();
                topmostForm.BringToFront();
                topmostForm.TopMost = true;

                string messageTruncated = message.Length <= 60000 ? message : message.Substring(0, 60000) + " [...]";

                return System.Windows.Forms.MessageBox.Show(topmostForm, messageTruncated, title, buttons, icon);
            }
        }
        
        /// <summary>
        /// Builds a dialog with the message, the buttons chosen by the buttons argument and a
        /// checkbox below them; the checkbox state at close is returned through isChecked. Only OK
        /// and YesNo build a form; the other values throw inside the dialog thread before anything
        /// is shown.
        /// </summary>
        public static System.Windows.Forms.DialogResult Show(string message, string title, 
                                MessageBoxButtons buttons, 
                                string checkBoxText, bool alreadyChecked, out bool isChecked)
        {
            // Holds OK until the dialog thread overwrites it with the ShowDialog result.
            DialogResult topMostMessageBoxResult = DialogResult.OK;

            // Fixed pixel sizes for the layout; tabWidth and tabHeight act as the margin and the
            // gap between rows.
            int buttonHeight = 24;
            int buttonWidth = 90;
            int formBorderHeight = 20;
            int formBorderWidth = 5;
            int tabHeight = 20;
            int tabWidth = 20;
            int mediumFontWidth = 6;

            // Written inside the thread and read only after Join, so the value set after the
            // dialog closes is the one returned.
            bool is_Checked = false;

            // The form is created, shown and disposed on this thread, and the thread is given an
            // STA apartment below, as WinForms requires for its windows.
            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                // Assigns the shared static field, so the click handlers close this form.
                using (topmostForm = new Form())
                {
                    Label label = new Label();
                    label.AutoSize = true;
                    label.BringToFront();
                    label.Text = message ;
                    label.Top = tabHeight;
                    label.Left = tabWidth;
                    topmostForm.Controls.Add(label);

                    Button buttonOk = new Button();
                    buttonOk.Height = buttonHeight;
                    buttonOk.Width = buttonWidth;
                    buttonOk.BringToFront();
                    buttonOk.Text = "Ok";
                    // Buttons sit one gap below the auto-sized label; label.Height is already
                    // measured here because AutoSize was set before the text.
                    buttonOk.Top = label.Top + label.Height + tabHeight;
                    buttonOk.Click += new EventHandler(OnButtonOkClick);

                    Button buttonYes = new Button();
                    buttonYes.Height = buttonHeight;
                    buttonYes.Width = buttonWidth;
                    buttonYes.BringToFront();
                    buttonYes.Text = "Sì";
                    buttonYes.Top = label.Top + label.Height + tabHeight;
                    buttonYes.Click += new EventHandler(OnButtonYesClick);

                    Button buttonNo = new Button();
                    buttonNo.Height = buttonHeight;
                    buttonNo.Width = buttonWidth;
                    buttonNo.BringToFront();
                    buttonNo.Text = "No";
                    buttonNo.Top = label.Top + label.Height + tabHeight;
                    buttonNo.Click += new EventHandler(OnButtonNoClick);

                    int buttonsWidths ;

                    // buttonsWidths is the horizontal room the button row needs: each 90-pixel
                    // button plus one 20-pixel gap on each side and between them. For OK that is
                    // 90 + 40 = 130; for YesNo it is 180 + 60 = 240.
                    switch (buttons)
                    {
                        case MessageBoxButtons.AbortRetryIgnore:
                            buttonsWidths = 3 * buttonWidth + 4 * tabWidth;
                            throw new NotImplementedException();
                        case MessageBoxButtons.OK:
                            buttonsWidths = buttonWidth + 2 * tabWidth;
                            topmostForm.Controls.Add(buttonOk);
                            break;
                        case MessageBoxButtons.OKCancel:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            throw new NotImplementedException();
                        case MessageBoxButtons.RetryCancel:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            throw new NotImplementedException();
                        case MessageBoxButtons.YesNo:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            topmostForm.Controls.Add(buttonYes);
                            topmostForm.Controls.Add(buttonNo);
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            buttonsWidths = 3 * buttonWidth + 4 * tabWidth;
                            throw new NotImplementedException();
                        // Any other value adds no button and needs no width.
                        default:
                            buttonsWidths = 0;
                            break;
                    }

                    int labelWidth = label.Width + 2 * tabWidth;
                    // The form is as wide as the wider of the button row and the label plus
                    // margins, plus one more gap and the border. A 200-pixel label gives 240,
                    // which beats 130 for OK, so the form is 240 + 20 + 5 = 265 wide.
                    int formWidth = (buttonsWidths > labelWidth ? buttonsWidths : labelWidth) + tabWidth + formBorderWidth;

                    CheckBox checkBox = new CheckBox();
                    checkBox.Text = checkBoxText ;
                    checkBox.BringToFront();
                    checkBox.Checked = alreadyChecked;
                    // The checkbox goes one gap below the button row; all three buttons share the
                    // same Top, so buttonOk serves for either layout.
                    checkBox.Top = buttonOk.Top + buttonOk.Height + tabHeight;
                    checkBox.Left = tabWidth ;
                    checkBox.Width = formWidth - 2 * tabWidth;
                    checkBox.Height = 16 * Convert.ToInt16(Math.Ceiling(Convert.ToDouble(checkBox.Text.Length) * mediumFontWidth / checkBox.Width));

                    topmostForm.Controls.Add(checkBox);

                    topmostForm.Text = title;
                    topmostForm.ControlBox = false;
                    topmostForm.ShowIcon = false;
                    topmostForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
                    topmostForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                    topmostForm.Width = formWidth;
                    // The form height runs from the top of the checkbox area down to its bottom,
                    // plus one gap and the border allowance.
                    topmostForm.Height = checkBox.Top + checkBox.Height + tabHeight + formBorderHeight;

                    // A lone OK is centred; Yes ends half a gap left of centre and No starts half
                    // a gap right of it. In a 265-pixel form OK is at 87, Yes at 32 and No at 142.
                    buttonOk.Left = (topmostForm.Width - buttonOk.Width) / 2;
                    buttonYes.Left = (topmostForm.Width - tabWidth) / 2 - buttonOk.Width;
                    buttonNo.Left = (topmostForm.Width + tabWidth) / 2;

                    // Re-asserts topmost state every time the form is activated.
                    topmostForm.Activated += new EventHandler(topmostForm_Activated);

                    // Blocks this dialog thread until a button handler sets DialogResult, which
                    // closes the modal form.
                    topMostMessageBoxResult = topmostForm.ShowDialog();

                    // Read before the using block disposes the form and its controls.
                    is_Checked = checkBox.Checked;
                }
            });

            // Holding the lock through Join keeps a second custom dialog from starting, and from
            // overwriting the static topmostForm, until this one has closed.
            lock (locker)
            {
                // The apartment state must be set before Start; it cannot be changed once the
                // thread runs.
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                // The caller blocks here until the dialog thread ends, so the captured locals hold
                // their final values below.
                thread.Join();
            }

            isChecked = is_Checked;
            return topMostMessageBoxResult;
        }

        /// <summary>
        /// Builds a dialog with the message, an optional clickable link and the buttons; clicking
        /// the link passes url to Process.Start. Only OK and YesNo build a form; the other values
        /// throw inside the dialog thread.
        /// </summary>
        public static System.Windows.Forms.DialogResult Show(string message, string title,
                            MessageBoxButtons buttons, 
                            string url, string urlDescription)
        {
            DialogResult topMostMessageBoxResult = DialogResult.OK;

            int buttonHeight = 24;
            int buttonWidth = 90;
            int formBorderHeight = 20;
            int formBorderWidth = 5;
            int tabHeight = 20;
            int tabWidth = 20;

            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                using (topmostForm = new Form())
                {
                    Label label = new Label();
                    label.AutoSize = true;
                    label.BringToFront();
                    label.Text = message;
                    label.Top = tabHeight;
                    label.Left = tabWidth;
                    topmostForm.Controls.Add(label);

                    // The LinkLabel is created and added even when url is empty; in that case it
                    // keeps its default text and position, and its height still counts in where
                    // the buttons go.
                    LinkLabel link = new LinkLabel();
                    if (!string.IsNullOrEmpty(url))
                    {
                        link.Text = urlDescription;
                        // The target is kept in Tag, where link_LinkClicked reads it back.
                        link.Tag = url;
                        link.AutoSize = true;
                        link.LinkClicked += new LinkLabelLinkClickedEventHandler(link_LinkClicked);
                        // Places the link 20 pixels below the label, at the left margin.
                        link.Location = new Point(tabWidth, label.Top + label.Height + 20);
                    }

                    Button buttonOk = new Button();
                    buttonOk.Height = buttonHeight;
                    buttonOk.Width = buttonWidth;
                    buttonOk.BringToFront();
                    buttonOk.Text = "Ok";
                    // The button row starts below the label and the link, plus a 5-pixel pad and
                    // one gap.
                    buttonOk.Top = label.Top + label.Height + link.Height + 5 + tabHeight;
                    buttonOk.Click += new EventHandler(OnButtonOkClick);

                    Button buttonYes = new Button();
                    buttonYes.Height = buttonHeight;
                    buttonYes.Width = buttonWidth;
                    buttonYes.BringToFront();
                    buttonYes.Text = "Sì";
                    buttonYes.Top = buttonOk.Top;
                    buttonYes.Click += new EventHandler(OnButtonYesClick);

                    Button buttonNo = new Button();
                    buttonNo.Height = buttonHeight;
                    buttonNo.Width = buttonWidth;
                    buttonNo.BringToFront();
                    buttonNo.Text = "No";
                    buttonNo.Top = buttonOk.Top;
                    buttonNo.Click += new EventHandler(OnButtonNoClick);

                    int buttonsWidths ;

                    switch (buttons)
                    {
                        case MessageBoxButtons.AbortRetryIgnore:
                            buttonsWidths = 3 * buttonWidth + 4 * tabWidth;
                            throw new NotImplementedException();
                        case MessageBoxButtons.OK:
                            buttonsWidths = buttonWidth + 2 * tabWidth;
                            topmostForm.Controls.Add(buttonOk);
                            break;
                        case MessageBoxButtons.OKCancel:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            throw new NotImplementedException();
                        case MessageBoxButtons.RetryCancel:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            throw new NotImplementedException();
                        case MessageBoxButtons.YesNo:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            topmostForm.Controls.Add(buttonYes);
                            topmostForm.Controls.Add(buttonNo);
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            buttonsWidths = 3 * buttonWidth + 4 * tabWidth;
                            throw new NotImplementedException();
                        default:
                            buttonsWidths = 0;
                            break;
                    }

                    int labelWidth = label.Width + 2 * tabWidth;
                    int formWidth = (buttonsWidths > labelWidth ? buttonsWidths : labelWidth) + tabWidth + formBorderWidth;

                    topmostForm.Controls.Add(link);

                    topmostForm.Height += link.Height + 20;
                    // Widens the form when the link's right edge plus margin and border reaches
                    // past the width worked out from the label and buttons.
                    formWidth = Math.Max(formWidth, link.Width + link.Left + tabWidth + formBorderWidth);

                    topmostForm.Text = title;
                    topmostForm.ControlBox = false;
                    topmostForm.ShowIcon = false;
                    topmostForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
                    topmostForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                    topmostForm.Width = formWidth;
                    // The height is set from the bottom of the button row, plus 20 pixels and the
                    // border allowance.
                    topmostForm.Height = buttonOk.Top + buttonOk.Height + 20 + formBorderHeight;

                    buttonOk.Left = (topmostForm.Width - buttonOk.Width) / 2;
                    buttonYes.Left = (topmostForm.Width - tabWidth) / 2 - buttonOk.Width;
                    buttonNo.Left = (topmostForm.Width + tabWidth) / 2;

                    topmostForm.Activated += new EventHandler(topmostForm_Activated);

                    // Blocks until a click handler sets DialogResult on the form.
                    topMostMessageBoxResult = topmostForm.ShowDialog();
                }
            });

            lock (locker)
            {
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                thread.Join();
            }

            return topMostMessageBoxResult;
        }

        /// <summary>
        /// Builds a dialog with a scrollable message, a group of radio options, an optional link
        /// and a checkbox whose availability follows the selected option. It returns the index of
        /// the checked option and whether the checkbox was ticked. radioItemArray must have at
        /// least one item, and isItemWithCheckArray must be at least as long, because both are
        /// indexed together.
        /// </summary>
        public static System.Windows.Forms.DialogResult Show(
            string message, string title, 
            string[] radioItemArray, bool[] isItemWithCheckArray,
            string checkBoxText, bool alreadyChecked, 
            out int selectedRadioOptionIndex, out bool isChecked,
            string url = "", int formWidth = -1, bool justify = true)
        {
            DialogResult topMostMessageBoxResult = DialogResult.OK;
            // The button set is fixed, so only the OK path of the switch below is ever taken here.
            MessageBoxButtons buttons = MessageBoxButtons.OK;

            int buttonHeight = 24;
            int buttonWidth = 90;
            int formBorderHeight = 20;
            int formBorderWidth = 5;
            int tabHeight = 20;
            int tabWidth = 20;
            // Assumed average character width in pixels, used to estimate how many lines the
            // checkbox text wraps to.
            int mediumFontWidth = 6;

            bool _isChecked = false;
            // Starts at 0, which is also the option checked by default before the dialog opens.
            int _selectedRadioOptionIndex = 0;

            int nextControlTop = tabHeight;

            // A caller-given width switches to wider 30-pixel margins and is raised to at least 2
            // * 30 + 100 = 160; for example, a request for 100 becomes 160.
            if (formWidth != -1)
            {
                tabWidth = 30;

                if (formWidth < (2 * tabWidth + 100))
                {
                    formWidth = (2 * tabWidth + 100);
                }
            }


            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                using (topmostForm = new Form())
                {
                    // Child controls inherit the form's font, so later label and radio sizes are
                    // measured in this font.
                    topmostForm.Font = new Font(FontFamily.GenericSansSerif, 9);

                    // The label sits at 0,0 inside its scrolling panel; the panel supplies the
                    // margins.
                    Label label = new Label { AutoSize = true, Text = message, Top = 0, Left = 0 };

                    if (formWidth != -1)
                    {
                        // Equal minimum and maximum widths fix the auto-sized label's width, so
                        // its text wraps and only the height grows. With formWidth 400 and
                        // 30-pixel margins the label is 310 wide.
                        label.MinimumSize = new Size(width: formWidth - 3 * tabWidth, height: 0);
                        label.MaximumSize = new Size(width: formWidth - 3 * tabWidth, height: 0);
                    }


                    label.BringToFront();

                    Panel labelContainer = new Panel { Top = nextControlTop, Left = tabWidth, Width = label.Width, AutoScroll = true };
                    labelContainer.BringToFront();
                    labelContainer.Controls.Add(label);
                    topmostForm.Controls.Add(labelContainer);

                    // The panel shows the whole label up to 450 pixels tall; taller text scrolls
                    // inside it. A 600-pixel label gives a 450-pixel panel, and a 120-pixel label
                    // gives a 120-pixel panel.
                    labelContainer.Height = (label.Top + label.Height) > 450 ? 450 : (label.Top + label.Height);

                    labelContainer.VerticalScroll.Visible = true;

                    // The single & evaluates both sides; Justify(15) is applied only when a width
                    // was supplied and justify is true.
                    if (formWidth != -1 & justify) label.Justify(15);

                    nextControlTop = labelContainer.Top + labelContainer.Height + tabHeight;

                    // The option panel starts 50 pixels tall and grows by 30 for each option in
                    // the loop below.
                    Panel radioContainer = new Panel { Top = nextControlTop, Left = tabWidth, Height = 50 };

                    if (formWidth == -1)
                    {
                        // With no width given, this uses the new form's current default width,
                        // since the form has not been sized yet.
                        radioContainer.Width = topmostForm.Width - (2 * tabWidth);
                    }
                    else
                    {
                        radioContainer.Width = formWidth - (3 * tabWidth);
                    }

                    radioContainer.BringToFront();
                    topmostForm.Controls.Add(radioContainer);

                    RadioButton[] radioButtonArray = new RadioButton[radioItemArray.Length];
                    for (int i = 0; i < radioItemArray.Length; i++)
                    {
                        radioButtonArray[i] = new RadioButton
                        {
                            Text = radioItemArray[i],
                            AutoSize = true,
                            Location = new Point(tabWidth, i * 30),
                            Tag = isItemWithCheckArray[i].ToString()
                        };

                        radioButtonArray[i].CheckedChanged += new EventHandler(radioButtonArray_CheckedChanged);

                        radioContainer.Controls.Add(radioButtonArray[i]);

                        // Three options give 50 + 3 * 30 = 140 pixels of panel height.
                        radioContainer.Height += 30;

                        // Widens the panel to fit the widest option including its indent.
                        if (radioButtonArray[i].Width + radioButtonArray[i].Left > radioContainer.Width)
                            radioContainer.Width = radioButtonArray[i].Width + radioButtonArray[i].Left;
                    }
                    // Throws when radioItemArray is empty. Checking the first option raises
                    // CheckedChanged, but the checkbox is not on the form yet, so its initial
                    // Enabled is set separately from isItemWithCheckArray[0] further down.
                    radioButtonArray[0].Checked = true;
                    nextControlTop = radioContainer.Top + radioContainer.Height + tabHeight;

                    if (!string.IsNullOrEmpty(url))
                    {
                        LinkLabel link = new LinkLabel { Text = "Link per ulteriori Informazioni", Tag = url, AutoSize = true };
                        link.LinkClicked += new LinkLabelLinkClickedEventHandler(link_LinkClicked);
                        // The link goes at the bottom of the option panel, and the panel then
                        // grows by the link's height so the link stays inside it.
                        link.Location = new Point(tabWidth, radioContainer.Height - link.Height);
                        radioContainer.Controls.Add(link);

                        radioContainer.Height += link.Height;
                        if (link.Width + link.Left > radioContainer.Width)
                            radioContainer.Width = link.Width + link.Left;
                    }

                    int buttonsTop = nextControlTop;

                    Button buttonOk = new Button { Height = buttonHeight, Width = buttonWidth, Text = "Ok", Top = buttonsTop };
                    buttonOk.BringToFront();
                    buttonOk.Click += new EventHandler(OnButtonOkClick);

                    Button buttonCancel = new Button { Height = buttonHeight, Width = buttonWidth, Text = "Cancel", Top = buttonsTop };
                    buttonCancel.BringToFront();
                    buttonCancel.Click += new EventHandler(OnButtonCancelClick);

                    Button buttonYes = new Button { Height = buttonHeight, Width = buttonWidth, Text = "Sì", Top = buttonsTop };
                    buttonYes.BringToFront();
                    buttonYes.Click += new EventHandler(OnButtonYesClick);

                    Button buttonNo = new Button { Height = buttonHeight, Width = buttonWidth, Text = "No", Top = buttonsTop };
                    buttonNo.BringToFront();
                    buttonNo.Click += new EventHandler(OnButtonNoClick);

                    int buttonsWidths;

                    // buttons is always OK here, so only the OK button is added and buttonsWidths
                    // is 90 + 2 * tabWidth.
                    switch (buttons)
                    {
                        case MessageBoxButtons.AbortRetryIgnore:
                            buttonsWidths = 3 * buttonWidth + 4 * tabWidth;
                            throw new NotImplementedException();
                        case MessageBoxButtons.OK:
                            buttonsWidths = buttonWidth + 2 * tabWidth;
                            topmostForm.Controls.Add(buttonOk);
                            break;
                        case MessageBoxButtons.OKCancel:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            topmostForm.Controls.Add(buttonOk);
                            topmostForm.Controls.Add(buttonCancel);
                            break;
                        case MessageBoxButtons.RetryCancel:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            throw new NotImplementedException();
                        case MessageBoxButtons.YesNo:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            topmostForm.Controls.Add(buttonYes);
                            topmostForm.Controls.Add(buttonNo);
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            buttonsWidths = 3 * buttonWidth + 4 * tabWidth;
                            throw new NotImplementedException();
                        default:
                            buttonsWidths = 0;
                            break;
                    }

                    nextControlTop = buttonsTop + buttonHeight + tabHeight;

                    int labelWidth = label.Width + 2 * tabWidth;
                    int radioPanelWidth = radioContainer.Width + 2 * tabWidth;
                    // With no width given, the form width is the widest of the button row, the
                    // message and the option panel, each with margins, plus one gap and the
                    // border.
                    if (formWidth == -1)
                    {
                        int computedFormWidthForButtons = buttonsWidths > labelWidth ? buttonsWidths : labelWidth;
                        computedFormWidthForButtons = computedFormWidthForButtons > radioPanelWidth ? computedFormWidthForButtons : radioPanelWidth;
                        formWidth = computedFormWidthForButtons + tabWidth + formBorderWidth;
                    }

                    // The checkbox is shown only when at least one option allows it.
                    bool isWithCheck = false;
                    for (int i = 0; i < isItemWithCheckArray.Length; i++)
                    {
                        if (isItemWithCheckArray[i])
                        {
                            isWithCheck = true;
                            break;
                        }
                    }

                    // Enabled follows the first option because that option starts checked; Tag
                    // keeps the caller's initial state so it can be restored when an allowing
                    // option is chosen again.
                    CheckBox checkBox = new CheckBox()
                    {
                        Visible = isWithCheck,
                        Enabled = isItemWithCheckArray[0],
                        Text = checkBoxText,
                        Checked = alreadyChecked,
                        Tag = alreadyChecked.ToString(),
                        Top = nextControlTop,
                        Left = tabWidth,
                    };

                    if (formWidth == -1)
                    {
                        checkBox.Width = formWidth - 2 * tabWidth;
                    }
                    else
                    {
                        checkBox.Width = formWidth - 3 * tabWidth;
                    }

                    // Same line estimate as the other checkbox dialog: 16 pixels per wrapped line
                    // at about 6 pixels per character.
                    checkBox.Height = 16 * Convert.ToInt16(Math.Ceiling(Convert.ToDouble(checkBox.Text.Length) * mediumFontWidth / checkBox.Width));

                    // A hidden checkbox is never added to the form, so it takes no vertical space
                    // and the handler never finds it.
                    if (isWithCheck)
                    {
                        checkBox.BringToFront();
                        topmostForm.Controls.Add(checkBox);
                        nextControlTop = checkBox.Top + checkBox.Height + tabHeight;
                    }

                    topmostForm.Text = title;
                    topmostForm.ControlBox = false;
                    topmostForm.ShowIcon = false;
                    topmostForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
                    topmostForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                    topmostForm.Width = formWidth;
                    // The height runs from the last row placed, held in nextControlTop, plus one
                    // gap and the border allowance.
                    topmostForm.Height = nextControlTop + tabHeight + formBorderHeight;

                    buttonOk.Left = (topmostForm.Width - buttonOk.Width) / 2;
                    buttonYes.Left = (topmostForm.Width - tabWidth) / 2 - buttonOk.Width;
                    buttonNo.Left = (topmostForm.Width + tabWidth) / 2;

                    // The message panel is stretched to the right edge of the form, 5 pixels
                    // narrower while its vertical scrollbar reports visible.
                    labelContainer.Width = topmostForm.Width - labelContainer.Left;
                    if (labelContainer.VerticalScroll.Visible)
                        labelContainer.Width -= 5;

                    topmostForm.Activated += new EventHandler(topmostForm_Activated);

                    topMostMessageBoxResult = topmostForm.ShowDialog();

                    // Reports true only when the checkbox was shown, enabled for the chosen option
                    // and ticked.
                    _isChecked = isWithCheck && checkBox.Enabled && checkBox.Checked;

                    // Takes the first checked option; radio buttons in one container exclude each
                    // other, so there is at most one.
                    for (int i = 0; i < radioItemArray.Length; i++)
                    {
                        if (radioButtonArray[i].Checked)
                        {
                            _selectedRadioOptionIndex = i;
                            break;
                        }
                    }
                }
            });

            lock (locker)
            {
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                thread.Join();
            }

            isChecked = _isChecked;

            selectedRadioOptionIndex = _selectedRadioOptionIndex;

            return topMostMessageBoxResult;
        }

        /// <summary>
        /// Builds a dialog with a scrollable message, a titled group of radio options, optional
        /// text boxes beside some options, and buttons whose captions can be replaced. It returns
        /// the checked option's index and the text typed beside it. optionalTextBoxLengthArray must
        /// have the same length as radioItemArray, because each is indexed by the other's
        /// positions.
        /// </summary>
        public static System.Windows.Forms.DialogResult Show(
            string message, string title,
            string[] radioItemArray, int[] optionalTextBoxLengthArray,
            out int selectedItemIndex, out string selectedItemTypedText,
            MessageBoxButtons buttons = MessageBoxButtons.OK,
            string[] buttonsText = null,
            int defaultItemIndex = 0, string defaultItemText = "",
            string url = "")
        {
            DialogResult topMostMessageBoxResult = DialogResult.OK;

            int formBorderHeight = 20;
            int formBorderWidth = 5;
            int tabHeight = 30;
            int tabWidth = 20;

            // Stays -1 when no option is checked at close, for example when defaultItemIndex was
            // out of range and the user chose none.
            int _selectedRadioOptionIndex = -1;
            string _selectedRadioOptionText = string.Empty;

            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                using (topmostForm = new Form())
                {
                    // Tab order is numbered as controls are created: the option group, then the
                    // link, then the button panel and its buttons.
                    int tabIndex = 0;

                    topmostForm.Font = new Font("Arial", 10);

                    Label label = new Label { AutoSize = true, Text = message, Top = 0, Left = tabWidth };
                    label.BringToFront();

                    Panel labelContainer = new Panel { Top = tabHeight, Left = label.Left, Width = label.Width, Height = label.Top + label.Height > 450 ? 450 : label.Top + label.Height, AutoScroll = true };
                    labelContainer.VerticalScroll.Visible = true;
                    labelContainer.BringToFront();
                    labelContainer.Controls.Add(label);
                    labelContainer.TabStop = false;
                    topmostForm.Controls.Add(labelContainer);

                    // The GroupBox gets a monospace font that its radio buttons inherit; its
                    // starting width uses the new form's default width, and its height grows as
                    // options are added.
                    GroupBox radioContainer = new GroupBox { Top = labelContainer.Top + labelContainer.Height, Left = tabWidth, Width = topmostForm.Width - 2 * tabWidth, Height = tabHeight * 2, Font = new Font(FontFamily.GenericMonospace, 10) };
                    radioContainer.BringToFront();
                    radioContainer.TabStop = true;
                    radioContainer.TabIndex = tabIndex++;
                    topmostForm.Controls.Add(radioContainer);

                    RadioButton[] radioButtonArray = new RadioButton[radioItemArray.Length];
                    for (int i = 0; i < radioItemArray.Length; i++)
                    {
                        radioButtonArray[i] = new RadioButton
                        {
                            Text = radioItemArray[i],
                            Width = (int)(TextRenderer.MeasureText(radioItemArray[i], radioContainer.Font).Width * 1.15),
                            Location = new Point(tabWidth, tabHeight + i * tabHeight),
                            Tag = (optionalTextBoxLengthArray[i] > 0).ToString()
                        };

                        // Each option adds its own height plus 5 pixels, on top of the 60-pixel
                        // start.
                        radioContainer.Height += radioButtonArray[i].Height + 5;
                        int radioButtonSpace = radioButtonArray[i].Location.X + radioButtonArray[i].Width + 1;
                        if (radioButtonSpace > radioContainer.Width) radioContainer.Width = radioButtonSpace;

                        radioButtonArray[i].CheckedChanged += new EventHandler(radioButtonArray_CheckedChanged);

                        radioContainer.Controls.Add(radioButtonArray[i]);
                    }
                    // An out-of-range defaultItemIndex leaves every option unchecked.
                    if (0 <= defaultItemIndex && defaultItemIndex <= radioButtonArray.Count() - 1)
                        radioButtonArray[defaultItemIndex].Checked = true;

                    if (!string.IsNullOrEmpty(url))
                    {
                        LinkLabel link = new LinkLabel();
                        link.Text = "Link per ulteriori Informazioni";
                        link.Tag = url;
                        link.AutoSize = true;
                        link.LinkClicked += new LinkLabelLinkClickedEventHandler(link_LinkClicked);
                        link.Location = new Point(tabWidth, radioContainer.Height - link.Height);
                        link.TabStop = true;
                        link.TabIndex = tabIndex++;

                        radioContainer.Controls.Add(link);

                        radioContainer.Height += link.Height;
                        if (link.Width + link.Left > radioContainer.Width)
                            radioContainer.Width = link.Width + link.Left;
                    }

                    Button buttonOk = new Button();
                    buttonOk.Click += new EventHandler(OnButtonOkClick);

                    Button buttonCancel = new Button();
                    buttonCancel.Click += new EventHandler(OnButtonCancelClick);

                    Button buttonYes = new Button();
                    buttonYes.Click += new EventHandler(OnButtonYesClick);

                    Button buttonNo = new Button();
                    buttonNo.Click += new EventHandler(OnButtonNoClick);

                    // The panel is sized from a button's default height plus a 10-pixel pad, one
                    // gap below the option group.
                    Panel buttonsPanel = new Panel { Height = buttonOk.Height + 10, Top = radioContainer.Top + radioContainer.Height + tabHeight };
                    buttonsPanel.TabStop = true;
                    buttonsPanel.TabIndex = tabIndex++;
                    topmostForm.Controls.Add(buttonsPanel);

                    switch (buttons)
                    {
                        case MessageBoxButtons.OK:
                            buttonsPanel.Controls.Add(buttonOk);
                            buttonOk.TabIndex = tabIndex++;
                            // A null buttonsText, or a null or empty entry, falls back to the
                            // default caption; when buttonsText is given it needs an entry at
                            // every index the chosen button set reads.
                            buttonOk.Text = buttonsText?[0]?.Length > 0 ?  buttonsText?[0] : "Ok";
                            topmostForm.AcceptButton = buttonOk ;
                            break;
                        case MessageBoxButtons.OKCancel:
                            buttonsPanel.Controls.Add(buttonOk);
                            buttonsPanel.Controls.Add(buttonCancel);
                            buttonOk.TabIndex = tabIndex++;
                            buttonCancel.TabIndex = tabIndex++;
                            buttonOk.Text = buttonsText?[0]?.Length > 0 ? buttonsText?[0] : "Ok";
                            buttonCancel.Text = buttonsText?[1]?.Length > 0 ? buttonsText?[1] : "Cancel";
                            topmostForm.AcceptButton = buttonOk;
                            break;
                        case MessageBoxButtons.YesNo:
                            buttonsPanel.Controls.Add(buttonYes);
                            buttonsPanel.Controls.Add(buttonNo);
                            buttonYes.TabIndex = tabIndex++;
                            buttonNo.TabIndex = tabIndex++;
                            buttonYes.Text = buttonsText?[0]?.Length > 0 ? buttonsText?[0] : "Sì";
                            buttonNo.Text = buttonsText?[1]?.Length > 0 ? buttonsText?[1] : "No";
                            topmostForm.AcceptButton = buttonYes;
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            buttonsPanel.Controls.Add(buttonYes);
                            buttonsPanel.Controls.Add(buttonNo);
                            buttonsPanel.Controls.Add(buttonCancel);
                            buttonYes.TabIndex = tabIndex++;
                            buttonNo.TabIndex = tabIndex++;
                            buttonCancel.TabIndex = tabIndex++;
                            buttonYes.Text = buttonsText?[0]?.Length > 0 ? buttonsText?[0] : "Sì";
                            buttonNo.Text = buttonsText?[1]?.Length > 0 ? buttonsText?[1] : "No";
                            buttonCancel.Text = buttonsText?[2]?.Length > 0 ? buttonsText?[2] : "Cancel";
                            topmostForm.AcceptButton = buttonYes;
                            break;
                        case MessageBoxButtons.RetryCancel:
                            throw new NotImplementedException();
                        case MessageBoxButtons.AbortRetryIgnore:
                            throw new NotImplementedException();
                        default:
                            // Any other value adds no button.
                            buttonsPanel.Width = 0;
                            break;
                    }

                    // All buttons get the width of the widest caption plus 30 pixels, so they
                    // match in size.
                    int buttonMaxWidth = 0;
                    foreach (Button item in buttonsPanel.Controls.OfType<Button>())
                    {
                        int buttonTextWidth = TextRenderer.MeasureText(item.Text, item.Font).Width + 30;
                        if (buttonTextWidth > buttonMaxWidth) buttonMaxWidth = buttonTextWidth;
                    }

                    int left = tabWidth;
                    // Lays the buttons out left to right in the order they were added, with one
                    // gap before each.
                    foreach (Button item in buttonsPanel.Controls.OfType<Button>())
                    {
                        item.Width = buttonMaxWidth;
                        item.Location = new Point(left, 0);
                        item.BringToFront(); 
                        left = left + item.Width + tabWidth;
                    }

                    // The panel width is n buttons plus n + 1 gaps; two 80-pixel buttons give 160
                    // + 60 = 220.
                    buttonsPanel.Width = buttonMaxWidth * buttonsPanel.Controls.OfType<Button>().Count() + tabWidth * (buttonsPanel.Controls.OfType<Button>().Count() + 1);

                    // Entries stay null for options without a text box, which is why the result
                    // read below uses ?.
                    TextBox[] textBoxArray = new TextBox[radioItemArray.Length];
                    for (int i = 0; i < optionalTextBoxLengthArray.Length; i++)
                    {
                        if (optionalTextBoxLengthArray[i] > 0)
                        {
                            // The box shares its option's Top; textBoxArray_TextChanged relies on
                            // this to find the option to check.
                            textBoxArray[i] = new TextBox { Top = radioButtonArray[i].Top, Left = radioButtonArray[i].Left + radioButtonArray[i].Width, Width = optionalTextBoxLengthArray[i] };

                            // Only the default option's box is pre-filled with defaultItemText.
                            if (i == defaultItemIndex)
                                textBoxArray[i].Text = defaultItemText;

                            int radioButtonSpace = radioButtonArray[i].Left + radioButtonArray[i].Width + textBoxArray[i].Width + tabWidth;
                            if (radioButtonSpace > radioContainer.Width) radioContainer.Width = radioButtonSpace;

                            // Attached after the text is set, so filling in the default text does
                            // not raise the handler while the box has no parent yet.
                            textBoxArray[i].TextChanged += new EventHandler(textBoxArray_TextChanged);

                            radioContainer.Controls.Add(textBoxArray[i]);
                        }
                    }

                    topmostForm.Height = buttonsPanel.Top + buttonsPanel.Height + tabHeight + formBorderHeight;

                    int labelWidth = label.Width + 2 * tabWidth;
                    int radioPanelWidth = radioContainer.Width + 2 * tabWidth;
                    // The form width is the widest of the button panel, the message and the option
                    // group, each with margins, plus one gap and the border.
                    int computedFormWidthForButtons = buttonsPanel.Width > labelWidth ? buttonsPanel.Width : labelWidth;
                    computedFormWidthForButtons = computedFormWidthForButtons > radioPanelWidth ? computedFormWidthForButtons : radioPanelWidth;

                    topmostForm.Width = computedFormWidthForButtons + tabWidth + formBorderWidth;

                    // The message panel spans the form less a margin on each side and is centred,
                    // then narrowed by 5 while its vertical scrollbar reports visible.
                    labelContainer.Width = topmostForm.Width - tabWidth * 2;
                    labelContainer.Left = (topmostForm.Width - labelContainer.Width) / 2;
                    if (labelContainer.VerticalScroll.Visible)
                        labelContainer.Width -= 5;

                    // The option group and the button panel are each centred horizontally in the
                    // final form width.
                    radioContainer.Left = (topmostForm.Width - radioContainer.Width) / 2;

                    buttonsPanel.Left = (topmostForm.Width - buttonsPanel.Width) / 2;

                    topmostForm.Text = title;
                    topmostForm.ControlBox = false;
                    topmostForm.ShowIcon = false;
                    topmostForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
                    topmostForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;

                    topmostForm.Activated += new EventHandler(topmostForm_Activated);

                    topMostMessageBoxResult = topmostForm.ShowDialog();

                    for (int i = 0; i < radioItemArray.Length; i++)
                    {
                        if (radioButtonArray[i].Checked)
                        {
                            _selectedRadioOptionIndex = i;
                            // Null when the checked option has no text box beside it.
                            _selectedRadioOptionText = textBoxArray[i]?.Text;
                            break;
                        }
                    }
                }
            });

            lock (locker)
            {
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                thread.Join();
            }

            selectedItemIndex = _selectedRadioOptionIndex;
            selectedItemTypedText = _selectedRadioOptionText;

            return topMostMessageBoxResult;
        }

        /// <summary>
        /// Shows the message with a read-only text box holding textBoxText, so the text can be
        /// selected and copied, above the buttons. Only OK and YesNo build a form; the other values
        /// throw inside the dialog thread.
        /// </summary>
        public static System.Windows.Forms.DialogResult Show(string message, string title, 
            MessageBoxButtons buttons, 
            string textBoxText)
        {
            DialogResult topMostMessageBoxResult = DialogResult.OK;

            int buttonHeight = 24;
            int buttonWidth = 90;
            int formBorderHeight = 20;
            int formBorderWidth = 5;
            int tabHeight = 20;
            int tabWidth = 20;
            // Assumed pixels per character, used to size the text box to its content.
            double mediumFontWidth = 6.2;


            System.Threading.Thread thread = new System.Threading.Thread(() =>
            {
                using (topmostForm = new Form())
                {
                    Label label = new Label();
                    label.AutoSize = true;
                    label.BringToFront();
                    label.Text = message;
                    label.Top = tabHeight;
                    label.Left = tabWidth;
                    topmostForm.Controls.Add(label);


                    TextBox textBox = new TextBox();
                    textBox.Text = textBoxText;
                    textBox.BringToFront();
                    textBox.Top = label.Top + label.Height + tabHeight;
                    textBox.Left = tabWidth;
                    textBox.Height = 16;
                    // 30 characters give 30 * 6.2 = 186 pixels; an empty text gives a width of 0.
                    textBox.Width = Convert.ToInt16(textBox.Text.Length * mediumFontWidth);
                    textBox.ReadOnly = true;

                    // Selecting all text after each key or mouse release keeps the whole read-only
                    // value ready for copying.
                    textBox.KeyUp += new KeyEventHandler(OnTextBoxKeyUp);
                    textBox.MouseUp += new MouseEventHandler(OnTextBoxMouseUp);

                    topmostForm.Controls.Add(textBox);

                    int buttonsTop = textBox.Top + textBox.Height + tabHeight;

                    Button buttonOk = new Button();
                    buttonOk.Height = buttonHeight;
                    buttonOk.Width = buttonWidth;
                    buttonOk.BringToFront();
                    buttonOk.Text = "Ok";
                    buttonOk.Top = buttonsTop;
                    buttonOk.Click += new EventHandler(OnButtonOkClick);

                    Button buttonYes = new Button();
                    buttonYes.Height = buttonHeight;
                    buttonYes.Width = buttonWidth;
                    buttonYes.BringToFront();
                    buttonYes.Text = "Sì";
                    buttonYes.Top = buttonsTop;
                    buttonYes.Click += new EventHandler(OnButtonYesClick);

                    Button buttonNo = new Button();
                    buttonNo.Height = buttonHeight;
                    buttonNo.Width = buttonWidth;
                    buttonNo.BringToFront();
                    buttonNo.Text = "No";
                    buttonNo.Top = buttonsTop;
                    buttonNo.Click += new EventHandler(OnButtonNoClick);

                    int buttonsWidths;

                    switch (buttons)
                    {
                        case MessageBoxButtons.AbortRetryIgnore:
                            buttonsWidths = 3 * buttonWidth + 4 * tabWidth;
                            throw new NotImplementedException();
                        case MessageBoxButtons.OK:
                            buttonsWidths = buttonWidth + 2 * tabWidth;
                            topmostForm.Controls.Add(buttonOk);
                            break;
                        case MessageBoxButtons.OKCancel:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            throw new NotImplementedException();
                        case MessageBoxButtons.RetryCancel:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            throw new NotImplementedException();
                        case MessageBoxButtons.YesNo:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            topmostForm.Controls.Add(buttonYes);
                            topmostForm.Controls.Add(buttonNo);
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            buttonsWidths = 3 * buttonWidth + 4 * tabWidth;
                            throw new NotImplementedException();
                        default:
                            buttonsWidths = 0;
                            break;
                    }

                    int labelWidth = label.Width + 2 * tabWidth;
                    int textWidth = textBox.Width + 2 * tabWidth;
                    // The nested conditionals pick the largest of the button row, the label and
                    // the text box, each with margins, then add one gap and the border. Widths
                    // 130, 240 and 226 give 240 + 25 = 265.
                    int formWidth = (buttonsWidths > labelWidth ? buttonsWidths > textWidth ? buttonsWidths : textWidth
                                                                : labelWidth > textWidth ? labelWidth : textWidth) 
                                                                + tabWidth + formBorderWidth;

                    topmostForm.Text = title;
                    topmostForm.ControlBox = false;
                    topmostForm.ShowIcon = false;
                    topmostForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
                    topmostForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                    topmostForm.Width = formWidth;
                    topmostForm.Height = buttonsTop + buttonHeight + tabHeight + formBorderHeight;

                    buttonOk.Left = (topmostForm.Width - buttonOk.Width) / 2;
                    buttonYes.Left = (topmostForm.Width - tabWidth) / 2 - buttonOk.Width;
                    buttonNo.Left = (topmostForm.Width + tabWidth) / 2;

                    topmostForm.Activated += new EventHandler(topmostForm_Activated);

                    topMostMessageBoxResult = topmostForm.ShowDialog();
                }
            });

            lock (locker)
            {
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                thread.Join();
            }

            return topMostMessageBoxResult;
        }

        /// <summary>
        /// Shows a message, an optional caption and a text box for input, and an optional link
        /// above or below the box. It returns the typed text on OK or Yes, and an empty string
        /// otherwise. With OKCancel, a blank OK reopens the dialog until a value is entered or
        /// Cancel is pressed.
        /// </summary>
        public static string ShowInputBox(string message, string title,
                            MessageBoxButtons buttons,
                            string textBoxText, string textBoxLabel = "", int formWidth = -1, bool justify = true,
                            string linkText = "", bool putLinkAboveTextbox = false)
        {
            DialogResult topMostMessageBoxResult = DialogResult.OK;

            string text = string.Empty;

            int buttonHeight = 24;
            int buttonWidth = 90;
            int formBorderHeight = 20;
            int formBorderWidth = 5;
            int tabHeight = 20;
            int tabWidth = 20;

            int nextControlTop = tabHeight;

            // A caller-given width is raised to at least 2 * 20 + 100 = 140; with no width given
            // the layout is computed further down.
            if (formWidth != -1 && formWidth < (2 * tabWidth + 100))
            {
                formWidth = (2 * tabWidth + 100);
            }


            Thread thread = new Thread(() =>
            {
                using (topmostForm = new Form())
                {
                    topmostForm.Font = new Font(FontFamily.GenericSansSerif, 9);
                    Label label = new Label { AutoSize = true, Text = message, Top = nextControlTop, Left = tabWidth };

                    if (formWidth != -1)
                    {
                        // A fixed label width makes the auto-sized message wrap at formWidth - 60.
                        label.MinimumSize = new Size(width: formWidth - 3 * tabWidth, height: 0);
                        label.MaximumSize = new Size(width: formWidth - 3 * tabWidth, height: 0);
                    }

                    label.BringToFront();
                    topmostForm.Controls.Add(label);

                    // Both sides of & are evaluated; Justify(15) runs only when a width was
                    // supplied and justify is true.
                    if (formWidth != -1 & justify) label.Justify(15);

                    nextControlTop = label.Top + label.Height + tabHeight;

                    // The caption starts just above where the text box would go and is moved below
                    // when caption text is present; with no text it stays hidden.
                    var labelInput = new Label { AutoSize = true, Text = textBoxLabel, Top = nextControlTop - tabHeight + 5, Left = tabWidth };
                    labelInput.BringToFront();
                    topmostForm.Controls.Add(labelInput);
                    labelInput.Visible = !string.IsNullOrWhiteSpace(textBoxLabel);

                    TextBox textBox = new TextBox { Text = textBoxText, Left = tabWidth, Height = 16, Visible = true };

                    if (formWidth == -1)
                    {
                        // The box is 260 pixels wide when no width is given, otherwise the form
                        // width less three margins.
                        textBox.Width = 260;
                    }
                    else
                    {
                        textBox.Width = formWidth - (3 * tabWidth);
                    }

                    textBox.BringToFront();
                    topmostForm.Controls.Add(textBox);

                    var linkBelowTextbox = new LinkLabel { AutoSize = true, Text = linkText };
                    // Clicking the link puts the fixed string "PLACE_HOLDER_link_clicked" in the
                    // box and closes the dialog as OK, so that string is what ShowInputBox
                    // returns.
                    linkBelowTextbox.LinkClicked += (object sender, LinkLabelLinkClickedEventArgs e) => { textBox.Text = "PLACE_HOLDER_link_clicked"; OnButtonOkClick(sender, e); };
                    linkBelowTextbox.BringToFront();
                    topmostForm.Controls.Add(linkBelowTextbox);
                    linkBelowTextbox.Visible = !string.IsNullOrWhiteSpace(linkText);

                    // nextControlTop is the running Y position: each element placed moves it below
                    // itself. The order is link, caption, box when the link goes above, and
                    // caption, box, link otherwise.
                    if (putLinkAboveTextbox)
                    {

                        if (!string.IsNullOrWhiteSpace(linkText))
                        {
                            linkBelowTextbox.Left = tabWidth;
                            linkBelowTextbox.Top = nextControlTop;
                            nextControlTop = linkBelowTextbox.Top + linkBelowTextbox.Height + tabHeight;
                        }

                        if (!string.IsNullOrWhiteSpace(textBoxLabel))
                        {
                            labelInput.Top = nextControlTop;
                            nextControlTop = labelInput.Top + labelInput.Height + 5;
                        }

                        textBox.Top = nextControlTop;
                        nextControlTop = textBox.Top + textBox.Height + tabHeight;
                    }
                    else
                    {

                        if (!string.IsNullOrWhiteSpace(textBoxLabel))
                        {
                            labelInput.Top = nextControlTop;
                            nextControlTop = labelInput.Top + labelInput.Height + 5;
                        }

                        textBox.Top = nextControlTop;
                        nextControlTop = textBox.Top + textBox.Height + tabHeight;

                        if (!string.IsNullOrWhiteSpace(linkText))
                        {
                            // Below the box, the link is centred under it and pulled up to 5
                            // pixels past the box's bottom edge.
                            linkBelowTextbox.Left = textBox.Left + (textBox.Width - linkBelowTextbox.Width) / 2;
                            linkBelowTextbox.Top = nextControlTop - tabHeight + 5;
                            nextControlTop = linkBelowTextbox.Top + linkBelowTextbox.Height + tabHeight;
                        }

                    }

                    int buttonsTop = nextControlTop;

                    Button buttonOk = new Button { Height = buttonHeight, Width = buttonWidth, Top = buttonsTop, Text = "Ok" };
                    buttonOk.BringToFront();
                    buttonOk.Click += new EventHandler(OnButtonOkClick);

                    Button buttonYes = new Button { Height = buttonHeight, Width = buttonWidth, Top = buttonsTop, Text = "Sì" };
                    buttonYes.BringToFront();
                    buttonYes.Click += new EventHandler(OnButtonYesClick);

                    Button buttonNo = new Button { Height = buttonHeight, Width = buttonWidth, Top = buttonsTop, Text = "No" };
                    buttonNo.BringToFront();
                    buttonNo.Click += new EventHandler(OnButtonNoClick);

                    Button buttonCancel = new Button { Height = buttonHeight, Width = buttonWidth, Top = buttonsTop, Text = "Annulla" };
                    buttonCancel.BringToFront();
                    buttonCancel.Click += new EventHandler(OnButtonCancelClick);

                    int buttonsWidths;

                    switch (buttons)
                    {
                        case MessageBoxButtons.AbortRetryIgnore:
                            buttonsWidths = 3 * buttonWidth + 4 * tabWidth;
                            throw new NotImplementedException();
                        case MessageBoxButtons.OK:
                            buttonsWidths = buttonWidth + 2 * tabWidth;
                            topmostForm.Controls.Add(buttonOk);
                            topmostForm.AcceptButton = buttonOk;
                            break;
                        case MessageBoxButtons.OKCancel:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            topmostForm.Controls.Add(buttonOk);
                            topmostForm.Controls.Add(buttonCancel);
                            topmostForm.AcceptButton = buttonOk;
                            break;
                        case MessageBoxButtons.RetryCancel:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            throw new NotImplementedException();
                        case MessageBoxButtons.YesNo:
                            buttonsWidths = 2 * buttonWidth + 3 * tabWidth;
                            topmostForm.Controls.Add(buttonYes);
                            topmostForm.Controls.Add(buttonNo);
                            topmostForm.AcceptButton = buttonYes;
                            break;
                        case MessageBoxButtons.YesNoCancel:
                            buttonsWidths = 3 * buttonWidth + 4 * tabWidth;
                            throw new NotImplementedException();
                        default:
                            buttonsWidths = 0;
                            break;
                    }

                    nextControlTop = buttonsTop + buttonHeight + tabHeight;

                    // With no width given, the form width is the largest of the buttons, the
                    // message and the text box, each with margins, plus one gap and the border.
                    if (formWidth == -1)
                    {
                        int labelWidth = label.Width + 2 * tabWidth;
                        int textWidth = textBox.Width + 2 * tabWidth;
                        formWidth = (buttonsWidths > labelWidth ? buttonsWidths > textWidth ? buttonsWidths : textWidth
                                                                   : labelWidth > textWidth ? labelWidth : textWidth)
                                                                   + tabWidth + formBorderWidth;
                    }

                    topmostForm.Text = title;
                    topmostForm.ControlBox = false;
                    topmostForm.ShowIcon = false;
                    topmostForm.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
                    topmostForm.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
                    topmostForm.Height = nextControlTop + tabHeight + formBorderHeight;
                    topmostForm.Width = formWidth;

                    // OK is centred when alone; in OKCancel it takes the left slot and Cancel the
                    // right. In a 300-pixel form a lone OK is at 105, while the pair is at 50 and
                    // 160.
                    buttonOk.Left = buttons.Equals(MessageBoxButtons.OK) ? (topmostForm.Width - buttonOk.Width) / 2 : (topmostForm.Width - tabWidth) / 2 - buttonOk.Width;
                    buttonYes.Left = (topmostForm.Width - tabWidth) / 2 - buttonOk.Width;
                    buttonNo.Left = (topmostForm.Width + tabWidth) / 2;
                    buttonCancel.Left = (topmostForm.Width + tabWidth) / 2;


                    topmostForm.Activated += new EventHandler(topmostForm_Activated);

                    bool retryWithoutBlankPasswordText;

                    // The same form is shown again after a rejected entry; a form closed after
                    // ShowDialog is hidden, not disposed, until the using block ends.
                    do
                    {
                        retryWithoutBlankPasswordText = false;

                        topMostMessageBoxResult = topmostForm.ShowDialog();

                        // text changes only on OK or Yes; No and Cancel leave the empty string
                        // that was set at the start.
                        if (topMostMessageBoxResult == DialogResult.OK || topMostMessageBoxResult == DialogResult.Yes)
                            text = textBox.Text;

                        // A blank or whitespace OK in an OK/Cancel dialog shows a warning that
                        // asks for a value or Cancel, then loops to show the form again.
                        if (buttons.Equals(MessageBoxButtons.OKCancel))
                        {
                            if (topMostMessageBoxResult.Equals(DialogResult.OK)
                                && string.IsNullOrWhiteSpace(textBox.Text))
                            {
                                System.Windows.Forms.MessageBox.Show("Inserisci un valore o clicca sul tasto 'Annulla'", "ATTENZIONE");
                                retryWithoutBlankPasswordText = true;
                            }
                        }
                    } while (retryWithoutBlankPasswordText);

                }
            });


            // Serialises the dialog with every other custom overload so that they share the static
            // topmostForm one at a time.
            lock (locker)
            {
                thread.SetApartmentState(System.Threading.ApartmentState.STA);
                thread.Start();
                thread.Join();
            }

            return text;
        }

        /// <summary>
        /// Runs on every activation of a custom form and restores its topmost state, its place in
        /// the z-order and its focus.
        /// </summary>
        private static void topmostForm_Activated(object sender, EventArgs e)
        {
            var form = (Form)sender;
            form.TopMost = true;
            form.BringToFront();
            form.Focus();
        }
        private static void OnTextBoxMouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }
        private static void OnTextBoxKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            ((TextBox)sender).SelectAll();
        }
        /// <summary>
        /// Setting DialogResult on a modal form closes it, and ShowDialog then returns this value;
        /// the same holds for the three handlers below.
        /// </summary>
        private static void OnButtonOkClick(object sender, System.EventArgs e)
        {
            topmostForm.DialogResult = System.Windows.Forms.DialogResult.OK;
        }
        private static void OnButtonCancelClick(object sender, System.EventArgs e)
        {
            topmostForm.DialogResult = System.Windows.Forms.DialogResult.Cancel;
        }
        private static void OnButtonYesClick(object sender, System.EventArgs e)
        {
            topmostForm.DialogResult = System.Windows.Forms.DialogResult.Yes;
        }
        private static void OnButtonNoClick(object sender, System.EventArgs e)
        {
            topmostForm.DialogResult = System.Windows.Forms.DialogResult.No;
        }
        /// <summary>
        /// Opens the target stored in the link's Tag by passing it to Process.Start; Tag must be
        /// set, because ToString is called on it.
        /// </summary>
        private static void link_LinkClicked(object sender, EventArgs e)
        {
            LinkLabel link = (LinkLabel)sender;
            Process.Start(link.Tag.ToString());
        }
        /// <summary>
        /// When an option becomes checked, enables every checkbox directly on the form according to
        /// that option's Tag. A disabled checkbox is cleared, and an enabled one goes back to the
        /// state saved in its Tag. The option's container must sit directly on the form, or the
        /// Form cast gives null.
        /// </summary>
        private static void radioButtonArray_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            if (radioButton.Checked)
            {
                Form form = radioButton.Parent.Parent as Form;
                for (int j = 0; j < form.Controls.Count; j++)
                {
                    if (form.Controls[j].GetType() == typeof(CheckBox))
                    {
                        CheckBox checkBox = form.Controls[j] as CheckBox;
                        checkBox.Enabled = Convert.ToBoolean(radioButton.Tag);
                        if (!checkBox.Enabled)
                        {
                            checkBox.Checked = false;
                        }
                        else
                        {
                            checkBox.Checked = Convert.ToBoolean(checkBox.Tag);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Checks the option in the same container whose Top equals the edited box's Top, so typing
        /// into a box selects its option; if several match, the last one wins.
        /// </summary>
        private static void textBoxArray_TextChanged(object sender, EventArgs e)
        {
            RadioButton radioButtonLinked = (sender as Control).Parent.Controls.OfType<RadioButton>().LastOrDefault(radioButton => radioButton.Top == (sender as Control).Top);
            radioButtonLinked.Checked = true;
        }

        /// <summary>
        /// Shared by every custom overload; it is held from thread start until Join returns, which
        /// allows only one custom dialog at a time.
        /// </summary>
        private static object locker = new object();
    }
}
