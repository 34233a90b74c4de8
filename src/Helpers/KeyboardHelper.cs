/*
 * Exposes the platform keyboard service's KeyboardChanged event as a static event. Each add or
 * remove resolves the service through DependencyService if it is not yet held. While no service is
 * registered, the handler is dropped and the lookup is tried again next time.
 */
using System;
using Xamarin.Forms;

namespace AlsaRex.Helpers
{
    public static class KeyboardHelper
    {
        private static IKeyboardHelper _keyboardHelper;

        public static void Init()
        {
            if (_keyboardHelper == null)
                _keyboardHelper = DependencyService.Get<IKeyboardHelper>();
        }

        public static event EventHandler<KeyboardHelperEventArgs> KeyboardChanged
        {
            add
            {
                Init();
                
                if (_keyboardHelper != null)
                    _keyboardHelper.KeyboardChanged += value;
            }
            remove
            {
                Init();
                
                if (_keyboardHelper != null)
                    _keyboardHelper.KeyboardChanged -= value;
            }
        }
    }
}
