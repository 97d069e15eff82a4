namespace GALDELIX.DataIO
{
    /// <summary>
    /// Базовый интерфейс для всех элементов управлениями, позволяющих редактировать значение переменных slave - устройств
    /// </summary>
    internal interface ISlaveVariableEditingControl
    {
        /// <summary>
        /// Ссылка на объект в котором можно менять значение новое
        /// </summary>
        ASlaveVariable SlaveVar { get; }
        /// <value>Возвращает новое значение только если была изменена информация</value>
        object M_NewValueObj { get; }

        /// <summary>
        /// Tells whether the new value should be written to the device at once.
        /// </summary>
        bool M_WriteNow { get;}
    }
}
