using System;
using System.Runtime.InteropServices;

namespace GALDELIX
{
	/// <summary>
	/// Структура дл яухода от union.
	/// </summary>
	[Serializable, StructLayout(LayoutKind.Explicit)]
	internal struct Convert8BytesBlock
	{
		/// <summary>
		/// All fields overlap at fixed offsets, so writing bytes and reading a wider field
		/// reinterprets the same memory in machine byte order.
		/// </summary>
		[FieldOffset(0)]
		public Byte Byte0;
		[FieldOffset(1)]
		public Byte Byte1;
        [FieldOffset(2)]
        public Byte Byte2;
        [FieldOffset(3)]
        public Byte Byte3;
        [FieldOffset(4)]
        public Byte Byte4;
        [FieldOffset(5)]
        public Byte Byte5;
        [FieldOffset(6)]
        public Byte Byte6;
        [FieldOffset(7)]
        public Byte Byte7;

		[FieldOffset(0)]
		public SByte SignedByte0;
        [FieldOffset(1)]
        public SByte SignedByte1;
        [FieldOffset(2)]
        public SByte SignedByte2;
        [FieldOffset(3)]
        public SByte SignedByte3;
        [FieldOffset(4)]
        public SByte SignedByte4;
        [FieldOffset(5)]
        public SByte SignedByte5;
        [FieldOffset(6)]
        public SByte SignedByte6;
        [FieldOffset(7)]
        public SByte SignedByte7;

		[FieldOffset(0)]
		public UInt16 Word0;
        [FieldOffset(2)]
        public UInt16 Word1;
        [FieldOffset(4)]
        public UInt16 Word2;
        [FieldOffset(6)]
        public UInt16 Word3;

		[FieldOffset(0)]
		public Int16 SignedWord0;
        [FieldOffset(2)]
        public Int16 SignedWord1;
        [FieldOffset(4)]
        public Int16 SignedWord2;
        [FieldOffset(6)]
        public Int16 SignedWord3;

		[FieldOffset(0)]
		public UInt32 DWord0;
        [FieldOffset(4)]
        public UInt32 DWord1;

		[FieldOffset(0)]
		public Int32 SignedDWord0;
        [FieldOffset(4)]
        public Int32 SignedDWord1;

		[FieldOffset(0)]
		public Single Float0;
        [FieldOffset(4)]
        public Single Float1;

		[FieldOffset(0)]
		public UInt64 QWord0;

		[FieldOffset(0)]
		public Int64 SignedQWord0;

		[FieldOffset(0)]
		public Double Double0;

		/// <summary>
		/// Read two bytes from byte array to structure. Mask allows set byte order.
		/// </summary>
		/// <param name="data">Source array.</param>
		/// <param name="offset">Data offset in the array.</param>
		/// <param name="bo">Bytes order.</param>
		public void LoadBytes_2(Byte[] data, Int32 offset, BytesOrder bo)
		{
			// Each 4-bit nibble of the order code gives the source index of one byte: nibble 0 for
			// Byte0, nibble 1 for Byte1. For code 0x01, Byte0 = data[offset+1] and Byte1 =
			// data[offset].
			UInt32 _bo = 255u & (UInt32)bo;
			this.Byte0 = data[offset + (_bo & 0xF)];
			this.Byte1 = data[offset + ((_bo >> 4) & 0xF)];
		}

		/// <summary>
		/// Write 2 bytes from structure to byte array. Mask allows set byte order.
		/// </summary>
		/// <param name="data">Destination array.</param>
		/// <param name="offset">Data offset in the array.</param>
		/// <param name="bo">Bytes order.</param>
		public void WriteBytes_2(Byte[] data, Int32 offset, BytesOrder bo)
		{
			UInt32 _bo = (UInt32)bo;
			// Reverse of the load: Byte0 goes to the position in the low nibble, Byte1 to the next
			// nibble.
			data[offset + (_bo & 0xF)] = this.Byte0;
			data[offset + ((_bo >> 4) & 0xF)] = this.Byte1;
		}

        /// <summary>
        /// Read 4 bytes from byte array to structure. Mask allows set byte order.
        /// </summary>
        /// <param name="data">Source array.</param>
        /// <param name="offset">Data offset in the array.</param>
        /// <param name="bo">Bytes order.</param>
        public void LoadBytes_4(Byte[] data, Int32 offset, BytesOrder bo)
		{
			// Four nibbles are used, so each index must be 0 to 3 to stay inside the 4-byte value.
			UInt32 _bo = (UInt32)bo;
			this.Byte0 = data[offset + (_bo & 0xF)];
			this.Byte1 = data[offset + ((_bo >> 4) & 0xF)];
			this.Byte2 = data[offset + ((_bo >> 8) & 0xF)];
			this.Byte3 = data[offset + ((_bo >> 12) & 0xF)];
		}

