/*
 * Forward and backward turnstiles pair In at even values with Out at odd values.
 */
namespace Microsoft.Phone.Controls
{
    public enum TurnstileTransitionMode
    {
        ForwardIn = 0,
        ForwardOut = 1,
        BackwardIn = 2,
        BackwardOut = 3
    }
}
