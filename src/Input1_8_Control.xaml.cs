/*
 * Provides a WPF settings panel for eight named inputs, where each input keeps its own output-port
 * and light-group checkboxes, button type, audio output, timer and siren choice. Every input name
 * maps to an Input1_8SingleState in _inputStateDict. When the list selection changes, the
 * on-screen values are copied into the old input's state, and then the new input's state is copied
 * back onto the bound properties and item collections. Checkbox changes in the five item
 * collections are forwarded through one event per group. A Flash Pattern tick or a Radio
 * Rebroadcast siren choice adjusts the button type or the audio output, and the selected input's
 * name decides which border panels are enabled, coloured or hidden.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Windows.Controls.Primitives;

namespace JalbeNex
{
    public partial class Input1_8_Control : UserControl, ICheckableControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Name of the input whose values are on screen. It is null until the first selection and
        /// is the key used to save the old values before a switch.
        /// </summary>
        public string _currentSelectedInput;
        /// <summary>
        /// Backing fields for the bound properties; the timer fields store 0 in place of null.
        /// </summary>
        private int _selectedButtonType;
        private int _selectedAudioOutput;
        private int _timerMinutes;
        private int _timerSeconds;
        private int _selectedSirenIndex;
        /// <summary>
        /// Seven borders that are hidden together when Horn Ring is selected and shown again for
        /// any other input; filled in the constructor after InitializeComponent so the named
        /// elements exist.
        /// </summary>
        private List<UIElement> _controlsToHide;

        // 核心：选项清单（对外暴露，供MainWindow获取当前选中的设置）
        public string CurrentSelectedInput => _currentSelectedInput;
        // 核心：状态字典（每个选项的独立状态存储）
        public Dictionary<string, Input1_8SingleState> _inputStateDict = new Dictionary<string, Input1_8SingleState>();
        /// <summary>
        /// Flash Pattern result from the previous check, so CheckFlashPatternAndUpdateButtonType
        /// reacts only to a change from unticked to ticked.
        /// </summary>
        private bool _lastFlashPatternChecked = false;
        public Input1_8_Control()
        {
            // Must run first, because the border list and the handlers below use elements named in
            // the XAML.
            InitializeComponent();
            _controlsToHide = new List<UIElement> { borderSetPorts, borderFullLightbar, borderMiniLightbar, borderVisorLightbar, borderButtonTimer, borderButtonType, borderTrafficAdvisor }; // 需要隐藏的控件集合（事先存起来，统一隐藏 / 显示，方便维护）
            // 初始化数据和绑定
            InitBaseData();                                                   // 初始化基础数据（选项、Siren列表）
            // Must follow InitBaseData, since it builds one empty state per entry of ListData.
            InitInputStates();                                                // 初始化所有选项的状态字典
            // Subscribes to collection changes before adding items, so every added item gets its
            // IsChecked handler.
            InitCheckBoxCollections();
            // While the constructor runs, IsLoaded is still false, so this returns at once and
            // leaves _lastFlashPatternChecked false.
            CheckFlashPatternAndUpdateButtonType();

            // 直接在窗口卸载事件里保存（核心）
            Unloaded += (s, e) =>
            {
                // Saves on unload so the last edited input is kept even when no further selection
                // change happens.
                if (!string.IsNullOrEmpty(_currentSelectedInput) && _inputStateDict.ContainsKey(_currentSelectedInput))
                {
                    SaveInputState(_currentSelectedInput);
                    Debug.WriteLine($"【Input1_8_Control卸载】已保存当前选中项「{_currentSelectedInput}」的状态");
                }
            };

            // 初始化默认值
            _currentSelectedInput = null;
            // These go through the setters to raise PropertyChanged. A SelectedSirenIndex of -1
            // means no siren, and its setter's Radio Rebroadcast check returns early here because
            // the control is not loaded yet.
            SelectedButtonType = 0;
            SelectedAudioOutput = 0;
            TimerMinutes = 0;
            TimerSeconds = 0;
            SelectedSirenIndex = -1;

            // 强制窗口DataContext为自身（兜底绑定）
            DataContext = this;

            // Null check on the XAML list; the handler re-evaluates Radio Rebroadcast on every
            // siren list selection change, in addition to the call from the SelectedSirenIndex
            // setter.
            if (LvSirenTones != null)
            {
                LvSirenTones.SelectionChanged += LvSirenTones_SelectionChanged;
            }
        }

        /// <summary>
        /// Runs the Radio Rebroadcast check on every siren selection change, including the clearing
        /// done on double-click.
        /// </summary>
        private void LvSirenTones_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CheckRadioRebroadcastAndUpdateAudioOutput();
        }

        // 初始化基础数据（选项、Siren列表）
        private void InitBaseData()
        {
            // 选项清单（需求示例）
            ListData = new ObservableCollection<string>
            {
                "Input 1", "Input 2", "Input 3", "Input 4", "Ignition","Park Kill","Horn Ring", "Backlight"
            };
            // Siren列表
            SirenData = new ObservableCollection<string>
            {
                "",  "Wail", "Mech","Yelp","Sting","Tool","Hi-Lo","Horn A","Horn B", "Radio Rebroadcast"
            };
        }

        /// <summary>
        /// Disables the seven option borders and leaves everything else, the input list included,
        /// as it is.
        /// </summary>
        public void EnableOnlyInputListView()
        {
            DisableAllChildrenExcept(this, "InputListView");
        }

        /// <summary>
        /// Sets IsEnabled to false on the seven option borders; the next selection change in the
        /// input list sets them again through its switch.
        /// </summary>
        private void DisableAllChildrenExcept(DependencyObject parent, string keepEnabledControlName)
        {
            borderSetPorts.IsEnabled = false;
            borderFullLightbar.IsEnabled = false;
            borderMiniLightbar.IsEnabled = false;
            borderVisorLightbar.IsEnabled = false;
            borderTrafficAdvisor.IsEnabled = false;
            borderButtonTimer.IsEnabled = false;
            borderButtonType.IsEnabled = false;
        }

        // 属性变更通知（INotifyPropertyChanged实现）
        public event PropertyChangedEventHandler PropertyChanged;

        // 触发属性变更通知
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Null-conditional call, so raising a change with no subscribers does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        // 初始化所有选项的状态字典（默认为空状态）
        private void InitInputStates()
        {
            // Keys are the exact ListData strings; every lookup, the switch on input names and
            // SetInputListViewSelectedItem depend on this spelling.
            foreach (var input in ListData)
            {
                _inputStateDict[input] = new Input1_8SingleState();
            }
        }
        // 建立双向绑定
        private void InitCheckBoxCollections()
        {
            // Fourteen output ports plus four light groups. Each item's PortId equals its index,
            // which is also the index used in the matching state array when saving and loading.
            PortItems = new ObservableCollection<PortCheckBoxItem>();
            FullLightsItems = new ObservableCollection<PortCheckBoxItem>();
            MiniLightsItems = new ObservableCollection<PortCheckBoxItem>();
            VisorLightsItems = new ObservableCollection<PortCheckBoxItem>();
            TrafficLightsItems = new ObservableCollection<PortCheckBoxItem>();


            // 监听集合变化（添加/删除项）
            PortItems.CollectionChanged += PortItems_CollectionChanged;
            FullLightsItems.CollectionChanged += FullLightBarItems_CollectionChanged;
            MiniLightsItems.CollectionChanged += MiniLightsItems_CollectionChanged;
            VisorLightsItems.CollectionChanged += VisorLightsItems_CollectionChanged;
            TrafficLightsItems.CollectionChanged += TrafficLightsItems_CollectionChanged;

            // 初始化PortItem
            for (int i = 0; i < 14; i++) PortItems.Add(new PortCheckBoxItem
            {
                PortId = i,
                Content = $"Output {i + 1}",
                IsChecked = false
            });

            // 初始化FullLightBarItem
            for (int i = 0; i < lightbarNames.Length; i++) FullLightsItems.Add(new PortCheckBoxItem
            {
                PortId = i,
                Content = lightbarNames[i],
                IsChecked = false
            });

            // 初始化MiniLightItem
            for (int i = 0; i < miniLightNames.Length; i++) MiniLightsItems.Add(new PortCheckBoxItem
            {
                PortId = i,
                Content = miniLightNames[i],
                IsChecked = false
            });

            // 初始化VisorLightItem
            for (int i = 0; i < visorLightNames.Length; i++) VisorLightsItems.Add(new PortCheckBoxItem
            {
                PortId = i,
                Content = visorLightNames[i],
                IsChecked = false
            });

            // 初始化TrafficLightItem
            for (int i = 0; i < trafficNames.Length; i++) TrafficLightsItems.Add(new PortCheckBoxItem
            {
                PortId = i,
                Content = trafficNames[i],
                IsChecked = false
            });

            // Collapses the last entry of the traffic and mini groups ("Warning" and "Super TD (If
            // Applicable)"). The items still exist and are still saved and loaded by index.
            TrafficLightsItems[trafficNames.Length - 1].Visibility = Visibility.Collapsed;
            MiniLightsItems[miniLightNames.Length - 1].Visibility = Visibility.Collapsed;
        }
        // 监听集合变化（添加/删除项时绑定/解绑IsChecked监听）
        private void PortItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Hooks new items and unhooks removed ones, so only items currently in PortItems
            // report changes.
            if (e.NewItems != null)
            {
                foreach (PortCheckBoxItem item in e.NewItems)
                {
                    item.PropertyChanged += PortItem_PropertyChanged; // 绑定IsChecked变化监听
                }
            }
            if (e.OldItems != null)
            {
                foreach (PortCheckBoxItem item in e.OldItems)
                {
                    item.PropertyChanged -= PortItem_PropertyChanged; // 移除旧项监听
                }
            }
        }

        /// <summary>
        /// Raised after an item's IsChecked notification, with one event per group. Each carries
        /// the item so listeners can read PortId, Content and IsChecked.
        /// </summary>
        public event Action<PortCheckBoxItem> PortCheckChanged;
        public event Action<PortCheckBoxItem> FullCheckChanged;
        public event Action<PortCheckBoxItem> MiniCheckChanged;
        public event Action<PortCheckBoxItem> VisorCheckChanged;
        public event Action<PortCheckBoxItem> TrafficCheckChanged;
        /// <summary>
        /// The eight input names shown in the list; the siren list is the only place where an empty
        /// entry appears, at index 0.
        /// </summary>
        public ObservableCollection<string> ListData { get; set; }
        public ObservableCollection<string> SirenData { get; set; }
        public ObservableCollection<PortCheckBoxItem> PortItems { get; set; }
        public ObservableCollection<PortCheckBoxItem> FullLightsItems { get; set; }
        public ObservableCollection<PortCheckBoxItem> MiniLightsItems { get; set; }
        public ObservableCollection<PortCheckBoxItem> VisorLightsItems { get; set; }
        public ObservableCollection<PortCheckBoxItem> TrafficLightsItems { get; set; }

        /// <summary>
        /// The order of each array fixes the PortId and the state-array index of every light
        /// option, so reordering changes which saved value goes to which checkbox. The arrays hold
        /// 13, 6, 6 and 9 entries.
        /// </summary>
        public static string[] lightbarNames = new string[] { "360° Warning Mode 1", "Super TD (If Applicable)", "360° Warning Mode 2", "Left Arrow", "Forward Facing Warning", "Center Out Arrow", "Rear Facing Warning", "Right Arrow", "Take Down", "Flash Pattern", "Alley/Tow Work Light", "Dim", "Cruise" };
        public static string[] miniLightNames = new string[] { "Warning Mode 1", "Warning Mode 2", "Alley", "Flash Pattern", "Dim", "Super TD (If Applicable)" };
        public static string[] visorLightNames = new string[] { "Warning Mode 1", "Warning Mode 2", "Take Down", "Super TD (If Applicable)", "Flash Pattern", "Dim" };
        public static string[] trafficNames = new string[] { "Warning Mode 1", "Left Arrow", "Warning Mode 2", "Center Out Arrow", "Flash Pattern", "Right Arrow", "Dim", "Fast T/A Sweep", "Warning" };

        /// <summary>
        /// Raised with the new input name before the old input is saved and the new one loaded, so
        /// listeners still see the previous input's values on screen.
        /// </summary>
        public event Action<string> SelectedInputChanged;

        /// <summary>
        /// The setter always raises PropertyChanged, even when the value is unchanged.
        /// </summary>
        public int SelectedButtonType
        {
            get => _selectedButtonType;
            set
            {
                _selectedButtonType = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// 0 is the value forced here whenever Radio Rebroadcast becomes the selected siren.
        /// </summary>
        public int SelectedAudioOutput
        {
            get => _selectedAudioOutput;
            set
            {
                _selectedAudioOutput = value;
                OnPropertyChanged();
            }
        }

        // 调用此方法设置InputListView的选中项
        public bool SetInputListViewSelectedItem(string inputName)
        {
            // 1. 校验：InputListView中是否存在该项
            if (!_inputStateDict.ContainsKey(inputName))
            {
                // An unknown name returns false before the list is touched, so the selection and
                // the stored states stay as they were.
                Debug.WriteLine($"【错误】InputListView中不存在选项：{inputName}");
                return false;
            }

            // 2. 设置SelectedItem（会触发SelectionChanged事件）
            InputListView.SelectedItem = inputName;

            // 3. 手动触发SelectionChanged事件（确保保存/加载状态，兜底）
            var fakeArgs = new SelectionChangedEventArgs(
                Selector.SelectionChangedEvent,
                new List<object>(), // 移除的项（无）
                new List<object> { inputName } // 新增的项
            );
            // Calls the handler directly because WPF raises no SelectionChanged when the item is
            // already selected. When it was not selected, the handler runs twice, and the second
            // run saves and reloads the same input.
            InputListView_SelectionChanged(InputListView, fakeArgs);

            Debug.WriteLine($"【成功】InputListView已选中：{inputName}");
            return true;
        }

        /// <summary>
        /// Nullable so an emptied bound text box can be accepted; null is stored as 0, and the
        /// getter never returns null.
        /// </summary>
        public int? TimerMinutes
        {
            get => _timerMinutes;
            set
            {
                _timerMinutes = value.GetValueOrDefault();
                OnPropertyChanged();

            }
        }

        public int? TimerSeconds
        {
            get => _timerSeconds;
            set
            {
                _timerSeconds = value.GetValueOrDefault();
                OnPropertyChanged();

            }
        }

        /// <summary>
        /// Setting this also re-checks Radio Rebroadcast, so loading, clearing and the constructor
        /// all update the Dual Tone option through it.
        /// </summary>
        public int SelectedSirenIndex
        {
            get => _selectedSirenIndex;
            set
            {
                _selectedSirenIndex = value;
                OnPropertyChanged();
                CheckRadioRebroadcastAndUpdateAudioOutput();
                
            }
        }

        // 选项切换事件（保存旧选项 → 加载新选项状态）
        private void InputListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Clearing the list selection leaves the current input and its on-screen values
            // untouched.
            if (InputListView.SelectedItem == null) return;

            // 触发事件
            string selectedInput = InputListView.SelectedItem.ToString();
            SelectedInputChanged?.Invoke(selectedInput);


            // 1. 保存当前选项状态（如果有选中项）
            if (!string.IsNullOrEmpty(_currentSelectedInput) && _inputStateDict.ContainsKey(_currentSelectedInput))
            {
                // Saving must happen before _currentSelectedInput changes; otherwise the old
                // input's values would be written under the new name and then overwritten on load.
                SaveInputState(_currentSelectedInput);
            }
            // 2. 更新当前选中项
            _currentSelectedInput = selectedInput;

            // 3. 加载新选项的状态
            if (_inputStateDict.ContainsKey(_currentSelectedInput))
            {
                // Loading sets properties and checkbox items one at a time, which raises their
                // change events. The Radio Rebroadcast check after it updates the Dual Tone button
                // for the loaded siren.
                LoadInputState(_currentSelectedInput);
                CheckRadioRebroadcastAndUpdateAudioOutput();
            }

            // 切换时控制Siren区域显示/隐藏
            bool showSiren = _currentSelectedInput == "Horn Ring";
            // Horn Ring shows only the siren area; every other input hides it and shows the seven
            // option borders.
            HideSiren.Visibility = showSiren ? Visibility.Visible : Visibility.Collapsed;

            // 控件集合，统一隐藏/显示
            foreach (var ctrl in _controlsToHide) ctrl.Visibility = showSiren ? Visibility.Collapsed : Visibility.Visible;

            // The order of this list does not matter; it only feeds the IsEnabled loops below.
            var borders = new List<Border> { borderSetPorts, borderFullLightbar, borderMiniLightbar, borderVisorLightbar, borderTrafficAdvisor, borderButtonTimer, borderButtonType };
            // Input 1 to Input 4 enable all seven borders with red outlines. Every other name
            // disables them with grey outlines, and Park Kill also paints HideA, HideB and HideC
            // red. An unknown name falls to the default branch, which acts like Backlight.
            switch (_currentSelectedInput)
            {
                case "Input 1":
                case "Input 2":
                case "Input 3":
                case "Input 4":
                    borders.ForEach(border => border.IsEnabled = true);
                    borderSetPorts.BorderBrush = Brushes.Red;
                    borderFullLightbar.BorderBrush = Brushes.Red;
                    borderMiniLightbar.BorderBrush = Brushes.Red;
                    borderVisorLightbar.BorderBrush = Brushes.Red;
                    borderTrafficAdvisor.BorderBrush = Brushes.Red;
                    borderButtonType.BorderBrush = Brushes.Red;
                    borderButtonTimer.BorderBrush = Brushes.Red;
                    break;
                case "Backlight":
                    borders.ForEach(border => border.IsEnabled = false);
                    borderSetPorts.BorderBrush = Brushes.Gray;
                    borderFullLightbar.BorderBrush = Brushes.Gray;
                    borderMiniLightbar.BorderBrush = Brushes.Gray;
                    borderVisorLightbar.BorderBrush = Brushes.Gray;
                    borderTrafficAdvisor.BorderBrush = Brushes.Gray;
                    borderButtonType.BorderBrush = Brushes.Gray;
                    borderButtonTimer.BorderBrush = Brushes.Gray;
                    break;
                case "Park Kill":
                    borders.ForEach(border => border.IsEnabled = false);
                    borderSetPorts.BorderBrush = Brushes.Gray;
                    borderFullLightbar.BorderBrush = Brushes.Gray;
                    borderMiniLightbar.BorderBrush = Brushes.Gray;
                    borderVisorLightbar.BorderBrush = Brushes.Gray;
                    borderTrafficAdvisor.BorderBrush = Brushes.Gray;
                    borderButtonType.BorderBrush = Brushes.Gray;
                    borderButtonTimer.BorderBrush = Brushes.Gray;

                    HideA.BorderBrush = Brushes.Red;
                    HideB.BorderBrush = Brushes.Red;
                    HideC.BorderBrush = Brushes.Red;
                    break;
                // Same outcome as the default branch, with the brush and IsEnabled steps in the
                // other order.
                case "Ignition":
                    borderSetPorts.BorderBrush = Brushes.Gray;
                    borderFullLightbar.BorderBrush = Brushes.Gray;
                    borderMiniLightbar.BorderBrush = Brushes.Gray;
                    borderVisorLightbar.BorderBrush = Brushes.Gray;
                    borderTrafficAdvisor.BorderBrush = Brushes.Gray;
                    borderButtonType.BorderBrush = Brushes.Gray;
                    borderButtonTimer.BorderBrush = Brushes.Gray;

                    borders.ForEach(border => border.IsEnabled = false);
                    break;

                default:
                    borders.ForEach(border => border.IsEnabled = false);
                    borderSetPorts.BorderBrush = Brushes.Gray;
                    borderFullLightbar.BorderBrush = Brushes.Gray;
                    borderMiniLightbar.BorderBrush = Brushes.Gray;
                    borderVisorLightbar.BorderBrush = Brushes.Gray;
                    borderTrafficAdvisor.BorderBrush = Brushes.Gray;
                    borderButtonType.BorderBrush = Brushes.Gray;
                    borderButtonTimer.BorderBrush = Brushes.Gray;
                    break;
            }
        }

        /// <summary>
        /// Re-runs the selection logic for the input already shown. It saves and then reloads the
        /// same input, so the values are kept while the Flash Pattern and Radio Rebroadcast checks
        /// run again. Its switch differs from the selection handler: Park Kill and Ignition keep
        /// the timer border enabled, and Ignition outlines it red.
        /// </summary>
        public void ReapplyCurrentInput()
        {
            // Checks the list's selection but then works on _currentSelectedInput.
            if (InputListView.SelectedItem == null) return;

            // 触发事件
            string selectedInput = _currentSelectedInput;
            SelectedInputChanged?.Invoke(selectedInput);


            MessageBox.Show(_currentSelectedInput);
            // 1. 保存当前选项状态（如果有选中项）
            if (!string.IsNullOrEmpty(_currentSelectedInput) && _inputStateDict.ContainsKey(_currentSelectedInput))
            {
                // The same key is saved and then loaded, so the visible values round-trip through
                // the stored state.
                SaveInputState(_currentSelectedInput);
            }
            // 2. 更新当前选中项
            _currentSelectedInput = selectedInput;

            // 3. 加载新选项的状态
            if (_inputStateDict.ContainsKey(_currentSelectedInput))
            {
                LoadInputState(_currentSelectedInput);
                CheckRadioRebroadcastAndUpdateAudioOutput();
            }

            // 切换时控制Siren区域显示/隐藏
            bool showSiren = _currentSelectedInput == "Horn Ring";
            HideSiren.Visibility = showSiren ? Visibility.Visible : Visibility.Collapsed;

            // 控件集合，统一隐藏/显示
            foreach (var ctrl in _controlsToHide) ctrl.Visibility = showSiren ? Visibility.Collapsed : Visibility.Visible;

            var borders = new List<Border> { borderSetPorts, borderFullLightbar, borderMiniLightbar, borderVisorLightbar, borderTrafficAdvisor, borderButtonTimer, borderButtonType };
            switch (_currentSelectedInput)
            {
                case "Input 1":
                case "Input 2":
                case "Input 3":
                case "Input 4":
                    borders.ForEach(border => border.IsEnabled = true);
                    borderSetPorts.BorderBrush = Brushes.Red;
                    borderFullLightbar.BorderBrush = Brushes.Red;
                    borderMiniLightbar.BorderBrush = Brushes.Red;
                    borderVisorLightbar.BorderBrush = Brushes.Red;
                    borderTrafficAdvisor.BorderBrush = Brushes.Red;
                    borderButtonType.BorderBrush = Brushes.Red;
                    borderButtonTimer.BorderBrush = Brushes.Red;
                    break;
                case "Backlight":
                    borders.ForEach(border => border.IsEnabled = false);
                    borderSetPorts.BorderBrush = Brushes.Gray;
                    borderFullLightbar.BorderBrush = Brushes.Gray;
                    borderMiniLightbar.BorderBrush = Brushes.Gray;
                    borderVisorLightbar.BorderBrush = Brushes.Gray;
                    borderTrafficAdvisor.BorderBrush = Brushes.Gray;
                    borderButtonType.BorderBrush = Brushes.Gray;
                    borderButtonTimer.BorderBrush = Brushes.Gray;

                    break;
                case "Park Kill":
                    // Only the timer border stays enabled for Park Kill, though it keeps a grey
                    // outline.
                    borders.ForEach(border => border.IsEnabled = border == borderButtonTimer);
                    borderSetPorts.BorderBrush = Brushes.Gray;
                    borderFullLightbar.BorderBrush = Brushes.Gray;
                    borderMiniLightbar.BorderBrush = Brushes.Gray;
                    borderVisorLightbar.BorderBrush = Brushes.Gray;
                    borderTrafficAdvisor.BorderBrush = Brushes.Gray;
                    borderButtonType.BorderBrush = Brushes.Gray;
                    borderButtonTimer.BorderBrush = Brushes.Gray;

                    HideA.BorderBrush = Brushes.Red;
                    HideB.BorderBrush = Brushes.Red;
                    HideC.BorderBrush = Brushes.Red;
                    break;
                case "Ignition":
                    borderSetPorts.BorderBrush = Brushes.Gray;
                    borderFullLightbar.BorderBrush = Brushes.Gray;
                    borderMiniLightbar.BorderBrush = Brushes.Gray;
                    borderVisorLightbar.BorderBrush = Brushes.Gray;
                    borderTrafficAdvisor.BorderBrush = Brushes.Gray;
                    borderButtonType.BorderBrush = Brushes.Gray;
                    borderButtonTimer.BorderBrush = Brushes.Red;

                    // Only the timer border is enabled for Ignition, matching its red outline.
                    borders.ForEach(border => border.IsEnabled = border == borderButtonTimer);
                    break;

                default:
                    borders.ForEach(border => border.IsEnabled = false);
                    borderSetPorts.BorderBrush = Brushes.Gray;
                    borderFullLightbar.BorderBrush = Brushes.Gray;
                    borderMiniLightbar.BorderBrush = Brushes.Gray;
                    borderVisorLightbar.BorderBrush = Brushes.Gray;
                    borderTrafficAdvisor.BorderBrush = Brushes.Gray;
                    borderButtonType.BorderBrush = Brushes.Gray;
                    borderButtonTimer.BorderBrush = Brushes.Gray;
                    break;
            }

        }

        // 保存单个选项的状态
        public void SaveInputState(string inputName)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown name, so callers
            // check ContainsKey first. Each state array must be at least as long as its
            // collection. IsChecked is stored as 1 only when it is true; false and null both
            // become 0.
            var state = _inputStateDict[inputName];

            // 保存Port CheckBox状态
            for (int i = 0; i < PortItems.Count; i++) state.PortStates[i] = PortItems[i].IsChecked == true ? 1 : 0;

            // 保存各灯组CheckBox状态
            for (int i = 0; i < FullLightsItems.Count; i++) state.FullLightStates[i] = FullLightsItems[i].IsChecked == true ? 1 : 0;
            for (int i = 0; i < MiniLightsItems.Count; i++) state.MiniLightStates[i] = MiniLightsItems[i].IsChecked == true ? 1 : 0;
            for (int i = 0; i < VisorLightsItems.Count; i++) state.VisorLightStates[i] = VisorLightsItems[i].IsChecked == true ? 1 : 0;
            for (int i = 0; i < TrafficLightsItems.Count; i++) state.TrafficStates[i] = TrafficLightsItems[i].IsChecked == true ? 1 : 0;

            // 保存Button Type状态
            state.SelectedButtonType = SelectedButtonType;

            // 保存Audio Output状态
            state.SelectedAudioOutput = SelectedAudioOutput;

            // 保存Timer状态
            state.TimerMinutes = TimerMinutes.GetValueOrDefault();
            // Timer values are never null here because their setters store null as 0.
            state.TimerSeconds = TimerSeconds.GetValueOrDefault();

            state.SelectedSirenIndex = SelectedSirenIndex;
        }

        // 加载单个选项的状态
        public void LoadInputState(string inputName)
        {
            // Writes go through the properties and item setters, so bindings refresh and the item
            // handlers forward each IsChecked notification through the group events.
            var state = _inputStateDict[inputName];

            // 加载Port CheckBox状态
            for (int i = 0; i < PortItems.Count; i++) PortItems[i].IsChecked = state.PortStates[i] == 1;

            // 加载各灯组CheckBox状态
            for (int i = 0; i < FullLightsItems.Count; i++) FullLightsItems[i].IsChecked = state.FullLightStates[i] == 1;
            for (int i = 0; i < MiniLightsItems.Count; i++) MiniLightsItems[i].IsChecked = state.MiniLightStates[i] == 1;
            for (int i = 0; i < VisorLightsItems.Count; i++) VisorLightsItems[i].IsChecked = state.VisorLightStates[i] == 1;
            for (int i = 0; i < TrafficLightsItems.Count; i++) TrafficLightsItems[i].IsChecked = state.TrafficStates[i] == 1;
            // 加载Button Type状态
            SelectedButtonType = state.SelectedButtonType;

            // 加载Audio Output状态
            SelectedAudioOutput = state.SelectedAudioOutput;

            // 加载Timer状态
            TimerMinutes = state.TimerMinutes;
            TimerSeconds = state.TimerSeconds;

            // Its setter re-checks Radio Rebroadcast, so Dual Tone is enabled or disabled for the
            // loaded siren.
            SelectedSirenIndex = state.SelectedSirenIndex;
            // Example: moving from an input with no Flash Pattern ticked to one saved with the
            // full lightbar Flash Pattern ticked and button type 0. If the item raises its
            // IsChecked notification, its handler sees a rising edge during the loop and sets the
            // button type to 1. The restore above then sets it back to 0, and this final call sees
            // no edge, so 0 stays.
            CheckFlashPatternAndUpdateButtonType();
        }

        public void ClearButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing before the first selection, since there is no state entry to reset.
            if (string.IsNullOrEmpty(_currentSelectedInput)) return;

            // 重置所有PortCheckBox
            foreach (var item in PortItems) item.IsChecked = false;
            foreach (var item in FullLightsItems) item.IsChecked = false;
            foreach (var item in MiniLightsItems) item.IsChecked = false;
            foreach (var item in VisorLightsItems) item.IsChecked = false;
            foreach (var item in TrafficLightsItems) item.IsChecked = false;

            // 重置其他项
            SelectedButtonType = 0;
            SelectedAudioOutput = 0;
            TimerMinutes = 0;
            TimerSeconds = 0;
            SelectedSirenIndex = -1; // 重置下拉框选择
            // Replaces the stored entry instead of saving the cleared controls, so the input
            // starts again from a fresh default state.
            _inputStateDict[_currentSelectedInput] = new Input1_8SingleState(); // 重置状态字典

            // All Flash Pattern boxes are now unticked, so this only resets
            // _lastFlashPatternChecked to false, and the next tick will switch the button type
            // again.
            CheckFlashPatternAndUpdateButtonType();
            CheckRadioRebroadcastAndUpdateAudioOutput();
        }

        // Port单个选项IsChecked变化处理
        private void PortItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to IsChecked and ignores other property notifications. Output ports have
            // no Flash Pattern entry, so there is no button type check here.
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                if (sender is PortCheckBoxItem item)
                {
                    // 打印日志（验证双向同步）
                    Debug.WriteLine($"选项{item.Content}的选中状态变为：{item.IsChecked}");
                    PortCheckChanged?.Invoke(item);
                }
            }

        }

        // 处理FullLightBarItem集合变化（监听新增/删除项）
        private void FullLightBarItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Same hook and unhook pattern as PortItems, bound to the full lightbar handler.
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

        // 处理单个FullLightBarItem的IsChecked变化
        private void FullLightBarItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                if (sender is PortCheckBoxItem item)
                {
                    Console.WriteLine($"选项{item.Content}的选中状态变为：{item.IsChecked}");
                    FullCheckChanged?.Invoke(item);
                    // Matches by display text; the full lightbar entry at index 9 is the one that
                    // triggers the button type check.
                    if (item.Content == "Flash Pattern")
                    {
                        CheckFlashPatternAndUpdateButtonType();
                    }
                }
            }
        }

        // 处理MiniLightItem集合变化（监听新增/删除项）
        private void MiniLightsItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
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

        // 处理单个MiniLightItem的IsChecked变化
        private void MiniLightItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                if (sender is PortCheckBoxItem item)
                {
                    Console.WriteLine($"选项{item.Content}的选中状态变为：{item.IsChecked}");
                    MiniCheckChanged?.Invoke(item);
                    // The mini group's Flash Pattern is at index 3 and stays visible, so it can
                    // trigger the check.
                    if (item.Content == "Flash Pattern")
                    {
                        CheckFlashPatternAndUpdateButtonType();
                    }
                }
            }
        }

        // 处理VisorLightItem集合变化（监听新增/删除项）
        private void VisorLightsItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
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

        // 处理单个VisorLightItem的IsChecked变化
        private void VisorLightItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                if (sender is PortCheckBoxItem item)
                {
                    Console.WriteLine($"选项{item.Content}的选中状态变为：{item.IsChecked}");
                    VisorCheckChanged?.Invoke(item);
                    // The visor group's Flash Pattern is at index 4.
                    if (item.Content == "Flash Pattern")
                    {
                        CheckFlashPatternAndUpdateButtonType();
                    }
                }
            }
        }
        // 处理TrafficLightItem集合变化（监听新增/删除项）
        private void TrafficLightsItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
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

        // 处理单个TrafficLightItem的IsChecked变化
        private void TrafficLightItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(PortCheckBoxItem.IsChecked))
            {
                if (sender is PortCheckBoxItem item)
                {
                    Console.WriteLine($"选项{item.Content}的选中状态变为：{item.IsChecked}");
                    TrafficCheckChanged?.Invoke(item);
                    // The traffic group's Flash Pattern is at index 4; the collapsed last entry
                    // never matches this name.
                    if (item.Content == "Flash Pattern")
                    {
                        CheckFlashPatternAndUpdateButtonType();
                    }
                }
            }
        }

        /// <summary>
        /// Double-clicking a siren entry clears the selection, which raises SelectionChanged and
        /// re-runs the Radio Rebroadcast check.
        /// </summary>
        private void LvSirenTones_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var listView = sender as ListView;
            if (listView != null)
            {
                // 1. 如果当前有选中项，清空选择
                if (listView.SelectedIndex != -1)
                {
                    listView.SelectedIndex = -1;
                }
            }
        }

        // ========== 文本框输入过滤（仅允许数字，自动移除非数字字符） ==========
        private void TextBox_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            if (textBox == null)
                return;

            // Checks only the first character of the composed text. A non-digit cancels the input
            // and resets the box to 0, selected so the next digit typed replaces it. Example:
            // typing 'a' into '12' leaves '0' selected.
            if (!char.IsDigit(e.Text[0]))
            {
                e.Handled = true; // 取消输入
                textBox.Text = "0"; // 恢复为0
                textBox.SelectAll(); // 全选内容
                return;
            }


        }

        /// <summary>
        /// Switches the button type to 1 only on a rising edge of the combined Flash Pattern state
        /// across the four light groups. Example: with nothing ticked the last state is false, so
        /// ticking the visor Flash Pattern gives true after false and the type becomes 1. Ticking a
        /// second group's Flash Pattern then gives true after true, so nothing changes and a type
        /// the user chose stays.
        /// </summary>
        private void CheckFlashPatternAndUpdateButtonType()
        {
            // Before the control is loaded, it returns without updating _lastFlashPatternChecked.
            if (!this.IsLoaded) return; // 确保UI组件已加载

            // 1. 查找所有存在的Flash Pattern选项（可能为null）
            var flashPatternItems = new List<PortCheckBoxItem>
            {
                FullLightsItems.FirstOrDefault(item => item.Content == "Flash Pattern"),
                MiniLightsItems.FirstOrDefault(item => item.Content == "Flash Pattern"),
                VisorLightsItems.FirstOrDefault(item => item.Content == "Flash Pattern"),
                TrafficLightsItems.FirstOrDefault(item => item.Content == "Flash Pattern")
            }.Where(item => item != null).ToList(); // 过滤掉null

            // 2. 如果有任何一个存在且被选中，则至少一个选中
            bool isAnyFlashPatternChecked = flashPatternItems.Any(item => item.IsChecked == true);

            // 只有在上一次状态为未选中，而这一次确实勾选了Flash Pattern时，才自动切换Button Type
            if (isAnyFlashPatternChecked && !_lastFlashPatternChecked)
            {
                if (SelectedButtonType != 1)
                {
                    SelectedButtonType = 1;
                }
            }

            // 记录上一次的状态
            _lastFlashPatternChecked = isAnyFlashPatternChecked;
        }
        /// <summary>
        /// Radio Rebroadcast is entry 9 of SirenData. When it is the selected siren, the audio
        /// output is forced to 0 and the Dual Tone button is disabled and unticked. Any other
        /// choice, including -1 for none, only re-enables Dual Tone and leaves the audio output as
        /// it is.
        /// </summary>
        private void CheckRadioRebroadcastAndUpdateAudioOutput()
        {
            // Skips the work until the visual tree exists, since the Dual Tone button is found by
            // walking it.
            if (!this.IsLoaded || LvSirenTones == null) return;

            // 检查是否选中 Radio Rebroadcast
            bool isChecked = SelectedSirenIndex >= 0 && SirenData.Count > SelectedSirenIndex && SirenData[SelectedSirenIndex] == "Radio Rebroadcast";

            // 查找 Audio Output 的 Dual Tone 单选按钮
            RadioButton dualToneRadio = this.FindVisualChild<RadioButton>(this, "DualToneRadio") ??
                                       FindRadioButtonByContent(this, "Dual Tone");

            // The index is range-checked first, so -1 or a value past the end of the list counts
            // as not selected.
            if (isChecked)
            {
                // 将 Audio Output 设置为 Speaker Only (0)
                SelectedAudioOutput = 0;
                // 禁用 Dual Tone 单选按钮，并取消选中
                if (dualToneRadio != null)
                {
                    // The button is looked up by the name DualToneRadio first and by its content
                    // text second; if neither is found, only the audio output changes.
                    dualToneRadio.IsEnabled = false;
                    if (dualToneRadio.IsChecked == true)
                    {
                        dualToneRadio.IsChecked = false;
                    }
                }
            }
            else
            {
                // 启用 Dual Tone 单选按钮（取消 Radio Rebroadcast 选中时恢复可用状态）
                if (dualToneRadio != null)
                {
                    dualToneRadio.IsEnabled = true;
                }
            }
        }
        // 辅助方法：根据 Content 文本查找 RadioButton
        private RadioButton FindRadioButtonByContent(DependencyObject parent, string content)
        {
            // Depth-first search in visual tree order. It returns the first RadioButton whose
            // content text matches, or null if none does.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is RadioButton radioButton && radioButton.Content?.ToString() == content)
                {
                    return radioButton;
                }

                var result = FindRadioButtonByContent(child, content);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }

        // 辅助方法：通过 Name 查找可视化子元素
        private T FindVisualChild<T>(DependencyObject parent, string name)
            where T : FrameworkElement
        {
            // Same depth-first walk, matching by type and Name. A named element of another type is
            // passed over, but its children are still searched.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                if (child is T element && element.Name == name)
                {
                    return element;
                }

                var result = FindVisualChild<T>(child, name);
                if (result != null)
                {
                    return result;
                }
            }
            return null;
        }
    }

}
