/*
 * Unit events numbered 0 (None) to 20. Most come in adjacent pairs, such as IgnitionOff 1 with
 * IgnitionOn 2, and EnteredGeozone 19 with LeftGeozone 20.
 */
namespace AlsaRex.DataClasses
{
    public enum ReportEvent
    {
        None = 0,
        IgnitionOff = 1,
        IgnitionOn = 2,
        SatellitesInvisible = 3,
        SatellitesVisible = 4,
        GsmSignalLost = 5,
        GsmSignalFound = 6,
        CloseDoor = 7,
        OpenDoor = 8,
        CloseHood = 9,
        OpenHood = 10,
        CloseTrunk = 11,
        OpenTrunk = 12,
        PanicOff = 13,
        PanicOn = 14,
        StartMoving = 15,
        Idling = 16,
        Parking = 17,
        Speeding = 18,
        EnteredGeozone = 19,
        LeftGeozone = 20,
    }
}
