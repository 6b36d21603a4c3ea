// Stand-in for the C1 list controls the app uses (C1.Phone: C1TileListBox, C1TileListBoxPanel,
// C1ListBoxItem, C1DataTemplateSelector; the C1.Phone.Lists and C1.Phone.SpecialLists
// namespaces): an items control whose containers are list box items, whose item template can
// be picked per item, which keeps a selection (the user's selection gesture on a tile adds it
// or takes it out), and which passes taps and holds on its items to OnItemTap and OnItemHold.
// Its template's ScrollViewer part is its ScrollViewer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace C1.Phone
{
    public abstract class C1DataTemplateSelector
    {
        public abstract DataTemplate SelectTemplate(object item, DependencyObject container);
    }

    public class C1ListBoxItem : ContentControl
    {
    }

    public class C1TileListBoxPanel : Panel
    {
    }

    public class C1TileListBox : ItemsControl
    {
        public static readonly DependencyProperty ItemTemplateSelectorProperty = DependencyProperty.Register("ItemTemplateSelector", typeof(C1DataTemplateSelector), typeof(C1TileListBox), new PropertyMetadata(null));

        private readonly List<object> _selectedItems = new List<object>();

        public C1DataTemplateSelector ItemTemplateSelector
        {
            get { return (C1DataTemplateSelector)GetValue(ItemTemplateSelectorProperty); }
            set { SetValue(ItemTemplateSelectorProperty, value); }
        }

        public ScrollViewer ScrollViewer { get; private set; }

        /// <summary>
        /// The panel that holds the tiles.
        /// </summary>
        public Panel Panel
        {
            get { return ItemsHost; }
        }

        /// <summary>
        /// Setting it replaces the selection and raises OnSelectionChanged.
        /// </summary>
        public IList SelectedItems
        {
            get { return _selectedItems; }
            set
            {
                _selectedItems.Clear();
                if (value != null)
                    foreach (var item in value)
                        _selectedItems.Add(item);
                OnSelectionChanged(this, EventArgs.Empty);
            }
        }

        public void ClearSelection()
        {
            if (_selectedItems.Count == 0)
                return;
            _selectedItems.Clear();
            OnSelectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// The user's selection gesture on a tile: its item joins the selection, or leaves it if
        /// it was in; raises OnSelectionChanged.
        /// </summary>
        public void ToggleSelection(C1ListBoxItem container)
        {
            object item = ItemContainerGenerator.ItemFromContainer(container);
            if (!_selectedItems.Remove(item))
                _selectedItems.Add(item);
            OnSelectionChanged(this, EventArgs.Empty);
        }

        public void ScrollToVerticalOffset(double offset)
        {
            if (ScrollViewer != null)
                ScrollViewer.ScrollToVerticalOffset(offset);
        }

        public override void OnApplyTemplate()
        {
            ScrollViewer = GetTemplateChild("ScrollViewer") as ScrollViewer;
            base.OnApplyTemplate();
        }

        internal override Panel CreateItemsHost()
        {
            return new C1TileListBoxPanel();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is C1ListBoxItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new C1ListBoxItem();
        }

        /// <summary>
        /// The container shows the item through the template the selector picks (or
        /// ItemTemplate), and reports its taps and holds.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var container = (C1ListBoxItem)element;
            if (element != item)
            {
                container.ContentTemplate = ItemTemplateSelector != null ? ItemTemplateSelector.SelectTemplate(item, container) : ItemTemplate;
                container.Content = item;
            }
            container.Tap += OnContainerTap;
            container.Hold += OnContainerHold;
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var container = (C1ListBoxItem)element;
            container.Tap -= OnContainerTap;
            container.Hold -= OnContainerHold;
        }

        private void OnContainerTap(object sender, GestureEventArgs e)
        {
            OnItemTap(sender, e);
        }

        private void OnContainerHold(object sender, GestureEventArgs e)
        {
            OnItemHold(sender, e);
        }

        protected virtual void OnItemTap(object sender, GestureEventArgs e)
        {
        }

        protected virtual void OnItemHold(object sender, GestureEventArgs e)
        {
        }

        protected virtual void OnSelectionChanged(object sender, EventArgs e)
        {
        }
    }
}

namespace C1.Phone.Lists
{
    internal static class NamespaceHolder
    {
    }
}

namespace C1.Phone.SpecialLists
{
    internal static class NamespaceHolder
    {
    }
}
