/*
 * User action codes numbered from 1: logout, login results, and form open and close.
 */
namespace GALDELIX.AccessControl
{
    internal enum Events_UserActionCode
    {
        UserLogout = 1,
        UserLoginOK,
        UserLoginFAIL,
        FormOpened,
        FormClosed
    }
}
