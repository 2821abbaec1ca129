// Stand-in for the AvalonDock library (Xceed), which is not served here: the layout model that
// MainWindow.xaml declares and EvKit's code reads and changes. Only the members that EvKit uses.
// Contents are shown as tabs of their pane by DockingManager; they never float or maximize.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Xceed.Wpf.AvalonDock.Layout
{
    /// <summary>The root of a DockingManager's layout.</summary>
    [ContentProperty("RootPanel")]
    public class LayoutRoot
    {
        public LayoutPanel RootPanel { get; set; }
    }

    /// <summary>Lays its panes out side by side (Horizontal) or one above the other.</summary>
    [ContentProperty("Children")]
    public class LayoutPanel
    {
        public Orientation Orientation { get; set; }

        public Collection<LayoutDocumentPane> Children { get; } = new Collection<LayoutDocumentPane>();
    }

    /// <summary>
    /// A pane of contents of which one, SelectedContent, is shown. A change of the selected
    /// content or of its index raises PropertyChanged("SelectedContentIndex").
    /// </summary>
    [ContentProperty("Children")]
    public class LayoutDocumentPane : INotifyPropertyChanged
    {
        private LayoutAnchorable selected;
        private int selectedIndex = -1;

        public LayoutDocumentPane()
        {
            Children.CollectionChanged += Children_CollectionChanged;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<LayoutAnchorable> Children { get; } = new ObservableCollection<LayoutAnchorable>();

        public LayoutAnchorable SelectedContent => selected;

        public int SelectedContentIndex => selected == null ? -1 : Children.IndexOf(selected);

        private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (LayoutAnchorable child in e.OldItems) if (!Children.Contains(child)) child.Parent = null;
            }
            if (e.NewItems != null)
            {
                foreach (LayoutAnchorable child in e.NewItems) child.Parent = this;
            }
            // A pane with visible contents always shows one of them.
            Select(selected != null && selected.IsVisible && Children.Contains(selected) ? selected : FirstVisible());
        }

        private LayoutAnchorable FirstVisible() => Children.FirstOrDefault(c => c.IsVisible);

        internal void Select(LayoutAnchorable content)
        {
            LayoutAnchorable old = selected;
            selected = content;
            if (old != content)
            {
                old?.OnPropertyChanged(nameof(LayoutAnchorable.IsSelected));
                content?.OnPropertyChanged(nameof(LayoutAnchorable.IsSelected));
            }
            int index = SelectedContentIndex;
            if (old != content || index != selectedIndex)
            {
                selectedIndex = index;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedContent)));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedContentIndex)));
            }
        }

        internal void OnVisibilityChanged(LayoutAnchorable content)
        {
            if (!content.IsVisible && content == selected) Select(FirstVisible());
            else if (content.IsVisible && selected == null) Select(content);
        }
    }

    /// <summary>A content of a pane, shown as a tab under its Title.</summary>
    [ContentProperty("Content")]
    public class LayoutAnchorable : INotifyPropertyChanged
    {
        private string title;
        private object content;
        private object toolTip;
        private bool canHide = true;
        private bool isVisible = true;
        private bool isActive;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The pane that holds this content.</summary>
        public LayoutDocumentPane Parent { get; internal set; }

        public string Title { get => title; set => Set(ref title, value); }

        public object Content { get => content; set => Set(ref content, value); }

        public object ToolTip { get => toolTip; set => Set(ref toolTip, value); }

        /// <summary>Whether the user may hide the content; the stand-in offers no hide command.</summary>
        public bool CanHide { get => canHide; set => Set(ref canHide, value); }

        /// <summary>A hidden content keeps its place in the pane, but its tab is not shown.</summary>
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                if (Set(ref isVisible, value)) Parent?.OnVisibilityChanged(this);
            }
        }

        /// <summary>True while this is the pane's SelectedContent. Only a visible content can be selected.</summary>
        public bool IsSelected
        {
            get => Parent != null && Parent.SelectedContent == this;
            set
            {
                if (Parent == null || value == IsSelected) return;
                if (!value) Parent.Select(null);
                else if (IsVisible) Parent.Select(this);
            }
        }

        /// <summary>Activating a content selects it.</summary>
        public bool IsActive
        {
            get => isActive;
            set
            {
                Set(ref isActive, value);
                if (value) IsSelected = true;
            }
        }

        // Contents stay docked in their pane: they never float or maximize.
        public bool IsFloating => false;

        public bool IsMaximized => false;

        public double FloatingLeft => 0;

        public double FloatingTop => 0;

        public double FloatingWidth => 0;

        public double FloatingHeight => 0;

        /// <summary>Removes the content from its pane.</summary>
        public void Close()
        {
            Parent?.Children.Remove(this);
        }

        internal void OnPropertyChanged(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));

        private bool Set<T>(ref T field, T value, [CallerMemberName] string name = null)
        {
            if (Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(name);
            return true;
        }
    }
}
