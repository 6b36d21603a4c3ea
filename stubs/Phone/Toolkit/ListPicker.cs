// Stand-in for the phone toolkit's ListPicker (Microsoft.Phone.Controls): an items control that
// keeps one selected item (SelectedItem and SelectedIndex in step); each item shows as a text
// block (its DisplayMemberPath member, else the item itself) and a tap on it selects it.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Keeps SelectedItem and SelectedIndex in step and lists every item as a text block that
    /// selects itself when tapped, unlike the toolkit's ListPicker, which shows only the selected
    /// item until tapped open.
    /// </summary>
    public class ListPicker : ItemsControl
    {
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register("SelectedItem", typeof(object), typeof(ListPicker), new PropertyMetadata(null, OnSelectedItemChanged));
        public static readonly DependencyProperty SelectedIndexProperty = DependencyProperty.Register("SelectedIndex", typeof(int), typeof(ListPicker), new PropertyMetadata(-1, OnSelectedIndexChanged));

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public string DisplayMemberPath { get; set; }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ContentControl();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var container = (ContentControl)element;
            var property = item == null || string.IsNullOrEmpty(DisplayMemberPath) ? null : item.GetType().GetProperty(DisplayMemberPath);
            container.Content = new TextBlock { Text = string.Format("{0}", property != null ? property.GetValue(item, null) : item) };
            container.Tap += (s, e) => SelectedItem = item;
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ListPicker)d;
            picker.SelectedIndex = picker.Items.IndexOf(e.NewValue);
        }

        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var picker = (ListPicker)d;
            var index = (int)e.NewValue;
            picker.SelectedItem = index >= 0 && index < picker.Items.Count ? picker.Items[index] : null;
        }
    }
}
