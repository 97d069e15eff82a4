namespace GALDELIX.DataIO
{
    /// <summary>
    /// A Modbus-TCP frame received by the gateway (UniversalMasterDevice as a TCP server) that a
    /// device implementing IModbusTCPSupport forwards on its channel; the answer goes back to Caller.
    /// </summary>
    internal abstract class HPTask_TransactionFromTcpGateway : HighPriorityTask
    {
        public object Caller;
        public byte[] RawData_Received;
        public byte[] RawData_Answer;

        protected HPTask_TransactionFromTcpGateway(SlaveDevice_v3 src, object caller, TransactionDoneEventDLG trDoneCallback)
            : base(src, null, null, trDoneCallback)
        {
            Caller = caller;
        }
    }
}
