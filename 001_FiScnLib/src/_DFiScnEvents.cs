/*
 * Declares the event interface that a scanner COM object calls back on while it works, together
 * with a sink class that implements it. The events deliver scanned images as handles, raw data or
 * files, report barcodes, patch codes and job separators, and mark points where capabilities can
 * be negotiated. When the COM side calls a sink method, the method checks the matching delegate
 * field and invokes it with the same arguments; if the field is null, it does nothing. The
 * constructor starts the sink with every delegate null and the cookie at zero, so events are
 * ignored until handlers are stored in the fields of this partial class.
 */
namespace FiScnLib {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// The GUID identifies this event interface to COM and must stay equal to the one the source
    /// object declares for its events.
    /// </summary>
    [Guid("383DF552-B568-4E66-99C6-8ABBEE951537")]
    [TypeLibType(4096)]
    [InterfaceType(2)]
    [ComImport()]
    public interface _DFiScnEvents
    {

        /// <summary>
        /// The image arrives as a handle packed into a 32-bit int, as the OLE_HANDLE alias
        /// declares.
        /// </summary>
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void ScanToDib([ComAliasName("stdole.OLE_HANDLE")] [In()] int hDib);

        /// <summary>
        /// The raw image is described by its resolution, width, length, bits per pixel, a
        /// compression code and a byte Size, and hRaw is the handle to the data.
        /// </summary>
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void ScanToRaw(short Resolution, int ImageWidth, int ImageLength, short BitPerPixel, short CompressionType, int Size, [ComAliasName("stdole.OLE_HANDLE")] [In()] int hRaw);

        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void DetectJobSeparator();

        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void NegotiateCapabilities();

        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void ScanToFile(int ScanCount, [MarshalAs(UnmanagedType.BStr)] [In()] string FileName);

        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void BeforeScan();

        /// <summary>
        /// The barcode text arrives as a BSTR, which the marshaler turns into a managed string
        /// before the handler sees it.
        /// </summary>
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void DetectBarcode(int ReadCount, int BarcodeType, [MarshalAs(UnmanagedType.BStr)] [In()] string BarcodeText);

        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void DetectPatchCode(int ReadCount, int PatchCodeType);

        /// <summary>
        /// The ten values arrive in a fixed order, and the sink passes them on in exactly that
        /// order, so the delegate's parameters must line up one for one.
        /// </summary>
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void DetectBarcodeDetail(int ReadCount, int BarcodeCount, int BarcodeTotalCount, int BarcodeType, int BarcodeTextLength, [MarshalAs(UnmanagedType.BStr)] [In()] string BarcodeText, int BarcodeX, int BarcodeY, int BarcodeRotation, int BarcodeConfidence);

        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void PropertySettingMultiImage(short StreamCount, short PageSide);

        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void NegotiateCapabilitiesMultiImage(short StreamCount, short PageSide, short PixelType, short Resolution, short UpperLowerDivision);

