namespace GALDELIX
{
    /// <summary>
    /// Each hex digit, read from the lowest one up, is a zero-based byte index, and the name lists
    /// the same indexes one-based. Example: BE4_3412 = 0x1032 reads 2,3,0,1, which is "3412".
    /// </summary>
    internal enum BytesOrder : uint
    {
        LE2_12 = 0x00000010,    /*LITTLE_ENDIAN*/
        BE2_21 = 0x00000001,    /*BIG_ENDIAN*/

        LE4_1234 = 0x00003210,    /*LITTLE_ENDIAN*/
        LE4_2143 = 0x00002301,    /*PDP_ENDIAN*/
        BE4_4321 = 0x00000123,    /*BIG_ENDIAN*/
        BE4_3412 = 0x00001032,    /*HONEYWELL_ENDIAN*/

        /// <summary>
        /// The eight-byte orders need all eight digits, which fills the uint exactly.
        /// </summary>
        LE8_12345678 = 0x76543210,    /*LITTLE_ENDIAN*/
        LE8_21436587 = 0x67452301,    /*PDP_ENDIAN*/
        BE8_87654321 = 0x01234567,    /*BIG_ENDIAN*/
        BE8_78563412 = 0x10325476,    /*HONEYWELL_ENDIAN*/

        /// <summary>The 001 names (SPU module); C2_0x13 is a guess (the bytes as they are).</summary>
        BA_DC = LE4_2143, AB_CD_EF_GH = LE8_12345678, C2_0x76543210 = LE8_12345678, C2_0x13 = LE4_1234,
    }
}
