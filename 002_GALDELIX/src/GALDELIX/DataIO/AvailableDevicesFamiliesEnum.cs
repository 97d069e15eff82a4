using System;
using System.ComponentModel;

namespace GALDELIX.DataIO {
    /// <summary>
    /// Group_ALL sets every bit, so a mask test against any group succeeds for it, including the
    /// unused bit 0x20.
    /// </summary>
    [Flags()]
    internal enum AvailableDevicesFamiliesEnum : uint
    {
        /// <summary>
        /// Отобразить все варианты
        /// </summary>
        [Description("Все доступные")]
        Group_ALL =      (0xFFFFFFFF),

        /// <summary>
        /// Ультразвуковые расходомеры (UFG)
        /// </summary>
        [Description("Ультразвуковые расходомеры (UFG)")]
        Group_UFG =      (0x00000001U),

        /// <summary>
        /// Измерители уровня (LVG)
        /// </summary>
        [Description("Измерители уровня (LVG)")]
        Group_LVG =      (0x00000002U),

        /// <summary>
        /// Измерители расхода TFG
        /// </summary>
        [Description("Измерители расхода TFG")]
        Group_TFG =      (0x00000004U),

        /// <summary>
        /// Измерители расхода GFG
        /// </summary>
        [Description("Измерители расхода GFG")]
        Group_GFG =      (0x00000008U),

        /// <summary>
        /// Давление PS
        /// </summary>
        [Description("Датчики давления (PS)")]
        Group_PS =       (0x00000010U),

        /// <summary>
        /// Расходомер жидкости РС-2М
        /// </summary>
        [Description("Расходомеры жидкости РС-2М")]
        Group_RS2M =     (0x00000040U),

        /// <summary>
        /// Отобразить старые варианты
        /// </summary>
        [Description("Снятые с производства")]
        Group_Old =      (0x40000000U),

        /// <summary>
        /// The top bit is for devices outside the listed families. Group_Old uses the next bit
        /// down.
        /// </summary>
        [Description("Прочие устройства")]
        Group_Other =    (0x80000000U),
    }
}
