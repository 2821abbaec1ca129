// Stand-in for the AvalonDock library (Xceed), which is not served here: the docking control of
// MainWindow.xaml. It shows each pane of its layout as a TabControl with one tab per content
// (header Title, tooltip ToolTip, hidden while IsVisible is false) and keeps the tab selection
// and the pane's SelectedContent in step. No docking, floating, themes or layout serialization.
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Markup;
using Xceed.Wpf.AvalonDock.Layout;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock")]
[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/avalondock", "Xceed.Wpf.AvalonDock.Layout")]

namespace Xceed.Wpf.AvalonDock
{
    [ContentProperty("Layout")]
    public class DockingManager : ContentControl
    {
        private LayoutRoot layout;

        public LayoutRoot Layout
        {
            get => layout;
            set
            {
                layout = value;
                if (IsInitialized) Build();
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            Build();
        }

        private void Build()
        {
            LayoutPanel panel = layout?.RootPanel;
            if (panel == null)
            {
                Content = null;
                return;
            }
            bool horizontal = panel.Orientation == Orientation.Horizontal;
            UniformGrid grid = new UniformGrid { Rows = horizontal ? 1 : 0, Columns = horizontal ? 0 : 1 };
            foreach (LayoutDocumentPane pane in panel.Children) grid.Children.Add(new PaneTabControl(pane));
            Content = grid;
        }

        /// <summary>The tabs of one pane. Each TabItem's Tag is its LayoutAnchorable.</summary>
        private sealed class PaneTabControl : TabControl
        {
            private readonly LayoutDocumentPane pane;
            private bool syncing;

            public PaneTabControl(LayoutDocumentPane pane)
            {
                this.pane = pane;
                SyncTabs();
                pane.Children.CollectionChanged += Children_CollectionChanged;
                pane.PropertyChanged += Pane_PropertyChanged;
                SelectionChanged += PaneTabControl_SelectionChanged;
            }

            private static TabItem NewTab(LayoutAnchorable content)
            {
                TabItem tab = new TabItem { Tag = content };
                tab.SetBinding(HeaderedContentControl.HeaderProperty, new Binding(nameof(LayoutAnchorable.Title)) { Source = content });
                tab.SetBinding(ContentProperty, new Binding(nameof(LayoutAnchorable.Content)) { Source = content });
                tab.SetBinding(ToolTipProperty, new Binding(nameof(LayoutAnchorable.ToolTip)) { Source = content });
                tab.SetBinding(VisibilityProperty, new Binding(nameof(LayoutAnchorable.IsVisible)) { Source = content, Converter = new BooleanToVisibilityConverter() });
                return tab;
            }

            private void Children_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => SyncTabs();

            /// <summary>Makes the tabs follow pane.Children, reusing the tabs of contents that stay.</summary>
            private void SyncTabs()
            {
                syncing = true;
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    TabItem tab = (TabItem)Items[i];
                    if (pane.Children.Contains((LayoutAnchorable)tab.Tag)) continue;
                    BindingOperations.ClearAllBindings(tab);
                    tab.Content = null;
                    Items.RemoveAt(i);
                }
                for (int i = 0; i < pane.Children.Count; i++)
                {
                    LayoutAnchorable content = pane.Children[i];
                    if (i < Items.Count && ((TabItem)Items[i]).Tag == content) continue;
                    TabItem tab = Items.Cast<TabItem>().FirstOrDefault(t => t.Tag == content);
                    if (tab != null) Items.Remove(tab);
                    else tab = NewTab(content);
                    Items.Insert(i, tab);
                }
                syncing = false;
                ShowSelectedContent();
            }

            private void Pane_PropertyChanged(object sender, PropertyChangedEventArgs e)
            {
                if (e.PropertyName == nameof(LayoutDocumentPane.SelectedContentIndex)) ShowSelectedContent();
            }

            private void ShowSelectedContent()
            {
                TabItem tab = Items.Cast<TabItem>().FirstOrDefault(t => t.Tag == pane.SelectedContent);
                if (SelectedItem == tab) return;
                syncing = true;
                SelectedItem = tab;
                syncing = false;
            }

            private void PaneTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
                // Selectors inside the tabs' contents raise the same routed event.
                if (e.OriginalSource != this || syncing) return;
                if (SelectedItem is TabItem tab) ((LayoutAnchorable)tab.Tag).IsSelected = true;
                // A tab that the pane did not take, e.g. a hidden one, gives way to its selection.
                ShowSelectedContent();
            }
        }
    }
}
