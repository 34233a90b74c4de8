/*
 * Side of a tap: left is 0, right is 1.
 */
namespace AlsaRex.Controls
{
    public enum TapPlaces
    {
        Left = 0,
        Right = 1,
    }
}
