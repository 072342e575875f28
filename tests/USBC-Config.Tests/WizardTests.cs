/*
 * Drives MainForm's configuration wizard as a user would: it clicks radio buttons, types into text
 * boxes, and presses Next, Back and Confirm. It then checks page titles, enabled states,
 * Configuration values, and what a later start reads back. Before and after each test the registry
 * key named by Strings.RegistryName is deleted under both current user and local machine, so every
 * test starts with no saved settings. Test parallelization is off for the assembly because these
 * tests share that key. Controls are looked up inside InteriorTextPanel by name or by visible
 * text. The nested Slider drives CustomTrackBar's paint and mouse handlers directly.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using USBClipboard;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace USBClipboard.Tests
{
    /// <summary>
    /// The wizard as the user goes through it: the pages, Next, Back and Confirm
    /// </summary>
    public class WizardTests : IDisposable
    {
        public WizardTests()
        {
            ClearSettings();
        }

        public void Dispose()
        {
            ClearSettings();
        }

        private static void ClearSettings()
        {
            // The false argument makes a missing key a no-op instead of an exception, so the first
            // test can run on a clean machine.
            Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\" + Strings.RegistryName, false);
            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\" + Strings.RegistryName, false);
        }

        private static MainForm StartWizard()
        {
            MainForm Form = new MainForm();
            // Showing the form matters because FindText matches only visible controls, and a
            // control on a form that was never shown reports Visible as false.
            Form.Show();
            return Form;
        }

        private static Control Find(MainForm Form, String Name)
        {
            // The true argument searches nested controls as well. Last takes the most recently
            // added match, and the call throws if no control has that name.
            return Form.InteriorTextPanel.Controls.Find(Name, true).Last();
        }

        private static Control FindText(MainForm Form, String Text)
        {
            // Unlike Find, this looks only at the panel's direct children and matches on displayed
            // text. It throws if nothing visible matches.
            return Form.InteriorTextPanel.Controls.Cast<Control>().Last(C => C.Visible && C.Text == Text);
        }

        private static void EnterPassword(MainForm Form, String Password, String Confirmation)
        {
            ((RadioButton)Find(Form, "PasswordRadio")).PerformClick();
            Find(Form, "PasswordText").Text = Password;
            Find(Form, "ConfirmPasswordText").Text = Confirmation;
        }

        [Fact]
        public void PasswordPageChecksLengthAndMismatchAndSwitchesBackToDefault()
        {
            using (MainForm Form = StartWizard())
            {
                ((RadioButton)Find(Form, "PasswordRadio")).PerformClick();
                // Choosing the password option with no password typed yet disables Next.
                Assert.False(Form.NextButton.Enabled);

                // Three characters are too short: the length warning shows, and the confirmation
                // box stays disabled until the length is accepted.
                Find(Form, "PasswordText").Text = "abc";
                Assert.True(Find(Form, "WrongPassLen").Visible);
                Assert.False(Find(Form, "ConfirmPasswordText").Enabled);

                Find(Form, "PasswordText").Text = "secret1";
                Find(Form, "ConfirmPasswordText").Text = "secret2";
                Assert.True(Find(Form, "PassMismatch").Visible);
                Assert.False(Form.NextButton.Enabled);

                Find(Form, "ConfirmPasswordText").Text = "secret1";
                Assert.False(Find(Form, "PassMismatch").Visible);
                Assert.True(Form.NextButton.Enabled);
                // Once both boxes agree, the mismatch warning hides, Next enables, and Password
                // holds the typed text.
                Assert.Equal("secret1", Form.Password);

                ((RadioButton)Find(Form, "DefaultRadio")).PerformClick();
                // Switching back to the default option clears UsePassword and the password box,
                // and lets the user go on without a password.
                Assert.False(Form.UsePassword);
                Assert.Equal("", Find(Form, "PasswordText").Text);
                Assert.True(Form.NextButton.Enabled);
            }
        }

        [Fact]
        public void OptionsPageChoicesGoToTheConfigurationAndBackRedrawsThePages()
        {
            using (MainForm Form = StartWizard())
            {
                EnterPassword(Form, "secret1", "secret1");
                Form.NextButton.PerformClick();
                Assert.Equal(Strings.OptionsTitle, Form.TitleLabel.Text);
                Assert.Equal("200 k", Form.InteriorTextPanel.Controls.OfType<GroupBox>().Last().Controls.OfType<TextBox>().Single().Text);
                Assert.Equal("1,010 Ki", Misc.FormatWithMultipliers(1010 * 1024, true, true));

                ((CheckBox)FindText(Form, Strings.ChoiceShowBalloons)).Checked = true;
                // Next moves the options page into Config: balloons on, formatted text off, and
                // the "200 k" box stored as 200000 bytes, so k here is decimal.
                Form.NextButton.PerformClick();
                Assert.True(Form.Config.UseBalloonMessages);
                Assert.False(Form.Config.ShareFormatText);
                Assert.Equal(200000, Form.Config.CopySizeMaximum);
                Assert.Equal(Strings.SummaryTitle, Form.TitleLabel.Text);
                // On the summary page the Next button becomes the confirm button.
                Assert.Equal(Strings.ConfirmButton, Form.NextButton.Text);

                // Back rebuilds the options page with the earlier choice still checked, so the
                // choices persist across redraws.
                Form.BackButton.PerformClick();
                Assert.Equal(Strings.OptionsTitle, Form.TitleLabel.Text);
                Assert.True(((CheckBox)FindText(Form, Strings.ChoiceShowBalloons)).Checked);

                // A second Back returns to the first page with the password option and both boxes
                // enabled again. Back is disabled there.
                Form.BackButton.PerformClick();
                Assert.Equal(Strings.EncryptionPassword, Form.TitleLabel.Text);
                Assert.True(((RadioButton)Find(Form, "PasswordRadio")).Checked);
                Assert.True(Find(Form, "PasswordText").Enabled && Find(Form, "ConfirmPasswordText").Enabled);
                Assert.False(Form.BackButton.Enabled);
            }
        }

        /// <summary>
        /// The options page's slider, painted and moved by the mouse as the window does it
        /// </summary>
        private class Slider : CustomTrackBar
        {
            /// <summary>
            /// The slider is 345 pixels wide, with a track margin of 10, a range of 30 to 70, and a
            /// value of 53. OnPaint runs once onto an offscreen bitmap so the slider has been
            /// painted before any mouse event, as it would be on screen.
            /// </summary>
            public Slider(MainForm Caller) : base(Caller)
            {
                Size = new Size(345, 30);
                TrackMargin = 10;
                Minimum = 30;
                Maximum = 70;
                Value = 53;
                using (Bitmap Image = new Bitmap(Width, Height))
                using (Graphics Canvas = Graphics.FromImage(Image))
                {
                    OnPaint(new PaintEventArgs(Canvas, ClientRectangle));
                }
            }

            /// <summary>
            /// A left-button press, one move and a release, all at y 8, as a single drag.
            /// </summary>
            public void Drag(int FromX, int ToX)
            {
                OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, FromX, 8, 0));
                OnMouseMove(new MouseEventArgs(MouseButtons.Left, 1, ToX, 8, 0));
                OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, ToX, 8, 0));
            }
        }

        [Fact]
        public void SliderFollowsTheMouseFromWhereItIsGrabbed()
        {
            using (MainForm Form = new MainForm())
            {
                Slider Bar = new Slider(Form);
                // Pressing and releasing at the same x leaves the value at 53, so grabbing the
                // thumb does not make it jump to the mouse. Dragging 77 pixels left then lowers
                // the value by 10 steps, to 43.
                Bar.Drag(200, 200);
                Assert.Equal(53, Bar.Value);
                Bar.Drag(200, 123);
                Assert.Equal(43, Bar.Value);
            }
        }

        [Fact]
        public void ConfirmSavesWhatConfigurationAndTheNextStartReadBack()
        {
            using (MainForm Form = StartWizard())
            {
                EnterPassword(Form, "secret1", "secret1");
                Form.NextButton.PerformClick();
                ((CheckBox)FindText(Form, "Include text formatting\n(HTML, RTF)")).Checked = true;
                Form.NextButton.PerformClick();
                // With a password chosen, the summary page shows a control whose text is
                // "CustomKey". A second Next there confirms, and the form hides.
                Assert.NotNull(FindText(Form, "CustomKey"));
                Form.NextButton.PerformClick();
                Assert.False(Form.Visible);
            }

            // A new Configuration reads back what Confirm saved: formatted text on, and balloons
            // at their unchecked default.
            Configuration Saved = new Configuration();
            Assert.True(Saved.ShareFormatText);
            Assert.False(Saved.UseBalloonMessages);

            // The next start finds the saved password: the password option is on, OldPassPresent
            // is set, and the box is filled.
            using (MainForm Form = StartWizard())
            {
                Assert.True(Form.UsePassword);
                Assert.True(Form.OldPassPresent);
                Assert.Equal("secret1", Find(Form, "PasswordText").Text);
            }
        }
    }
}
