/*
 * Converts objects to and from BinaryFormatter bytes, either raw or wrapped in Base64 text. Every
 * failure is swallowed: serializing gives an empty string or null bytes, and deserializing gives
 * null. A caller cannot tell an error apart from an empty result.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace GALDELIX
{
    class ObjectSerializator
    {
        /// <summary>
        /// Same result as the returning overload below, delivered through an out parameter. The
        /// object graph must be serializable by BinaryFormatter, or the result is an empty string.
        /// </summary>
        public static void SerializeToString(object obj, out string serializedObject)
        {
            BinaryFormatter bf = new BinaryFormatter(); MemoryStream ms = new MemoryStream();
            try
            {
                bf.Serialize(ms, obj);
                ms.Flush();
                // ToArray copies the whole stream regardless of position, and
                // Base64FormattingOptions.None yields a single line with no breaks.
                serializedObject = Convert.ToBase64String(ms.ToArray(), Base64FormattingOptions.None);
            }
            catch(Exception)
            {
                serializedObject = string.Empty;
            }
            finally
            {
                ms.Close();
            }
        }

        public static string SerializeToString(object obj)
        {
            string serializedString = string.Empty;

            BinaryFormatter bf = new BinaryFormatter(); MemoryStream ms = new MemoryStream();
            try
            {
                bf.Serialize(ms, obj);
                ms.Flush();
                serializedString = Convert.ToBase64String(ms.ToArray(), Base64FormattingOptions.None);
            }
            catch (Exception)
            {
                serializedString = string.Empty;
            }
            finally
            {
                ms.Close();
            }

            return serializedString;
        }

        public static object DeserializeFromString(string s)
        {
            object obj = null;

            // A null or empty string returns null without attempting to decode.
            if (!string.IsNullOrEmpty(s))
            {
                try
                {
                    // Text that is not valid Base64 throws here and is caught, so it yields null.
                    byte[] data = Convert.FromBase64String(s);
                    MemoryStream ms = new MemoryStream(data);
                    BinaryFormatter bf = new BinaryFormatter();

                    obj = bf.Deserialize(ms);
                    ms.Close();
                }
                catch (Exception)
                {
                    obj = null;
                }
            }

            return obj;
        }

        public static byte[] SerializeToBytes(object obj)
        {
            // Stays null if serialization throws, because the empty catch leaves it unassigned.
            byte[] buffToSave = null;

            BinaryFormatter bf = new BinaryFormatter(); MemoryStream ms = new MemoryStream();
            try
            {
                bf.Serialize(ms, obj);
                ms.Flush();
                buffToSave = ms.ToArray();
            }
            catch
            {
            }
            finally
            {
                ms.Close();
            }

            return buffToSave;
        }

        public static object DeserializeFromBytes(byte[] serializedData)
        {
            object obj = null;

            // A null array returns null. Data that fails to deserialize, such as a truncated
            // buffer, also returns null.
            if (serializedData != null)
            {
                try
                {
                    MemoryStream ms = new MemoryStream(serializedData);
                    BinaryFormatter bf = new BinaryFormatter();

                    obj = bf.Deserialize(ms);
                    ms.Close();
                }
                catch (Exception)
                {
                    obj = null;
                }
            }

            return obj;
        }
    }
}
