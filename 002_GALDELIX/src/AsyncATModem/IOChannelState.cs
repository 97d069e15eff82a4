/*
 * States of an I/O channel, from connecting through disconnecting, broken and error.
 */
namespace AsyncATModem {
    enum IOChannelState { 
        Undefined, 
        Connecting, 
        Connected, 
        Disconnecting, 
        Disconnected, 
        Broken, 
        Error 
    }
}
