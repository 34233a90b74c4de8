/*
 * String keys for position readings: GSM signal, power, battery, fuel left and spent, rpm, three
 * temperatures and mileage. As constants, their values are compiled into each place that uses
 * them.
 */
namespace AlsaRex.DataClasses
{
    public static class Constants
    {
        public const string PositionGsmSignal = "gsmsignal";
        public const string PositionPower = "power";
        public const string PositionBattery = "battery";
        public const string PositionFuelLeft = "fuelleft";
        public const string PositionFuelSpent = "fuelspent";
        public const string PositionRpm = "rpm";
        public const string PositionTemperature = "temperature";
        public const string PositionTemperature2 = "temperature2";
        public const string PositionTemperature3 = "temperature3";
        public const string PositionMilage = "milage";
    }
}
