namespace USBClipboard {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class Strings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Strings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("USBC_BC_Application.Properties.Strings", typeof(Strings).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }
        
        internal static string Cancelled {
            get {
                return ResourceManager.GetString("Cancelled", resourceCulture);
            }
        }
        
        internal static string Cancelling {
            get {
                return ResourceManager.GetString("Cancelling", resourceCulture);
            }
        }
        
        internal static string CantChangeLeftHalf {
            get {
                return ResourceManager.GetString("CantChangeLeftHalf", resourceCulture);
            }
        }
        
        internal static string CantChangeRightHalf {
            get {
                return ResourceManager.GetString("CantChangeRightHalf", resourceCulture);
            }
        }
        
        internal static string ChoiceNoEncryption {
            get {
                return ResourceManager.GetString("ChoiceNoEncryption", resourceCulture);
            }
        }
        
        internal static string ChoiceNoMaximum {
            get {
                return ResourceManager.GetString("ChoiceNoMaximum", resourceCulture);
            }
        }
        
        internal static string ChoiceShowBalloons {
            get {
                return ResourceManager.GetString("ChoiceShowBalloons", resourceCulture);
            }
        }
        
        internal static string ChoiceSingleKey {
            get {
                return ResourceManager.GetString("ChoiceSingleKey", resourceCulture);
            }
        }
        
        internal static string ConfirmButton {
            get {
                return ResourceManager.GetString("ConfirmButton", resourceCulture);
            }
        }
        
        internal static string CopierError {
            get {
                return ResourceManager.GetString("CopierError", resourceCulture);
            }
        }
        
        internal static string CopierMemoryError {
            get {
                return ResourceManager.GetString("CopierMemoryError", resourceCulture);
            }
        }
        
        internal static string DataIsEncrypted {
            get {
                return ResourceManager.GetString("DataIsEncrypted", resourceCulture);
            }
        }
        
        internal static string DataIsUnencrypted {
            get {
                return ResourceManager.GetString("DataIsUnencrypted", resourceCulture);
            }
        }
        
        internal static string DefaultEncKey {
            get {
                return ResourceManager.GetString("DefaultEncKey", resourceCulture);
            }
        }
        
        internal static string DeviceAttached {
            get {
                return ResourceManager.GetString("DeviceAttached", resourceCulture);
            }
        }
        
        internal static string DeviceAttachFailed {
            get {
                return ResourceManager.GetString("DeviceAttachFailed", resourceCulture);
            }
        }
        
        internal static string DeviceDetached {
            get {
                return ResourceManager.GetString("DeviceDetached", resourceCulture);
            }
        }
        
        internal static string DeviceDisableFailed {
            get {
                return ResourceManager.GetString("DeviceDisableFailed", resourceCulture);
            }
        }
        
        internal static string DeviceEnableFailed {
            get {
                return ResourceManager.GetString("DeviceEnableFailed", resourceCulture);
            }
        }
        
        internal static string DeviceErrorNoPCs {
            get {
                return ResourceManager.GetString("DeviceErrorNoPCs", resourceCulture);
            }
        }
        
        internal static string DeviceErrorRejectedPCs {
            get {
                return ResourceManager.GetString("DeviceErrorRejectedPCs", resourceCulture);
            }
        }
        
        internal static string EncryptionFailure {
            get {
                return ResourceManager.GetString("EncryptionFailure", resourceCulture);
            }
        }
        
        internal static string EncryptionPassword {
            get {
                return ResourceManager.GetString("EncryptionPassword", resourceCulture);
            }
        }
        
        internal static string EncryptionSelectTitle {
            get {
                return ResourceManager.GetString("EncryptionSelectTitle", resourceCulture);
            }
        }
        
        internal static string ExplainDefaultKey {
            get {
                return ResourceManager.GetString("ExplainDefaultKey", resourceCulture);
            }
        }
        
        internal static string ExplainMaximumCopySize {
            get {
                return ResourceManager.GetString("ExplainMaximumCopySize", resourceCulture);
            }
        }
        
        internal static string ExplainPassword {
            get {
                return ResourceManager.GetString("ExplainPassword", resourceCulture);
            }
        }
        
        internal static string FormatNotSupported {
            get {
                return ResourceManager.GetString("FormatNotSupported", resourceCulture);
            }
        }
        
        internal static string IDKeyBadID {
            get {
                return ResourceManager.GetString("IDKeyBadID", resourceCulture);
            }
        }
        
        internal static string IDKeyBadKey {
            get {
                return ResourceManager.GetString("IDKeyBadKey", resourceCulture);
            }
        }
        
        internal static string IDKeyBadName {
            get {
                return ResourceManager.GetString("IDKeyBadName", resourceCulture);
            }
        }
        
        internal static string IDKeyOK {
            get {
                return ResourceManager.GetString("IDKeyOK", resourceCulture);
            }
        }
        
