/*
 * Full-screen, forward and backward swivels each have an In value (even) and an Out value (odd).
 */
namespace Microsoft.Phone.Controls
{
    public enum SwivelTransitionMode
    {
        FullScreenIn = 0,
        FullScreenOut = 1,
        ForwardIn = 2,
        ForwardOut = 3,
        BackwardIn = 4,
        BackwardOut = 5
    }
}
