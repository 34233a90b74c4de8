namespace AlsaRex.Model
{
    /// <summary>
    /// One calibration point of a fuel sensor: raw reading Input gives Output litres.
    /// </summary>
    public class Taring
    {
        public double Input { get; set; }
        public double Output { get; set; }
    }
}
