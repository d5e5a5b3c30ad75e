/*
 * Declares the field half of the event sink class and one delegate type per callback of the
 * control's event interface. AxFiScn creates the sink, assigns only the delegates it needs, and
 * passes the sink to IConnectionPoint.Advise, which fills m_dwCookie. DetachSink later returns
 * that cookie to Unadvise to end the connection.
 */
namespace FiScnLib
{
    /// <summary>
    /// Fields of the event sink: the connection point cookie and one delegate per event of
    /// _DFiScnEvents, called by the sink methods declared in _DFiScnEvents.cs.
    /// </summary>
    public sealed partial class _DFiScnEvents_SinkHelper
    {
        /// <summary>
        /// Written by Advise through an out argument and read back by Unadvise. It only means
        /// something while the sink is advised.
        /// </summary>
        public int m_dwCookie;

        /// <summary>
        /// Delegates that nobody assigns stay null. AxFiScn assigns only
        /// m_NegotiateCapabilitiesDelegate and m_ScanToFileDelegate.
        /// </summary>
        public _DFiScnEvents_ScanToDibEventHandler m_ScanToDibDelegate;
        public _DFiScnEvents_ScanToRawEventHandler m_ScanToRawDelegate;
        public _DFiScnEvents_DetectJobSeparatorEventHandler m_DetectJobSeparatorDelegate;
        public _DFiScnEvents_NegotiateCapabilitiesEventHandler m_NegotiateCapabilitiesDelegate;
        public _DFiScnEvents_ScanToFileEventHandler m_ScanToFileDelegate;
        public _DFiScnEvents_BeforeScanEventHandler m_BeforeScanDelegate;
        public _DFiScnEvents_DetectBarcodeEventHandler m_DetectBarcodeDelegate;
        public _DFiScnEvents_DetectPatchCodeEventHandler m_DetectPatchCodeDelegate;
        public _DFiScnEvents_DetectBarcodeDetailEventHandler m_DetectBarcodeDetailDelegate;
        public _DFiScnEvents_PropertySettingMultiImageEventHandler m_PropertySettingMultiImageDelegate;
        public _DFiScnEvents_NegotiateCapabilitiesMultiImageEventHandler m_NegotiateCapabilitiesMultiImageDelegate;
        public _DFiScnEvents_ScanToDib2EventHandler m_ScanToDib2Delegate;
        public _DFiScnEvents_ScanToRaw2EventHandler m_ScanToRaw2Delegate;
        public _DFiScnEvents_PagePartitionEventHandler m_PagePartitionDelegate;
        public _DFiScnEvents_ScanToDibExEventHandler m_ScanToDibExDelegate;
        public _DFiScnEvents_ScanToRawExEventHandler m_ScanToRawExDelegate;
    }

    /// <summary>
    /// The image value arrives as an int here. The Ex variants further down carry the same kind of
    /// value as long.
    /// </summary>
    public delegate void _DFiScnEvents_ScanToDibEventHandler(int hDib);

    /// <summary>
    /// Raw callbacks pass the image's resolution, width, length, bits per pixel, compression type
    /// and size along with the image value itself.
    /// </summary>
    public delegate void _DFiScnEvents_ScanToRawEventHandler(short Resolution, int ImageWidth, int ImageLength, short BitPerPixel, short CompressionType, int Size, int hRaw);

    public delegate void _DFiScnEvents_DetectJobSeparatorEventHandler();

    public delegate void _DFiScnEvents_NegotiateCapabilitiesEventHandler();

    /// <summary>
    /// This delegate shares its name with the one in AxFiScnLib but takes the control's own (count,
    /// file name) arguments, not (sender, event object).
    /// </summary>
    public delegate void _DFiScnEvents_ScanToFileEventHandler(int ScanCount, string FileName);

    public delegate void _DFiScnEvents_BeforeScanEventHandler();

    public delegate void _DFiScnEvents_DetectBarcodeEventHandler(int ReadCount, int BarcodeType, string BarcodeText);

    public delegate void _DFiScnEvents_DetectPatchCodeEventHandler(int ReadCount, int PatchCodeType);

    /// <summary>
    /// Ten values in a fixed order per call. A handler's parameter list must match it exactly to be
    /// assignable.
    /// </summary>
    public delegate void _DFiScnEvents_DetectBarcodeDetailEventHandler(int ReadCount, int BarcodeCount, int BarcodeTotalCount, int BarcodeType, int BarcodeTextLength, string BarcodeText, int BarcodeX, int BarcodeY, int BarcodeRotation, int BarcodeConfidence);

    public delegate void _DFiScnEvents_PropertySettingMultiImageEventHandler(short StreamCount, short PageSide);

    public delegate void _DFiScnEvents_NegotiateCapabilitiesMultiImageEventHandler(short StreamCount, short PageSide, short PixelType, short Resolution, short UpperLowerDivision);

    /// <summary>
    /// Dib is by reference: a value written by the handler goes back to the control.
    /// </summary>
    public delegate void _DFiScnEvents_ScanToDib2EventHandler(ref int Dib);

    /// <summary>
    /// Raw is by reference, as Dib is in ScanToDib2, so a value the handler writes goes back to the
    /// caller.
    /// </summary>
    public delegate void _DFiScnEvents_ScanToRaw2EventHandler(short Resolution, int ImageWidth, int ImageLength, short BitPerPixel, short CompressionType, int Size, ref int Raw);

    public delegate void _DFiScnEvents_PagePartitionEventHandler();

    /// <summary>
    /// The Ex events carry the image as a 64-bit value.
    /// </summary>
    public delegate void _DFiScnEvents_ScanToDibExEventHandler(long Dib);

    public delegate void _DFiScnEvents_ScanToRawExEventHandler(short Resolution, int ImageWidth, int ImageLength, short BitPerPixel, short CompressionType, int Size, long Raw);
}
