using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Lorrono.API.Filter
{
    /// <summary>
    /// Runs the container calls of <see cref="Filter"/> through the engine's extract interface.
    /// Documents are known to callers by small ids from 1 up, mapped here to native handles.
    /// </summary>
    internal class Extract : IDisposable
    {
        #region members

        /// <summary>
        /// The filter whose error codes are refined by HandleKVErrorCode.
        /// </summary>
        private Filter m_filter;

        private HandleRef m_filterCtx;

        /// <summary>
        /// The registry that keeps the stream of a stream-opened document until it closes.
        /// </summary>
        private StreamIO m_streamIO;

        private KVExtractInterface m_KVExtractInterface;

        /// <summary>
        /// The open documents by id.
        /// </summary>
        private Dictionary<long, Document> m_documents;

        private long m_nextDocumentID;

        /// <summary>
        /// The size of the buffer that receives the path of an extracted subfile.
        /// </summary>
        private const int MaxPathBytes = 4096;

        #endregion

        #region PInvoke

        /// <summary>
        /// Fills the managed extract table with the engine's function pointers for a session.
        /// </summary>
        [DllImport("kvfilter")]
        private static extern ErrorCode KV_GetExtractInterface(HandleRef pContext, [Out] KVExtractInterface pInterface);

        /// <summary>
        /// The engine's extract table; the fields keep the native order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private class KVExtractInterface
        {
            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpOpenDocumentFromFile fpOpenDocumentFromFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpOpenDocumentFromStream fpOpenDocumentFromStream;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpCloseDocument fpCloseDocument;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpGetMainFileInfo fpGetMainFileInfo;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpGetSubFileInfo fpGetSubFileInfo;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpExtractSubFile fpExtractSubFile;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpGetSubFileMetadata fpGetSubFileMetadata;

            [MarshalAs(UnmanagedType.FunctionPtr)]
            public del_fpFreeSubFileMetadata fpFreeSubFileMetadata;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpOpenDocumentFromFile(
            HandleRef pContext,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Lorrono.API.Filter.UTF8StringMarshaler")]
            string szFile,
            out IntPtr pDoc);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpOpenDocumentFromStream(
            HandleRef pContext,
            IntPtr pInput,
            out IntPtr pDoc);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpCloseDocument(IntPtr pDoc);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpGetMainFileInfo(IntPtr pDoc, out int nSubFiles, out int eFormat);

        /// <summary>
        /// The name stays owned by the document.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpGetSubFileInfo(IntPtr pDoc, int nIndex, out IntPtr pcName,
            out long lSize, out int bIsFolder);

        /// <summary>
        /// Writes the subfile to szDirectory/szFilePath (the subfile's name when szFilePath is
        /// null) and puts the path written, zero-terminated UTF-8, into pcPathOut.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpExtractSubFile(
            IntPtr pDoc,
            int nIndex,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Lorrono.API.Filter.UTF8StringMarshaler")]
            string szDirectory,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "Lorrono.API.Filter.UTF8StringMarshaler")]
            string szFilePath,
            int bOverwrite,
            [Out] byte[] pcPathOut,
            int cbPathOut);

        /// <summary>
        /// Selects the metadata by ids and/or names; with neither, all of it. Unselected elements
        /// come back invalid. The names go as LPStr, which is UTF-8 outside Windows.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpGetSubFileMetadata(
            IntPtr pDoc,
            int nIndex,
            int[] pnIds,
            int nIds,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr)]
            string[] ppcNames,
            int nNames,
            Charset eSrcCharset,
            Charset eTrgCharset,
            int bLittleEndian,
            [Out] KVSummaryInfoEx pMetadata);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate ErrorCode del_fpFreeSubFileMetadata(IntPtr pDoc, KVSummaryInfoEx pMetadata);

        #endregion

        #region constructors

        /// <summary>
        /// Gets the extract interface of the session <paramref name="filterCtx"/>.
        /// </summary>
        public Extract(Filter filter, HandleRef filterCtx, StreamIO streamIO)
        {
            m_filter = filter;
            m_filterCtx = filterCtx;
            m_streamIO = streamIO;
            m_documents = new Dictionary<long, Document>();
            m_nextDocumentID = 1;

            m_KVExtractInterface = new KVExtractInterface();
            if (KV_GetExtractInterface(m_filterCtx, m_KVExtractInterface) != ErrorCode.KVERR_Success)
            {
                throw new FilterException("Error retrieving extract interface function.");
            }
        }

        #endregion

        #region methods

        /// <summary>
        /// Opens a container file.
        /// </summary>
        /// <returns>The document id, or 0 when the engine cannot open the input</returns>
        public long ExtractOpenDocument(string inFile, ExtractOpenDocConfig oExtConfig)
        {
            IntPtr pDoc;
            if (m_KVExtractInterface.fpOpenDocumentFromFile(m_filterCtx, inFile, out pDoc) != ErrorCode.KVERR_Success)
            {
                return 0;
            }

            return AddDocument(pDoc, 0, oExtConfig);
        }

        /// <summary>
        /// Opens a container stream, which stays registered until the document closes.
        /// </summary>
        /// <returns>The document id, or 0 when the engine cannot open the input</returns>
        public long ExtractOpenDocument(Stream inStream, ExtractOpenDocConfig oExtConfig)
        {
            int key;
            KVInputStream stream = m_streamIO.KVInputStreamCreate(inStream, out key);
            IntPtr streamPtr = Marshal.AllocHGlobal(Marshal.SizeOf(stream));
            ErrorCode eResult;
            IntPtr pDoc;

            try
            {
                Marshal.StructureToPtr(stream, streamPtr, false);
                eResult = m_KVExtractInterface.fpOpenDocumentFromStream(m_filterCtx, streamPtr, out pDoc);
            }
            finally
            {
                Marshal.FreeHGlobal(streamPtr);
            }

            if (eResult != ErrorCode.KVERR_Success)
            {
                m_streamIO.KVStreamFree(key);
                return 0;
            }

            return AddDocument(pDoc, key, oExtConfig);
        }

        /// <summary>
        /// Closes a document and frees its stream.
        /// </summary>
        public void ExtractCloseDocument(long docContextID)
        {
            Document doc = GetDocument(docContextID);
            lock (m_documents)
            {
                m_documents.Remove(docContextID);
            }
            CloseDocument(doc);
        }

        /// <summary>
        /// Gets the container's format and number of subfiles.
        /// </summary>
        public ExtractMainFileInfo ExtractGetMainFileInfo(long docContextID)
        {
            Document doc = GetDocument(docContextID);
            int nSubFiles;
            int eFormat;
            Check(m_KVExtractInterface.fpGetMainFileInfo(doc.Handle, out nSubFiles, out eFormat),
                "ExtractGetMainFileInfo", "fpGetMainFileInfo");

            ExtractMainFileInfo info = new ExtractMainFileInfo();
            info.NumSubFiles = nSubFiles;
            info.DocFormat = (DocFormat)eFormat;
            return info;
        }

        /// <summary>
        /// Gets a subfile's name, size and kind.
        /// </summary>
        public ExtractSubFileInfo ExtractGetSubFileInfo(long docContextID, int nSubFileIndex)
        {
            Document doc = GetDocument(docContextID);
            IntPtr pcName;
            long lSize;
            int bIsFolder;
            Check(m_KVExtractInterface.fpGetSubFileInfo(doc.Handle, nSubFileIndex, out pcName, out lSize, out bIsFolder),
                "ExtractGetSubFileInfo", "fpGetSubFileInfo");

            ExtractSubFileInfo info = new ExtractSubFileInfo();
            info.SubFileName = Marshal.PtrToStringUTF8(pcName);
            info.SubFileSize = lSize;
            info.IsFolder = bIsFolder != 0;
            return info;
        }

        /// <summary>
        /// Writes a subfile to disk.
        /// </summary>
        public ExtractSubFileExtractInfo ExtractSubFile(long docContextID, int nSubFileIndex, ExtractSubFileExtractConfig extConfig)
        {
            Document doc = GetDocument(docContextID);
            if (extConfig == null)
            {
                extConfig = new ExtractSubFileExtractConfig();
            }

            // The subfile goes to the config's folder, else the document's, else the current one.
            string directory = extConfig.ExtractDirectory ?? doc.ExtractDirectory ?? ".";
            byte[] pathOut = new byte[MaxPathBytes];
            Check(m_KVExtractInterface.fpExtractSubFile(doc.Handle, nSubFileIndex, directory, extConfig.FilePath,
                extConfig.Overwrite ? 1 : 0, pathOut, pathOut.Length), "ExtractSubFile", "fpExtractSubFile");

            int length = Array.IndexOf(pathOut, (byte)0);
            ExtractSubFileExtractInfo info = new ExtractSubFileExtractInfo();
            info.FilePath = Encoding.UTF8.GetString(pathOut, 0, length < 0 ? pathOut.Length : length);
            return info;
        }

        /// <summary>
        /// Gets all metadata of a subfile.
        /// </summary>
        public ExtractSubFileMetadata ExtractGetSubFileMetadata(long docContextID, int sIndex, ExtractSubFileMetaConfig metaConfig)
        {
            return ExtractGetSubFileMetadata(docContextID, sIndex, null, null, metaConfig);
        }

        /// <summary>
        /// Gets the metadata of a subfile with the given ids.
        /// </summary>
        public ExtractSubFileMetadata ExtractGetSubFileMetadata(long docContextID, int sIndex, int[] metadataID, ExtractSubFileMetaConfig metaConfig)
        {
            return ExtractGetSubFileMetadata(docContextID, sIndex, metadataID, null, metaConfig);
        }

        /// <summary>
        /// Gets the metadata of a subfile with the given names.
        /// </summary>
        public ExtractSubFileMetadata ExtractGetSubFileMetadata(long docContextID, int sIndex, string[] metaDataName, ExtractSubFileMetaConfig metaConfig)
        {
            return ExtractGetSubFileMetadata(docContextID, sIndex, null, metaDataName, metaConfig);
        }

        /// <summary>
        /// Gets the metadata of a subfile with the given ids or names; with neither, all of it.
        /// Text comes back in the meta config's target charset, UTF-8 when that is unknown.
        /// </summary>
        public ExtractSubFileMetadata ExtractGetSubFileMetadata(long docContextID, int sIndex, int[] metadataID,
            string[] metaDataName, ExtractSubFileMetaConfig metaConfig)
        {
            Document doc = GetDocument(docContextID);
            Charset source = (metaConfig.SourceCharset == null) ? Charset.KVCS_UNKNOWN : FilterUtil.GetCharset(metaConfig.SourceCharset);
            Charset target = (metaConfig.TargetCharset == null) ? Charset.KVCS_UNKNOWN : FilterUtil.GetCharset(metaConfig.TargetCharset);
            bool wideText = (target == Charset.KVCS_UNICODE || target == Charset.KVCS_UTF16);
            Encoding encoding = FilterUtil.KeyviewToDotNetEncoding(
                (target == Charset.KVCS_UNKNOWN) ? Charset.KVCS_UTF8 : target, !metaConfig.LittleEndian);

            KVSummaryInfoEx native = new KVSummaryInfoEx();
            Check(m_KVExtractInterface.fpGetSubFileMetadata(doc.Handle, sIndex,
                metadataID, (metadataID == null) ? 0 : metadataID.Length,
                metaDataName, (metaDataName == null) ? 0 : metaDataName.Length,
                source, target, metaConfig.LittleEndian ? 1 : 0, native), "ExtractGetSubFileMetadata", "fpGetSubFileMetadata");

            ExtractSubFileMetadata metadata = new ExtractSubFileMetadata();
            try
            {
                int size = Marshal.SizeOf(typeof(KVSumInfoElemEx));
                for (int i = 0; i < native.nElem; i++)
                {
                    KVSumInfoElemEx currElem = Marshal.PtrToStructure<KVSumInfoElemEx>(
                        new IntPtr(native.pElem.ToInt64() + i * size));
                    if (currElem.isValid == 0)
                        continue;

                    SummaryInfoElement elem = new SummaryInfoElement();
                    elem.IsValid = true;
                    elem.SumInfoType = currElem.type;
                    elem.ElementName = currElem.pcType;
                    switch (currElem.type)
                    {
                        case 1: // KVOLETYPE_TEXT, ending at a zero character of the target charset
                            {
                                elem.DataByteArray = ReadText(currElem.data, wideText ? 2 : 1);
                                elem.Data = encoding.GetString(elem.DataByteArray);
                                break;
                            }
                        case 2: // KVOLETYPE_NUMBER, held in the data field itself
                            {
                                elem.Data = currElem.data.ToInt64().ToString(CultureInfo.InvariantCulture);
                                elem.DataByteArray = Encoding.ASCII.GetBytes(elem.Data);
                                break;
                            }
                        case 3: // KVOLETYPE_DATETIME, a pointer to a FILETIME
                            {
                                long data = Marshal.ReadInt64(currElem.data);
                                elem.DataByteArray = BitConverter.GetBytes(data);
                                elem.Data = DateTime.FromFileTime(data).ToString("ddd MMM dd HH:mm:ss yyyy",
                                    CultureInfo.CreateSpecificCulture("en-US"));
                                break;
                            }
                        default:
                            break;
                    }
                    metadata.Elements.Add(elem);
                }
            }
            finally
            {
                m_KVExtractInterface.fpFreeSubFileMetadata(doc.Handle, native);
            }

            return metadata;
        }

        /// <summary>
        /// Closes every document still open.
        /// </summary>
        public void Dispose()
        {
            List<Document> documents;
            lock (m_documents)
            {
                documents = new List<Document>(m_documents.Values);
                m_documents.Clear();
            }

            foreach (Document doc in documents)
            {
                CloseDocument(doc);
            }
        }

        #endregion

        #region private methods

        private long AddDocument(IntPtr pDoc, int streamKey, ExtractOpenDocConfig oExtConfig)
        {
            Document doc = new Document();
            doc.Handle = pDoc;
            doc.StreamKey = streamKey;
            doc.ExtractDirectory = (oExtConfig == null) ? null : oExtConfig.ExtractDirectory;

            lock (m_documents)
            {
                long id = m_nextDocumentID++;
                m_documents[id] = doc;
                return id;
            }
        }

        private Document GetDocument(long docContextID)
        {
            lock (m_documents)
            {
                Document doc;
                if (!m_documents.TryGetValue(docContextID, out doc))
                {
                    throw new FilterException("Extract Error: Document id " + docContextID + " is not open.");
                }
                return doc;
            }
        }

        private void CloseDocument(Document doc)
        {
            try
            {
                m_KVExtractInterface.fpCloseDocument(doc.Handle);
            }
            finally
            {
                if (doc.StreamKey != 0)
                    m_streamIO.KVStreamFree(doc.StreamKey);
            }
        }

        /// <summary>
        /// Throws for an engine failure, with the code refined by the filter.
        /// </summary>
        private void Check(ErrorCode eResult, string method, string function)
        {
            if (eResult != ErrorCode.KVERR_Success)
            {
                eResult = (ErrorCode)m_filter.HandleKVErrorCode((int)eResult);
                throw new FilterException(method + " Error: Error Number is " + (int)eResult + ". " +
                    "Error Detail: " + function + " failed. " + eResult, eResult);
            }
        }

        /// <summary>
        /// Reads text up to a zero character of <paramref name="width"/> bytes, aligned.
        /// </summary>
        private static byte[] ReadText(IntPtr text, int width)
        {
            MemoryStream buffer = new MemoryStream(32);
            for (int j = 0; ; j += width)
            {
                bool end = true;
                for (int k = 0; k < width; k++)
                {
                    end &= Marshal.ReadByte(text, j + k) == 0;
                }
                if (end)
                    break;
                for (int k = 0; k < width; k++)
                {
                    buffer.WriteByte(Marshal.ReadByte(text, j + k));
                }
            }
            return buffer.ToArray();
        }

        #endregion

        #region types

        /// <summary>
        /// An open document: its native handle, its stream key (0 for a file) and its default
        /// extract folder.
        /// </summary>
        private class Document
        {
            public IntPtr Handle;
            public int StreamKey;
            public string ExtractDirectory;
        }

        #endregion
    }
}
