/*
 * Holds one time-stamped sample of four double readings named left, right, heel and toe; the
 * constructor sets all five values and every property stays writable afterward.
 */
namespace TelnoRen.Model.ExportRawData.DataTypes
{
    public class CoPDistributionData
    {
        public CoPDistributionData(System.TimeSpan time, double left, double right, double heel, double toe)
        {
            Time = time;
            Left = left;
            Right = right;
            Heel = heel;
            Toe = toe;
        }

        public System.TimeSpan Time { get; set; }
        public double Left { get; set; }
        public double Right { get; set; }
        public double Heel { get; set; }
        public double Toe { get; set; }
    }
}
