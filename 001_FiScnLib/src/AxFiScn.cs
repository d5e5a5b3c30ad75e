/*
 * Wraps an ActiveX control for Windows Forms by deriving from AxHost, with every member going
 * through one stored COM interface. AttachInterfaces stores the control's _DFiScn interface in
 * ocx. Each property then reads or writes by name through GetProperty and SetProperty, and each
 * method forwards to ocx after CheckOcx. CreateSink connects a sink whose delegates turn two of
 * the control's callbacks into the NegotiateCapabilities and ScanToFile events, and DetachSink
 * disconnects it. While ocx is null, every property and method throws
 * InvalidActiveXStateException.
 */
namespace AxFiScnLib
{
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices.ComTypes;
    using System.Windows.Forms;

    /// <summary>
    /// Windows Forms host of the scanner ActiveX control, limited to the members the client uses.
    /// </summary>
    public class AxFiScn : AxHost
    {
        /// <summary>
        /// Set by AttachInterfaces. It stays null if the cast there throws, and the wrapper members
        /// then keep throwing InvalidActiveXStateException.
        /// </summary>
        private FiScnLib._DFiScn ocx;
        /// <summary>
        /// Kept as a pair only after a successful Advise, so DetachSink can hand the sink's cookie
        /// to Unadvise. Both are null while no connection is held.
        /// </summary>
        private FiScnLib._DFiScnEvents_SinkHelper sink;
        private IConnectionPoint connectionPoint;

        /// <summary>
        /// The string passed to the base constructor is the class identifier that AxHost uses to
        /// create the control.
        /// </summary>
        public AxFiScn()
            : base("383df553-b568-4e66-99c6-8abbee951537")
        {
        }

        public event EventHandler NegotiateCapabilities;

        /// <summary>
        /// This is AxFiScnLib's (sender, event object) delegate. The sink uses a FiScnLib delegate
        /// of the same name with (int, string) parameters, and CreateSink bridges the two.
        /// </summary>
        public event _DFiScnEvents_ScanToFileEventHandler ScanToFile;

        /// <summary>
        /// String properties use a direct cast, so a null from the control comes back as null, and
        /// a non-string value throws InvalidCastException.
        /// </summary>
        public string TwainDS
        {
            get { return (string)GetProperty("TwainDS"); }
            set { SetProperty("TwainDS", value); }
        }

        public string FileName
        {
            get { return (string)GetProperty("FileName"); }
            set { SetProperty("FileName", value); }
        }

        /// <summary>
        /// Bool and short properties go through Convert rather than an unboxing cast, so a value
        /// the control boxes as another numeric type or as bool still converts.
        /// </summary>
        public bool Indicator
        {
            get { return Convert.ToBoolean(GetProperty("Indicator")); }
            set { SetProperty("Indicator", value); }
        }

        public bool AutoBright
        {
            get { return Convert.ToBoolean(GetProperty("AutoBright")); }
            set { SetProperty("AutoBright", value); }
        }

        public bool AutoBorderDetection
        {
            get { return Convert.ToBoolean(GetProperty("AutoBorderDetection")); }
            set { SetProperty("AutoBorderDetection", value); }
        }

        public bool EdgeRepair
        {
            get { return Convert.ToBoolean(GetProperty("EdgeRepair")); }
            set { SetProperty("EdgeRepair", value); }
        }

        public bool ShowSourceUI
        {
            get { return Convert.ToBoolean(GetProperty("ShowSourceUI")); }
            set { SetProperty("ShowSourceUI", value); }
        }

        public short PixelType
        {
            get { return Convert.ToInt16(GetProperty("PixelType")); }
            set { SetProperty("PixelType", value); }
        }

        public short PaperSupply
        {
            get { return Convert.ToInt16(GetProperty("PaperSupply")); }
            set { SetProperty("PaperSupply", value); }
        }

        public short Resolution
        {
            get { return Convert.ToInt16(GetProperty("Resolution")); }
            set { SetProperty("Resolution", value); }
        }

        public short PaperSize
        {
            get { return Convert.ToInt16(GetProperty("PaperSize")); }
            set { SetProperty("PaperSize", value); }
        }

        public short Rotation
        {
            get { return Convert.ToInt16(GetProperty("Rotation")); }
            set { SetProperty("Rotation", value); }
        }

        public short MultiFeed
        {
            get { return Convert.ToInt16(GetProperty("MultiFeed")); }
            set { SetProperty("MultiFeed", value); }
        }

        public short ScanTo
        {
            get { return Convert.ToInt16(GetProperty("ScanTo")); }
            set { SetProperty("ScanTo", value); }
        }

        public short FileType
        {
            get { return Convert.ToInt16(GetProperty("FileType")); }
            set { SetProperty("FileType", value); }
        }

        public int FileCounter
        {
            get { return Convert.ToInt32(GetProperty("FileCounter")); }
            set { SetProperty("FileCounter", value); }
        }

        public int ErrorCode
        {
            get { return Convert.ToInt32(GetProperty("ErrorCode")); }
        }