        internal static string MaximumCopySize {
            get {
                return ResourceManager.GetString("MaximumCopySize", resourceCulture);
            }
        }
        
        internal static string MaximumLargeAndSlow {
            get {
                return ResourceManager.GetString("MaximumLargeAndSlow", resourceCulture);
            }
        }
        
        internal static string MaximumTooLarge {
            get {
                return ResourceManager.GetString("MaximumTooLarge", resourceCulture);
            }
        }
        
        internal static string MaximumTooSmall {
            get {
                return ResourceManager.GetString("MaximumTooSmall", resourceCulture);
            }
        }
        
        internal static string MenuConfigure {
            get {
                return ResourceManager.GetString("MenuConfigure", resourceCulture);
            }
        }
        
        internal static string MenuExit {
            get {
                return ResourceManager.GetString("MenuExit", resourceCulture);
            }
        }
        
        internal static string MenuHide {
            get {
                return ResourceManager.GetString("MenuHide", resourceCulture);
            }
        }
        
        internal static string MenuShow {
            get {
                return ResourceManager.GetString("MenuShow", resourceCulture);
            }
        }
        
        internal static string MessageError {
            get {
                return ResourceManager.GetString("MessageError", resourceCulture);
            }
        }
        
        internal static string NewConfiguration {
            get {
                return ResourceManager.GetString("NewConfiguration", resourceCulture);
            }
        }
        
        internal static string NextButton {
            get {
                return ResourceManager.GetString("NextButton", resourceCulture);
            }
        }
        
