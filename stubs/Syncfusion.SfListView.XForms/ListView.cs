// Stand-in for Syncfusion's SfListView.XForms: builds a row for each item from ItemTemplate (a
// DataTemplateSelector picks per item) with the item as BindingContext, group headers from
// GroupHeaderTemplate when DataSource has group descriptors, and raises QueryItemSize, ItemTapped
// and SwipeStarted/SwipeEnded, showing RightSwipeTemplate under the swiped row until ResetSwipe.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using Syncfusion.ListView.XForms;
using Xamarin.Forms;

namespace Syncfusion.DataSource
{
    public class GroupDescriptor
    {
        public string PropertyName { get; set; }
        public Func<object, object> KeySelector { get; set; }
    }

    public class DataSource
    {
        public ObservableCollection<GroupDescriptor> GroupDescriptors { get; } = new ObservableCollection<GroupDescriptor>();

        /// <summary>The items in the order the list shows them, group headers left out.</summary>
        public IList<object> Items { get; internal set; } = new List<object>();
    }
}

namespace Syncfusion.ListView.XForms
{
    public enum SelectionMode { None, Single, SingleDeselect, Multiple }
    public enum ScrollToPosition { MakeVisible, Start, Center, End }

    public class GroupResult
    {
        public object Key { get; set; }
    }

    public class ItemTappedEventArgs : EventArgs { public object ItemData { get; set; } }
    public class ItemAppearingEventArgs : EventArgs { public object ItemData { get; set; } }
    public class ItemDisappearingEventArgs : EventArgs { public object ItemData { get; set; } }
    public class SwipeStartedEventArgs : EventArgs { public object ItemData { get; set; } public bool Cancel { get; set; } }
    public class SwipeEndedEventArgs : EventArgs { public object ItemData { get; set; } public int ItemIndex { get; set; } }
    public class QueryItemSizeEventArgs : EventArgs { public object ItemData { get; set; } public double ItemSize { get; set; } public bool Handled { get; set; } }

