/*
 * A key and value pair together with a description text.
 */
namespace GaldaNia.Web.APIData.PAYS
{
    public class Setting
    {
        public string Key { get; set; }
        public string Value { get; set; }
        public string Description { get; set; }
    }
}
