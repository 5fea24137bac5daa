/*
 * Shows a fixed preview. The constructor wraps a bitmap loaded from a web address in a WPF Image
 * and exposes it as Video, while ActiveTake, ForceFactor and MaximumRotationalForce keep their
 * defaults. None of the five events is raised, and TogglePlayback and Dispose do nothing, so a
 * bound view only ever sees the one still image.
 */
using System;
using System.Windows.Media.Imaging;
using WpfImage = System.Windows.Controls.Image;
using System.Windows.Media;
using System.Windows.Controls;

namespace TelnoRen.ViewModel.Interfaces.DesignTime
{
    public class ExplorerPreviewControlDesignVM : IExplorerPreviewControlVM, IDisposable
    {
        public ExplorerPreviewControlDesignVM()
        {
            // A BitmapImage built from an absolute web URI downloads in the background. The Image
            // can therefore show nothing until the download finishes, and it stays blank if the
            // download fails.
            ImageSource source = new BitmapImage(new Uri("http://static02.vg.no/drfront/images/2011-09/15/88-a22bab72-481bc9e4.jpeg"));
            Video = new WpfImage
            {
                Source = source
            };
        }

        #region IExplorerPreviewControlVM Members

        public ITakeVM ActiveTake
        {
            get;
            set;
        }

        public System.Windows.FrameworkElement Video
        {
            get;
            set;
        }

        public string ForceFactor
        {
            get;
            private set;
        }

        public string MaximumRotationalForce
        {
            get;
            private set;
        }

        #endregion

        #region Events

        public event Action ActiveTakeChanged;

        public event Action VideoFailedToOpen;

        public event Action VideoOpened;

        public event Action VideoClosed;

        public event Action VideoLoading;

        #endregion

        #region IExplorerPreviewControlVM Members

        public void TogglePlayback(bool play = false)
        {
            // no implementation
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // no implementation
        }

        #endregion
    }
}
