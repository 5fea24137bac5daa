// Stand-in for PrettyPrintNet: how the last unit shown by ToPrettyString is rounded.
namespace PrettyPrintNet
{
    public enum IntegerRounding
    {
        /// <summary>The rest below the last unit is dropped.</summary>
        ToZero,
        /// <summary>The last unit is rounded to the nearest whole number (half away from zero).</summary>
        DecimalPoint,
        /// <summary>Any rest below the last unit rounds the last unit up.</summary>
        AwayFromZero
    }
}
