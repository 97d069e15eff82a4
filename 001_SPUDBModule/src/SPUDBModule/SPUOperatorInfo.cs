using System;
using SPU3Data;

namespace SPUDBModule
{
    /// <summary>
    ///    РАСШИРЕНИЕ ДЛЯ ТАБЛИЦЫ ОПЕРАТОРОВ
    /// </summary>
    internal class SPUOperatorInfo
    {
        private const int C_VER01_RawDataSize = 1024;
        private const byte C_VER01_Byte = 0x01;

        /// <summary>
        ///    БИНАРНЫЕ ДАННЫЕ - ДОП ИНФОРМАЦИЯ ПО ОПЕРАТОРУ
        /// </summary>
        public int Operator_AFlags;     /* A флаги [NULLABLE] 24 - 27 биты - уровень доступа  0:7 - флаги на уровне уровня доступа*/
        public string OperatorLogin;
        public byte[] OperatorInfoRAW;        /* внутреннее представление для данных по оператору [NULLABLE]*/
        public byte[] OperatorPwdHash;        /* хэш значение от строки пароля*/
        public Int32 Operator_Id = -1;          /* внутренний ID автоматический, быстрый доступ по специальному ADO.NET */
        public bool Enabled;                      /* активное/не активное состояние оператора  */

        public ARightsGroups RightsGroup
        {
            get
            {
                ARightsGroups retVal = ARightsGroups.Dispatcher;
                // A negative value means no valid group is stored, so Dispatcher is returned.
                if (Operator_AFlags >= 0)
                {
                    ARightsGroups tmpval;
                    // Bits 24-27 hold the group. 0x03000005 gives group 3. TryParse accepts any
                    // numeric string, even one with no named member.
                    if (!Enum.TryParse(((Operator_AFlags >> 24) & 0xf).ToString(), out tmpval))
                        tmpval = ARightsGroups.Dispatcher;
                    retVal = tmpval;
                }
                return retVal;
            }
            set
            {
                // Keeps the low 24 flag bits and replaces the group bits.
                Operator_AFlags = (Operator_AFlags & 0xffffff) | (((int)value) << 24);
            }
        }

        public ARightsFlags RigthsFlags
        {
            get
            {
                ARightsFlags retVal = ARightsFlags.NoAccess;

                // A negative value means no valid flags are stored, so NoAccess is returned.
                if (Operator_AFlags >= 0)
                {
                    ARightsFlags tmpval;
                    // The low 24 bits hold the flags. 0x03000005 gives flags 5.
                    if (!Enum.TryParse((Operator_AFlags & 0xffffff).ToString(), out tmpval))
                        tmpval = ARightsFlags.NoAccess;
                    retVal = tmpval;
                };

                return retVal;
            }
            set
            {

                // Keeps only the group bits 24-27 and clears bits 28-31.
                Operator_AFlags = (Operator_AFlags & 0x0f000000) | (((int)value) & 0x00ffffff);
            }
        }

        public bool RightFlagsEnabled(ARightsFlags flags)
        {
            // A zero value grants nothing, even when the flags asked for are zero.
            if (Operator_AFlags == 0)
                return false;

            // True only if every requested bit is set. A request for 0x06 on 0x04 returns false.
            return (Operator_AFlags & (int)flags) == (int)flags;
        }

    }



}
