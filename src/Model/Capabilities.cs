/*
 * Holds one nullable flag for each value a unit can report: speed, satellites, GSM signal, power,
 * battery, Milage, the fuel readings, Rpm, three temperatures and ignition. There is no logic
 * here, only plain properties.
 */
namespace AlsaRex.Model
{
    /// <summary>
    /// What a unit reports; a value is shown only when its flag is true.
    /// </summary>
    public class Capabilities
    {
        /// <summary>
        /// Each flag has three states. Null is not true, so it hides the value just as false does.
        /// </summary>
        public bool? Speed { get; set; }
        public bool? SatellitesVisible { get; set; }
        public bool? GsmSignal { get; set; }
        public bool? Power { get; set; }
        public bool? Battery { get; set; }
        public bool? Milage { get; set; }
        public bool? FuelLeft { get; set; }
        public bool? FuelLeft2 { get; set; }
        public bool? FuelLeft3 { get; set; }
        public bool? FuelLeftCan { get; set; }
        public bool? FuelSpent { get; set; }
        public bool? Rpm { get; set; }
        public bool? Temperature { get; set; }
        public bool? Temperature2 { get; set; }
        public bool? Temperature3 { get; set; }
        public bool? Ignition { get; set; }
    }
}
