/*
 * Turns a ListViewItem passed as the binding value into its position within the enclosing
 * ListView. Convert walks up the visual tree to the nearest ListView and asks its
 * ItemContainerGenerator for the container's index. If that yields -1, it looks up the item's
 * DataContext in ListView.Items. Any other value, a missing ListView or an exception gives -1, and
 * ConvertBack is not supported.
 */
using System;
using System.Windows.Controls;
using System.Windows.Data;

namespace JalbeNex
{
    public class IndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                // 1. 确保绑定源是ListViewItem（排除非列表项元素）
                if (value is not ListViewItem listViewItem) return -1;

                // 2. 向上查找最近的祖先ListView（替代VisualParent.FindAncestor<T>()）
                var listView = FindAncestor<ListView>(listViewItem);
                if (listView == null) return -1;

                // 3. 用ItemContainerGenerator获取绝对位置（优先）
                int absoluteIndex = listView.ItemContainerGenerator.IndexFromContainer(listViewItem);

                // 4. 若ItemContainerGenerator失效（如数据变化、UI未渲染），用数据索引兜底
                if (absoluteIndex == -1)
                {
                    // 直接在ItemsSource中查找当前DataContext的索引
                    absoluteIndex = listView.Items.IndexOf(listViewItem.DataContext);
                }

                // This can still be -1 when the DataContext is not among the list's items.
                return absoluteIndex;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"获取绝对位置失败：{ex.Message}");
                return -1;
            }
        }


        // 向上遍历可视化树，查找指定类型的祖先元素
        private T? FindAncestor<T>(System.Windows.DependencyObject current) where T : System.Windows.DependencyObject
        {
            // 循环向上查找父元素，直到找到目标类型或到达根节点
            while (current != null)
            {
                // 尝试将当前元素转换为目标类型
                if (current is T targetElement)
                {
                    // The starting element is tested first, so an element already of type T is
                    // returned as it is.
                    return targetElement;
                }
                // 继续向上遍历父元素
                current = System.Windows.Media.VisualTreeHelper.GetParent(current);
            }
            // 未找到目标祖先元素
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
