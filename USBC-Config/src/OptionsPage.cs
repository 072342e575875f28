/*
 * Builds and runs the wizard page where the user sets the maximum copy size and two on/off
 * options. The constructor places the controls on the main form's interior panel and fills them
 * from CallerForm.Config. The size is held in two linked views: a text box with a formatted byte
 * count, and a slider whose position is ten times the base-10 logarithm of that count. OnScroll
 * and OnMaximumEdited both send every change through DisplaySlider, which parses the text, moves
 * the slider and sets the warnings. Undraw writes the checkboxes and the parsed size back to
 * Config and hides the controls; Redraw shows them again.
 */
using System.Drawing;
using System.Windows.Forms;
using System;

namespace USBClipboard
{
    /// <summary>
    /// A Page whose settings live in its controls until Undraw copies them into CallerForm.Config.
    /// </summary>
    internal class OptionsPage : Page
    {
        // Controls of the options page.
        private Label MaximumSizeWarningLabel;
        private Label MaximumSizeHelpLabel;
        /// <summary>
        /// EnableSlider keeps this label enabled even when it disables the size controls.
        /// </summary>
        private Label FeatureWarning;
        private GroupBox MaximumSizeGroup;
        /// <summary>
        /// The text form of the maximum size, and the source DisplaySlider parses with
        /// Misc.StripNonNumerics to derive the slider position.
        /// </summary>
        private TextBox MaximumSize;
        private CheckBox ShowBalloons;

        private CheckBox SupportFormatText;
        /// <summary>
        /// Slider position p stands for 10^(p/10) bytes; the range set later, 30 to 70, covers 10^3
        /// to 10^7 bytes.
        /// </summary>
        private CustomTrackBar MaximumSizeSlider;
        private Label SizeWarning;

