// Stand-in for the asset-store file browser: Mono's Windows Forms open-file dialog.
using System;
using System.Windows.Forms;

namespace AnotherFileBrowser.Windows
{
    public class BrowserProperties
    {
        public string title = "Open";
        public string initialDir;
        public string filter;
        public int filterIndex;
        public bool restoreDirectory = true;
    }

    public class FileBrowser
    {
        public void OpenFileBrowser(BrowserProperties browserProperties, Action<string> filepath)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = browserProperties.title;
                // Mono starts in ~/Desktop, which the dialog refuses when it does not exist.
                dialog.InitialDirectory = browserProperties.initialDir ?? Environment.CurrentDirectory;
                dialog.Filter = browserProperties.filter;
                dialog.FilterIndex = browserProperties.filterIndex;
                dialog.RestoreDirectory = browserProperties.restoreDirectory;
                if (dialog.ShowDialog() == DialogResult.OK)
                    filepath(dialog.FileName);
            }
        }
    }
}