        /// <summary>
        /// Dib is passed by ref, so a value the handler writes is returned to the COM caller.
        /// </summary>
        [DispId(12)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void ScanToDib2(ref int Dib);

        [DispId(13)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void ScanToRaw2(short Resolution, int ImageWidth, int ImageLength, short BitPerPixel, short CompressionType, int Size, ref int Raw);

        [DispId(14)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void PagePartition();

        /// <summary>
        /// ScanToDibEx carries the image as a 64-bit long instead of an int, so the value is not
        /// limited to 32 bits.
        /// </summary>
        [DispId(15)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void ScanToDibEx(long Dib);

        [DispId(16)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void ScanToRawEx(short Resolution, int ImageWidth, int ImageLength, short BitPerPixel, short CompressionType, int Size, long Raw);
    }

    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed partial class _DFiScnEvents_SinkHelper : _DFiScnEvents
    {
        /// <summary>
        /// Each sink method follows the same pattern: test the delegate field and invoke it only
        /// when set. With no handler the event is dropped silently, and the COM source gets no sign
        /// of it.
        /// </summary>
        public void ScanToDib(int hDib)
        {
            if ((m_ScanToDibDelegate != null))
            {
                m_ScanToDibDelegate(hDib);
            }
        }

        public void ScanToRaw(short Resolution, int ImageWidth, int ImageLength, short BitPerPixel, short CompressionType, int Size, int hRaw)
        {
            if ((m_ScanToRawDelegate != null))
            {
                // All seven arguments go through unchanged; the sink neither checks Size nor reads
                // the data behind hRaw.
                m_ScanToRawDelegate(Resolution, ImageWidth, ImageLength, BitPerPixel, CompressionType, Size, hRaw);
            }
        }

        public void DetectJobSeparator()
        {
            if ((m_DetectJobSeparatorDelegate != null))
            {
                m_DetectJobSeparatorDelegate();
            }
        }

        public void NegotiateCapabilities()
        {
            if ((m_NegotiateCapabilitiesDelegate != null))
            {
                m_NegotiateCapabilitiesDelegate();
            }
        }

        /// <summary>
        /// The scan count and file name are passed on as received; nothing here checks that the
        /// file exists.
        /// </summary>
        public void ScanToFile(int ScanCount, string FileName)
        {
            if ((m_ScanToFileDelegate != null))
            {
                m_ScanToFileDelegate(ScanCount, FileName);
            }
        }

        public void BeforeScan()
        {
            if ((m_BeforeScanDelegate != null))
            {
                m_BeforeScanDelegate();
            }
        }

        public void DetectBarcode(int ReadCount, int BarcodeType, string BarcodeText)
        {
            if ((m_DetectBarcodeDelegate != null))
            {
                // The barcode text is forwarded as is, so it may be null or empty if the source
                // sent it that way.
                m_DetectBarcodeDelegate(ReadCount, BarcodeType, BarcodeText);
            }
        }

        public void DetectPatchCode(int ReadCount, int PatchCodeType)
        {
            if ((m_DetectPatchCodeDelegate != null))
            {
                m_DetectPatchCodeDelegate(ReadCount, PatchCodeType);
            }
        }

        public void DetectBarcodeDetail(int ReadCount, int BarcodeCount, int BarcodeTotalCount, int BarcodeType, int BarcodeTextLength, string BarcodeText, int BarcodeX, int BarcodeY, int BarcodeRotation, int BarcodeConfidence)
        {
            if ((m_DetectBarcodeDetailDelegate != null))
            {
                // Forwards the ten barcode values in the order received, with no checks on lengths
                // or positions.
                m_DetectBarcodeDetailDelegate(ReadCount, BarcodeCount, BarcodeTotalCount, BarcodeType, BarcodeTextLength, BarcodeText, BarcodeX, BarcodeY, BarcodeRotation, BarcodeConfidence);
            }
        }

        public void PropertySettingMultiImage(short StreamCount, short PageSide)
        {
            if ((m_PropertySettingMultiImageDelegate != null))
            {
                m_PropertySettingMultiImageDelegate(StreamCount, PageSide);
            }
        }

        public void NegotiateCapabilitiesMultiImage(short StreamCount, short PageSide, short PixelType, short Resolution, short UpperLowerDivision)
        {
            if ((m_NegotiateCapabilitiesMultiImageDelegate != null))
            {
                m_NegotiateCapabilitiesMultiImageDelegate(StreamCount, PageSide, PixelType, Resolution, UpperLowerDivision);
            }
        }

        /// <summary>
        /// Because Dib is passed on by ref, whatever the handler assigns travels back to the COM
        /// caller; with no handler, Dib keeps the value it arrived with.
        /// </summary>
        public void ScanToDib2(ref int Dib)
        {
            if ((m_ScanToDib2Delegate != null))
            {
                m_ScanToDib2Delegate(ref Dib);
            }
        }

        public void ScanToRaw2(short Resolution, int ImageWidth, int ImageLength, short BitPerPixel, short CompressionType, int Size, ref int Raw)
        {
            if ((m_ScanToRaw2Delegate != null))
            {
                // As with ScanToDib2, only Raw is passed by ref, so a value the handler writes to
                // Raw is returned to the caller while the other six values are read only.
                m_ScanToRaw2Delegate(Resolution, ImageWidth, ImageLength, BitPerPixel, CompressionType, Size, ref Raw);
            }
        }

        public void PagePartition()
        {
            if ((m_PagePartitionDelegate != null))
            {
                m_PagePartitionDelegate();
            }
        }

        public void ScanToDibEx(long Dib)
        {
            if ((m_ScanToDibExDelegate != null))
            {
                // The 64-bit value is passed on as is; no conversion to an int handle happens
                // here.
                m_ScanToDibExDelegate(Dib);
            }
        }

        public void ScanToRawEx(short Resolution, int ImageWidth, int ImageLength, short BitPerPixel, short CompressionType, int Size, long Raw)
        {
            if ((m_ScanToRawExDelegate != null))
            {
                // This is the same as ScanToRaw except that the data value is a 64-bit long.
                m_ScanToRawExDelegate(Resolution, ImageWidth, ImageLength, BitPerPixel, CompressionType, Size, Raw);
            }
        }

        /// <summary>
        /// Being internal, the sink can only be created by code in this assembly.
        /// </summary>
        internal _DFiScnEvents_SinkHelper()
        {
            // The cookie starts at zero; nothing in this class changes it.
            m_dwCookie = 0;
            // Every delegate starts as null, so until a handler is stored, each incoming event
            // falls through its null check and does nothing.
            m_ScanToDibDelegate = null;
            m_ScanToRawDelegate = null;
            m_DetectJobSeparatorDelegate = null;
            m_NegotiateCapabilitiesDelegate = null;
            m_ScanToFileDelegate = null;
            m_BeforeScanDelegate = null;
            m_DetectBarcodeDelegate = null;
            m_DetectPatchCodeDelegate = null;
            m_DetectBarcodeDetailDelegate = null;
            m_PropertySettingMultiImageDelegate = null;
            m_NegotiateCapabilitiesMultiImageDelegate = null;
            m_ScanToDib2Delegate = null;
            m_ScanToRaw2Delegate = null;
            m_PagePartitionDelegate = null;
            m_ScanToDibExDelegate = null;
            m_ScanToRawExDelegate = null;
        }
    }
}
