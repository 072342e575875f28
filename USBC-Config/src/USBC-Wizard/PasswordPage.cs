using System;
using System.Drawing;
using System.Windows.Forms;
using USBClipboard;

namespace USBC_Wizard
{
    /// <summary>
    /// This class implements a Page that requests a Password to be entered and confirmed
    /// </summary>
    class PasswordPage : Page
    {
        private RadioButton     DefaultRadio;               // Default encryption key
        private RadioButton     PasswordRadio;              // Personal Encryption key
        private Label           InfoLabel;                  // Explanation label
        private TextBox         PasswordText;               // Private Encryption key text
        private TextBox         ConfirmPasswordText;        // Verification of Private Encryption key
        private Label           EnterPassLabel;             // Label for PasswordText
        private Label           ConfirmPassLabel;           // Label for ConfirmPasswordText
        private Label           WrongPassLen;               // Label showing that user made a mistake with Encryption Key length
        private Label           PassMismatch;               // Label showing that private keys entered don't match

        /// <summary>
        /// Constructor for PasswordPage
        /// Adds a two set of radio buttons and test boxes for the two modes
        /// </summary>
        /// <param name="Caller">The parent MainForm object</param>
        public PasswordPage(MainForm Caller)
        {
            // CallerForm must be set before DrawBasePage, which reads every base panel and label
            // from it.
            CallerForm = Caller;
            DrawBasePage();

            // Default starts checked; the UsePassword branch below switches to Custom when a
            // password is already stored.
            DefaultRadio = new RadioButton();
            DefaultRadio.Text = "Default";
            DefaultRadio.Name = "DefaultRadio";
            DefaultRadio.Font = new System.Drawing.Font(CallerForm.FontName, CallerForm.FontSize, FontStyle.Regular);
            DefaultRadio.ForeColor = CallerForm.MainPanelText;
            DefaultRadio.Size = new Size(200, 25);
            DefaultRadio.Location = new System.Drawing.Point(300, 35);
            DefaultRadio.Checked = true;
            CallerForm.InteriorTextPanel.Controls.Add(DefaultRadio);

            // The text of InfoLabel depends on the mode branch below, so the label is added to the
            // panel only after that branch.
            InfoLabel = new System.Windows.Forms.Label();
            InfoLabel.Name = "InfoLabel";
            InfoLabel.Font = new System.Drawing.Font(CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            InfoLabel.ForeColor = CallerForm.MainPanelNoteText;
            InfoLabel.Location = new Point(50, 200);
            InfoLabel.AutoSize = true;
            InfoLabel.Visible = true;
            InfoLabel.Enabled = true;

            // Create a Radio Button, initially not checked, to Select the alternate case wherein user enters their own EncryptionKey
            PasswordRadio = new RadioButton();
            PasswordRadio.Text = "Custom";
            PasswordRadio.Name = "PasswordRadio";
            PasswordRadio.Font = new System.Drawing.Font(CallerForm.FontName, CallerForm.FontSize, FontStyle.Regular);
            PasswordRadio.ForeColor = CallerForm.MainPanelText;
            PasswordRadio.Size = new Size(200, 25);
            PasswordRadio.Location = new System.Drawing.Point(300, 65);

            // Create Text Labels describing the Private key entry process
            EnterPassLabel = new Label();
            EnterPassLabel.Name = "EnterPassLabel";
            EnterPassLabel.Text = "Enter Password";
            EnterPassLabel.Font = new System.Drawing.Font(CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            EnterPassLabel.ForeColor = CallerForm.MainPanelText;
            EnterPassLabel.Location = new Point(48, 20);
            EnterPassLabel.AutoSize = true;
            EnterPassLabel.Visible = false;
            EnterPassLabel.Enabled = false;
            EnterPassLabel.Show();

            // Create Encryption Key entry text box
            PasswordText = new TextBox();
            PasswordText.Name = "PasswordText";
            PasswordText.Size = new System.Drawing.Size(150, 20);
            PasswordText.Location = new System.Drawing.Point(50, 35);
            PasswordText.PasswordChar = '*';
            PasswordText.Show();

            // Create encryption key verification text label
            ConfirmPassLabel = new Label();
            ConfirmPassLabel.Name = "ConfirmPassLabel";
            ConfirmPassLabel.Text = "Confirm Password";
            ConfirmPassLabel.Font = new System.Drawing.Font(CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            ConfirmPassLabel.ForeColor = CallerForm.MainPanelText;
            ConfirmPassLabel.Location = new Point(48, 75);
            ConfirmPassLabel.AutoSize = true;
            ConfirmPassLabel.Visible = false;
            ConfirmPassLabel.Enabled = false;
            ConfirmPassLabel.Show();

            // Create encryption key verification text box
            ConfirmPasswordText = new TextBox();
            ConfirmPasswordText.Name = "ConfirmPasswordText";
            ConfirmPasswordText.Text = "";
            ConfirmPasswordText.Size = new System.Drawing.Size(150, 20);
            ConfirmPasswordText.Location = new System.Drawing.Point(50, 90);
            ConfirmPasswordText.PasswordChar = '*';
            ConfirmPasswordText.Show();

            // Create Label describing incorrect length of Encryption/Decryption key
            WrongPassLen = new Label();
            WrongPassLen.Name = "WrongPassLen";
            // This message states the same 5 to 20 character range that OnPasswordTextChanged and
            // ConfirmPassChanged test; keep them in step.
            WrongPassLen.Text = "Password length should be between 5-20 bytes.";
            WrongPassLen.Font = new System.Drawing.Font(CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            WrongPassLen.ForeColor = Color.Red;
            WrongPassLen.Location = new Point(50, 60);
            WrongPassLen.AutoSize = true;
            WrongPassLen.Visible = false;

            // Create Label describing mismatch of Encryption/Decryption key
            PassMismatch = new Label();
            PassMismatch.Name = "PassMismatch";
            PassMismatch.Text = "Password Mismatch!";
            PassMismatch.Font = new System.Drawing.Font(CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            PassMismatch.ForeColor = Color.Red;
            PassMismatch.Location = new Point(50, 110);
            PassMismatch.AutoSize = true;
            PassMismatch.Visible = false;

            // Set Encrypt Password as default if no password exists, else set Encrypt Password Radio
            // If it is an old password, verification is not needed
            if (CallerForm.UsePassword)
            {
                // A stored custom password pre-fills the first box from MainForm.
                DefaultRadio.Checked = false;
                PasswordRadio.Checked = true;
                PasswordText.Text = CallerForm.Password;
                PasswordText.Enabled = true;
                // OldPassPresent is set once a matching pair has been accepted, so the
                // confirmation is pre-filled too. Without it, the confirmation box and Next stay
                // disabled until a valid password is typed.
                if (CallerForm.OldPassPresent)
                {
                    ConfirmPasswordText.Text = CallerForm.Password;
                    ConfirmPasswordText.Enabled = true;
                }
                else
                {
                    ConfirmPasswordText.Enabled = false;
                    CallerForm.NextButton.Enabled = false;
                }

                EnterPassLabel.Enabled = true;
                ConfirmPassLabel.Enabled = true;
                PasswordText.Enabled = true;

                InfoLabel.Text = "Note:" + Strings.ExplainPassword;
            }
            else
            {
                // Default mode clears and disables both boxes; Next is left as it is.
                DefaultRadio.Checked = true;
                PasswordText.Text = "";
                PasswordText.Enabled = false;
                ConfirmPasswordText.Text = "";
                ConfirmPasswordText.Enabled = false;
                EnterPassLabel.Enabled = false;
                ConfirmPassLabel.Enabled = false;
                InfoLabel.Text = "Note:" + Strings.ExplainDefaultKey;
            }

            CallerForm.InteriorTextPanel.Controls.Add(InfoLabel);

            // Connect a handler to the Check event for the Encryption key Radio button -- this will show/hide the Key entry
            // panel widgets
            PasswordRadio.CheckedChanged += new EventHandler(PasswordRadio_Changed);

            CallerForm.InteriorTextPanel.Controls.Add(PasswordRadio);
            CallerForm.InteriorTextPanel.Controls.Add(EnterPassLabel);

            PasswordText.TextChanged += new EventHandler(OnPasswordTextChanged);

            CallerForm.InteriorTextPanel.Controls.Add(PasswordText);
            CallerForm.InteriorTextPanel.Controls.Add(ConfirmPassLabel);

            ConfirmPasswordText.TextChanged += new EventHandler(ConfirmPassChanged);

            CallerForm.InteriorTextPanel.Controls.Add(ConfirmPasswordText);
            CallerForm.InteriorTextPanel.Controls.Add(WrongPassLen);
            CallerForm.InteriorTextPanel.Controls.Add(PassMismatch);
        }

        /// <summary>
        /// Handle changes to the private decryption key valdidation text
        /// </summary>
        /// <param name="Sender">Calling Object</param>
        /// <param name="EvArgs">EventArgs for this command</param>
        private void ConfirmPassChanged(object Sender, EventArgs EvArgs)
        {
            // A confirmation that differs but is empty shows no mismatch, so clearing the box is
            // not flagged. A match with a length outside 5 to 20 changes nothing, and Next keeps
            // its state.
            if (PasswordText.Text != ConfirmPasswordText.Text)
            {
                if (ConfirmPasswordText.Text != "")
                {
                    PassMismatch.Show();
                    CallerForm.NextButton.Enabled = false;
                }
            }
            else
            {
                // If password length is within limits, enable next, else wait till a password gets entered
                if ((PasswordText.Text.Length >= 5) && (PasswordText.Text.Length <= 20))
                {
                    PassMismatch.Hide();
                    CallerForm.NextButton.Enabled = true;
                    // Marking the password as accepted lets PasswordRadio_Changed and the
                    // constructor restore both boxes when the page is shown again.
                    CallerForm.OldPassPresent = true;

                    CallerForm.Password = PasswordText.Text;

                    CallerForm.NextButton.Focus();
                }
            }
        }

        /// <summary>
        /// Handle changes to the primary text box in which a private encryption/decryption key is entered
        /// </summary>
        /// <param name="Sender">Calling Object</param>
        /// <param name="EvArgs">EventArgs for this command</param>
        private void OnPasswordTextChanged(object Sender, EventArgs EvArgs)
        {
            // Every edit disables Next first; only a length within range that also matches the
            // confirmation enables it again below. Empty text shows no length message.
            CallerForm.NextButton.Enabled = false;
            if ((PasswordText.Text.Length < 5) || (PasswordText.Text.Length > 20))
            {
                if (PasswordText.Text != "")
                {
                    WrongPassLen.Show();
                    return;
                }
            }
            else
            {
                // Make sure that the user can enter the password again to verify
                ConfirmPasswordText.Enabled = true;
                WrongPassLen.Hide();

                // Editing the first box back to equal the confirmation also commits, so the two
                // boxes may be typed in either order.
                if (PassMismatch.Enabled && (PasswordText.Text == ConfirmPasswordText.Text))
                {
                    CallerForm.Password = PasswordText.Text;
                    CallerForm.OldPassPresent = true;
                    PassMismatch.Hide();
                    CallerForm.NextButton.Enabled = true;
                    CallerForm.NextButton.Focus();
                }
            }
        }

        /// <summary>
        /// Handle changes made to the radio buttons
        /// </summary>
        /// <param name="Sender">Calling Object</param>
        /// <param name="EvArgs">EventArgs for this command</param>
        private void PasswordRadio_Changed(object Sender, EventArgs EvArgs)
        {
            // This also runs when Custom is unchecked because Default was picked, and Redraw calls
            // it directly to reapply the state of the chosen mode.
            if (PasswordRadio.Checked)
            {
                // Enable encryption key entry
                PasswordText.Enabled = true;
                EnterPassLabel.Enabled = true;
                ConfirmPassLabel.Enabled = true;
                CallerForm.UsePassword = true;
                // Assigning Text here fires both TextChanged handlers; Next is then enabled
                // explicitly, whatever they decided.
                if (CallerForm.OldPassPresent)
                {
                    PasswordText.Text = CallerForm.Password;
                    ConfirmPasswordText.Text = CallerForm.Password;
                    ConfirmPasswordText.Enabled = true;
                    CallerForm.NextButton.Enabled = true;
                }
                else
                {
                    CallerForm.NextButton.Enabled = false;
                    ConfirmPasswordText.Enabled = false;
                    // With no accepted pair, any partial password is dropped so MainForm holds
                    // none.
                    CallerForm.Password = "";
                }

                InfoLabel.Text = "Note:" + Strings.ExplainPassword;
            }
            else
            {
                // Clearing the boxes fires their handlers, which can disable Next; Next is enabled
                // last so Default mode can always go forward. CallerForm.Password and
                // OldPassPresent are kept, so switching back to Custom restores them.
                CallerForm.UsePassword = false;
                ConfirmPasswordText.Text = "";
                PasswordText.Text = "";
                InfoLabel.Text = "Note:" + Strings.ExplainDefaultKey;
                WrongPassLen.Hide();
                PassMismatch.Hide();
                ConfirmPasswordText.Enabled = false;
                PasswordText.Enabled = false;
                // Enable the Next Button - so that when the Wiz gets to this panel, the user can go forward
                CallerForm.NextButton.Enabled = true;
            }
        }

        /// <summary>
        /// Add Base Widgets (those needed in all Pages) to the MainForm instance (CallerForm) for
        /// this page
        /// </summary>
        override public void DrawBasePage()
        {
            // This is shared by the constructor and Redraw; it sets only the base widgets and
            // titles, never the Enabled state of Next.
            CallerForm.WatermarkPanel.Hide();
            CallerForm.ExteriorTextPanel.Hide();

            CallerForm.HeaderPanel.Show();
            CallerForm.InteriorTextPanel.Show();
            CallerForm.TopSeparatorLabel.Show();

            CallerForm.TitleLabel.Show();
            CallerForm.SubtitleLabel.Show();

            CallerForm.BackButton.Show();

            CallerForm.NextButton.Text = Strings.NextButton;
            CallerForm.TitleLabel.Text = Strings.EncryptionPassword;
            CallerForm.SubtitleLabel.Text = Strings.OptionForPassword;
        }

        /// <summary>
        /// Remove all widgets drawn by this Page
        /// From the MainForm CallerForm
        /// </summary>
        override public void Undraw()
        {
            // Remove Radio buttons
            DefaultRadio.Hide();
            // Controls are only hidden, not removed, so Redraw can show the same instances with
            // their typed text.
            InfoLabel.Hide();
            PasswordRadio.Hide();
            PasswordText.Hide();
            ConfirmPasswordText.Hide();
            EnterPassLabel.Hide();
            ConfirmPassLabel.Hide();
            WrongPassLen.Hide();
            PassMismatch.Hide();
            // Redraw enables these again through PasswordRadio_Changed according to the checked
            // radio.
            ConfirmPasswordText.Enabled = false;
            PasswordText.Enabled = false;
        }

        /// <summary>
        /// Returns the name of this page object
        /// </summary>
        /// <returns>The name of this Page instance</returns>
        override public String Name()
        {
            return "PasswordPage";
        }

        /// <summary>
        /// Redraws a Page that has been undrawn
        /// calls DrawBasePage and then adds Page specific
        /// functional widgets back into the MainForm
        /// </summary>
        public override void Redraw()
        {
            DrawBasePage();
            // WrongPassLen and PassMismatch are not shown again here; only the text handlers bring
            // them back.
            DefaultRadio.Show();
            InfoLabel.Show();
            PasswordRadio.Show();
            PasswordText.Show();
            ConfirmPasswordText.Show();
            EnterPassLabel.Show();
            ConfirmPassLabel.Show();
            // Enable the password entry and Next again as the chosen radio button sets them
            PasswordRadio_Changed(PasswordRadio, EventArgs.Empty);
        }
    }
}
