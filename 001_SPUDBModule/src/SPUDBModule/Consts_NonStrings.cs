/*
 * Packs a rights group and a fixed flag set for that group into one int: the group's numeric value
 * is shifted into the top byte, and the group's flags fill the lower bits.
 */
using SPU_33.CommonTypes;
using SPU_33.CommonTypes.Globalization;
using System.Security.Cryptography;
using System.Windows.Forms;
using GALDELIX;
namespace SPUDBModule
{
    class Consts_NonStrings
    {
        public static int S_GetIntRightsFlagsByGroup (ARightsGroups grp)
        {
            var rfInt = 0;
            switch (grp)
            {
                case ARightsGroups.Developer:
                    rfInt = 0x707FFFFF;
                    break;
                case ARightsGroups.Initializer:
                    rfInt = 0x50007A;
                    break;
                case ARightsGroups.Reserved_5:
                    rfInt = 0x500063;
                    break;
                case ARightsGroups.SPUAdmin:
                    rfInt = 0x25;
                    break;
                case ARightsGroups.Dispatcher:
                    rfInt = 0x22;
                    break;
                case ARightsGroups.Operator:
                    rfInt = 0x6A;
                    break;
                case ARightsGroups.SuperOperator:
                    rfInt = 0x2F;
                    break;
                default:
                    break;
            }           
            // The mask 0x70FFFFFF clears bits 24–27 and bit 31 of the flag set before the group
            // byte is OR-ed in; bits 28–30 of the flags can still overlap the group byte. A group
            // without a case keeps rfInt at 0, so the result holds only the group byte.
            return ((int)grp << 24) | (rfInt & 0x70FFFFFF);
        }
    }
}
