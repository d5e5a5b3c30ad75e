/*
 * Declares the managed form of a COM interface through which callers drive a scanner control. Its
 * calls check whether a scanner or feeder is ready, open and close the scanner, choose a source,
 * start, cancel and monitor scans, and read or set capabilities, triplets and templates. No method
 * has a managed body: the runtime forwards each call to the imported COM object, and the DispId on
 * each method is the number that picks the member. Because of PreserveSig, results come back as
 * plain values rather than being turned into exceptions, so callers must check them.
 */
namespace FiScnLib {
    using System;
    using System.Runtime.InteropServices;
    using System.Runtime.CompilerServices;

    /// <summary>
    /// This GUID ties the declaration to the interface the COM object exposes; a different value
    /// would no longer match it.
    /// </summary>
    [Guid("383DF551-B568-4E66-99C6-8ABBEE951537")]
    [TypeLibType(4112)]
    [InterfaceType(2)]
    [ComImport()]
    public interface _DFiScn
    {

        /// <summary>
        /// Returns a bool directly rather than a status code; the window handle travels as a 32-bit
        /// int, as the OLE_HANDLE alias declares.
        /// </summary>
        [DispId(35)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        bool ScannerAvailable([ComAliasName("stdole.OLE_HANDLE")] [In()] int hWnd);

        /// <summary>
        /// The int result is whatever status the COM object returns, passed back unchanged; nothing
        /// here assigns meanings to its values.
        /// </summary>
        [DispId(36)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int OpenScanner([ComAliasName("stdole.OLE_HANDLE")] [In()] int hWnd);

        /// <summary>
        /// Takes the same window handle argument as OpenScanner and returns the object's status
        /// unchanged.
        /// </summary>
        [DispId(37)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int CloseScanner([ComAliasName("stdole.OLE_HANDLE")] [In()] int hWnd);

        [DispId(38)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int SelectSource([ComAliasName("stdole.OLE_HANDLE")] [In()] int hWnd);

        [DispId(39)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int StartScan([ComAliasName("stdole.OLE_HANDLE")] [In()] int hWnd);

        [DispId(40)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int SetupDataSourceProperties([ComAliasName("stdole.OLE_HANDLE")] [In()] int hWnd);

        [DispId(41)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int CallEEPROMTool([ComAliasName("stdole.OLE_HANDLE")] [In()] int hWnd);

        [DispId(45)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int ClearPage([ComAliasName("stdole.OLE_HANDLE")] [In()] int hWnd);

        /// <summary>
        /// Capability id, item type and value are passed as plain numbers; nothing on the managed
        /// side checks their range or whether they fit together.
        /// </summary>
        [DispId(53)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int SetCapability(short nCap, short nItemType, int lItemValue);

        /// <summary>
        /// The capability value comes back through lpItemValue, so the caller must pass an
        /// initialised variable; that value is separate from the returned status.
        /// </summary>
        [DispId(54)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int GetCapability(short nCap, short nMsg, short nItemType, ref int lpItemValue);

        /// <summary>
        /// Template count, selection and name are reached through separate calls, so a caller can
        /// use the count to bound the indexes it passes to GetSIpcTemplateName.
        /// </summary>
        [DispId(81)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int GetSIpcTemplateCount();

        [DispId(82)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int GetSIpcTemplateSelect();

        [DispId(83)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int SetSIpcTemplateSelect(int nSIpcTemlate);

        /// <summary>
        /// The string comes back as a BSTR, which the marshaler converts to a managed string and
        /// then frees.
        /// </summary>
        [DispId(84)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [PreserveSig()]
        string GetSIpcTemplateName(int nSIpcTemplate);

        [DispId(88)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int CancelScan();

        [DispId(89)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int StartMonitor([ComAliasName("stdole.OLE_HANDLE")] [In()] int hWnd);

        [DispId(90)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int StopMonitor([ComAliasName("stdole.OLE_HANDLE")] [In()] int hWnd);

        /// <summary>
        /// Both results are written through ref parameters, and the return value carries only the
        /// call's status.
        /// </summary>
        [DispId(91)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int GetScannerButtonStatus(ref int lpButtonValue, ref int lpFunctionValue);

        [DispId(97)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int GetTWAINTemplateCount();

        [DispId(98)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int GetTWAINTemplateSelect();

        [DispId(99)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int SetTWAINTemplateSelect(int nSIpcTemlate);

        [DispId(100)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [PreserveSig()]
        string GetTWAINTemplateName(int nSIpcTemplate);

        /// <summary>
        /// Even this setter takes its value by ref, so the COM object can write a value back into
        /// the caller's variable.
        /// </summary>
        [DispId(108)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int SetTriplet(short nGroup, short nType, short nMsg, ref int lpItemValue);

        [DispId(109)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int GetTriplet(short nGroup, short nType, short nMsg, ref int lpItemValue);

        [DispId(110)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        bool FeederLoaded([ComAliasName("stdole.OLE_HANDLE")] [In()] int hWnd);

        /// <summary>
        /// OpenScanner2 has its own DispId, separate from OpenScanner, so the two calls reach
        /// different members of the object.
        /// </summary>
        [DispId(144)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int OpenScanner2([ComAliasName("stdole.OLE_HANDLE")] [In()] int hWnd);

        [DispId(168)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int CancelScan2();

        /// <summary>
        /// Unlike the other calls, AboutBox returns nothing, so the caller cannot see whether it
        /// succeeded.
        /// </summary>
        [DispId(-552)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        void AboutBox();

        [DispId(174)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int GetSourceCount();

        /// <summary>
        /// The index is passed straight through; GetSourceCount is the only call here that gives a
        /// count to bound it.
        /// </summary>
        [DispId(175)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        [PreserveSig()]
        string GetSourceName(int lSourceIndex);

        [DispId(176)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int GetSourceSelect();

        /// <summary>
        /// The source name goes in only, as a BSTR, and the result is a status code, not an index.
        /// </summary>
        [DispId(177)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType=MethodCodeType.Runtime)]
        [PreserveSig()]
        int SelectSourceName([MarshalAs(UnmanagedType.BStr)] [In()] string SourceName);
    }
}
