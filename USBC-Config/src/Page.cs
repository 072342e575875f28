/*
 * Abstract base for the wizard's pages: each subclass sets CallerForm and implements Name,
 * DrawBasePage, Undraw and Redraw.
 */
using System.Windows.Forms;

namespace USBClipboard
{
    abstract class Page
    {
        protected MainForm CallerForm;

        public abstract string Name();
        public abstract void DrawBasePage();
        public abstract void Undraw();
        public abstract void Redraw();

        protected IDKey FileKey = new IDKey();
        protected IDKey RegistryKey = new IDKey();


        public Page()
        {
            // Every page is given a 16-byte FileKey; RegistryKey keeps whatever IDKey's
            // constructor sets.
            FileKey.Key = new byte[]{
                        0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00,
                        0x00,0x00,0x00,0x00,0x00,0x00,0x00,0x00};
                          
        }
        
    }
}
