/*
 * Builds an encrypted installation request from hashed hardware identifiers, and reads back signed
 * activation data to check it against the current machine and a date range. BuildInstallationId
 * lays out a 160-byte block of 16-byte slots: the format GUID, the software GUID, an optional copy
 * id and MD5 hashes from WMI queries. It then appends a Deflate-compressed text dump of the
 * queried properties and a SHA-512 hash, and encrypts the whole buffer in RSA chunks.
 * LoadActivationData tries the activation files and then the registry keys, passing each blob to
 * DecodeActivationData. That method rebuilds the payload, verifies its trailing SHA-512, and
 * builds an ActivationCheckerX over it to run the UID comparisons before it reads the dates, host
 * names, config and salt. CopyActivationDataToStorages writes a blob to the file paths the loader
 * reads and to one of its registry hives.
 */
using System;
using System.Management;
using System.Runtime.InteropServices;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.IO.Compression;
using Microsoft.Win32;

namespace SWL2
{
    /// <summary>
    /// Это вторая версия. Здесь можно делать привязку ко всем имеющимся UID
    /// </summary>
    internal sealed class ActivationCheckerX
    {
        // Каждый из UIDов - это 16-байт
        static readonly byte[] S_MySoftwareGuid = new Guid(VK_ZALLAZO_Ver8.Program.S_MySoftwareGuidStr).ToByteArray();
        /// <summary>
        /// Both the built installation id and any accepted activation blob start with these 16
        /// bytes; DecodeActivationData rejects a blob whose first 16 bytes differ.
        /// </summary>
        static readonly byte[] S_MyDataFormatGuid = new Guid("54150E7C-1B24-4EFB-971E-D4DE25AB9BB8").ToByteArray();
        /// <summary>
        /// Size of every UID slot; it equals the MD5 output length and the length of
        /// Guid.ToByteArray, so hashes and GUIDs fill a slot exactly.
        /// </summary>
        private const int C_UIdSize = 16;
        /// <summary>
        /// The numeric value of each member is its slot index: CheckTargetUID reads at
        /// m_stringsBytes + 16 * value, so CPU is slot 0, Software slot 7 and SoftwareCopy slot 8.
        /// Reordering members moves the slots, and the dates read at stringsBytes + 16 * 9 sit
        /// right after these nine.
        /// </summary>
        private enum TargetUID_enum 
        { 
            CPU, MB, BIOS, ROM, R1, R2, R3, Software, SoftwareCopy
        }

        /// <summary>
        /// Start of the UID slot table inside DataBuffer, computed once by the constructor.
        /// </summary>
        readonly int m_stringsBytes;
        
        /// <summary>
        /// Works back from the end of the buffer: the last 64 bytes are the SHA-512 hash and the
        /// two bytes before them give a length. Example: in a 1000-byte buffer with bytes 934 and
        /// 935 equal to 0x10 and 0x00, index is 936, the length is 16, and m_stringsBytes = 936 -
        /// (166 + 16 + 2) = 752.
        /// </summary>
        private ActivationCheckerX(byte[] actDataRaw)
        {
            int index = actDataRaw.Length - 64;
            // Little-endian: the low byte sits at index-2 and the high byte at index-1.
            int hostNamesBytes = (actDataRaw[index - 1] << 8) | actDataRaw[index - 2];
            m_stringsBytes = index - (166 + hostNamesBytes + 2);
            DataBuffer = actDataRaw;
        }


        /// <summary>
        /// The hash-verified payload, including its 64-byte trailer; CheckTargetUID reads the UID
        /// slots from it.
        /// </summary>
        private readonly byte[] DataBuffer;

        private bool GetUserUIDs(TargetUID_enum _uidType, byte[] bufForUId)
        {
            return false;
        }