		/// <summary>
		/// Write 4 bytes from structure to byte array. Mask allows set byte order.
		/// </summary>
		/// <param name="data">Destination array.</param>
		/// <param name="offset">Data offset in the array.</param>
		/// <param name="bo">Bytes order.</param>
		public void WriteBytes_4(Byte[] data, Int32 offset, BytesOrder bo)
		{
			UInt32 _bo = (UInt32)bo;
			data[offset + (_bo & 0xF)] = this.Byte0;
			data[offset + ((_bo >> 4) & 0xF)] = this.Byte1;
			data[offset + ((_bo >> 8) & 0xF)] = this.Byte2;
			data[offset + ((_bo >> 12) & 0xF)] = this.Byte3;
		}

		/// <summary>Two 4-byte values: Float0 from data[offset..+3] in order bo0, Float1 from data[offset+4..+7] in order bo1.</summary>
		public void LoadBytes_4x(Byte[] data, Int32 offset, BytesOrder bo0, BytesOrder bo1)
		{
			var b = new Convert8BytesBlock();
			b.LoadBytes_4(data, offset + 4, bo1);
			this.LoadBytes_4(data, offset, bo0);
			this.DWord1 = b.DWord0;
		}

		/// <summary>Float0 to data[offset..+3] in order bo0, Float1 to data[offset+4..+7] in order bo1.</summary>
		public void WriteBytes_4x(Byte[] data, Int32 offset, BytesOrder bo0, BytesOrder bo1)
		{
			var b = new Convert8BytesBlock();
			b.DWord0 = this.DWord1;
			this.WriteBytes_4(data, offset, bo0);
			b.WriteBytes_4(data, offset + 4, bo1);
		}

		/// <summary>
		/// Read 8 bytes from byte array to structure.
		/// </summary>
		/// <param name="data">Source array.</param>
		/// <param name="offset">Data offset in the array.</param>
		public void LoadBytes_8(Byte[] data, Int32 offset)
		{
			// Copies bytes as they appear, with no reordering.
			this.Byte0 = data[offset];
			this.Byte1 = data[offset + 1];
			this.Byte2 = data[offset + 2];
			this.Byte3 = data[offset + 3];
			this.Byte4 = data[offset + 4];
			this.Byte5 = data[offset + 5];
			this.Byte6 = data[offset + 6];
			this.Byte7 = data[offset + 7];
		}

		/// <summary>
		/// Read 8 bytes from byte array to structure. Mask allows set byte order.
		/// </summary>
		/// <param name="data">Source array.</param>
		/// <param name="offset">Data offset in the array.</param>
		/// <param name="bo">Bytes order.</param>
		public void LoadBytes_8(Byte[] data, Int32 offset, BytesOrder bo)
		{
			// All eight nibbles of the 32-bit code are used, one per byte.
			UInt32 _bo = (UInt32)bo;
			this.Byte0 = data[offset + (_bo & 0xF)];
			this.Byte1 = data[offset + ((_bo >> 4) & 0xF)];
			this.Byte2 = data[offset + ((_bo >> 8) & 0xF)];
			this.Byte3 = data[offset + ((_bo >> 12) & 0xF)];
			this.Byte4 = data[offset + ((_bo >> 16) & 0xF)];
			this.Byte5 = data[offset + ((_bo >> 20) & 0xF)];
			this.Byte6 = data[offset + ((_bo >> 24) & 0xF)];
			this.Byte7 = data[offset + ((_bo >> 28) & 0xF)];
		}

