namespace GALDELIX.DataIO
{
    /// <summary>
    /// Тип дополнительных параметров учета
    /// </summary>
    internal enum AdditionControlTypeEnum 
    {
        /// <summary>
        /// Only one kind of accounting is defined, so every value of this type is Instrument.
        /// </summary>
        Instrument//приборный учет
    }
}
