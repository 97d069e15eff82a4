/*
 * SIM card status, with three local states first and then the statuses whose Description text
 * names the password the ME awaits, or none for READY. The Description attributes give readable
 * text for the coded values.
 */
using System.ComponentModel;

namespace AsyncATModem {
    enum SimCardStatusEnum {
        /// <summary>
        /// NoSIM and UndefinedError take the implicit values 1 and 2, so they sit just below READY
        /// at 3, and a member inserted after them would share READY's value 3.
        /// </summary>
        Undefined = 0, NoSIM, UndefinedError, 

        [Description("ME is not pending for any password")]
        READY = 3,

        [Description("ME is waiting SIM PIN to be given")]
        SIM_PIN = 4,

        [Description("ME is waiting SIM PUK to be given")]
        SIM_PUK = 5,

        [Description("ME is waiting phone-to-SIM card password to be given")]
        PHSIM_PIN = 6,

        [Description("ME is waiting phone-to-very first SIM card password to be given")]
        PHFSIM_PIN = 7,

        [Description("ME is waiting phone-to-very first SIM card unblocking password to be given")]
        PHFSIM_PUK = 8,

        /// <summary>
        /// Numbering jumps from 8 to 17 here, so the values 9 through 16 match no member, and such
        /// a value cast to this enum has no name.
        /// </summary>
        [Description(" ME is waiting SIM PIN2 to be given")]
        SIMPIN2 = 17,

        [Description("ME is waiting SIM PUK2 to be given")]
        SIMPUK2 = 18,

        [Description("ME is waiting network personalization password to be given")]
        PHNET_PIN = 19,

        [Description("ME is waiting network personalization unblocking password to be given")]
        PHNET_PUK = 20,

        [Description("ME is waiting network subset personalization password to be given")]
        PHNETSUB_PIN = 21, 

        [Description("ME is waiting network subset personalization unblocking password to be given")]
        PHNETSUB_PUK = 22,

        [Description("ME is waiting service provider personalization password to be given")]
        PHSP_PIN = 23,

        [Description("ME is waiting service provider personalization unblocking password to be given")]
        PHSP_PUK = 24, 

        [Description("ME is waiting corporate personalization password to be given")]
        PHCORP_PIN = 25, 

        [Description("ME is waiting corporate personalization unblocking password to be given")]
        PHCORP_PUK = 26, 

        [Description("ME is waiting Multi Country Lock password to be given")]
        PHMCL_PIN = 27
    }
}
