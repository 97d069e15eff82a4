using System;
using GALDELIX;
using RDT;

namespace GALDELIX.DataIO
{
    class SlaveIOTimings
    {
        /// <summary>максимальное время ожидания ответа на запрос Modbus, в мс</summary> 
        public Int32 MaxWaitAnswer_MS = 500;
        /// <summary>временной интервал между последовательными запросами Modbus, в мс</summary> 
        public Int32 PacketToPacketInterval_MS = 100;
        /// <summary>"минимальное" время (фактическое - максимальное) обработки запроса Modbus (определяет время, в мс; за которое функция обмена Modbus контролирует наличие ожидаемого ответа по запросу)</summary> 
        public Int32 MinimumTimeToProcessRequest_MS = 10;

        public Int32 MaxWaitAnswerWrite_MS = 1000;

        public SlaveIOTimings(Int32 _MaxWaitAnswer_MS, Int32 _PacketToPacketInterval_MS, Int32 _MinimumTimeToProcessRequest_MS)
        {
            MaxWaitAnswer_MS = _MaxWaitAnswer_MS;
            PacketToPacketInterval_MS = _PacketToPacketInterval_MS;
            MinimumTimeToProcessRequest_MS = _MinimumTimeToProcessRequest_MS;
        }
    }

    class SlaveIORetries
    {
        /// <summary>период повтора транзакции Modbus в случае ошибочного ответа на предыдущую (мс)</summary> 
        public readonly int RetryPeriod_MS = 500;
        /// <summary>максимальное кол-во повторов транзакции Modbus в случае получения ответа с кодом 2 (ну или 1?) (слейв вернул "ошибочный регистр данных")</summary> 
        public readonly int MaxRetries_IfDeviceFailure = 1;
        /// <summary>максимальное кол-во повторов транзакции Modbus в случае получения ответа с кодом 5 (слейв функцию выполняет, но подвисает - например, идет запись в ЕЭППЗУ) (несовместим со слейвами "ПИТОМЕЦ")</summary> 
        public readonly int MaxRetries_IfAcknowledge = 1;
        /// <summary>максимальное кол-во повторов транзакции Modbus в случае получения ответа с кодом 6 (завис слейв, процессор перегружен и т.д.)</summary> 
        public readonly int MaxRetries_IfDeviceBusy = 1;
        /// <summary>максимальное кол-во повторов транзакции Modbus в случае получения ответа с кодом 8 (слейв вернул "ошибка четности")</summary> 
        public readonly int MaxRetries_IfParityError = 1;
        /// <summary>максимальное кол-во повторов транзакции Modbus в случае отсутствия ответа на запрос в течение MaxWaitAnswer_MS</summary> 
        public readonly int MaxRetries_IfNoAnswer = 1;
        /// <summary>максимальное кол-во повторов транзакции Modbus в случае получения поврежденного ответа</summary> 
        public readonly int MaxRetries_IfAnswerDamage = 1;

        public SlaveIORetries(int _RetryPeriod_MS, int _MaxRetries_IfDeviceFailure, int _MaxRetries_IfAcknowledge, int _MaxRetries_IfDeviceBusy,
            int _MaxRetries_IfParityError, int _MaxRetries_IfNoAnswer)
        {
            RetryPeriod_MS = _RetryPeriod_MS;
            MaxRetries_IfDeviceFailure = _MaxRetries_IfDeviceFailure;
            MaxRetries_IfAcknowledge = _MaxRetries_IfAcknowledge;
            MaxRetries_IfDeviceBusy = _MaxRetries_IfDeviceBusy;
            MaxRetries_IfParityError = _MaxRetries_IfParityError;
            MaxRetries_IfNoAnswer = _MaxRetries_IfNoAnswer;
        }
    }

    class SlaveIOCounters
    {
        /// <summary>общее кол-во транзакций</summary>
        public int AllTransactionCnt;

        /// <summary>общее кол-во запросов Modbus, на которые не получено ответа</summary>
        public int NoAnswerCnt_All;
        /// <summary>кол-во запросов Modbus, на которые не получено ответа с момента последнего завершения ModbusMsg</summary>
        public int NoAnswerCnt_Last;

