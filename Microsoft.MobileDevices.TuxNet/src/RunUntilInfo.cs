/*
 * Holds the -rununtil criterion, a LogResult and a try limit, defaulting to Fail and
 * UInt32.MaxValue; "Pass:42" gives Pass with 42 tries, while "Fail" keeps the default limit.
 */
namespace Microsoft.MobileDevices.TuxNet
{
    using System;
    using Microsoft.MobileDevices.Utils.Xml;
    using Microsoft.WindowsCE.Logging;

    public class RunUntilInfo
    {
        public LogResult Result = LogResult.Fail;
        public uint MaxTries = UInt32.MaxValue;

        public RunUntilInfo() {}

        internal RunUntilInfo(string data)
        {
            string[] parameters = data.Split(':');
            Result = (LogResult)Microsoft.MobileDevices.Utils.Xml.XmlHelper.StringToEnum(typeof(LogResult), parameters[0]);
            if (parameters.Length == 2)
                MaxTries = Convert.ToUInt32(parameters[1]);
            if (parameters.Length > 2)
                throw new System.ArgumentException("Invalid format for rununtil", "data");
        }
    }
}
