// Stands in for Acr.BarCodes: the scanner. There is no camera here; the scanner reads the code the host
// was given (its `scan CODE` command sets PendingCode), and with none the scan counts as cancelled.
using System.Threading;
using System.Threading.Tasks;

namespace Acr.BarCodes
{
    public interface IBarCodes
    {
        Task<BarCodeResult> Read(BarCodeReadConfiguration config = null, CancellationToken token = default);
    }

    public static class BarCodes
    {
        public static IBarCodes Instance { get; } = new Scanner();

        /// <summary>
        /// The code the next Read answers; taken (and cleared) by that Read.
        /// </summary>
        public static string PendingCode { get; set; }

        class Scanner : IBarCodes
        {
            public Task<BarCodeResult> Read(BarCodeReadConfiguration config = null, CancellationToken token = default)
            {
                var code = PendingCode;
                PendingCode = null;
                return Task.FromResult(new BarCodeResult(code != null, code));
            }
        }
    }

    public class BarCodeReadConfiguration
    {
        public bool TryHarder { get; set; }
        public bool PureBarcode { get; set; }
        public string TopText { get; set; }
        public string BottomText { get; set; }
    }

    public class BarCodeResult
    {
        public BarCodeResult(bool success, string code)
        {
            Success = success;
            Code = code;
        }

        public bool Success { get; }
        public string Code { get; }
    }
}
