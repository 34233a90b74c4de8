/*
 * Five unit status colours, numbered from Green 0 to Black 4.
 */
namespace AlsaRex.Exts
{
    public enum UnitStatus
    {
        Green = 0,
        Orange = 1,
        Red = 2,
        Blue = 3,
        Black = 4,
    }
}
