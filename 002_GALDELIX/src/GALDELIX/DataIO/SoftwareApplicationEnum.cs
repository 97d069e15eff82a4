/*
 * Flag values for application roles, with each single role labelled by SWApplicableInfo text.
 */
using System;

namespace GALDELIX.DataIO
{
    [Flags()]
    internal enum SoftwareApplicationEnum : uint
    {
        /// <summary>
        /// UsingExternal (0x3C) combines ResourceProvider, CommercialUser, SupportService and
        /// DeviceCheck, UsingInternal (0x3) combines FirstTune and Calibrate, and Developer takes
        /// the top bit.
        /// </summary>
        UsingExternal = 0x00000003C,
        UsingInternal = 0x000000003,
        Undefined = 0,

        [SWApplicableInfo("Разработчик")]
        Developer = 0x80000000,

        [SWApplicableInfo("Производство")]
        FirstTune = 0x00000001,

        [SWApplicableInfo("Калибровка")]
        Calibrate = 0x00000002,

        [SWApplicableInfo("Поставщик")]
        ResourceProvider = 0x00000004,

        [SWApplicableInfo("Потребитель")]
        CommercialUser = 0x00000008,

        [SWApplicableInfo("Техподдержка")]
        SupportService = 0x00000010,

        [SWApplicableInfo("Поверка")]
        DeviceCheck = 0x00000020
    }
}
