/*
 * Writes a binary container file: a 16-byte GUID, a header of name/value string pairs with its
 * size stored in front, then typed data blocks, and finally a SHA-512 hash of everything before
 * it. Calls must follow this order: CreateContainer, any number of AddToHeader, CloseHeader, the
 * AddData/AddDataList blocks, then CloseContainer. Every writer method shares m_ws and its current
 * position. Each size field is written as a placeholder, and once the content after it is known
 * the writer seeks back and overwrites it, then seeks to the end to keep appending.
 */
using System;
using System.IO;
using System.Security.Cryptography;

using GALDELIX.DataIO;

namespace GALDELIX
{
    class FileContainer
    {
        protected SHA512Managed m_hasher;
        protected BinaryWriter m_ws;
        protected long m_BeginHeaderPos, m_BeginDataPos;
        protected bool m_IsHeader;

        /// <summary>
        /// Sixteen bytes from Guid.ToByteArray; CreateContainer writes them first in every file, so
        /// the file kind is fixed by the constructor argument.
        /// </summary>
        protected readonly byte[] m_ContainerGUID;
        /// <summary>
        /// Scratch buffer offered to ExportAsRAW: AddData writes the array that call hands back, or
        /// else the first rawLength bytes of this buffer.
        /// </summary>
        protected byte[] m_IOBuffer = new byte[512];

        protected FileContainer(string myGuid)
        {
            m_ContainerGUID = Guid.Parse(myGuid).ToByteArray();
            m_hasher = new SHA512Managed();
        }

        public void Dispose()
        {
            if (m_hasher != null)
            {
                m_hasher.Dispose(); m_hasher = null;
            }
        }

        public string CreateContainer(string fileName)
        {
            string errString = null;
            try
            {
                FileStream fs = File.Open(fileName, FileMode.Create, FileAccess.ReadWrite);
                m_ws = new BinaryWriter(fs, System.Text.Encoding.Unicode);
                m_ws.Write(m_ContainerGUID);

                // Right after the GUID this is offset 16. The value written here only reserves
                // space and CloseHeader overwrites it with the header size.
                m_BeginHeaderPos = m_ws.Seek(0, SeekOrigin.Current);
                m_ws.Write(m_BeginHeaderPos);
                m_IsHeader = true;
            }
            catch (Exception ex)
            {
                errString = ex.Message;
            }
            return errString;
        }

        public void AddToHeader(string name, string value)
        {
            // A ushort character count comes first, then BinaryWriter's own length-prefixed UTF-16
            // string. A null or empty name writes only the 0 and no string, and the same holds for
            // the value.
            m_ws.Write((ushort)(string.IsNullOrEmpty(name) ? 0 : name.Length));
            if (!string.IsNullOrEmpty(name)) m_ws.Write(name);

            m_ws.Write((ushort)(string.IsNullOrEmpty(value) ? 0 : value.Length));
            if (!string.IsNullOrEmpty(value)) m_ws.Write(value);           
        }

        public void CloseHeader()
        {
            m_BeginDataPos = m_ws.Seek(0, SeekOrigin.Current);

            // Measured from the reserved slot, so the size includes that slot. Example: header
            // starts at 16 and data would start at 60, so 44 is written at offset 16.
            int sizeheaderInt = (int)(m_BeginDataPos - m_BeginHeaderPos);

            m_ws.Seek(-sizeheaderInt, SeekOrigin.Current);
            m_ws.Write(sizeheaderInt);
            // Returns to the end so the data blocks follow the header and do not overwrite it.
            m_ws.Seek(0, SeekOrigin.End);
            m_IsHeader = false;
        }

        public void CloseContainer()
        {
            m_ws.Flush();
            // ComputeHash reads from offset 0 to the end, so the hash covers the GUID, header and
            // all blocks. The stream is then left at the end, so the 64 hash bytes are appended
            // after the content they cover.
            m_ws.Seek(0, SeekOrigin.Begin);

            byte[] hashValue;
            hashValue = m_hasher.ComputeHash(m_ws.BaseStream);

            m_ws.Write(hashValue);
            // Also closes the underlying FileStream; the container cannot be written after this.
            m_ws.Close();
        }
    }