        /// <summary>
        /// Возвращает признак прохождения проверки, false - проверка не прошла, true - прошла, null - пропущена
        /// </summary>
        /// <param name="_uidType"></param>
        /// <param name="getIdResultMsg"></param>
        /// <returns></returns>
        private bool? CheckTargetUID(TargetUID_enum _uidType, out string getIdResultMsg)
        {
            // A null result means the check was skipped, and CheckActivationUIDs does not count it
            // at all.
            getIdResultMsg = null;
            bool? result = new bool?();

            // Counts nonzero bytes among the first 16 bytes of the buffer, stopping early if the
            // buffer is shorter; when they are all zero, the method returns null without querying
            // anything.
            int trggerCnt = 0;
            for (int vi = 0; vi < C_UIdSize && vi < DataBuffer.Length; vi++)
                if (DataBuffer[vi] != 0)
                    trggerCnt++;


            if (trggerCnt != 0)
            {
                // Once the check runs, the default is failure; the result becomes true only after
                // a full slot match below.
                result = false;
                // This starts zero-filled, so a helper that finds no identifying text leaves 16
                // zero bytes to compare.
                byte[] bufForUId = new byte[C_UIdSize];
                switch (_uidType)
                {
                    case TargetUID_enum.BIOS:
                        getIdResultMsg = GetBiosID(bufForUId, 0);
                        break;
                    case TargetUID_enum.CPU:
                        getIdResultMsg = GetProcessorsIDs(bufForUId, 0);
                        break;
                    case TargetUID_enum.MB:
                        getIdResultMsg = GetMainboardID(bufForUId, 0);
                        break;
                    case TargetUID_enum.ROM:
                        getIdResultMsg = GetRomID(bufForUId, 0);
                        break;
                    case TargetUID_enum.Software:
                        // The Software slot is compared with the compiled-in software GUID bytes
                        // rather than with a hardware query.
                        Buffer.BlockCopy(S_MySoftwareGuid, 0, bufForUId, 0, S_MySoftwareGuid.Length);
                        getIdResultMsg = null;
                        break;
                    default:
                        if (false == GetUserUIDs(_uidType, bufForUId))
                            getIdResultMsg = "UID '" + _uidType + "' не задан";
                        break;
                }

                // The slot comparison runs only when no message was produced; otherwise result
                // stays false and the message goes out to the caller.
                if (string.IsNullOrEmpty(getIdResultMsg))
                {
                    // Example: Software has value 7, so with m_stringsBytes 752 the slot occupies
                    // bytes 864 to 879.
                    int bufOffsetAct = m_stringsBytes + bufForUId.Length * (int)_uidType;
                    int compareIsOKCnt = 0;
                    for (int vi = 0; vi < bufForUId.Length; vi++)
                    {
                        if (DataBuffer[bufOffsetAct + vi] == 0)
                            trggerCnt++;
                        if (DataBuffer[bufOffsetAct + vi] == bufForUId[vi])
                            compareIsOKCnt++;
                    }
                    // All 16 bytes must match; a partial match counts as a failure.
                    result = compareIsOKCnt == bufForUId.Length;
                }
            }
            return result;
        }



        /// <summary>
        /// Folds up to eight tri-state results into one verdict. Null results are ignored, and each
        /// false adds a failure and appends its message. Up to two failures are then forgiven by
        /// the MB rules. The method passes only if at least one check ran and no failure remains.
        /// </summary>
        private bool CheckActivationUIDs(out string summaryResult)
        {
            summaryResult = string.Empty;
            string idResultMsg;
            int uIDtestFailCount = 0;
            int uIDtestCount = 0;
            // Its length must stay equal to checkedUIDs.Length, because the loop indexes both
            // arrays with vi.
            bool?[] uIDstates = new bool?[8];
            TargetUID_enum[] checkedUIDs = new TargetUID_enum[] { TargetUID_enum.Software, TargetUID_enum.R1, TargetUID_enum.R2, TargetUID_enum.R3, TargetUID_enum.ROM, TargetUID_enum.BIOS, TargetUID_enum.MB, TargetUID_enum.CPU };
            for (int vi = 0; vi < checkedUIDs.Length; vi++)
            {
                uIDstates[vi] = CheckTargetUID(TargetUID_enum.Software, out idResultMsg);
                if (uIDstates[vi].HasValue)
                {
                    uIDtestCount++;
                    if (false == uIDstates[vi].Value)
                    {
                        uIDtestFailCount++;
                        if (false == string.IsNullOrEmpty(idResultMsg))
                        {
                            summaryResult += idResultMsg;
                            summaryResult += "\r\n";
                        }
                    }
                }
            }

            // Позиции в checkedUIDs: 4 - ROM, 6 - MB, 7 - CPU
            if (uIDtestFailCount != 0
            && uIDstates[6].HasValue
            && uIDstates[6].Value
            && uIDstates[7].HasValue
            && !uIDstates[7].Value)
            {
                uIDtestFailCount--; // Если не прошёл CPU, но прошёл основной MB - то снимаем ошибку 
            }

            // Both forgiveness rules can apply. Example: failures 2 (CPU and ROM) with MB passing
            // go 2 to 1 to 0, which is a pass. The uIDtestFailCount != 0 guard keeps the count
            // from going negative.
            if (uIDtestFailCount != 0
            && uIDstates[6].HasValue
            && uIDstates[6].Value
            && uIDstates[4].HasValue
            && !uIDstates[4].Value)
            {
                uIDtestFailCount--; // Если не ROM, но прошёл основной MB - то снимаем ошибку 
            }

            // If every check returned null, uIDtestCount is 0 and activation fails even though no
            // failure was counted.
            return uIDtestCount != 0 && uIDtestFailCount == 0;
        }

