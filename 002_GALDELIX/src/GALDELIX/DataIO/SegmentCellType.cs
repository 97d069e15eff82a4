using System;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// Группа поддерживаемых типов данных в ячейках ретрансляционных таблиц 
    /// <para>Размер элемента данных <see cref="SpecialReTranslationTable_v3"/> класса <see cref="SpecialReTranslationTable_v3"/></para>
    /// <para>[ (idx ===> Pdata) //4 байта + Collection<Segment> //32,64 <== получается 68 или 100 байт</para>
    /// </summary>
    internal enum SegmentCellType : int
    {
        /// <summary>
        /// The low byte is the width in bits and the high byte the size in bytes. For example, Word
        /// = 0x210 is 16 bits in 2 bytes, and Bit = 0x101 is 1 bit in 1 byte.
        /// </summary>
        Bit = 257,//1 bit //(0..MaximumBoolValue)
        Byte = 264, //1 byte //(0..Byte.MaxValue)
        Word = 528, //2 bytes //(0..UInt16.MaxValue)
        DWord = 1056, //4 bytes //(0..UInt32.MaxValue)
    }
}
