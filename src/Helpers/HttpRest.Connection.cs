using System.Net.NetworkInformation;
using System.Threading.Tasks;
using AlsaRex.Resx;
using Xamarin.Forms;

namespace AlsaRex.Helpers
{
    public static partial class HttpRest
    {
        /// <summary>
        /// Whether the device has a network connection; without one a toast says so, and it stays
        /// until the next successful request hides it.
        /// </summary>
        private static Task<bool> IsConnected()
        {
            var connected = NetworkInterface.GetIsNetworkAvailable();
            if (!connected)
                DependencyService.Get<ISqLite>().MakeToast(AppResources.DataRequestError);
            return Task.FromResult(connected);
        }
    }
}