        /// <summary>
        /// БУФЕР outBuffer ДОЛЖЕН ИМЕТЬ РАЗМЕР 16-байт
        /// </summary>
        /// <param name="outBuffer"></param>
        /// <param name="offset"></param>
        private static void CalculateAndCopy16bytesHashCode(string idStr, byte[] outBuffer, int offset)
        {
            // Writes exactly 16 bytes at offset, so the caller must leave offset + 16 within
            // outBuffer.
            MD5 md5 = MD5.Create();
            // The hash is taken over UTF-16 little-endian bytes; changing the encoding would
            // change every stored identifier.
            byte[] idStrHash = md5.ComputeHash(System.Text.Encoding.Unicode.GetBytes(idStr));
            Buffer.BlockCopy(idStrHash, 0, outBuffer, offset, C_UIdSize);
        }


        /// <summary>
        /// Returns a readable dump of every non-null property of each Win32_BaseBoard instance.
        /// Into outBuffer it writes the MD5 of Manufacturer + Product + SerialNumber + Version, or
        /// nothing if all four are empty. Exceptions are caught and their message is appended, so
        /// the caller always gets a string.
        /// </summary>
        private static string GetMainboardID(byte[] outBuffer, int offset)
        {
            string result = "\r\nBaseBoard\r\n";

            ManagementClass managementClass = new ManagementClass("Win32_BaseBoard");
            try
            {
                ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();

                string man = string.Empty;
                string prod = string.Empty;
                string sn = string.Empty;
                string ver = string.Empty;

                // With several instances, later values overwrite earlier ones, so the hash uses
                // the last instance that has each property.
                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    PropertyDataCollection properties = managementObject.Properties;
                    foreach (PropertyData property in properties)
                        if (property.Value != null)
                        {
                            result += property.Name + ": " + property.Value.ToString() + "\r\n";
                            switch (property.Name)
                            {
                                case "Manufacturer":
                                    man = property.Value.ToString();
                                    break;
                                case "Product":
                                    prod = property.Value.ToString();
                                    break;
                                case "SerialNumber":
                                    sn = property.Value.ToString();
                                    break;
                                case "Version":
                                    ver = property.Value.ToString();
                                    break;
                            }
                        }
                }

                // The values are joined without separators, so the hash depends only on the
                // combined text.
                string idStr = man + prod + sn + ver;

                if (idStr.Length != 0)
                    CalculateAndCopy16bytesHashCode(idStr, outBuffer, offset);
            }
            catch (Exception ex)
            {
                result += ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Same dump-and-hash pattern as GetMainboardID, but only the BIOS Manufacturer feeds the
        /// hash.
        /// </summary>
        private static string GetBiosID(byte[] outBuffer, int offset)
        {
            string result = "\r\nBIOS\r\n";

            ManagementClass managementClass = new ManagementClass("Win32_BIOS");
            try
            {
                ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();

                string man = string.Empty;

                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    PropertyDataCollection properties = managementObject.Properties;
                    foreach (PropertyData property in properties)
                        if (property.Value != null)
                        {
                            result += property.Name + ": " + property.Value.ToString() + "\r\n";
                            if (property.Name == "Manufacturer" && property.Value != null)
                                man = property.Value.ToString();
                        }
                }

                if (man.Length != 0)
                    CalculateAndCopy16bytesHashCode(man, outBuffer, offset);
            }
            catch (Exception ex)
            {
                result += ex.Message;
            }

            return result;
        }

        /// <summary>
        /// For each processor, DeviceID + Manufacturer + ProcessorId is appended to id0, so on a
        /// machine with several processors the hash covers all of them in enumeration order.
        /// </summary>
        private static string GetProcessorsIDs(byte[] outBuffer, int offset)
        {
            string result = "\r\nProcessor\r\n";

            ManagementClass managementClass = new ManagementClass("Win32_Processor");
            try
            {
                ManagementObjectCollection managementObjectCollection = managementClass.GetInstances();

                string id0 = string.Empty;

                foreach (ManagementObject managementObject in managementObjectCollection)
                {
                    // These are reset for each instance, so a property missing on one processor
                    // does not reuse the previous processor's value.
                    string man = string.Empty;
                    string sn = string.Empty;
                    string trustedId = string.Empty;

                    PropertyDataCollection properties = managementObject.Properties;
                    foreach (PropertyData property in properties)
                        if (property.Value != null)
                        {
                            result += property.Name + ": " + property.Value.ToString() + "\r\n";

                            switch (property.Name)
                            {
                                case "DeviceID":
                                    trustedId = property.Value.ToString();
                                    break;
                                case "Manufacturer":
                                    man = property.Value.ToString();
                                    break;
                                case "ProcessorId":
                                    sn = property.Value.ToString();
                                    break;
                            }
                        }

                    id0 += trustedId + man + sn;
                }

                if (id0.Length != 0)
                    CalculateAndCopy16bytesHashCode(id0, outBuffer, offset);
            }
            catch (Exception ex)
            {
                result += ex.Message;
            }

            return result;
        }

