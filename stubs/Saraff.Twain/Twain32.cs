// Stand-in for the Saraff.Twain TWAIN library and the scanner behind it; this is NOT the real
// library and talks to no TWAIN driver or device. It offers only the members the OCR client's
// TwainWrapper calls. Its single source is a virtual scanner whose pages are the image files
// (.jpg, .jpeg, .png, .bmp, .tif, .tiff) of the folder named by the environment variable
// TWAIN_STUB_PAGES, delivered in ordinal file-name order.
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Saraff.Twain
{
    /// <summary>
    /// Capabilities that can be set on the data source. Only the one the client uses is listed.
    /// </summary>
    public enum TwCap
    {
        DuplexEnabled = 0x1013
    }

    /// <summary>
    /// A TWAIN session with one virtual scanner that reads its pages from TWAIN_STUB_PAGES.
    /// </summary>
    public class Twain32 : IDisposable
    {
        public const string PagesVariable = "TWAIN_STUB_PAGES";
        public const string VirtualSourceName = "Virtual Scanner";

        private static readonly string[] PageExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".tif", ".tiff" };

        private bool dsmOpen;
        private bool sourceOpen;
        private int sourceIndex;

        public event EventHandler<EndXferEventArgs> EndXfer;
        public event EventHandler AcquireCompleted;
        public event EventHandler<AcquireErrorEventArgs> AcquireError;

        /// <summary>
        /// Stored only; the virtual scanner has no user interface.
        /// </summary>
        public bool ShowUI { get; set; }

        /// <summary>
        /// Stored only; the virtual source has nothing to disable after a scan.
        /// </summary>
        public bool DisableAfterAcquire { get; set; }

        /// <summary>
        /// The virtual scanner is always listed, whether or not the DSM is open.
        /// </summary>
        public int SourcesCount
        {
            get { return 1; }
        }

        public int SourceIndex
        {
            get
            {
                return sourceIndex;
            }
            set
            {
                CheckSourceIndex(value);
                sourceIndex = value;
            }
        }

        public void OpenDSM()
        {
            dsmOpen = true;
        }

        public void CloseDSM()
        {
            CloseDataSource();
            dsmOpen = false;
        }

        public string GetSourceProductName(int index)
        {
            CheckSourceIndex(index);
            return VirtualSourceName;
        }

        public void OpenDataSource()
        {
            if (!dsmOpen)
            {
                throw new InvalidOperationException("The data source manager is not open; call OpenDSM first.");
            }
            sourceOpen = true;
        }

        public void CloseDataSource()
        {
            sourceOpen = false;
        }

        /// <summary>
        /// The virtual scanner has no capabilities to set; the value is ignored.
        /// </summary>
        public void SetCap(TwCap capability, object value)
        {
        }

        /// <summary>
        /// Runs synchronously: raises EndXfer for each page until the pages run out or the data
        /// source is closed, then AcquireCompleted. Raises AcquireError instead when there is
        /// nothing to scan or a page cannot be read.
        /// </summary>
        public void Acquire()
        {
            if (!sourceOpen)
            {
                throw new InvalidOperationException("The data source is not open; call OpenDataSource first.");
            }

            List<string> pages;
            try
            {
                pages = FindPages();
            }
            catch (Exception ex)
            {
                OnAcquireError(ex);
                return;
            }

            foreach (string page in pages)
            {
                // The client closes the source from inside its EndXfer handler to cancel.
                if (!sourceOpen)
                {
                    break;
                }

                ImageSource image;
                try
                {
                    image = LoadPage(page);
                }
                catch (Exception ex)
                {
                    OnAcquireError(new IOException("Could not read page '" + page + "'.", ex));
                    return;
                }

                EventHandler<EndXferEventArgs> endXfer = EndXfer;
                if (endXfer != null)
                {
                    endXfer(this, new EndXferEventArgs(image));
                }
            }

            EventHandler completed = AcquireCompleted;
            if (completed != null)
            {
                completed(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            CloseDataSource();
            CloseDSM();
        }

        private void CheckSourceIndex(int index)
        {
            if (index < 0 || index >= SourcesCount)
            {
                throw new ArgumentOutOfRangeException("index", index, "There is only one source (index 0).");
            }
        }

        private static List<string> FindPages()
        {
            string folder = Environment.GetEnvironmentVariable(PagesVariable);
            if (string.IsNullOrEmpty(folder))
            {
                throw new InvalidOperationException("No paper: the environment variable " + PagesVariable + " is not set.");
            }
            if (!Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException("No paper: the folder '" + folder + "' named by " + PagesVariable + " does not exist.");
            }

            List<string> pages = new List<string>();
            foreach (string file in Directory.GetFiles(folder))
            {
                string extension = Path.GetExtension(file);
                if (Array.Exists(PageExtensions, e => string.Equals(extension, e, StringComparison.OrdinalIgnoreCase)))
                {
                    pages.Add(file);
                }
            }
            if (pages.Count == 0)
            {
                throw new FileNotFoundException("No paper: the folder '" + folder + "' named by " + PagesVariable + " holds no image files.");
            }

            pages.Sort((a, b) => string.CompareOrdinal(Path.GetFileName(a), Path.GetFileName(b)));
            return pages;
        }

        private static ImageSource LoadPage(string path)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                frame.Freeze();
                return frame;
            }
        }

        private void OnAcquireError(Exception exception)
        {
            EventHandler<AcquireErrorEventArgs> handler = AcquireError;
            if (handler != null)
            {
                handler(this, new AcquireErrorEventArgs(exception));
            }
        }

        public class EndXferEventArgs : EventArgs
        {
            public EndXferEventArgs(ImageSource imageSource)
            {
                ImageSource = imageSource;
            }

            public ImageSource ImageSource { get; private set; }
        }

        public class AcquireErrorEventArgs : EventArgs
        {
            public AcquireErrorEventArgs(Exception exception)
            {
                Exception = exception;
            }

            public Exception Exception { get; private set; }

            public override string ToString()
            {
                return "TWAIN acquire error (virtual scanner): " + Exception;
            }
        }
    }
}
