using System;
using System.Linq;
using System.Collections.Generic;

namespace GALDELIX.DataIO
{
    /// <summary>
    /// Данные, задачи записи.
    /// </summary>
    /// <created>10.06.2024</created>
    /// <changed>29.08.2024</changed>
    internal class SubGroupWriteTask : SubGroupBaseTask
    {
        /// <summary>
        /// Конструктор сразу с проверкой смещения для адресов.
        /// </summary>
        /// <param name="_FirstLinAddress">Первый линейный адрес. Выравнивание под 64 до ушло выше по стеку.</param>
        /// <param name="_LastLinAddress">Последний линейный адрес.</param>
        /// <param name="varsValues">Переменные &amp; значения или для отправки в вызывающую функцию.</param>
        public SubGroupWriteTask(UInt32 _FirstLinAddress, UInt32 _LastLinAddress, List<Object> varsValues)
            : base(_FirstLinAddress, _LastLinAddress)
        {
            Values = varsValues == null ? new List<Object>() : varsValues;
        }

        /// <summary>
        /// Список значений (то, что хотят загрузить).
        /// </summary>
        public List<Object> Values;

        /// <summary>
        /// Статическая функция получения задэй на запись данных из массива переменных с соответствующими значениями 
        /// (может быть получено несколко задач и в случае превышения допустимого размера транзакции Modbus).
        /// </summary>
        /// <param name="slaveRef">Ведомое устройство - ссылка.</param>
        /// <param name="newVarsAndValues">Новые переменные и их значения.</param>
        /// <param name="toWriteVarsAndValues_Processed">Переменные для записи и значения после обработки</param>
        /// <returns>Список задач/подгрупп задач.</returns>
        public static IList<SubGroupWriteTask> GetSubgroupsFromListOfVariables(
            SlaveDevice_v3 slaveRef,
			IList<KeyValuePair<ASlaveVariable, Object>> newVarsAndValues,
            out IList<KeyValuePair<ASlaveVariable, Object>> toWriteVarsAndValues_Processed)
        {
            List<SubGroupWriteTask> res = new List<SubGroupWriteTask>();
			toWriteVarsAndValues_Processed = new List<KeyValuePair<ASlaveVariable, Object>>();

            //---------
            SortedSet<UInt32> res_I = new SortedSet<UInt32>();

            //составляем список используемых адресов для записи
            for (int v = 0; v < newVarsAndValues.Count; v++)
            {
                // Only writable variables with a non-null value take part; all others are left out
                // of both the address set and the processed list.
                if (newVarsAndValues[v].Key.CanWrite &&
                    newVarsAndValues[v].Value != null)
                {
					// Cells needed by the variable, rounded up: DataSize 5 with CellSizeBytes 2
					// gives 2 + 1 = 3 cells.
					UInt32 varDataLength = (UInt32)newVarsAndValues[v].Key.DataSize / newVarsAndValues[v].Key.CellSizeBytes + (UInt32)(newVarsAndValues[v].Key.DataSize % newVarsAndValues[v].Key.CellSizeBytes == 0 ? 0 : 1);
					toWriteVarsAndValues_Processed.Add(new KeyValuePair<ASlaveVariable, Object>(newVarsAndValues[v].Key, newVarsAndValues[v].Value));
                    for (UInt32 c = 0; c < varDataLength; c++)
                    {
                        res_I.Add(newVarsAndValues[v].Key.LinearBeginAddress + c);
                    }
                }
            }

            //формируем группы задач
            if (res_I.Count != 0)
            {
                // SortedSet keeps addresses ascending and unique, so two variables sharing a cell
                // add it once and gaps are easy to spot.
                UInt32[] lin_addr_sorted = res_I.ToArray();

                UInt32 begin_index = lin_addr_sorted[0];
                // Each step either closes a block at a gap, closes it at the size limit, or
                // extends it; the last open block is added after the loop.
                for (Int32 i = 1; i < lin_addr_sorted.Length; i++)
                {
                    //если адреса не идут подряд
                    if (lin_addr_sorted[i - 1] + 1 != lin_addr_sorted[i])
                    {
                        //формируем группу
                        res.Add(new SubGroupWriteTask(begin_index, lin_addr_sorted[i - 1], null));
                        begin_index = lin_addr_sorted[i];
                    }
                    else
                    {
                        //если размер группы превысил максимум
                        if ((Int32)(lin_addr_sorted[i - 1] - begin_index + 1) >= slaveRef.MaxCellsToWrite_OneTransaction((UInt16)(begin_index >> 16)))
                        {
                            // The cut point is moved back so that a variable straddling it is not
                            // split between two transactions.
                            UInt32 lastSGaddr = lin_addr_sorted[i - 1];
                            for (Int32 v = 0; v < newVarsAndValues.Count; v++)
                            {
                                if (newVarsAndValues[v].Key.LinearBeginAddress > begin_index)
                                {
                                    if (lastSGaddr >= newVarsAndValues[v].Key.LinearBeginAddress)
                                    {
                                        if (lastSGaddr < newVarsAndValues[v].Key.LinearLastAddress)
                                        {
                                            // The block then ends at the address just before
                                            // the straddling variable.
                                            lastSGaddr = newVarsAndValues[v].Key.LinearBeginAddress - 1;
                                        }
                                    }
                                }
                            }
                            //формируем группу
                            res.Add(new SubGroupWriteTask(begin_index, lastSGaddr, null));
                            // The next block starts right after the cut; if the cut address is
                            // first or last in the array, the current address is used instead.
                            Int32 _i = Array.IndexOf(lin_addr_sorted, lastSGaddr);
                            if (_i > 0 && _i < lin_addr_sorted.Length -1)
                            {
                                begin_index = lin_addr_sorted[_i + 1];
                            }
                            else
                            {
                                begin_index = lin_addr_sorted[i];
                            }
                        }
                    }
                }
                // Adds the block still open when the loop ends; with a single address this is the
                // only block.
                if (begin_index <= lin_addr_sorted[lin_addr_sorted.Length - 1])
                    res.Add(new SubGroupWriteTask(begin_index, lin_addr_sorted[lin_addr_sorted.Length - 1], null));

                //формируем список переменных для каждой группы
                for (Int32 i = 0; i < res.Count; i++)
                {
                    // Variables are assigned to each block by range test, so the same filter as
                    // above (non-null value, writable) is repeated here.
                    for (Int32 v = 0; v < newVarsAndValues.Count; v++)
                    {
                        UInt32 varDataLength = (UInt32)newVarsAndValues[v].Key.DataSize / newVarsAndValues[v].Key.CellSizeBytes + (UInt32)(newVarsAndValues[v].Key.DataSize % newVarsAndValues[v].Key.CellSizeBytes == 0 ? 0 : 1);
                        if (newVarsAndValues[v].Value != null)
                        {
                            if (newVarsAndValues[v].Key.CanWrite)
                            {
                                if (newVarsAndValues[v].Key.LinearBeginAddress >= res[i].FirstAddress)
                                {
                                    // A variable is placed in a block only if all its cells lie
                                    // inside it; one that crosses a block edge goes into no block.
                                    if (newVarsAndValues[v].Key.LinearBeginAddress + varDataLength <= res[i].EndAddress)
                                    {
                                        res[i].ListOfVariablesRef.Add(newVarsAndValues[v].Key);
                                        res[i].Values.Add(newVarsAndValues[v].Value);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Returns null, not an empty list, when nothing is writable.
            if (res.Count != 0)
            {
                return res;
            }
            return null;
        }

        /// <summary>
        /// Сброс битов результата транзакции для всех переменных.
        /// </summary>
        internal void Reset()
        {
            // Resets the transaction result of each variable in this task.
            for (int i = 0; i < ListOfVariablesRef.Count; i++)
            {
                ListOfVariablesRef[i].Reset();
            }
        }

        /// <summary>
        /// Загрузка данных в массив байтов с проверкой корректности замещения.
        /// Проверка заключается в нахождении каждого байта в пределах передачи
        /// один раз. Записанные в 1 байт переменные не зачитываются.
        /// </summary>
        /// <param name="buf">Массив данных для передачи.</param>
        /// <param name="dataOffset">Смещение данных в буфере.</param>
        /// <returns>Если загрузка прошла успешна - вернёт <i>true</i>, иначе <i>false</i>.</returns>
        public bool TryWriteDataToBuffer(byte[] buf, Int32 dataOffset)
        {
            Int32 inCnt = 0;
            if (ListOfVariablesRef.Count != 0)
            {
                if (ListOfVariablesRef.Count == Values.Count)
                {
                    Object processedVal;
                    UInt32 endAddress = EndAddress;
                    // One counter per cell of the block; after packing, every counter must be
                    // non-zero.
                    Byte[] dataChecker = new Byte[endAddress - FirstAddress];

                    for (Int32 i = 0; i < ListOfVariablesRef.Count; i++)
                    {
                        // The available length leaves two bytes at the end of the buffer outside
                        // the data area.
                        Int32? relOffset = ListOfVariablesRef[i].GetDataOffsetInBuffer(FirstAddress, buf, dataOffset, (UInt32)buf.Length - 2 - (UInt32)dataOffset);
                        Boolean loadRes = false;
                        if (relOffset.HasValue)
                        {
                            // String values go through the formatted parser; any other type is
                            // loaded directly.
                            if (Values[i] is String)
                            {
                                loadRes = ListOfVariablesRef[i].TryLoadFormattedValueAndWriteToBuf((String)Values[i], buf, relOffset.Value, out processedVal);
                            }
                            else
                            {
                                loadRes = ListOfVariablesRef[i].TryLoadValueAndWriteToBuf(Values[i], buf, relOffset.Value);
                            }
                        }

                        if (relOffset.HasValue &&
                            Values[i] != null)
                        {
                            if (loadRes)
                            {
                                UInt32 interim = ListOfVariablesRef[i].GetQuantityOfCells();
                                for (UInt32 c = 0; c < interim; c++)
                                {
                                    // Marks each cell the variable filled; overlapping variables
                                    // raise a counter above one without causing a failure.
                                    dataChecker[ListOfVariablesRef[i].LinearBeginAddress + c - FirstAddress]++;
                                }
                                inCnt++;
                            }
                        }
                    }
                    for (Int32 i = 0; i < dataChecker.Length; i++)
                    {
                        if (dataChecker[i] == 0)
                        {
                            // Any cell left uncovered forces a count mismatch, so the result is
                            // false.
                            inCnt = 0;//ERROR
                            break;
                        }
                    }
                }
            }
            // True only when every variable loaded and all cells are covered; an empty variable
            // list also returns true since 0 equals 0.
            return inCnt == ListOfVariablesRef.Count;
        }
    }
}
