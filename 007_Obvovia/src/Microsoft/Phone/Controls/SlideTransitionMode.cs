/*
 * Four slide directions, each paired with fade-in and fade-out, giving eight values; even values
 * are In and odd values are Out.
 */
namespace Microsoft.Phone.Controls
{
    public enum SlideTransitionMode
    {
        SlideUpFadeIn = 0,
        SlideUpFadeOut = 1,
        SlideDownFadeIn = 2,
        SlideDownFadeOut = 3,
        SlideLeftFadeIn = 4,
        SlideLeftFadeOut = 5,
        SlideRightFadeIn = 6,
        SlideRightFadeOut = 7
    }
}
