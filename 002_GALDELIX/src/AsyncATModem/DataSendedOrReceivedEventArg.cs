using System;
using System.IO.Ports;

namespace AsyncATModem
{
	/// <summary>Информация об отправленных или принятых данных.</summary>
	internal class DataSendedOrReceivedEventArg : System.EventArgs
	{
		/// <summary>Метка времени.</summary>
		public readonly TimeSpan TsTick;

		/// <summary>Отправленные или принятые данные.</summary>
		public readonly DataDirection		Direction;

		/// <summary>Данные в виде строки.</summary>
		public readonly string				DataStr;

		/// <summary>Процент отправленных данных или 100% если принято.</summary>
		public readonly int					Progress100;

		public DataSendedOrReceivedEventArg(TimeSpan _TsTick, DataDirection _Direction, string _DataStr, int _Progress100)
		{
			// Progress100 is a percentage; a received block always reports 100.
			TsTick = _TsTick;
			Direction = _Direction;
			DataStr = _DataStr;
			Progress100 = _Progress100;
		}
	}
}