        /// <summary>общее кол-во ответов на запросы Modbus, не прошедших проверку контрольной суммы</summary>
        public int BadAnswerCnt_All;
        /// <summary>кол-во ответов на запросы Modbus, не прошедших проверку контрольной суммы с момента последнего завершения ModbusMsg</summary>
        public int BadAnswerCnt_Last;

        /// <summary>общее кол-во ответов на запросы Modbus, содержащих исключение (код6 - слейв занят, код2 и -5 - неверный параметр и т.д.)</summary>
        public int AnswerWithProtoExceptionCnt_All;
        /// <summary>кол-во ответов на запросы Modbus, содержащих исключение (код6 - слейв занят, код2 и -5 - неверный параметр и т.д.) с момента последнего завершения ModbusMsg</summary>
        public int AnswerWithProtoExceptionCnt_Last;

        /// <summary>общее кол-во ответов на запросы Modbus, содержащих прочие ошибки, в том числе ошибки передачи/приема - неверная длина запроса, переполнение буфера и т.п.</summary>
        public int AnswerWithProtoErrorCnt_All;

        public void Reset_LastCounters()
        {
            NoAnswerCnt_Last = 0;
            BadAnswerCnt_Last = 0;
            AnswerWithProtoExceptionCnt_Last = 0;
        }
    }

    class HPTask_ReadGroupOfVariables : HighPriorityTask
    {
        public GroupOfVariables GroupOfVariables;

        SlaveDevice_UniModbus srcSlaveRef;

        readonly int m_MaxRetriesHPTr = 5;

        public HPTask_ReadGroupOfVariables(SlaveDevice_v3 src, GroupOfVariables grpVar, object tag = null)
            : base(src, tag)
        {
            srcSlaveRef = src as SlaveDevice_UniModbus;
            this.GroupOfVariables = grpVar;
        }

        /// <summary>
        /// записывает в буффер передачи сообщения ModBus
        /// </summary>
        /// <param name="sndBuf">буффер передачи сообщений ModBus</param>
        /// <param name="trNumber">текущий номер "под-транзакции"</param>
        /// <param name="_MaxWaitAnswer_MS">таймаут ответа в миллисекундах</param>
        /// <param name="_FirstAnswerBlockSize">количество байт в первом блоке ответа</param>
        /// <returns>количество байт в записанном сообщении</returns>
        public override int WriteCommandToSndBuf(long globalTickMS, int trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
        {
            trDescr = null;
            _MaxWaitAnswer_MS = srcSlaveRef.IOTimingsAndRetries.MaxWaitAnswer_MS;
            int packetSize = 0;
            _FirstAnswerBlockSize = 0;
            if (trNumber < 0) trNumber = 0;
            bool makeIsOk = srcSlaveRef.MakeADU_ForUpdateObject(globalTickMS, sndBuf, ref packetSize, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize, GroupOfVariables);

            trDescr = "Внеочередное чтение группы " + (String.IsNullOrEmpty(GroupOfVariables.GroupName) ? GroupOfVariables.GroupID.ToString() : GroupOfVariables.GroupName);

            if (makeIsOk)
                return packetSize;
            else
                return 0;
        }

        /// <summary>
        /// Обрабатывает ответ от устройства - обычно вызывает "StatValues.---" и записывает в GroupOfVariables.LastTransactionResult
        /// </summary>
        public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
        {
            TransactionResult readTrRes = TransactionResult.Undefined;
            if (receivedBytes == 0) readTrRes = TransactionResult.NoAnswer;
            if (newTrNumber == 0)
                readTrRes = srcSlaveRef.LoadDataFromBuf_TSAFE(GroupOfVariables, globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);

            if (readTrRes == TransactionResult.Done)
            {
                m_retryCnt = 0;
                if (newTrNumber == 0) newTrNumber = -1; // все завершено
            }
            else if (readTrRes != TransactionResult.Undefined)
            {
                m_retryCnt++;
                if (m_retryCnt >= m_MaxRetriesHPTr) newTrNumber = -1; // все завершено, но данные не получили 
            }
            GroupOfVariables.LastTransactionResult = readTrRes;

            return readTrRes;
        }
    }

