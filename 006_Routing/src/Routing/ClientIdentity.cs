/*
 * Builds identifiers tied to this computer. Each non-alphanumeric character of the machine name
 * becomes an underscore before it is joined with a given name. Licence keys also put the sending
 * computer id from settings in front.
 */
using System;

namespace Routing
{
    class ClientIdentity
    {
        public static string PrefixWithMachine(string commandFileBaseName)
        {
            return ClientIdentity.SanitizeMachineName(System.Environment.MachineName) + @"_" + commandFileBaseName;
        }

        public static string BuildLicenceKey(string commandFileName)
        {
            string machineId = SanitizeMachineName(System.Environment.MachineName);
            string returnValue = SendingComputerId + @"_" + machineId + @"_" + commandFileName;
            // Only the first 50 characters are kept, so a long id or machine name cuts off the end
            // of the command file name.
            if (returnValue.Length > 50)
            {
                returnValue = returnValue.Substring(0, 50);
            }

            return returnValue;
        }

        public static string SanitizeMachineName(string machineName)
        {
            // For example, "PC-01.lab" becomes "PC_01_lab".
            string returnValue = System.Text.RegularExpressions.Regex.Replace(machineName, @"[^a-zA-Z0-9]", @"_");

            return returnValue;
        }

        private static string SendingComputerId
        {
            get { return GaldaNiaSettings.SendingComputerId; }
        }

    }
}
