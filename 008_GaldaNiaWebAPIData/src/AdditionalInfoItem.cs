/*
 * One key and value pair read from a fix's additional info XML.
 */
namespace GaldaNia.Web.APIData
{
    public class AdditionalInfoItem
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }
}
