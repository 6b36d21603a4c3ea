// Stand-in for the phone's licence check (Microsoft.Phone.Marketplace): the app is always a trial
// here (unpaid). Only a test's own call may say otherwise.
namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        private static bool _isTrial = true;

        public bool IsTrial()
        {
            return _isTrial;
        }

        /// <summary>
        /// Tests only (internal, visible to the tests assembly): sets the licence's answer.
        /// </summary>
        internal static void SetTrial(bool isTrial)
        {
            _isTrial = isTrial;
        }
    }
}
