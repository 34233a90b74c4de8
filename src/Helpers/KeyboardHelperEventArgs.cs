using System;

namespace AlsaRex.Helpers
{
    /// <summary>
    /// Raised by the platform keyboard service: whether the keyboard is shown and its height.
    /// </summary>
    public class KeyboardHelperEventArgs : EventArgs
    {
        public bool Visible { get; set; }
        public double Height { get; set; }
    }
}
