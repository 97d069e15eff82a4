using System;
using System.Collections.Generic;
using System.Linq;

namespace AsyncATModem
{
    /// <summary>Идентификация и поддержка конкретной модели модема.</summary>
    internal class ATModem_Generic
    {            
        /// <summary>Рабочий объект модема.</summary>
        protected ATModemWorker m_ModemWorkerRef;

        /// <summary>Параметры интерфейса соединения с модемом.</summary>
        protected ModemConnectionInfo m_ModemIOChannel;

        /// <summary>Контейнер с информацией о модеме, к которой нужен потокобезопасный доступ.</summary>
        protected object m_ModemInfoMutex = new object();

        /// <summary>Информация от производителя.</summary>
        protected string m_Manufacturer;

        /// <summary>Информация о модели.</summary>
        protected string m_Model;

        /// <summary>Информация о версии ПО.</summary>
        protected string m_Revision;

        /// <summary>Серийный номер продукта (модема).</summary>
        protected string m_ProductSerialNumber;

        /// <summary>Номер абонента.</summary>
        protected string m_AbonentIMSI;

        /// <summary>Состояние сим-карты.</summary>
        internal SimCardStatusEnum mv_SimCardStatus;

        /// <summary>Состояние регистрации сотового модема GSM.</summary>
        internal NetStatusEnum mv_NetStatus = NetStatusEnum.Undefined;

