using System;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// Отдельные функции, в том числе специфичные для конкретных моделей устройств
    /// </summary>
    [Flags()]
    internal enum FeaturesFlagsEnum : uint
    {
        /// <summary>
        /// Не требуется никакая дополнительная функциональность в этом устройстве
        /// </summary>
        NoFeatures = 0x00000001,

        /// <summary>
        /// Включена функция автоматического определения версии встроенного ПО устройства
        /// </summary>
        AutoIdentificateFWVer = 0x00000002,

        /// <summary>
        /// Для устройства поддерживается возможность загрузки диагностического отчета о приборе *.xml
        /// </summary>
        HasDeviceInfoReport = 0x00000004,

        /// <summary>
        /// Для устройства нужно выполнить задание опроса карты памяти (для определения доступного набора датчиков)
        /// </summary>
        EnableProbingMapVer = 0x00000008,
    };
}
