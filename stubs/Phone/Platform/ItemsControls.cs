// Stand-in for the phone platform's items controls (System.Windows.Controls): ItemsControl with
// its Items, ItemsSource, item template and container generator, and ItemsPresenter. Without
// virtualization or layout, every item gets its container at once, in a panel that is the
// control's child (or the ItemsPresenter's, once the template is built). Containers are rebuilt
// whenever ItemsSource, its collection or Items change.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace System.Windows.Controls
{
    /// <summary>
    /// The items of an ItemsControl: its own list, or a read-only view of ItemsSource.
    /// </summary>
    public sealed class ItemCollection : Collection<object>
    {
        /// <summary>
        /// Keeps an ItemsControl's items and its containers in step. ItemCollection holds either
        /// the control's own items or a copy of ItemsSource. Changing Items, setting ItemsSource,
        /// or a change event from the source collection all call RefreshContainers.
        /// RefreshContainers drops all containers, then makes, prepares and adds one container for
        /// each item to the items panel. It records each container and item pair in the generator
        /// so the lookups can find them.
        /// </summary>
        private readonly ItemsControl _owner;
        private bool _fromSource;

        internal ItemCollection(ItemsControl owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// Shows the items of the source (null: back to the control's own, empty list).
        /// </summary>
        internal void SetSource(IEnumerable source)
        {
            _fromSource = source != null;
            Items.Clear();
            var list = source as IList;
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                    Items.Add(list[i]);
            }
            else if (source != null)
            {
                foreach (var item in source)
                    Items.Add(item);
            }
        }

        private void CheckWritable()
        {
            if (_fromSource)
                throw new InvalidOperationException("Operation not supported while ItemsSource is in use.");
        }

        protected override void InsertItem(int index, object item)
        {
            CheckWritable();
            base.InsertItem(index, item);
            _owner.RefreshContainers();
        }

        protected override void RemoveItem(int index)
        {
            CheckWritable();
            base.RemoveItem(index);
            _owner.RefreshContainers();
        }

        protected override void SetItem(int index, object item)
        {
            CheckWritable();
            base.SetItem(index, item);
            _owner.RefreshContainers();
        }

        protected override void ClearItems()
        {
            CheckWritable();
            base.ClearItems();
            _owner.RefreshContainers();
        }
    }

    public sealed class ItemContainerGenerator
    {
        private readonly List<DependencyObject> _containers = new List<DependencyObject>();
        private readonly List<object> _items = new List<object>();

        internal void Add(DependencyObject container, object item)
        {
            _containers.Add(container);
            _items.Add(item);
        }

        internal void Clear()
        {
            _containers.Clear();
            _items.Clear();
        }

        internal int Count
        {
            get { return _containers.Count; }
        }

        public DependencyObject ContainerFromIndex(int index)
        {
            return index >= 0 && index < _containers.Count ? _containers[index] : null;
        }

        public DependencyObject ContainerFromItem(object item)
        {
            int index = _items.IndexOf(item);
            return index < 0 ? null : _containers[index];
        }

        public int IndexFromContainer(DependencyObject container)
        {
            return _containers.IndexOf(container);
        }

        public object ItemFromContainer(DependencyObject container)
        {
            int index = _containers.IndexOf(container);
            return index < 0 ? DependencyProperty.UnsetValue : _items[index];
        }
    }

    public class ItemsControl : Control
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(ItemsControl), new PropertyMetadata(null, OnItemsSourceChanged));
        public static readonly DependencyProperty ItemTemplateProperty = DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(ItemsControl), new PropertyMetadata(null));

        private readonly ItemCollection _items;
        private readonly ItemContainerGenerator _generator = new ItemContainerGenerator();
        private Panel _itemsHost;

        public ItemsControl()
        {
            _items = new ItemCollection(this);
        }

        public ItemCollection Items
        {
            get { return _items; }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        public ItemContainerGenerator ItemContainerGenerator
        {
            get { return _generator; }
        }

        /// <summary>
        /// The panel that holds the containers.
        /// </summary>
        internal Panel ItemsHost
        {
            get
            {
                if (_itemsHost == null)
                {
                    _itemsHost = CreateItemsHost();
                    AddVisualChild(_itemsHost);
                }
                return _itemsHost;
            }
        }

        internal virtual Panel CreateItemsHost()
        {
            return new StackPanel();
        }

        protected virtual bool IsItemItsOwnContainerOverride(object item)
        {
            return item is UIElement;
        }

        protected virtual DependencyObject GetContainerForItemOverride()
        {
            return new ContentPresenter();
        }

        /// <summary>
        /// A generated container shows the item through ItemTemplate.
        /// </summary>
        protected virtual void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            if (element == item)
                return;
            var contentControl = element as ContentControl;
            if (contentControl != null)
            {
                if (contentControl.ContentTemplate == null)
                    contentControl.ContentTemplate = ItemTemplate;
                contentControl.Content = item;
            }
            var presenter = element as ContentPresenter;
            if (presenter != null)
            {
                presenter.ContentTemplate = ItemTemplate;
                presenter.Content = item;
            }
        }

        protected virtual void ClearContainerForItemOverride(DependencyObject element, object item)
        {
        }

        private static void OnItemsSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (ItemsControl)d;
            var oldCollection = e.OldValue as INotifyCollectionChanged;
            if (oldCollection != null)
                oldCollection.CollectionChanged -= control.OnSourceCollectionChanged;
            var newCollection = e.NewValue as INotifyCollectionChanged;
            if (newCollection != null)
                newCollection.CollectionChanged += control.OnSourceCollectionChanged;
            control._items.SetSource((IEnumerable)e.NewValue);
            control.RefreshContainers();
        }

        private void OnSourceCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Any change of the source rebuilds every container from scratch. The platform's
            // generator, unlike this stub, adds, removes or moves only the containers of the items
            // that changed.
            _items.SetSource(ItemsSource);
            RefreshContainers();
        }

        /// <summary>
        /// Clears the old containers and makes, prepares and shows one for each item.
        /// </summary>
        internal void RefreshContainers()
        {
            var host = ItemsHost;
            for (int i = 0; i < _generator.Count; i++)
            {
                var container = _generator.ContainerFromIndex(i);
                ClearContainerForItemOverride(container, _generator.ItemFromContainer(container));
            }
            host.Children.Clear();
            _generator.Clear();
            foreach (var item in _items)
            {
                var container = IsItemItsOwnContainerOverride(item) ? (DependencyObject)item : GetContainerForItemOverride();
                _generator.Add(container, item);
                PrepareContainerForItemOverride(container, item);
                host.Children.Add((UIElement)container);
            }
        }

        /// <summary>
        /// The template's ItemsPresenter holds the items panel.
        /// </summary>
        internal override void OnTemplateApplied(UIElement root)
        {
            var presenter = FindPresenter(root);
            if (presenter != null)
                presenter.AddVisualChild(ItemsHost);
        }

        private static ItemsPresenter FindPresenter(UIElement element)
        {
            var presenter = element as ItemsPresenter;
            if (presenter != null)
                return presenter;
            foreach (var child in element.VisualChildren)
            {
                presenter = FindPresenter(child);
                if (presenter != null)
                    return presenter;
            }
            return null;
        }
    }

    /// <summary>
    /// Where a templated ItemsControl shows its items panel.
    /// </summary>
    public class ItemsPresenter : FrameworkElement
    {
    }
}