        /// <summary>Набор команд AT для получения информации о модеме.</summary>
        protected readonly ATCmd_3GPP_TS_27007[] m_CommandsForGetModemInfo =
            new ATCmd_3GPP_TS_27007[]
            {
                new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.CGMI, ATCommandActions.ReadValue, null),
                new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.CGMM, ATCommandActions.ReadValue, null),
                new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.CGMR, ATCommandActions.ReadValue, null),
                new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.CGSN, ATCommandActions.ReadValue, null)
            };

        /// <summary>Набор команд AT для получения информации о состоянии модема.</summary>
        protected readonly ATCmd_3GPP_TS_27007[] m_CommandsForGetModemState =
            new ATCmd_3GPP_TS_27007[]
            {
                new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.CREG, ATCommandActions.ReadValue, null),
                new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.CSQ, ATCommandActions.ReadValue, null)
            };

        /// <summary>Набор команд AT для получения информации о состоянии модема.</summary>
        protected readonly ATCmd_3GPP_TS_27007[] m_CommandsForGetSimStatus =
            new ATCmd_3GPP_TS_27007[]
            {
                new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.CPIN, ATCommandActions.ReadValue, null),
                new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.CIMI, ATCommandActions.ReadValue, null),
                new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.CLIP, ATCommandActions.WriteValue, "1"),
                new ATCmd_3GPP_TS_27007(ATCmd_3GPP_TS_27007.CommandsEnum.ATS0, ATCommandActions.WriteValue, "0")
            };

        /// <summary>Конструктор-клонировщик.</summary>
        internal ATModem_Generic(ATModem_Generic genModem)
        {
            // копируем идентификатор модема, на случай, если реализация (наследник) по этому идентификатору будет вести себя по-разному.
            if (genModem != null)
            {
                // Only the identity strings are copied; the worker reference, IO channel, SIM and
                // network status start unset in the new instance, so the caller must set them
                // again.
                m_Manufacturer          = genModem.m_Manufacturer;
                m_Model                 = genModem.m_Model;
                m_Revision              = genModem.m_Revision;
                m_ProductSerialNumber   = genModem.m_ProductSerialNumber;
                m_AbonentIMSI           = genModem.m_AbonentIMSI;
            }
        }

        /// <summary>Выбирает наследника для работы с модемом (если реализация отсутствует, то возвращается значение null).</summary>
        /// <param name="genModem">Общий класс модема с заполненным идентификатором.</param>
        /// <returns></returns>
        internal static ATModem_Generic S_GetImplementationForModem(ATModem_Generic genModem)
        {
            // Returns null when no subclass matches, so callers must keep using the generic
            // instance in that case.
            ATModem_Generic curImp = null;
            // Потенциальный список наследников:
            if (genModem.Manufacturer == ATModem_Telit_GL868.C_MyManufacturer &&
                Array.IndexOf(ATModem_Telit_GL868.S_SupportedModels, genModem.Model) >= 0)
            {
                curImp = new ATModem_Telit_GL868(genModem);
            }
            // Если не удалось сконструировать класс-наследник, то вернётся пустое значение (null).
            return curImp;
        }

        /// <summary>Ссылка на родительский класс, outer класс относительно текущего "реализатора" конкретной модели модема.</summary>
        public ATModemWorker ModemWorkerRef 
        {
            get { return m_ModemWorkerRef; }
            set { m_ModemWorkerRef = value; }
        }

        /// <summary>Параметры интерфейса соединения с модемом.</summary>
        public ModemConnectionInfo ModemIOChannel 
        {
            get { return m_ModemIOChannel; }
            set { m_ModemIOChannel = value; }
        }

        /// <summary>Добавляет задание к рабочему алгоритму модема.</summary>
        /// <param name="task">Задание.</param>
        public ulong AddTask(BaseTaskForModem task)
        {
            // Returns 0 when no worker is attached, so 0 must not be used as a valid task id.
            return (m_ModemWorkerRef == null) ? 0 : m_ModemWorkerRef.AddTask(task);
        }

        /// <summary>Разбирает тип команды, если это команда модема из стандарта TS 27007 с этим функционалом, чтобы обработать ответ.</summary>
        /// <param name="task">Задача.</param>
        internal void LoadTaskResult_AtCmd_Internal(TaskForATCommands task)
        {
            if (task != null)
            {
                // Matched by array reference, so only tasks built from this instance's own command
                // arrays are recognised; a task with a copy of the array is ignored.
                if (task.MyCommands == m_CommandsForGetModemInfo)
                {
                    lock (m_ModemInfoMutex)
                    {
                        // A failed command stores null rather than an old value, so a failed
                        // re-read clears the earlier identity.
                        m_Manufacturer          = (m_CommandsForGetModemInfo[0].AnswerError) ? null : m_CommandsForGetModemInfo[0].AnswerFromModem;
                        m_Model                 = (m_CommandsForGetModemInfo[1].AnswerError) ? null : m_CommandsForGetModemInfo[1].AnswerFromModem;
                        m_Revision              = (m_CommandsForGetModemInfo[2].AnswerError) ? null : m_CommandsForGetModemInfo[2].AnswerFromModem;
                        m_ProductSerialNumber   = (m_CommandsForGetModemInfo[3].AnswerError) ? null : m_CommandsForGetModemInfo[3].AnswerFromModem;
                    }
                }
                // The IMSI is stored only when CPIN answered exactly "READY" and CIMI returned
                // text; otherwise the previous IMSI is kept.
                if (task.MyCommands == m_CommandsForGetSimStatus && 
                    m_CommandsForGetSimStatus[0].AnswerFromModem == "READY" &&
                    !string.IsNullOrEmpty(m_CommandsForGetSimStatus[1].AnswerFromModem))
                {
                    lock (m_ModemInfoMutex)
                    {                        
                        m_AbonentIMSI = (m_CommandsForGetSimStatus[1].AnswerError) ? null : m_CommandsForGetSimStatus[1].AnswerFromModem;
                    }
                }
            }
        }

        #region Свойства для взаимодействия со сторонними методами...

        /// <summary>Информация от производителя.</summary>
        public string Manufacturer { get 
        {
            // Each getter copies the field under the same lock used by the writers, so a reader
            // never sees a value mid-update from the result parser.
            string locVal = null;
            lock (m_ModemInfoMutex)
            {
                locVal = m_Manufacturer;
            }
            return locVal;
        }}

        /// <summary>Информация о модели.</summary>
        public string Model { get 
        {
            string locVal = null;
            lock (m_ModemInfoMutex)
            {
                locVal = m_Model;
            }
            return locVal;
        }}

        /// <summary>Информация о версии ПО.</summary>
        public string Revision { get 
        {
            string locVal = null;
            lock (m_ModemInfoMutex)
            {
                locVal = m_Revision;
            }
            return locVal;
        }}

        /// <summary>Серийный номер продукта (модема).</summary>
        public string ProductSerialNumber { get 
        {
            string locVal = null;
            lock (m_ModemInfoMutex)
            {
                locVal = m_ProductSerialNumber;
            }
            return locVal;
        }}

        /// <summary>Номер абонента.</summary>
        public string AbonentIMSI 
        {
            get
            {
                string locVal = null;
                lock (m_ModemInfoMutex)
                {
                    locVal = m_AbonentIMSI;
                }
                return locVal;
            }
        }

        #endregion

        /// <summary>Получить задание для инициализации модема ("заранее" установка конфигурационных констант в модеме)</summary>
        /// <returns>Готовое задание.</returns>
        public BaseTaskForModem GetTask_InitializeModem()
        {
            // Always returns null; callers must handle a null task.
            BaseTaskForModem locRes = null;
            return locRes;
        }

        /// <summary>Получить задание для чтения информации о модеме</summary>
        /// <returns>Готовое задание.</returns>
        public TaskForATCommands GetTask_ModemInfoReport()
        {
            // The task shares the instance's command array, so the answers land in that array and
            // are later matched by reference in LoadTaskResult_AtCmd_Internal.
            TaskForATCommands locRes = new TaskForATCommands(null, m_CommandsForGetModemInfo);
            return locRes;
        }

        /// <summary>Создает задание для чтения информации о состоянии модема в данный момент.</summary>
        public TaskForATCommands GetTask_ModemStateReport()
        {
            TaskForATCommands locRes = new TaskForATCommands(null, m_CommandsForGetModemState);
            return locRes;
        }

        /// <summary>Разбирает ответ команды CSQ модема, если это указанная команда и она успешна.</summary>
        /// <param name="cmd">Команда.</param>
        /// <param name="berstr">Байт битовой ошибки.</param>
        /// <param name="sinad">"Sinad" числом.</param>
        /// <returns>Вернет true, если это нужная команда и это успешное завершение.</returns>
        internal virtual bool ParseAnswer_CSQ(ATCommand cmd, out string berstr, out int sinad)
        {
            berstr = null;
            sinad = 0;
            bool locRes = false;
            // Expects the answer as "rssi,ber" with the "+CSQ:" prefix already removed, e.g.
            // "20,0".
            if (cmd.ModemCommand.Contains("CSQ") && !cmd.AnswerError && !string.IsNullOrEmpty(cmd.AnswerFromModem))
            {
                int paramStrStart = 0;

                int endOfCurStr_Index = cmd.AnswerFromModem.IndexOf(',', paramStrStart);
                if (endOfCurStr_Index > paramStrStart)
                {
                    string sinadValue = cmd.AnswerFromModem.Substring(paramStrStart, endOfCurStr_Index - paramStrStart);
                    // Maps the raw RSSI step to dBm: for example 20 gives -115 + 40 = -75.
                    if (int.TryParse(sinadValue, out sinad) && sinad != 99)
                    {
                        sinad = -115 + 2 * sinad;
                        locRes = true;
                    }
                    else
                    {
                        // A non-numeric or unknown (99) RSSI leaves the result false but the BER is
                        // still parsed below.
                        sinad = 0;
                    }
                    // Прочтём BER из ответа модема.
                    berstr = cmd.AnswerFromModem.Substring(endOfCurStr_Index + 1);
                    // Any BER code outside 0..7 gives null.
                    switch (berstr)
                    {
                        case "0": berstr = "< 0,2% "; break;
                        case "1": berstr = "0,2...0,4%   "; break;
                        case "2": berstr = "0,4...0,8%   "; break;
                        case "3": berstr = "0,8...1,6%   "; break;
                        case "4": berstr = "1,6...3,2%   "; break;
                        case "5": berstr = "3,2...6,4%   "; break;
                        case "6": berstr = "6,4...12,8%  "; break;
                        case "7": berstr = "> 12,8%"; break;
                        default: berstr = null; break;
                    }
                }

            }
            return locRes;
        }

        /// <summary>Разбирает ответ команды CREG модема, если это указанная команда и она успешна.</summary>
        /// <param name="cmd">Команда.</param>
        /// <param name="netStatus">Статус регистрации сети.</param>
        /// <returns>Вернет true, если это нужная команда и это успешное завершение.</returns>
        internal virtual bool ParseAnswer_CREG(ATCommand cmd, out NetStatusEnum netStatus)
        {
            netStatus = NetStatusEnum.Undefined;
            bool locRes = false;
            if (cmd.ModemCommand.Contains("CREG") && !cmd.AnswerError && !string.IsNullOrEmpty(cmd.AnswerFromModem))
            {
                int paramStrStart = 0;

                // Expects "n,stat", e.g. "0,1"; only the part after the first comma is parsed as
                // the status.
                int endOfCurStr_Index = cmd.AnswerFromModem.IndexOf(',', paramStrStart);
                if (endOfCurStr_Index > paramStrStart)
                {
                    string netStatusValue = cmd.AnswerFromModem.Substring(endOfCurStr_Index + 1);
                    // Enum.TryParse also accepts any integer, so an undefined numeric status still
                    // returns true with that raw value.
                    if (!NetStatusEnum.TryParse(netStatusValue, out netStatus))
                    {
                        netStatus = NetStatusEnum.Undefined;
                    }
                    else
                    {
                        locRes = true;
                    }
                }
            }
            return locRes;
        }

        /// <summary>Создает задание для чтения информации о состоянии сим-карты +модема.</summary>
        public TaskForUpdateSimStatusAndSetupTA GetTask_SimStatusReport()
        {
            TaskForUpdateSimStatusAndSetupTA locRes = new TaskForUpdateSimStatusAndSetupTA(this, m_CommandsForGetSimStatus);
            return locRes;
        }

        /// <summary>Разбирает ответ команды CPIN модема, если это указанная команда и она успешна.</summary>
        /// <param name="cmdCPIN">Команда CPIN.</param>
        /// <param name="cmdIMSI">Команда CIMI (IMSI).</param>
        /// <param name="simStatus">Статус SIM.</param>
        /// <returns>Вернет true, если это нужная команда и это успешное завершение.</returns>
        internal virtual bool ParseAnswer_CPIN(ATCommand cmdCPIN, ATCommand cmdIMSI, out SimCardStatusEnum simStatus)
        {
            simStatus = SimCardStatusEnum.Undefined;
            bool locRes = false;
            // The answer must be present even when it is an error, because the error text decides
            // between NoSIM and UndefinedError.
            if (cmdCPIN.ModemCommand.Contains("CPIN") && !string.IsNullOrEmpty(cmdCPIN.AnswerFromModem))
            {
                // Эти параметры обрабатываем
                if (cmdCPIN.AnswerError)
                {
                    // ответ пришел, но содержит ошибку, скорее всего "SIM not inserted" (не подключена сим-карта) или SIM_(PIN/PUK) заблокирована из-за ошибки ввода кода.
                    if (cmdCPIN.AnswerFromModem.Contains("SIM not "))
                    {
                        simStatus = SimCardStatusEnum.NoSIM;
                    }
                    else
                    {
                        // Непонятно что пришло, устанавливаем в "ошибку модема, скорее всего нужно перезагрузить".
                        simStatus = SimCardStatusEnum.UndefinedError;
                    }
                }
                else
                {
                    // Ответ без ошибки, значит есть варианты состояния сим-карты (как говориться "Счастливчики к нам! В числе других...")
                    switch (cmdCPIN.AnswerFromModem)
                    {
                        // An unlisted answer leaves the status Undefined but the method still
                        // returns true.
                        case "READY": simStatus = SimCardStatusEnum.READY; break;
                        case "SIM PIN": simStatus = SimCardStatusEnum.SIM_PIN; break;
                        case "SIM PUK": simStatus = SimCardStatusEnum.SIM_PUK; break;
                        case "PH-SIM PIN": simStatus = SimCardStatusEnum.PHSIM_PIN; break;
                        case "PH-FSIM PIN": simStatus = SimCardStatusEnum.PHFSIM_PIN; break;
                        case "PH-FSIM PUK": simStatus = SimCardStatusEnum.PHFSIM_PUK; break;
                        case "SIM PIN2": simStatus = SimCardStatusEnum.SIMPIN2; break;
                        case "SIM PUK2": simStatus = SimCardStatusEnum.SIMPUK2; break;
                        case "PH-NET PIN": simStatus = SimCardStatusEnum.PHNET_PIN; break;
                        case "PH-NET PUK": simStatus = SimCardStatusEnum.PHNET_PUK; break;
                        case "PH-NETSUB PIN": simStatus = SimCardStatusEnum.PHNETSUB_PIN; break;
                        case "PH-NETSUB PUK": simStatus = SimCardStatusEnum.PHNETSUB_PUK; break;
                        case "PH-SP PIN": simStatus = SimCardStatusEnum.PHSP_PIN; break;
                        case "PH-SP PUK": simStatus = SimCardStatusEnum.PHSP_PUK; break;
                        case "PH-CORP PIN": simStatus = SimCardStatusEnum.PHCORP_PIN; break;
                        case "PH-CORP PUK": simStatus = SimCardStatusEnum.PHCORP_PUK; break;
                        case "PH-MCL PIN": simStatus = SimCardStatusEnum.PHMCL_PIN; break;
                    }
                }
                locRes = true;
            }
            // Если сим-карта готова, то можно прочитать IMSI-код абонента.
            if (simStatus == SimCardStatusEnum.READY && cmdIMSI != null && cmdIMSI.AnswerFromModem != null && !cmdIMSI.AnswerError)
            {
                // Written here without taking m_ModemInfoMutex, unlike the other IMSI writer.
                m_AbonentIMSI = cmdIMSI.AnswerFromModem;
            }
            return locRes;
        }

        /// <summary>Получить список всех существующих команд, с целью проверки поддержки модемом.</summary>
        public IList<ATCommand> GetAllCommandsForCheckSupport()
        {
            ATCommand[] locRes = null;
            ATCmd_3GPP_TS_27007.CommandsEnum[] allCommands;
            // Enum.GetValues returns a typed array, so the cast succeeds for this enum.
            allCommands = Enum.GetValues(typeof(ATCmd_3GPP_TS_27007.CommandsEnum)) as ATCmd_3GPP_TS_27007.CommandsEnum[];
            if (allCommands != null)
            {
                locRes = new ATCommand[allCommands.Length];
                for (int i = 0; i < allCommands.Length; i++)
                {
                    // Commands without the read-only bit are queried for their available
                    // values; read-only ones are queried for their current value.
                    if (((uint)allCommands[i] & ATCmd_3GPP_TS_27007.C_ReadOnlyValue) == 0)
                    {
                        locRes[i] = new ATCmd_3GPP_TS_27007(allCommands[i], ATCommandActions.ReadAvailables, null);
                    }
                    else
                    {
                        locRes[i] = new ATCmd_3GPP_TS_27007(allCommands[i], ATCommandActions.ReadValue, null);
                    }
                }
            }
            return locRes;
        }

        /// <summary>Получить задание для чтения информации о сотах модема.</summary>
        public virtual TaskForATCommands GetTask_GsmCellsInfoReport()
        {
            // Base models have no cell report; callers must accept null.
            return null;
        }

        /// <summary>Разбирает ответ, если этот ответ соответствует заданию</summary>
        /// <param name="cellsInfoReportTask">Задание на получение информации о сотах моб. телефона.</param>
        /// <returns>Возвращает null, если нет подходящей информации о сотах или ответ соответствует другому заданию.</returns>
        public virtual GsmCellInfo[] ParseAnswer_GsmCellsInfoReport(TaskForATCommands cellsInfoReportTask)
        {
            return null;
        }

        /// <summary>Создает задание для вызова по указанному номеру.</summary>
        /// <param name="report">Объект, куда будет сохранять информацию о выполнении задания.</param>
        /// <param name="remoteModemNumber">Номер для вызова.</param>
        public virtual TaskForCallRemoteModem GetTask_CallRemoteModem(DLG_TaskStateReport report, string remoteModemNumber)
        {
            return new TaskForCallRemoteModem(report, remoteModemNumber);
        }

        /// <summary>Создает задание для исходящей или входящей голосовой передачи, которую затем нужно закончить для возможности передачи данных.</summary>
        /// <param name="report">Объект, куда будет сохранять информацию о выполнении задания.</param>
        public virtual TaskForCloseDataSession GetTask_CloseDataSession(DLG_TaskStateReport report)
        {
            return new TaskForCloseDataSession(report);
        }

        /// <summary>Состояние сим-карты.</summary>
        public SimCardStatusEnum SimCardStatus
        {
            get { return mv_SimCardStatus; }
        }

        /// <summary>Состояние регистрации сотового модема GSM.</summary>
        public NetStatusEnum NetStatus
        {
            get { return mv_NetStatus; }
        }
    }
}
