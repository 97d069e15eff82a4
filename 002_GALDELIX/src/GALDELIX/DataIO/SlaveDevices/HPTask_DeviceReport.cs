namespace GALDELIX.DataIO.SlaveDevices
{
	// ========================
	/// <summary>
	/// УСТРОЙСТВО, ПРЕДОСТАВЛЯЮЩЕЕ ОТЧЕТ ОБ ИНФОРМАЦИИ О СЕБЕ
	/// </summary>
	public abstract class HPTask_DeviceReport : HPTask_Base
	{
		/// <summary>
		/// Имя устройства
		/// </summary>
		public abstract string DeviceName { get; }
		/// <summary>
		/// Серийный (НЕ НОМЕР!) вычислителя
		/// </summary>
		public abstract string DeviceSerialNum { get; }
		/// <summary>
		/// FIRMWARE МЗЧ
		/// </summary>
		public abstract string DeviceMtrFWVer { get; }
		/// <summary>
		/// FIRMWARE МНЗЧ
		/// </summary>
		public abstract string DeviceNonMtrFWVer { get; }

		// ======================
		/// <summary>
		/// ОТЧЕТ об информации об устройстве
		/// </summary>
		/// <param name="src">источник данных .. SlaveDevice_UniModbus</param>
		/// <param name="trBeginCallback">функция обратного вызова при старте транзакции</param>
		/// <param name="trDoneCallback">функция обратного вызова при окончании транзакции</param>
		/// <param name="tag">что угодно</param>
		public HPTask_DeviceReport(
			AsyncProc_SlaveDevice src,
			TransactionBeginEventDLG trBeginCallback,
			TransactionDoneEventDLG trDoneCallback,
			object tag = null
			):base(src, trBeginCallback, trDoneCallback, tag)
		{
			// Both standard transaction reports are turned off, so derived report tasks log only
			// what they write themselves.
			EnableStandartReport_TrDone = false;
			EnableStandartReport_TrBegin = false;
		}
	}

}