        /// <summary>
        /// Lists logical disks, disk drives and disk partitions into the returned dump only; it
        /// never writes outBuffer, so the caller's slot keeps whatever it held before.
        /// </summary>
        private static string GetRomID(byte[] outBuffer, int offset)
        {
            string result = "\r\nRomID\r\n";

            string exeFileName = System.Reflection.Assembly.GetExecutingAssembly().Location;
            string deviceName = Path.GetPathRoot(exeFileName);
            DriveInfo driveInfo = new DriveInfo(deviceName);

            ManagementClass managementClassLogicalDisk = new ManagementClass(@"Win32_LogicalDisk");
            ManagementClass managementClassDiskDrive = new ManagementClass(@"Win32_DiskDrive");
            ManagementClass managementClassDiskPartition = new ManagementClass(@"Win32_DiskPartition");
            try
            {
                ManagementObjectCollection managementObjectCollectionLogicalDisk = managementClassLogicalDisk.GetInstances();
                ManagementObjectCollection managementObjectCollectionDiskDrive = managementClassDiskDrive.GetInstances();
                ManagementObjectCollection managementObjectCollectionDiskPartition = managementClassDiskPartition.GetInstances();

                result += "\r\nListLogicalDisk\r\n";
                foreach (ManagementObject managementObject in managementObjectCollectionLogicalDisk)
                {
                    PropertyDataCollection properties = managementObject.Properties;
                    foreach (PropertyData property in properties)
                        if (property.Value != null)
                        {
                            result += property.Name + ": " + property.Value.ToString() + "\r\n";
                        }
                }

                result += "\r\nListDiskDrive\r\n";
                foreach (ManagementObject managementObject in managementObjectCollectionDiskDrive)
                {
                    PropertyDataCollection properties = managementObject.Properties;
                    foreach (PropertyData property in properties)
                        if (property.Value != null)
                        {
                            result += property.Name + ": " + property.Value.ToString() + "\r\n";
                        }
                }

                result += "\r\nListDiskPartition\r\n";
                foreach (ManagementObject managementObject in managementObjectCollectionDiskPartition)
                {
                    PropertyDataCollection properties = managementObject.Properties;
                    foreach (PropertyData property in properties)
                        if (property.Value != null)
                        {
                            result += property.Name + ": " + property.Value.ToString() + "\r\n";
                        }
                }

            }
            catch (Exception ex)
            {
                result += ex.Message;
            }

            return result;
        }

