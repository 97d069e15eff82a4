/*
 * System action codes numbered from 1, so 0 matches no member.
 */
namespace GALDELIX.AccessControl
{
    internal enum Events_SystemActionCode
    {
        SWLoading_Start = 1,
        SWLoading_End,
        SWWorkDone,
        CriticalSystemError
    }
}
