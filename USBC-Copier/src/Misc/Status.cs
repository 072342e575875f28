/*
 * Drives the main window's status display. A text line is painted over the progress bar, and the
 * progress value is extrapolated between updates with a seconds-remaining estimate. An encryption
 * icon with a tooltip shows the encryption state, and the tray icon's image, text and balloons
 * show errors and percentage done. The tray menu shows, hides or exits the form and starts the
 * configuration program. Calls from worker threads are marshalled to the form's thread, text
 * appears only after SetGraphics, and nothing is drawn without a progress bar.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace USBClipboard
{
    class Status
    {
	    private MainForm CallerForm;
        private ProgressBar CallerProgress;
        private Graphics CallerGraphics;
	    private PictureBox CallerEncryptIcon;
	    private ToolTip CallerEncryptIconTooltip;
	    /// <summary>
	    /// Set only when the constructor gets a progress bar. Message and every drawing method
	    /// return early while it is false.
	    /// </summary>
	    private bool ProgressOK = false;
	    private int ProgressStart;
	    private int ProgressValue;
	    private int LastDrawnProgressValue;
	    /// <summary>
	    /// Amount added to ProgressValue by each RedrawProgress call, and the divisor of the
	    /// remaining-time estimate.
	    /// </summary>
	    private long ProgressRate;
	    private long TimeToGo; // linear progression model to calculate seconds remaining
	    private bool ProgressSend = false;
	    /// <summary>
	    /// Set once a value strictly inside the range arrives with a non-zero rate, and cleared
	    /// only by ResetProgress.
	    /// </summary>
	    private bool TimeShown = false;
	    /// <summary>
	    /// Base text without the remaining-time suffix, which RedrawProgress appends only while
	    /// drawing.
	    /// </summary>
	    private string StatusText = "";

        private Color ProgressBackground = SystemColors.InactiveCaption;
        private Color ProgressForeground = SystemColors.ActiveCaption;
        private Color ProgressText = SystemColors.ActiveCaptionText;
	
        private int ProgressEnd = 100;
        private string LastDrawnProgressText = "";

        private NotifyIcon TrayIcon;
        private ContextMenu TrayMenu;

	    /// <summary>
	    /// DoMessage tests only the STATUS_BALLOON bit of these combinable flags.
	    /// </summary>
	    [Flags]
	    public enum StatusType
	    {
		    STATUS_NONE = 0,
		    STATUS_TEXT = 1,
		    STATUS_BALLOON = 2
	    };

	    public static StatusType ErrorStatus = StatusType.STATUS_TEXT | StatusType.STATUS_BALLOON;
	    public static StatusType InfoStatus = StatusType.STATUS_TEXT;
	    public static StatusType ImportantStatus = StatusType.STATUS_TEXT | StatusType.STATUS_BALLOON;
	
	    public enum ErrorType
	    {
		    ERROR_NONE = 0,
		    ERROR_WARNING = 1,
		    ERROR_ERROR = 2
	    };

	    /// <summary>
	    /// The tray icon is created before anything else, and the tooltip is attached to IconBox
	    /// even when no progress bar is given.
	    /// </summary>
	    public Status(MainForm Caller, ProgressBar Progress, PictureBox IconBox, bool StartupShowing)
	    {
		    CallerForm = Caller;
		    CallerEncryptIcon = IconBox;
		    AddIconToSystemTray(StartupShowing);
		    if (Progress != null)
		    {
			    // progress bar possible
			    ProgressOK = true;
			    CallerProgress = Progress;
			    CallerProgress.BackColor = ProgressBackground;
			    CallerProgress.ForeColor = ProgressForeground;
		    }
		    // in any case, we can show a tool tip
		    CallerEncryptIconTooltip = new ToolTip();
		    CallerEncryptIconTooltip.ShowAlways = true;
		    CallerEncryptIconTooltip.SetToolTip(CallerEncryptIcon, "Encryption status.");
	    }

        ~Status()
        {
            if (TrayIcon != null)
                TrayIcon.Dispose();
        }
        
        public void SetGraphics(Graphics G)
	    {
		    CallerGraphics = G;
	    }
        
        /// <summary>
        /// The order of the menu items matters, because SetTrayMenu reaches Show and Hide by the
        /// indices 0 and 1.
        /// </summary>
        private void AddIconToSystemTray(bool Show)
	    {
            TrayMenu = new ContextMenu();
		    TrayMenu.MenuItems.Add(Strings.MenuShow, new EventHandler(OnShow));
            TrayMenu.MenuItems.Add(Strings.MenuHide, new EventHandler(OnHide));
		    TrayMenu.MenuItems.Add(Strings.MenuConfigure, new EventHandler(OnConfigure));
		    TrayMenu.MenuItems.Add("-");
		    TrayMenu.MenuItems.Add(Strings.MenuExit, new EventHandler(OnExit));
		    TrayIcon = new NotifyIcon();
		    TrayIcon.Text = Application.ProductName;
		    TrayIcon.Icon = new Icon(USBC_BC_Application.Properties.Resources.USBClipboardIcon, 40, 40);
		    TrayIcon.ContextMenu = TrayMenu;
		    TrayIcon.MouseClick += new MouseEventHandler(ToggleApplicationWindow);
		    TrayIcon.Visible = true;
		    SetTrayMenu(Show);
	    }

        /// <summary>
        /// Only the entry that would change the window's state is visible: Hide while the window is
        /// shown, Show while it is hidden.
        /// </summary>
        public  void SetTrayMenu(bool StatusIsShown)
	    {
		    TrayIcon.ContextMenu.MenuItems[0].Visible = !StatusIsShown;	// show
		    TrayIcon.ContextMenu.MenuItems[1].Visible = StatusIsShown;	// hide
	    }
	    public void ClearTray()
	    {
		    TrayIcon.Visible = false;
	    }

        private void ShowApplicationWindow()
	    {
		    SetTrayMenu(true);
		    CallerForm.Visible = true;
	    }

	    public void HideApplicationWindow()
	    {
		    SetTrayMenu(false);
		    CallerForm.Visible = false;
	    }

	    /// <summary>
	    /// Only a left click toggles the window.
	    /// </summary>
	    private void ToggleApplicationWindow(object Sender, MouseEventArgs E)
	    {
		    if (E.Button == MouseButtons.Left)
		    {
			    if (CallerForm.Visible)
				    HideApplicationWindow();
			    else
				    ShowApplicationWindow();
		    }
	    }

        private void OnShow(object Sender, EventArgs E)
	    {
		    ShowApplicationWindow();
	    }

	    private void OnHide(object Sender, EventArgs E)
	    {
		    HideApplicationWindow();
	    }

	    private void OnConfigure(object Sender, EventArgs E)
	    {
		    RunConfigApplication();
	    }

	    private void OnExit(object sender, EventArgs e)
	    {
		    ClearTray();
		    Application.Exit();
	    }

	    public void Message(string Text)
	    {
		    Message(Text, StatusType.STATUS_NONE, ErrorType.ERROR_NONE);
	    }

        /// <summary>
        /// Invoke waits until DoMessage has run on the form's thread, so a worker-thread caller
        /// returns only after the display has changed.
        /// </summary>
        public void Message(string text, StatusType Type, ErrorType Error)
	    {
		    if (!ProgressOK)
			    return;
            // use different methods to invoke, depending on whether this is a background thread or not
            if (CallerForm.InvokeRequired)
                CallerForm.Invoke(new MethodInvoker(() => { DoMessage(text, Type, Error); } ));
            else
                DoMessage(text, Type, Error);
	    }

        /// <summary>
        /// Repaints the text and shows a balloon only if the configuration allows balloons and Type
        /// has the balloon bit. It then swaps the encryption and tray icons, disposing the replaced
        /// images after the new ones are set.
        /// </summary>
        private void DoMessage(string text, StatusType Type, ErrorType Error)
        {
            StatusText = text;
            RewriteProgressText(true); // actual writing of status text
            if (CallerForm.Config.UseBalloons() && ((Type & StatusType.STATUS_BALLOON) == StatusType.STATUS_BALLOON))
            {
                TrayIcon.BalloonTipText = StatusText;
                TrayIcon.ShowBalloonTip(0);
            }

            Image OldImage = CallerEncryptIcon.Image;
            if (CallerForm.Config.ConfiguredEncryptionType == Configuration.EncryptionType.CONFIGURATION_ENCRYPTION_NONE)
            {
                CallerEncryptIcon.Image = USBC_BC_Application.Properties.Resources.NoKeysIcon.ToBitmap();
                CallerEncryptIconTooltip.SetToolTip(CallerEncryptIcon, Strings.DataIsUnencrypted);
            }
            else
            {
                CallerEncryptIcon.Image = USBC_BC_Application.Properties.Resources.KeysIcon.ToBitmap();
                CallerEncryptIconTooltip.SetToolTip(CallerEncryptIcon, Strings.DataIsEncrypted);
            }

            if (OldImage != null)
                OldImage.Dispose();

            Icon OldIcon = TrayIcon.Icon;
            if (Error == ErrorType.ERROR_ERROR)
                TrayIcon.Icon = new Icon(USBC_BC_Application.Properties.Resources.USBClipboardIconError, 40, 40);
            else
                if (Error == ErrorType.ERROR_WARNING)
                    TrayIcon.Icon = new Icon(USBC_BC_Application.Properties.Resources.USBClipboardIconWarning, 40, 40);
                else
                    TrayIcon.Icon = new Icon(USBC_BC_Application.Properties.Resources.USBClipboardIcon, 40, 40);
            OldIcon.Dispose();
        }

        /// <summary>
        /// Draws StatusText at (4, 3), skipping the draw when it equals the last drawn text unless
        /// ForceWrite is set.
        /// </summary>
        private void WriteProgressText(bool ForceWrite)
	    {
		    if (!ProgressOK || CallerGraphics == null)
			    return;
		    if ((StatusText.CompareTo(LastDrawnProgressText) != 0) || ForceWrite)
		    {
			    using (Font TextFont = new Font(CallerForm.FontName, CallerForm.FontSizeSmall))
			    using (SolidBrush TextBrush = new SolidBrush(ProgressText))
				    CallerGraphics.DrawString(StatusText, TextFont, TextBrush, new PointF(4, 3));
			    LastDrawnProgressText = StatusText;
		    }
	    }

	    /// <summary>
	    /// Refresh repaints the bar and wipes earlier text, so the text is drawn again right after
	    /// it.
	    /// </summary>
	    public void RewriteProgressText(bool ForceWrite)
	    {
		    if (!ProgressOK || CallerGraphics == null)
			    return;
		    CallerProgress.Refresh();
		    CallerGraphics.Flush();
		    WriteProgressText(ForceWrite);
	    }

        /// <summary>
        /// Ignores empty or inverted ranges, resets the value to ProgressStart and redraws the
        /// status text against the new bounds.
        /// </summary>
        public void SetProgressRange(int From, int To)
	    {
		    if (To <= From)
			    return;
		    ProgressStart = From;
		    ProgressEnd = To;
		    UpdateProgressValue(0, 0, true);
		    ResetProgress();
		    if (ProgressOK)
		    {
			    CallerProgress.Minimum = From;
			    CallerProgress.Maximum = To;
		    }
		    Message(StatusText);
	    }

	    /// <summary>
	    /// A LastDrawnProgressValue of -1 and an empty last text force the next draw.
	    /// RedrawProgress is queued on the form's thread.
	    /// </summary>
	    public void ResetProgress()
	    {
		    LastDrawnProgressValue = -1;
		    LastDrawnProgressText = "";
		    UpdateProgressValue(ProgressStart, 0, true);
            CallerForm.BeginInvoke(new MethodInvoker(() => { RedrawProgress(); } ));
		    TimeShown = false;
	    }

        /// <summary>
        /// Widens the bar's range when Value lies outside it, so a value of 150 with an end of 100
        /// moves the end to 150.
        /// </summary>
        public void UpdateProgressValue(int Value, long ByteRate, bool Send)
	    {
		    ProgressValue = Value;
		    ProgressRate = ByteRate;
		    ProgressSend = Send;
		    if (ProgressOK)
		    {
			    if (Value < ProgressStart)
			    {
				    ProgressStart = Value;
				    CallerProgress.Minimum = Value;
			    }
			    if (Value > ProgressEnd)
			    {
				    ProgressEnd = Value;
				    CallerProgress.Maximum = Value;
			    }
			    if (Value > 0 && (Value < ProgressEnd) && ByteRate != 0) // cannot show time due to lack of info..
				    TimeShown = true;
		    }
	    }

        public int GetProgress()
	    {
		    return ProgressValue;
	    }
	
        /// <summary>
        /// Each call during a copy or paste advances ProgressValue by ProgressRate, capped at
        /// ProgressEnd, so the bar moves between real updates. When no operation runs, it only
        /// draws text that has changed.
        /// </summary>
        public void RedrawProgress()
	    {
		    if (!ProgressOK)
			    return;
            if (!CallerForm.ThreadSignals.DoCopy && !CallerForm.ThreadSignals.DoPaste) // no operation is running: stop simulation
            {
                WriteProgressText(false);
                return;
            }
		    // simulate the future
		    ProgressValue += Convert.ToInt32(ProgressRate);
		    if (ProgressValue > ProgressEnd)
			    ProgressValue = ProgressEnd;
		    // now we have the "future" (between updates) in these two variables
		    int ValueNow = ProgressValue;
		    long RateNow = ProgressRate;
		
		    if (ValueNow != LastDrawnProgressValue)
		    {
			    LastDrawnProgressValue = CallerProgress.Value = ValueNow;
			    // draw the progress text (if applicable seconds remaining, and unconditionally a percentage to the tray)
			    // by prepending the info to the status text
			    
			    string TextCopy = StatusText;
			    // The suffix is added only for a value strictly inside the range. StatusText is
			    // restored after drawing, so suffixes never pile up.
			    if ((ValueNow > 0) && (ValueNow < ProgressEnd))
			    {
				    if (TimeShown && RateNow != 0)
				    {
					    // The estimate is the remaining distance divided by the per-call rate. The
					    // shown value is replaced when the new estimate is lower or more than 1
					    // higher, so with TimeToGo at 10 a new 11 keeps 10, while 12 or 9 replace
					    // it. One is added so the text never shows 0.
					    long timetogo = (this.ProgressEnd - ValueNow) / RateNow;
					    long Change = timetogo - TimeToGo;
					    if ((Change > 1) || (Change < 0))
						    TimeToGo = timetogo;
					    this.StatusText += " - " + Convert.ToString(TimeToGo + 1) + Strings.SecondsRemaining;
				    }
				    else
					    StatusText += " ..."; // no time info, just ... appended
			    }
			    RewriteProgressText(true);
			    StatusText = TextCopy;
			    // draw the tray icon and text, depending only on Value and RangeEnd
                long Percentage = Convert.ToInt64(ValueNow) * 100 / ProgressEnd;
                string PercentageText = System.Windows.Forms.Application.ProductName;
                Icon OldIcon = TrayIcon.Icon;
                if ((Percentage > 0) && (Percentage < 100))
                {
                    PercentageText += " " + Convert.ToString(Percentage) + "%";
                    if (Percentage > 80)
                        TrayIcon.Icon = new Icon(USBC_BC_Application.Properties.Resources.USBClipboardIcon9, 40, 40);
                    else
                        if (Percentage > 60)
                            TrayIcon.Icon = new Icon(USBC_BC_Application.Properties.Resources.USBClipboardIcon6, 40, 40);
                        else
                            if (Percentage > 40)
                                TrayIcon.Icon = new Icon(USBC_BC_Application.Properties.Resources.USBClipboardIcon4, 40, 40);
                            else
                                TrayIcon.Icon = new Icon(USBC_BC_Application.Properties.Resources.USBClipboardIcon2, 40, 40);
                }
                else
                    TrayIcon.Icon = new Icon(USBC_BC_Application.Properties.Resources.USBClipboardIcon, 40, 40);
                TrayIcon.Text = PercentageText;
                OldIcon.Dispose();
		    }
	    }
	
	    /// <summary>
	    /// Starts USBC-Config.exe from the directory of the running executable.
	    /// </summary>
	    private void RunConfigApplication()
	    {
		    // now run the application itself
		    try
		    {
                System.Diagnostics.Process.Start(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath), "USBC-Config.exe"));
		    }
		    catch (System.Exception)
		    {
			    // ignore, as the configuration application may just not be there...
		    }
	    }
    }
}
