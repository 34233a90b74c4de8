namespace AlsaRex.Model
{
    /// <summary>
    /// Sensor calibration of a unit; the app reads none of its members.
    /// </summary>
    public class Calibration
    {
    }
}
