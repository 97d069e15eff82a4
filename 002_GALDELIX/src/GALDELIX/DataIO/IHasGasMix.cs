using System.Collections.Generic;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// Интерфейс для устройств с возможностью считывания/записи состава газов
    /// </summary>
    internal interface IHasGasMix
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
        /// По идентификатору расчетчика <see cref="AvailableCalculators"/> получить ссылку на переменную плотности
        /// </summary>
        /// <param name="calcId">Идентификатор расчетчика <see cref="AvailableCalculators"/></param>
        ASlaveVariable GetDensityVar_ByCalcId(string calcId);

        /// <summary>
        /// По идентификатору расчетчика <see cref="AvailableCalculators"/> получить главный набор компонентов
        /// </summary>
        /// <param name="calcId">Идентификатор расчетчика <see cref="AvailableCalculators"/></param>
        /// <param name="secondGrp">Второй группа компонентов или NULL</param>
        GroupOfVariables GetVariablesGrp_ByCalcId(string calcId, out GroupOfVariables secondGrp);

        /// <summary>
        /// Старт загрузки компонентов указанного расчета
        /// </summary>
        /// <param name="gasMixId">Идентификатор расчетчика <see cref="AvailableCalculators"/></param>
        ulong BeginReadGasMix(string gasMixId, TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback);

        /// <summary>
        /// Запись компонентов выбранного расчета
        /// </summary>
        /// <param name="password">Пароль нужный для отправки компонентов расчета</param>
        /// <param name="newGasMixId">Идентификатор расчетчика <see cref="AvailableCalculators"/></param>
        /// <param name="dencity">5-я компонента состава (значение плотности из плотномера), может быть NULL если не требуется</param>
        /// <param name="cmpsValues">Компоненты газового состава</param>
        /// <param name="cmpsValues_Second">Компоненты газового состава в случае если состав делится на две части (для Е-188, например)</param>
        ulong BeginWriteGasMix(string password, string newGasMixId, float? dencity, float[] cmpsValues, float[] cmpsValues_Second,
            TransactionBeginEventDLG trBeginCallback, TransactionDoneEventDLG trDoneCallback);
    }
}
