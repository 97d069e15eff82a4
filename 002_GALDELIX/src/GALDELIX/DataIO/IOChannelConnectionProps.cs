using System;

namespace GALDELIX.DataIO
{
	/// <summary>
	/// IO connection properties.
	/// </summary>
	/// <created>27.08.2024</created>
	/// <changed>28.09.2024</changed>
	internal class IOChannelConnectionProps
	{
		/// <summary>
		/// Connection string.
		/// </summary>
		public readonly String ConnectionStr;

		/// <summary>
		/// Connection is an incoming connection.
		/// </summary>
		public readonly Boolean IsIncomingConnection;

		/// <param name="_ConnectionStr">Connection string</param>
		/// <param name="_IsIncomingConnection">Connection incoming</param>
		public IOChannelConnectionProps(String _ConnectionStr, Boolean _IsIncomingConnection)
		{
			// Both values are fixed at construction; readonly fields cannot change afterwards.
			ConnectionStr = _ConnectionStr;
			IsIncomingConnection = _IsIncomingConnection;
		}
	}
}
