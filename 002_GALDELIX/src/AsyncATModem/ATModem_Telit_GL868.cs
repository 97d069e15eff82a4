/*
 * Identifies Telit GL868-DUAL modems through the manufacturer constant and model list that the
 * generic factory checks, and adds a cell-information report. One reusable task alternates
 * AT#MONI=n selection commands (n from 0 to 6) with plain AT#MONI queries.
 * GetTask_GsmCellsInfoReport resets and returns that same instance, and
 * ParseAnswer_GsmCellsInfoReport accepts only that instance, turning each query answer into a
 * Telit_GsmCellInfo. The nested class splits the text after "#MONI: " into an operator name and
 * named parameter values.
 */
using System;
using System.Linq;

namespace AsyncATModem
{
	/// <summary>Реализация методов для чтения информации и работы с модемом Telit GL-868.</summary>
	internal class ATModem_Telit_GL868 : ATModem_Generic
	{
		/// <summary>Поддерживаемые модели.</summary>
		public static readonly string[] 	S_SupportedModels = new string[]{"GL868-DUAL"};

		/// <summary>Идентификатор производителя.</summary>
		public const string					C_MyManufacturer = "Telit";

		/// <summary>Признак соседней соты в ответе MONI.</summary>
		private static string				S_adjcellstr = "Adj Cell";

		/// <summary>Конструктор-клонировщик.</summary>
		public ATModem_Telit_GL868(ATModem_Generic genModem) : base(genModem){}

		/// <summary>Задание для получения информации о сотах.</summary>
		private TaskForATCommands			m_TaskForGsmCellsInfoReport = new TaskForATCommands(null,
                                                      new ATCommandRaw[] {
                                                      new ATCommandRaw("AT#MONI=0\r\n", 200, 200, 200),
                                                      new ATCommandRaw("AT#MONI\r\n", 200, 0, 0),
                                                      new ATCommandRaw("AT#MONI=1\r\n", 200, 0, 200),
                                                      new ATCommandRaw("AT#MONI\r\n", 200, 0, 0),
                                                      new ATCommandRaw("AT#MONI=2\r\n", 200, 0, 200),
                                                      new ATCommandRaw("AT#MONI\r\n", 200, 0, 0),
                                                      new ATCommandRaw("AT#MONI=3\r\n", 200, 0, 200),
                                                      new ATCommandRaw("AT#MONI\r\n", 200, 0, 0),
                                                      new ATCommandRaw("AT#MONI=4\r\n", 200, 0, 200),
                                                      new ATCommandRaw("AT#MONI\r\n", 200, 0, 0),
                                                      new ATCommandRaw("AT#MONI=5\r\n", 200, 0, 200),
                                                      new ATCommandRaw("AT#MONI\r\n", 200, 0, 0),
                                                      new ATCommandRaw("AT#MONI=6\r\n", 200, 0, 200),
                                                      new ATCommandRaw("AT#MONI\r\n", 200, 0, 0)
                                                      }
                                          );

        /// <summary>Получить задание для чтения информации о сотах модема.</summary>
        public override TaskForATCommands GetTask_GsmCellsInfoReport()
        {
            // The same object is handed out on every call, so the error text left by an earlier
            // run must be cleared here; otherwise parsing would reject the new run.
            m_TaskForGsmCellsInfoReport.Reset();
            return m_TaskForGsmCellsInfoReport;
        }

        /// <summary>Разбирает ответ, если этот ответ соответствует заданию</summary>
        /// <param name="cellsInfoReportTask">Задание на получение информации о сотах моб. телефона.</param>
        /// <returns>Возвращает null, если нет подходящей информации о сотах или ответ соответствует другому заданию.</returns>
        public override GsmCellInfo[] ParseAnswer_GsmCellsInfoReport(TaskForATCommands cellsInfoReportTask)
        {
            GsmCellInfo[] locRes = null;
            // A reference check, so any other task, or this task after it finished with error
            // text, yields null.
            if (ReferenceEquals(cellsInfoReportTask, m_TaskForGsmCellsInfoReport)
                && string.IsNullOrEmpty(cellsInfoReportTask.TaskErrorTxt)
                )
            {
                string locMoniStr = "#MONI: ";
                // Commands come in pairs (select mode, then query), so 14 commands give 7 slots,
                // one per mode from 0 to 6; a slot stays null when its pair failed or the query
                // answer lacks "#MONI: ".
                locRes = new GsmCellInfo[cellsInfoReportTask.MyCommands.Count / 2];

                // Index i is the AT#MONI=n selection and i + 1 is the query whose answer is
                // parsed.
                for (int i = 0; i < cellsInfoReportTask.MyCommands.Count; i += 2)
                {
                    // Both halves of the pair must have succeeded, but only the query's answer
                    // text is used.
                    if (!cellsInfoReportTask.MyCommands[i].AnswerError
                        && !cellsInfoReportTask.MyCommands[i + 1].AnswerError
                        && cellsInfoReportTask.MyCommands[i + 1].AnswerFromModem != null
                        && cellsInfoReportTask.MyCommands[i + 1].AnswerFromModem.Contains(locMoniStr)
                        )
                    {
                        int myStringStart = cellsInfoReportTask.MyCommands[i + 1].AnswerFromModem.IndexOf(locMoniStr);
                        if (myStringStart >= 0)
                        {
                            // отбросим ответ "#MONI: " и начнём анализ с этого индекса
                            myStringStart += locMoniStr.Length;
                            // The text after the prefix is passed on, for example "NetA BSIC:07
                            // RxQual:0 LAC:812A Id:18C9D ARFCN:1023 PWR:-76dbm TA:1".
                            string moniSqReport = cellsInfoReportTask.MyCommands[i + 1].AnswerFromModem.Substring(myStringStart);
                            // Integer division maps a pair to its slot; i = 4 (the AT#MONI=2 pair)
                            // fills slot 2.
                            locRes[i / 2] = new Telit_GsmCellInfo(moniSqReport);
                        }
                    }
                }
            }
            return locRes;
        }

