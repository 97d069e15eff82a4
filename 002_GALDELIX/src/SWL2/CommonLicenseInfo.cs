using System;

namespace SWL2
{
    /// <summary>
    /// What ActivationCheckerX decoded from an activation record: owner names, whether the start is
    /// allowed and why, configuration flags, validity period, host names and salt.
    /// </summary>
    internal sealed class CommonLicenseInfo
    {
        public readonly string Name;
        public readonly bool IsActivated;
        public readonly string ResultMessage;
        public readonly object Reserved;
        public readonly uint Config;
        public readonly string Name2;
        public readonly DateTime ValidFrom;
        public readonly DateTime ValidTo;
        public readonly string HostNames;
        public readonly byte[] Salt;

        public CommonLicenseInfo(string name, bool isActivated, string resultMessage, object reserved, uint config,
            string name2, DateTime validFrom, DateTime validTo, string hostNames, byte[] salt)
        {
            Name = name; IsActivated = isActivated; ResultMessage = resultMessage; Reserved = reserved; Config = config;
            Name2 = name2; ValidFrom = validFrom; ValidTo = validTo; HostNames = hostNames; Salt = salt;
        }
    }
}