        internal static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }
        
        internal static string NoEncryptionKey {
            get {
                return ResourceManager.GetString("NoEncryptionKey", resourceCulture);
            }
        }
        
        internal static string NoSupportedFormatReceived {
            get {
                return ResourceManager.GetString("NoSupportedFormatReceived", resourceCulture);
            }
        }
        
        internal static string NotEnoughMemory {
            get {
                return ResourceManager.GetString("NotEnoughMemory", resourceCulture);
            }
        }
        
        internal static string NotEnoughMemoryComparedTo {
            get {
                return ResourceManager.GetString("NotEnoughMemoryComparedTo", resourceCulture);
            }
        }
        
        internal static string NotEnoughMemoryComparison {
            get {
                return ResourceManager.GetString("NotEnoughMemoryComparison", resourceCulture);
            }
        }
        
        internal static string NothingToCopy {
            get {
                return ResourceManager.GetString("NothingToCopy", resourceCulture);
            }
        }
        
        internal static string OptionForPassword {
            get {
                return ResourceManager.GetString("OptionForPassword", resourceCulture);
            }
        }
        
        internal static string OptionsSubtitle {
            get {
                return ResourceManager.GetString("OptionsSubtitle", resourceCulture);
            }
        }
        
        internal static string OptionsTitle {
            get {
                return ResourceManager.GetString("OptionsTitle", resourceCulture);
            }
        }
        
        internal static string Override {
            get {
                return ResourceManager.GetString("Override", resourceCulture);
            }
        }
        
        internal static string Quit {
            get {
                return ResourceManager.GetString("Quit", resourceCulture);
            }
        }
        
        internal static string ReaderError {
            get {
                return ResourceManager.GetString("ReaderError", resourceCulture);
            }
        }
        
        internal static string ReceivedSize {
            get {
                return ResourceManager.GetString("ReceivedSize", resourceCulture);
            }
        }
        
        internal static string ReceivedWithSize {
            get {
                return ResourceManager.GetString("ReceivedWithSize", resourceCulture);
            }
        }
        
        internal static string Receiving {
            get {
                return ResourceManager.GetString("Receiving", resourceCulture);
            }
        }
        
        internal static string ReceivingSize {
            get {
                return ResourceManager.GetString("ReceivingSize", resourceCulture);
            }
        }
        
        internal static string ReceivingWithSize {
            get {
                return ResourceManager.GetString("ReceivingWithSize", resourceCulture);
            }
        }
        
        internal static string RecvDataFailedSize {
            get {
                return ResourceManager.GetString("RecvDataFailedSize", resourceCulture);
            }
        }
        
        internal static string RecvDataFailedWithSize {
            get {
                return ResourceManager.GetString("RecvDataFailedWithSize", resourceCulture);
            }
        }
        
        internal static string RecvDecryptionFailed {
            get {
                return ResourceManager.GetString("RecvDecryptionFailed", resourceCulture);
            }
        }
        
        internal static string RecvHeaderFailedSize {
            get {
                return ResourceManager.GetString("RecvHeaderFailedSize", resourceCulture);
            }
        }
        
        internal static string RecvHeaderFailedWithSize {
            get {
                return ResourceManager.GetString("RecvHeaderFailedWithSize", resourceCulture);
            }
        }
        
        internal static string RecvUnencryptedFailed {
            get {
                return ResourceManager.GetString("RecvUnencryptedFailed", resourceCulture);
            }
        }
        
        internal static string RegistryName {
            get {
                return ResourceManager.GetString("RegistryName", resourceCulture);
            }
        }
        
        internal static string SecondsRemaining {
            get {
                return ResourceManager.GetString("SecondsRemaining", resourceCulture);
            }
        }
        
        internal static string SendEncryptionFailed {
            get {
                return ResourceManager.GetString("SendEncryptionFailed", resourceCulture);
            }
        }
        
        internal static string SendFailedSize {
            get {
                return ResourceManager.GetString("SendFailedSize", resourceCulture);
            }
        }
        
        internal static string SendFailedUnits {
            get {
                return ResourceManager.GetString("SendFailedUnits", resourceCulture);
            }
        }
        
        internal static string SendFailedWithSize {
            get {
                return ResourceManager.GetString("SendFailedWithSize", resourceCulture);
            }
        }
        
        internal static string SendHeaderFailed {
            get {
                return ResourceManager.GetString("SendHeaderFailed", resourceCulture);
            }
        }
        
        internal static string Sending {
            get {
                return ResourceManager.GetString("Sending", resourceCulture);
            }
        }
        
        internal static string SendingFormats {
            get {
                return ResourceManager.GetString("SendingFormats", resourceCulture);
            }
        }
        
        internal static string SendingSize {
            get {
                return ResourceManager.GetString("SendingSize", resourceCulture);
            }
        }
        
        internal static string SendingWithSize {
            get {
                return ResourceManager.GetString("SendingWithSize", resourceCulture);
            }
        }
        
        internal static string SendNotifyACKFailed {
            get {
                return ResourceManager.GetString("SendNotifyACKFailed", resourceCulture);
            }
        }
        
        internal static string SendNotifyFailed {
            get {
                return ResourceManager.GetString("SendNotifyFailed", resourceCulture);
            }
        }
        
        internal static string SentFormats {
            get {
                return ResourceManager.GetString("SentFormats", resourceCulture);
            }
        }
        
        internal static string SentSize {
            get {
                return ResourceManager.GetString("SentSize", resourceCulture);
            }
        }
        
        internal static string SentTime {
            get {
                return ResourceManager.GetString("SentTime", resourceCulture);
            }
        }
        
        internal static string SentWithSize {
            get {
                return ResourceManager.GetString("SentWithSize", resourceCulture);
            }
        }
        
        internal static string StartNewCopier {
            get {
                return ResourceManager.GetString("StartNewCopier", resourceCulture);
            }
        }
        
        internal static string StartupFailure {
            get {
                return ResourceManager.GetString("StartupFailure", resourceCulture);
            }
        }
        
        internal static string StartupNoDevice {
            get {
                return ResourceManager.GetString("StartupNoDevice", resourceCulture);
            }
        }
        
        internal static string StartupStatus {
            get {
                return ResourceManager.GetString("StartupStatus", resourceCulture);
            }
        }
        
        internal static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }
        
        internal static string SummaryShareFormat {
            get {
                return ResourceManager.GetString("SummaryShareFormat", resourceCulture);
            }
        }
        
        internal static string SummaryShowBalloons {
            get {
                return ResourceManager.GetString("SummaryShowBalloons", resourceCulture);
            }
        }
        
        internal static string SummarySubtitle {
            get {
                return ResourceManager.GetString("SummarySubtitle", resourceCulture);
            }
        }
        
        internal static string SummarySubtitleClick {
            get {
                return ResourceManager.GetString("SummarySubtitleClick", resourceCulture);
            }
        }
        
        internal static string SummaryTitle {
            get {
                return ResourceManager.GetString("SummaryTitle", resourceCulture);
            }
        }
        
        internal static string ThisPCsKey {
            get {
                return ResourceManager.GetString("ThisPCsKey", resourceCulture);
            }
        }
        
        internal static string TooLarge {
            get {
                return ResourceManager.GetString("TooLarge", resourceCulture);
            }
        }
        
        internal static string TooLargeComparedTo {
            get {
                return ResourceManager.GetString("TooLargeComparedTo", resourceCulture);
            }
        }
        
        internal static string TooLargeComparison {
            get {
                return ResourceManager.GetString("TooLargeComparison", resourceCulture);
            }
        }
        
        internal static string UnableToCopyAFile {
            get {
                return ResourceManager.GetString("UnableToCopyAFile", resourceCulture);
            }
        }
        
        internal static string UnknownClipboardContent {
            get {
                return ResourceManager.GetString("UnknownClipboardContent", resourceCulture);
            }
        }
        
        internal static string WindowCaption {
            get {
                return ResourceManager.GetString("WindowCaption", resourceCulture);
            }
        }
        
        internal static string WriterError {
            get {
                return ResourceManager.GetString("WriterError", resourceCulture);
            }
        }
        
        internal static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }
    }
}
