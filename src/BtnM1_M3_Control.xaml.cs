/*
 * Builds a WPF panel of checkbox lists (fifteen buttons, fourteen outputs, four light groups and a
 * tone list) from fixed name arrays, giving each item a PortId equal to its array index. Every
 * item IsChecked change is forwarded to the parent through one event per list. Button changes for
 * PortIds 0–4 also drive a FIFO queue that caps how many of those buttons stay checked. The cap is
 * one or two depending on SelectedAudioOutput values in MainWindow.Btn1_5DataList, whose events
 * are subscribed in the constructor and dropped on Unloaded. After each selection change, the tone
 * list is recomputed from the checked buttons' siren tones.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Collections.Generic; // 解决Queue相关引用
using System.Linq; // 解决Reverse()、FirstOrDefault等方法引用

namespace JalbeNex
{
    public partial class BtnM1_M3_Control : UserControl, ICheckableControl, INotifyPropertyChanged
    {
        // ========== 定义事件（通知父窗口） ==========
        public event Action<PortCheckBoxItem> ButtonCheckChanged; // 按钮选中状态变化
        /// <summary>
        /// Each list event fires for every IsChecked change of an item in the matching collection
        /// and carries that item, so the parent can inspect its PortId and new state.
        /// </summary>
        public event Action<PortCheckBoxItem> PortCheckChanged;        // PortItems 选中状态变化
        public event Action<PortCheckBoxItem> FullCheckChanged;        // FullLights 选中状态变化
        public event Action<PortCheckBoxItem> MiniCheckChanged;        // MiniLights 选中状态变化
        public event Action<PortCheckBoxItem> VisorCheckChanged;       // VisorLights 选中状态变化
        public event Action<PortCheckBoxItem> TrafficCheckChanged;     // TrafficLights 选中状态变化
        public event Action TimerValueChanged;                         // 定时器值变化
        public event Action<int> TimerMinutesChanged;                  // 分钟值变化
        public event Action<int> TimerSecondsChanged;                  // 秒钟值变化

        /// <summary>
        /// Items have PortId 0–14 and are labelled Button 1 to Button 15. Only PortIds 0–4 take
        /// part in the selection-cap queue and the tone sync; the rest only raise
        /// ButtonCheckChanged.
        /// </summary>
        public ObservableCollection<PortCheckBoxItem> SetButtonItems { get; set; }
        public ObservableCollection<PortCheckBoxItem> PortItems { get; set; }
        public ObservableCollection<PortCheckBoxItem> FullLightsItems { get; set; }
        public ObservableCollection<PortCheckBoxItem> MiniLightsItems { get; set; }
        public ObservableCollection<PortCheckBoxItem> VisorLightsItems { get; set; }
        public ObservableCollection<PortCheckBoxItem> TrafficLightsItems { get; set; }

        /// <summary>
        /// Thirteen labels. Each index becomes the PortId of its FullLightsItems entry, and
        /// UpdateDisabledOptions matches that index as FullLights_&lt;index&gt;, not the label
        /// text.
        /// </summary>
        public static string[] lightbarNames =
        {
            "360° Warning Mode 1",
            "Super TD (If Applicable)",
            "360° Warning Mode 2",
            "Left Arrow",
            "Forward Facing Warning",
            "Center Out Arrow",
            "Rear Facing Warning",
            "Right Arrow",
            "Take Down",
            "Flash Pattern",
            "Alley/Tow Work Light",
            "Dim",
            "Cruise"
        };

        /// <summary>
        /// Six labels. The constructor collapses the item built from the last entry, so it stays in
        /// the collection but is hidden.
        /// </summary>
        public static string[] miniLightNames =
        {
            "Warning Mode 1",
            "Warning Mode 2",
            "Alley",
            "Flash Pattern",
            "Dim",
            "Super TD (If Applicable)",

        };

        public static string[] visorLightNames =
        {
            "Warning Mode 1",
            "Warning Mode 2",
            "Take Down",
            "Super TD (If Applicable)",
            "Flash Pattern",
            "Dim"
        };

        /// <summary>
        /// Nine labels. The item for the last entry is collapsed by the constructor yet still reset
        /// by ClearButton_Click and matched by UpdateDisabledOptions.
        /// </summary>
        public static string[] trafficNames =
        {
            "Warning Mode 1",
            "Left Arrow",
            "Warning Mode 2",
            "Center Out Arrow",
            "Flash Pattern",
            "Right Arrow",
            "Dim",
            "Fast T/A Sweep",
            "Warning"
        };
        /// <summary>
        /// Indexed by siren tone value: SyncSelectedBtnSirenTones checks TonesItems[i] when a
        /// checked button's SelectedSirenTone equals i, and ignores tone values outside 0 to Length
        /// - 1.
        /// </summary>
        public static string[] tonesNames =
        {
            "",
            "Wail",
            "Mech",
            "Yelp",
            "Sting",
            "Tool",
            "Hi-Lo",
            "Horn A",
            "Horn B",
            "Radio Rebroadcast"
        };

        // 已选中按钮的顺序队列
        private Queue<int> _selectedBtnOrderQueue = new Queue<int>();

        // 双向绑定属性1
        private int _selectedButtonType;
        public ObservableCollection<PortCheckBoxItem> TonesItems { get; set; }
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged. The constructor
        /// and ClearButton_Click reset it to 0.
        /// </summary>
        public int SelectedButtonType
        {
            get => _selectedButtonType;
            set
            {
                _selectedButtonType = value;
                OnPropertyChanged(nameof(SelectedButtonType));
            }
        }

        // 双向绑定属性2
        private int? _timerSeconds;
        /// <summary>
        /// Raises PropertyChanged and TimerSecondsChanged on every assignment with no equality
        /// check, passing 0 for null, so a binding that writes the same value still notifies
        /// listeners.
        /// </summary>
        public int? MyTimerSeconds
        {
            get => _timerSeconds;
            set
            {
                _timerSeconds = value;
                OnPropertyChanged(nameof(MyTimerSeconds));


                TimerSecondsChanged?.Invoke(value ?? 0);
            }
        }

        // 双向绑定属性3
        private int? _timerMinutes;
        /// <summary>
        /// Unlike MyTimerSeconds, this notifies only when the value differs, reporting null to
        /// TimerMinutesChanged as 0. For example, setting 5 twice fires the events once.
        /// </summary>
        public int? TimerMinutes
        {
            get => _timerMinutes;
            set
            {
                if (_timerMinutes != value)
                {
                    _timerMinutes = value;
                    OnPropertyChanged(nameof(TimerMinutes));
                    TimerMinutesChanged?.Invoke(value ?? 0);
                }
            }
        }

        /// <summary>
        /// Order matters: each CollectionChanged handler is attached before its list is filled, so
        /// every Add below runs the handler and hooks that item's PropertyChanged.
        /// </summary>
        public BtnM1_M3_Control()
        {
            InitializeComponent();
            PortItems = new ObservableCollection<PortCheckBoxItem>();
            FullLightsItems = new ObservableCollection<PortCheckBoxItem>();
            MiniLightsItems = new ObservableCollection<PortCheckBoxItem>();
            VisorLightsItems = new ObservableCollection<PortCheckBoxItem>();
            TrafficLightsItems = new ObservableCollection<PortCheckBoxItem>();
            SetButtonItems = new ObservableCollection<PortCheckBoxItem>();

            // 绑定集合变化事件
            PortItems.CollectionChanged += PortItems_CollectionChanged;
            FullLightsItems.CollectionChanged += FullLightBarItems_CollectionChanged;
            MiniLightsItems.CollectionChanged += MiniLightsItems_CollectionChanged;
            VisorLightsItems.CollectionChanged += VisorLightsItems_CollectionChanged;
            TrafficLightsItems.CollectionChanged += TrafficLightsItems_CollectionChanged;
            SetButtonItems.CollectionChanged += SetButtonItems_CollectionChanged;


            // TonesItems gets no CollectionChanged hook, so checking a tone item raises none of
            // this control's events. Its checked states are written only by
            // SyncSelectedBtnSirenTones.
            TonesItems = new ObservableCollection<PortCheckBoxItem>();
            for (int i = 0; i < tonesNames.Length; i++)
            {
                TonesItems.Add(new PortCheckBoxItem { PortId = i, Content = tonesNames[i], IsChecked = false });
            }


            // 初始化Button（按钮1-15）
            for (int i = 0; i <= 14; i++)
            {
                SetButtonItems.Add(new PortCheckBoxItem { PortId = i, Content = $"Button {i + 1}" , IsChecked= false });
            }

            // 初始化Port（14个端口）
            for (int i = 0; i < 14; i++)
            {
                PortItems.Add(new PortCheckBoxItem { PortId = i, Content = $"Output {i + 1}", IsChecked = false });
            }

            // 初始化FullLights（13个光条）
            for (int i = 0; i < lightbarNames.Length; i++)
            {
                FullLightsItems.Add(new PortCheckBoxItem { PortId = i, Content = lightbarNames[i], IsChecked = false });
            }

            // 初始化MiniLight
            for (int i = 0; i < miniLightNames.Length; i++)
            {
                MiniLightsItems.Add(new PortCheckBoxItem { PortId = i, Content = miniLightNames[i], IsChecked = false });
            }

            // 初始化VisorLights
            for (int i = 0; i < visorLightNames.Length; i++)
            {
                VisorLightsItems.Add(new PortCheckBoxItem { PortId = i, Content = visorLightNames[i], IsChecked = false });
            }

            // 初始化TrafficLights
            for (int i = 0; i < trafficNames.Length; i++)
            {
                TrafficLightsItems.Add(new PortCheckBoxItem { PortId = i, Content = trafficNames[i], IsChecked = false });
            }

            // Outside subscribers cannot attach before the constructor returns, so
            // TimerSecondsChanged and TimerMinutesChanged fired here reach no outside handler;
            // these lines only set the backing values.
            SelectedButtonType = 0;
            MyTimerSeconds = 0;
            TimerMinutes = 0;

            TimerMinutes = 0;

            // 清除初始队列（避免无选中项时残留）
            _selectedBtnOrderQueue.Clear();

            // 保留DataContext，保证其他绑定生效
            DataContext = this;

            // Hooks the shared list only when MainWindow.Instance is set. Entries already present
            // get Btn1_5Data_PropertyChanged here, and entries added later are hooked by
            // Btn1_5DataList_CollectionChanged.
            if (MainWindow.Instance != null)
            {
                MainWindow.Btn1_5DataList.CollectionChanged += Btn1_5DataList_CollectionChanged;
                foreach (var data in MainWindow.Btn1_5DataList)
                {
                    data.PropertyChanged += Btn1_5Data_PropertyChanged;
                }
            }

            // 自动填充选中按钮的音频选项（同步SetButtonItems初始化的已选中按钮）
            var checkedBtnItems = SetButtonItems.Where(item => item.PortId >= 0 && item.PortId <= 4 && item.IsChecked == true).ToList();
            foreach (var btnItem in checkedBtnItems)
            {
                AddToSelectedQueue(btnItem.PortId);
            }

            // 初始化时也执行

            if (!IsSingleSelectMode() && _selectedBtnOrderQueue.Count > 2)
            {
                while (_selectedBtnOrderQueue.Count > 2)
                {
                    int oldestId = _selectedBtnOrderQueue.Dequeue();
                    var oldestItem = SetButtonItems.FirstOrDefault(item => item.PortId == oldestId);
                    if (oldestItem != null) oldestItem.IsChecked = false;
                }
            }

            // Applies the current one-or-two limit, rebuilds the queue from the checked items and
            // refreshes the tone checks.
            UpdateAssignBtnSelectionMode();

            // Sets Visibility to Collapsed for the last traffic item and, next, the last mini
            // light item. Both stay in their collections, so their PortIds still count for
            // UpdateDisabledOptions and ClearButton_Click.
            TrafficLightsItems[trafficNames.Length - 1].Visibility = Visibility.Collapsed;

            MiniLightsItems[miniLightNames.Length - 1].Visibility = Visibility.Collapsed;


            // 卸载时解绑事件（关键！避免内存泄漏）
            this.Unloaded += BtnM1_M3_Control_Unloaded;
        }

        /// <summary>
        /// Unchecks every item in all six lists, which runs each list's per-item handler; for
        /// buttons 0–4 that also means queue removal and a tone sync per button. It then resets the
        /// type and timers, empties the queue, and sets SelectedSirenTone and SelectedAudioOutput
        /// to 0 for entries with BtnId 1 to 5. The tone sync comes last.
        /// </summary>
        private void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // 重置SetButton选中状态（PortId 0-14）
            foreach (var item in SetButtonItems) item.IsChecked = false;
            // 重置Port选中状态（PortId 0-13）
            foreach (var item in PortItems) item.IsChecked = false;
            // 重置FullLights选中状态（13个光条）
            foreach (var item in FullLightsItems) item.IsChecked = false;
            // 重置MiniLights选中状态（6个迷你光条）
            foreach (var item in MiniLightsItems) item.IsChecked = false;
            // 重置VisorLights选中状态（6个头灯光条）
            foreach (var item in VisorLightsItems) item.IsChecked = false;
            // 重置TrafficLights选中状态（9个交通灯光条）
            foreach (var item in TrafficLightsItems) item.IsChecked = false;

            SelectedButtonType = 0;
            MyTimerSeconds = 0;
            TimerMinutes = 0;

            // 清除选中按钮队列（核心！避免残留状态导致光条自动选中）
            _selectedBtnOrderQueue.Clear();

            // 重置Btn1-5数据（SirenTone 和 AudioOutput）
            if (MainWindow.Instance != null && MainWindow.Btn1_5DataList != null)
            {
                // Only entries with BtnId 1 to 5 are reset. Any other entry keeps its
                // SelectedAudioOutput, so one-button mode follows only if none of them holds 1.
                // Each write here can also trigger Btn1_5Data_PropertyChanged.
                var btn1To5Data = MainWindow.Btn1_5DataList.Where(d => d.BtnId >= 1 && d.BtnId <= 5);
                foreach (var data in btn1To5Data)
                {
                    // 重置为默认值
                    data.SelectedSirenTone = 0;
                    data.SelectedAudioOutput = 0;
                }
            }

            
            // Runs after all buttons are unchecked, so no tone is collected and every tone item
            // ends unchecked.
            SyncSelectedBtnSirenTones();
        }


        /// <summary>
        /// Sets the BorderBrush of the eight TabC_ elements to red. setGrayBorder sets the same
        /// eight elements back to gray.
        /// </summary>
        public void setBorder()
        {
            TabC_A.BorderBrush = Brushes.Red;
            TabC_B.BorderBrush = Brushes.Red;
            TabC_C.BorderBrush = Brushes.Red;
            TabC_D.BorderBrush = Brushes.Red;
            TabC_E.BorderBrush = Brushes.Red;
            TabC_F.BorderBrush = Brushes.Red;
            TabC_G.BorderBrush = Brushes.Red;
            TabC_I.BorderBrush = Brushes.Red;
        }

        public void setGrayBorder()
        {
            TabC_A.BorderBrush = Brushes.Gray;
            TabC_B.BorderBrush = Brushes.Gray;
            TabC_C.BorderBrush = Brushes.Gray;
            TabC_D.BorderBrush = Brushes.Gray;
            TabC_E.BorderBrush = Brushes.Gray;
            TabC_F.BorderBrush = Brushes.Gray;
            TabC_G.BorderBrush = Brushes.Gray;
            TabC_I.BorderBrush = Brushes.Gray;
        }















        #region 辅助方法
        // 添加按钮到选中队列（仅新增/编辑时调用）
        // 公开方法：供MainWindow调用
        public void AddToSelectedQueue(int portId)
        {
            // 不在队列中时才加入队列
            if (!_selectedBtnOrderQueue.Contains(portId))
            {
                // The queue holds PortIds 0–4 in the order they were checked, and its head is the
                // one dequeued when the two-button cap is exceeded. Ids already queued are
                // skipped, so re-adding keeps the original position: [1,3] plus 3 stays [1,3].
                _selectedBtnOrderQueue.Enqueue(portId);
            }
        }
        

        /// <summary>
        /// On entering batch mode the queue is emptied, so ids queued before the batch no longer
        /// count toward the two-button cap afterwards.
        /// </summary>
        public void SetBatchLoadingState(bool isBatchLoading)
        {
            _isBatchLoading = isBatchLoading;
            if (isBatchLoading && _selectedBtnOrderQueue != null)
            {
                _selectedBtnOrderQueue.Clear();
            }
        }
        // 从选中队列中移除按钮（取消选中时调用）
        private void RemoveFromSelectedQueue(int portId)
        {
            // Queue<int> cannot remove by value, so a new queue is built from the remaining ids in
            // their existing order; for example, [0,2,4] minus 2 gives [0,4]. The field is
            // replaced rather than edited.
            if (_selectedBtnOrderQueue.Contains(portId))
            {
                var newQueue = new Queue<int>(_selectedBtnOrderQueue.Where(id => id != portId));
                _selectedBtnOrderQueue = newQueue;
            }
        }

        // 限制输入为数字
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Cancels the input when its first character is not a digit; later characters of a
            // multi-character composition are not inspected.
            e.Handled = !char.IsDigit(e.Text[0]);
        }
        #endregion

        #region 事件处理
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Bindings in the XAML see this control as DataContext, so the setters above reach them
        /// through this event.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        /// <summary>
        /// Keeps per-item subscriptions in step with the collection: added items gain
        /// PortItem_PropertyChanged and removed items lose it. The same pattern repeats for each
        /// list below, each with its own handler.
        /// </summary>
        private void PortItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (PortCheckBoxItem item in e.NewItems)
                {
                    item.PropertyChanged += PortItem_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (PortCheckBoxItem item in e.OldItems)
                {
                    item.PropertyChanged -= PortItem_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Only IsChecked changes are forwarded. Other property changes, such as the IsEnabled
        /// writes from UpdateModuleDisabledState, raise nothing here.
        /// </summary>
        private void PortItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                var changedItem = sender as PortCheckBoxItem;
                if (changedItem != null)
                {
                    // 通知父窗口（核心！触发回滚检测）
                    PortCheckChanged?.Invoke(changedItem);
                }
            }
        }

        private void FullLightBarItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (PortCheckBoxItem item in e.NewItems)
                {
                    item.PropertyChanged += FullLightBarItem_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (PortCheckBoxItem item in e.OldItems)
                {
                    item.PropertyChanged -= FullLightBarItem_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Same filter as PortItem_PropertyChanged, forwarding IsChecked changes of full light
        /// items to FullCheckChanged.
        /// </summary>
        private void FullLightBarItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                var changedItem = sender as PortCheckBoxItem;
                if (changedItem != null)
                {
                    // 通知父窗口（核心！触发回滚检测）
                    FullCheckChanged?.Invoke(changedItem);
                }
            }
        }

        private void MiniLightsItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (PortCheckBoxItem item in e.NewItems)
                {
                    item.PropertyChanged += MiniLightItem_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (PortCheckBoxItem item in e.OldItems)
                {
                    item.PropertyChanged -= MiniLightItem_PropertyChanged;
                }
            }
        }

        private void MiniLightItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                var changedItem = sender as PortCheckBoxItem;
                if (changedItem != null)
                {
                    // 通知父窗口（核心！触发回滚检测）
                    MiniCheckChanged?.Invoke(changedItem);
                }
            }
        }

        private void VisorLightsItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (PortCheckBoxItem item in e.NewItems)
                {
                    item.PropertyChanged += VisorLightItem_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (PortCheckBoxItem item in e.OldItems)
                {
                    item.PropertyChanged -= VisorLightItem_PropertyChanged;
                }
            }
        }

        private void VisorLightItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                var changedItem = sender as PortCheckBoxItem;
                if (changedItem != null)
                {
                    // 通知父窗口（核心！触发回滚检测）
                    VisorCheckChanged?.Invoke(changedItem);
                }
            }
        }

        private void TrafficLightsItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (PortCheckBoxItem item in e.NewItems)
                {
                    item.PropertyChanged += TrafficLightItem_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (PortCheckBoxItem item in e.OldItems)
                {
                    item.PropertyChanged -= TrafficLightItem_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// Same filter as PortItem_PropertyChanged; collapsed traffic items still forward if their
        /// IsChecked is changed in code, for example by ClearButton_Click.
        /// </summary>
        private void TrafficLightItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                var changedItem = sender as PortCheckBoxItem;
                if (changedItem != null)
                {
                    // 通知父窗口（核心！触发回滚检测）
                    TrafficCheckChanged?.Invoke(changedItem);
                }
            }
        }




        /// <summary>
        /// Attaches SetButtonItem_PropertyChanged to each added button. UnbindSetButtonItemEvents
        /// and BindSetButtonItemEvents later toggle the same handler directly on the items.
        /// </summary>
        private void SetButtonItems_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (PortCheckBoxItem item in e.NewItems)
                {
                    item.PropertyChanged += SetButtonItem_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (PortCheckBoxItem item in e.OldItems)
                {
                    item.PropertyChanged -= SetButtonItem_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// For PortIds 0–4, the selection cap is enforced before the parent is told. In one-button
        /// mode, checking a button unchecks the other four. Otherwise the button is queued, and
        /// when a third is checked the oldest is dequeued and unchecked. Unchecking only removes
        /// the id from the queue. Tones are then resynced.
        /// </summary>
        private void SetButtonItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                var changedItem = sender as PortCheckBoxItem;
                if (changedItem == null) return;
                int currentPortId = changedItem.PortId;

                if (currentPortId >= 0 && currentPortId <= 4)
                {
                    // 第一步：维护选中队列（切换/取消都先处理队列）
                    if (changedItem.IsChecked == true)
                    {
                        if (IsSingleSelectMode())
                        {
                            foreach (var otherItem in SetButtonItems.Where(item =>
                                item.PortId >= 0 && item.PortId <= 4 && item.PortId != currentPortId))
                            {
                                otherItem.IsChecked = false;
                                RemoveFromSelectedQueue(otherItem.PortId);
                            }
                            AddToSelectedQueue(currentPortId);
                        }
                        else
                        {
                            // With the two-button limit: check PortId 0, then 2, giving [0,2].
                            // Checking 3 gives [0,2,3]; the count is 3, so 0 is dequeued and
                            // Button 1 is unchecked, leaving [2,3].
                            AddToSelectedQueue(currentPortId);
                            if (_selectedBtnOrderQueue.Count > 2)
                            {
                                int oldestPortId = _selectedBtnOrderQueue.Dequeue();
                                var oldestItem = SetButtonItems.FirstOrDefault(item => item.PortId == oldestPortId);
                                if (oldestItem != null)
                                {
                                    oldestItem.IsChecked = false;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Unchecking does not refill the queue from other checked buttons; it
                        // simply shrinks, so [2,3] minus 2 gives [3].
                        RemoveFromSelectedQueue(currentPortId);
                    }

                    SyncSelectedBtnSirenTones();
                }

                // Reached for every button's IsChecked change, including PortIds 5–14, which skip
                // the queue logic above.
                Console.WriteLine($"选项{changedItem.Content}的选中状态变为：{changedItem.IsChecked}");
                ButtonCheckChanged?.Invoke(changedItem);
            }
        }

        /// <summary>
        /// One-button mode holds only when MainWindow.Instance is set and no entry of
        /// Btn1_5DataList has SelectedAudioOutput 1. A single entry with 1 allows two buttons, and
        /// with no Instance the two-button rule applies.
        /// </summary>
        private bool IsSingleSelectMode()
        {
            return MainWindow.Instance != null &&
                   !MainWindow.Btn1_5DataList.Any(data => data.SelectedAudioOutput == 1);
        }

        /// <summary>
        /// When set to true, UpdateAssignBtnSelectionMode returns at once, leaving checked states,
        /// queue and tone checks as they are.
        /// </summary>
        private bool _isSkipUpdateAssignMode = false;
        // 设置是否跳过隔离按钮的方法
        public void SetSkipUpdateAssignMode(bool isSkip)
        {
            _isSkipUpdateAssignMode = isSkip;
        }

        // 公开方法：清空选中队列（供MainWindow调用）
        public void ClearSelectedQueue()
        {
            // Empties the order without touching IsChecked. Buttons that stay checked no longer
            // count toward the cap until added back through AddToSelectedQueue.
            if (_selectedBtnOrderQueue != null)
            {
                _selectedBtnOrderQueue.Clear();
            }
        }
        /// <summary>
        /// Rebuilds the queue from the current IsChecked states in collection order, not from the
        /// earlier selection order. In one-button mode the lowest-index checked button wins: with 1
        /// and 3 checked, 3 is unchecked and the queue becomes [1].
        /// </summary>
        private void UpdateAssignBtnSelectionMode()
        {
            if (_isSkipUpdateAssignMode) return;

            var assignControlItems = SetButtonItems.Where(item => item.PortId >= 0 && item.PortId <= 4).ToList();
            bool isSingleSelect = IsSingleSelectMode();

            // 清空旧队列（保证队列只保留最新需要的按钮）
            _selectedBtnOrderQueue.Clear();

            if (isSingleSelect)
            {
                var checkedItems = assignControlItems.Where(item => item.IsChecked == true).ToList();
                if (checkedItems.Count > 1)
                {
                    for (int i = 1; i < checkedItems.Count; i++)
                    {
                        checkedItems[i].IsChecked = false;
                    }
                }

                // 重建队列：仅保留第一个选中的按钮
                foreach (var item in checkedItems.Take(1))
                {
                    AddToSelectedQueue(item.PortId);
                }
            }
            else
            {
                // In two-button mode the last two checked buttons by collection order are kept.
                // With 0, 1 and 3 checked, 1 and 3 stay, 0 is unchecked and the queue becomes
                // [1,3]. Buttons already unchecked outside the kept pair are set false again.
                var checkedItems = assignControlItems.Where(item => item.IsChecked == true).ToList();
                var validItems = checkedItems.Where(item => item.PortId >= 0 && item.PortId <= 4).ToList();

                // 关键：无论有无回滚，强制保留最后2个按钮
                if (validItems.Count > 2)
                {
                    validItems = validItems.Skip(validItems.Count - 2).ToList();
                    // 重新取消非最后2个按钮的选中状态
                    foreach (var item in assignControlItems.Where(item => !validItems.Contains(item)))
                    {
                        item.IsChecked = false;
                    }
                }

                // 重建队列：写入最多2个按钮
                foreach (var item in validItems)
                {
                    AddToSelectedQueue(item.PortId);
                }
            }

            // Runs after the rebuild so the tone checks match the trimmed selection.
            SyncSelectedBtnSirenTones();
        }


        /// <summary>
        /// Hooks or unhooks Btn1_5Data_PropertyChanged as entries come and go, then reapplies the
        /// limit, because adding or removing an entry whose SelectedAudioOutput is 1 can switch
        /// between one- and two-button mode.
        /// </summary>
        private void Btn1_5DataList_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (Btn1_5Data data in e.NewItems)
                {
                    data.PropertyChanged += Btn1_5Data_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (Btn1_5Data data in e.OldItems)
                {
                    data.PropertyChanged -= Btn1_5Data_PropertyChanged;
                }
            }

            UpdateAssignBtnSelectionMode();
        }

        private void Btn1_5Data_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var changedData = sender as Btn1_5Data;
            if (changedData == null) return;

            // A changed audio output can flip IsSingleSelectMode. For example, setting the only
            // entry with 1 back to 0 cuts two checked buttons down to the lower-index one.
            if (e.PropertyName == nameof(Btn1_5Data.SelectedAudioOutput))
            {
                // 模式变化时更新按钮选中状态
                UpdateAssignBtnSelectionMode();
                // 模式切换后同步音频选项
                SyncSelectedBtnSirenTones();
            }
            else if (e.PropertyName == nameof(Btn1_5Data.SelectedSirenTone))
            {
                // 监听音频选项值变化，同步隔离按钮的选中状态
                int btnPortId = changedData.BtnId - 1;
                var selectControlItem = SetButtonItems.FirstOrDefault(item => item.PortId == btnPortId);
                if (selectControlItem != null && selectControlItem.IsChecked == true)
                {
                    // 仅当按钮选中时，才更新音频状态
                    SyncSelectedBtnSirenTones();
                }
            }

        }

        /// <summary>
        /// Maps each checked PortId p (0–4) to the entry with BtnId p + 1, collects its
        /// SelectedSirenTone if it lies within TonesItems, then checks exactly those tone items and
        /// unchecks the rest. For example, Buttons 1 and 2 with tones 2 and 4 check Mech and Sting.
        /// Two buttons sharing a tone check a single item.
        /// </summary>
        internal void SyncSelectedBtnSirenTones()
        {
            if (MainWindow.Instance == null || MainWindow.Btn1_5DataList == null) return;
            var selectedTones = new List<int>();

            var checkedBtns = SetButtonItems.Where(item => item.PortId >= 0 && item.PortId <= 4 && item.IsChecked == true).ToList();
            foreach (var btnItem in checkedBtns)
            {
                int btnId = btnItem.PortId + 1;
                var btnData = MainWindow.Btn1_5DataList.FirstOrDefault(data => data.BtnId == btnId);
                if (btnData != null && btnData.SelectedSirenTone >= 0 && btnData.SelectedSirenTone < TonesItems.Count)
                {
                    selectedTones.Add(btnData.SelectedSirenTone);
                }
            }

            for (int i = 0; i < TonesItems.Count; i++)
            {
                TonesItems[i].IsChecked = selectedTones.Contains(i);
            }
        }


        /// <summary>
        /// Undoes the constructor's subscriptions so MainWindow's list and its entries stop calling
        /// into this control. The per-item handlers on this control's own lists remain attached to
        /// those items.
        /// </summary>
        private void BtnM1_M3_Control_Unloaded(object sender, RoutedEventArgs e)
        {
            // 解绑与MainWindow的关联事件
            if (MainWindow.Instance != null)
            {
                MainWindow.Btn1_5DataList.CollectionChanged -= Btn1_5DataList_CollectionChanged;
                foreach (var data in MainWindow.Btn1_5DataList)
                {
                    data.PropertyChanged -= Btn1_5Data_PropertyChanged;
                }
            }

            // 解绑自身集合事件（可选，确保无残留）
            PortItems.CollectionChanged -= PortItems_CollectionChanged;
            FullLightsItems.CollectionChanged -= FullLightBarItems_CollectionChanged;
            MiniLightsItems.CollectionChanged -= MiniLightsItems_CollectionChanged;
            VisorLightsItems.CollectionChanged -= VisorLightsItems_CollectionChanged;
            TrafficLightsItems.CollectionChanged -= TrafficLightsItems_CollectionChanged;
            SetButtonItems.CollectionChanged -= SetButtonItems_CollectionChanged;
        }


        /// <summary>
        /// Each item of PortItems and the four light lists is enabled unless
        /// "&lt;module&gt;_&lt;PortId&gt;" is in the set; for example, "TrafficLights_8" disables
        /// the last traffic item. Every item is written on each call, so keys absent from the set
        /// re-enable their items. SetButtonItems and TonesItems are not touched.
        /// </summary>
        public void UpdateDisabledOptions(HashSet<string> disabledOptionKeys)
        {

            // 将Key格式转换为需要的：前缀_PortId
            // 比如Key是"Port"，并且当前Item的PortId是0，那么最终Key是"Port_0"
            UpdateModuleDisabledState("Port", PortItems, disabledOptionKeys);
            UpdateModuleDisabledState("FullLights", FullLightsItems, disabledOptionKeys);
            UpdateModuleDisabledState("MiniLights", MiniLightsItems, disabledOptionKeys);
            UpdateModuleDisabledState("VisorLights", VisorLightsItems, disabledOptionKeys);
            UpdateModuleDisabledState("TrafficLights", TrafficLightsItems, disabledOptionKeys);
        }

        private void UpdateModuleDisabledState(string moduleType,
            ObservableCollection<PortCheckBoxItem> items,
            HashSet<string> disabledKeys)
        {
            foreach (var item in items)
            {
                // 拼接完整的Key，比如 "Port_5"
                string fullKey = $"{moduleType}_{item.PortId}";

                // 判断这个Key是否在禁用集合里
                item.IsEnabled = !disabledKeys.Contains(fullKey);
            }
        }

        private bool _isBatchLoading = false;

        /// <summary>
        /// Detaching lets callers change button IsChecked without queue trimming, tone sync or
        /// ButtonCheckChanged. Pair it with one BindSetButtonItemEvents call, since each += adds
        /// another subscription and a doubled handler runs twice per change.
        /// </summary>
        public void UnbindSetButtonItemEvents()
        {
            foreach (var item in SetButtonItems)
            {
                item.PropertyChanged -= SetButtonItem_PropertyChanged;
            }
        }

        public void BindSetButtonItemEvents()
        {
            foreach (var item in SetButtonItems)
            {
                item.PropertyChanged += SetButtonItem_PropertyChanged;
            }
        }






        #endregion


    }


}
