namespace SOLNOTEC.BaseClass
{
    /// <summary>A set point with its limits and step.</summary>
    public class SOLNOTECRange
    {
        public double min;
        public double max;
        public double step;
        public double value;
    }
}
