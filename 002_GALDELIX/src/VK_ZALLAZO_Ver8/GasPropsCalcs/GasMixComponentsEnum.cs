using System.ComponentModel;

namespace VK_ZALLAZO_Ver8.GasPropsCalcs {
    /// <summary>
    /// Газовые компоненты некоторых расчетчиков с фиксированными именами
    /// </summary>
    internal enum GasMixComponentsEnum {
        /// <summary>
        /// Метан
        /// </summary>
        [Description("Метан")] Metan = 0,

        /// <summary>
        /// Этан
        /// </summary>
        [Description("Этан")] Etan = 1,

        /// <summary>
        /// Пропан
        /// </summary>
        [Description("Пропан")] Propan = 2,

        /// <summary>
        /// н-Бутан
        /// </summary>
        [Description("н-Бутан")] Butan_N = 3,

        /// <summary>
        /// Изобутан
        /// </summary>
        [Description("Изобутан")] Butan_Iso = 4,

        /// <summary>
        /// Азот
        /// </summary>
        [Description("Азот")] Nitrogen = 5,

        /// <summary>
        /// Диоксид углерода
        /// </summary>
        [Description("Диоксид углерода")] CarbonDioxide = 6,

        /// <summary>
        /// Сероводород
        /// </summary>
        [Description("Сероводород")] HydrogenSulphide = 7
    }
}
