namespace AlsaRex.DataClasses
{
    /// <summary>
    /// One step of a battery table: at Voltage the charge is Percent.
    /// </summary>
    public class VoltagePercent
    {
        public double Voltage { get; set; }
        public int Percent { get; set; }
    }
}