        /// <summary>
        /// Read 8 bytes from byte array to structure. Position allows set byte order.
        /// </summary>
        /// <param name="data">Source array.</param>
        /// <param name="offset">Data offset in the array.</param>
        /// <param name="bytesPos">Bytes order.</param>
        public void LoadBytes_8(Byte[] data, Int32 offset, UInt32 bytesPos)
		{
			// Same nibble mapping as the BytesOrder overload, but the code is passed as a raw
			// number.
			this.Byte0 = data[offset + (bytesPos & 0xF)];
			this.Byte1 = data[offset + ((bytesPos >> 4) & 0xF)];
			this.Byte2 = data[offset + ((bytesPos >> 8) & 0xF)];
			this.Byte3 = data[offset + ((bytesPos >> 12) & 0xF)];
			this.Byte4 = data[offset + ((bytesPos >> 16) & 0xF)];
			this.Byte5 = data[offset + ((bytesPos >> 20) & 0xF)];
			this.Byte6 = data[offset + ((bytesPos >> 24) & 0xF)];
			this.Byte7 = data[offset + ((bytesPos >> 28) & 0xF)];
		}

		/// <summary>
		/// Write 8 bytes from structure to byte array. Mask allows set byte order.
		/// </summary>
		/// <param name="data">Destination array.</param>
		/// <param name="offset">Data offset in the array.</param>
		/// <param name="bo">Bytes order.</param>
		public void WriteBytes_8(Byte[] data, Int32 offset, BytesOrder bo)
		{
			UInt32 _bo = (UInt32)bo;
			data[offset + (_bo & 0xF)] = this.Byte0;
			data[offset + ((_bo >> 4) & 0xF)] = this.Byte1;
			data[offset + ((_bo >> 8) & 0xF)] = this.Byte2;
			data[offset + ((_bo >> 12) & 0xF)] = this.Byte3;
			data[offset + ((_bo >> 16) & 0xF)] = this.Byte4;
			data[offset + ((_bo >> 20) & 0xF)] = this.Byte5;
			data[offset + ((_bo >> 24) & 0xF)] = this.Byte6;
			data[offset + ((_bo >> 28) & 0xF)] = this.Byte7;
        }

		#region Work with temporary Int32

		/// <summary>
		/// Read 2 bytes from byte array to structure. Position allow to regulate byte order.
		/// </summary>
		/// <param name="data">Source array.</param>
		/// <param name="offset">Data offset in the array.</param>
		/// <param name="bytesPos">Bytes order.</param>
		public void LoadBytes_2(Byte[] data, Int32 offset, UInt32 bytesPos)
		{
			this.Byte0 = data[offset + (bytesPos & 0xF)];
			this.Byte1 = data[offset + ((bytesPos >> 4) & 0xF)];
		}

        /// <summary>
        /// Read 4 bytes from byte array to structure. Position allows set byte order.
        /// </summary>
        /// <param name="data">Source array.</param>
        /// <param name="offset">Data offset in the array.</param>
        /// <param name="bytesPos">Bytes order.</param>
        public void LoadBytes_4(Byte[] data, Int32 offset, UInt32 bytesPos)
		{
			this.Byte0 = data[offset + (bytesPos & 0xF)];
			this.Byte1 = data[offset + ((bytesPos >> 4) & 0xF)];
			this.Byte2 = data[offset + ((bytesPos >> 8) & 0xF)];
			this.Byte3 = data[offset + ((bytesPos >> 12) & 0xF)];
		}

		/// <summary>
		/// Write 2 bytes from structure to byte array.  Position allows set byte order.
		/// </summary>
		/// <param name="data">Destination array.</param>
		/// <param name="offset">Data offset in the array.</param>
		/// <param name="bytesPos">Bytes order.</param>
		public void WriteBytes_2(Byte[] data, Int32 offset, UInt32 bytesPos)
		{
            data[offset + (bytesPos & 0xF)] = this.Byte0;
			data[offset + ((bytesPos >> 4) & 0xF)] = this.Byte1;
		}

		/// <summary>
		/// Write 4 bytes from structure to byte array. Position allows set byte order.
		/// </summary>
		/// <param name="data">Destination array.</param>
		/// <param name="offset">Data offset in the array.</param>
		/// <param name="bytesPos">Bytes order.</param>
		public void WriteBytes_4(Byte[] data, Int32 offset, UInt32 bytesPos)
		{
			data[offset + (bytesPos & 0xF)] = this.Byte0;
			data[offset + ((bytesPos >> 4) & 0xF)] = this.Byte1;
			data[offset + ((bytesPos >> 8) & 0xF)] = this.Byte2;
			data[offset + ((bytesPos >> 12) & 0xF)] = this.Byte3;
		}