        /// <summary>
        /// Each method calls CheckOcx first. A call made before the control is attached then throws
        /// InvalidActiveXStateException with MethodInvoke rather than NullReferenceException, and
        /// the control's int result is returned unchanged.
        /// </summary>
        public int OpenScanner(int hWnd)
        {
            CheckOcx("OpenScanner");
            return ocx.OpenScanner(hWnd);
        }

        public int StartScan(int hWnd)
        {
            CheckOcx("StartScan");
            return ocx.StartScan(hWnd);
        }

        public int CloseScanner(int hWnd)
        {
            CheckOcx("CloseScanner");
            return ocx.CloseScanner(hWnd);
        }

        public int CancelScan()
        {
            CheckOcx("CancelScan");
            return ocx.CancelScan();
        }

        public int SetCapability(short nCap, short nItemType, int lItemValue)
        {
            CheckOcx("SetCapability");
            return ocx.SetCapability(nCap, nItemType, lItemValue);
        }

        protected override void AttachInterfaces()
        {
            try
            {
                // The cast binds the COM object from GetOcx to _DFiScn. Any failure is swallowed
                // and leaves ocx null.
                ocx = (FiScnLib._DFiScn)GetOcx();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Connects a sink to the control's event connection point; only the events exposed here
        /// get a delegate, the others are dropped by the sink.
        /// </summary>
        protected override void CreateSink()
        {
            try
            {
                FiScnLib._DFiScnEvents_SinkHelper newSink = new FiScnLib._DFiScnEvents_SinkHelper();
                // Each lambda raises the wrapper's event with this control as sender. ScanToFile's
                // count and file name are packed into a _DFiScnEvents_ScanToFileEvent.
                newSink.m_NegotiateCapabilitiesDelegate = () => RaiseOnNegotiateCapabilities(this, EventArgs.Empty);
                newSink.m_ScanToFileDelegate = (scanCount, fileName) => RaiseOnScanToFile(this, new _DFiScnEvents_ScanToFileEvent(scanCount, fileName));

                // The event interface's GUID selects the connection point. Advise writes the
                // cookie that Unadvise needs later straight into the sink's own field.
                IConnectionPointContainer container = (IConnectionPointContainer)GetOcx();
                Guid iid = typeof(FiScnLib._DFiScnEvents).GUID;
                IConnectionPoint cp;
                container.FindConnectionPoint(ref iid, out cp);
                cp.Advise(newSink, out newSink.m_dwCookie);

                // These are assigned only after Advise succeeds, so a failure anywhere above
                // leaves both fields null and DetachSink skips Unadvise.
                connectionPoint = cp;
                sink = newSink;
            }
            catch (Exception)
            {
            }
        }

        protected override void DetachSink()
        {
            try
            {
                if (connectionPoint != null && sink != null)
                {
                    connectionPoint.Unadvise(sink.m_dwCookie);
                }
            }
            catch (Exception)
            {
            }
            // Cleared even when Unadvise throws, so a later CreateSink starts without a stale
            // sink.
            connectionPoint = null;
            sink = null;
        }

        internal void RaiseOnNegotiateCapabilities(object sender, EventArgs e)
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot make the call hit null.
            EventHandler handler = NegotiateCapabilities;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        internal void RaiseOnScanToFile(object sender, _DFiScnEvents_ScanToFileEvent e)
        {
            _DFiScnEvents_ScanToFileEventHandler handler = ScanToFile;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        private void CheckOcx(string name)
        {
            if (ocx == null)
            {
                throw new InvalidActiveXStateException(name, ActiveXInvokeKind.MethodInvoke);
            }
        }

        /// <summary>
        /// _DFiScn declares no properties, so they are read and written through the control's
        /// IDispatch by name.
        /// </summary>
        private object GetProperty(string name)
        {
            if (ocx == null)
            {
                throw new InvalidActiveXStateException(name, ActiveXInvokeKind.PropertyGet);
            }
            // InvokeMember with GetProperty on a COM object is dispatched by name. A name the
            // control does not expose throws here, so each property's string must name a real
            // control property.
            return ocx.GetType().InvokeMember(name, BindingFlags.GetProperty, null, ocx, null);
        }

        private void SetProperty(string name, object value)
        {
            if (ocx == null)
            {
                throw new InvalidActiveXStateException(name, ActiveXInvokeKind.PropertySet);
            }
            // The value goes in as the only argument, boxed in the wrapper's own type, for example
            // short for PixelType or int for FileCounter.
            ocx.GetType().InvokeMember(name, BindingFlags.SetProperty, null, ocx, new object[] { value });
        }
    }

    public delegate void _DFiScnEvents_ScanToFileEventHandler(object sender, _DFiScnEvents_ScanToFileEvent e);

    /// <summary>
    /// Arguments of one ScanToFile callback. The public fields are set once, by the constructor.
    /// </summary>
    public class _DFiScnEvents_ScanToFileEvent
    {
        public int scanCount;
        public string fileName;

        public _DFiScnEvents_ScanToFileEvent(int scanCount, string fileName)
        {
            this.scanCount = scanCount;
            this.fileName = fileName;
        }
    }
}
