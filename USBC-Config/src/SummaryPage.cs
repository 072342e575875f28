/*
 * Shows a read-only recap of the settings chosen in the wizard before the user confirms them. The
 * constructor builds label and text box pairs on the main form's interior panel and fills each box
 * from CallerForm.Config, adding the key row only when encryption is on. The boxes are not locked;
 * instead each TextChanged event runs OnDisabled, which writes the Config values back, and each
 * Click shows a message telling the user to go back to make changes. Undraw and Redraw hide and
 * show the same set of controls.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace USBClipboard
{
    class SummaryPage : Page
    {
        private Label EncryptionTypeLabel;
        private Label CopySizeLabel;
        private Label PCKeyLabel;
        private Label ShowBalloonsLabel;
        private Label ShareFormatLabel;

        private TextBox EncryptionType;
        private TextBox MaximumSize;
        private TextBox ShowBalloons;
        private TextBox ShareFormat;

        /// <summary>
        /// Shows only whether a custom or a default key is in use, never a key value.
        /// </summary>
        private TextBox PCKey;
        public SummaryPage(MainForm Caller)
        {
            // CallerForm must be set before DrawBasePage, which writes the form's title and button
            // text.
            CallerForm = Caller;
            DrawBasePage();

            EncryptionTypeLabel = new Label();
            EncryptionTypeLabel.Text = Strings.EncryptionSelectTitle;
            EncryptionTypeLabel.Font = new Font(CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            EncryptionTypeLabel.ForeColor = CallerForm.MainPanelText;
            EncryptionTypeLabel.Location = new Point(25, 20);
            EncryptionTypeLabel.AutoSize = true;
            EncryptionTypeLabel.Visible = true;
            EncryptionTypeLabel.Show();
            CallerForm.InteriorTextPanel.Controls.Add(EncryptionTypeLabel);

            EncryptionType = new TextBox();
            EncryptionType.ForeColor = CallerForm.SummaryText;
            EncryptionType.BackColor = CallerForm.SummaryBack;
            EncryptionType.Location = new Point(150, 17);
            EncryptionType.Size = new Size(315, 30);
            EncryptionType.TextAlign = HorizontalAlignment.Left;
            EncryptionType.Visible = true;
            EncryptionType.Show();
            // Typing triggers OnDisabled, which restores the value from Config; clicking shows a
            // warning.
            EncryptionType.TextChanged += OnDisabled;
            EncryptionType.Click += OnClicked;
            CallerForm.InteriorTextPanel.Controls.Add(EncryptionType);
            
            CopySizeLabel = new Label();
            CopySizeLabel.Text = Strings.MaximumCopySize;
            CopySizeLabel.Font = new Font(CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            CopySizeLabel.ForeColor = CallerForm.MainPanelText;
            CopySizeLabel.Location = new Point(25, 48);
            CopySizeLabel.AutoSize = true;
            CopySizeLabel.Visible = true;
            CopySizeLabel.Show();
            CallerForm.InteriorTextPanel.Controls.Add(CopySizeLabel);
            
            MaximumSize = new TextBox();
            MaximumSize.ForeColor = CallerForm.SummaryText;
            MaximumSize.BackColor = CallerForm.SummaryBack;
            MaximumSize.Location = new Point(150, 45);
            MaximumSize.Size = new Size(315, 30);
            MaximumSize.TextAlign = HorizontalAlignment.Left;
            MaximumSize.Visible = true;
            MaximumSize.TextChanged += OnDisabled;
            MaximumSize.Click += OnClicked;
            MaximumSize.Show();
            CallerForm.InteriorTextPanel.Controls.Add(MaximumSize);

            ShowBalloonsLabel = new Label();
            ShowBalloonsLabel.Text = Strings.SummaryShowBalloons;
            ShowBalloonsLabel.Font = new Font(CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            ShowBalloonsLabel.ForeColor = CallerForm.MainPanelText;
            ShowBalloonsLabel.Location = new Point(25, 76);
            ShowBalloonsLabel.AutoSize = true;
            ShowBalloonsLabel.Visible = true;
            ShowBalloonsLabel.Show();
            CallerForm.InteriorTextPanel.Controls.Add(ShowBalloonsLabel);

            ShowBalloons = new TextBox();
            ShowBalloons.ForeColor = CallerForm.SummaryText;
            ShowBalloons.BackColor = CallerForm.SummaryBack;
            ShowBalloons.Location = new Point(150, 73);
            ShowBalloons.Size = new Size(315, 30);
            ShowBalloons.TextAlign = HorizontalAlignment.Left;
            ShowBalloons.Visible = true;
            ShowBalloons.TextChanged += OnDisabled;
            ShowBalloons.Click += OnClicked;
            ShowBalloons.Show();
            CallerForm.InteriorTextPanel.Controls.Add(ShowBalloons);
            
            ShareFormatLabel = new Label();
            ShareFormatLabel.Text = Strings.SummaryShareFormat;
            ShareFormatLabel.Font = new Font(CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            ShareFormatLabel.ForeColor = CallerForm.MainPanelText;
            ShareFormatLabel.Location = new Point(25, 103);
            ShareFormatLabel.AutoSize = true;
            ShareFormatLabel.Visible = true;
            ShareFormatLabel.Show();
            CallerForm.InteriorTextPanel.Controls.Add(ShareFormatLabel);

            ShareFormat = new TextBox();
            ShareFormat.ForeColor = CallerForm.SummaryText;
            ShareFormat.BackColor = CallerForm.SummaryBack;
            ShareFormat.Location = new Point(150, 100);
            ShareFormat.Size = new Size(315, 30);
            ShareFormat.TextAlign = HorizontalAlignment.Left;
            ShareFormat.Visible = true;
            ShareFormat.TextChanged += OnDisabled;
            ShareFormat.Click += OnClicked;
            ShareFormat.Show();
            CallerForm.InteriorTextPanel.Controls.Add(ShareFormat);

            PCKeyLabel = new Label();
            PCKeyLabel.Name = "PCKeyLabel";
            PCKeyLabel.Text = Strings.ThisPCsKey;
            PCKeyLabel.Font = new Font(CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            PCKeyLabel.ForeColor = CallerForm.MainPanelText;
            PCKeyLabel.Location = new Point(25, 130);
            PCKeyLabel.AutoSize = true;
            PCKeyLabel.Visible = true;
            PCKeyLabel.Show();
            // The key label and box are always created but are only added to the panel when some
            // encryption is selected; a control with no parent isn't displayed.
            if (CallerForm.Config.Encryption() != Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_NONE) {
                CallerForm.InteriorTextPanel.Controls.Add(PCKeyLabel);
            }

            PCKey = new TextBox();
            PCKey.ForeColor = CallerForm.SummaryText;
            PCKey.BackColor = CallerForm.SummaryBack;
            // UsePassword picks between two fixed descriptions.
            if (CallerForm.UsePassword) {
                PCKey.Text = "CustomKey";
            } else {
                PCKey.Text = "DefaultKey";
            }
            PCKey.Location = new Point(150, 128);
            PCKey.Size = new Size(315, 30);
            PCKey.TextAlign = HorizontalAlignment.Left;
            PCKey.Visible = true;
            PCKey.TextChanged += OnDisabled;
            PCKey.Click += OnClicked;
            if (CallerForm.Config.Encryption() != Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_NONE) {
                CallerForm.InteriorTextPanel.Controls.Add(PCKey);
            }

            // A CopySizeMaximum of 0 means no limit; otherwise the box shows CopySizeLimit(),
            // formatted with a multiplier and followed by Bytes.
            if (CallerForm.Config.CopySizeMaximum == 0) {
                MaximumSize.Text = Strings.ChoiceNoMaximum;
            } else {
                MaximumSize.Text = Misc.FormatWithMultipliers(CallerForm.Config.CopySizeLimit(), true, false) + "Bytes";
            }

            Configuration.EncryptionType SelectedEncryptionType = CallerForm.Config.Encryption();
            // Only the single-key type gets its own text; every other type is shown as no
            // encryption.
            if (SelectedEncryptionType == Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_SINGLEKEY) {
                EncryptionType.Text = Strings.ChoiceSingleKey;
            } else {
                EncryptionType.Text = Strings.ChoiceNoEncryption;
            }

            // Reads UseBalloons() and ShareFormatWithText(), not the fields OptionsPage.Undraw
            // sets.
            ShowBalloons.Text = CallerForm.Config.UseBalloons() ? Strings.Yes : Strings.No;
            ShareFormat.Text = CallerForm.Config.ShareFormatWithText() ? Strings.Yes : Strings.No;
        }
        public override string Name() { return "Summary"; }
        public override void DrawBasePage()
        {
            // Configure the page layout
            CallerForm.WatermarkPanel.Hide();
            CallerForm.ExteriorTextPanel.Hide();
            CallerForm.HeaderPanel.Show();
            CallerForm.InteriorTextPanel.Show();
            CallerForm.TopSeparatorLabel.Show();
            CallerForm.TitleLabel.Show();
            CallerForm.SubtitleLabel.Show();
            CallerForm.NextButton.Text = Strings.ConfirmButton;
            CallerForm.BackButton.Show();

            // Initialise the text components on this page.
            CallerForm.TitleLabel.Text = Strings.SummaryTitle;
            // Quotes the Next button text set just above, so the subtitle names the confirm
            // button; that assignment must come first.
            CallerForm.SubtitleLabel.Text = Strings.SummarySubtitleClick + "\"" + CallerForm.NextButton.Text + "\"" + Strings.SummarySubtitle;
        }
        public override void Undraw()
        {
            // Unset extra controls
            PCKeyLabel.Hide();
            EncryptionTypeLabel.Hide();
            CopySizeLabel.Hide();
            EncryptionType.Hide();
            MaximumSize.Hide();
            ShowBalloonsLabel.Hide();
            ShowBalloons.Hide();
            ShareFormat.Hide();
            ShareFormatLabel.Hide();
            PCKey.Hide();
        }
        public override void Redraw()
        {
            // Redraw the base page and set extra controls
            DrawBasePage();
            // Key controls that were never added to the panel stay off screen even after Show.
            PCKeyLabel.Show();
            EncryptionTypeLabel.Show();
            CopySizeLabel.Show();
            EncryptionType.Show();
            MaximumSize.Show();
            ShowBalloonsLabel.Show();
            ShowBalloons.Show();
            ShareFormat.Show();
            ShareFormatLabel.Show();
            PCKey.Show();
        }

        private void OnDisabled(Object Sender, EventArgs E)
        {
            // Rewrites the boxes with the same values as the constructor; once a box's text
            // matches, assigning the same text again raises no further TextChanged, so the handler
            // stops.
            if (CallerForm.Config.CopySizeMaximum == 0) {
                MaximumSize.Text = Strings.ChoiceNoMaximum;
            } else {
                MaximumSize.Text = Misc.FormatWithMultipliers(CallerForm.Config.CopySizeLimit(), true, false) + "Bytes";
            }

            Configuration.EncryptionType SelectedEncryptionType = CallerForm.Config.Encryption();
            if (SelectedEncryptionType == Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_SINGLEKEY) {
                EncryptionType.Text = Strings.ChoiceSingleKey;
            } else {
                EncryptionType.Text = Strings.ChoiceNoEncryption;
            }

            ShowBalloons.Text = CallerForm.Config.UseBalloons() ? Strings.Yes : Strings.No;
            ShareFormat.Text = CallerForm.Config.ShareFormatWithText() ? Strings.Yes : Strings.No;
         }
        private void OnClicked(Object Sender, EventArgs E)
        {
            // The message puts the Back button's current text between its two halves.
            MessageBox.Show(Strings.CantChangeLeftHalf + CallerForm.BackButton.Text + Strings.CantChangeRightHalf, Strings.SummaryTitle,
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
