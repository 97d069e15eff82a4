/*
 * Event category, where NotSet is 0, then user, system and settings events.
 */
namespace GALDELIX.AccessControl
{
    internal enum EventTypeEnum
    {
        NotSet = 0,
        Event_User,
        Event_System,
        Event_Settings
    }
}