    class HPTask_WriteSingleVariable : HighPriorityTask
    {
        public readonly ASlaveVariable VarToWrite;
        public readonly object NewValueObj;
        readonly string m_PasswordStr;

        public string PasswordStr { get { return m_PasswordStr; } }

        ASlaveVariable m_PasswordVar;

        public ASlaveVariable PasswordVar { get { return m_PasswordVar; } }

        protected SlaveDevice_UniModbus m_ModbusSlave;

        public int aduIsMaked { get; set; }

        public HPTask_WriteSingleVariable(SlaveDevice_v3 slaveRef, ASlaveVariable varToWrite, object newValueObj, string passwordStr, object tag)
            : base(slaveRef, tag)
        {
            m_ModbusSlave = slaveRef as SlaveDevice_UniModbus;
            VarToWrite = varToWrite;
            NewValueObj = newValueObj;
            m_PasswordStr = passwordStr;
            m_PasswordVar = varToWrite.PasswordVariableForWriteGroup;
            if ((m_PasswordVar == null) && (varToWrite.OwnerGroup != null)) m_PasswordVar = varToWrite.OwnerGroup.PasswordVariableForWriteGroup;
        }

        public override int WriteCommandToSndBuf(long globalTickMS, int trNumber, byte[] sndBuf, out int _MaxWaitAnswer_MS, out int _FirstAnswerBlockSize, out string trDescr)
        {
            trDescr = null;
            _MaxWaitAnswer_MS = TaskSource.IOTimingsAndRetries.MaxWaitAnswerWrite_MS;
            int packetSize = 0;
            _FirstAnswerBlockSize = 0;
            if (trNumber < 0) trNumber = 0;

            if ((m_PasswordStr == null) || (m_PasswordVar == null))
                if (trNumber == 0)
                    trNumber++;

            switch (trNumber)
            {
                case 0:
                    packetSize = m_ModbusSlave.MakeADU_WriteVariable_x10(
                        m_PasswordStr,
                        m_PasswordVar, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);

                    trDescr = "Запись пароля...";
                    break;
                case 1:
                    packetSize = m_ModbusSlave.MakeADU_WriteVariable_x10(NewValueObj, VarToWrite, sndBuf, ref _MaxWaitAnswer_MS, ref _FirstAnswerBlockSize);
                    if (packetSize == 0)
                        packetSize = -1;
                    trDescr = "Запись значений...";
                    break;
            }
            return packetSize;
        }

        public override TransactionResult ProcessAnswer(long globalTickMS, ref int newTrNumber, byte[] sndBuf, int sendedBytes, byte[] rcvBuf, int receivedBytes)
        {
            TransactionResult trResult = TransactionResult.Undefined;
            if (receivedBytes == 0 && sendedBytes != 0) trResult = TransactionResult.NoAnswer;

            if ((m_PasswordStr == null) || (m_PasswordVar == null))
                if (newTrNumber == 0)
                    newTrNumber++;
            switch (newTrNumber)
            {
                case 0:
                    trResult = TaskSource.LoadDataFromBuf_TSAFE(m_PasswordVar, globalTickMS,
                        sndBuf, sendedBytes, true, rcvBuf, receivedBytes);

                    if (trResult == TransactionResult.ProtocolException) newTrNumber = -1;  //  ошибка в пароле - дальше не продолжаем
                    break;
                case 1:
                    trResult = TaskSource.LoadDataFromBuf_TSAFE(VarToWrite,
                        globalTickMS, sndBuf, sendedBytes, true, rcvBuf, receivedBytes);
                    break;
                default:
                    newTrNumber = -1;
                    break;
            }

            if (trResult == TransactionResult.Done)
            {
                m_retryCnt = 0;
                if (newTrNumber == 1)
                    newTrNumber = -1; // все завершено
                else newTrNumber++; // переход к следующему шагу
            }
            else if (trResult != TransactionResult.Undefined)
            {
                m_retryCnt++;
                if (m_retryCnt >= 2) newTrNumber = -1; // все завершено, но данные не получили и дальше попытки нет
            }

            return trResult;
        }
    }
}
