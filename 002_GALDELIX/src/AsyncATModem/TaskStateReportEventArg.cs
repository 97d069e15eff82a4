using System;

namespace AsyncATModem
{
    /// <summary>Информация по заданию: обнаружено изменение состояния.</summary>
    internal class TaskStateReportEventArg : EventArgs
    {
        /// <summary>Метка времени.</summary>
        public readonly TimeSpan TsTick;

        /// <summary>Идентификатор задания.</summary>
        public readonly ulong TaskId;

        /// <summary>ВНИМАНИЕ! Это прямая внутренняя ссылка на класс, которую ЗАПРЕЩЕНО использовать в других потоках.</summary>
        public readonly BaseTaskForModem TaskRef_ThrUnsafe;

        /// <summary>Новое состояние задания.</summary>
        public readonly ModemTaskState TaskState;

        /// <summary>Текущий шаг.</summary>
        public readonly int CurStep;

        /// <summary>Кол-во шагов.</summary>
        public readonly int AllSteps;

        public TaskStateReportEventArg(TimeSpan _TsTick, BaseTaskForModem _TaskRef, int curStep, ModemTaskState _TaskState)
        {
            TsTick = _TsTick;
            // The id and step count are copied at creation, so they stay fixed even if the task
            // changes later; the task reference itself is not a copy.
            TaskId = _TaskRef.TaskId;
            TaskRef_ThrUnsafe = _TaskRef;
            TaskState = _TaskState;
            CurStep = curStep;
            AllSteps = _TaskRef.AllSteps;
        }
    }
}
