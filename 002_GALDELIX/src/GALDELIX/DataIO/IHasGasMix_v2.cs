using System.Collections.Generic;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// Интерфейс для устройств с возможностью считывания/записи состава газов
    /// </summary>
    internal interface IHasGasMix_v2
    {
        /// <summary>
        /// Переменная для записи пароля, полученного из внешнего метода
        /// </summary>
        ASlaveVariable PasswordVariableRef { get; }

        /// <summary>
        /// Доступные расчетчики (калькуляторы) плотности
        /// </summary>
        KeyValuePair<string, string>[] AvailableCalculators { get; }

        /// <summary>
        /// Переменная с идентификатором выбранного расчетчика
        /// </summary>
        ASlaveVariable SelectedCalculatorIdVariableRef { get; }

        /// <summary>
        /// Returns the gas mix variables of the calculator with the given identifier.
        /// </summary>
        IList<ASlaveVariable> GetVariables_ByCalcId(string calcId);

        /// <summary>
        /// Tells whether the composition of the calculator is given in full parts.
        /// </summary>
        bool IsFullParts(string calcId);

        /// <summary>
        /// The device that owns these gas mix variables.
        /// </summary>
        SlaveDevice_v3 Device { get;  }
    }
}
