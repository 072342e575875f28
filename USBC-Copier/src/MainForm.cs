using System;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace USBClipboard
{
    /// <summary>
    /// The copier's status window. It joins the clipboard viewer chain, opens the device and runs the copier's
    /// threads: a change of this PC's clipboard is sent, another PC's clipboard is received.
    /// Closing it hides it to the tray; Exit in the tray menu quits.
    /// </summary>
    class MainForm : Form
    {
        // Registry values in the user's application key
        private const String RegID = "ID";              // This PC's ID, made once
        private const String RegPassword = "Password";  // USBC-Config's password, else the default key is used
        private const String IDCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

        /// <summary>
        /// Win32 clipboard viewer messages: WM_DRAWCLIPBOARD comes when the clipboard content
        /// changes, and WM_CHANGECBCHAIN when a viewer leaves the chain. Each viewer hands them on
        /// to the next one.
        /// </summary>
        private const int WM_DRAWCLIPBOARD = 0x0308;
        private const int WM_CHANGECBCHAIN = 0x030D;

        public Configuration Config = new Configuration();
        public InterThreadSignals ThreadSignals = new InterThreadSignals();
        public String FontName = "Microsoft Sans Serif";
        public float FontSizeSmall = 8.25F;
        internal Status CopierStatus;

        private ProgressBar StatusBar = new ProgressBar();
        private PictureBox EncryptionIcon = new PictureBox();
        private Button CancelButton = new Button();
        private Button OverrideButton = new Button();

        private EventWriter UserLogEvents;
        private EventWriter DebugLogEvents;
        private USBClipboardDeviceInterface USBDevice;
        private USBCopier Copier;
        private NOBBackgroundThread BackgroundThreads;
        private IDKey ThisPC;
        private IntPtr NextClipboardViewer = IntPtr.Zero;
        private String DevicePathName = "";
        private bool JoiningChain;      // Joining the clipboard viewer chain tells of the clipboard: that is not a copy
        private volatile bool CancelRequest;
        private volatile bool OverrideRequest;

        /// <summary>
        /// Constructor: lays out the window and makes the copier's parts; OnLoad starts them
        /// </summary>
        public MainForm()
        {
            Text = Strings.WindowCaption;
            Icon = USBC_BC_Application.Properties.Resources.USBClipboardIcon;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ClientSize = new Size(520, 70);
            StatusBar.SetBounds(8, 8, 472, 24);
            EncryptionIcon.SetBounds(488, 8, 24, 24);
            EncryptionIcon.SizeMode = PictureBoxSizeMode.Zoom;
            CancelButton.SetBounds(8, 38, 90, 24);
            CancelButton.Text = Strings.Cancel;
            CancelButton.Enabled = false;
            CancelButton.Click += OnCancel;
            OverrideButton.SetBounds(104, 38, 90, 24);
            OverrideButton.Text = Strings.Override;
            OverrideButton.Enabled = false;
            OverrideButton.Click += OnOverride;
            Controls.AddRange(new Control[] { StatusBar, EncryptionIcon, CancelButton, OverrideButton });

            // Status is made before the device is opened, because Open is given its progress
            // methods as callbacks.
            CopierStatus = new Status(this, StatusBar, EncryptionIcon, true);
            String LogFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Strings.RegistryName);
            UserLogEvents = new EventWriter(Path.Combine(LogFolder, "USBC-Copier.log"));
            DebugLogEvents = new EventWriter(Path.Combine(LogFolder, "USBC-Copier-Debug.log"));
            ThisPC = MakeThisPC();
            USBDevice = new USBClipboardDeviceInterface(ref DebugLogEvents);
            // Open gets the callbacks a transfer uses: redraw, progress value, progress range and
            // the cancel check.
            USBDevice.Open(DrawProgress, CopierStatus.UpdateProgressValue, CopierStatus.SetProgressRange, CopyCancelled);
            Copier = new USBCopier(this, USBDevice, UserLogEvents, DebugLogEvents);
        }

        /// <summary>
        /// This PC's identity: the ID kept in the registry (made the first time), the machine's name,
        /// and the SHA-256 of USBC-Config's password or of the default key text
        /// </summary>
        private IDKey MakeThisPC()
        {
            IDKey PC = new IDKey();
            RegistryKey Key = null;
            RegistryAccess.CreateKey(true, "", ref Key);
            String ID = Key.GetValue(RegID) as String;
            if (!IDKey.IsValidID(ID))
            {
                // One random byte per ID character, so the ID has SizeID characters.
                byte[] Random = new byte[USBClipboardDeviceInterface.SizeID];
                using (RandomNumberGenerator Generator = RandomNumberGenerator.Create())
                {
                    Generator.GetBytes(Random);
                }
                ID = "";
                foreach (byte B in Random)
                {
                    // Each byte picks a character by remainder: byte 200 gives 200 % 62 = 14, the
                    // letter 'O'.
                    ID += IDCharacters[B % IDCharacters.Length];
                }
                // Stored so later starts read the same ID back instead of making a new one. A
                // stored value that fails IsValidID is replaced.
                Key.SetValue(RegID, ID);
            }
            String Password = Key.GetValue(RegPassword) as String;
            Key.Close();
            // A missing or empty password falls back to the default key text, so every PC without
            // a password gets the same key.
            if (String.IsNullOrEmpty(Password))
            {
                Password = Strings.DefaultEncKey;
            }
            String Name = Environment.MachineName;
            PC.ID = IDKey.FromString(ID);
            // The name is cut to the length of PC.Name; Min keeps Substring in range when the
            // machine name is shorter.
            IDKey.FromString(Name.Substring(0, Math.Min(Name.Length, PC.Name.Length))).CopyTo(PC.Name, 0);
            using (SHA256 Hash = SHA256.Create())
            {
                // The key is always the 32-byte SHA-256 of the password's UTF-8 bytes.
                PC.Key = Hash.ComputeHash(Encoding.UTF8.GetBytes(Password));
            }
            return PC;
        }

        /// <summary>
        /// Join the clipboard viewer chain and open the device
        /// </summary>
        protected override void OnLoad(EventArgs EvArgs)
        {
            base.OnLoad(EvArgs);
            CopierStatus.SetGraphics(StatusBar.CreateGraphics());
            CopierStatus.Message(Strings.StartupStatus);
            // Set before joining: SetClipboardViewer makes the new viewer receive WM_DRAWCLIPBOARD
            // at once, and that first message must not start a copy.
            JoiningChain = true;
            // The returned handle is the next viewer in the chain, zero when this window is the
            // only one. Messages are handed on to it.
            NextClipboardViewer = User32.SetClipboardViewer(Handle);
            DeviceAttached();
        }

        private void DeviceAttached()
        {
            if (USBDevice.Find(false, ref DevicePathName, Handle))
            {
                CopierStatus.Message(Strings.DeviceAttached, Status.ImportantStatus, Status.ErrorType.ERROR_NONE);
                BackgroundThreads = new NOBBackgroundThread(this, USBDevice, Copier, ThisPC, UserLogEvents, DebugLogEvents);
                BackgroundThreads.Start();
            }
            else
            {
                CopierStatus.Message(Strings.StartupNoDevice, Status.ErrorStatus, Status.ErrorType.ERROR_WARNING);
            }
        }

        private void DeviceDetached()
        {
            USBDevice.USBDevice.FreeDeviceHandle();
            if (BackgroundThreads != null)
            {
                BackgroundThreads.Stop();
                BackgroundThreads = null;
            }
            CopierStatus.Message(Strings.DeviceDetached, Status.ErrorStatus, Status.ErrorType.ERROR_WARNING);
        }

        protected override void WndProc(ref Message Msg)
        {
            switch (Msg.Msg)
            {
                case WM_DRAWCLIPBOARD:
                    if (JoiningChain)
                    {
                        JoiningChain = false;
                    }
                    else if (USBDevice.IsDeviceAvailable())
                    {
                        // A change is only signalled while the device is there; with no device it
                        // is dropped, not kept for later.
                        ThreadSignals.DoCopy = true;
                    }
                    // Passing the message on keeps the later viewers informed.
                    if (NextClipboardViewer != IntPtr.Zero)
                    {
                        User32.SendMessage(NextClipboardViewer, Msg.Msg, Msg.WParam, Msg.LParam);
                    }
                    break;
                case WM_CHANGECBCHAIN:
                    // WParam is the viewer leaving and LParam the one after it. If our next viewer
                    // leaves, we link past it; otherwise the notice goes down the chain.
                    if (Msg.WParam == NextClipboardViewer)
                    {
                        NextClipboardViewer = Msg.LParam;
                    }
                    else if (NextClipboardViewer != IntPtr.Zero)
                    {
                        User32.SendMessage(NextClipboardViewer, Msg.Msg, Msg.WParam, Msg.LParam);
                    }
                    break;
                case DeviceManagement.WM_DEVICECHANGE:
                    // Any device change other than a completed removal is taken as a possible
                    // arrival, and a search runs only while no device is available.
                    if (Msg.WParam.ToInt32() == DeviceManagement.DBT_DEVICEREMOVECOMPLETE)
                    {
                        if (USBDevice.IsDeviceAvailable())
                        {
                            DeviceDetached();
                        }
                    }
                    else if (!USBDevice.IsDeviceAvailable())
                    {
                        DeviceAttached();
                    }
                    break;
            }
            // Every message, handled here or not, also goes to the base handler.
            base.WndProc(ref Msg);
        }

        /// <summary>
        /// Closing hides the window to the tray; quitting leaves the clipboard viewer chain and closes the device
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs EvArgs)
        {
            // Only a user's close is turned into hiding. Application.Exit from the tray menu comes
            // with another reason and goes on to the cleanup below.
            if (EvArgs.CloseReason == CloseReason.UserClosing)
            {
                EvArgs.Cancel = true;
                CopierStatus.HideApplicationWindow();
                return;
            }
            // Leaving the chain hands our next viewer to the one before us, so the chain stays
            // whole after this window is gone.
            User32.ChangeClipboardChain(Handle, NextClipboardViewer);
            if (USBDevice.IsDeviceAvailable())
            {
                USBDevice.Close(ThisPC.ID);
            }
            if (BackgroundThreads != null)
            {
                BackgroundThreads.Stop();
            }
            if (USBDevice.DeviceNotificationHandle != IntPtr.Zero)
            {
                USBDevice.DeviceManagement.StopReceivingDeviceNotifications(USBDevice.DeviceNotificationHandle);
            }
            CopierStatus.ClearTray();
            base.OnFormClosing(EvArgs);
        }

        /// <summary>
        /// Redraw the progress of a transfer, which runs on the window's thread, and let the window answer the user meanwhile
        /// </summary>
        private void DrawProgress()
        {
            CopierStatus.RedrawProgress();
            // DoEvents lets the window handle clicks such as Cancel while the transfer holds its
            // thread.
            Application.DoEvents();
        }

        private void OnCancel(object Sender, EventArgs EvArgs)
        {
            // The flag is volatile so a read on any thread sees the latest click.
            CancelRequest = true;
            CopierStatus.Message(Strings.Cancelling);
        }

        private void OnOverride(object Sender, EventArgs EvArgs)
        {
            OverrideRequest = true;
            // Override also raises DoCopy, as a clipboard change does.
            ThreadSignals.DoCopy = true;
        }

        private void OnWindow(MethodInvoker Action)
        {
            // From another thread the action is queued with BeginInvoke and this returns without
            // waiting. On the window's thread it runs at once.
            if (InvokeRequired)
            {
                BeginInvoke(Action);
            }
            else
            {
                Action();
            }
        }

        /// <summary>
        /// Show a status text
        /// </summary>
        public void StatusMessage(String Text)
        {
            CopierStatus.Message(Text);
        }

        /// <summary>
        /// Enable or disable the Cancel button
        /// </summary>
        public void AllowCancel(bool Allow)
        {
            OnWindow(() => CancelButton.Enabled = Allow);
        }

        /// <summary>
        /// Check whether the user asked to cancel the copy
        /// </summary>
        public bool CopyCancelled()
        {
            return CancelRequest;
        }

        /// <summary>
        /// Forget the user's request to cancel
        /// </summary>
        public void ClearCancelRequest()
        {
            CancelRequest = false;
        }

        /// <summary>
        /// Enable the Override button, which sends a copy over the size limit; disabling it forgets its request
        /// </summary>
        public void AllowOverride(bool Allow)
        {
            if (!Allow)
            {
                // The request is cleared right away, not queued with the button change, so a later
                // OverrideRequestPending already sees it gone.
                OverrideRequest = false;
            }
            OnWindow(() => OverrideButton.Enabled = Allow);
        }

        /// <summary>
        /// Check whether the user asked to send a copy over the size limit
        /// </summary>
        public bool OverrideRequestPending()
        {
            return OverrideRequest;
        }
    }
}
