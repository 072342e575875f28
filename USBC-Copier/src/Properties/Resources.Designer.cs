namespace USBC_BC_Application.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("USBC_BC_Application.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static global::System.Drawing.Icon KeysIcon
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("KeysIcon", resourceCulture);
            }
        }

        internal static global::System.Drawing.Icon NoKeysIcon
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("NoKeysIcon", resourceCulture);
            }
        }

        internal static global::System.Drawing.Icon USBClipboardIcon
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("USBClipboardIcon", resourceCulture);
            }
        }

        internal static global::System.Drawing.Icon USBClipboardIcon2
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("USBClipboardIcon2", resourceCulture);
            }
        }

        internal static global::System.Drawing.Icon USBClipboardIcon4
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("USBClipboardIcon4", resourceCulture);
            }
        }

        internal static global::System.Drawing.Icon USBClipboardIcon6
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("USBClipboardIcon6", resourceCulture);
            }
        }

        internal static global::System.Drawing.Icon USBClipboardIcon9
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("USBClipboardIcon9", resourceCulture);
            }
        }

        internal static global::System.Drawing.Icon USBClipboardIconError
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("USBClipboardIconError", resourceCulture);
            }
        }

        internal static global::System.Drawing.Icon USBClipboardIconWarning
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("USBClipboardIconWarning", resourceCulture);
            }
        }
    }
}
