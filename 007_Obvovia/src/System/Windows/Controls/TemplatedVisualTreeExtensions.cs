/*
 * Walks the visual tree. The first method lazily yields descendants of a type breadth-first and
 * can apply control templates first. The second climbs to the nearest ancestor of a type.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows;


namespace System.Windows.Controls
{
    public static class TemplatedVisualTreeExtensions
    {

        internal static IEnumerable<T> GetLogicalChildrenByType<T>(this FrameworkElement parent, bool applyTemplates) 
            where T : FrameworkElement
        {
            if (parent != null)
            {
                // Breadth-first, so shallower matches are yielded before deeper ones. Nothing is
                // walked until the result is enumerated.
                var pending = new Queue<FrameworkElement>();
                pending.Enqueue(parent);

                while (pending.Count > 0)
                {
                    FrameworkElement current = pending.Dequeue();

                    // Applying the template before counting children lets VisualTreeHelper see the
                    // control's template parts.
                    if (applyTemplates)
                    {
                        var control = current as Control;
                        if (control != null)
                            control.ApplyTemplate();
                    }

                    // The starting element is skipped even when it is a T.
                    if (current != parent)
                    {
                        var typedChild = current as T;
                        if (typedChild != null)
                        {

                            yield return typedChild;
                        }
                    }

                    int count = VisualTreeHelper.GetChildrenCount(current);
                    for (int i = 0; i < count; i++)
                    {
                        var child = VisualTreeHelper.GetChild(current, i) as FrameworkElement;
                        // Children that are not FrameworkElements are dropped, and so are their
                        // subtrees.
                        if (child != null)
                            pending.Enqueue(child);
                    }
                }
            }
        }

        internal static T GetParentByType<T>(this FrameworkElement element)
            where T : FrameworkElement
        {

            T result = null;
            // The search starts at the parent, so the element itself is never returned. It returns
            // null if no ancestor is a T.
            DependencyObject parent = VisualTreeHelper.GetParent(element);

            
            while (parent != null)
            {
                result = parent as T;
                if (result != null)
                    return result;

                parent = VisualTreeHelper.GetParent(parent);
            }

            return default(T);
  
        }
  

    }
}
