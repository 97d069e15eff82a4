using System;

namespace GALDELIX.DataIO {
    /// <summary>
    /// Идентификатор таблицы или ссылочного элемента окна в котором возможно автоматическое обновление информации 
    /// </summary>
    [Flags()]
    internal enum AutoUpdateAppEnum : uint
    {
        /// <summary>
        /// Single-bit areas. The combinations below are built from them.
        /// </summary>
        AU_AccTable = 0x00000001,
        AU_Header = 0x00000002,
        AU_UserView = 0x00000004,
        AU_Trends = 0x00000008,

        AU_ACCTableAndTrends = (AU_AccTable | AU_Trends),
        /// <summary>
        /// Every area except AU_UserView.
        /// </summary>
        AU_WithoutUserView = (AU_AccTable | AU_Header | AU_Trends),
        AU_All = (AU_AccTable | AU_Header | AU_UserView | AU_Trends)
    }
}