		/// <summary>
		/// Write 8 bytes from structure to byte array. Position allows set byte order.
		/// </summary>
		/// <param name="data">Destination array.</param>
		/// <param name="offset">Data offset in the array.</param>
		/// <param name="bytesPos">Bytes order.</param>
		public void WriteBytes_8(Byte[] data, Int32 offset, UInt32 bytesPos)
		{
			data[offset + (bytesPos & 0xF)] = this.Byte0;
			data[offset + ((bytesPos >> 4) & 0xF)] = this.Byte1;
			data[offset + ((bytesPos >> 8) & 0xF)] = this.Byte2;
			data[offset + ((bytesPos >> 12) & 0xF)] = this.Byte3;
			data[offset + ((bytesPos >> 16) & 0xF)] = this.Byte4;
			data[offset + ((bytesPos >> 20) & 0xF)] = this.Byte5;
			data[offset + ((bytesPos >> 24) & 0xF)] = this.Byte6;
			data[offset + ((bytesPos >> 28) & 0xF)] = this.Byte7;
		}

		#endregion

		/// <summary>
		/// Load bytes to structure from array of bytes.
		/// </summary>
		/// <param name="buf">Destination array.</param>
		/// <param name="offset">Offset of data in array.</param>
		/// <param name="dataSize">Size of data to load.</param>
		public void LoadBytes(Byte[] buf, Int32 offset, Int32 dataSize)
		{
			// Fills only the first dataSize bytes in array order; higher bytes keep earlier
			// contents, and sizes outside 1 to 8 change nothing.
			switch (dataSize)
			{
				case 1:
                    {
                        this.Byte0 = buf[offset];
						break;
					}

				case 2:
                    {
						this.Byte0 = buf[offset++];
						this.Byte1 = buf[offset];
						break;
					}

                case 3:
                    {
                        this.Byte0 = buf[offset++];
                        this.Byte1 = buf[offset++];
                        this.Byte2 = buf[offset];
                        break;
                    }

                case 4:
					{
						this.Byte0 = buf[offset++];
						this.Byte1 = buf[offset++];
						this.Byte2 = buf[offset++];
                        this.Byte3 = buf[offset];
                        break;
					}

                case 5:
                    {
						this.Byte0 = buf[offset++];
						this.Byte1 = buf[offset++];
						this.Byte2 = buf[offset++];
                        this.Byte3 = buf[offset++];
                        this.Byte4 = buf[offset];
                        break;
					}
                    
                case 6:
                    {
						this.Byte0 = buf[offset++];
						this.Byte1 = buf[offset++];
						this.Byte2 = buf[offset++];
                        this.Byte3 = buf[offset++];
                        this.Byte4 = buf[offset++];
                        this.Byte5 = buf[offset];
                        break;
                    }

                case 7:
                    {
                        this.Byte0 = buf[offset++];
                        this.Byte1 = buf[offset++];
                        this.Byte2 = buf[offset++];
                        this.Byte3 = buf[offset++];
                        this.Byte4 = buf[offset++];
                        this.Byte5 = buf[offset++];
                        this.Byte6 = buf[offset];
                        break;
                    }

                case 8:
					{
						this.Byte0 = buf[offset++];
						this.Byte1 = buf[offset++];
						this.Byte2 = buf[offset++];
                        this.Byte3 = buf[offset++];
                        this.Byte4 = buf[offset++];
                        this.Byte5 = buf[offset++];
                        this.Byte6 = buf[offset++];
                        this.Byte7 = buf[offset];
                        break;
					}
			}
		}
	}

	internal static class BCDConverter
	{
		/// <summary>
		/// Convert binary-decimal value to byte.
		/// </summary>
		/// <param name="binaryDecimalValue">Binary-decimal value.</param>
		/// <returns>Byte value.</returns>
		public static Byte BCDToByte(Byte binaryDecimalValue)
        {
			// Each nibble is one decimal digit: 0x42 gives 4·10 + 2 = 42. Nibbles above 9 are not
			// checked.
			Byte val1 = (Byte)(10 * (binaryDecimalValue >> 4) + (binaryDecimalValue & 0x0F));
			return val1;
		}

		/// <summary>
		/// Convert binary-decimal value to UInt16.
		/// </summary>
		/// <param name="binaryDecimalValue">Binary-decimal value.</param>
		/// <returns>UInt16 value.</returns>
		public static UInt16 BCDToUInt16(UInt16 binaryDecimalValue)
        {
			// Digit i is weighted 10^i: 0x1234 gives 4 + 30 + 200 + 1000 = 1234.
			UInt32 res = binaryDecimalValue & 0x0FU;
			UInt32 factor = 10U;
            for (Int32 i = 1; i < 4; i++)
            {
				res += factor * ((UInt32)(binaryDecimalValue >> 4 * i) & 0xFU);
                factor *= 10U;
            }
            // The cast keeps only the low 16 bits, so nibbles above 9 can give a sum that does not
            // fit and wraps.
            return (UInt16)res;
        }

