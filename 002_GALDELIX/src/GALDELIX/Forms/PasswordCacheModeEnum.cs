using System;

namespace GALDELIX.Forms {
    /// <summary>
    /// Установки записи пароля в прибор
    /// </summary>
    [Serializable()]
    internal enum PasswordCacheModeEnum : int
    {
        /// <summary>
        /// Не выполнять никаких действий
        /// </summary>
        NoCache,

        /// <summary>
        /// Закрыть пароль после X секунд без действий с клавиатурой
        /// </summary>
        DoEndSession
    }
}
