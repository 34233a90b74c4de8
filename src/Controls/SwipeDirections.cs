/*
 * Four swipe directions, numbered 0 to 3: left, right, up, down.
 */
namespace AlsaRex.Controls
{
    public enum SwipeDirections
    {
        Left = 0,
        Right = 1,
        Up = 2,
        Down = 3,
    }
}
