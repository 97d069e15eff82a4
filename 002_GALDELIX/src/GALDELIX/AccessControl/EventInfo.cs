/*
 * Holds one access-control event record whose fields are fixed once built. It is built through the
 * full constructor or through two factories. Both factories set EventID and UserID to 0 and derive
 * the UTC time from the local one.
 */
using System;

namespace GALDELIX.AccessControl {
    // EventInfo
    internal class EventInfo {
        public readonly EventTypeEnum EventType;
        public readonly long EventID;//Конкретный номер события в рамках его типа
        public readonly DateTime EventDateTimeLocal;//Локальная дата и время события (пользователь пишет так)
        public readonly DateTime EventDateTimeUTC;//Его нормированная версия (хранится в БД)

        public readonly int UserID;//Для EventTypeEnum.Event_User - всегда равно 0!!!!
        public readonly int EventCode;
        public readonly byte[] EventData;
        public readonly string EventMessage;

        /// <summary>
        /// Stores each argument exactly as given with no checks, so a null EventData or
        /// EventMessage is kept as null.
        /// </summary>
        internal EventInfo(EventTypeEnum _EventType, long _EventID, DateTime _EventDateTimeLocal, DateTime _EventDateTimeUTC,
         int _UserID, int _EventCode, byte[] _EventData, string _EventMessage) {
            EventType = _EventType;
            EventID = _EventID;
            EventDateTimeLocal = _EventDateTimeLocal;
            EventDateTimeUTC = _EventDateTimeUTC;
            UserID = _UserID;
            EventCode = _EventCode;
            EventData = _EventData;
            EventMessage = _EventMessage;
        }

        public static EventInfo MakeUserActionInfo(DateTime _EventDateTimeLocal,
            Events_UserActionCode _EventCode, byte[] _EventData, string _EventMessage) {
            // ToUniversalTime converts a Local or Unspecified value as local time and returns a
            // Utc value unchanged, so the caller's DateTime.Kind decides the stored UTC.
            return new EventInfo(EventTypeEnum.Event_User, 0, _EventDateTimeLocal, _EventDateTimeLocal.ToUniversalTime(),
                0, (int)_EventCode, _EventData, _EventMessage);
        }

        public static EventInfo MakeSystemActionInfo(Events_SystemActionCode _EventCode, byte[] _EventData, string _EventMessage) {
            // The clock is read once, so the local and UTC fields describe the same instant.
            DateTime nowDateTime = DateTime.Now;

            return new EventInfo(EventTypeEnum.Event_System, 0, nowDateTime, nowDateTime.ToUniversalTime(),
                0, (int)_EventCode, _EventData, _EventMessage);
        }
    }
}
