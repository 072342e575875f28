using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using USBC_Wizard;

namespace USBClipboard
{
    /// <summary>
    /// The configuration wizard's window: a header, the page's panel and the Back and Next buttons.
    /// The pages draw their widgets into it; the password and the options are kept here between the pages.
    /// </summary>
    public class MainForm : Form
    {
        // Registry value, in the user's application key, of the password the copier makes its key from
        public const String RegPassword = "Password";

        public Configuration Config = new Configuration();
        public bool UsePassword = false;
        public String Password = "";
        /// <summary>
        /// OldPassPresent is set only when the constructor finds a non-empty saved password; the
        /// other three fields are defaults until the pages change them.
        /// </summary>
        public bool OldPassPresent = false;

        public String FontName = "Microsoft Sans Serif";
        public float FontSize = 10F;
        public float FontSizeSmall = 8.25F;

        public Color MainPanelText = SystemColors.ControlText;
        public Color MainPanelNoteText = Color.DimGray;
        public Color MainPanelBack = SystemColors.Control;
        public Color SummaryText = SystemColors.WindowText;
        public Color SummaryBack = SystemColors.Window;
        public Color SizeTextColor = SystemColors.WindowText;
        public Color SizeBackColor = SystemColors.Window;
        public Color SizeWarningTextColor = Color.DarkRed;
        public Color SizeWarningBackColor = Color.LightYellow;

        public Panel WatermarkPanel = new Panel();
        public Panel ExteriorTextPanel = new Panel();
        public Panel HeaderPanel = new Panel();
        public Panel InteriorTextPanel = new Panel();
        public Label TopSeparatorLabel = new Label();
        public Label TitleLabel = new Label();
        public Label SubtitleLabel = new Label();
        public Button BackButton = new Button();
        public Button NextButton = new Button();

        // The pages on the way to the current one, which is the last
        private List<Page> Pages = new List<Page>();

        /// <summary>
        /// Constructor: lays out the window, reads the saved password and shows the first page
        /// </summary>
        public MainForm()
        {
            Text = Strings.WindowCaption;
            ClientSize = new Size(500, 370);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            Font = new Font(FontName, FontSizeSmall, FontStyle.Regular);

            // The header, separator and interior panel stack down to 325, and the watermark and
            // exterior panels cover the same 0 to 325 band side by side (165 + 335 = 500). The
            // buttons sit below that in the 370-high client area.
            HeaderPanel.SetBounds(0, 0, 500, 60);
            HeaderPanel.BackColor = SystemColors.Window;
            TitleLabel.SetBounds(15, 8, 470, 20);
            TitleLabel.Font = new Font(FontName, FontSize, FontStyle.Bold);
            SubtitleLabel.SetBounds(30, 30, 460, 28);
            HeaderPanel.Controls.Add(TitleLabel);
            HeaderPanel.Controls.Add(SubtitleLabel);
            TopSeparatorLabel.SetBounds(0, 60, 500, 2);
            TopSeparatorLabel.BorderStyle = BorderStyle.Fixed3D;
            InteriorTextPanel.SetBounds(0, 70, 500, 255);
            InteriorTextPanel.BackColor = MainPanelBack;
            WatermarkPanel.SetBounds(0, 0, 165, 325);
            ExteriorTextPanel.SetBounds(165, 0, 335, 325);
            BackButton.SetBounds(300, 335, 85, 25);
            BackButton.Text = "< Back";
            // The first page has no page before it, so Back starts disabled.
            BackButton.Enabled = false;
            BackButton.Click += OnBack;
            NextButton.SetBounds(395, 335, 85, 25);
            NextButton.Click += OnNext;
            Controls.AddRange(new Control[] { HeaderPanel, TopSeparatorLabel, InteriorTextPanel,
                WatermarkPanel, ExteriorTextPanel, BackButton, NextButton });

            RegistryKey Key = null;
            // A password counts as saved only if the value exists and is a non-empty string. A
            // missing key, a missing value or an empty string leaves the password off.
            if (RegistryAccess.OpenKey(true, "", ref Key, false) && Key.GetValue(RegPassword) is String Saved && Saved.Length > 0)
            {
                UsePassword = true;
                Password = Saved;
                OldPassPresent = true;
            }
            // The key can be open even when the value test failed, so it is closed outside the
            // test.
            if (Key != null)
            {
                Key.Close();
            }

            // The first page is created after the registry read, so it is built with UsePassword
            // and Password already set.
            Pages.Add(new PasswordPage(this));
        }

        /// <summary>
        /// Next: leave the current page for a new one of the next; on the summary page, Confirm
        /// </summary>
        private void OnNext(object Sender, EventArgs EvArgs)
        {
            Page Current = Pages[Pages.Count - 1];
            if (Current is SummaryPage)
            {
                Confirm();
                return;
            }
            // The page left behind stays in the list so Back can redraw it.
            Current.Undraw();
            if (Current is PasswordPage)
            {
                // Any page other than the password and summary pages leads to the summary, so the
                // order is password, options, summary.
                Pages.Add(new OptionsPage(this));
            }
            else
            {
                Pages.Add(new SummaryPage(this));
            }
            BackButton.Enabled = true;
        }

        /// <summary>
        /// Back: leave the current page and redraw the one before it as it was left
        /// </summary>
        private void OnBack(object Sender, EventArgs EvArgs)
        {
            // On the first page Back does nothing.
            if (Pages.Count > 1)
            {
                Pages[Pages.Count - 1].Undraw();
                Pages.RemoveAt(Pages.Count - 1);
                Pages[Pages.Count - 1].Redraw();
                BackButton.Enabled = Pages.Count > 1;
            }
        }

        /// <summary>
        /// Save the configuration and the password that the copier makes its key from, then close
        /// </summary>
        public void Confirm()
        {
            // When the password is off, an empty string is written. The constructor reads that
            // back as no saved password.
            Config.Save();
            RegistryKey Key = null;
            if (RegistryAccess.CreateKey(true, "", ref Key))
            {
                Key.SetValue(RegPassword, UsePassword ? Password : "");
                Key.Close();
            }
            Close();
        }

        /// <summary>
        /// Paint a flat group box: a frame in the note colour with the title over its top line
        /// </summary>
        public void PaintTitledGroupBox(object Sender, PaintEventArgs EvArgs)
        {
            GroupBox Box = (GroupBox)Sender;
            SizeF TitleSize = EvArgs.Graphics.MeasureString(Box.Text, Box.Font);
            // Half the title height, so the frame's top line runs through the middle of the title.
            int Top = (int)(TitleSize.Height / 2);
            EvArgs.Graphics.Clear(Box.BackColor);
            using (Pen Frame = new Pen(MainPanelNoteText))
            {
                // DrawRectangle covers width + 1 by height + 1 pixels, hence the -1s to stay
                // inside the box.
                EvArgs.Graphics.DrawRectangle(Frame, 0, Top, Box.Width - 1, Box.Height - Top - 1);
            }
            using (Brush Back = new SolidBrush(Box.BackColor))
            {
                // The background is blanked behind the title at x = 6 so the frame line does not
                // show through the text.
                EvArgs.Graphics.FillRectangle(Back, 6, 0, TitleSize.Width, TitleSize.Height);
            }
            using (Brush Title = new SolidBrush(Box.ForeColor))
            {
                EvArgs.Graphics.DrawString(Box.Text, Box.Font, Title, 6, 0);
            }
        }
    }
}
