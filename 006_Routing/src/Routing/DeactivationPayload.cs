/*
 * Builds a deactivation message as Base64 text. BuildXml puts the client ID, machine name, user
 * name, updater output, a licence key derived from the client ID and a free-text note into one XML
 * element, which is then UTF-8 encoded and converted to Base64. Updater output comes from a check
 * whose failures are logged and replaced with an empty string, so encoding still goes ahead.
 */
using System;
using System.Text;
using System.Xml.Linq;

#nullable disable

namespace Routing
{
    internal static class DeactivationPayload
    {
        public static string EncodeDeactivation(string clientId, string machineName, string userName, string note)
        {
            string licenceKey = ClientIdentity.BuildLicenceKey(clientId);
            string xml = BuildXml(clientId, machineName, userName, GetUpdaterDetails(), note, licenceKey);
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(xml));
        }

        /// <summary>
        /// Returns the check's details only when it exits with code 0 and gives non-empty text. A
        /// nonzero exit and empty output are both thrown so that they land in the one catch, get
        /// logged and yield an empty string.
        /// </summary>
        private static string GetUpdaterDetails()
        {
            try
            {
                LaunchResult result = ViewerLauncher.RunUpdaterCheck();
                if (result.ExitCode != 0)
                {
                    throw new System.Exception(result.Details);
                }

                string details = result.Details;
                if (string.IsNullOrEmpty(details))
                {
                    throw new System.Exception(ResourceStrings.GetString(37989));
                }

                return details;
            }
            catch (System.Exception exception)
            {
                CrashLogger.WriteToFile(ResourceStrings.GetString(38165), exception);
                return string.Empty;
            }
        }

        private static string BuildXml(string clientId, string machineName, string userName, string updaterDetails, string note, string licenceKey)
        {
            return new XElement(ResourceStrings.GetString(38286), new XAttribute(ResourceStrings.GetString(38291), ResourceStrings.GetString(22139)), new XElement(ResourceStrings.GetString(38298), clientId), new XElement(ResourceStrings.GetString(38305), machineName), new XElement(ResourceStrings.GetString(38310), userName), new XElement(ResourceStrings.GetString(38317), updaterDetails), new XElement(ResourceStrings.GetString(38326), licenceKey), new XElement(ResourceStrings.GetString(38343), note)).ToString();
        }
    }
}