		/// <summary>
		/// Convert binary-decimal value to UInt32.
		/// </summary>
		/// <param name="binaryDecimalValue">Binary-decimal value.</param>
		/// <returns>UInt32 value.</returns>
		public static UInt32 BCDToUInt32(UInt32 binaryDecimalValue)
        {
			// Eight digits; 0x99999999 gives 99999999, which fits in UInt32.
			UInt32 res = binaryDecimalValue & 0x0FU;
			UInt32 factor = 10U;
			for (Int32 i = 1;  i < 8; i++)
			{
				res += factor * ((binaryDecimalValue >> i * 4) & 0xFU);
				factor *= 10U;
			}
			return res;
		}

        /// <summary>
        /// Convert byte array with binary-decimal values to array with byte values.
        /// </summary>
        /// <param name="binaryDecimalValues">Array with binary-decimal values.</param>
		/// <remarks>To get from Byte to Byte variables, it's not necessary but can save time.</remarks>
        public static void BCDToByteArray(Byte[] binaryDecimalValues)
		{
            for (Int32 i = 0; i < binaryDecimalValues.Length; i++)
			{
				// Converted in place; the input array is overwritten.
				binaryDecimalValues[i] = (Byte)(10 * (binaryDecimalValues[i] >> 4) + (binaryDecimalValues[i] & 0x0F));
			}
		}

		/// <summary>
		/// Convert Byte to BCD8.
		/// </summary>
		/// <param name="binaryValue">Binary value.</param>
		/// <returns>The binary-decimal value.</returns>
		public static Byte ByteToBCD8(Byte binaryValue)
        {
			// Values of 100 or more saturate to 0x99, the largest two-digit code.
			if (binaryValue >= 100)
				return 0x99;
			return (Byte)(((binaryValue / 10) << 4) | (binaryValue % 10));
		}

		/// <summary>
		/// Convert UInt16 to BCD4.
		/// </summary>
		/// <param name="binaryValue">Binary value.</param>
		/// <returns>The binary-decimal value.</returns>
		public static UInt16 UInt16ToBCD16(UInt16 binaryValue)
		{
			UInt32 num;
			UInt32 buf = 0;
			// Clamped to 9999, the four digits that fit in 16 bits; 1234 gives 0x1234.
			UInt32 binaryValueL = binaryValue < 9999 ? binaryValue : 9999U;
			Int32 shift = 0;

			// Digits are packed from the lowest nibble up; zero gives 0.
			while (binaryValueL > 0)
			{
				num = binaryValueL % 10;
                binaryValueL /= 10;
				buf |= num << shift;
				shift += 4;
			}

			return (UInt16)buf;
		}

		/// <summary>
		/// Convert UInt32 to BCD8.
		/// </summary>
		/// <param name="binaryValue">Binary value.</param>
		/// <returns>The binary-decimal value.</returns>
		public static UInt32 UInt32ToBCD32(UInt32 binaryValue)
		{
			UInt32 num;
			UInt32 buf = 0;
            // Clamped to eight digits so the result fits in 32 bits.
            UInt32 binaryValueL = binaryValue < 99999999 ? binaryValue : 99999999;
            Int32 shift = 0;

			while (binaryValueL > 0)
			{
				num = binaryValueL % 10;
                binaryValueL /= 10;
				buf |= num << shift;
				shift += 4;
			}

			return buf;
		}

		/// <summary>
		/// Convert UInt32 to BCD16.
		/// </summary>
		/// <param name="binaryValue">Binary value.</param>
		/// <returns>The binary-decimal value.</returns>
		public static UInt64 UInt32ToBCD64(UInt32 binaryValue)
		{
			UInt64 num;
			UInt64 buf = 0UL;
            // No clamp is needed: UInt32 has at most ten decimal digits, 40 bits, which fit in 64.
            UInt64 binaryValueL = binaryValue;
            Int32 shift = 0;

			while (binaryValueL > 0UL)
			{
				num = binaryValueL % 10UL;
                binaryValueL /= 10UL;
				buf |= num << shift;
				shift += 4;
			}

			return buf;
		}
	}
}
