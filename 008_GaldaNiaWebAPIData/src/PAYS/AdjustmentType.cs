/*
 * The kind of Adjustment, which decides the fields Validate requires and what Apply does.
 */
namespace GaldaNia.Web.APIData.PAYS
{
    public enum AdjustmentType
    {
        Insert = 0,
        Delete = 1,
        Comment = 2,
    }
}
