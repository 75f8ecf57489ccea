namespace GarraLia.Common.Utils
{
    ///This construct concerns the types of comparison available for TimeSelect
    public enum ComparisonType
    {
        ///Is "greater than" comparison.
        GreaterThan,
        ///Is "greater or equal" comparison.
        GreaterOrEqual,
        ///Is "less than" comparison.                                                     
        LessThan,
        ///Is "less or equal" comparison.
        LessOrEqual
    }
}
