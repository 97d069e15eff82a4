/*
 * Flags for a slave variable. The low bits set read, write and hidden access, and the high bits
 * mark the report roles it takes part in. Values combine with bitwise OR.
 */
using System;

namespace GALDELIX.DataIO
{
    [Flags()]
    internal enum SpecialApplicableOfSlaveVar : uint
    {
        CanRead = 0x00000001,
        CanWrite = 0x00000002,
        Hidden = 0x00000004,

        UseInReport_HisData_AlarmDuration = 0x00400000,
        UseInReport_HisData_AlarmsFlags = 0x00800000,
        UseInReport_MetrologicSettings = 0x01000000,
        UseInReport_HisData_OR = 0x02000000,
        HisData_RecordDateTime = 0x04000000,
        UseInReport_Settings = 0x08000000,
        UseInReport_HisData_Sum = 0x10000000,
        UseInReport_HisData_Mean = 0x20000000,
        UseInReport_HisData_LastValue = 0x40000000,
        UseInReport_HisData_Empty = 0x80000000
    }
}
