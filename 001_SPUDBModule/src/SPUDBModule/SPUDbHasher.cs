/*
 * Computes a SHA-256 digest over a stream of strings, byte arrays and numbers passed in through
 * the ISPUHashCalc interface. Each update method turns its value into bytes and feeds them to the
 * running SHA-256 transform. CloneHashValue closes the stream and returns the digest, and
 * ResetHashCalc starts a new one. Numbers pass through the shared scratch array m_HashBuffer, so
 * the instance keeps mutable state in both fields.
 */
using SPU3Data;
using System;
using System.Text;
using System.Security.Cryptography;

namespace SPUDBModule
{
    internal class SPUDbHasher : ISPUHashCalc
    {
        private SHA256 m_sha2calc = SHA256.Create();
        /// <summary>
        /// Eight bytes hold the widest value, an Int64 or a double; Int32 and float updates use
        /// only the first four.
        /// </summary>
        private byte[] m_HashBuffer = new byte[8];

        byte[] ISPUHashCalc.CloneHashValue()
        {
            // The updates only feed the hash (TransformBlock); the value is the hash of all of them.
            m_sha2calc.TransformFinalBlock(m_HashBuffer, 0, 0);
            byte[] temparray = m_sha2calc.Hash;
            byte[] retvalue = new byte[temparray.Length];
            // Copies a fixed 32 bytes, the SHA-256 digest size, into a new array, so the caller
            // gets its own array.
            Buffer.BlockCopy(temparray, 0, retvalue, 0, 32);
            return retvalue;
        }

        void ISPUHashCalc.ResetHashCalc()
        {
            m_sha2calc.Initialize();
        }

        void ISPUHashCalc.UpdateDataHash(String s)
        {
            // Null and empty strings add no bytes, so they hash the same as making no call at all.
            if (!String.IsNullOrEmpty(s))
            {
                // Uses UTF-16 little-endian, two bytes per char, so "AB" is hashed as 41 00 42 00.
                byte[] sm = Encoding.Unicode.GetBytes(s);
                m_sha2calc.TransformBlock(sm, 0, sm.Length, null, 0);
            };

        }

        void ISPUHashCalc.UpdateDataHash(byte[] buf, int offset, int length)
        {
            // A null buffer is skipped, but offset and length are passed straight to
            // TransformBlock, which throws if they fall outside buf.
            if (buf != null)
                m_sha2calc.TransformBlock(buf, offset, length, null, 0);
        }

        void ISPUHashCalc.UpdateDataHash(byte[] buf)
        {
            if (buf != null)
                m_sha2calc.TransformBlock(buf, 0, buf.Length, null, 0);
        }

        void ISPUHashCalc.UpdateDataHash_Byte(byte x)
        {
            // Fed as the Int32 of the same value, x 00 00 00, whatever the buffer held before.
            ((ISPUHashCalc)this).UpdateDataHash_Int32(x);

        }
        void ISPUHashCalc.UpdateDataHash_Int32(int x)
        {
            // Bytes go lowest first, so 0x12345678 is hashed as 78 56 34 12, and -1 as FF FF FF
            // FF.
            m_HashBuffer[0] = (Byte)(x & 0xFF);
            m_HashBuffer[1] = (Byte)(x >> 8);
            m_HashBuffer[2] = (Byte)(x >> 16);
            m_HashBuffer[3] = (Byte)(x >> 24);
            m_sha2calc.TransformBlock(m_HashBuffer, 0, 4, null, 0);
        }

        void ISPUHashCalc.UpdateDataHash_Int64(Int64 x)
        {
            m_HashBuffer[0] = (Byte)(x & 0xFF);
            m_HashBuffer[1] = (Byte)(x >> 8);
            m_HashBuffer[2] = (Byte)(x >> 16);
            m_HashBuffer[3] = (Byte)(x >> 24);
            m_HashBuffer[4] = (Byte)(x >> 32);
            m_HashBuffer[5] = (Byte)(x >> 40);
            m_HashBuffer[6] = (Byte)(x >> 48);
            m_HashBuffer[7] = (Byte)(x >> 56);
            m_sha2calc.TransformBlock(m_HashBuffer, 0, 8, null, 0);
        }

        void ISPUHashCalc.UpdateDataHash_Float32(float x)
        {
            GALDELIX.Convert8BytesBlock temp;
            temp = new GALDELIX.Convert8BytesBlock();
            temp.Float0 = x;
            m_HashBuffer[0] = temp.Byte0;
            m_HashBuffer[1] = temp.Byte1;
            m_HashBuffer[2] = temp.Byte2;
            m_HashBuffer[3] = temp.Byte3;
            m_sha2calc.TransformBlock(m_HashBuffer, 0, 4, null, 0);
        }

        void ISPUHashCalc.UpdateDataHash_Float64(double x)
        {
            GALDELIX.Convert8BytesBlock temp;
            temp = new GALDELIX.Convert8BytesBlock();
            temp.Double0 = x;
            // All eight bytes of the double view are hashed, while the float update takes only
            // Byte0 to Byte3.
            m_HashBuffer[0] = temp.Byte0;
            m_HashBuffer[1] = temp.Byte1;
            m_HashBuffer[2] = temp.Byte2;
            m_HashBuffer[3] = temp.Byte3;
            m_HashBuffer[4] = temp.Byte4;
            m_HashBuffer[5] = temp.Byte5;
            m_HashBuffer[6] = temp.Byte6;
            m_HashBuffer[7] = temp.Byte7;

            m_sha2calc.TransformBlock(m_HashBuffer, 0, 8, null, 0);
        }



    }



}
