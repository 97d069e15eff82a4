namespace GALDELIX.DataIO
{
    /// <summary>Texts shared by the device maps.</summary>
    internal static class VariablesStringsResourcesOwner
    {
        public const string SuperScriptDigit3 = "³";
    }
}
