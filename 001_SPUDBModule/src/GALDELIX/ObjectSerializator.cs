/*
 * Turns an object graph into a Base64 string with BinaryFormatter and back, so it can be kept as
 * text. Both SerializeToString overloads do the same work, one returning the text and one through
 * an out parameter, and give String.Empty when serialization throws. DeserializeFromString gives
 * null for null, empty or unreadable input.
 */
using System;
using System.Windows.Forms;

using GALDELIX.DataIO;


namespace GALDELIX
{
    public class ObjectSerializator
    {
        public static void SerializeToString(object obj, out string serializedObject)
        {
            // The object and every object it reaches must be marked [Serializable], or Serialize
            // throws and the result becomes String.Empty.
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            try
            {
                bf.Serialize(ms, obj);
                ms.Flush();
                // ToArray copies the whole stream whatever its Position, so no rewind is needed
                // after Serialize.
                serializedObject = System.Convert.ToBase64String(ms.ToArray());
            }
            catch (System.Exception)
            {
                serializedObject = String.Empty;
            }
            finally
            {
                ms.Close();
            }
        }

        public static string SerializeToString(object obj)
        {
            string result = String.Empty;
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
            System.IO.MemoryStream ms = new System.IO.MemoryStream();
            try
            {
                bf.Serialize(ms, obj);
                ms.Flush();
                result = System.Convert.ToBase64String(ms.ToArray());
            }
            catch (System.Exception)
            {
                result = String.Empty;
            }
            finally
            {
                ms.Close();
            }
            return result;
        }

        public static object DeserializeFromString(string s)
        {
            object result = null;
            // An empty string is what a failed serialization produces, so it is read back as null
            // without decoding.
            if (!String.IsNullOrEmpty(s))
            {
                try
                {
                    byte[] wrappedBytes = System.Convert.FromBase64String(s);
                    System.IO.MemoryStream ms = new System.IO.MemoryStream(wrappedBytes);
                    System.Runtime.Serialization.Formatters.Binary.BinaryFormatter bf
                        = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    result = bf.Deserialize(ms);
                    ms.Close();
                }
                catch (System.Exception)
                {
                    // Covers both malformed Base64 (FormatException) and bytes that
                    // BinaryFormatter cannot turn back into an object.
                    result = null;
                }
            }
            return result;
        }
    }
}
