/*
 * Fixed licence values: a company name, a non-trial flag and the latest possible expiry date.
 */
using System;
namespace Routing
{
    internal class LicenceDefaults
    {
        public const string CompanyName = "ZalveDor";

        public const bool IsTrial = false;

        public static DateTime ExpiryDate = DateTime.MaxValue;
    }
}
