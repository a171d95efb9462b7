// Stand-in for the outside Wpf.TabControl library, which no package registry serves: a WPF tab control whose
// tabs are added through AddTabItem and closed by a button in their header, raising the events the log window
// listens to.
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Wpf.Controls
{
    public class NewTabItemEventArgs : EventArgs
    {
    }

    public class TabItemEventArgs : EventArgs
    {
        public TabItemEventArgs(TabItem tabItem)
        {
            TabItem = tabItem;
        }

        public TabItem TabItem { get; private set; }
    }

    public class TabItemCancelEventArgs : CancelEventArgs
    {
        public TabItemCancelEventArgs(TabItem tabItem)
        {
            TabItem = tabItem;
        }

        public TabItem TabItem { get; private set; }
    }

    public class TabControl : System.Windows.Controls.TabControl
    {
        public event EventHandler<CancelEventArgs> TabItemAdding;
        public event EventHandler<NewTabItemEventArgs> NewTabItem;
        public event EventHandler<TabItemEventArgs> TabItemAdded;
        public event EventHandler<TabItemCancelEventArgs> TabItemClosing;
        public event EventHandler<TabItemEventArgs> TabItemClosed;

        /// <summary>
        /// Adds and selects a new, empty tab unless a TabItemAdding handler cancels; TabItemAdded hands it on to
        /// be filled.
        /// </summary>
        public void AddTabItem()
        {
            var adding = new CancelEventArgs();
            if (TabItemAdding != null)
            {
                TabItemAdding(this, adding);
            }
            if (adding.Cancel)
            {
                return;
            }
            if (NewTabItem != null)
            {
                NewTabItem(this, new NewTabItemEventArgs());
            }
            var tabItem = new TabItem();
            Items.Add(tabItem);
            SelectedItem = tabItem;
            if (TabItemAdded != null)
            {
                TabItemAdded(this, new TabItemEventArgs(tabItem));
            }
        }

        internal void CloseTabItem(TabItem tabItem)
        {
            var closing = new TabItemCancelEventArgs(tabItem);
            if (TabItemClosing != null)
            {
                TabItemClosing(this, closing);
            }
            if (closing.Cancel)
            {
                return;
            }
            Items.Remove(tabItem);
            if (TabItemClosed != null)
            {
                TabItemClosed(this, new TabItemEventArgs(tabItem));
            }
        }
    }

    public class TabItem : System.Windows.Controls.TabItem
    {
        public TabItem()
        {
            // The header shows its content, with access keys as a plain TabItem does, followed by a close button.
            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetBinding(ContentPresenter.ContentProperty, new Binding());
            header.SetValue(ContentPresenter.RecognizesAccessKeyProperty, true);
            var close = new FrameworkElementFactory(typeof(Button));
            close.SetValue(ContentControl.ContentProperty, "×");
            close.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
            close.AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(CloseButton_Click));
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            panel.AppendChild(header);
            panel.AppendChild(close);
            HeaderTemplate = new DataTemplate { VisualTree = panel };
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            var tabControl = Parent as TabControl;
            if (tabControl != null)
            {
                tabControl.CloseTabItem(this);
            }
        }
    }
}
