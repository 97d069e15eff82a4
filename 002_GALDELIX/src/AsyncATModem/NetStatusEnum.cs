/*
 * Network registration status with values 0 to 5, each with Description text. Values 1 and 5 are
 * the registered states, 0, 2 and 3 are unregistered, and 4 is unknown.
 */
using System.ComponentModel;

namespace AsyncATModem {
    
    enum NetStatusEnum {
        [Description("not registered, ME is not currently searching a new operator to register to")]
        NoReg_NoSearch = 0, 
        [Description("registered, home network")]
        RegInHomeNet = 1,
        [Description("not registered, but ME is currently searching a new operator to register to")]
        NoReg_InSearch = 2,
        [Description("registration denied")]
        RegistrationDenied = 3, 
        [Description("unknown")]
        Undefined = 4, 
        [Description("registered, roaming")]
        Roaming = 5 
    }
}
