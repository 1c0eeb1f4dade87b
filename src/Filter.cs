using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// Provides .NET API for Filter Component C++ API.
    /// </summary>
    public class Filter : IDisposable
    {
        /// <summary>
        /// The filter online license info
        /// </summary>
        private LicenseInfo m_license;

        /// <summary>
        /// The extract API
        /// </summary>
        private Extract m_extractAPI;

        #region members

        // define the version of Filter C++ API that .NET API uses
        internal const int KVFLTINTERFACE_REVISION = 7;

        internal const UInt16 KeyviewVersion = 12070;

        private KVFltInterfaceEx m_KVFltInterfaceEx;
        private HandleRef m_filterCtx;
        private uint m_filterFlags;
        private Charset m_outputCharSet;
        private string m_filterDirectory;
        private string m_inputFile;
        /// <summary>
        /// Holds only the options set through SetConfigOption, keyed by option type.
        /// </summary>
        private Hashtable m_configOptions;
        private Stream m_inputStream;
        /// <summary>
        /// The persistent stream context for stream input, shared by CanFilterEx, FilterTo and
        /// DoFilterChunk.
        /// </summary>
        private HandleRef m_inputStreamCtx;
        private KVFilterMode m_inputMethod;
        private Stream m_inputStreamChunk;
        /// <summary>
        /// A separate context used only when DoFilterChunk reads file input, together with
        /// m_inputStreamChunk.
        /// </summary>
        private HandleRef m_inputStreamChunkCtx;
        /// <summary>
        /// Each key from KVInputStreamCreate must go to KVStreamFree when its context closes.
        /// </summary>
        private int m_inputStreamChunkKey;
        private ExtractSubFileMetaConfig m_metaConfig;
        /// <summary>
        /// The unmanaged UTF-8 copy of the OOP source path, kept until it is replaced or the object
        /// is disposed.
        /// </summary>
        private IntPtr m_OOPSrcFile_cstr;
        private int m_inStreamKey;
        /// <summary>
        /// The registry of managed streams handed to the engine; it is shared with Extract.
        /// </summary>
        internal StreamIO m_streamIO;

        /// <summary>
        /// This is passed as the fDeleteOld argument of every Marshal.StructureToPtr call in this
        /// class. Each target block is freshly allocated and holds no earlier structure, so there
        /// is nothing to free. Passing true would make the marshaler try to free fields read from
        /// uninitialized memory.
        /// </summary>
        private static bool fDeleteOld = false;

        #endregion

        #region CFilter::KVCfgOption

        // KVFilterOption struct
        internal const int KVFLT_SETOOPSRCFILE = 0;

        internal const int KVFLT_SETTEMPDIRECTORY = 2;
        internal const int KVFLT_SETXMLCONFIGINFO = 3;
        internal const int KVFLT_SETSRCPASSWORD = 4;

        // TRUE/FALSE flags
        internal const int KVFLT_LOGICALPDF = 5;
        internal const int KVFLT_INCLREVISIONMARK = 6;
        internal const int KVFLT_NOEMBEDDEDOBJECT = 7;
        internal const int KVFLT_SHOWHIDDENTEXT = 8;
        internal const int KVFLT_NOCOMMENTS = 9;
        internal const int KVFLT_SHOWDATEFIELDCODE = 10;
        internal const int KVFLT_SKIPEMBEDDEDFONT = 11;
        internal const int KVFLT_SHOWFILENAMEFIELDCODE = 12;
        internal const int KVFLT_KEEPSOFTHYPHEN = 13;
        internal const int KVFLT_EXPORTALLMETADATA = 15;
        internal const int KVFLT_EXPORTTAGGEDCONTENT = 16;
        internal const int KVFLT_FILTERLOGICALORDER = 17;
        internal const int KVFLT_CHARSETDETECTION = 25;

        #endregion

        #region filter OOP
        /// <summary>
        /// Text buffers returned by fpFilterStream are released through this export once they have
        /// been copied.
        /// </summary>
        [DllImport("filterfordotnet")]
        private static extern int FilterFreeMemory(IntPtr poutputByte);
        #endregion

        #region PInvoke
        /// <summary>
        /// Fills the managed interface table with the engine's function pointers for the requested
        /// revision.
        /// </summary>
        [DllImport("kvfilter")]
        private static extern ErrorCode KV_GetFilterInterfaceEx([Out] KVFltInterfaceEx pInterfaceEx, int version);

        /// <summary>
        /// Definition for KeyView filter interface
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class KVFltInterfaceEx
        {
            /// <summary>
            /// The fields must keep the exact order and count of the native interface table,
            /// because marshaling fills the function pointers by position. Entries this class never
            /// calls are typed del_void only to hold their slot. Removing or reordering any field
            /// shifts every later delegate onto the wrong native function.
            /// </summary>
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpInit fpInit;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpShutdown fpShutdown;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpOpenStream fpOpenStream;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpOpenStreamEx2;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpCloseStream fpCloseStream;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpCanFilterCharMap;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpCanFilterFile fpCanFilterFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpCanFilterStream fpCanFilterStream;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpFilterStream fpFilterStream;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpFilterFile fpFilterFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpAutoRecFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpAutoRecStream;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpGetOLESummaryInfo fpGetOLESummaryInfo;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpGetOLESummaryInfoFile fpGetOLESummaryInfoFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpFreeOLESummaryInfo fpFreeOLESummaryInfo;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpGetTrgCharSet fpGetTrgCharSet;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpSetTimeout fpSetTimeout;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpSetSrcCharSet fpSetSrcCharSet;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpSetReplacementChar fpSetReplacementChar;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpGetDocInfoStream fpGetDocInfoStream;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpGetDocInfoFile fpGetDocInfoFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpIsArchiveFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpIsArchiveFileSupported;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpOpenArchiveFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpGetNumFilesInArchiveFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpGetArchiveFileInfo;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpExtractArchiveFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpCloseArchiveFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpFileToInputStreamCreate;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpFileToInputStreamFree;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpCanFilterAsContainer;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpOpenContainerStream;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpCloseContainerStream;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpGetNumFilesInContainer;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpGetContainerSubFileInfo;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpSetExtractionPath;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpSetExtractionOverwrite;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpExtractContainerSubFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpGetContainerContent;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpGetKvErrorCodeEx fpGetKvErrorCodeEx;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpFilterConfig fpFilterConfig;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpGetSubFileMetadata;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpFreeSubFileMetadata;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpRefreshFilterKVOOP fpRefreshFilterKVOOP;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpGetXmpInfo fpGetXmpInfo;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpGetXmpInfoFile fpGetXmpInfoFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpFreeXmpInfo fpFreeXmpInfo;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpFilterVirtualFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpIsVirtualFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpGetDocInfoVirtualFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpOpenVirtualStream;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpCloseVirtualStream;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpSetExtractionTimeout;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_void fpFreeFilterOutput;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpInitWithLicenseData fpInitWithLicenseData;
        }

        /// <summary>
        /// This is the signature for table slots that are never called here; it only keeps the
        /// table layout.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void del_void();

        /// <summary>
        /// Returns the filter context, and zero means initialisation failed. Strings go through
        /// UTF8StringMarshaler, so paths reach the engine as UTF-8.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate IntPtr del_fpInit(
                IntPtr pMemAllocator,						/* <- Pointer-to-KVMemAllocator              */
                IntPtr pDynLink,						   /* <- Pointer-to-KVDynLink			        */
                [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Lorrono.API.Filter.UTF8StringMarshaler")]
                string keyViewDir,                          /* <- Pointer-to-string (path)               */
                Charset outputCharSet,						/* <- output Character Set					*/
                uint flags						    /* <- Flags passed to filter		 			*/
        );

        /// <summary>
        /// Same as fpInit, with the organisation and key taken from LicenseInfo.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate IntPtr del_fpInitWithLicenseData(
        IntPtr pMemAllocator,						/* <- Pointer-to-KVMemAllocator              */
        IntPtr pDynLink,						   /* <- Pointer-to-KVDynLink			        */
        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Lorrono.API.Filter.UTF8StringMarshaler")]
        string keyViewDir,                          /* <- Pointer-to-string (path)               */
        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Lorrono.API.Filter.UTF8StringMarshaler")]
        string licenseOrganization,						/* <- Pointer-to-string (license organization) */
        [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Lorrono.API.Filter.UTF8StringMarshaler")]
        string licenseKey,						/* <- Pointer-to-string (license key)         */
        Charset outputCharSet,						/* <- output Character Set					*/
        uint flags						    /* <- Flags passed to filter		 			*/
        );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void del_fpShutdown(
            HandleRef pContext     /* <- Filter Context */
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate IntPtr del_fpOpenStream(
                HandleRef pContext, /* <- Filter Context */
                IntPtr pInput       /* <- Pointer-to-KVInputStream */
            );

        /// <summary>
        /// A return of false means the close failed. CloseInputStream turns it into an exception
        /// after clearing the handle.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool del_fpCloseStream(
                HandleRef pContext, /* <- Filter Context           */
                HandleRef pStreamContext  /* <- Filter StreamContext     */
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool del_fpSetSrcCharSet(
            HandleRef pContext,     /* <- Filter Context                */
            Charset eCharSet      /* <- Default Character Set         */
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate Charset del_fpGetTrgCharSet(
            HandleRef pContext      /* <- Filter Context               */
        );

        /// <summary>
        /// The native timeout is a C long, 32 bits on Windows and in 32-bit processes; CLong takes
        /// its size on each platform, and the TimeOut setter converts its uint into it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool del_fpSetTimeout(
            HandleRef pContext,     /* <- Filter Context                */
            CLong lTimeout         /* <- Timeout Setting               */
            );

        /// <summary>
        /// [Out] on a class parameter lets the engine fill the managed object, whose fields are
        /// copied back after the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpGetXmpInfo(
            HandleRef pContext,					/* <- Pointer-to-FilterContext               */
            IntPtr pInput,						/* <- Pointer-to-KVInputStream               */
            [Out]KVXmpInfo pXmpInfo,						/* <- Pointer-to-XMP info structure			 */
            uint dwXmpOption						/* <- Xmp option display	*/
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpGetXmpInfoFile(
            HandleRef pContext,					/* <- Pointer-to-FilterContext               */
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Lorrono.API.Filter.UTF8StringMarshaler")]
            string szInputFile,						/* <- Pointer-to-CHAR_T string (input file)  */
            [Out]KVXmpInfo pXmpInfo,						/* <- Pointer-to-XMP info structure			 */
            uint dwXmpOption						/* <- Xmp option display	*/
            );

        /// <summary>
        /// The filled structure is passed back so the engine can release the memory its pointers
        /// refer to.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool del_fpFreeXmpInfo(
            HandleRef pContext,					/* <- Pointer-to-FilterContext               */
            KVXmpInfo pXmpInfo						/* <- Pointer-to-XMP info structure			*/
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpGetOLESummaryInfoFile(
            HandleRef pContext,					/* <- Pointer-to-FilterContext               */
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Lorrono.API.Filter.UTF8StringMarshaler")]
            string file,						/* <- Pointer-to-CHAR_T string (input file)  */
            [Out]KVSummaryInfoEx pSummaryInfoEx						/* <- Pointer-to-OLE summary info structure	*/
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpGetOLESummaryInfo(
            HandleRef pContext,					/* <- Pointer-to-FilterContext               */
            IntPtr pInput,						/* <- Pointer-to-KVInputStream               */
            [Out]KVSummaryInfoEx pSummaryInfoEx						/* <- Pointer-to-OLE summary info struct        */
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool del_fpFreeOLESummaryInfo(
            HandleRef pContext,					/* <- Pointer-to-FilterContext               */
            KVSummaryInfoEx pSummaryInfo              /* <- Pointer-to-OLE summary info structure */
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpCanFilterFile(
                HandleRef pContext,						    /* <- Filter Context               */
                [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Lorrono.API.Filter.UTF8StringMarshaler")]
                string file							/* <- Input file				   */
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpCanFilterStream(
                HandleRef pContext,						/* <- Filter Context               */
                HandleRef pStreamContext					/* <- Input stream			       */
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool del_fpGetDocInfoFile(
                HandleRef pContext,  /* <- KVFltInterface Context  */
                [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Lorrono.API.Filter.UTF8StringMarshaler")]
                string file,		/* <- File								   */
                [Out]DocFormatInfo ADDocInfo		/* -> Pointer-to-CADDocInfo structure		  */
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool del_fpGetDocInfoStream(
                HandleRef pContext, /* <- KVFltInterface Context  */
                IntPtr pInput,      /* <- Pointer-to-KVInputStream ptr */
                [Out]DocFormatInfo ADDocInfo		/* -> Pointer-to-CADDocInfo structure		  */
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpFilterFile(
            HandleRef pContext,			/* <- Context                                 */
                [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Lorrono.API.Filter.UTF8StringMarshaler")]
                string inputFile,			/* <- Pointer-to-input file string	      */
                [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Lorrono.API.Filter.UTF8StringMarshaler")]
                string outputFile,			/* <- Pointer-to-output file string	      */
            IntPtr pSummaryInfo			/* -> Pointer-to-KVSummaryInfo structure (OLE Doc) */
            );

        /// <summary>
        /// Each call puts the next chunk into pFilterOutput. The text it points to is released with
        /// FilterFreeMemory.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpFilterStream(
            HandleRef pContext,			/* <- Context                                 */
            HandleRef pStreamContext,		/* <- Input stream                            */
            [Out]KVFilterOutput pFilterOutput,		/* <- Pointer-to-KVFilterOutput structure	  */
            IntPtr pSummaryInfo			/* -> Pointer-to-KVSummaryInfo structure (OLE Doc) */
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpGetKvErrorCodeEx(
            HandleRef pContext 			/* <- Context                                 */
            );

        /// <summary>
        /// The replacement character is a single signed byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool del_fpSetReplacementChar(
            HandleRef pContext,			     /* <- Context                                 */
            sbyte c					/* <- Replacement character					*/
            );

        /// <summary>
        /// Boolean and numeric options use nValue with a null pointer. String and structure options
        /// pass p, and nValue is then 0 except for the password, where it carries the length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate bool del_fpFilterConfig(
            HandleRef pContext,			/* <- Context                                 */
            int nType,				/* <- Configure option type					*/
            int nValue,				/* <- Option TRUE/FALSE value for bollean option type */
            IntPtr p					/* <- Pointer to a string for string option type */
            );

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpRefreshFilterKVOOP(
            HandleRef pContext
            );

        #endregion

        #region constructors

        /// <summary>
        /// Construct the filter with different online license.
        /// </summary>
        /// <param name="license">
        /// The LicenseInfo
        /// </param>
        /// <seealso cref="LicenseInfo"/>
        public Filter(LicenseInfo license = null) : this(Charset.KVCS_UNKNOWN, 0x10008000u, license)
        {
        }

        /// <summary>
        /// Construct the filter with particular output character set <paramref name="outputCharSet"/> and <paramref name="filterFlags"/>.
        /// </summary>
        /// <param name="outputCharSet">
        /// Output Character Set
        /// </param>
        /// <param name="filterFlags">
        /// Filter flags
        /// </param>
        /// 
        /// It is identical to the constructor in C API <a href="FilterDocumentation.htm#Filter_Init.htm">KVFilterInit</a>
        /// <seealso cref="LicenseInfo"/>
        public Filter(string outputCharSet, uint filterFlags, LicenseInfo license = null) : this(FilterUtil.GetCharset(outputCharSet), filterFlags, license)
        {
        }

        /// <summary>
        /// Construct the filter with particular output character set <paramref name="outputCharSet"/> and <paramref name="filterFlags"/>
        /// </summary>
        /// <param name="outputCharSet">
        /// Output Character Set
        /// </param>
        /// <param name="filterFlags">
        /// Filter flags
        /// </param>
        /// 
        /// It is identical to the constructor in C API <a href="FilterDocumentation.htm#Filter_Init.htm">KVFilterInit</a>
        public Filter(Charset outputCharSet, uint filterFlags, LicenseInfo license = null)
        {
            // The zero handles mean no session and no open stream. HandleRef keeps this object
            // reachable during native calls that use them.
            m_filterCtx = new HandleRef(this, IntPtr.Zero);
            // This value is used only at session start; it stays "." unless FilterDirectory is set
            // before then.
            m_filterDirectory = ".";
            // Hashtable.Synchronized makes concurrent writers go through the wrapper's lock.
            m_configOptions = Hashtable.Synchronized(new Hashtable());
            m_inputFile = null;
            m_filterFlags = filterFlags;
            m_metaConfig = new ExtractSubFileMetaConfig();
            // Nothing can be filtered until SetInputSource picks file or stream mode; AssertInput
            // rejects UNKNOWN.
            m_inputMethod = KVFilterMode.UNKNOWN;
            m_OOPSrcFile_cstr = IntPtr.Zero;
            m_outputCharSet = outputCharSet;
            m_inputStreamCtx = new HandleRef(this, IntPtr.Zero);
            m_streamIO = new StreamIO();
            m_license = license;
        }

        #endregion

        #region types

        /// <summary>
        /// Member of <see cref="Lorrono.API.Filter.Filter"/> class that implements the Dispose pattern.
        /// </summary>
        public void Dispose()
        {
            // close filter stream for DoFilterChunk
            CloseInputStream(ref m_inputStreamCtx, ref m_inStreamKey);
            // Both input streams are closed before the shutdown, because fpCloseStream needs the
            // filter context that fpShutdown destroys.
            CloseInputStream(ref m_inputStreamChunkCtx, ref m_inputStreamChunkKey);
            if (m_inputStreamChunk != null)
                m_inputStreamChunk.Close();
            m_inputStreamChunk = null;

            // close filter session
            if (m_filterCtx.Handle != IntPtr.Zero)
            {
                // Shutdown runs only for a live context, and the handle is then cleared, so a
                // later Dispose or ShutdownFilter does not shut the same context down twice.
                m_KVFltInterfaceEx.fpShutdown(m_filterCtx);
                m_filterCtx = new HandleRef(this, IntPtr.Zero);
            }

            if (m_OOPSrcFile_cstr != IntPtr.Zero)
                Marshal.FreeHGlobal(m_OOPSrcFile_cstr);
            m_OOPSrcFile_cstr = IntPtr.Zero;

            if (m_extractAPI != null)
                m_extractAPI.Dispose();
            m_extractAPI = null;

            // An object disposed explicitly is not finalized afterwards, so the finalizer does not
            // repeat the shutdown.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructor for Filter.
        /// </summary>
        ~Filter()
        {
            // The finalizer runs the whole Dispose, including the native shutdown.
            Dispose();
        }

        /// <summary>
        /// Method that shuts down the Filter.
        /// It is identical to the <a href="FilterDocumentation.htm#Filter_Shutdown.htm">KVFilter_Shutdown</a>
        /// </summary>
        public void ShutdownFilter()
        {
            // ShutdownFilter is the same as Dispose: it closes the input streams and ends the
            // session. Because the context is back to zero, a later call that needs the session
            // starts a new one.
            Dispose();
        }

        /// <summary>
        /// Gets or sets the Filter flags to use in filtering.
        /// </summary>
        public UInt32 FilterFlags
        {
            get
            {
                return m_filterFlags;
            }
            set
            {
                m_filterFlags = value;
            }
        }

        /// <summary>
        /// Gets or sets the filter subdirectory name to use the filter from, it cannots
        /// be a wildcard or an absolute path.
        /// </summary>
        public string FilterDirectory
        {
            get
            {
                return m_filterDirectory;
            }
            set
            {
                // The path is resolved against the current directory and must name an existing
                // directory; a file or a missing path throws. The original value is stored, not
                // the resolved one, and it takes effect only if set before the session starts.
                FileInfo inputDir = new FileInfo(value);
                if (Directory.Exists(inputDir.FullName))
                {
                    m_filterDirectory = value;
                }
                else
                {
                    throw new FilterException("Filter Error: The input Filter directory - " + value
                        + " does not exist or is not a valid directory.");
                }
            }
        }

        /// <summary>
        /// Sets the filter input source of which the input data is passed in as a stream. It is mutually exclusive with SetInputSource(StrinIFile)
        /// Use this if your application needs to pass the filter memory rather than a file.
        /// </summary>
        /// <param name="input">
        /// A Stream data type 
        /// </param>
        public void SetInputSource(Stream input)
        {
            //close input data streams
            CloseInputStream(ref m_inputStreamCtx, ref m_inStreamKey);
            // Both stream contexts are closed before the input is switched, so no engine stream
            // keeps reading the previous source.
            CloseInputStream(ref m_inputStreamChunkCtx, ref m_inputStreamChunkKey);
            if (m_inputStreamChunk != null)
                m_inputStreamChunk.Close();
            m_inputStreamChunk = null;

            //setup local members from input data stream
            m_inputStream = input;
            // Setting a stream clears the file name, because the two inputs exclude each other. A
            // null stream is accepted here but rejected later by AssertInput.
            m_inputFile = null;
            m_inputMethod = KVFilterMode.STREAM;
        }

        /// <summary>
        /// Sets the filter input source of which the input is a string. It is mutually exclusive with SetInputSource(HandleRef)
        /// Use this if your application needs to pass the filter filename.
        /// </summary>
        /// <param name="inFile">
        /// A string of filename. 
        /// </param>
        public void SetInputSource(string inFile)
        {
            //close input data streams
            CloseInputStream(ref m_inputStreamCtx, ref m_inStreamKey);
            CloseInputStream(ref m_inputStreamChunkCtx, ref m_inputStreamChunkKey);
            if (m_inputStreamChunk != null)
                m_inputStreamChunk.Close();
            m_inputStreamChunk = null;

            //setup local members from inFile
            m_inputStream = null;
            m_inputFile = null;
            // FILE mode is set even when inFile is null or the check below throws. m_inputFile
            // then stays null, and AssertInput rejects the next call.
            m_inputMethod = KVFilterMode.FILE;

            if (inFile != null)
            {
                // A path too long for FileInfo is accepted without the existence check and left
                // for the engine to open.
                try
                {
                    FileInfo inFileInfo = new FileInfo(inFile);
                    if (File.Exists(inFileInfo.FullName))
                    {
                        m_inputFile = inFile;
                    }
                    else
                    {
                        throw new FilterException("Filter Error: The input file - " + inFile
                        + " does not exist or is not valid.");
                    }
                }
                catch (PathTooLongException)
                {
                    //input filename is too long
                    m_inputFile = inFile;
                }
            }
        }

        /// <summary>
        /// Filters to the filter output to file pecified by the outFile.
        /// </summary>
        /// <param name="outFile">
        /// A string of file name for the text output.
        /// </param>
        public void FilterTo(string outFile)
        {
            // The input is checked before the session starts, so a missing input does not
            // initialise the engine.
            AssertInput();

            InitFilterSession();

            if (m_inputMethod == KVFilterMode.FILE)
            {
                // File-to-file filtering goes straight through fpFilterFile, with no .NET stream
                // involved.
                FilterInputFile(outFile);
            }
            else if (m_inputMethod == KVFilterMode.STREAM)
            {
                // FilterInputStream validates outFile; a null or empty name throws
                // KVERR_badOutputType.
                FilterInputStream(outFile, null, KVFilterMode.FILE);
            }
        }

        /// <summary>
        /// Filters to the output stream.
        /// Use this is the application does not want filter to save the text to a file rather to the memory stream
        /// </summary>
        /// <param name="output">
        /// A memory stream for the text output
        /// </param>
        public void FilterTo(System.IO.Stream output)
        {
            AssertInput();

            InitFilterSession();

            if (m_inputMethod == KVFilterMode.FILE)
            {
                FileStream inputStreamForFile = null;
                String inputfileBackup = m_inputFile;

                try
                {
                    // fpFilterFile can only write to a file name. To send file input to a stream,
                    // the file is therefore wrapped in a FileStream and filtered in stream mode
                    // for the duration of this call.
                    inputStreamForFile = new FileStream(m_inputFile, FileMode.Open, FileAccess.Read);
                    SetInputSource(inputStreamForFile);

                    FilterInputStream(null, output, KVFilterMode.STREAM);
                }
                finally
                {
                    // Restoring the file input also closes the stream context opened on
                    // inputStreamForFile. This must happen before the FileStream is closed below,
                    // so the engine is never left holding a stream over a closed file. It runs
                    // even when filtering failed, which puts the object back in file mode.
                    SetInputSource(inputfileBackup);

                    if (inputStreamForFile != null)
                        inputStreamForFile.Close();
                }
            }
            else if (m_inputMethod == KVFilterMode.STREAM)
            {
                FilterInputStream(null, output, KVFilterMode.STREAM);
            }
        }

        /// <summary>
        /// Filters a chunk of the input then returns the chunk of text after filtering.
        /// Use this method, when the application dotsn't filter the input in one go, instead
        /// the input can be filtered chunk by chunk (e.x outlook plugin)
        /// </summary>
        /// <returns>
        /// A chunk of text from the filter output. The size of the chunk depends on the filtered text.
        /// If filtering reaches the end no more chunk will be output. Filter session must be resrted
        /// using FilterSetInput*() function to filter more input.
        /// </returns>
        public byte[] DoFilterChunk()
        {
            AssertInput();

            InitFilterSession();

            byte[] inputChunk = null;
            if (m_inputMethod == KVFilterMode.FILE)
            {
                try
                {
                    // File input keeps its own FileStream and stream context in the chunk slot,
                    // separate from m_inputStreamCtx, so each call continues from where the
                    // previous chunk ended.
                    if (m_inputStreamChunkCtx.Handle == IntPtr.Zero)
                    {
                        m_inputStreamChunk = new FileStream(m_inputFile, FileMode.Open, FileAccess.Read);
                        OpenInputStream(m_inputStreamChunk, ref m_inputStreamChunkCtx, ref m_inputStreamChunkKey);
                    }
                    inputChunk = FilterInputToChunk(m_inputStreamChunkCtx);
                }
                finally
                {
                    // A null chunk means either the end of the text or an exception. In both cases
                    // the chunk stream is closed, so the next call reopens the file and starts
                    // again from its beginning.
                    if (inputChunk == null)
                    {
                        CloseInputStream(ref m_inputStreamChunkCtx, ref m_inputStreamChunkKey);
                        if (m_inputStreamChunk != null)
                            m_inputStreamChunk.Close();
                        m_inputStreamChunk = null;
                    }
                }

            }
            else if (m_inputMethod == KVFilterMode.STREAM)
            {
                // Stream input shares m_inputStreamCtx with CanFilterEx and FilterTo, so a context
                // one of them left open is used as it stands. Unlike the file case, this context
                // is not closed when a null chunk comes back; SetInputSource or Dispose closes it.
                if (m_inputStreamCtx.Handle == IntPtr.Zero)
                {
                    OpenInputStream(m_inputStream, ref m_inputStreamCtx, ref m_inStreamKey);
                }

                inputChunk = FilterInputToChunk(m_inputStreamCtx);
            }

            return inputChunk;
        }

        /// <summary>
        /// Does Filter via file to file method.
        /// </summary>
        /// <param name="inFile">
        /// Input filename. If the filter input file is not set the input source will be set using this filename.
        /// </param>
        /// <param name="outFile">
        /// Output filename. If the filter output stream is not set, the output will be written to this file.
        /// </param>
        public void DoFilter(string inFile, string outFile)
        {
            SetInputSource(inFile);

            FilterTo(outFile);
        }

        /// <summary>
        /// Does Filter via file to memory method.
        /// </summary>
        /// <param name="inFile">
        /// Input filename. If the filter input file is not set the input source will be set using this filename.
        /// </param>
        /// <param name="outputData">
        /// Output stream. If the filter output has not been set, the output will be written to this stream.
        /// </param>
        public void DoFilter(string inFile, Stream outputData)
        {
            SetInputSource(inFile);

            FilterTo(outputData);
        }

        /// <summary>
        /// Does Filter via memory to file method.
        /// </summary>
        /// <param name="inputData">
        /// Input stream. If the filter input stream has not been set, input will be read from this stream.
        /// </param>
        /// <param name="outFile">
        /// Output file name. If the filter output file has not been set, the output will be written to this file.
        /// </param>
        public void DoFilter(Stream inputData, string outFile)
        {
            SetInputSource(inputData);

            FilterTo(outFile);
        }

        /// <summary>
        /// Does Filter via memory to memory method.
        /// </summary>
        /// <param name="inputData">
        /// Input data. If the filter input stream has not been set, input will be read from this stream.
        /// </param>
        /// <param name="outputData">
        /// Output stream. If the filter output stream has not been set, the output will be written to this stream.
        /// </param>
        public void DoFilter(Stream inputData, Stream outputData)
        {
            SetInputSource(inputData);

            FilterTo(outputData);
        }

        /// <summary>
        /// Asks this filter if the given input can be filtered using its current filter options.
        /// It is identical to the <a href="FilterDocumentation.htm#Index_0.htm">KVFilter_CanFilter</a>
        /// </summary>
        /// <returns>
        /// true if the file is supported by the filter. Else a value of false is returned.
        /// </returns>
        public bool CanFilter()
        {
            return CanFilterEx() == ErrorCode.KVERR_Success;
        }

        /// <summary>
        /// Asks this filter if the given input can be filtered using its current filter options.
        /// </summary>
        /// <returns>
        /// The return value is one of the Lorrono.API.Filter.ErrorCode. If KVERR_success is retuned, the 
        /// file can be filtered. Otherwise a failure value is returned.
        /// </returns>
        public ErrorCode CanFilterEx()
        {
            AssertInput();

            InitFilterSession();

            ErrorCode result = ErrorCode.KVERR_General;
            if (m_inputMethod == KVFilterMode.FILE)
            {
                result = m_KVFltInterfaceEx.fpCanFilterFile(m_filterCtx, m_inputFile);
            }
            else if (m_inputMethod == KVFilterMode.STREAM)
            {
                // The stream is opened here as the persistent filtering stream and left open, so a
                // following FilterTo or DoFilterChunk reuses it.
                if (m_inputStreamCtx.Handle == IntPtr.Zero)
                {
                    OpenInputStream(m_inputStream, ref m_inputStreamCtx, ref m_inStreamKey);
                }
                result = m_KVFltInterfaceEx.fpCanFilterStream(m_filterCtx, m_inputStreamCtx);
            }

            return result;
        }

        /// <summary>
        /// Asks this filter if the given input can be filtered using its current filter options.
        /// </summary>
        /// <param name="inFile">
        /// The filename to be filtered.
        /// </param>
        /// <returns>
        /// true if the file is supported by the filter. Else a value of false is returned.
        /// </returns>
        public bool CanFilter(string inFile)
        {
            SetInputSource(inFile);

            return CanFilter();
        }

        /// <summary>
        /// Asks this filter if the given input can be filtered using its current filter options.
        /// </summary>
        /// <param name="inFile">
        /// The filename to be filtered.
        /// </param>
        /// <returns>
        /// The return value is one of the Lorrono.API.Filter.ErrorCode. If KVERR_success is retuned, the 
        /// file can be filtered. Otherwise a failure value is returned.
        /// </returns>
        public ErrorCode CanFilterEx(string inFile)
        {
            SetInputSource(inFile);

            return CanFilterEx();
        }

        /// <summary>
        /// Asks this filter if the given input can be filtered using its current filter options.
        /// </summary>
        /// <param name="inputData">
        /// The stream of data to be filtered.
        /// </param>
        /// <returns>
        /// true if the file is supported by the filter. Else a value of false is returned.
        /// </returns>
        public bool CanFilter(System.IO.Stream inputData)
        {
            SetInputSource(inputData);

            return CanFilter();
        }

        /// <summary>
        ///  Asks this filter if the given input can be filtered using its current filter options.
        /// </summary>
        /// <param name="inputData">
        /// The statrem of data to be filtered.
        /// </param>
        /// 
        /// <returns>
        /// The return value is one of the Lorrono.API.Filter.Filter.ErrorCode. If KVERR_success is retuned, the 
        /// file can be filtered. Otherwise a failure value is returned.
        /// </returns>
        public ErrorCode CanFilterEx(System.IO.Stream inputData)
        {
            SetInputSource(inputData);

            return CanFilterEx();
        }

        /// <summary>
        /// Retrieves an Lorrono.API.Filter.DocFormatInfo class that contains information about the document
        /// format of the input.
        /// </summary>
        /// <returns>
        /// A Lorrono.API.Filter.DocFormatInfo class containing output from the method.
        /// </returns>
        /// 
        /// Since the DotNet filter API is only able to detect lorrono defined document formats, a series of mapping 
        /// need to done to marshal document format from C to .net. For more information, please refer to 
        /// <a href="FilterDocumentation.htm\#Index_81.htm">KVFilter_GetDocFormatInfo</a>
        public DocFormatInfo GetDocFormatInfo()
        {
            AssertInput();

            InitFilterSession();

            DocFormatInfo docInfo = new DocFormatInfo();

            bool fSuccess = false;
            if (m_inputMethod == KVFilterMode.FILE)
            {
                fSuccess = m_KVFltInterfaceEx.fpGetDocInfoFile(m_filterCtx, m_inputFile, docInfo);
            }
            else if (m_inputMethod == KVFilterMode.STREAM)
            {
                IntPtr streamPtr = IntPtr.Zero;
                KVInputStream stream = null;

                try
                {
                    stream = m_streamIO.KVInputStreamCreate(m_inputStream);
                    streamPtr = Marshal.AllocHGlobal(Marshal.SizeOf(stream));
                    // This is a one-shot stream used only for this call. It gets no key and does
                    // not touch m_inputStreamCtx, so the persistent filtering stream is left as it
                    // is.
                    Marshal.StructureToPtr(stream, streamPtr, fDeleteOld);

                    fSuccess = m_KVFltInterfaceEx.fpGetDocInfoStream(m_filterCtx,
                              streamPtr, docInfo);
                }
                finally
                {
                    if (streamPtr != IntPtr.Zero)
                        Marshal.FreeHGlobal(streamPtr);

                    if (stream != null)
                        m_streamIO.KVInputStreamFree(stream);
                }
            }

            // An exception is raised only when the engine filled in a document class. With class
            // zero, the partly filled docInfo is returned without an exception. A class of
            // AutoDetFail maps to KVERR_AutoDetFail; any other class maps to KVERR_General.
            if (fSuccess == false)
            {
                ErrorCode error = ErrorCode.KVERR_General;
                if (docInfo.DocumentClassEN != DocClass.AutoDetNoFormat)
                {
                    if (docInfo.DocumentClassEN == DocClass.AutoDetFail)
                    {
                        error = ErrorCode.KVERR_AutoDetFail;
                    }

                    if (m_inputMethod == KVFilterMode.FILE)
                    {
                        throw new FilterException("GetDocFormatInfo Error:  fpGetDocInfoFile failed.", error);
                    }
                    else if (m_inputMethod == KVFilterMode.STREAM)
                    {
                        throw new FilterException("GetDocFormatInfo Error:  fpGetDocInfoStream failed.", error);
                    }
                }
            }

            return docInfo;
        }

        /// <summary>
        /// Retrieves an Lorrono.API.Filter.Filter.DocFormatInfo class that contains information about the document
        /// format of the input.
        /// 
        /// Since the DotNet filter API is only able to detect lorrono defined document formats, a series of mapping 
        /// need to done to marshal document format from C to .net. For more information, please refer to 
        /// <a href="FilterDocumentation.htm\#Index_81.htm">KVFilter_GetDocFormatInfo</a>
        /// </summary>
        /// <param name="inFile">
        /// Input file filename to detect the information. If the input is not set, it will be set to this filename.
        /// </param>
        /// 
        /// <returns>
        /// A Lorrono.API.Filter.Filter.DocFormatInfo class containing output from the method.
        /// </returns>
        public DocFormatInfo GetDocFormatInfo(string inFile)
        {
            SetInputSource(inFile);

            return GetDocFormatInfo();
        }

        /// <summary>
        /// Retrieves an Lorrono.API.Filter.Filter.DocFormatInfo class that contains information about the document
        /// format of the input.
        /// 
        /// Since the DotNet filter API is only able to detect lorrono defined document formats, a series of mapping 
        /// need to done to marshal document format from C to .net. For more information, please refer to 
        /// <a href="FilterDocumentation.htm\#Index_81.htm">KVFilter_GetDocFormatInfo</a>
        /// </summary>
        /// 
        /// <param name="inputData">
        /// Input data stream to detect the information. If the input is not set, it will be set to this stream.
        /// </param>
        /// 
        /// <returns>
        /// A Lorrono.API.Filter.Filter.DocFormatInfo class containing output from the method.
        /// </returns>
        public DocFormatInfo GetDocFormatInfo(System.IO.Stream inputData)
        {
            SetInputSource(inputData);

            return GetDocFormatInfo();
        }

        /// <summary>
        /// Gets the summary information (stored typically by Microsoft Office documents) form the input data.
        /// </summary>
        /// <returns>
        /// A list containing Lorrono.API.Filter.SummaryInfoElement. The number of the elements into the list
        ///	will be the same that the input has, exactly the same number returned from <a
        ///	href="FilterDocumentation.htm#Index_89.htm">KVFilter_GetOLESummaryInfo</a> (it has a fixed number of elemtns because it returns
        /// one element for every information Summary fields). Since there isn't a "direct translation" for the
        /// valid types into the ones used in .NET, the data will be translated as follow:
        /// <para>KVOLETYPE_TEXT = 1 (it doesn't use this type, but it is included for completeness)</para>
        /// <para>KVOLETYPE_NUMBER = 2</para>
        /// <para>KVOLETYPE_DATETIME = 3</para>
        /// <para>KVOLETYPE_NONE = 4</para>
        /// <para>KVOLETYPE_BOOLEAN = 5</para>
        /// <para>KVOLETYPE_BINARY =6</para>
        /// <para>KVOLETYPE_TEXTASBYTE = 7</para>
        /// <para>KVOLETYPE_COUNTEDTEXTASBYTE = 8</para>
        /// It is identical to the non-Unicode C API 
        /// <a href="FilterDocumentation.htm#Index_89.htm">KVFilter_GetOLESummaryInfo</a>
        /// </returns>
        public List<SummaryInfoElement> GetSummaryInfo()
        {
            AssertInput();

            InitFilterSession();

            ErrorCode eResult = ErrorCode.KVERR_General;
            KVSummaryInfoEx summaryInfo = new KVSummaryInfoEx();
            if (m_inputMethod == KVFilterMode.FILE)
            {
                eResult = m_KVFltInterfaceEx.fpGetOLESummaryInfoFile(m_filterCtx, m_inputFile, summaryInfo);
            }
            else if (m_inputMethod == KVFilterMode.STREAM)
            {
                IntPtr streamPtr = IntPtr.Zero;
                KVInputStream stream = null;

                try
                {
                    stream = m_streamIO.KVInputStreamCreate(m_inputStream);
                    streamPtr = Marshal.AllocHGlobal(Marshal.SizeOf(stream));
                    Marshal.StructureToPtr(stream, streamPtr, fDeleteOld);

                    eResult = m_KVFltInterfaceEx.fpGetOLESummaryInfo(m_filterCtx,
                              streamPtr, summaryInfo);
                }
                finally
                {
                    if (streamPtr != IntPtr.Zero)
                        Marshal.FreeHGlobal(streamPtr);

                    if (stream != null)
                        m_streamIO.KVInputStreamFree(stream);
                }
            }

            // On failure, the partly filled summary is freed here before throwing, because the
            // finally block further down is not reached on this path.
            if (eResult != ErrorCode.KVERR_Success)
            {
                // Free OLE Summary info before throwing the exception
                m_KVFltInterfaceEx.fpFreeOLESummaryInfo(m_filterCtx, summaryInfo);

                // The code is translated after the summary is freed. HandleKVErrorCode only needs
                // the session context, which is still open.
                eResult = (ErrorCode)HandleKVErrorCode((int)eResult);

                if (m_inputMethod == KVFilterMode.FILE)
                {
                    throw new FilterException("GetSummaryInfo Error: Error Number is " + (int)eResult + ". " +
                        "Error Detail: fpGetOLESummaryInfoFile failed. " + eResult, eResult);
                }
                else if (m_inputMethod == KVFilterMode.STREAM)
                {
                    throw new FilterException("GetSummaryInfo Error: Error Number is " + (int)eResult + ". " +
                        "Error Detail: fpGetOLESummaryInfo failed. " + eResult, eResult);
                }
            }

            var vCollection = new List<SummaryInfoElement>();

            // Text values are decoded with the session's target charset. The encoding can be null
            // when that charset has no .NET equivalent.
            Encoding encoding = FilterUtil.KeyviewToDotNetEncoding(TargetCharSetEN, false);

            try
            {
                // nElem counts all native elements, including invalid ones. Invalid elements are
                // skipped, so the list can be shorter than nElem, and every element added has
                // IsValid set to true.
                for (int i = 0; i < summaryInfo.nElem; i++)
                {
                    KVSumInfoElemEx currElem = new KVSumInfoElemEx();
                    // Elements lie back to back in native memory: element i starts at pElem + i ×
                    // the marshaled size of KVSumInfoElemEx. With a 24-byte element, element 3
                    // starts 72 bytes in.
                    IntPtr ptr = new IntPtr(summaryInfo.pElem.ToInt64() + i * Marshal.SizeOf(currElem));
                    currElem = (KVSumInfoElemEx)Marshal.PtrToStructure(ptr, typeof(KVSumInfoElemEx));

                    if (currElem.isValid == 0)
                        continue;

                    var elem = new SummaryInfoElement();

                    elem.IsValid = currElem.isValid != 0;
                    elem.SumInfoType = currElem.type;
                    elem.ElementName = currElem.pcType;

                    switch (currElem.type)
                    {
                        case 1: // KVOLETYPE_TEXT
                            {                                    
                                var buffer = new MemoryStream(32);
                                // For UTF-16 targets the text is read two bytes at a time and ends
                                // at an aligned 00 00 pair, so a single zero byte inside a
                                // character does not stop it. Other targets end at the first zero
                                // byte. The terminator is never copied.
                                if (TargetCharSetEN == Charset.KVCS_UNICODE || TargetCharSetEN == Charset.KVCS_UTF16)
                                {
                                    byte b1 = Marshal.ReadByte(currElem.data);
                                    byte b2 = Marshal.ReadByte(currElem.data, 1);

                                    int j = 2;
                                    while (!(b1 == 0 && b2 == 0))
                                    {
                                        buffer.WriteByte(b1);
                                        buffer.WriteByte(b2);

                                        b1 = Marshal.ReadByte(currElem.data, j);
                                        b2 = Marshal.ReadByte(currElem.data, j + 1);

                                        j += 2;
                                    }

                                    elem.DataByteArray = buffer.ToArray();
                                    // When there is no matching .NET encoding, only DataByteArray
                                    // is filled and Data stays unset.
                                    if (encoding != null)
                                        elem.Data = encoding.GetString(elem.DataByteArray);
                                }
                                else
                                {	//non-unicode
                                    byte b1 = Marshal.ReadByte(currElem.data);

                                    int j = 1;
                                    while (b1 != 0)
                                    {
                                        buffer.WriteByte(b1);

                                        b1 = Marshal.ReadByte(currElem.data, j);

                                        ++j;
                                    }

                                    elem.DataByteArray = buffer.ToArray();
                                    if (encoding != null)
                                        elem.Data = encoding.GetString(elem.DataByteArray);
                                }

                                break;
                            }
                        case 2: // KVOLETYPE_NUMBER
                            {
                                // For numbers, the data field holds the value itself, not a
                                // pointer to it. The cast to int keeps only the low 32 bits, so
                                // 4,294,967,301 prints as "5".
                                Int64 dataTemp = (Int64)currElem.data;
                                elem.Data = ((int)dataTemp).ToString();
                                elem.DataByteArray = System.Text.Encoding.ASCII.GetBytes(elem.Data);

                                break;
                            }
                        case 3: // KVOLETYPE_DATETIME
                            {
                                // For date-times, the data field points to a 64-bit FILETIME count
                                // of 100-nanosecond units. The raw eight bytes are kept in
                                // DataByteArray.
                                Int64 data = Marshal.ReadInt64(currElem.data);
                                elem.DataByteArray = BitConverter.GetBytes(data);

                                // For editing time
                                if (i == 9)
                                {
                                    // 600,000,000 units of 100 ns make one minute, and integer
                                    // division drops the remainder: 1,500,000,000 gives "2
                                    // Minutes". The index i counts positions in the native array,
                                    // including skipped invalid elements.
                                    data = data / 600000000;
                                    elem.Data = data + " Minutes";
                                }
                                else
                                {
                                    // FromFileTime converts to local time. The fixed en-US culture
                                    // keeps the day and month names in English regardless of the
                                    // thread culture.
                                    DateTime time = DateTime.FromFileTime(data);
                                    elem.Data = time.ToString("ddd MMM dd HH:mm:ss yyyy", CultureInfo.CreateSpecificCulture("en-US"));
                                }

                                break;
                            }
                        case 4: // KVOLETYPE_NONE
                            {
                                elem.Data = "";
                                break;
                            }
                        case 5: // KVOLETYPE_BOOLEAN
                            {
                                // Booleans are carried in the pointer value itself; any nonzero
                                // value gives "1".
                                elem.Data = (currElem.data != IntPtr.Zero) ? "1" : "0";
                                break;
                            }
                        case 6: // KVOLETYPE_BINARY
                            {
                                var buffer = new MemoryStream(32);
                                // Binary data is read the same way as UTF-16 text (two bytes at a
                                // time, ending at 00 00), whatever the target charset is.
                                byte b1 = Marshal.ReadByte(currElem.data);
                                byte b2 = Marshal.ReadByte(currElem.data, 1);

                                int j = 2;
                                while (!(b1 == 0 && b2 == 0))
                                {
                                    buffer.WriteByte(b1);
                                    buffer.WriteByte(b2);

                                    b1 = Marshal.ReadByte(currElem.data, j);
                                    b2 = Marshal.ReadByte(currElem.data, j + 1);

                                    j += 2;
                                }

                                elem.DataByteArray = buffer.ToArray();
                                if (encoding != null)
                                    elem.Data = encoding.GetString(elem.DataByteArray);

                                break;
                            }
                        case 7: // KVOLETYPE_TEXTASBYTE
                            {
                                // The eight bytes are kept raw in DataByteArray and shown as a
                                // decimal number in Data.
                                Int64 data = Marshal.ReadInt64(currElem.data);
                                elem.DataByteArray = BitConverter.GetBytes(data);
                                elem.Data = data.ToString();

                                break;
                            }
                        case 8:
                            {
                                elem.Data = "";
                                break;
                            }
                        default:
                            break;
                    }

                    vCollection.Add(elem);
                }
            }
            catch (Exception ex)
            {
                // Any failure during conversion ends the loop. The elements built so far are still
                // returned, and the native summary is still freed in finally.
                Console.WriteLine(ex.Message + "\n" + ex.StackTrace);
            }
            finally
            {
                // On the success path the native summary is freed only here; the failure path
                // freed it before throwing.
                m_KVFltInterfaceEx.fpFreeOLESummaryInfo(m_filterCtx, summaryInfo);
            }

            return vCollection;
        }

        /// <summary>
        /// Gets the summary information (stored typically by Microsoft Office documents) form the input data.
        /// </summary>
        /// <param name="inFile">
        /// Input file filename to detect the information. If the input is not set, it will be set to this filename.
        /// </param>
        /// <returns>
        /// A list containing Lorrono.API.Filter.Filter.SummaryInfoElement. The number of the elements into the list
        ///	will be the same that the input has, exactly the same number returned from <a
        ///	href="FilterDocumentation.htm#Index_89.htm">KVFilter_GetOLESummaryInfo</a> (it has a fixed number of elemtns because it returns
        /// one element for every information Summary fields). Since there isn't a "direct translation" for the
        /// valid types into the ones used in DotNet, the data will be translated as follow.
        /// <para>KVOLETYPE_TEXT = 1 (it doesn't use this type, but it is included for completeness)</para>
        /// <para>KVOLETYPE_NUMBER = 2</para>
        /// <para>KVOLETYPE_DATETIME = 3</para>
        /// <para>KVOLETYPE_NONE = 4</para>
        /// <para>KVOLETYPE_BOOLEAN = 5</para>
        /// <para>KVOLETYPE_BINARY =6</para>
        /// <para>KVOLETYPE_TEXTASBYTE = 7</para>
        /// <para>KVOLETYPE_COUNTEDTEXTASBYTE = 8</para>
        /// It is identical to the non-Unicode C API <a href="FilterDocumentation.htm#Index_89.htm">KVFilter_GetOLESummaryInfo</a>
        /// </returns>

        public List<SummaryInfoElement> GetSummaryInfo(string inFile)
        {
            SetInputSource(inFile);

            return GetSummaryInfo();
        }

        /// <summary>
        /// Gets the summary information (stored typically by Microsoft Office documents) form the input data.
        /// </summary>
        /// <param name="inputData">
        /// Input data stream to detect the information. If the input is not set, it will be set to this stream.
        /// </param>
        /// <returns>
        /// A list containing Lorrono.API.Filter.Filter.SummaryInfoElement. The number of the elements into the list
        ///	will be the same that the input has, exactly the same number returned from <a
        ///	href="FilterDocumentation.htm#Index_89.htm">KVFilter_GetOLESummaryInfo</a> (it has a fixed number of elemtns because it returns
        /// one element for every information Summary fields). Since there isn't a "direct translation" for the
        /// valid types into the ones used in .NET, the data will be translated as follow.
        /// <para>KVOLETYPE_TEXT = 1 (it doesn't use this type, but it is included for completeness)</para>
        /// <para>KVOLETYPE_NUMBER = 2</para>
        /// <para>KVOLETYPE_DATETIME = 3</para>
        /// <para>KVOLETYPE_NONE = 4</para>
        /// <para>KVOLETYPE_BOOLEAN = 5</para>
        /// <para>KVOLETYPE_BINARY =6</para>
        /// <para>KVOLETYPE_TEXTASBYTE = 7</para>
        /// <para>KVOLETYPE_COUNTEDTEXTASBYTE = 8</para>
        /// It is identical to the non-Unicode C API <a href="FilterDocumentation.htm#Index_89.htm">KVFilter_GetOLESummaryInfo</a>
        /// </returns>
        public List<SummaryInfoElement> GetSummaryInfo(System.IO.Stream inputData)
        {
            SetInputSource(inputData);

            return GetSummaryInfo();
        }

        /// <summary>
        /// Gets the XMP information stored typically by Microsoft Office documents.
        /// It is applied after Filter session is initialized.
        /// </summary>
        /// <returns>
        /// A ArrayList containing Lorrono.API.Filter.Filter.XMPInfoElement.
        ///
        /// It is identical to the C API <a href="FilterDocumentation.htm#Index_96.htm">KVFilter_GetXMPInfo</a>
        /// </returns>
        public XMPInfo GetXMPInfo()
        {
            AssertInput();

            InitFilterSession();

            ErrorCode eResult = ErrorCode.KVERR_General;
            KVXmpInfo xmpInfo = new KVXmpInfo();

            if (m_inputMethod == KVFilterMode.FILE)
            {
                eResult = m_KVFltInterfaceEx.fpGetXmpInfoFile(m_filterCtx, m_inputFile, xmpInfo, 1u);
            }
            else if (m_inputMethod == KVFilterMode.STREAM)
            {
                IntPtr streamPtr = IntPtr.Zero;
                KVInputStream stream = null;

                try
                {
                    stream = m_streamIO.KVInputStreamCreate(m_inputStream);
                    streamPtr = Marshal.AllocHGlobal(Marshal.SizeOf(stream));
                    Marshal.StructureToPtr(stream, streamPtr, fDeleteOld);

                    eResult = m_KVFltInterfaceEx.fpGetXmpInfo(m_filterCtx,
                              streamPtr, xmpInfo, 1u);
                }
                finally
                {
                    if (streamPtr != IntPtr.Zero)
                        Marshal.FreeHGlobal(streamPtr);

                    if (stream != null)
                        m_streamIO.KVInputStreamFree(stream);
                }
            }

            // On failure the native result is freed before throwing, because the finally block
            // below is not reached on this path.
            if (eResult != ErrorCode.KVERR_Success)
            {
                m_KVFltInterfaceEx.fpFreeXmpInfo(m_filterCtx, xmpInfo);

                eResult = (ErrorCode)HandleKVErrorCode((int)eResult);

                if (m_inputMethod == KVFilterMode.FILE)
                {
                    throw new FilterException("GetXMPInfo Error: Error Number is " + (int)eResult + ". " +
                        "Error Detail: fpGetXmpInfoFile failed. " + eResult, eResult);
                }
                else if (m_inputMethod == KVFilterMode.STREAM)
                {
                    throw new FilterException("GetXMPInfo Error: Error Number is " + (int)eResult + ". " +
                        "Error Detail: fpGetXmpInfo failed. " + eResult, eResult);
                }
            }

            XMPInfo ret = null;

            try
            {
                // The encoding follows the charset and byte order the engine reports for this
                // packet, not the session's target charset.
                Encoding encoding = FilterUtil.KeyviewToDotNetEncoding(xmpInfo.encoding, !xmpInfo.bIsLittleEndian);

                //Save xpacket
                byte[] xPacketBuffer = null;
                // An empty packet leaves xPacketBuffer null.
                if (xmpInfo.usXpacketData.cbSize > 0)
                {
                    xPacketBuffer = new byte[xmpInfo.usXpacketData.cbSize];
                    Marshal.Copy(xmpInfo.usXpacketData.pcString, xPacketBuffer, 0, xmpInfo.usXpacketData.cbSize);
                }


                ret = new XMPInfo(xmpInfo.bIsLittleEndian, xmpInfo.encoding, encoding, xPacketBuffer);
                for (long i = 0; i < xmpInfo.nNoOfElements; ++i)
                {
                    KVXmpInfoElem elem = new KVXmpInfoElem();
                    // The elements use the same back-to-back layout as the summary elements:
                    // element i starts at pXmpInfoElems + i × the marshaled element size.
                    IntPtr ptr = new IntPtr(xmpInfo.pXmpInfoElems.ToInt64() + i * Marshal.SizeOf(elem));
                    elem = (KVXmpInfoElem)Marshal.PtrToStructure(ptr, typeof(KVXmpInfoElem));

                    //Read data from Native OA allocated memory blocks to C# managed memory blocks. 
                    //C# will free the memory later while DotNET deconstructor is called.
                    byte[] bufferXPathToElement = new byte[elem.usXPathToElement.cbSize];
                    // The lengths come from cbSize, so the strings are copied by byte count and no
                    // terminator is read.
                    byte[] bufferValue = new byte[elem.usValue.cbSize];
                    Marshal.Copy(elem.usXPathToElement.pcString, bufferXPathToElement, 0, elem.usXPathToElement.cbSize);
                    Marshal.Copy(elem.usValue.pcString, bufferValue, 0, elem.usValue.cbSize);

                    XMPInfoElement currElem = new XMPInfoElement(bufferXPathToElement, bufferValue, encoding);

                    ret.AddXMPInfoElement(currElem);
                }
            }
            finally
            {
                // This frees the native result after a successful read and also when the
                // conversion above throws.
                m_KVFltInterfaceEx.fpFreeXmpInfo(m_filterCtx, xmpInfo);
            }

            return ret;
        }

        /// <summary>
        /// Gets the XMP information (stored typically by Microsoft Office documents) form the input data.
        /// </summary>
        /// <param name="inFile">
        /// Input file filename to detect the information. If the input is not set, it will be set to this filename.
        /// </param>
        /// <returns>
        /// A ArrayList containing Lorrono.API.Filter.Filter.XMPInfoElement.
        ///
        /// It is identical to the C API <a href="FilterDocumentation.htm#Index_96.htm">KVFilter_GetXMPInfo</a>
        /// </returns>
        public XMPInfo GetXMPInfo(string inFile)
        {
            SetInputSource(inFile);

            return GetXMPInfo();
        }

        /// <summary>
        /// Gets the XMP information (stored typically by Microsoft Office documents) form the input data.
        /// </summary>
        /// <param name="inputData">
        /// Input data stream to detect the information. If the input is not set, it will be set to this stream.
        /// </param>
        /// <returns>
        /// A ArrayList containing Lorrono.API.Filter.Filter.XMPInfoElement.
        ///
        /// It is identical to the C API <a href="FilterDocumentation.htm#Index_96.htm">KVFilter_GetXMPInfo</a>
        /// </returns>
        public XMPInfo GetXMPInfo(System.IO.Stream inputData)
        {
            SetInputSource(inputData);

            return GetXMPInfo();
        }

        /// <summary>
        /// Sets a TRUE/FALSE or numeric filter configuration option.
        /// Applied after Filter session is initialized
        /// </summary>
        /// <param name="configOption">The configuration option type</param>
        /// <param name="value">The option value</param>
        /// <param name="name">The option name used in the error message</param>
        private void SetSimpleConfigOption(int configOption, int value, string name)
        {
            // Every option setter starts the session before it sends its option. Flags, directory,
            // output charset and license must therefore be set before the first option, or the
            // session starts without them.
            InitFilterSession();
            if (m_filterCtx.Handle != IntPtr.Zero)
            {
                if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, configOption, value, IntPtr.Zero))
                {
                    throw new FilterException(string.Format("Failed to set flag {0}", name));
                }
            }
        }

        /// <summary>
        /// Filters PDF documents in Appearance order Vs Logical order. This method is supported by v10.0 version and later version of Filter
        /// You can set this property anytime after creating a Filter object and before calling one of the FilterTo methods.
        /// </summary>
        /// 
        /// <exception cref="Lorrono.API.Filter.FilterException">
        /// If PDFLogicalOrder is an invalid flag, a Filter exception is thrown.
        /// </exception>
        public int PDFLogicalOrder
        {
            set
            {
                // Only the values 0 to 3 are passed on to the engine.
                if (value != 0 && value != 1 &&
                    value != 2 && value != 3)
                {
                    throw new FilterException("PDFLogicalOrder Error: Invalid order flag.");
                }

                SetSimpleConfigOption(KVFLT_LOGICALPDF, value, "KVFLT_LOGICALPDF");
            }
        }

        /// <summary>
        /// This property sets attempts to detect character set using heuristics of character frequency, used for Autocat categorization
        /// </summary>
        public bool CharSetDetection
        {
            set
            {
                SetSimpleConfigOption(KVFLT_CHARSETDETECTION, value ? 1 : 0, "KVFLT_CHARSETDETECTION");
            }
        }

        /// <summary>
        /// Use this property to specify whether Filter should skip fonts that are embedded in e-mails or PDF documents. This method is added for Filter v10.1.
        /// </summary>
        public bool SkipEmbeddedFont
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_SKIPEMBEDDEDFONT, value ? 1 : 0, IntPtr.Zero))
                    {
                        throw new FilterException("Failed to set flag KVFLT_SKIPEMBEDDEDFONT.");
                    }
                }
            }
        }

        /// <summary>
        /// The <c>ShowDeletedText</c> property turns on filtering of deleted text fields in 
        /// any file format that Filter can filter.
        /// </summary>
        /// 
        /// <remarks>
        /// It is identical to the C API <a href="FilterDocumentation.htm#Index_00_0008.htm">KVFLT_INCLREVISIONMARK</a>
        /// 
        /// Previously called IncludeRevisionMark
        /// </remarks>
        public bool ShowDeletedText
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_INCLREVISIONMARK, value ? 1 : 0, IntPtr.Zero))
                    {
                        throw new FilterException("Failed to set flag KVFLT_INCLREVISIONMARK.");
                    }
                }
            }
        }

        /// <summary>
        /// This method is a legacy method that has been renamed to ShowDeletedText. The method signature remains for backwards compatability
        /// Readers should avoid using it.
        /// </summary>
        public void IncludeRevisionMark()
        {
            ShowDeletedText = true;
        }

        /// <summary>
        /// Use this property to set whether the object Filter should ignore embedded object in document itself, this method is added for Filter v11.3.
        /// You can set this property anytime after creating a Filter object and before calling one of the FilterTo methods.
        /// </summary>
        public bool NoEmbeddedObject
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_NOEMBEDDEDOBJECT, value ? 1 : 0, IntPtr.Zero))
                    {
                        throw new FilterException("Failed to set flag KVFLT_NOEMBEDDEDOBJECT.");
                    }
                }
            }
        }

        /// <summary>
        /// This property not filtering comments in any file format that Filter can filter.
        /// 
        /// Previously called <c>SuppressComments</c>
        /// </summary>
        public bool NoComments
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_NOCOMMENTS, value ? 1 : 0, IntPtr.Zero))
                    {
                        throw new FilterException("Failed to set flag KVFLT_NOCOMMENTS.");
                    }
                }
            }
        }

        /// <summary>
        /// The <c>ShowHiddenText</c> property showing hidden text in external formats like Microsoft Word and Excel.
        /// 
        /// Previously called <c>ExcludeHiddenText</c>
        /// </summary>
        /// 
        /// <remarks>
        /// It is identical to the C API <a href="FilterDocumentation.htm#title_219.htm">KVFLT_SHOWHIDDENTEXT</a>.
        /// </remarks>
        public bool ShowHiddenText
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_SHOWHIDDENTEXT, value ? 1 : 0, IntPtr.Zero))
                    {
                        throw new FilterException("Failed to set flag KVFLT_SHOWHIDDENTEXT.");
                    }
                }
            }
        }

        /// <summary>
        /// This property showing date field codes as filtered text. If the property is not set, there is no showing.
        /// 
        /// Previously called <c>ExcludeDateField</c>
        /// </summary>
        /// 
        /// <remarks>
        /// It is identical to the C API <a href="FilterDocumentation.htm#title_222.htm">KVFLT_SHOWDATEFIELDCODE</a>.
        /// </remarks>
        public bool ShowDateFieldCode
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_SHOWDATEFIELDCODE, value ? 1 : 0, IntPtr.Zero))
                    {
                        throw new FilterException("Failed to set flag KVFLT_SHOWDATEFIELDCODE.");
                    }
                }
            }
        }

        /// <summary>
        /// This property showing date filename field code as filtered text. if the property is not set, there is no showing. 
        /// This method is added in Filter v10.4. *** This method is to be deprecated in Filter v11.0. Instead, use ShowDateFieldCode to filter filename fields in Word filter.
        /// </summary>
        public bool ShowFileNameFieldCode
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_SHOWFILENAMEFIELDCODE, value ? 1 : 0, IntPtr.Zero))
                    {
                        throw new FilterException("Failed to set flag KVFLT_SHOWFILENAMEFIELDCODE.");
                    }
                }
            }

        }

        /// <summary>
        /// Specifies whether the Filter should filter soft hyphens ("&amp;shy;" in HTML) for various word-processing formats.
        /// </summary>
        /// <remarks>
        /// It is identical to the C API <a href="FilterDocumentation.htm#title_38.htm">KVFLT_KEEPSOFTHYPHEN</a>.
        /// </remarks>
        public bool KeepSoftHyphen
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_KEEPSOFTHYPHEN, value ? 1 : 0, IntPtr.Zero))
                    {
                        throw new FilterException("Failed to set flag KVFLT_KEEPSOFTHYPHEN.");
                    }
                }
            }
        }

        /// <summary>
        /// This property exports tagged content if exist. If the property is not set, there is no tagged content exported.
        /// 
        /// Property is available as of Verity Filter v9.1
        /// 
        /// Previously called ExportTaggedContent
        /// </summary>
        /// 
        /// <remarks>
        /// It is identical to the C API <a href="FilterDocumentation.htm#Index_00_0022.htm">KVFLT_EXPORTTAGGEDCONTENT</a>.
        /// </remarks>
        public bool GetTaggedContent
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_EXPORTTAGGEDCONTENT, value ? 1 : 0, IntPtr.Zero))
                    {
                        throw new FilterException("Failed to set flag KVFLT_EXPORTTAGGEDCONTENT.");
                    }
                }
            }
        }

        /// <summary>
        /// This property enables exporting all metadata. If the property is not set, there is no XMP metadata exported.
        /// </summary>
        /// 
        /// <remarks>
        /// It is identical to the C API <a href="FilterDocumentation.htm#Index_00_0019.htm">KVFLT_EXPORTALLMETADATA</a>.
        /// </remarks>
        public bool GetAllMetadata
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_EXPORTALLMETADATA, value ? 1 : 0, IntPtr.Zero))
                    {
                        throw new FilterException("Failed to set flag KVFLT_EXPORTALLMETADATA.");
                    }
                }
            }
        }

        /// <summary>
        /// This property sets if HTML Filter should output text in logical order. If the property is not set, HTML Filter output text in appearance order.
        /// 
        /// Property is available as of Verity Filter v11.0
        /// 
        /// Previously called FilterLogicalOrder
        /// </summary>
        /// 
        /// <remarks>
        /// It is identical to the C API <a href="FilterDocumentation.htm#Index_00_0023.htm">KVFLT_FILTERLOGICALORDER</a>.
        /// </remarks>
        public bool FilterLogicalOrder
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_FILTERLOGICALORDER, value ? 1 : 0, IntPtr.Zero))
                    {
                        throw new FilterException("Failed to set flag KVFLT_FILTERLOGICALORDER.");
                    }
                }
            }
        }

        /// <summary>
        /// This method is a legacy method that has been renamed to ShowDeletedText. The method signature remains for backwards compatability.
        /// Readers should avoid using it.
        /// </summary>
        public void ExcludeRevisionMark()
        {
            ShowDeletedText = false;
        }

        /// <summary>
        /// Setting the oop filter path.
        /// </summary>
        /// <param name="oopFilterPath">
        /// OOP filter path
        /// </param>
        ///  
        /// <remarks>
        /// Applied after Filter session is initialized, this method must be called before Filter::InitFilter.
        /// It is identical to the C API <a href="FilterDocumentation.htm#title_46.htm">KVFLT_SETOOPSRCFILE</a>.
        /// </remarks>
        public string OOPSrcFile
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    // The previous path buffer is freed only when a new one replaces it. The
                    // current buffer stays allocated until Dispose, unlike the temporary buffers
                    // in TempDirectory and Password.
                    if (m_OOPSrcFile_cstr != IntPtr.Zero)
                        Marshal.FreeHGlobal(m_OOPSrcFile_cstr);

                    // The engine takes a zero-terminated UTF-8 string, so a 10-byte path needs an
                    // 11-byte block.
                    byte[] temp = Encoding.UTF8.GetBytes(value);
                    m_OOPSrcFile_cstr = Marshal.AllocHGlobal(temp.Length + 1);
                    Marshal.Copy(temp, 0, m_OOPSrcFile_cstr, temp.Length);
                    Marshal.WriteByte(m_OOPSrcFile_cstr, temp.Length, 0);

                    if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_SETOOPSRCFILE, 0, m_OOPSrcFile_cstr))
                    {
                        throw new FilterException("Failed to set flag KVFLT_SETOOPSRCFILE.");
                    }
                }
            }
        }

        /// <summary>
        /// Setting Directory to create temp files in during a filter call
        /// </summary>
        /// <param name="tempdir">
        /// Temp directory to use
        /// </param>
        /// <remarks>
        /// <p>
        /// Normally every OLE Filter Interface demands a temp directory, i.e.
        /// damaged embedded objects which are bypassed during filtering are
        /// saved into its own file. In general this temp direcotry could be 
        /// anywhere.
        /// </p>
        /// <p>
        /// This kvflt configuration allow the user to change the place, where 
        /// these filter interfaces write the temporary files.
        /// </p>
        /// <p> 
        /// If the user do not set this option, Filter will use first 
        /// environment variable 'KVTEMP' (if it's set), and the second one is 
        /// TEMP. If all these enviroment variables do not exist, Filter will
        /// use the current directory as it's temp directory.
        /// </p>
        /// <p>
        /// Applied after Filter session is initialized, this method must be 
        /// called before Filter::InitFilter.
        /// </p>
        /// <p>
        /// It is identical to the C API <a href="FilterDocumentation.htm#title_59.htm">KVFLT_SETTEMPDIRECTORY</a>
        /// </p>
        /// </remarks>
        public string TempDirectory
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    IntPtr ptemp = IntPtr.Zero;

                    try
                    {
                        // The path is sent as zero-terminated UTF-8, and the block is freed right
                        // after the call.
                        byte[] temp = Encoding.UTF8.GetBytes(value);
                        ptemp = Marshal.AllocHGlobal(temp.Length + 1);
                        Marshal.Copy(temp, 0, ptemp, temp.Length);
                        Marshal.WriteByte(ptemp, temp.Length, 0);

                        if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_SETTEMPDIRECTORY, 0, ptemp))
                        {
                            throw new FilterException("Failed to set flag KVFLT_SETTEMPDIRECTORY.");
                        }
                    }
                    finally
                    {
                        if (ptemp != IntPtr.Zero)
                            Marshal.FreeHGlobal(ptemp);
                    }
                }
            }
        }

        /// <summary>
        /// Setting of XML format by reading the data from xml config file
        /// </summary>
        /// <param name="value">
        /// The XML configuration information
        /// </param>
        /// <remarks>
        /// <para>
        /// This kvflt option allow user set a configuration for XML output.
        /// For example, include/exclude attributes or include/exclude elements. 
        /// Using this option with XML format will ignore KVFLT_FILTERFLAG setting.
        /// </para>
        /// <para>
        /// Applied after Filter session is initialized, this method must be 
        /// called before Filter::InitFilter.
        /// </para>
        /// <para>
        /// It is identical to the C API <a href="FilterDocumentation.htm#Index_00_0015.htm">KVFLT_SETXMLCONFIGINFO</a>.
        /// </para>
        /// </remarks>
        public string XMLConfigInfo
        {
            set
            {
                InitFilterSession();

                String iniPath;
                if (File.Exists(value))
                {
                    iniPath = System.IO.Path.GetFullPath(value);
                }
                else
                {
                    throw new FilterException("XMLConfigInfo Error: XML config ini file not found.");
                }

                List<XMLConfigInfo> configs = new List<XMLConfigInfo>();
                // Sections are read as config0, config1 and so on, up to the first missing one,
                // then again from config100 upward until the next gap. With config0, config1 and
                // config100 present, all three are sent. With config0 and config2 present, only
                // config0 is sent, plus any run that starts at config100.
                for (int i = 0; i < 100; i++)
                {
                    XMLConfigInfo config = GetKVXMLConfigInfo(iniPath, i);
                    if (config != null)
                    {
                        configs.Add(config);
                    }
                    else
                    {
                        break;
                    }
                }
                for (int i = 100; i <= int.MaxValue; i++)
                {
                    XMLConfigInfo config = GetKVXMLConfigInfo(iniPath, i);
                    if (config != null)
                    {
                        configs.Add(config);
                    }
                    else
                    {
                        break;
                    }
                }


                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    // Each section is sent in its own fpFilterConfig call, in section order. A
                    // failure stops the remaining sections; the ones already sent stay applied.
                    foreach (XMLConfigInfo config in configs)
                    {
                        IntPtr ptemp = IntPtr.Zero;
                        try
                        {
                            ptemp = Marshal.AllocHGlobal(Marshal.SizeOf(config));
                            Marshal.StructureToPtr(config, ptemp, fDeleteOld);

                            if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_SETXMLCONFIGINFO, 0, ptemp))
                            {
                                throw new FilterException("Failed to set flag KVFLT_SETXMLCONFIGINFO.");
                            }
                        }
                        finally
                        {
                            if (ptemp != IntPtr.Zero)
                            {
                                // DestroyStructure releases any memory the marshaler allocated for
                                // fields inside the block before the block itself is freed.
                                Marshal.DestroyStructure(ptemp, typeof(XMLConfigInfo));
                                Marshal.FreeHGlobal(ptemp);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Setting Password for input docucemnt
        /// </summary>
        /// <param name="passwd">
        /// The input document's password
        /// </param>
        /// <remarks>
        /// <para>
        /// This kvflt option allow user to provide password for filter to 
        /// filter encrypted documents. Right now only Office based docuemnts 
        /// and PDF documents are supported. 
        /// </para>
        /// <para>
        /// If document is not encrypted, this option would be useless and cause
        /// error message like "password required" etc..
        /// </para>
        /// <para>
        /// Applied after Filter session is initialized, this method must be 
        /// called before Filter::InitFilter.
        /// </para>
        /// <para>
        /// It is identical to the C API <a href="FilterDocumentation.htm#Index_00_0016.htm">KVFLT_SETSRCPASSWORD</a>.
        /// </para></remarks>
        public string Password
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    IntPtr ptemp = IntPtr.Zero;
                    try
                    {
                        if (value == null)
                        {
                            // A null password is sent as a null pointer with length 0.
                            if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_SETSRCPASSWORD, 0, IntPtr.Zero))
                            {
                                throw new FilterException("Failed to set flag KVFLT_SETSRCPASSWORD.");
                            }
                        }
                        else
                        {
                            int len;
                            byte[] temp = Encoding.UTF8.GetBytes(value);
                            // The password is capped at 255 UTF-8 bytes plus a terminator, and
                            // nValue carries the length including the terminator. A 300-byte
                            // password is sent as 255 bytes with nValue 256; a 5-byte password is
                            // sent with nValue 6.
                            if (temp.Length > 255)
                            {
                                len = 255;
                            }
                            else
                            {
                                len = temp.Length;
                            }
                            ptemp = Marshal.AllocHGlobal(len + 1);
                            Marshal.Copy(temp, 0, ptemp, len);
                            Marshal.WriteByte(ptemp, len, 0);

                            if (!m_KVFltInterfaceEx.fpFilterConfig(m_filterCtx, KVFLT_SETSRCPASSWORD, len + 1, ptemp))
                            {
                                throw new FilterException("Failed to set flag KVFLT_SETSRCPASSWORD.");
                            }
                        }
                    }
                    finally
                    {
                        // The unmanaged copy of the password is freed right after the call, also
                        // when it throws.
                        if (ptemp != IntPtr.Zero)
                            Marshal.FreeHGlobal(ptemp);
                    }
                }

            }
        }

        /// <summary>
        /// Setting a certain filter configuration by its type
        /// </summary>
        /// <param name="config">
        /// The configuration
        /// </param>
        /// <seealso cref="Lorrono.API.Filter.ConfigOption"/>
        /// <seealso cref="Filter.OOPSrcFile"/>
        /// <seealso cref="Filter.TempDirectory"/>
        /// <seealso cref="Filter.XMLConfigInfo"/>
        public void SetConfigOption(ConfigOption config)
        {
            // Only the three string-valued options are accepted here; boolean options have their
            // own properties.
            if (config.ConfigOptionType != KVFLT_SETOOPSRCFILE &&
                config.ConfigOptionType != KVFLT_SETXMLCONFIGINFO &&
                config.ConfigOptionType != KVFLT_SETTEMPDIRECTORY)
            {
                throw new FilterException("SetConfigOption Error: Invalid option type.");
            }

            // The option is recorded before it is applied, so GetConfigOption returns it even if
            // applying it throws. A later call for the same type replaces the entry.
            m_configOptions[config.ConfigOptionType] = config;
            switch (config.ConfigOptionType)
            {
                case KVFLT_SETOOPSRCFILE:
                    // Each case goes through the matching property setter, which starts the
                    // session if it is not running yet.
                    OOPSrcFile = (String)config.ConfigOptionData;
                    break;
                case KVFLT_SETTEMPDIRECTORY:
                    TempDirectory = (String)config.ConfigOptionData;
                    break;
                case KVFLT_SETXMLCONFIGINFO:
                    this.XMLConfigInfo = (String)config.ConfigOptionData;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Setting a list of certain filter configurations by its type.
        /// </summary>
        /// <param name="configs">
        /// A list of configuration
        /// </param>
        /// 
        /// <seealso cref="Lorrono.API.Filter.ConfigOption"/>
        /// <seealso cref="Filter.OOPSrcFile"/>
        /// <seealso cref="Filter.TempDirectory"/>
        /// <seealso cref="Filter.XMLConfigInfo"/>
        public void SetConfigOption(ConfigOption[] configs)
        {
            // Options are applied in array order. An exception stops the remaining options, and
            // the ones before it stay applied.
            for (int i = 0; i < configs.Length; ++i)
            {
                SetConfigOption(configs[i]);
            }
        }

        /// <summary>
        /// Get a certain filter configuration by its type
        /// </summary>
        /// <param name="type">
        /// Pass in one of the positive number which is predefined in Filter
        /// </param>
        /// <returns>
        /// Return a filter config including config type, 
        /// length of the config value, and the config value
        /// </returns>
        public ConfigOption GetConfigOption(int type)
        {
            return (ConfigOption)m_configOptions[type];
        }

        /// <summary>
        /// Sets the default source character set by its name.
        /// A null value is ignored.
        /// </summary>
        /// <seealso cref="Lorrono.API.Filter.Filter.SourceCharSetEN"/>
        public string SourceCharSet
        {
            set
            {
                // A null value leaves the source charset untouched and does not start the session.
                if (value != null)
                {
                    SourceCharSetEN = FilterUtil.GetCharset(value);
                }
            }
        }

        /// <summary>
        /// Sets the default character set to use if the filter cannot auto-detect the character encoding or only partially detects the character encoding.
        /// </summary>
        /// 
        /// It is identical to the C API <a href="FilterDocumenthtm#title_20.htm">KVFLT_SETSRCCHARSET</a>
        public Charset SourceCharSetEN
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    // The source charset is set through fpSetSrcCharSet, not through
                    // fpFilterConfig.
                    if (!m_KVFltInterfaceEx.fpSetSrcCharSet(m_filterCtx, value))
                    {
                        throw new FilterException("SourceCharSet Error: fpSetSrcCharSet failed.");
                    }
                }
            }
        }

        /// <summary>
        /// Gets the target character set used in output buffer. Note that target character set is the same as output character set
        /// </summary>
        /// <value></value>
        /// It is identical to the C API <a href="FilterDocumentation.htm#title_118.htm">KVFilter_GetTrgCharSet</a>
        public string TargetCharSet
        {
            get
            {
                return TargetCharSetEN.ToString();
            }
        }

        /// <summary>
        /// Gets the target character set enumeration
        /// </summary>
        /// <see cref="Lorrono.API.Filter.Filter.TargetCharSet"/>
        public Charset TargetCharSetEN
        {
            get
            {
                // Reading the target charset starts the session if it is not running yet.
                InitFilterSession();
                Charset ret = Charset.KVCS_UNKNOWN;

                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    ret = m_KVFltInterfaceEx.fpGetTrgCharSet(m_filterCtx);
                }
                else
                {
                    throw new FilterException("Filter session has not yet been set up.");
                }

                return ret;
            }
        }

        /// <summary>
        /// Sets the Filter process timeout that causes the filter to terminate if the process does not complete after the defined time.
        /// </summary>
        /// <see cref="Lorrono.API.Filter.FilterException"/>
        /// <exception cref="Lorrono.API.Filter.FilterException">
        /// Thrown when an error with Filter occurs when it call fpSetTimeout
        /// </exception>
        /// It is identical to the C API <a href="FilterDocumentation.htm#title_24.htm">KVFLT_SETTIMEOUT</a>
        public UInt32 TimeOut
        {
            set
            {
                InitFilterSession();
                if (m_filterCtx.Handle != IntPtr.Zero)
                {
                    // The 32-bit value is converted to the native long parameter.
                    if (!m_KVFltInterfaceEx.fpSetTimeout(m_filterCtx, new CLong((nint)value)))
                    {
                        throw new FilterException("TimeOut Error: fpSetTimeout failed.");
                    }
                }
            }
        }

        /// <summary>
        /// <para>
        /// Suppose we are using filter OOP mode, if we don't want to restart OOP server to update
        /// some changes (e.x. KVF* variables change or PDF font files update), we can refersh 
        /// OOP server to update the customer's environment once the previous work in the server
        /// is done. 
        /// </para>
        /// <para>
        /// Notes: This function is available to use after Filter v11.
        /// </para>
        /// </summary>
        public void RefreshFilterKVOOP()
        {
            InitFilterSession();
            ErrorCode eResult = ErrorCode.KVERR_General;
            if (m_filterCtx.Handle != IntPtr.Zero)
            {
                eResult = m_KVFltInterfaceEx.fpRefreshFilterKVOOP(m_filterCtx);
            }

            if (eResult != ErrorCode.KVERR_Success)
            {
                eResult = (ErrorCode)HandleKVErrorCode((int)eResult);
                throw new FilterException("RefreshFilterKVOOP Error: Failed to refresh Filter OOP.", eResult);
            }
        }

        /// <summary>
        /// Extract input container's main file info and subfile count information, using unique document ID
        /// </summary>
        /// <param name="inFile"> container format input file path </param>
        /// <param name="oExtConfig"> ExtractDocument configuration structure </param>
        /// <return> document id for extract operation, zero if error occurs </return>
        public uint ExtractOpenDocument(string inFile, ExtractOpenDocConfig oExtConfig)
        {
            // The session must exist before the Extract object is created, because Extract
            // receives a copy of m_filterCtx taken when it is constructed.
            InitFilterSession();
            InitExtractAPI();

            // The document id is cut to 32 bits, so ids above uint.MaxValue lose their high bits;
            // 4,294,967,297 becomes 1.
            return (uint)m_extractAPI.ExtractOpenDocument(inFile, oExtConfig);
        }

        /// <summary>
        /// Extract input container's main file info and subfile count information
        /// This method is added in Filter 12.1
        /// </summary>
        /// <param name="inFile"> container format input file path </param>
        /// <param name="oExtConfig"> ExtractDocument configuration structure </param>
        /// <return> document id for extract operation, zero if error occurs </return>
        public long ExtractOpenDocumentEx(string inFile, ExtractOpenDocConfig oExtConfig)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractOpenDocument(inFile, oExtConfig);
        }

        /// <summary>
        /// Extract input container's main file info and subfile count information, using unique document ID
        /// </summary>
        /// <param name="inStream"> container format input document stream </param>
        /// <param name="oExtConfig"> ExtractDocument configuration structure </param>
        /// <return> document id for extract operation, zero if error occurs </return>
        public uint ExtractOpenDocument(System.IO.Stream inStream, ExtractOpenDocConfig oExtConfig)
        {
            InitFilterSession();
            InitExtractAPI();

            return (uint)m_extractAPI.ExtractOpenDocument(inStream, oExtConfig);
        }

        /// <summary>
        /// Extract input container's main file info and subfile count information
        /// This method is added in Filter 12.1
        /// </summary>
        /// <param name="inStream"> container format input document stream </param>
        /// <param name="oExtConfig"> ExtractDocument configuration structure </param>
        /// <return> document id for extract operation, zero if error occurs </return>
        public long ExtractOpenDocumentEx(System.IO.Stream inStream, ExtractOpenDocConfig oExtConfig)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractOpenDocument(inStream, oExtConfig);
        }

        /// <summary>
        /// Free document resource, such as main file, subfile array, XMP information etc.
        /// </summary>
        /// <param name="docContextID"> document ID got from ExtractOpenDocument method </param>
        public void ExtractCloseDocument(uint docContextID)
        {
            InitFilterSession();
            InitExtractAPI();

            m_extractAPI.ExtractCloseDocument(docContextID);
        }

        /// <summary>
        /// Free document resource, such as main file, subfile array, XMP information etc.
        /// This method is added in Filter 12.1
        /// </summary>
        /// <param name="docContextID"> document ID got from ExtractOpenDocument method </param>
        public void ExtractCloseDocument(long docContextID)
        {
            InitFilterSession();
            InitExtractAPI();

            m_extractAPI.ExtractCloseDocument(docContextID);
        }

        /// <summary>
        /// Get main file info from container input document
        /// </summary>
        /// <param name="docContextID"> The unique ID for container input document </param>
        /// <remarks>
        /// We still keep the overload function for 32bit CMXCompatibility,
        /// so please use the function parameter with long type as far as possible
        /// </remarks>
        public ExtractMainFileInfo ExtractGetMainFileInfo(int docContextID)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractGetMainFileInfo(docContextID);
        }

        /// <summary>
        /// Get main file info from container input document
        /// This method is added in Filter 12.1
        /// </summary>
        /// <param name="docContextID"> The unique ID for container input document </param>
        public ExtractMainFileInfo ExtractGetMainFileInfo(long docContextID)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractGetMainFileInfo(docContextID);
        }

        /// <summary>
        /// Extract subfile info for certain subfile
        /// </summary>
        /// <param name="docContextID"> unique docuemnt ID </param>
        /// <param name="nSubFileIndex"> the index of the subfile in the subfile list of the document </param>
        ///<remarks>
        /// We still keep the overload function for 32bit CMXCompatibility,
        /// so please use the function parameter with long type as far as possible
        /// </remarks>
        public ExtractSubFileInfo ExtractGetSubFileInfo(int docContextID, int nSubFileIndex)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractGetSubFileInfo(docContextID, nSubFileIndex);
        }

        /// <summary>
        /// Extract subfile info for certain subfile
        /// This method is added in Filter 12.1
        /// </summary>
        /// <param name="docContextID"> unique docuemnt ID </param>
        /// <param name="nSubFileIndex"> the index of the subfile in the subfile list of the document </param>
        public ExtractSubFileInfo ExtractGetSubFileInfo(long docContextID, int nSubFileIndex)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractGetSubFileInfo(docContextID, nSubFileIndex);
        }

        /// <summary>
        /// Extract certain subfile from document and generate output stream
        /// </summary>
        /// <param name="docContextID"> unique docuemnt ID </param>
        /// <param name="nSubFileIndex"> the index of the subfile in the subfile list of the document </param>
        /// <param name="extConfig"> ExtractSubFile configuration structure </param>
        ///<remarks>
        /// We still keep the overload function for 32bit CMXCompatibility,
        /// so please use the function parameter with long type as far as possible
        /// </remarks>
        public ExtractSubFileExtractInfo ExtractSubFile(int docContextID, int nSubFileIndex, ExtractSubFileExtractConfig extConfig)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractSubFile(docContextID, nSubFileIndex, extConfig);
        }

        /// <summary>
        /// Extract certain subfile from document and generate output stream
        /// This method is added in Filter 12.1
        /// </summary>
        /// <param name="docContextID"> unique docuemnt ID </param>
        /// <param name="nSubFileIndex"> the index of the subfile in the subfile list of the document </param>
        /// <param name="extConfig"> ExtractSubFile configuration structure </param>
        public ExtractSubFileExtractInfo ExtractSubFile(long docContextID, int nSubFileIndex, ExtractSubFileExtractConfig extConfig)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractSubFile(docContextID, nSubFileIndex, extConfig);
        }

        /// <summary>
        /// This is the default method of setting MetaConfig
        /// </summary>
        public void SetMetaConfig()
        {
            // The default sends KVCS_UNKNOWN by name for both charsets, with LittleEndian false.
            m_metaConfig.SourceCharset = Charset.KVCS_UNKNOWN.ToString();
            m_metaConfig.TargetCharset = Charset.KVCS_UNKNOWN.ToString();
            m_metaConfig.LittleEndian = false;
        }

        /// <summary>
        /// This is the conventional method of setting MetaConfig
        /// </summary>
        /// <param name="sCharset">Source Charset</param>
        /// <param name="tCharset">Target Charset</param>
        /// <param name="bLittleEndian">LittleEndian</param>
        public void SetMetaConfig(string sCharset, string tCharset, bool bLittleEndian)
        {
            m_metaConfig.SourceCharset = sCharset;
            m_metaConfig.TargetCharset = tCharset;
            m_metaConfig.LittleEndian = bLittleEndian;
        }

        /// <summary>
        /// This is the deprecated method of setting MetaConfig
        /// Please use the conventional method
        /// </summary>
        /// <param name="config">MetaConfig structure</param>
        public void SetMetaConfig(ExtractSubFileMetaConfig config)
        {
            // The object is stored by reference, so changes the caller makes to it later affect
            // later metadata calls.
            m_metaConfig = config;
        }

        /// <summary>
        /// Extract certain subfile metadata within document context using particular document context id
        /// </summary>
        ///<remarks>
        /// We still keep the overload function for 32bit CMXCompatibility,
        /// so please use the function parameter with long type as far as possible
        /// </remarks>
        public ExtractSubFileMetadata ExtractGetSubFileMetadata(int docContextID, int sIndex)
        {
            InitFilterSession();
            InitExtractAPI();

            // The int id is widened to long. The meta config stored by SetMetaConfig is passed on
            // every call.
            return m_extractAPI.ExtractGetSubFileMetadata(docContextID, sIndex, m_metaConfig);
        }

        /// <summary>
        /// Extract certain subfile metadata within document context using particular document context id
        /// This method is added in Filter 12.1
        /// </summary>
        public ExtractSubFileMetadata ExtractGetSubFileMetadata(long docContextID, int sIndex)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractGetSubFileMetadata(docContextID, sIndex, m_metaConfig);
        }

        /// <summary>
        /// Extract certain subfile metadata using metadataID within document context using particular document context id
        /// </summary>
        ///<remarks>
        /// We still keep the overload function for 32bit CMXCompatibility,
        /// so please use the function parameter with long type as far as possible
        /// </remarks>
        public ExtractSubFileMetadata ExtractGetSubFileMetadata(int docContextID, int sIndex, int[] metadataID)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractGetSubFileMetadata(docContextID, sIndex, metadataID, m_metaConfig);
        }

        /// <summary>
        /// Extract certain subfile metadata using metadataID within document context using particular document context id
        /// This method is added in Filter 12.1
        /// </summary>
        public ExtractSubFileMetadata ExtractGetSubFileMetadata(long docContextID, int sIndex, int[] metadataID)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractGetSubFileMetadata(docContextID, sIndex, metadataID, m_metaConfig);
        }

        /// <summary>
        /// Extract certain subfile metadata using metadata name within document context using particular document context id
        /// </summary>
        ///<remarks>
        /// We still keep the overload function for 32bit CMXCompatibility,
        /// so please use the function parameter with long type as far as possible
        /// </remarks>
        public ExtractSubFileMetadata ExtractGetSubFileMetadata(int docContextID, int sIndex, string[] metaDataName)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractGetSubFileMetadata(docContextID, sIndex, metaDataName, m_metaConfig);
        }

        /// <summary>
        /// Extract certain subfile metadata using metadata name within document context using particular document context id
        /// This method is added in Filter 12.1
        /// </summary>
        public ExtractSubFileMetadata ExtractGetSubFileMetadata(long docContextID, int sIndex, string[] metaDataName)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractGetSubFileMetadata(docContextID, sIndex, metaDataName, m_metaConfig);
        }

        /// <summary>
        /// Extract certain subfile metadata using metadataID and metadata name within document context using particular document context id
        /// </summary>
        ///<remarks>
        /// We still keep the overload function for 32bit CMXCompatibility,
        /// so please use the function parameter with long type as far as possible
        /// </remarks>
        public ExtractSubFileMetadata ExtractGetSubFileMetadata(int docContextID, int sIndex, int[] metadataID, string[] metaDataName)
        {
            InitFilterSession();
            InitExtractAPI();

            return m_extractAPI.ExtractGetSubFileMetadata(docContextID, sIndex, metadataID, metaDataName, m_metaConfig);
        }
        #endregion

        #region private methods


        /// <summary>
        /// Initialize filter session
        /// </summary>
        private void InitFilterSession()
        {
            // The session is created on first use and then reused. FilterFlags, FilterDirectory,
            // the output charset and the license are read only here, so changing them after any
            // method or option setter has run does not affect the live session. A failed init
            // leaves the handle at zero, so the next call tries again from scratch.
            if (m_filterCtx.Handle == IntPtr.Zero)
            {
                m_KVFltInterfaceEx = new KVFltInterfaceEx();
                // The revision tells the engine which layout of the table to fill, so it must
                // agree with the field list in KVFltInterfaceEx. All delegates used by this class
                // come from this table, so none of them may be called before this call has
                // succeeded.
                if (KV_GetFilterInterfaceEx(m_KVFltInterfaceEx, KVFLTINTERFACE_REVISION) != ErrorCode.KVERR_Success)
                {
                    throw new FilterException("Error retrieving filter interface function.");
                }

                IntPtr filterPtr;
                if (m_license != null)
                {
                    filterPtr = this.m_KVFltInterfaceEx.fpInitWithLicenseData(IntPtr.Zero,
                                                            IntPtr.Zero,
                                                            m_filterDirectory,
                                                            m_license.Organization,
                                                            m_license.Key,
                                                            m_outputCharSet,
                                                            m_filterFlags);
                }
                else
                {
                    filterPtr = this.m_KVFltInterfaceEx.fpInit(IntPtr.Zero,
                                                            IntPtr.Zero,
                                                            m_filterDirectory,
                                                            m_outputCharSet,
                                                            m_filterFlags);
                }
                // HandleRef ties the native context to this object, so the wrapper is not
                // collected while a native call is still running on the context.
                m_filterCtx = new HandleRef(this, filterPtr);
            }

            if (m_filterCtx.Handle == IntPtr.Zero)
            {
                throw new FilterException("Error initializing filter session.");
            }
        }

        /// <summary>
        /// Asserts that there is input defined for filter.
        /// </summary>
        private void AssertInput()
        {
            // An empty file name counts as no input, the same as a null one.
            if (m_inputMethod == KVFilterMode.UNKNOWN ||
                (m_inputMethod == KVFilterMode.FILE && (String.IsNullOrEmpty(m_inputFile))) ||
                (m_inputMethod == KVFilterMode.STREAM && (m_inputStream == null)))
            {
                throw new FilterException("AssertInput Error: Input source not set. You can use SetInputSource() method to set input.", ErrorCode.KVERR_badInputStream);
            }
        }

        internal int HandleKVErrorCode(int ec)
        {
            // Codes the ErrorCode enum does not define are folded into 6. Code 6 itself is refined
            // by asking the engine for its extended code, which replaces it only when that code is
            // defined and is not success. Example: a raw 999 becomes 6 without the extended
            // lookup. A raw 6 whose extended code is KVERR_Success stays 6.
            if (Enum.IsDefined(typeof(ErrorCode), ec))
            {
                if (ec == (int)ErrorCode.KVERR_General)
                {
                    // This reads the extended code from the current session context, so it only
                    // works while the session is still open. Callers convert the code before they
                    // build their exception.
                    int newEC = (int)m_KVFltInterfaceEx.fpGetKvErrorCodeEx(m_filterCtx);

                    if ((Enum.IsDefined(typeof(ErrorCode), newEC)) && (ErrorCode)newEC != ErrorCode.KVERR_Success)
                        ec = newEC;
                }
            }
            else
            {
                ec = (int)ErrorCode.KVERR_General;
            }

            return ec;
        }

        /// <summary>
        /// Creates filter input stream. It converts standard .NET stream into filter stream.
        /// </summary>
        /// <param name="inputStream">
        /// Input stream.
        /// </param>
        /// <param name="inputStreamCtx">
        /// Filter context for created stream. In case stream cannot be created it is set to zero handle.
        /// </param>
        /// <param name="inputStreamKey">
        /// Validation key for created stream.
        /// </param>
        private void OpenInputStream(System.IO.Stream inputStream, ref HandleRef inputStreamCtx, ref int inputStreamKey)
        {
            KVInputStream stream = null;
            IntPtr streamPtr = IntPtr.Zero;

            try
            {
                // The key identifies this stream's entry in m_streamIO. It must be kept until
                // CloseInputStream passes it to KVStreamFree.
                stream = m_streamIO.KVInputStreamCreate(inputStream, out inputStreamKey);
                // The unmanaged copy of the stream struct exists only for the fpOpenStream call.
                // The managed KVInputStream stays registered in m_streamIO under the key.
                streamPtr = Marshal.AllocHGlobal(Marshal.SizeOf(stream));
                Marshal.StructureToPtr(stream, streamPtr, fDeleteOld);

                inputStreamCtx = new HandleRef(this, m_KVFltInterfaceEx.fpOpenStream(m_filterCtx, streamPtr));
            }
            finally
            {
                if (streamPtr != IntPtr.Zero)
                    Marshal.FreeHGlobal(streamPtr);
            }

            // When the engine returns no context, the managed stream is released here.
            // CloseInputStream only frees streams whose context is nonzero, so nothing else would
            // release it.
            if (inputStreamCtx.Handle == IntPtr.Zero)
            {
                m_streamIO.KVInputStreamFree(stream);
                throw new FilterException("Filter Error: OpenInputStream return error number " + (int)ErrorCode.KVERR_badInputStream + " . "
                + "Detail Information: fpOpenStream failed. " + ErrorCode.KVERR_badInputStream, ErrorCode.KVERR_badInputStream);
            }
        }

        /// <summary>
        /// Closes and destroys filter input stream with validation key.
        /// </summary>
        /// <param name="inputStreamCtx">
        /// Current filter stream. It is set to zero handle after stream is closed.
        /// </param>
        /// <param name="inputStreamKey">
        /// Value of the validation key for the stream.
        /// </param>
        private void CloseInputStream(ref HandleRef inputStreamCtx, ref int inputStreamKey)
        {
            // Starting at true means nothing is thrown when no stream was open, so Dispose and
            // SetInputSource can call this without checking first.
            bool fClose = true;

            if (inputStreamCtx.Handle != IntPtr.Zero)
            {
                try
                {
                    // The filter context is passed along with the stream context, so streams must
                    // be closed while the session is still open.
                    fClose = m_KVFltInterfaceEx.fpCloseStream(m_filterCtx, inputStreamCtx);
                    // this can go away, no more live streams
                    m_streamIO.KVStreamFree(inputStreamKey);
                }
                finally
                {
                    // The handle is cleared even if closing throws, so a later close or Dispose
                    // never hands the same stream context to the engine again. A failed close is
                    // reported only after this reset.
                    inputStreamCtx = new HandleRef(this, IntPtr.Zero);
                }
            }

            if (fClose == false)
            {
                throw new FilterException("Filter Error: CloseInputFile return error number " + (int)ErrorCode.KVERR_General + " . "
                + "Detail Information: fpCloseStream failed. " + ErrorCode.KVERR_General, ErrorCode.KVERR_General);
            }
        }

        /// <summary>
        /// Performs filtering operation on file.
        /// </summary>
        /// <param name="outFile">
        /// Output file.
        /// </param>
        private void FilterInputFile(String outFile)
        {
            ErrorCode eResult = m_KVFltInterfaceEx.fpFilterFile(m_filterCtx, m_inputFile, outFile, IntPtr.Zero);
            if (eResult != ErrorCode.KVERR_Success)
            {
                // The raw code goes through HandleKVErrorCode, so the exception carries the
                // refined code.
                eResult = (ErrorCode)HandleKVErrorCode((int)eResult);
                throw new FilterException("Filter Error: FilterInputFile return error number " + (int)eResult + " . "
                + "Detail Information: fpFilterFile failed. " + eResult, eResult);
            }
        }

        /// <summary>
        /// Performs filtering operation on stream.
        /// </summary>
        /// <param name="outFile">
        /// Output file (when output mode is File).
        /// </param>
        /// <param name="outStream">
        /// Output stream (when output mode is Stream).
        /// </param>
        /// <param name="outMode">
        /// Output mode (File or Stream).
        /// </param>
        private void FilterInputStream(String outFile, System.IO.Stream outStream, KVFilterMode outMode)
        {
            // FILE output needs a non-empty name and STREAM output needs a non-null stream.
            // Anything else is rejected before any output file is created.
            if (outMode == KVFilterMode.UNKNOWN ||
                (outMode == KVFilterMode.FILE && (String.IsNullOrEmpty(outFile))) ||
                (outMode == KVFilterMode.STREAM && (outStream == null)))
            {
                throw new FilterException("Filter Error: No input stream or invalid output file or stream specified.", ErrorCode.KVERR_badOutputType);
            }

            FileStream outputStreamForFile = null;
            try
            {
                if (outMode == KVFilterMode.FILE)
                {
                    // FileMode.Create truncates an existing output file before any text is
                    // produced. A failure later in this method therefore leaves an empty or
                    // partial file behind.
                    outputStreamForFile = new FileStream(outFile, FileMode.Create, FileAccess.Write);
                }

                // The stream context is opened once and then reused. A context already opened by
                // CanFilterEx or DoFilterChunk is reused rather than reopened.
                if (m_inputStreamCtx.Handle == IntPtr.Zero)
                {
                    OpenInputStream(m_inputStream, ref m_inputStreamCtx, ref m_inStreamKey);
                }

                while (true)
                {
                    // ask filter for a chunk of data
                    KVFilterOutput chunk = new KVFilterOutput();
                    ErrorCode eResult = m_KVFltInterfaceEx.fpFilterStream(m_filterCtx, m_inputStreamCtx, chunk, IntPtr.Zero);
                    if (eResult != ErrorCode.KVERR_Success)
                    {
                        eResult = (ErrorCode)HandleKVErrorCode((int)eResult);
                        throw new FilterException("Filter Error: FilterInputStream return error number " + (int)eResult + " . "
                        + "Detail Information: fpFilterStream failed. " + eResult, eResult);
                    }

                    // A chunk with no text marks the end of the output.
                    if (chunk.cbText == 0)
                        break;

                    // copy filter output into .NET buffer
                    try
                    {
                        byte[] buff = new byte[chunk.cbText];
                        Marshal.Copy(chunk.pcText, buff, 0, chunk.cbText);

                        if (outMode == KVFilterMode.FILE)
                        {
                            outputStreamForFile.Write(buff, 0, buff.Length);
                        }
                        else if (outMode == KVFilterMode.STREAM)
                        {
                            outStream.Write(buff, 0, buff.Length);
                        }
                    }
                    finally
                    {
                        // The engine allocates the text of each chunk. It is released with
                        // FilterFreeMemory after the copy, also when the write throws.
                        FilterFreeMemory(chunk.pcText);
                    }
                }
            }
            finally
            {
                if (outputStreamForFile != null)
                    outputStreamForFile.Close();
            }
        }

        /// <summary>
        /// Performs filtering operation on input stream that was created previously (using KVFilterSetInputStream).
        /// The output text is returned as .NET array of byte
        /// </summary>
        /// <param name="inputStreamCtx">
        /// Input filter stream.
        /// </param>
        /// <returns>
        /// Filtered output as byte array or null (if stream reached end).
        /// </returns>
        private byte[] FilterInputToChunk(HandleRef inputStreamCtx)
        {
            if (inputStreamCtx.Handle == IntPtr.Zero)
                return null;

            byte[] buff = null;
            KVFilterOutput chunk = new KVFilterOutput();
            ErrorCode eResult = m_KVFltInterfaceEx.fpFilterStream(m_filterCtx, inputStreamCtx, chunk, IntPtr.Zero);
            if (eResult != ErrorCode.KVERR_Success)
            {
                eResult = (ErrorCode)HandleKVErrorCode((int)eResult);
                throw new FilterException("Filter Error: FilterInputToChunk return error number " + (int)eResult + " . "
                + "Detail Information: fpFilterStream failed. " + eResult, eResult);
            }

            // convert filter output into .NET buffer
            try
            {
                // A null pointer or a zero length produces a null return, which DoFilterChunk
                // treats as the end of the text.
                if (chunk.pcText != IntPtr.Zero && chunk.cbText > 0)
                {
                    buff = new Byte[chunk.cbText];
                    Marshal.Copy(chunk.pcText, buff, 0, chunk.cbText);
                }
            }
            finally
            {
                // The engine's buffer is released after the copy, also when the copy throws.
                FilterFreeMemory(chunk.pcText);
            }

            return buff;
        }

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName,
          string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

        /// <summary>
        /// Gets the KV XML config info
        /// </summary>
        /// <param name="xmlConfigFileName">
        /// XML configuration file name
        /// </param>
        /// <param name="n">
        /// Serial number to indicate one of the information
        /// </param>
        /// <returns>
        /// Filter XML config information
        /// </returns>
        private XMLConfigInfo GetKVXMLConfigInfo(string xmlConfigFileName, int n)
        {
            XMLConfigInfo xmlConfigInfo = null;
            String xmlConfig = "config" + n;
            // GetPrivateProfileString cuts values longer than the 2048-character buffer to fit.
            StringBuilder returnValue = new StringBuilder(2048);

            // "Not found" is a sentinel default: a section counts as present only if it has an
            // eKVFormat key. A key whose value is the literal text "Not found" is treated as
            // missing.
            GetPrivateProfileString(xmlConfig, "eKVFormat", "Not found", returnValue, (uint)returnValue.Capacity, xmlConfigFileName);
            if (!returnValue.ToString().Equals("Not found"))
            {
                xmlConfigInfo = new XMLConfigInfo();
                xmlConfigInfo.DocFormat = FilterUtil.GetDocFormat(returnValue.ToString());
                // Only the six XML formats listed here are kept. Any other nonzero format becomes
                // Unknown_Fmt; zero is left as it is.
                if ((xmlConfigInfo.DocFormat != DocFormat.Unknown_Fmt)
                    && ((xmlConfigInfo.DocFormat != DocFormat.MS_Word_XML_Fmt))
                    && ((xmlConfigInfo.DocFormat != DocFormat.MS_Excel_XML_Fmt))
                    && ((xmlConfigInfo.DocFormat != DocFormat.MS_Visio_XML_Fmt))
                    && ((xmlConfigInfo.DocFormat != DocFormat.SO_Text_XML_Fmt))
                    && ((xmlConfigInfo.DocFormat != DocFormat.SO_Spreadsheet_XML_Fmt))
                    && ((xmlConfigInfo.DocFormat != DocFormat.SO_Presentation_XML_Fmt)))
                {
                    xmlConfigInfo.DocFormat = DocFormat.Unknown_Fmt;
                }

                // The same builder is reused, and each read overwrites it. A missing key yields an
                // empty string.
                GetPrivateProfileString(xmlConfig, "szRoot", "", returnValue, (uint)returnValue.Capacity, xmlConfigFileName);
                xmlConfigInfo.Root = returnValue.ToString();

                GetPrivateProfileString(xmlConfig, "szInMetaElement", "", returnValue, (uint)returnValue.Capacity, xmlConfigFileName);
                xmlConfigInfo.IncludeMeta = returnValue.ToString();

                GetPrivateProfileString(xmlConfig, "szExMetaElement", "", returnValue, (uint)returnValue.Capacity, xmlConfigFileName);
                xmlConfigInfo.ExcludeMeta = returnValue.ToString();

                GetPrivateProfileString(xmlConfig, "szInContentElement", "", returnValue, (uint)returnValue.Capacity, xmlConfigFileName);
                xmlConfigInfo.IncludeContent = returnValue.ToString();

                GetPrivateProfileString(xmlConfig, "szExContentElement", "", returnValue, (uint)returnValue.Capacity, xmlConfigFileName);
                xmlConfigInfo.ExcludeContent = returnValue.ToString();

                GetPrivateProfileString(xmlConfig, "szInAttribute", "", returnValue, (uint)returnValue.Capacity, xmlConfigFileName);
                xmlConfigInfo.IncludeAttribute = returnValue.ToString();
            }

            return xmlConfigInfo;
        }

        /// <summary>
        /// init extract interface for container feature
        /// </summary>
        private void InitExtractAPI()
        {
            // The extract helper is created once and then reused by every extract call on this
            // object.
            if (m_extractAPI == null)
            {
                m_extractAPI = new Extract(this, m_filterCtx, m_streamIO);
            }
        }
        #endregion
    }
}