    public class SfListView : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(object), typeof(SfListView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SfListView)bindable).OnItemsSourceChanged(oldValue, newValue));
        public static readonly BindableProperty ItemTemplateProperty = BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(SfListView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((SfListView)bindable).Invalidate());
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(SfListView), false);

        readonly StackLayout rowStack = new StackLayout { Spacing = 0 };
        readonly Dictionary<View, object> rowItems = new Dictionary<View, object>();
        readonly Dictionary<object, View> itemViews = new Dictionary<object, View>();
        object swipedItem;
        bool rebuildPosted;

        public SfListView()
        {
            Content = rowStack;
            DataSource.GroupDescriptors.CollectionChanged += (s, e) => Invalidate();
        }

        public object ItemsSource { get => GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        /// <summary>
        /// Shows nothing here; Syncfusion's list shows a busy indicator while IsBusy is true.
        /// </summary>
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public DataTemplate GroupHeaderTemplate { get; set; }
        public DataTemplate RightSwipeTemplate { get; set; }
        public Syncfusion.DataSource.DataSource DataSource { get; } = new Syncfusion.DataSource.DataSource();
        public double ItemSize { get; set; } = 40;
        /// <summary>
        /// SwipeOffset, AllowGroupExpandCollapse and SelectionMode are stored but change nothing
        /// here; in Syncfusion they set the swipe width, let a header tap fold its group and govern
        /// selection.
        /// </summary>
        public double SwipeOffset { get; set; }
        public bool AllowSwiping { get; set; }
        public bool AllowGroupExpandCollapse { get; set; }
        public SelectionMode SelectionMode { get; set; }

        public event EventHandler<ItemTappedEventArgs> ItemTapped;
        /// <summary>
        /// ItemAppearing and ItemDisappearing are never raised in this stub, unlike Syncfusion's
        /// list, which raises them as rows scroll into and out of view.
        /// </summary>
        public event EventHandler<ItemAppearingEventArgs> ItemAppearing;
        public event EventHandler<ItemDisappearingEventArgs> ItemDisappearing;
        public event EventHandler<SwipeStartedEventArgs> SwipeStarted;
        public event EventHandler<SwipeEndedEventArgs> SwipeEnded;
        public event EventHandler<QueryItemSizeEventArgs> QueryItemSize;

        /// <summary>
        /// Does nothing here; Syncfusion's list scrolls to bring the item's row to the given
        /// position.
        /// </summary>
        public void ScrollTo(object item, ScrollToPosition position, bool disableAnimation) { }

        public void ResetSwipe()
        {
            swipedItem = null;
            Invalidate();
        }

        /// <summary>The item whose row holds this element, or null.</summary>
        public object ItemOf(Element element)
        {
            for (var e = element; e != null && e != this; e = e.Parent)
                if (e is View view && e.Parent == rowStack && rowItems.TryGetValue(view, out var item))
                    return item;
            return null;
        }

        public void Tap(object item) => ItemTapped?.Invoke(this, new ItemTappedEventArgs { ItemData = item });

        public bool Swipe(object item)
        {
            int index = DataSource.Items.IndexOf(item);
            var started = new SwipeStartedEventArgs { ItemData = item };
            SwipeStarted?.Invoke(this, started);
            if (!AllowSwiping || started.Cancel)
                return false;
            swipedItem = item;
            Rebuild();
            SwipeEnded?.Invoke(this, new SwipeEndedEventArgs { ItemData = item, ItemIndex = index });
            return true;
        }

        void OnItemsSourceChanged(object oldValue, object newValue)
        {
            if (oldValue is INotifyCollectionChanged oldCollection)
                oldCollection.CollectionChanged -= ItemsSource_CollectionChanged;
            if (newValue is INotifyCollectionChanged newCollection)
                newCollection.CollectionChanged += ItemsSource_CollectionChanged;
            itemViews.Clear();
            Invalidate();
        }

        void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Invalidate();

        /// <summary>Collections may change on any thread: the rows are rebuilt once, on the UI thread.</summary>
        void Invalidate()
        {
            if (rebuildPosted)
                return;
            rebuildPosted = true;
            Device.BeginInvokeOnMainThread(() =>
            {
                rebuildPosted = false;
                Rebuild();
            });
        }

        void Rebuild()
        {
            List<object> items;
            try
            {
                items = (ItemsSource as IEnumerable)?.Cast<object>().ToList() ?? new List<object>();
            }
            catch (InvalidOperationException)
            {
                // Changed while it was read: the change raises another rebuild.
                Invalidate();
                return;
            }

            var entries = new List<object>();
            // Only the first descriptor groups here; Syncfusion nests a further level of groups
            // for each extra descriptor.
            var groups = DataSource.GroupDescriptors.FirstOrDefault();
            if (groups == null)
            {
                entries.AddRange(items);
                DataSource.Items = items;
            }
            else
            {
                var grouped = items.GroupBy(x => groups.KeySelector != null ? groups.KeySelector(x) : x.GetType().GetProperty(groups.PropertyName)?.GetValue(x)).ToList();
                DataSource.Items = grouped.SelectMany(g => g).ToList();
                foreach (var group in grouped)
                {
                    entries.Add(new GroupResult { Key = group.Key });
                    entries.AddRange(group);
                }
            }

            rowStack.Children.Clear();
            rowItems.Clear();
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = entries[i];
                var view = entry is GroupResult ? CreateView(GroupHeaderTemplate, entry) : GetItemView(entry);
                if (view == null)
                    continue;
                var size = new QueryItemSizeEventArgs { ItemData = entry, ItemSize = ItemSize };
                QueryItemSize?.Invoke(this, size);
                // The size from the handlers is applied whether or not they set Handled;
                // Syncfusion uses it only when Handled is true.
                view.HeightRequest = size.ItemSize;
                rowStack.Children.Add(view);
                if (!(entry is GroupResult))
                    rowItems[view] = entry;
                if (entry == swipedItem && CreateView(RightSwipeTemplate, entry) is View swipeView)
                    rowStack.Children.Add(swipeView);
            }
        }

        View GetItemView(object item)
        {
            if (!itemViews.TryGetValue(item, out var view))
            {
                var template = ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, this) : ItemTemplate;
                view = CreateView(template, item);
                if (view != null)
                    itemViews[item] = view;
            }
            return view;
        }

        static View CreateView(DataTemplate template, object bindingContext)
        {
            var content = template?.CreateContent();
            var view = content is ViewCell cell ? cell.View : content as View;
            if (view != null)
            {
                if (view.Parent is ViewCell owner)
                    owner.View = null;
                view.BindingContext = bindingContext;
            }
            return view;
        }
    }
}
