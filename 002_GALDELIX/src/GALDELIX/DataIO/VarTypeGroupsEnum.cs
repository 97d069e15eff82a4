namespace GALDELIX.DataIO
{
    /// <summary>
    /// Группа типов данных для переменных slave - устройства
    /// </summary>
    internal enum VarTypeGroupsEnum : int
    {
        /// <summary>
        /// Other = 0 is the group for types that fall in none of the others.
        /// </summary>
        Other = 0,
        Integers,
        Floats,
        Strings,
        DateAndTime,
        IPAddressOrEndPoint,
        Enums,
        Flags
    }
}
