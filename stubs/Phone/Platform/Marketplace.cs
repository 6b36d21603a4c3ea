// Stand-in for the phone's licence check (Microsoft.Phone.Marketplace): the app is always a trial
// here (unpaid); nothing can say otherwise.
namespace Microsoft.Phone.Marketplace
{
    public sealed class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}
