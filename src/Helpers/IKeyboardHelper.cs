/*
 * Contract for raising KeyboardChanged with KeyboardHelperEventArgs on keyboard changes.
 */
using System;

namespace AlsaRex.Helpers
{
    public interface IKeyboardHelper
    {
        event EventHandler<KeyboardHelperEventArgs> KeyboardChanged;
    }
}