        /// <summary>
        /// В outBuffer первые 32 байта гарантированно предназначены для служебных нужд
        /// </summary>
        /// <returns></returns>
        public static byte[] BuildInstallationId()
        {
            // These stay null in this method, so the slots at 112, 128 and 144 remain zero.
            byte[] UserID = null;
            byte[] reservedForUserID = null;
            byte[] reservedForUserID2 = null;

            List<byte> resultBuffer = new List<byte>();

            // Гарантируем, что BuildInstallationId всегда формирует данные были не меньше C_UIdSize * 10

            byte[] outBuffer = new byte[C_UIdSize * 10];

            int offset = 0;
            Buffer.BlockCopy(S_MyDataFormatGuid, 0, outBuffer, offset, S_MyDataFormatGuid.Length);
            offset += 16;
            Buffer.BlockCopy(S_MySoftwareGuid, 0, outBuffer, offset, S_MySoftwareGuid.Length);
            offset += 16;

            byte[] myInsId = null;
            try
            {
                string path0 = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                string path = Path.Combine(path0, "ThisCopyID");
                if (File.Exists(path))
                {
                    myInsId = File.ReadAllBytes(path);
                }
            }
            catch
            {
                myInsId = null;
            }
            if (myInsId != null)
            {
                // The file contents land in the slot at offset 32; a missing or unreadable file
                // leaves that slot zero.
                Buffer.BlockCopy(myInsId, 0, outBuffer, offset, myInsId.Length);
            }

            // The offset advances whether or not the file was read, which keeps every later slot
            // at a fixed position.
            offset += 16;

            // The returned dumps are not part of the hashed slots; they feed the compressed text
            // appended below.
            string stub0_idStr = ActivationCheckerX.GetMainboardID(outBuffer, offset);
            offset += 16;
            string stub1_idStr = ActivationCheckerX.GetBiosID(outBuffer, offset);
            offset += 16;
            string stub3_idStr = ActivationCheckerX.GetProcessorsIDs(outBuffer, offset);
            offset += 16;
            string stub4_idStr = ActivationCheckerX.GetRomID(outBuffer, offset);
            offset += 16;

            if (UserID != null) Buffer.BlockCopy(UserID, 0, outBuffer, offset, UserID.Length);
            offset += 16;
            if (reservedForUserID != null) Buffer.BlockCopy(reservedForUserID, 0, outBuffer, offset, reservedForUserID.Length);
            offset += 16;
            if (reservedForUserID2 != null) Buffer.BlockCopy(reservedForUserID2, 0, outBuffer, offset, reservedForUserID2.Length);
            offset += 16;

            resultBuffer.AddRange(outBuffer);

            MemoryStream compressedDataStream = new MemoryStream();
            DeflateStream compressStream = new DeflateStream(compressedDataStream, CompressionMode.Compress, false);

            string romInfo = Environment.OSVersion.VersionString;
            romInfo += "\r\n";

            if (!string.IsNullOrEmpty(stub0_idStr))
                romInfo += stub0_idStr;
            if (!string.IsNullOrEmpty(stub1_idStr))
                romInfo += stub1_idStr;
            if (!string.IsNullOrEmpty(stub3_idStr))
                romInfo += stub3_idStr;
            if (!string.IsNullOrEmpty(stub4_idStr))
                romInfo += stub4_idStr;

            // Example: the 32000-character cap bounds the text at 64000 UTF-16 bytes before
            // compression.
            if (romInfo.Length >= 32000) // Ограничиваем для порядку - если размер будет более двух байт - хуже его будет закодировать
                romInfo = romInfo.Substring(0, 32000);

            byte[] sub4 = System.Text.Encoding.Unicode.GetBytes(romInfo);
            compressStream.Write(sub4, 0, sub4.Length);
            // Closing flushes the final Deflate block; reading the buffer before this would give
            // incomplete data.
            compressStream.Close();
            // GetBuffer returns the whole internal array, which can be longer than the bytes
            // written, so the appended data and the stored length cover that whole array. Reading
            // it after the stream is closed is still allowed.
            byte[] uncompressedDataStreamArray = compressedDataStream.GetBuffer();

            resultBuffer.AddRange(uncompressedDataStreamArray);

            // The length is stored little-endian in 16 bits, so a value above 65535 keeps only its
            // low 16 bits; for example, 70000 would be stored as 4464.
            resultBuffer.Add((byte)(uncompressedDataStreamArray.Length & 0xFF));
            resultBuffer.Add((byte)(uncompressedDataStreamArray.Length >> 8));

            SHA512 hashSha512 = SHA512.Create();
            // This 64-byte SHA-512 covers the block, the compressed dump and its length. It is the
            // same kind of trailer DecodeActivationData verifies.
            byte[] hash = hashSha512.ComputeHash(resultBuffer.ToArray());

            resultBuffer.AddRange(hash);

            // The XML supplies only a modulus and an exponent; RSAPKCS1KeyExchangeFormatter below
            // requires this algorithm to be RSA.
            AsymmetricAlgorithm privateKey = AsymmetricAlgorithm.Create();
            privateKey.FromXmlString("<RSAKeyValue><Modulus>z3rav4/SnJZg+mx7MDovTxqbQ/f1fFMWKOi2VJY5GOoWv8kXIwZFtPp0kjCfp2aTguGwSNwAPep3drzas7g2vpVfYDWS1EkLL4wQiXpTbOM2uGsBsG3spZ0HgF1r4LqECFDxMvvnbm3qGwbRMCS7CaP1CaZr1YpOxcrM2f61k+E=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>");

            // обмен ключами RSA
            RSAPKCS1KeyExchangeFormatter fmt = new RSAPKCS1KeyExchangeFormatter(privateKey);
            // Inserting the high byte first and then the low byte at index 0 leaves them in
            // little-endian order; for example, a count of 300 becomes 0x2C, 0x01.
            int length = resultBuffer.Count;
            resultBuffer.Insert(0, (byte)(length >> 8));
            resultBuffer.Insert(0, (byte)(length & 0xFF));

            // Each chunk is half the modulus length in bytes, which leaves room for the PKCS#1
            // v1.5 padding overhead; packSz is four chunks.
            int maxLen = privateKey.KeySize / 8 / 2;
            int packSz = maxLen * 4;
            // The remainder is padded with random bytes up to a multiple of packSz, and therefore
            // of maxLen, so CopyTo below never reads past the end. Example: with maxLen 64, packSz
            // is 256 and 1000 bytes get 24 bytes of padding, for 1024.
            int nPacks = resultBuffer.Count % packSz;
            if (nPacks != 0)
            {
                nPacks = packSz - nPacks;
                RandomNumberGenerator rng = RandomNumberGenerator.Create();
                byte[] garbageData = new byte[nPacks];
                rng.GetBytes(garbageData);
                resultBuffer.AddRange(garbageData);
            }

            List<byte> encryptedBytes = new List<byte>();

            byte[] keyData = new byte[maxLen];
            int dataIndex = 0;
            while (dataIndex < resultBuffer.Count)
            {
                resultBuffer.CopyTo(dataIndex, keyData, 0, maxLen);
                // Each chunk encrypts to a block of modulus length; PKCS#1 v1.5 padding is random,
                // so the output differs from call to call even for the same input.
                byte[] encryptedData = fmt.CreateKeyExchange(keyData);
                encryptedBytes.AddRange(encryptedData);
                dataIndex += maxLen;
            }

            return encryptedBytes.ToArray();
        }

