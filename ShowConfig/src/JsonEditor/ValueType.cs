/*
 * Lists the kinds of value the JSON editor distinguishes, with fixed numbers.
 */
namespace ShowConfig.JsonEditor
{
    public enum ValueType
    {
        String  =   0,
        Number  =   1,
        Boolean =   2,
        Object  =   3,
        Array   =   4,
    }
}
