/*
 * Lists the operations that number and color converters can select: eight for doubles and four for
 * colors.
 */
namespace WPFControls.Service.Converters
{
    public enum DoubleToDoubleConverterOperator
    {
        Inverse,

        Add,

        Subtract,

        Multiply,

        Divide,

        Log,

        LogScale,

        Exp,
    }

    public enum ColorToColorConverterOperator
    {
        AddColors,

        SubtractColors,

        MultiplyDouble,

        DivideDouble
    }
}
