namespace GALDELIX.AccessControl
{
    /// <summary>Bounds of UserInfo.UserLevel: 0 is the autologin/root level, 15 the developer's, the highest.</summary>
    internal enum UserLevel { Root = 0, Developer = 15 }
}
