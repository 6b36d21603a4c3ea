// Stand-in for C1's context menu (C1.Phone: C1ContextMenu, C1MenuItem, C1Separator): Show
// opens the menu (a popup, outside the page's tree) and raises Opened; a tap on a menu item
// without sub-items raises ItemTap with that item as sender and closes the menu (Closed). The host
// shows the open menus over the page.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace C1.Phone
{
    public class C1MenuItem : ItemsControl
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(C1MenuItem), new PropertyMetadata(null));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }
    }

    public class C1Separator : Control
    {
    }

    public class C1ContextMenu : ItemsControl
    {
        /// <summary>
        /// Host side: the menus open now, the latest last.
        /// </summary>
        internal static readonly List<C1ContextMenu> OpenMenus = new List<C1ContextMenu>();

        public C1ContextMenu()
        {
            Tap += OnTap;
        }

        public event EventHandler<GestureEventArgs> ItemTap;

        public event RoutedEventHandler Opened;

        public event RoutedEventHandler Closed;

        public bool IsOpen { get; private set; }

        /// <summary>
        /// The element the menu was opened on.
        /// </summary>
        public UIElement PlacementTarget { get; private set; }

        /// <summary>
        /// No layout: where the menu was opened, relative to the element.
        /// </summary>
        public Point Position { get; private set; }

        public void Show(UIElement element, Point position)
        {
            PlacementTarget = element;
            Position = position;
            IsOpen = true;
            OpenMenus.Remove(this);
            OpenMenus.Add(this);
            var opened = Opened;
            if (opened != null)
                opened(this, new RoutedEventArgs { OriginalSource = this });
        }

        public void Hide()
        {
            if (!IsOpen)
                return;
            IsOpen = false;
            OpenMenus.Remove(this);
            var closed = Closed;
            if (closed != null)
                closed(this, new RoutedEventArgs { OriginalSource = this });
        }

        private void OnTap(object sender, GestureEventArgs e)
        {
            C1MenuItem menuItem = null;
            for (var element = e.OriginalSource as DependencyObject; element != null && menuItem == null; element = System.Windows.Media.VisualTreeHelper.GetParent(element))
                menuItem = element as C1MenuItem;
            if (menuItem == null || !menuItem.IsEnabled || menuItem.Items.Count > 0)
                return;
            var itemTap = ItemTap;
            if (itemTap != null)
                itemTap(menuItem, e);
            Hide();
        }
    }
}
