/*
 * Static helpers for XAML visual trees and colors. They cover a Color parsed from XAML text, lazy
 * walks over a node's direct visual children, its descendants (breadth-first or depth-first) and
 * its ancestors, a lookup of a named VisualStateGroup up the ancestor chain, and a search for the
 * panel that hosts an ItemsControl's items. Most walkers are built on GetVisualChildren or
 * GetVisualParent and are iterators, so the tree is read only as the caller enumerates.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Markup;
using System.Windows.Controls;

namespace Obvovia.Phone.FileExplorer
{
    public static class Extensions
    {
        public static Color ColorFromString(string color)
        {
            // The text is wrapped in a Color element under the presentation namespace and parsed
            // by XamlReader. It accepts what a Color written in XAML accepts, such as a named
            // color or a #AARRGGBB value, and text that does not parse makes XamlReader throw.
            return (Color)XamlReader.Load(@"<Color xmlns=""http://schemas.microsoft.com/winfx/2006/xaml/presentation"" xmlns:x=""http://schemas.microsoft.com/winfx/2006/xaml"">" + color + @"</Color>");

        }

        public static IEnumerable<DependencyObject> GetVisualChildren(this DependencyObject parent)
        {
            int childCount = VisualTreeHelper.GetChildrenCount(parent);
            for (int counter = 0; counter < childCount; counter++)
            {
                yield return VisualTreeHelper.GetChild(parent, counter);
            }
        }

        internal static IEnumerable<FrameworkElement> GetLogicalChildrenBreadthFirst(this FrameworkElement parent)
        {
            // The queue starts with the direct children, not the parent, so the parent is never
            // yielded. Children that are not FrameworkElements are skipped along with their
            // subtrees. Output goes level by level: for children A and B, where A has child C, the
            // order is A, B, C.
            var queue = new Queue<FrameworkElement>(parent.GetVisualChildren().OfType<FrameworkElement>());

            while (queue.Count > 0)
            {
                var item = queue.Dequeue();
                yield return item;

                foreach (var child in item.GetVisualChildren().OfType<FrameworkElement>())
                {
                    queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// Returns the visual parent for this element
        /// </summary>
        public static FrameworkElement GetVisualParent(this FrameworkElement node)
        {
            try
            {
                // Any exception from the lookup is swallowed and returned as null, which also ends
                // the loop in GetVisualAncestors. A parent that is not a FrameworkElement also
                // gives null.
                return VisualTreeHelper.GetParent(node) as FrameworkElement;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns an enumeration of visual ancestors for this element
        /// </summary>
        public static IEnumerable<FrameworkElement> GetVisualAncestors(this FrameworkElement node, bool includeRoot = false)
        {
            if (includeRoot)
            {
                // With includeRoot the node itself comes first, then its parent, grandparent and
                // so on until a null parent.
                yield return node;
            }
            FrameworkElement parent = node.GetVisualParent();

            while (parent != null)
            {
                yield return parent;
                parent = parent.GetVisualParent();
            }
            yield break;
        }

        /// <summary>
        /// Returns an enumeration of logical (templated) descendents of this element
        /// </summary>
        public static IEnumerable<FrameworkElement> GetLogicalDescendents(this FrameworkElement node)
        {
            // Depth-first, pre-order: each child is yielded before its own descendants, so for
            // children A (with child C) and B the order is A, C, B.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
            {
                FrameworkElement elem = VisualTreeHelper.GetChild(node, i) as FrameworkElement;
                yield return elem;
                foreach (FrameworkElement next in elem.GetLogicalDescendents())
                {
                    yield return next;
                }
            }
        }

        /// <summary>
        /// Gets a valid VisualStateGroup for the current control. 
        /// </summary>
        public static VisualStateGroup GetVisualStateGroup(this FrameworkElement root, String groupName)
        {
            // The walk starts at root itself and climbs, so the nearest element declaring a group
            // with that name wins; the result is null if none is found up the chain.
            IEnumerable<FrameworkElement> nodes = root.GetVisualAncestors(true);

            foreach (FrameworkElement node in nodes)
            {
                IList states = VisualStateManager.GetVisualStateGroups(node);
                foreach (var state in states)
                {
                    VisualStateGroup group = state as VisualStateGroup;
                    if (group != null && group.Name == groupName)
                    {
                        return group;
                    }
                }
            }
            return null;
        }

        public static Panel GetItemsHost(this ItemsControl control)
        {
            if (control == null) throw new ArgumentNullException("control");
            // Once a container exists, its visual parent is taken as the items host.
            var container = control.ItemContainerGenerator.ContainerFromIndex(0);
            if (container != null)
                return VisualTreeHelper.GetParent(container) as Panel;
            // Without generated containers, the host is looked up through the template. The first
            // ItemsPresenter under the control's first visual child is found, and its first child
            // is taken as the panel; the result is null if any step finds nothing.
            var presenter = control.GetVisualChildren().FirstOrDefault() as FrameworkElement;
            if (presenter != null)
            {
                var itemsPresenter = presenter.GetLogicalDescendents().OfType<ItemsPresenter>().FirstOrDefault();
                if ((itemsPresenter != null) && VisualTreeHelper.GetChildrenCount(itemsPresenter) > 0)
                    return VisualTreeHelper.GetChild(itemsPresenter, 0) as Panel;
            }
            return null;
        }
    }
}
