/*
 * Builds a WPF user control with five groups of checkbox items: 14 numbered outputs plus four
 * light groups named by the static arrays. It also holds a button-type selector and a
 * minutes/seconds timer, and reports changes outward through events. The constructor creates every
 * item with a 0-based PortId equal to its position. When an item's IsChecked changes, handlers
 * raise OptionStateChanged with the group name, PortId and state, then a per-group event.
 * Light-group changes also run CheckFlashPatternStatus, which moves SelectedButtonType to 1 when a
 * Flash Pattern item becomes checked; ClearDataCommand resets items, timers and selector and
 * notifies listeners of each cleared item.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JalbeNex
{
    public partial class Btn6_15_Control : UserControl, INotifyPropertyChanged, ICheckableControl
    {
        /// <summary>
        /// Labels for FullLightsItems. Each label's index becomes its item's PortId (0 to 12), so
        /// reordering or inserting entries changes the IDs sent in OptionStateChanged. The "Flash
        /// Pattern" entry at index 9 is found by CheckFlashPatternStatus through its text.
        /// </summary>
        public static string[] lightbarNames = new[]
        {
            "360° Warning Mode 1", "Super TD (If Applicable)", "360° Warning Mode 2",
            "Left Arrow", "Forward Facing Warning", "Center Out Arrow",
            "Rear Facing Warning", "Right Arrow", "Take Down", "Flash Pattern",
            "Alley/Tow Work Light", "Dim", "Cruise"
        };
        /// <summary>
        /// Six MiniLights labels with PortId 0 to 5, and "Flash Pattern" at index 3. The
        /// constructor hides the last one.
        /// </summary>
        public static string[] miniLightNames = new[]
        {
            "Warning Mode 1", "Warning Mode 2", "Alley", "Flash Pattern", "Dim", "Super TD (If Applicable)"
        };
        /// <summary>
        /// Six VisorLights labels with PortId 0 to 5 and "Flash Pattern" at index 4. None of them
        /// is hidden.
        /// </summary>
        public static string[] visorLightNames = new[]
        {
            "Warning Mode 1", "Warning Mode 2", "Take Down", "Super TD (If Applicable)", "Flash Pattern", "Dim"
        };
        /// <summary>
        /// Nine TrafficLights labels with PortId 0 to 8 and "Flash Pattern" at index 4. The
        /// constructor hides the last one, "Warning".
        /// </summary>
        public static string[] trafficNames = new[]
        {
            "Warning Mode 1", "Left Arrow", "Warning Mode 2", "Center Out Arrow", "Flash Pattern", "Right Arrow", "Dim", "Fast T/A Sweep", "Warning"
        };

        /// <summary>
        /// These are bound from XAML through DataContext. Their setters raise no PropertyChanged,
        /// and the item subscriptions are made only on the instances created in the constructor, so
        /// these collections should not be replaced after construction.
        /// </summary>
        public ObservableCollection<PortCheckBoxItem> PortItems { get; set; }
        public ObservableCollection<PortCheckBoxItem> FullLightsItems { get; set; }
        public ObservableCollection<PortCheckBoxItem> MiniLightsItems { get; set; }
        public ObservableCollection<PortCheckBoxItem> VisorLightsItems { get; set; }
        public ObservableCollection<PortCheckBoxItem> TrafficLightsItems { get; set; }

        /// <summary>
        /// Each per-group event receives the item whose check state changed, and consumers read
        /// PortId and IsChecked from it.
        /// </summary>
        public event Action<PortCheckBoxItem> PortCheckChanged;
        public event Action<PortCheckBoxItem> FullCheckChanged;
        public event Action<PortCheckBoxItem> MiniCheckChanged;
        public event Action<PortCheckBoxItem> VisorCheckChanged;
        public event Action<PortCheckBoxItem> TrafficCheckChanged;

        public event PropertyChangedEventHandler PropertyChanged;

        public ICommand ClearDataCommand { get; }

        /// <summary>
        /// Order matters here. The named CollectionChanged handlers are attached before
        /// InitCheckBoxCollection adds items, so each item is subscribed as it is added. The
        /// Visibility lines and the final CheckFlashPatternStatus need the collections already
        /// filled.
        /// </summary>
        public Btn6_15_Control()
        {
            InitializeComponent();

            // RelayCommand wraps ClearAllData so that a bound control in the XAML can reset the
            // whole control.
            ClearDataCommand = new RelayCommand(ClearAllData);

            SelectedButtonType = 0;
            // _timerSeconds starts null, so this assignment passes the change check, stores 0 and
            // raises TimerSecondsChanged(0).
            TimerSeconds = 0;
            TimerMinutes = 0;

            PortItems = new ObservableCollection<PortCheckBoxItem>();
            FullLightsItems = new ObservableCollection<PortCheckBoxItem>();
            MiniLightsItems = new ObservableCollection<PortCheckBoxItem>();
            VisorLightsItems = new ObservableCollection<PortCheckBoxItem>();
            TrafficLightsItems = new ObservableCollection<PortCheckBoxItem>();

            // These handlers give each item its first PropertyChanged subscription.
            // InitCheckBoxCollection below adds a second one per item.
            PortItems.CollectionChanged += PortItems_CollectionChanged;
            FullLightsItems.CollectionChanged += FullLightBarItems_CollectionChanged;
            MiniLightsItems.CollectionChanged += MiniLightsItems_CollectionChanged;
            VisorLightsItems.CollectionChanged += VisorLightsItems_CollectionChanged;
            TrafficLightsItems.CollectionChanged += TrafficLightsItems_CollectionChanged;

            // 1:1 绑定（Port 14）
            InitCheckBoxCollection(
                PortItems,
                Enumerable.Range(0, 14).Select(i => $"Output {i + 1}").ToArray(),
                item =>
                {
                    // This lambda runs on any property change of the item, not only IsChecked, and
                    // it reports a null IsChecked as false. The Port group does not call
                    // CheckFlashPatternStatus because it has no Flash Pattern item.
                    OptionStateChanged?.Invoke("Port", item.PortId, item.IsChecked ?? false);
                    PortCheckChanged?.Invoke(item);
                }
            );

            InitCheckBoxCollection(
                FullLightsItems,
                lightbarNames,
                item =>
                {
                    OptionStateChanged?.Invoke("FullLights", item.PortId, item.IsChecked ?? false);
                    FullCheckChanged?.Invoke(item);
                    // This runs after both events, so listeners see the item change before
                    // SelectedButtonType may jump to 1.
                    CheckFlashPatternStatus();
                }
            );
            InitCheckBoxCollection(
                MiniLightsItems,
                miniLightNames,
                item =>
                {
                    OptionStateChanged?.Invoke("MiniLights", item.PortId, item.IsChecked ?? false);
                    MiniCheckChanged?.Invoke(item);
                    CheckFlashPatternStatus();
                }
            );
            InitCheckBoxCollection(
                VisorLightsItems,
                visorLightNames,
                item =>
                {
                    OptionStateChanged?.Invoke("VisorLights", item.PortId, item.IsChecked ?? false);
                    VisorCheckChanged?.Invoke(item);
                    CheckFlashPatternStatus();
                }
            );
            InitCheckBoxCollection(
                TrafficLightsItems,
                trafficNames,
                item =>
                {
                    OptionStateChanged?.Invoke("TrafficLights", item.PortId, item.IsChecked ?? false);
                    TrafficCheckChanged?.Invoke(item);
                    CheckFlashPatternStatus();
                }
            );
            // Length - 1 picks the last item: index 8 ("Warning") in traffic and index 5 ("Super
            // TD (If Applicable)") in mini. The items stay in their collections with their
            // PortIds; only their Visibility is set to Hidden.
            TrafficLightsItems[trafficNames.Length - 1].Visibility = Visibility.Hidden;
            MiniLightsItems[miniLightNames.Length - 1].Visibility = Visibility.Hidden;
            // The control becomes its own binding source, so XAML paths such as PortItems or
            // SelectedButtonType resolve against this instance.
            DataContext = this;
            // Every item is unchecked here, so the check leaves SelectedButtonType at 0 and the
            // remembered flag false.
            CheckFlashPatternStatus(); // 初始化时检查一次
        }

        // ======= UI切换逻辑变量 =======
        private bool _lastFlashPatternChecked = false;

        // ======= Flash Pattern 检测方法 =======
        public void CheckFlashPatternStatus()
        {
            // 收集所有 Flash Pattern 项（FullLights、MiniLights、VisorLights、TrafficLights）
            var flashPatternItems = new List<PortCheckBoxItem>();
            // Content is matched without regard to case. Each of the four light arrays holds
            // exactly one "Flash Pattern", so the list ends with four items. Renaming that label
            // in an array would drop it from this check.
            flashPatternItems.AddRange(FullLightsItems.Where(x => x.Content.Equals("Flash Pattern", StringComparison.OrdinalIgnoreCase)));
            flashPatternItems.AddRange(MiniLightsItems.Where(x => x.Content.Equals("Flash Pattern", StringComparison.OrdinalIgnoreCase)));
            flashPatternItems.AddRange(VisorLightsItems.Where(x => x.Content.Equals("Flash Pattern", StringComparison.OrdinalIgnoreCase)));
            flashPatternItems.AddRange(TrafficLightsItems.Where(x => x.Content.Equals("Flash Pattern", StringComparison.OrdinalIgnoreCase)));

            // 检查是否有任意一个被选中
            bool anyFlashPatternChecked = flashPatternItems.Any(x => x.IsChecked == true);

            // 只要有一个被选中就切换到 Rotator Settings
            if (anyFlashPatternChecked && !_lastFlashPatternChecked)
            {
                // 切换到 Rotator Settings 界面（索引1）
                SelectedButtonType = 1;
            }

            // Storing the previous result makes the switch edge-triggered. For example, checking
            // FullLights Flash Pattern (false to true) sets type 1. If the user then picks type 0
            // and also checks MiniLights Flash Pattern, nothing changes, because the flag is
            // already true. Type 1 is forced again only after all four are unchecked and one is
            // rechecked.
            _lastFlashPatternChecked = anyFlashPatternChecked;
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // 以下所有集合的事件确保外部通知
        private void PortItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Items get the IsChecked relay when added and lose it when removed. A Reset
            // notification, as raised by Clear, has null NewItems and OldItems, so neither loop
            // runs for it.
            if (e.NewItems != null)
                foreach (PortCheckBoxItem item in e.NewItems)
                    item.PropertyChanged += PortItem_PropertyChanged;
            if (e.OldItems != null)
                foreach (PortCheckBoxItem item in e.OldItems)
                    item.PropertyChanged -= PortItem_PropertyChanged;
        }
        private void PortItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsChecked changes are forwarded, with null reported as false. Unlike the
            // constructor's lambdas, this relay does not call CheckFlashPatternStatus.
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                var item = sender as PortCheckBoxItem;
                if (item != null)
                {
                    OptionStateChanged?.Invoke("Port", item.PortId, item.IsChecked ?? false);
                    PortCheckChanged?.Invoke(item);
                }
            }
        }

        private void FullLightBarItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Uses the same add/remove subscription scheme as the Port group, wiring
            // FullLightBarItem_PropertyChanged.
            if (e.NewItems != null)
                foreach (PortCheckBoxItem item in e.NewItems)
                    item.PropertyChanged += FullLightBarItem_PropertyChanged;
            if (e.OldItems != null)
                foreach (PortCheckBoxItem item in e.OldItems)
                    item.PropertyChanged -= FullLightBarItem_PropertyChanged;
        }
        private void FullLightBarItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards IsChecked changes under the "FullLights" module name and raises
            // FullCheckChanged.
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                var item = sender as PortCheckBoxItem;
                if (item != null)
                {
                    OptionStateChanged?.Invoke("FullLights", item.PortId, item.IsChecked ?? false);
                    FullCheckChanged?.Invoke(item);
                }
            }
        }

        private void MiniLightsItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Uses the same subscription scheme for MiniLights items.
            if (e.NewItems != null)
                foreach (PortCheckBoxItem item in e.NewItems)
                    item.PropertyChanged += MiniLightItem_PropertyChanged;
            if (e.OldItems != null)
                foreach (PortCheckBoxItem item in e.OldItems)
                    item.PropertyChanged -= MiniLightItem_PropertyChanged;
        }
        private void MiniLightItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                var item = sender as PortCheckBoxItem;
                if (item != null)
                {
                    OptionStateChanged?.Invoke("MiniLights", item.PortId, item.IsChecked ?? false);
                    MiniCheckChanged?.Invoke(item);
                }
            }
        }

        private void VisorLightsItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Uses the same subscription scheme for VisorLights items.
            if (e.NewItems != null)
                foreach (PortCheckBoxItem item in e.NewItems)
                    item.PropertyChanged += VisorLightItem_PropertyChanged;
            if (e.OldItems != null)
                foreach (PortCheckBoxItem item in e.OldItems)
                    item.PropertyChanged -= VisorLightItem_PropertyChanged;
        }
        private void VisorLightItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                var item = sender as PortCheckBoxItem;
                if (item != null)
                {
                    OptionStateChanged?.Invoke("VisorLights", item.PortId, item.IsChecked ?? false);
                    VisorCheckChanged?.Invoke(item);
                }
            }
        }

        private void TrafficLightsItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Uses the same subscription scheme for TrafficLights items.
            if (e.NewItems != null)
                foreach (PortCheckBoxItem item in e.NewItems)
                    item.PropertyChanged += TrafficLightItem_PropertyChanged;
            if (e.OldItems != null)
                foreach (PortCheckBoxItem item in e.OldItems)
                    item.PropertyChanged -= TrafficLightItem_PropertyChanged;
        }
        private void TrafficLightItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                var item = sender as PortCheckBoxItem;
                if (item != null)
                {
                    OptionStateChanged?.Invoke("TrafficLights", item.PortId, item.IsChecked ?? false);
                    TrafficCheckChanged?.Invoke(item);
                }
            }
        }

        // 批量初始化
        private void InitCheckBoxCollection<T>(ObservableCollection<T> collection, string[] names, Action<T> propertyChangedAction)
            where T : PortCheckBoxItem, new()
        {
            // Adds a second CollectionChanged subscriber, so each new item also gets a handler
            // that passes the item to propertyChangedAction. That handler has no property-name
            // filter.
            collection.CollectionChanged += (s, e) =>
            {
                if (e.NewItems != null)
                    foreach (T item in e.NewItems)
                        item.PropertyChanged += (sender, args) => propertyChangedAction((T)sender);
                if (e.OldItems != null)
                    foreach (T item in e.OldItems)
                        item.PropertyChanged -= (sender, args) => propertyChangedAction((T)sender);
            };
            foreach (var name in names)
            {
                // PortId is read before Add, so it equals the item's 0-based position. With 14
                // port names the IDs run 0 to 13 while the labels read Output 1 to Output 14.
                // IsChecked is set in the initializer before any subscription exists, so no events
                // fire while the items are built.
                collection.Add(new T
                {
                    Content = name,
                    PortId = collection.Count,
                    IsChecked = false
                });
            }
        }

        // 只允许输入数字
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null) return;
            // Only the first character of the composed text is tested. A non-digit is swallowed
            // through Handled, and the box is reset to "0" with all text selected so the next
            // digit replaces it. For example, typing "a" into "12" leaves "0" selected.
            if (!char.IsDigit(e.Text[0]))
            {
                e.Handled = true;
                textBox.Text = "0";
                textBox.SelectAll();
            }
        }


        /// <summary>
        /// Each collection is reset through ClearCheckBoxItems, then the timers and type return to
        /// 0. The final CheckFlashPatternStatus finds nothing checked and resets the remembered
        /// flag, so the next Flash Pattern check switches to type 1 again.
        /// </summary>
        private void ClearAllData()
        {
            // 清空 PortItems 集合
            ClearCheckBoxItems(PortItems);

            // 清空 FullLightsItems 集合
            ClearCheckBoxItems(FullLightsItems);

            // 清空 MiniLightsItems 集合
            ClearCheckBoxItems(MiniLightsItems);

            // 清空 VisorLightsItems 集合
            ClearCheckBoxItems(VisorLightsItems);

            // 清空 TrafficLightsItems 集合
            ClearCheckBoxItems(TrafficLightsItems);

            TimerSeconds = 0;
            TimerMinutes = 0;
            SelectedButtonType = 0;
            CheckFlashPatternStatus();
        }

        private void ClearCheckBoxItems(ObservableCollection<PortCheckBoxItem> collection)
        {
            foreach (var item in collection)
            {
                // Removing before adding keeps OnCheckBoxItemPropertyChanged attached at most once
                // per item across repeated clears. It is attached nowhere else here, so items gain
                // it on their first clear. Setting IsChecked to false still fires the handlers
                // attached at construction.
                item.PropertyChanged -= OnCheckBoxItemPropertyChanged;
                item.IsChecked = false;
                item.PropertyChanged += OnCheckBoxItemPropertyChanged;

                // 触发相应的选项状态更改事件
                string moduleType = GetModuleType(collection);
                // This is raised for every item whatever its previous state, so listeners receive
                // false for each PortId in the group.
                OptionStateChanged?.Invoke(moduleType, item.PortId, false);
            }
        }
        private string GetModuleType(ObservableCollection<PortCheckBoxItem> collection)
        {
            // Compares references, not contents. Any collection other than the five properties
            // yields an empty module name.
            if (collection == PortItems)
                return "Port";
            else if (collection == FullLightsItems)
                return "FullLights";
            else if (collection == MiniLightsItems)
                return "MiniLights";
            else if (collection == VisorLightsItems)
                return "VisorLights";
            else if (collection == TrafficLightsItems)
                return "TrafficLights";
            else
                return string.Empty;
        }
        private void OnCheckBoxItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(PortCheckBoxItem.IsChecked))
                return;
            var item = sender as PortCheckBoxItem;
            if (item == null) return;

            // Contains scans each group in turn, and the first group holding the item decides
            // which event is raised. CheckFlashPatternStatus then runs for every group, ports
            // included.
            if (PortItems.Contains(item))
                PortCheckChanged?.Invoke(item);
            else if (FullLightsItems.Contains(item))
                FullCheckChanged?.Invoke(item);
            else if (MiniLightsItems.Contains(item))
                MiniCheckChanged?.Invoke(item);
            else if (VisorLightsItems.Contains(item))
                VisorCheckChanged?.Invoke(item);
            else if (TrafficLightsItems.Contains(item))
                TrafficCheckChanged?.Invoke(item);
            CheckFlashPatternStatus();
        }
        /// <summary>
        /// Empties all five collections without raising the per-group events, since no IsChecked
        /// value changes. Afterwards CheckFlashPatternStatus finds no Flash Pattern items and
        /// records false.
        /// </summary>
        public void Dispose()
        {
            // 清空 PortItems 集合
            PortItems.Clear();

            // 清空 FullLightsItems 集合
            FullLightsItems.Clear();

            // 清空 MiniLightsItems 集合
            MiniLightsItems.Clear();

            // 清空 VisorLightsItems 集合
            VisorLightsItems.Clear();

            // 清空 TrafficLightsItems 集合
            TrafficLightsItems.Clear();
        }
        private int _selectedButtonType;
        public int SelectedButtonType
        {
            get => _selectedButtonType;
            set
            {
                // There is no equality check, so every assignment, including the same value,
                // raises PropertyChanged. The value 1 is what CheckFlashPatternStatus selects, and
                // 0 is restored by ClearAllData.
                _selectedButtonType = value;
                OnPropertyChanged(nameof(SelectedButtonType));
            }
        }

        // 定时器数值变动事件
        public event Action TimerValueChanged;

        // 单独通知分钟/秒
        public event Action<int> TimerMinutesChanged;
        public event Action<int> TimerSecondsChanged;

        // 选项状态变化事件
        public event Action<string, int, bool> OptionStateChanged;

        private int? _timerSeconds;
        public int? TimerSeconds
        {
            get => _timerSeconds;
            set
            {
                // The new value is compared before null is mapped to 0. With 0 stored, assigning
                // null still counts as a change and raises both notifications again. For example,
                // going from 5 to null stores 0 and raises TimerSecondsChanged(0).
                if (_timerSeconds != value)
                {
                    _timerSeconds = value ?? 0;
                    OnPropertyChanged(nameof(TimerSeconds));
                    TimerSecondsChanged?.Invoke(value ?? 0);
                }
            }
        }

        private int? _timerMinutes;
        public int? TimerMinutes
        {
            get => _timerMinutes;
            set
            {
                // Unlike TimerSeconds there is no change check, so every assignment raises both
                // notifications. The previous value is written to debug output first.
                Debug.WriteLine(_timerMinutes);
                _timerMinutes = value ?? 0;
                OnPropertyChanged(nameof(TimerMinutes));
                TimerMinutesChanged?.Invoke(value ?? 0);
            }
        }

        /// <summary>
        /// This marks all seven bordered sections red. setGrayBorder restores the Gray set in the
        /// XAML.
        /// </summary>
        public void setBorder()
        {
            this.TabB_A.BorderBrush = Brushes.Red;
            this.TabB_B.BorderBrush = Brushes.Red;
            this.TabB_C.BorderBrush = Brushes.Red;
            this.TabB_D.BorderBrush = Brushes.Red;
            this.TabB_E.BorderBrush = Brushes.Red;
            this.TabB_F.BorderBrush = Brushes.Red;
            this.TabB_G.BorderBrush = Brushes.Red;
        }
        public void setGrayBorder()
        {
            this.TabB_A.BorderBrush = Brushes.Gray;
            this.TabB_B.BorderBrush = Brushes.Gray;
            this.TabB_C.BorderBrush = Brushes.Gray;
            this.TabB_D.BorderBrush = Brushes.Gray;
            this.TabB_E.BorderBrush = Brushes.Gray;
            this.TabB_F.BorderBrush = Brushes.Gray;
            this.TabB_G.BorderBrush = Brushes.Gray;
        }
    }
}