        public OptionsPage(MainForm Caller)
        {
            // CallerForm must be set before DrawBasePage and every control below, because they all
            // read fonts, colours and panels from it.
            CallerForm = Caller;
            DrawBasePage();

            // Group for the maximum copy size.
            MaximumSizeGroup = new GroupBox();
            MaximumSizeGroup.Text = Strings.MaximumCopySize;
            MaximumSizeGroup.Font = new Font(CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            MaximumSizeGroup.ForeColor = CallerForm.MainPanelText;
            MaximumSizeGroup.Location = new Point(25, 0);
            MaximumSizeGroup.Size = new Size(442, 200);
            MaximumSizeGroup.FlatStyle = FlatStyle.Flat;
            MaximumSizeGroup.BackColor = CallerForm.MainPanelBack;
            // Extra painting for the group comes from the main form's PaintTitledGroupBox handler.
            MaximumSizeGroup.Paint += CallerForm.PaintTitledGroupBox;

            MaximumSizeHelpLabel = new Label();
            MaximumSizeHelpLabel.Name = "MaximumSizeHelpLabel";
            MaximumSizeHelpLabel.Text = Strings.ExplainMaximumCopySize;
            MaximumSizeHelpLabel.TextAlign = ContentAlignment.MiddleLeft;
            MaximumSizeHelpLabel.Font = new Font(
                CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            MaximumSizeHelpLabel.ForeColor = CallerForm.MainPanelNoteText;
            MaximumSizeHelpLabel.Location = new Point(10, 22);
            MaximumSizeHelpLabel.AutoSize = true;
            MaximumSizeHelpLabel.Visible = true;
            MaximumSizeHelpLabel.Show();

            FeatureWarning = new Label();
            FeatureWarning.Name = "FeatureWarning";
            FeatureWarning.Text = "As of now only 200K is supported.";
            FeatureWarning.TextAlign = ContentAlignment.MiddleLeft;
            FeatureWarning.Font = new Font(
                CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            FeatureWarning.ForeColor = Color.Red;
            FeatureWarning.Location = new Point(10, 82);
            FeatureWarning.AutoSize = true;
            FeatureWarning.Visible = true;
            FeatureWarning.Show();
            // MaximumSizeWarningLabel is displaying whether the maximum size is valid.
            MaximumSizeWarningLabel = new Label();
            MaximumSizeWarningLabel.Name = "MaximumSizeWarningLabel";
            // Starts blank; DisplaySlider fills it with a warning or clears it again.
            MaximumSizeWarningLabel.Text = "";
            MaximumSizeWarningLabel.TextAlign = ContentAlignment.MiddleLeft;
            MaximumSizeWarningLabel.Font = new Font(
                CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            MaximumSizeWarningLabel.ForeColor = Color.Yellow;
            MaximumSizeWarningLabel.Location = new Point(10, 170);
            MaximumSizeWarningLabel.Size = new Size(300, 20);
            MaximumSizeWarningLabel.Visible = true;
            MaximumSizeWarningLabel.Show();

            MaximumSize = new TextBox();
            MaximumSize.Location = new Point(365, 130);
            MaximumSize.Size = new Size(60, 20);
            MaximumSize.TextAlign = HorizontalAlignment.Center;
            // KeyUp fires after each key, so the slider and warnings follow the text while the
            // user types.
            MaximumSize.KeyUp += OnMaximumEdited;
            MaximumSize.Visible = true;
            MaximumSize.Show();

            MaximumSizeSlider = new CustomTrackBar(CallerForm);
            MaximumSizeSlider.BackColor = CallerForm.MainPanelBack;
            MaximumSizeSlider.Font = new Font(CallerForm.Font.FontFamily, 8, FontStyle.Regular);
            MaximumSizeSlider.Location = new Point(10, 125);
            MaximumSizeSlider.TrackerOrientation = Orientation.Horizontal;
            MaximumSizeSlider.Size = new Size(345, 30);
            // These tick and step values are replaced further down, once the slider's range is
            // set.
            MaximumSizeSlider.TickFrequency = 1;
            MaximumSizeSlider.TickTextStyle = TickStyle.None;
            MaximumSizeSlider.TickStyle = TickStyle.BottomRight;
            MaximumSizeSlider.LargeChange = 1;
            MaximumSizeSlider.SmallChange = 1;
            MaximumSizeSlider.TrackHeight = 1;
            MaximumSizeSlider.TrackMargin = 10;
            MaximumSizeSlider.TrackColour = SystemColors.ControlDark;
            MaximumSizeSlider.SliderColour = SystemColors.Control;
            MaximumSizeSlider.Scroll += OnScroll;
            MaximumSizeSlider.Visible = true;
            MaximumSizeSlider.Show();

            // The size controls go into the group, and only the group is added to the panel, so
            // hiding the group hides all of them.
            MaximumSizeGroup.Controls.Add(MaximumSize);
            MaximumSizeGroup.Controls.Add(MaximumSizeSlider);
            MaximumSizeGroup.Controls.Add(MaximumSizeWarningLabel);
            MaximumSizeGroup.Controls.Add(MaximumSizeHelpLabel);
            MaximumSizeGroup.Controls.Add(FeatureWarning);
            CallerForm.InteriorTextPanel.Controls.Add(MaximumSizeGroup);

            // Options for balloons and text formatting.
            ShowBalloons = new CheckBox();
            ShowBalloons.Text = Strings.ChoiceShowBalloons;
            ShowBalloons.Font = new Font(CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            ShowBalloons.ForeColor = CallerForm.MainPanelText;
            ShowBalloons.Location = new Point(35, 200);
            ShowBalloons.AutoSize = true;
            ShowBalloons.Visible = true;
            ShowBalloons.Show();
            CallerForm.InteriorTextPanel.Controls.Add(ShowBalloons);

            SupportFormatText = new CheckBox();
            SupportFormatText.Text = "Include text formatting\n(HTML, RTF)";
            SupportFormatText.Font = new Font(CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            SupportFormatText.ForeColor = CallerForm.MainPanelText;
            SupportFormatText.Location = new Point(35, 220);
            SupportFormatText.AutoSize = true;
            SupportFormatText.Visible = true;
            SupportFormatText.Show();
            CallerForm.InteriorTextPanel.Controls.Add(SupportFormatText);


            SizeWarning = new Label();
            SizeWarning.Name = "FeatureWarning";
            SizeWarning.Text = "Note: This will reduce amount of text being shared.";
            SizeWarning.TextAlign = ContentAlignment.BottomLeft;
            SizeWarning.Font = new Font(
                CallerForm.FontName, CallerForm.FontSizeSmall, FontStyle.Regular);
            SizeWarning.ForeColor = Color.Red;
            // Placed to the right of the formatting checkbox, which its note refers to.
            SizeWarning.Location = new Point(220, 225);
            SizeWarning.AutoSize = true;
            SizeWarning.Visible = true;
            SizeWarning.Show();
            CallerForm.InteriorTextPanel.Controls.Add(SizeWarning);

            // Initialise the values of the controls from Configuration.

            MaximumSizeSlider.Minimum = 30;
            MaximumSizeSlider.Maximum = 70;
            MaximumSizeSlider.TickFrequency = 10;
            MaximumSizeSlider.LargeChange = 10;
            MaximumSizeSlider.SmallChange = 1;

            long MaximumValue = (int)Math.Pow(10.0, MaximumSizeSlider.Minimum);
            // When no limit is configured, (70 + 30) / 20 is integer division and gives 5, so the
            // default shown is 10^5 = 100000 bytes.
            if (CallerForm.Config.CopySizeLimit() == 0) {
                MaximumValue = (int)Math.Pow(10.0, ((MaximumSizeSlider.Maximum + MaximumSizeSlider.Minimum) / 20));
            }
            // A configured limit above the default replaces it.
            if (CallerForm.Config.CopySizeLimit() > MaximumValue) {
                MaximumValue = CallerForm.Config.CopySizeLimit();
            }
            MaximumSize.Text = Misc.FormatWithMultipliers(MaximumValue, true, false);

            // The cast applies to the logarithm before the multiplication, so only whole powers of
            // ten survive: 200000 gives log 5.30, cast to 5, step 50.
            int SizeStep = (int)Math.Log(MaximumValue, 10.0) * 10;
            // Keep the step inside the slider's 30 to 70 range.
            if (SizeStep < MaximumSizeSlider.Minimum) {
                SizeStep = MaximumSizeSlider.Minimum;
            } else if (SizeStep > MaximumSizeSlider.Maximum) {
                SizeStep = MaximumSizeSlider.Maximum;
            }
            MaximumSizeSlider.Value = SizeStep;

            // DisplaySlider re-derives the position from the text set above, replacing SizeStep,
            // and sets the warning colours.
            DisplaySlider();

            // The checkboxes start from the stored Config flags; Undraw writes them back.
            ShowBalloons.Checked = CallerForm.Config.UseBalloonMessages;
            SupportFormatText.Checked = CallerForm.Config.ShareFormatText;
        }

        public override string Name() { return "Options"; }

        /// <summary>
        /// Called by the constructor and by Redraw; it only sets the shared form layout and titles,
        /// not this page's own controls.
        /// </summary>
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
            CallerForm.BackButton.Show();

            // Initialise the text components on this page.
            CallerForm.NextButton.Text = Strings.NextButton;
            CallerForm.TitleLabel.Text = Strings.OptionsTitle;
            CallerForm.SubtitleLabel.Text = Strings.OptionsSubtitle;
        }

        public override void Undraw()
        {
            // Undraw the base page and unset extra controls
            CallerForm.Config.UseBalloonMessages = ShowBalloons.Checked;
            CallerForm.Config.ShareFormatText = SupportFormatText.Checked;

            String MaximumSizeText = MaximumSize.Text;
            long MaximumSizeValue = 0;
            try {
                // The typed text, such as a formatted value with a multiplier, is reduced to a
                // plain byte count.
                MaximumSizeValue = Misc.StripNonNumerics(ref MaximumSizeText, false);
            } catch (Exception) {
                // User has entered too high value for maximum limit. Assume infinity.
                MessageBox.Show(Strings.MaximumTooLarge, Strings.OptionsTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);

                // 0 is the value SummaryPage displays as no maximum.
                MaximumSizeValue = 0;
            }
            CallerForm.Config.CopySizeMaximum = MaximumSizeValue;
            
            // MaximumSizeHelpLabel and FeatureWarning sit inside MaximumSizeGroup, so hiding the
            // group hides them as well.
            MaximumSizeGroup.Hide();
            MaximumSize.Hide();
            MaximumSizeSlider.Hide() ;
            MaximumSizeWarningLabel.Hide();
            ShowBalloons.Hide();
            SupportFormatText.Hide();
            SizeWarning.Hide();
        }

        public override void Redraw()
        {
            // Redraw the base page and set extra controls
            DrawBasePage();
            MaximumSizeGroup.Show();
            MaximumSize.Show();
            MaximumSizeSlider.Show();
            MaximumSizeWarningLabel.Show();
            ShowBalloons.Show();
            SupportFormatText.Show();
            SizeWarning.Show();
        }

        //
        // Event handlers
        // These functions are called in response to events in the main control loop.
        //
        private void OnScroll(Object Sender, EventArgs EvArgs)
        {
            int Base = 10;
            int Divisor = 10;
            // The inverse of DisplaySlider's mapping: position 53 gives 10^5.3, which is cast to
            // 199526 bytes.
            CallerForm.Config.CopySizeMaximum = (long)Math.Pow(Base, ((double)MaximumSizeSlider.Value/Divisor));

            // The order matters: the text is rebuilt from the new limit before DisplaySlider
            // parses it back.
            GetSliderValue();

            DisplaySlider();
        }
        private void GetSliderValue()
        {
            // Formats CopySizeLimit(), not CopySizeMaximum, into the text box that DisplaySlider
            // reads.
            MaximumSize.Text = Misc.FormatWithMultipliers(CallerForm.Config.CopySizeLimit(), true, false);
        }
        private void DisplaySlider()
        {
            // K is decimal, so the thresholds below are 1000 and 10,000,000 bytes.
            long K = 1000;
            int Base = 10;
            int Divisor = 10;

            // Translate new value to this slider's range.
            String MaximumSizeText = MaximumSize.Text;
            long MaximumSizeValue = 0;
            long MaximumSizeSliderPosition = 0;
            try {
                // Parsing happens inside the try, so a value StripNonNumerics rejects lands in the
                // catch below.
                MaximumSizeValue = Misc.StripNonNumerics(ref MaximumSizeText, false);

                // Take a logarithm to base of enough digits to represent maximum in terms of
                // the slider minimum and maximum
                if (MaximumSizeValue > 0) {
                    // Convert.ToInt64 rounds to the nearest value: 199526 gives log 5.2999…, times
                    // 10 rounds to 53, so the slider lands where it was scrolled.
                    MaximumSizeSliderPosition = Convert.ToInt64(Math.Log(MaximumSizeValue, Base) * Divisor);
                }
                // The position is assigned here before the range is enforced, and assigned again
                // after it.
                MaximumSizeSlider.Value = Convert.ToInt32(MaximumSizeSliderPosition);

                // Enforce range for slider.
                if (MaximumSizeSliderPosition < MaximumSizeSlider.Minimum) {
                    MaximumSizeSliderPosition = MaximumSizeSlider.Minimum;
                } else if (MaximumSizeSliderPosition > MaximumSizeSlider.Maximum) {
                    MaximumSizeSliderPosition = MaximumSizeSlider.Maximum;
                }
                MaximumSizeSlider.Value = Convert.ToInt32(MaximumSizeSliderPosition);

            } catch (Exception) {
                // User has entered too high value for maximum limit.
                MaximumSizeWarningLabel.ForeColor = CallerForm.SizeWarningTextColor;
                // Any exception in the try block skips the range checks and the EnableSlider call
                // below.
                MaximumSizeWarningLabel.Text = Strings.MaximumTooLarge;
                return;
            }

            // Set messages from various checks.
            MaximumSizeWarningLabel.ForeColor = SystemColors.ControlText;
            // For example, 500 is below K and flagged as too small, 20000000 is above 10*K*K and
            // flagged as large and slow, and 200000 clears the label.
            if ((MaximumSizeValue > 10 * K * K) || (MaximumSizeValue < K)) {
                if (MaximumSizeValue < K) {
                    MaximumSizeWarningLabel.ForeColor = CallerForm.SizeWarningTextColor;
                    MaximumSizeWarningLabel.Text = Strings.MaximumTooSmall;
                } else {
                    MaximumSizeWarningLabel.ForeColor = CallerForm.SizeWarningTextColor;
                    MaximumSizeWarningLabel.Text = Strings.MaximumLargeAndSlow;
                }
                MaximumSize.BackColor = CallerForm.SizeWarningBackColor;
                MaximumSize.ForeColor = CallerForm.SizeTextColor;
            } else {
                MaximumSizeWarningLabel.Text = "";
                MaximumSize.BackColor = CallerForm.SizeBackColor;
                MaximumSize.ForeColor = CallerForm.SizeTextColor;
            }

            // Each pass that gets this far ends by disabling the slider, the text box and the
            // warning label.
            EnableSlider(false);
        }
        private void OnMaximumEdited(Object Sender, EventArgs EvArgs)
        {
            DisplaySlider();
            // Invalidate followed by Refresh repaints the slider and group at once rather than at
            // the next paint cycle.
            MaximumSizeSlider.Invalidate();
            MaximumSizeGroup.Invalidate();
            MaximumSizeSlider.Refresh();
            MaximumSizeGroup.Refresh();
        }
        /// <summary>
        /// Toggles the slider, text box and warning label together; when disabling, FeatureWarning
        /// is explicitly set enabled.
        /// </summary>
        private void EnableSlider(bool Enable)
        {
            MaximumSizeSlider.Enabled = Enable;
            MaximumSize.Enabled = Enable;
            MaximumSizeWarningLabel.Enabled = Enable;
            if (Enable == false) {
                FeatureWarning.Enabled = true;
            }
        }
       
    }
}
