/*
 * Static helpers that look up, remove and prune entries in collections of WeakReference. Each one
 * compares the reference's current Target with object ==, so the match is by reference and not by
 * Equals. A null collection counts as empty. Because collected references have a null Target,
 * passing null as the target matches the first collected entry.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Animation;

namespace Microsoft.Phone.Controls
{
    public static class WeakReferenceHelper
    {
        public static bool ContainsTarget(IEnumerable<WeakReference> references, object target)
        {
            if (references == null)
            {
                return false;
            }

            foreach (WeakReference reference in references)
            {
                if (target == reference.Target)
                {
                    return true;
                }
            }

            return false;
        }

        public static bool TryRemoveTarget(IList<WeakReference> references, object target)
        {
            if (references == null)
            {
                return false;
            }

            for (int i = 0; i < references.Count; ++i)
            {
                if (references[i].Target == target)
                {
                    // Only the first match is removed and the method returns at once, so any later
                    // duplicates of the same target stay in the list.
                    references.RemoveAt(i);
                    return true;
                }
            }

            return false;
        }

        public static void RemoveNullTargetReferences(IList<WeakReference> references)
        {
            if (references == null)
            {
                return;
            }

            for (int i = 0; i < references.Count; ++i)
            {
                if (references[i].Target == null)
                {
                    references.RemoveAt(i);
                    // Stepping back re-checks index i, which now holds the element that shifted
                    // down. Without it, a dead entry straight after another dead one would be
                    // skipped.
                    --i;
                }
            }
        }
    }
}