        /// <summary>Класс для конкретной реализации.</summary>
        internal class Telit_GsmCellInfo : GsmCellInfo
        {
            public Telit_GsmCellInfo(string cellInfoFromModem) : base(cellInfoFromModem) 
            {
                // An answer that contains "Adj Cell" anywhere is treated as a neighbouring cell
                // and gets no operator name, BSIC, RxQual or TA.
                bool isAdjCell = cellInfoFromModem.Contains(ATModem_Telit_GL868.S_adjcellstr);
                // Индекс конце подстроки с номером соты, к которой подключен модем.
                int connectedCellStrEnd = cellInfoFromModem.IndexOf(':');
                if (connectedCellStrEnd > 0)
                {
                    // The text before the last space that precedes the first ':' is the operator
                    // name. In "NetA BSIC:07 ..." the first ':' is at index 9 and the last space
                    // before it is at 4, giving "NetA". If ':' is at index 0, or no space precedes
                    // it, every field stays null.
                    connectedCellStrEnd = cellInfoFromModem.LastIndexOf(' ', connectedCellStrEnd);
                    if (connectedCellStrEnd > 0)
                    {
                        if (!isAdjCell)
                        {
                            // Ставим текущую соту.
                            m_Operator = cellInfoFromModem.Substring(0, connectedCellStrEnd);
                        }

                        // Step past the space so the remaining text starts at the first parameter
                        // name.
                        connectedCellStrEnd++;

                        cellInfoFromModem = cellInfoFromModem.Substring(connectedCellStrEnd);

                        // Each parameter is searched in the whole remaining text, so their order
                        // does not matter, and a missing one stays null.
                        m_LAC = S_GetParamValue("LAC:", cellInfoFromModem);
                        m_Cell_Id = S_GetParamValue("Id:", cellInfoFromModem);
                        m_Channel = S_GetParamValue("ARFCN:", cellInfoFromModem);
                        m_RxLevel = S_GetParamValue("PWR:", cellInfoFromModem);
                        // "-76dbm" becomes "-76"; the match is case-sensitive, so "dBm" would be
                        // kept, and a value that starts with "dbm" is left as is.
                        if (m_RxLevel != null)
                        {
                            // Зачистим последнюю единицу измерения "dBm".
                            int indexOfUnit = m_RxLevel.IndexOf("dbm");
                            if (indexOfUnit > 0)
                            {
                                m_RxLevel = m_RxLevel.Substring(0, indexOfUnit);
                            }
                        }

                        if (!isAdjCell)
                        {
                            m_BaseStationId = S_GetParamValue("BSIC:", cellInfoFromModem);
                            m_RxQuality = S_GetParamValue("RxQual:", cellInfoFromModem);
                            TimingAdvance = S_GetParamValue("TA:", cellInfoFromModem);
                        }
                    }
                }
            }

            /// <summary>Выделяет запрашиваемый параметр.</summary>
            /// <param name="paramName">Текст параметра, например "LAC:".</param>
            /// <param name="moniStr">Блок MONI, например "  LAC: 812A Id: 18C9D ARFCN: 1023 PWR: -76dbm".</param>
            /// <returns>Вернет выделенное значение параметра, например "812A" для параметра "LAC:".</returns>
            private static string S_GetParamValue(string paramName, string moniStr)
            {
                // Returns null when the name is absent.
                string locRes = null;
                int myStringStart = moniStr.IndexOf(paramName);
                if (myStringStart >= 0)
                {
                    myStringStart += paramName.Length;
                    // The value runs from just after the name to the next space or the end of the
                    // string: for "LAC:812A Id:..." it starts at 4 and the space is at 8, giving
                    // "812A". A space right after the colon gives an empty string.
                    int nextSpaceAfterParamIndex = moniStr.IndexOf(' ', myStringStart);
                    if (nextSpaceAfterParamIndex < 0)
                    {
                        // Это последний параметр в строке.
                        nextSpaceAfterParamIndex = moniStr.Length;
                    }
                    locRes = moniStr.Substring(myStringStart, nextSpaceAfterParamIndex - myStringStart);
                }
                return locRes;
            }
        }
    }
}