        /// <summary>
        /// Fills a 48-byte buffer with the software GUID, the mainboard hash and the CPU hash, then
        /// returns the MD5 of that buffer as 32 uppercase hex characters without dashes.
        /// Identifiers that are not found leave their slots zero, and the same hardware always
        /// gives the same string.
        /// </summary>
        public static string GetMyShortInstallationId()
        {
            byte[] outBuffer = new byte[C_UIdSize * 3];
            int offset = 0;
            Buffer.BlockCopy(S_MySoftwareGuid, 0, outBuffer, offset, S_MySoftwareGuid.Length);
            offset += C_UIdSize;

            ActivationCheckerX.GetMainboardID(outBuffer, offset);
            offset += C_UIdSize;
            ActivationCheckerX.GetProcessorsIDs(outBuffer, offset);

            MD5 md5 = MD5.Create();
            byte[] hash = md5.ComputeHash(outBuffer);
            string res = BitConverter.ToString(hash);
            return res.ToUpper().Replace("-", string.Empty);
        }

        
        /// <summary>
        /// Returns two candidate activation file paths in search order: a folder named by the
        /// software GUID under CommonApplicationData, then the executable's folder. Callers skip
        /// null entries.
        /// </summary>
        static string[] GetActivationFileNames(bool runAsService)
        {
            string[] activationFileNames = new string[] 
                                        {
                                            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), VK_ZALLAZO_Ver8.Program.S_MySoftwareGuidStr, "ActivationData.vk2"),
                                            System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "ActivationData.vk2"),
                                        }; 

            // In service mode the first path is dropped. Otherwise the second is dropped when the
            // first path's folder equals either Program Files folder, compared without case.
            if (runAsService)
            {
                activationFileNames[0] = null;
            }
            else
            {
                string folder0 = Path.GetDirectoryName(activationFileNames[0]);

                string folder1 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
                string folder2 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);

                if (String.Compare(folder0, folder1, true) == 0 || String.Compare(folder0, folder2, true) == 0)
                {
                    activationFileNames[1] = null;
                }
            }

            return activationFileNames;
        }

        /// <summary>
        /// Order is the search order used by LoadActivationData; service mode drops CurrentUser,
        /// leaving only LocalMachine.
        /// </summary>
        static RegistryKey[] GetActivationRegistryKeys(bool runAsService)
        {
            RegistryKey[] activationRegestries = new RegistryKey[] 
                                        {
                                            Microsoft.Win32.Registry.CurrentUser,
                                            Microsoft.Win32.Registry.LocalMachine,
                                        }; 

            if (runAsService)
            {
                activationRegestries[0] = null; 
            }

            return activationRegestries;
        }

        /// <summary>
        /// Проверяем всё и выдаём информацию 
        /// </summary>
        /// <param name="runAsService"></param>
        /// <returns></returns>
        public static CommonLicenseInfo LoadActivationData(bool runAsService, out string checkTargetError)
        {
            checkTargetError = null;
            bool accessDetected = false;
            byte[] activationData2 = null;
            CommonLicenseInfo result = null;

            string[] activationFileNames = GetActivationFileNames(runAsService);

            // Any exception while reading or decoding a file is swallowed, so the loop just moves
            // on to the next candidate.
            for (int installationSourceAttempt = 0; result == null && installationSourceAttempt < activationFileNames.Length; installationSourceAttempt++)
            {
                try
                {
                    if (activationFileNames[installationSourceAttempt] != null)
                    {
                        if (File.Exists(activationFileNames[installationSourceAttempt]))
                        {
                            activationData2 = File.ReadAllBytes(activationFileNames[installationSourceAttempt]);
                            CommonLicenseInfo _result = DecodeActivationData(activationData2, out checkTargetError);
                            if (_result != null) result = _result;
                        }
                    }
                }
                catch { }
            }

            if (result == null) // Если ничего не нашли в файлах то ищем в реестре
            {
                RegistryKey[] activationRegestries = GetActivationRegistryKeys(runAsService);

                for (int installationSourceAttempt = 0; installationSourceAttempt < activationRegestries.Length && !accessDetected; installationSourceAttempt++)
                {
                    if (activationRegestries[installationSourceAttempt] != null)
                    {
                        try
                        {
                            // If a key is missing, OpenSubKey returns null and the next call
                            // throws; the catch below then moves on to the next hive.
                            RegistryKey workRegistryV0 = activationRegestries[installationSourceAttempt].OpenSubKey("SOFTWARE");
                            RegistryKey subRegistry2 = workRegistryV0.OpenSubKey(VK_ZALLAZO_Ver8.Program.S_MySoftwareGuidStr);

                            // A value that is missing or not binary gives null here, and
                            // DecodeActivationData then throws on it; that is also caught.
                            activationData2 = subRegistry2.GetValue("ActivationDataVK2") as byte[];

                            subRegistry2.Close();
                            workRegistryV0.Close();

                            CommonLicenseInfo _result = DecodeActivationData(activationData2, out checkTargetError);
                            if (_result != null) result = _result;
                        }
                        catch { }
                    }
                }
            }

            // The generic not-found text is set only if no decode attempt produced its own
            // message.
            if (result == null && checkTargetError == null)
                checkTargetError = "Лицензия не найдена";

            return result;
        }

        /// <summary>
        /// Writes the blob to every non-null file path, creating folders as needed, then to the
        /// registry if copyToRegistry is set. Each failure appends its exception message and a line
        /// break, so an empty string means every attempted write succeeded.
        /// </summary>
        public static string CopyActivationDataToStorages(bool runAsService, byte[] actData, bool copyToFiles, bool copyToRegistry)
        {
            string result = string.Empty;

            string[] activationFileNames = GetActivationFileNames(runAsService);

            for (int id = 0; id < activationFileNames.Length; id++)
            {
                try
                {
                    if (activationFileNames[id] != null)
                    {
                        string lpath = Path.GetDirectoryName(activationFileNames[id]);
                        if (!Directory.Exists(lpath))
                            Directory.CreateDirectory(lpath);

                        File.WriteAllBytes(activationFileNames[id], actData);
                    }
                }
                catch (Exception ex)
                {
                    result += ex.Message;
                    result += "\r\n";
                }
            }

            if (copyToRegistry)
            {
                // Service mode writes to LocalMachine and otherwise to CurrentUser; both are hives
                // LoadActivationData searches.
                RegistryKey workRegistry0 = runAsService ? Microsoft.Win32.Registry.LocalMachine : Microsoft.Win32.Registry.CurrentUser;
                try
                {
                    RegistryKey workRegistryV0 = workRegistry0.OpenSubKey("SOFTWARE", true);

                    string[] currDevices = workRegistryV0.GetSubKeyNames();
                    string appName = VK_ZALLAZO_Ver8.Program.S_MySoftwareGuidStr;
                    // The subkey is created if absent and then reopened writable, since SetValue
                    // needs a writable handle.
                    if (Array.IndexOf(currDevices, appName) < 0)
                        workRegistryV0.CreateSubKey(appName);

                    RegistryKey subRegistry2 = workRegistryV0.OpenSubKey(VK_ZALLAZO_Ver8.Program.S_MySoftwareGuidStr, true);

                    subRegistry2.SetValue("ActivationDataVK2", actData, RegistryValueKind.Binary);

                    subRegistry2.Close();
                    workRegistryV0.Close();
                }
                catch (Exception ex)
                {
                    result += ex.Message;
                    result += "\r\n";
                }
            }

            return result;
        }

        /// <summary>
        /// Input layout: 16-byte format GUID, a two-byte little-endian length lif, then lif plain
        /// bytes, then 257-byte records. Each record holds an index byte and 256 filler bytes, and
        /// the real byte sits at 1 + index inside it. The rebuilt payload is the plain bytes plus
        /// one byte per record, and its last 64 bytes must be the SHA-512 of the rest.
        /// </summary>
        private static CommonLicenseInfo DecodeActivationData(byte[] activationData2, out string checkTargetError)
        {
            checkTargetError = null;
            // A blob of 16 bytes or fewer fails here, before any indexing.
            bool isVer2FormatOk = activationData2.Length > S_MyDataFormatGuid.Length;
            bool checkResultOK = false;
            List<byte> resultData2 = null;

            for (int vi = 0; vi < S_MyDataFormatGuid.Length && vi < C_UIdSize; vi++)
                isVer2FormatOk = isVer2FormatOk && activationData2[vi] == S_MyDataFormatGuid[vi];

            if (isVer2FormatOk)
            {
                try
                {
                    int offset = S_MyDataFormatGuid.Length;
                    int lif = activationData2[offset] | (((int)activationData2[offset + 1]) << 8);
                    offset += 2;
                    // The bytes left after the plain part must be positive, or the blob is treated
                    // as unverified.
                    int lenth52lic = activationData2.Length - offset - lif;
                    if (lenth52lic > 0)
                    {
                        resultData2 = new List<byte>(lif + lenth52lic);
                        for (int vi = 0; vi < lif; vi++)
                        {
                            resultData2.Add(activationData2[offset + vi]);
                        }
                        offset += lif;

                        for (int vi = 0; vi < lenth52lic; vi += 257)
                        {
                            // Example: a record at position p with index byte 5 contributes the
                            // byte at p + 6. A truncated last record indexes past the array, and
                            // the exception is caught as a failure.
                            int _offset = offset + vi + 1 + activationData2[offset + vi];
                            resultData2.Add(activationData2[_offset]);
                        }

                        byte[] sourceData = resultData2.ToArray();
                        // A payload shorter than 64 bytes gives a negative length, so ComputeHash
                        // throws and the catch marks it failed.
                        int dataLength = sourceData.Length - 64;
                        SHA512 hashSha512 = SHA512.Create();
                        byte[] hash = hashSha512.ComputeHash(sourceData, 0, dataLength);

                        checkResultOK = hash.Length == 64;
                        for (int vi = 0; vi < hash.Length && checkResultOK != false; vi++)
                        {
                            // The loop stops at the first byte that differs from the stored hash.
                            checkResultOK = hash[vi] == sourceData[dataLength + vi];
                        }
                    }
                }
                catch
                {
                    checkResultOK = false;
                }
            }

            CommonLicenseInfo result = null;
            // resultData2 is non-null here, because checkResultOK can only become true after it
            // was filled.
            if (isVer2FormatOk && checkResultOK != false)
            {
                byte[] resultData = resultData2.ToArray();
                int signedLength = resultData.Length - 64;
                // Same trailer layout the constructor reads: two length bytes right before the
                // hash. The constant 166 covers the nine 16-byte slots (144), two 8-byte dates
                // (16), the 4-byte config and two more bytes.
                int saltLength = (resultData[signedLength - 1] << 8) | resultData[signedLength - 2];
                int stringsBytes = signedLength - (166 + saltLength + 2);
                byte[] saltBytes = null;
                if (saltLength > 0)
                {
                    saltBytes = new byte[saltLength];
                    // Example: the salt starts at stringsBytes + 166, which is 144 + 22, and ends
                    // right before the two length bytes.
                    Buffer.BlockCopy(resultData, stringsBytes + C_UIdSize * 9 + 20 + 2, saltBytes, 0, saltLength);
                }

                // Today has no time part, so the window below is compared by whole days.
                DateTime checkDataTime = DateTime.Today;

                GALDELIX.Convert8BytesBlock cv = default(GALDELIX.Convert8BytesBlock);

                // The dates are little-endian 64-bit tick counts; a value out of DateTime's range
                // throws here, and the exception reaches the catch in LoadActivationData.
                cv.LoadBytes_8(resultData, stringsBytes + C_UIdSize * 9, GALDELIX.BytesOrder.LE8_12345678);
                DateTime locDate1 = new DateTime(cv.SignedQWord0);
                cv.LoadBytes_8(resultData, stringsBytes + C_UIdSize * 9 + sizeof(long), GALDELIX.BytesOrder.LE8_12345678);
                DateTime locDate2 = new DateTime(cv.SignedQWord0);
                // Host names use a fixed position: a two-byte little-endian byte count at 254 and
                // UTF-16 text from 256.
                int computerNamesLength = resultData[254] | (((int)resultData[255]) << 8);
                string hostNames = computerNamesLength == 0 ? null : System.Text.Encoding.Unicode.GetString(resultData, 256, computerNamesLength);

                // The config is a 4-byte little-endian value right after the two dates.
                cv.LoadBytes_4(resultData, stringsBytes + C_UIdSize * 9 + C_UIdSize, GALDELIX.BytesOrder.LE4_1234);
                uint config = cv.DWord0;
                
                ActivationCheckerX activationChecker = new ActivationCheckerX(resultData);
                string resultMsg;
                bool actCheckOk = activationChecker.CheckActivationUIDs(out resultMsg);
                if (actCheckOk)
                {
                    // If date 1 is before date 2, the window runs from date 1 up to but not
                    // including date 2. Otherwise MaxValue and MinValue act as open ends: date 1
                    // with MinValue means from date 1 on, and MaxValue with date 2 means before
                    // date 2. Any other pair leaves the UID result unchanged.
                    if (locDate1 < locDate2)
                    {
                        actCheckOk = locDate1 <= checkDataTime && checkDataTime < locDate2;
                    }
                    else
                    {
                        if (locDate1 != DateTime.MaxValue && locDate2 == DateTime.MinValue)
                            actCheckOk = locDate1 <= checkDataTime;
                        if (locDate1 == DateTime.MaxValue && locDate2 != DateTime.MinValue)
                            actCheckOk = checkDataTime < locDate2;
                    }
                }

                if (actCheckOk)
                {
                    resultMsg = "Запуск программы разрешен";
                }
                else
                {
                    if (string.IsNullOrEmpty(resultMsg))
                        resultMsg = "Запуск программы запрещён. " + resultMsg;
                    else resultMsg = resultMsg.Insert(0, "Запуск программы запрещён. ");
                }

                // The first byte is the byte length of a UTF-16 string at offset 2 and the second
                // that of one at offset 128, so each string holds at most 255 bytes; a zero length
                // gives null.
                result = new CommonLicenseInfo(resultData[0] != 0 ? System.Text.Encoding.Unicode.GetString(resultData, 2, resultData[0]) : null,
                    actCheckOk, resultMsg,
                    null, config, resultData[1] != 0 ? System.Text.Encoding.Unicode.GetString(resultData, 128, resultData[1]) : null,
                    locDate1, locDate2, hostNames, saltBytes);
            }
            else
            {
                // Reached both for a format GUID mismatch and for a failed hash check.
                checkTargetError = "Формат файла не опознан";
            }

            return result;
        }
    }
}