    class FileContainer_ValuesMap : FileContainer
    {
        public FileContainer_ValuesMap()
            : base("05245DE1-D0D9-472C-BE42-94181D9FCF58")
        {
        }

        // block description ХХ - is int (32 bit)
        // [type_of_block:ХХ][size_with_own_size_size:ХХ][namedbytes:nnn][namedbytes:mmm][body:bbb][namedbytes:xxx]

        // [2:ХХ][size_with_own_size_size:ХХ][nside_block[nside_block...[1:ХХ][*]]][name:nnn][body:bbb]
        // [1:ХХ][size_with_own_size_size:ХХ][name:nnn][unit:uuu][semantic:sss][body:bbb]

        public void AddData(ASlaveVariable sVar)
        {
            // Block kind 1 is a single variable. The same int is written again just below as a
            // placeholder for the block size.
            int typeOfDataCode = 1;
            m_ws.Write(typeOfDataCode);

            long posOfHashCode = m_ws.Seek(0, SeekOrigin.Current);
            m_ws.Write(typeOfDataCode);

            // The name's Length is read without a null check, so every variable needs a non-null
            // name.
            m_ws.Write((ushort)sVar.Name.Length);
            m_ws.Write(sVar.Name);

            m_ws.Write((ushort)(string.IsNullOrEmpty(sVar.MeasUnitStr) ? 0 : sVar.MeasUnitStr.Length));
            if (!string.IsNullOrEmpty(sVar.MeasUnitStr)) m_ws.Write(sVar.MeasUnitStr);

            // An unloaded variable ends its block after the unit, with no formatted value and no
            // raw bytes.
            if (sVar.IsLoaded)
            {
                string svarFormattedValue = sVar.GetFormattedValue();
                m_ws.Write((ushort)(string.IsNullOrEmpty(svarFormattedValue) ? 0 : svarFormattedValue.Length));
                if (!string.IsNullOrEmpty(svarFormattedValue)) m_ws.Write(svarFormattedValue);

                byte[] buff;
                int rawLength;
                rawLength = sVar.ExportAsRAW(m_IOBuffer, 0, out buff);
                if (buff != null)
                    m_ws.Write(buff);
                else if (rawLength != 0)
                    m_ws.Write(m_IOBuffer, 0, rawLength);
            }

            // The size counts from the placeholder, so it includes the size field itself. Example:
            // placeholder at 100 and block end at 140 gives 40, which is written at offset 100
            // before seeking back to the end.
            long posHash = m_ws.Seek(0, SeekOrigin.Current);
            int sizeblockInt = (int)(posHash - posOfHashCode);

            m_ws.Seek(-sizeblockInt, SeekOrigin.Current);
            m_ws.Write(sizeblockInt);
            m_ws.Seek(0, SeekOrigin.End);
        }

        /// <summary>
        /// Block kind 2 wraps a list. Each AddData call leaves the position at the end, so the
        /// outer size, patched last, covers the list name and every nested kind-1 block. The list
        /// name must be non-null.
        /// </summary>
        public void AddDataList(string dataListName, System.Collections.Generic.IList<ASlaveVariable> sVars)
        {
            int typeOfDataListCode = 2;
            m_ws.Write(typeOfDataListCode);

            long posOfHashCode = m_ws.Seek(0, SeekOrigin.Current);
            m_ws.Write(typeOfDataListCode);

            m_ws.Write((ushort)dataListName.Length);
            m_ws.Write(dataListName);

            int i;
            for (i = 0; i < sVars.Count; i++)
            {
                AddData(sVars[i]);
            }

            long posHash = m_ws.Seek(0, SeekOrigin.Current);
            int sizeblockInt = (int)(posHash - posOfHashCode);

            m_ws.Seek(-sizeblockInt, SeekOrigin.Current);
            m_ws.Write(sizeblockInt);
            m_ws.Seek(0, SeekOrigin.End);
        }

    }
}
