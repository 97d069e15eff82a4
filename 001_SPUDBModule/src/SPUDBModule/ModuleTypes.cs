using System;
using System.Collections.Generic;

namespace SPUDBModule
{
    /// <summary> Режим поверки счётчика (номер режима; 0 - не задан) </summary>
    public enum CheckModeEnum : byte
    {
        Undefined = 0,
        /// <summary> Рабочий объём с приведением к температуре </summary>
        Mode2_Vwork_corrT = 2,
        /// <summary> Рабочий объём с приведением к T и постоянными P и Zk </summary>
        Mode3_Vwork_corrT_consts_P_Zk = 3,
        /// <summary> Объём при стандартных условиях </summary>
        Mode4_Vstd = 4,
    }

    /// <summary> Способ расчёта коэффициента сжимаемости (режим 4) </summary>
    public enum CalcZk_MethodEnum : byte
    {
        /// <summary> Постоянный Zk из входных данных (значение по умолчанию) </summary>
        Const_Zk = 0,
        GERG91_mod = 1,
        Nx19_mod = 2,
    }

    /// <summary> Параметры СПУ, по которым в точке ведётся статистика (хранится байтом в RAW точки) </summary>
    public enum SpuParamsID : byte
    {
        F = 1,
        Pabs = 2,
        Pizb = 3,
        Qc = 4,
        Qw = 5,
        Temperature = 6,
    }

    /// <summary> Группа прав оператора (биты 24-27 флагов доступа) </summary>
    public enum ARightsGroups
    {
        Developer = 3,
        Initializer = 4,
        Reserved_5 = 5,
        SPUAdmin = 6,
        Dispatcher = 7,
        Operator = 8,
        SuperOperator = 9,
    }

    /// <summary> Флаги прав оператора (младшие 24 бита флагов доступа) </summary>
    [Flags]
    public enum ARightsFlags
    {
        NoAccess = 0,
    }

    /// <summary> Накопление хэша записей базы данных </summary>
    public interface ISPUHashCalc
    {
        byte[] CloneHashValue();
        void ResetHashCalc();
        void UpdateDataHash(string s);
        void UpdateDataHash(byte[] buf, int offset, int length);
        void UpdateDataHash(byte[] buf);
        void UpdateDataHash_Byte(byte x);
        void UpdateDataHash_Int32(int x);
        void UpdateDataHash_Int64(long x);
        void UpdateDataHash_Float32(float x);
        void UpdateDataHash_Float64(double x);
    }

    /// <summary> Тип счётчика: диапазон расхода и допускаемая погрешность по поддиапазонам </summary>
    public class CounterTypeInfo
    {
        public int DeviceTypeID = -1;
        public string DeviceTypeName;
        /// <summary> Расход, м³/ч </summary>
        public decimal FlowSpeedMin;
        public decimal FlowSpeedMax;
        /// <summary> Начало поддиапазона расхода (м³/ч) → допускаемая относительная погрешность, % </summary>
        public SortedList<decimal, decimal> RatioErrorByFlowSpeed = new SortedList<decimal, decimal>();

        public override string ToString()
        {
            return DeviceTypeName;
        }
    }
}

// Named by the module's using directives only.
namespace SPU3Data
{
}

namespace SPU3DBModule_ClassesExtension
{
}

namespace SPUDBModule.EventLogging
{
}

namespace SPU_33.CommonTypes.Globalization
{
}

namespace GALDELIX.UtilityLibCommon
{
}
