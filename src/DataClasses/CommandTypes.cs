/*
 * Kinds of device command, given explicit numbers 0 to 13 so that adding a member cannot shift
 * existing values.
 */
namespace AlsaRex.DataClasses
{
    public enum CommandTypes
    {
        Standart = 0,
        LockUnlockEngine = 1,
        BlockWorkMode = 2,
        BlockDataMode = 3,
        SmsFormat = 4,
        BlockWorkTime = 5,
        MotionSensor = 6,
        MotionSensorInterval = 7,
        SetUSSD = 8,
        SetMinBalance = 9,
        Snuper = 10,
        SOS = 11,
        Odometr = 12,
        MachineHours = 13,
    }
}
