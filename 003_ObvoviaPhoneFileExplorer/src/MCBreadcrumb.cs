/*
 * Breadcrumb control built on ItemsControl that wraps each path item in an MCBreadcrumbItem
 * container, styles the first one as the root and flags the first and last positions. Containers
 * take their styles and templates from the control's dependency properties, and each container's
 * Click is forwarded to the control's ItemClick event. Handlers attached when a container is
 * prepared are detached when it is cleared, so discarded or reused containers do not keep raising
 * events.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections;

namespace Obvovia.Phone.FileExplorer
{
    public class MCBreadcrumb : ItemsControl
    {
        public static readonly DependencyProperty RootTemplateProperty = DependencyProperty.Register("RootTemplate", typeof(DataTemplate), typeof(MCBreadcrumb), new PropertyMetadata(null));

        public static readonly DependencyProperty RootStyleProperty = DependencyProperty.Register("RootStyle", typeof(Style), typeof(MCBreadcrumb), new PropertyMetadata(null));

        public static readonly DependencyProperty HiddenItemsProperty = DependencyProperty.Register("HiddenItems", typeof(IEnumerable), typeof(MCBreadcrumb), new PropertyMetadata(null));

        public static readonly DependencyProperty AreHiddenItemsProperty = DependencyProperty.Register("AreHiddenItems", typeof(bool), typeof(MCBreadcrumb), new PropertyMetadata(false));

        public static readonly DependencyProperty PreviousDirectoriesStyleProperty = DependencyProperty.Register("PreviousDirectoriesStyle", typeof(Style), typeof(MCBreadcrumb), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemStyleProperty = DependencyProperty.Register("ItemStyle", typeof(Style), typeof(MCBreadcrumb), new PropertyMetadata(null));

        private ScrollViewer _scrollViewerElement;

        public MCBreadcrumb()
        {
            // Makes the control pick up the default style declared for MCBreadcrumb rather than
            // the one for ItemsControl.
            this.DefaultStyleKey = typeof(MCBreadcrumb);
        }

        public event RoutedEventHandler ItemClick;

        public override void OnApplyTemplate()
        {
            // The template part must be a ScrollViewer named ScrollViewer; otherwise the field and
            // the ScrollViewer property stay null.
            _scrollViewerElement = GetTemplateChild("ScrollViewer") as ScrollViewer;

            base.OnApplyTemplate();
        }

        public DataTemplate RootTemplate
        {
            get { return (DataTemplate)GetValue(RootTemplateProperty); }
            set { SetValue(RootTemplateProperty, value); }
        }

        public Style RootStyle
        {
            get { return (Style)GetValue(RootStyleProperty); }
            set { SetValue(RootStyleProperty, value); }
        }

        public IEnumerable HiddenItems
        {
            get { return (IEnumerable)GetValue(HiddenItemsProperty); }
            set { SetValue(HiddenItemsProperty, value); }
        }

        public bool AreHiddenItems
        {
            get { return (bool)GetValue(AreHiddenItemsProperty); }
            set { SetValue(AreHiddenItemsProperty, value); }
        }


        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            // Items that are already MCBreadcrumbItem instances serve as their own containers;
            // anything else gets a new container from GetContainerForItemOverride.
            return item is MCBreadcrumbItem;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new MCBreadcrumbItem();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var breadcrumbItem = element as MCBreadcrumbItem;

            // The flags use the item count at the moment this container is prepared. With three
            // items, the container at index 0 is first and the one at index 2 is last, and a
            // single item is both.
            breadcrumbItem.IsFirstItem = this.ItemContainerGenerator.IndexFromContainer(element) == 0;
            breadcrumbItem.IsLastItem = this.ItemContainerGenerator.IndexFromContainer(element) == this.Items.Count - 1;

            // When the item is its own container, its style, template and content are left as the
            // caller set them.
            if (item != element)
            {
                if (breadcrumbItem.IsFirstItem)
                {
                    // The root falls back to the regular item style and template when no
                    // root-specific ones are set.
                    breadcrumbItem.Style = this.RootStyle ?? this.ItemStyle;
                    breadcrumbItem.ContentTemplate = this.RootTemplate ?? this.ItemTemplate;
                }
                else
                {
                    breadcrumbItem.Style = this.ItemStyle;
                    breadcrumbItem.ContentTemplate = this.ItemTemplate;
                }

                breadcrumbItem.Content = item;
            }

            // Detached in ClearContainerForItemOverride. Without that pairing, a container
            // prepared twice would raise ItemClick once per preparation.
            breadcrumbItem.Click += breadcrumbItem_Click;

            breadcrumbItem.SubDirectoriesRequested += breadcrumbItem_SubDirectoriesRequested;
        }

        protected override void ClearContainerForItemOverride(DependencyObject element, object item)
        {
            var breadcrumbItem = element as MCBreadcrumbItem;
            if (breadcrumbItem != null)
            {
                breadcrumbItem.Click -= breadcrumbItem_Click;
                breadcrumbItem.SubDirectoriesRequested -= breadcrumbItem_SubDirectoriesRequested;
            }
        }

        public Style PreviousDirectoriesStyle
        {
            get { return (Style)GetValue(PreviousDirectoriesStyleProperty); }
            set { SetValue(PreviousDirectoriesStyleProperty, value); }
        }

        public Style ItemStyle
        {
            get { return (Style)GetValue(ItemStyleProperty); }
            set { SetValue(ItemStyleProperty, value); }
        }

        public ScrollViewer ScrollViewer
        {
            get { return _scrollViewerElement; }
        }

        public Panel Panel
        {
            get
            {
                // Returns the visual parent of the first container, which exists only after
                // containers are generated; before that, or with no items, the result is null.
                if (this.Items.Count > 0)
                {
                    DependencyObject depObj = this.ItemContainerGenerator.ContainerFromIndex(0);
                    if (depObj != null)
                    {
                        return VisualTreeHelper.GetParent(depObj) as Panel;
                    }
                }
                return null;
            }
        }

        private void breadcrumbItem_Click(object sender, RoutedEventArgs e)
        {
            if (ItemClick != null)
            {
                // The sender passed on is the clicked MCBreadcrumbItem container, not the data
                // item.
                ItemClick(sender, e);
            }
        }

        private void breadcrumbItem_SubDirectoriesRequested(object sender, EventArgs e)
        {
        }
    }
}
