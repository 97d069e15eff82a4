using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using GALDELIX.IOChannels;
using System.Xml.Serialization;
namespace GALDELIX.DataIO
{
    #region CLASS_EventsArgs
    /// <summary>
    /// Outcome of one transaction or auto-update pass; Undefined also means a subgroup did not
    /// fail, so the read goes on.
    /// </summary>
    public enum TransactionResult
    {
        Undefined,
        ServerError,
        NoConnection,
        TaskLifeTimeout,
        Done,
        ChannelNotReady,
        NoAnswer,
        ProtocolException,
        Cancelled 
    }
    #endregion
}
