/*
 * Builds a real copier window and checks how its Status object drives the progress bar and the
 * encryption icon's tooltip. Progress values are stored by UpdateProgressValue but reach the bar
 * only through RedrawProgress, and only while the DoCopy signal is set. The tooltip is read
 * through reflection from a private field of Status.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using USBClipboard;
using Xunit;

namespace USBClipboard.Tests
{
    /// <summary>
    /// The copier window's Status: the progress it shows and the encryption icon's tooltip
    /// </summary>
    public class StatusTests : IDisposable
    {
        private MainForm Form = new MainForm();
        private ProgressBar Progress;

        public StatusTests()
        {
            // Reading Handle makes WinForms create the window and its controls' handles before the
            // tests use them.
            IntPtr Handle = Form.Handle;
            Progress = Form.Controls.OfType<ProgressBar>().Single();
        }

        public void Dispose()
        {
            // Clears the tray before the form is disposed.
            Form.CopierStatus.ClearTray();
            Form.Dispose();
        }

        [Fact]
        public void ProgressRangeGrowsWithTheValueAndRedrawsOnlyWhileCopying()
        {
            Form.CopierStatus.SetProgressRange(0, 1000);
            Assert.Equal(1000, Progress.Maximum);
            // A range smaller than the current maximum leaves the maximum at 1000.
            Form.CopierStatus.SetProgressRange(500, 500);
            Assert.Equal(1000, Progress.Maximum);

            Form.CopierStatus.UpdateProgressValue(400, 0, true);
            Form.CopierStatus.RedrawProgress();
            // DoCopy is still false, so the stored 400 is not shown.
            Assert.Equal(0, Progress.Value);

            Form.ThreadSignals.DoCopy = true;
            Form.CopierStatus.RedrawProgress();
            Assert.Equal(400, Progress.Value);

            // A value above the maximum raises the maximum to match: 1500.
            Form.CopierStatus.UpdateProgressValue(1500, 0, true);
            Assert.Equal(1500, Progress.Maximum);
            Assert.Equal(1500, Form.CopierStatus.GetProgress());

            // a rate that drops to zero while the copy runs
            Form.CopierStatus.UpdateProgressValue(600, 100, true);
            Form.CopierStatus.UpdateProgressValue(700, 0, true);
            Form.CopierStatus.RedrawProgress();
            Assert.Equal(700, Progress.Value);
        }

        [Fact]
        public void EncryptionIconTellsWhetherTheDataIsEncrypted()
        {
            PictureBox Icon = Form.Controls.OfType<PictureBox>().Single();
            ToolTip Tip = (ToolTip)typeof(Status).GetField("CallerEncryptIconTooltip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form.CopierStatus);

            Form.CopierStatus.Message("Sent");
            // With the form's starting configuration, sending a message shows the encrypted
            // tooltip and an icon image.
            Assert.Equal(Strings.DataIsEncrypted, Tip.GetToolTip(Icon));
            Assert.NotNull(Icon.Image);

            Form.Config.Encryption(Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_NONE);
            Form.CopierStatus.Message("Sent");
            Assert.Equal(Strings.DataIsUnencrypted, Tip.GetToolTip(Icon));
        }
    }
}
