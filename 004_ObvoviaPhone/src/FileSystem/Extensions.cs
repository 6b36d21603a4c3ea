/*
 * Helpers for a XAML UI: walking up the visual tree, trimming and replacing characters in a
 * StringBuilder in place, running an action once after a delay on a DispatcherTimer, and building
 * a BitmapImage from a Uri. Both ExecuteDelayed overloads share one static map from delegate to
 * timer, so a second call with an equal delegate restarts the pending timer instead of adding
 * another.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Media;

namespace Obvovia.Phone.FileSystem
{
    public static class Extensions
    {
        /// <summary>
        /// Yields the element itself first, then each visual parent in turn; the root's parent is
        /// null, which ends the loop.
        /// </summary>
        public static IEnumerable<DependencyObject> GetAllParents(this DependencyObject element)
        {
            DependencyObject parent = element;
            do
            {
                yield return parent;
                parent = VisualTreeHelper.GetParent(parent);
            }
            while (parent != null);
        }

        public static void Trim(this StringBuilder sb)
        {
            Trim(sb, ' ');
        }

        /// <summary>
        /// Removes matching characters one at a time from the front, then from the back; an empty
        /// or all-matching builder ends empty. Example: "  ab " trimmed of ' ' becomes "ab".
        /// </summary>
        public static void Trim(this StringBuilder sb, params char[] trimChars)
        {
            while (sb.Length > 0 && trimChars.Contains(sb[0])) sb.Remove(0, 1);
            while (sb.Length > 0 && trimChars.Contains(sb[sb.Length - 1])) sb.Remove(sb.Length - 1, 1);
        }

        /// <summary>
        /// Every occurrence of each listed char becomes newChar; e.g. "a-b_c" with "-_" and ' '
        /// gives "a b c".
        /// </summary>
        public static void Replace(this StringBuilder sb, IEnumerable<char> replaceChars, char newChar)
        {
            foreach (var c in replaceChars)
                sb.Replace(c, newChar);
        }

        /// <summary>
        /// One timer per pending delegate. An entry lives from the first call until its tick has
        /// run the action.
        /// </summary>
        static Dictionary<Action, DispatcherTimer> _timers = new Dictionary<Action, DispatcherTimer>();

        /// <summary>
        /// Executes the method async after one second.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="method"></param>
        public static void ExecuteDelayed(this object instance, Action method)
        {
            instance.ExecuteDelayed(method, new TimeSpan(0, 0, 1));
        }

        /// <summary>
        /// Executes the method async after given interval.
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="method"></param>
        /// <param name="interval"></param>
        public static void ExecuteDelayed(this object instance, Action method, TimeSpan interval)
        {
            DispatcherTimer delay;
            // A delegate that is already waiting reuses its timer, which is stopped and restarted
            // below with the new interval, so repeated calls push the run back.
            if (!_timers.TryGetValue(method, out delay))
            {
                delay = new DispatcherTimer() { Interval = interval };
                // Stops first so the timer fires only once, then runs the action and drops the
                // entry; if the action throws, the Remove is not reached and the stopped timer
                // stays mapped until the next call with that delegate restarts it.
                delay.Tick += (s, e) =>
                {
                    delay.Stop();
                    method();
                    _timers.Remove(method);
                };
                _timers.Add(method, delay);
            }
            else if (delay.IsEnabled)
            {
                delay.Stop();
            }

            delay.Interval = interval;
            delay.Start();
        }

        public static BitmapImage CreateBitmapImage(this Uri url)
        {
            // DelayCreation defers decoding until the image is needed, and BackgroundCreation
            // decodes off the UI thread.
            return new BitmapImage(url) { CreateOptions = BitmapCreateOptions.DelayCreation | BitmapCreateOptions.BackgroundCreation };
        }
    }
}
