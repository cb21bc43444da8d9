/*
 * Keeps per-button settings for three button groups (Btn1–Btn5, Btn6–Btn15, M1–M3) and an
 * eight-entry input page, and shows one editor UserControl at a time in MainContentControl, chosen
 * by the title tab. Picking a button saves the shown editor into the previously picked button's
 * cache and loads the new one; switching tabs saves the editor before it is replaced by a freshly
 * built one. A Btn6–15 occupancy cache maps option keys such as "Port_0" to the buttons using
 * them, and its keys are pushed to the M1–M3 editor as disabled options. Buttons are painted with
 * image brushes picked by color word and button number. In parallel, an async loop opens a serial
 * port and then sends a fixed heartbeat forever, and a send action turns every cache into bytes.
 * Projects are saved to and loaded from files whose extension is registered for the current user.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net.Cache;
using System.Threading.Tasks;
using System.Windows;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MaterialDesignThemes.Wpf;
using Microsoft.Win32;
using JalbeNex.Helpers;
using System.Reflection;



namespace JalbeNex
{
    public partial class MainWindow : Window
    {   
        // WINDOW实体
        public static MainWindow Instance { get; private set; }

       

        //当前Btn1_5控件的数据
        public static ObservableCollection<Btn1_5Data> Btn1_5DataList { get; set; }

        // 按钮分组
        private List<Button> BtnGroup1_5 { get; } = new List<Button>();
        /// <summary>
        /// The three group lists are filled once by InitButtonGroups. Membership in them, not the
        /// sender's type, decides which cache a clicked button belongs to: Btn1_5DataList,
        /// _btn6_15AllStates or _btnM1_M3AllStates.
        /// </summary>
        private List<Button> BtnGroup6_15 { get; } = new List<Button>();
        private List<Button> BtnGroupM1_M3 { get; } = new List<Button>();
        /// <summary>
        /// Holds all three groups in the order 1–5, 6–15, M1–M3. Used for event wiring and for
        /// whole-window repaints such as the Backlight preview.
        /// </summary>
        private List<Button> AllButtonGroups { get; } = new List<Button>();
        public Btn1_5_Control Btn1_5_Control = new Btn1_5_Control();
        /// <summary>
        /// Name of the button picked (painted red) in the active group, or null when none is
        /// picked. The save/load methods and the timer and check handlers key into the caches by
        /// this name. Editors other than the input page are enabled only while it is non-empty.
        /// </summary>
        public string CurrentSelectedBtn { get; private set; }
        //
        private List<Button> _allTitleTabs;
        /// <summary>
        /// Tag string of the tab whose editor is shown, "1" to "4". TitleButton_Click ignores a
        /// click on this same tab, and loading or clearing a project repaints the buttons for it.
        /// </summary>
        private string _currentTitleTag;

        // 串口连接参数
        private const int ConnectRetryInterval = 3000;
        /// <summary>
        /// MaxRetryCount bounds only the startup connect loop; the heartbeat loop after it retries
        /// without end. ConnectRetryInterval (3000 ms) is the wait between startup attempts,
        /// between heartbeats, after a failed reconnect and after a loop exception.
        /// </summary>
        private const int MaxRetryCount = 5;

        // 文件关联参数
        private const string FILE_EXT = ".ixlato";
        /// <summary>
        /// Both names are written under HKCU\Software\Classes. The extension key's default value
        /// names the ProgID, and the ProgID key holds the description, the icon and the open
        /// command.
        /// </summary>
        private const string PRIVATE_PROGID = "JalbeNex.File";

        //全局监听某个值获取状态的缓存
        public static bool IsAnyRadioRebroadcastSelected { get; private set; }

        // 仅缓存所有“已被选中的option”（核心）每一个“Port1-Port15（全灯1-4,mini灯1-4，顾问灯1-4，交通灯1-50）”选项的按钮集合；
        // Key：选项标识（如Port_0=串口第1位，FullLights_1=全灯第2位），Value：该选项已选中的按钮名称集合（HashSet自动去重）
        // 结构：[option索引, [已选中该option的按钮名集合]] → 仅存Key和包含的Btn6-15按钮的名称
        private Dictionary<string, HashSet<string>> _allBtn615OccupiedOptions = new Dictionary<string, HashSet<string>>();

        // 颜色与背景图的映射
        private readonly Dictionary<string, Func<string, string>> _colorImageMapping = new Dictionary<string, Func<string, string>>
        {
            { "红", GetRedImagePathByBtnName },
            { "蓝", GetBlueImagePathByBtnName },
            { "黄", GetYellowImagePathByBtnName },
             { "绿", GetGreenImagePathByBtnName },
            { "灰", GetDefaultImagePathByBtnName }
        };
        //鼠标移入移出的UI变化

        // 背景状态缓存
        private readonly Dictionary<Button, ImageSource> _btnOriginalBackground = new Dictionary<Button, ImageSource>();

        // ========== 1. 全局实例化（存储6-15+M1-M3的独立状态） ==========
        private Dictionary<string, Btn6_15SingleState> _btn6_15AllStates = new Dictionary<string, Btn6_15SingleState>();
        /// <summary>
        /// Per-button state objects keyed by the button's x:Name. InitButtonGroups gives each
        /// button its own instance, so editing one button never changes another. Loading a project
        /// replaces these entries, and clearing all data replaces them with fresh objects.
        /// </summary>
        private Dictionary<string, BtnM1_M3SingleState> _btnM1_M3AllStates = new Dictionary<string, BtnM1_M3SingleState>();
        /// <summary>
        /// Holds the input page's dictionary and selected entry while that page is not shown.
        /// Input1_8_Control is rebuilt on every visit to tab "4" and is restored from here.
        /// </summary>
        private Input1_8GlobalState _input1_8GlobalState = new Input1_8GlobalState();

        // 备份原始按钮背景的字典
        private Dictionary<Button, ImageSource> _btnOriginalBgForBacklight = new Dictionary<Button, ImageSource>();

        /// <summary>
        /// True while the Backlight input is selected and every button shows its red image.
        /// _btnOriginalBgForBacklight then holds the images to put back. UpdateButtonStatesByTag
        /// resets this flag because its repaint discards the red preview.
        /// </summary>
        private bool _isBacklightSelected = false;

        /// <summary>
        /// Fixed frame that AutoSendDataAsync sends on every heartbeat cycle.
        /// </summary>
        private readonly byte[] _autoSendData = new byte[] { 0x6B, 0xB6, 0x01, 0x01, 0x23 };
        /// <summary>
        /// Counts startup connection attempts only. It is never reset, so the startup loop runs at
        /// most MaxRetryCount failed attempts in the window's life.
        /// </summary>
        private int _currentRetryCount = 0;
        private string _currentHas1And5BtnName = string.Empty;

        /// <summary>
        /// sendData ignores clicks that come less than 3 s after the last accepted one.
        /// _lastSendDataTime starts at DateTime.MinValue, so the first click always passes.
        /// Example: a click accepted at t = 0 s makes a click at t = 2.5 s return at once, while a
        /// click at t = 3.1 s passes.
        /// </summary>
        private readonly TimeSpan _sendDataCooldown = TimeSpan.FromSeconds(3); // 冷却时间设为3秒
        private DateTime _lastSendDataTime = DateTime.MinValue;        // 上次执行时间   

        // ===================== 构造函数 =====================
        public MainWindow()
        {
            // Must run first, because the named elements used below (MainContentControl, the
            // buttons, the tabs) do not exist before it.
            InitializeComponent();
            // Runs on every start. Failures are caught inside the method, so startup goes on
            // without registry access or a missing icon file.
            RegisterIXLATOFileAssociation(); //启动自动注册STL文件关联
            // 添加图层
            bool isControlEnabled = !string.IsNullOrEmpty(CurrentSelectedBtn);
            // CurrentSelectedBtn is still null here, so the first editor (the Btn1–5 page for the
            // default tab "1") starts disabled until a button is picked.
            MainContentControl.Content = CreateBtnControl<Btn1_5_Control>(isControlEnabled);
            // Needs the named buttons from InitializeComponent and must run before any click. It
            // wires the shared handlers, creates the per-button states and paints the 6–15 and
            // M1–M3 groups as disabled.
            InitButtonGroups();

            // SerialPort raises data events on a worker thread, which is why OnSerialDataReceived
            // sends its UI changes through Dispatcher.Invoke.
            SerialPortHelper.Instance.SerialDataReceived += OnSerialDataReceived;
            // async void: the call runs synchronously up to its first await and then returns, so
            // the constructor continues. Later continuations resume on the UI thread's dispatcher,
            // and the heartbeat loop that follows never ends.
            AutoConnectAndSend();
            //函数实体
            Instance = this;

            // 初始化Btn1-5全局数据
            Btn1_5DataList = new ObservableCollection<Btn1_5Data>
            {
                new Btn1_5Data { BtnId = 1, BtnName = "Btn1", SelectedAudioOutput = 0, SelectedButtonType = 0, SelectedSirenTone = 0 },
                new Btn1_5Data { BtnId = 2, BtnName = "Btn2", SelectedAudioOutput = 0, SelectedButtonType = 0, SelectedSirenTone = 0 },
                new Btn1_5Data { BtnId = 3, BtnName = "Btn3", SelectedAudioOutput = 0, SelectedButtonType = 0, SelectedSirenTone = 0 },
                new Btn1_5Data { BtnId = 4, BtnName = "Btn4", SelectedAudioOutput = 0, SelectedButtonType = 0, SelectedSirenTone = 0 },
                new Btn1_5Data { BtnId = 5, BtnName = "Btn5", SelectedAudioOutput = 0, SelectedButtonType = 0, SelectedSirenTone = 0 }
            };
            // 初始化目录列表
 

            _allTitleTabs = new List<Button> { TabBtn1, TabBtn2, TabBtn3, TabBtn4 };
            // The list order is the tab order; RefreshInput1_8ControlUI reaches TabBtn3 and
            // TabBtn4 by index 2 and 3. The default tag "1" matches the Btn1–5 editor created
            // above.
            _currentTitleTag = "1"; // 默认选中Tag=1的目录

            // A project opened from Explorer arrives as the first argument ("%1"). It is loaded
            // once the window is shown, because the success dialog needs a shown Owner.
            string[] args = Environment.GetCommandLineArgs();
            // args[0] is the program path. The registered open command passes the double-clicked
            // file as the next argument, and any further arguments are ignored.
            if (args.Length > 1)
                ContentRendered += (s, e) => LoadIXLATOProject(args[1]);
         

          

        }

            
        //串口测试

        /// <summary>
        /// 私有辅助方法：统一更新接收失败状态
        /// </summary>
        private void UpdateReceiveStatus(string message)
        {
            // Invoke blocks the caller until the UI thread has applied the disconnected look. The
            // serial receive handler calls this method from off the UI thread.
            Dispatcher.Invoke(() =>
            {
                //连接失败，无法接收或则发送数据
                connectionIcon.Kind = (PackIconKind)1891;
                MyUsb.Foreground = Brushes.Gray;
                MyUsb.IsEnabled = false;
                connectionIcon.Foreground = Brushes.Red;
                deviceStatusText.Text = $"Device Disconnected";
                MyUsb.IsEnabled = false;
                MyUsbTitle.IsEnabled = false;

            });
        }

        /// <summary>
        /// 串口数据接收回调
        /// </summary>
        private void OnSerialDataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Covers the read and the UI update; any exception in them switches the indicator to
            // the disconnected look.
            try
            {
                // 获取串口实例
                SerialPort serialPort = sender as SerialPort;
                // The port that raised the event arrives as sender. Any other sender counts as a
                // receive failure.
                if (serialPort == null)
                {
                    UpdateReceiveStatus( $"接收失败：无法获取串口实例");
                    return;
                }

                // 校验可读数据量
                int bytesToRead = serialPort.BytesToRead;
                // An event can arrive with nothing buffered, for example after an earlier read
                // drained the buffer. The indicator is then left as it is.
                if (bytesToRead <= 0)
                {
                    System.Diagnostics.Debug.WriteLine($"当前无数据可读取");
                    return;
                }

                // 读取数据到字节数组
                byte[] receiveData = new byte[bytesToRead];
                // Reads the count taken above; bytes that arrive later are left for the next
                // event.
                serialPort.Read(receiveData, 0, bytesToRead);

                // 转换为字符串（ASCII编码）
                string dataStr = System.Text.Encoding.ASCII.GetString(receiveData);

                // 更新UI/日志
                string receiveMsg = $"[{DateTime.Now:HH:mm:ss.fff}] 接收成功：\r\n" +
                                  $"字节：{BitConverter.ToString(receiveData).Replace("-", " ")}";

                // Any bytes received, whatever their content, count as proof of a live device: the
                // icon turns green and the USB menu entries are enabled. This handler is the only
                // place in the window that sets the connected look.
                Dispatcher.Invoke(() =>
                {
                    //连接成功，可发送数据并亮绿灯
                    connectionIcon.Kind = (PackIconKind)1657;
                    connectionIcon.Foreground = Brushes.Green;
                    MyUsb.Foreground = Brushes.Black;
                    MyUsbTitle.Foreground = Brushes.Black;
                    deviceStatusText.Text = $"Connection Successful";
                    MyUsb.IsEnabled = true;
                    MyUsbTitle.IsEnabled = true;
                });
                
            }
            catch (Exception ex)
            {
                UpdateReceiveStatus($"接收失败：{ex.Message}");
            }
        }

        


       
          
        

        

        // ===================== 方法实现 =====================
        private void InitButtonGroups()
        {
            // 按钮分组
            BtnGroup1_5.AddRange(new[] { Btn1, Btn2, Btn3, Btn4, Btn5 });
            // The order inside each array is the group order used for repainting and for deciding
            // what is "another button of the group".
            BtnGroup6_15.AddRange(new[] { Btn6, Btn7, Btn8, Btn9, Btn10, Btn11, Btn12, Btn13, Btn14, Btn15 });
            BtnGroupM1_M3.AddRange(new[] { BtnM1, BtnM2, BtnM3 });
            // Concat keeps the order 1–5, 6–15, M1–M3, so AllButtonGroups has 18 entries when
            // every named button exists.
            AllButtonGroups.AddRange(BtnGroup1_5.Concat(BtnGroup6_15).Concat(BtnGroupM1_M3));

            // 绑定事件
            foreach (var btn in AllButtonGroups.Where(btn => btn != null))
            {
                // All 18 buttons share the same three handlers, which tell the groups apart by
                // list membership. The Where clause skips null entries.
                btn.Click += FunctionButton_Click;
                btn.MouseEnter += Btn_MouseEnter;
                btn.MouseLeave += Btn_MouseLeave;
            }
            //独立实例化 避免所有控件共享同一份状态
            foreach (var btn in BtnGroup6_15)
            {
                // The indexer assignment always creates a new empty state, so calling this method
                // again would wipe 6–15 data. The M1–M3 loop below keeps any existing entries.
                _btn6_15AllStates[btn.Name] = new Btn6_15SingleState();
            }

            foreach (var btn in BtnGroupM1_M3)
            {
                if (!_btnM1_M3AllStates.ContainsKey(btn.Name))
                {
                    _btnM1_M3AllStates[btn.Name] = new BtnM1_M3SingleState();
                }
            }


            // 初始化按钮状态
            SetButtonsEnabled(BtnGroup6_15, false, "灰");
            // Each disabled button is painted gray, or green when IsBtn6_15StateInitial or
            // IsBtnM1_M3StateInitial finds data in its cache. Btn1–5 are not touched here and stay
            // usable for the default tab "1".
            SetButtonsEnabled(BtnGroupM1_M3, false, "灰");

           

        }

        // 目录按钮切换
        private void TitleButton_Click(object sender, RoutedEventArgs e)
        {
            var clickedBtn = sender as Button;
            string newTabTag = clickedBtn.Tag?.ToString();
            // A tab without a Tag, or a click on the tab already shown, changes nothing: the
            // editor is neither saved nor rebuilt. RefreshInput1_8ControlUI also calls this method
            // directly with a null event argument.
            if (string.IsNullOrEmpty(newTabTag)) return;
            if (newTabTag == _currentTitleTag) return;

           
            // Only the tab borders change here; the content swap comes after the current editor
            // has been saved.
            SetSelectedTabStyle(newTabTag);

            // 跳转前：保存Btn6-15控件当前状态（包括按钮类型）
            if (MainContentControl.Content is Btn6_15_Control currentBtn615Ctrl && !string.IsNullOrEmpty(CurrentSelectedBtn))
            {
                // Saving must happen before UpdateButtonStatesByTag clears CurrentSelectedBtn;
                // after that the editor's contents could no longer be tied to a button.
                SaveCurrentControlStateToBtn(CurrentSelectedBtn, currentBtn615Ctrl);
            }
            // 跳转前：保存M1-M3控件当前状态
            if (MainContentControl.Content is BtnM1_M3_Control currentM1M3Ctrl && !string.IsNullOrEmpty(CurrentSelectedBtn))
            {
                // Same as above for the M1–M3 editor, which keeps its own state type with Set
                // Button states and MyTimerSeconds.
                SaveM1_M3ControlStateToBtn(CurrentSelectedBtn, currentM1M3Ctrl);
            }
            //保存输入控件
            if (MainContentControl.Content is Input1_8_Control inputCtrl)
            {
                // The input editor keeps its own dictionary. The selected entry is written into it
                // first, and then the whole dictionary is copied into _input1_8GlobalState,
                // because this control is discarded when the content is replaced below.
                if (!string.IsNullOrEmpty(inputCtrl._currentSelectedInput) && inputCtrl._inputStateDict.ContainsKey(inputCtrl._currentSelectedInput))
                {
                    inputCtrl.SaveInputState(inputCtrl._currentSelectedInput);
                    Debug.WriteLine($"【Tab切换】已保存Input1-8控件当前选中项「{inputCtrl._currentSelectedInput}」的状态");
                }
                // The dictionary copy is new, but its Input1_8SingleState values are the same
                // objects the control used.
                _input1_8GlobalState.InputStateDict = new Dictionary<string, Input1_8SingleState>(inputCtrl._inputStateDict);
                _input1_8GlobalState.CurrentSelectedInput = inputCtrl._currentSelectedInput;

            }

            // 立即切换按钮状态
            UpdateButtonStatesByTag(newTabTag);

        

            // Always false at this point, because UpdateButtonStatesByTag has just cleared the
            // selection. Every new editor therefore starts disabled, except the input page, which
            // CreateInput1_8Control enables itself.
            bool isControlEnabled = !string.IsNullOrEmpty(CurrentSelectedBtn);
            // A new control is built on every switch; an unknown tag keeps the current content.
            // The prefix marks the cache: "" makes HandleCheckChanged write to Btn6–15 states, and
            // "M1" makes it write to M1–M3 states.
            MainContentControl.Content = newTabTag switch
            {
                "1" => CreateBtnControl<Btn1_5_Control>(isControlEnabled),
                "2" => CreateCheckableControl<Btn6_15_Control>("", isControlEnabled),
                "3" => CreateCheckableControl<BtnM1_M3_Control>("M1", isControlEnabled),
                "4" => CreateInput1_8Control(isControlEnabled),
                _ => MainContentControl.Content
            };
            // The selection was cleared above, so on a tab switch the else branch runs and every
            // checkbox and timer in the new editor is reset. The load branch only runs when a
            // selection is present.
            if (newTabTag == "2" && MainContentControl.Content is Btn6_15_Control btn615Ctrl)
            {
                if (!string.IsNullOrEmpty(CurrentSelectedBtn))
                {
                    LoadBtnStateToControl(CurrentSelectedBtn, btn615Ctrl);
                }
                else
                {
                    ClearControlState(btn615Ctrl);
                }
            }

            if (newTabTag == "3" && MainContentControl.Content is BtnM1_M3_Control btnM1M3Ctrl)
            {
                if (!string.IsNullOrEmpty(CurrentSelectedBtn))
                {
                    LoadM1_M3BtnStateToControl(CurrentSelectedBtn, btnM1M3Ctrl);
                }
                else
                {
                    ClearM1_M3ControlState(btnM1M3Ctrl);
                }
            }
            // Runs after the new content is in place, so a newly shown M1–M3 editor receives the
            // current occupied option keys; on other tabs it does nothing.
            RefreshM1M3DisabledOptions();
            // Updated last, because the guard at the top and the saving steps compare against the
            // tab that was shown before.
            _currentTitleTag = newTabTag;
        }
        /// <summary>
        /// Builds the input editor. Its selection event drives the Backlight preview, and its five
        /// check events go to HandleCheckChanged with prefix "8". The saved dictionary is handed
        /// over as the same object, not a copy, so the control's edits land in it until the next
        /// save replaces it with a copy.
        /// </summary>
        private Input1_8_Control CreateInput1_8Control(bool isControlEnabled)
        {
            var control = new Input1_8_Control();
            control.SelectedInputChanged += OnInput18SelectedInputChanged;
            control.PortCheckChanged += (item) => HandleCheckChanged("8", "Port", item);
            control.FullCheckChanged += (item) => HandleCheckChanged("8", "FULL", item);
            control.MiniCheckChanged += (item) => HandleCheckChanged("8", "Mini", item);
            control.VisorCheckChanged += (item) => HandleCheckChanged("8", "Visor", item);
            control.TrafficCheckChanged += (item) => HandleCheckChanged("8", "Traffic", item);

    // 恢复输入1-8全局数据
    if (_input1_8GlobalState.InputStateDict != null && _input1_8GlobalState.InputStateDict.Any())
    {
        // Only runs when the saved dictionary has entries; otherwise the control keeps the
        // dictionary it built itself.
        control._inputStateDict = _input1_8GlobalState.InputStateDict;
        control._currentSelectedInput = _input1_8GlobalState.CurrentSelectedInput;

        // 加载当前选中输入的状态
        if (!string.IsNullOrEmpty(control._currentSelectedInput))
        {
            // The remembered selection is reloaded into the control's fields only when one exists.
            control.LoadInputState(control._currentSelectedInput);
        }
    }
            // Enabled whatever the button selection, which matches
            // UpdateCurrentControlEnabledStatus: it never disables the input editor.
            control.IsEnabled = true;
            control.EnableOnlyInputListView();
            return control;
        }

        /// <summary>
        /// Acts only on transitions into or out of "Backlight". Example: Input 1 → Backlight backs
        /// up every button image and paints all red. Backlight → Backlight does nothing. Backlight
        /// → Horn Ring restores the backed-up images and clears the backup.
        /// </summary>
        private void OnInput18SelectedInputChanged(string selectedInput)
        {
            bool isBacklight = selectedInput == "Backlight";

            // ========== 判断当前状态，只执行“状态切换” ==========
            if (isBacklight && !_isBacklightSelected)
            {
                // 只有「从非背光 → 选中背光」才执行
                _btnOriginalBgForBacklight.Clear(); // 清空旧缓存，防止重复备份
                // Only ImageBrush backgrounds can be backed up. A button without one gets the blue
                // image when Backlight is left.
                foreach (var btn in AllButtonGroups.Where(btn => btn != null))
                {
                    if (btn.Background is ImageBrush originalIb)
                    {
                        _btnOriginalBgForBacklight[btn] = originalIb.ImageSource;
                    }
                    // The red image is chosen from the button name, so each group keeps its own
                    // button shape.
                    string redPath = GetRedImagePathByBtnName(btn.Name);
                    btn.Background = CreateImageBrush(redPath);
                }
                _isBacklightSelected = true; // 标记状态：已选中背光
            }
            else if (!isBacklight && _isBacklightSelected)
            {
                // 只有「从背光 → 切换到其他输入项」才执行（仅当之前是背光时）
                foreach (var btn in AllButtonGroups.Where(btn => btn != null))
                {
                    // The restored brush wraps the backed-up ImageSource in a new ImageBrush with
                    // the same UniformToFill stretch that CreateImageBrush uses.
                    if (_btnOriginalBgForBacklight.TryGetValue(btn, out ImageSource originalSource))
                    {
                        // 用ImageBrush包装备份的原始图片
                        btn.Background = new ImageBrush(originalSource)
                        {
                            Stretch = Stretch.UniformToFill // 保持和原始按钮一致的拉伸模式
                        };
                    }
                    else
                    {
                        // 兜底：万一没有备份，恢复蓝色图片
                        string bluePath = GetBlueImagePathByBtnName(btn.Name);
                        // Used when a button had no ImageBrush at the time of the backup.
                        btn.Background = CreateImageBrush(bluePath);
                    }
                }
                // 清空备份（背光已结束，必须清空）
                _btnOriginalBgForBacklight.Clear();
                // 重置选中状态
                _isBacklightSelected = false;
            }
            // 其他情况（比如一直选背光、一直不选背光）→ 完全不操作！
        }

        // 辅助方法：按名称查找可视树中的子元素
        private T FindVisualChild<T>(DependencyObject parent, string name) where T : FrameworkElement
        {
            // Depth-first search: each child is tested before its own subtree, and the first
            // element of type T with the given Name wins. Returns null when nothing matches.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T element && element.Name == name)
                {
                    return element;
                }
                var result = FindVisualChild<T>(child, name);
                if (result != null) return result;
            }
            return null;
        }



    // 辅助方法：清空Btn6_15控件的页面状态
    private void ClearControlState(Btn6_15_Control ctrl)
        {
            // Resets only the control's lists and fields. Nothing is written to any button's
            // cache, so callers decide whether to save first.
            foreach (var item in ctrl.PortItems) item.IsChecked = false;
            foreach (var item in ctrl.FullLightsItems) item.IsChecked = false;
            foreach (var item in ctrl.MiniLightsItems) item.IsChecked = false;
            foreach (var item in ctrl.VisorLightsItems) item.IsChecked = false;
            foreach (var item in ctrl.TrafficLightsItems) item.IsChecked = false;
            ctrl.SelectedButtonType = 0;
            ctrl.TimerSeconds = 0;
            ctrl.TimerMinutes = 0;
            
        }

        // 辅助方法：统一创建控件
        private T CreateBtnControl<T>(bool isEnabled) where T : UserControl, new()
        {
            // Only sets IsEnabled. The Btn1–5 editor needs no event wiring here, because its data
            // lives in the shared Btn1_5DataList.
            var control = new T();
            control.IsEnabled = isEnabled;
            return control;
        }

        // 创建可勾选控件并绑定事件
        private T CreateCheckableControl<T>(string prefix, bool isEnabled) where T : UserControl, ICheckableControl, new()
        {
            // Wires the five check events shared by the checkable editors. The prefix captured in
            // each lambda tells HandleCheckChanged which cache to write to.
            var control = new T();
            control.PortCheckChanged += (item) => HandleCheckChanged(prefix, "Port", item);
            control.FullCheckChanged += (item) => HandleCheckChanged(prefix, "FULL", item);
            control.MiniCheckChanged += (item) => HandleCheckChanged(prefix, "Mini", item);
            control.VisorCheckChanged += (item) => HandleCheckChanged(prefix, "Visor", item);
            control.TrafficCheckChanged += (item) => HandleCheckChanged(prefix, "Traffic", item);
            // 仅对Btn6_15控件绑定选项变化事件（核心！）
            if (control is Btn6_15_Control btn615Ctrl)
            {
                //①绑定按钮时长变化事件
                btn615Ctrl.TimerMinutesChanged += (minutes) => {
                    // Timer values are written into the picked button's state as they change, so
                    // the cache stays current even when no save runs before sending or saving a
                    // file. The lookup fails quietly when nothing is picked or the name is not a
                    // 6–15 key.
                    if (!string.IsNullOrEmpty(CurrentSelectedBtn) && _btn6_15AllStates.TryGetValue(CurrentSelectedBtn, out var currentState))
                    {
                        currentState.TimerMinutes = minutes;
                    }
                };

                // 按钮秒数 → 仅保存到当前选中按钮
                btn615Ctrl.TimerSecondsChanged += (seconds) => {
                    if (!string.IsNullOrEmpty(CurrentSelectedBtn) && _btn6_15AllStates.TryGetValue(CurrentSelectedBtn, out var currentState))
                    {
                        currentState.TimerSeconds = seconds;
                    }
                };

                //②绑定option变化事件
                btn615Ctrl.OptionStateChanged += OnBtn615OptionStateChanged;
                //3刷新一次M1/M3禁用列表
                RefreshM1M3DisabledOptions();

            }

            if (control is BtnM1_M3_Control btnM1M3Ctrl)
            {
                // Set Button 1-15 changes go to the selected M1-M3 button's SetButtonStates.
                btnM1M3Ctrl.ButtonCheckChanged += (item) => HandleCheckChanged(prefix, "SetButton", item);
                // 绑定M1-M3的时长变化事件
                btnM1M3Ctrl.TimerMinutesChanged += (minutes) => {
                    if (!string.IsNullOrEmpty(CurrentSelectedBtn) && _btnM1_M3AllStates.TryGetValue(CurrentSelectedBtn, out var currentState))
                    {
                        currentState.TimerMinutes = minutes;
                    }
                };
                // 绑定M1-M3的秒数变化事件
                btnM1M3Ctrl.TimerSecondsChanged += (seconds) => {
                    if (!string.IsNullOrEmpty(CurrentSelectedBtn) && _btnM1_M3AllStates.TryGetValue(CurrentSelectedBtn, out var currentState))
                    {
                        // M1–M3 seconds are stored in MyTimerSeconds, not in a TimerSeconds field,
                        // both here and in SaveM1_M3ControlStateToBtn.
                        currentState.MyTimerSeconds = seconds;
                    }
                };
                //刷新M-1-M3的选项
                RefreshM1M3DisabledOptions();

            }

            // Set after all wiring, so the handlers are in place before the control can be used.
            control.IsEnabled = isEnabled;
            return control;
        }

        /// <summary>
        /// Keeps _allBtn615OccupiedOptions current on every option change of the Btn6–15 editor. It
        /// ignores changes when nothing is picked or when the picked name belongs to another group.
        /// </summary>
        private void OnBtn615OptionStateChanged(string moduleType, int index, bool isChecked)
        {
            // 防护：空选中按钮直接返回（兼容先初始化后选择按钮的场景）
            if (string.IsNullOrEmpty(CurrentSelectedBtn) ||
                !BtnGroup6_15.Contains(AllButtonGroups.First(b => b.Name == CurrentSelectedBtn)))
            {
                return;
            }

            // Key format module_index. Example: module "TrafficLights" and index 49 give
            // "TrafficLights_49". SyncModuleToGlobalCache and RebuildBtn615OccupiedOptionsCache
            // build keys the same way, so all three write to the same entries.
            string optionKey = $"{moduleType}_{index}"; // 生成选项唯一Key：Port_0、FullLights_1、TrafficLights_49
            string currentBtnName = CurrentSelectedBtn; // 当前选中Btn6-15的按钮名（如Btn7）

            // Example: Btn7 checks Port_0, giving {Btn7}. Btn9 checks it too, giving {Btn7, Btn9}.
            // Btn7 unchecks it, leaving {Btn9}. Btn9 unchecks it, the set becomes empty and the
            // key is removed, so M1–M3 no longer disables Port_0.
            if (isChecked)
            {
                // 选中选项：将Btn名加入全局缓存（Key去重，HashSet去重Btn）
                if (!_allBtn615OccupiedOptions.ContainsKey(optionKey))
                {
                    _allBtn615OccupiedOptions[optionKey] = new HashSet<string>();
                }
                _allBtn615OccupiedOptions[optionKey].Add(currentBtnName);
                Debug.WriteLine($"【全局缓存】Btn6-15的{currentBtnName}选中选项{optionKey}，当前选中该选项的按钮：{string.Join(",", _allBtn615OccupiedOptions[optionKey])}");
            }
            else
            {
                // 取消选项：先从缓存移除Btn名，再判断是否删除Key
                if (_allBtn615OccupiedOptions.TryGetValue(optionKey, out var btnSet))
                {
                    btnSet.Remove(currentBtnName);
                    Debug.WriteLine($"【全局缓存】Btn6-15的{currentBtnName}取消选项{optionKey}，剩余选中该选项的按钮：{string.Join(",", btnSet)}");

                    // 兜底：选中该选项的Btn集合为空 → 删除该Key
                    if (btnSet.Count == 0)
                    {
                        // Removing empty sets keeps the rule that a key in the cache means at
                        // least one 6–15 button uses that option; RefreshM1M3DisabledOptions
                        // relies on this rule.
                        _allBtn615OccupiedOptions.Remove(optionKey);
                        Debug.WriteLine($"【全局缓存】选项{optionKey}已无Btn6-15按钮选中，从缓存中移除");
                    }
                }
            }

            // 核心：更新M1-M3的禁用列表（直接取缓存的所有Key，无需交叉判断）
            RefreshM1M3DisabledOptions();
        }
        /// <summary>
        /// Only the keys matter, since empty sets are always removed. ToHashSet gives the M1–M3
        /// editor its own set, which later cache edits do not change. Does nothing unless an M1–M3
        /// editor is shown.
        /// </summary>
        private void RefreshM1M3DisabledOptions()
        {
            // 判断当前是否是M1-M3页面（按类型判断）
            if (MainContentControl.Content is BtnM1_M3_Control m1m3Ctrl)
            {
                // 直接取缓存的所有「已被选中的option Key」（核心！无需任何交叉判断）
                var disabledOptionKeys = _allBtn615OccupiedOptions.Keys.ToHashSet();
                Debug.WriteLine($"【M1-M3禁用列表】所有Btn6-15按钮的选中项：{string.Join(",", disabledOptionKeys)}");

                // 把禁用列表传给M1-M3控件，由它内部处理颜色+禁用态
                m1m3Ctrl.UpdateDisabledOptions(disabledOptionKeys);
            }
        }

        // 处理勾选变化：写入当前选中按钮的缓存
        private void HandleCheckChanged(string prefix, string type, PortCheckBoxItem item)
        {
            // The prefix picks the cache: "" with a picked button means Btn6–15, and "M1" means
            // M1–M3. Any other prefix, such as the "8" from the input page, changes no button
            // state here.
            bool isBtn6_15 = !string.IsNullOrEmpty(CurrentSelectedBtn) && string.IsNullOrEmpty(prefix);
            if (isBtn6_15 && _btn6_15AllStates.TryGetValue(CurrentSelectedBtn, out var currentState))
            {
                // item.PortId is used as the array index, and out-of-range ids are skipped instead
                // of throwing. The type strings must match the ones passed in
                // CreateCheckableControl exactly ("FULL" is upper case). An unchecked or null
                // IsChecked stores 0.
                int index = item.PortId;
                switch (type)
                {
                    case "Port":
                        if (index >= 0 && index < currentState.PortStates.Length)
                            currentState.PortStates[index] = item.IsChecked == true ? 1 : 0;
                        break;
                    case "FULL":
                        if (index >= 0 && index < currentState.FullStates.Length)
                            currentState.FullStates[index] = item.IsChecked == true ? 1 : 0;
                        break;
                    case "Mini":
                        if (index >= 0 && index < currentState.MiniStates.Length)
                            currentState.MiniStates[index] = item.IsChecked == true ? 1 : 0;
                        break;
                    case "Visor":
                        if (index >= 0 && index < currentState.VisorStates.Length)
                            currentState.VisorStates[index] = item.IsChecked == true ? 1 : 0;
                        break;
                    case "Traffic":
                        if (index >= 0 && index < currentState.TrafficStates.Length)
                            currentState.TrafficStates[index] = item.IsChecked == true ? 1 : 0;
                        break;
                }
            }
            // M1-M3站
            bool isM1M3 = !string.IsNullOrEmpty(CurrentSelectedBtn) && prefix == "M1";
            // TryGetValue succeeds only for M1–M3 names, so a leftover 6–15 name with prefix "M1"
            // writes nothing.
            if (isM1M3 && _btnM1_M3AllStates.TryGetValue(CurrentSelectedBtn, out var m1m3State))
            {
                int index = item.PortId;
                switch (type)
                {
                    case "SetButton":
                        if (index >= 0 && index < m1m3State.SetButtonStates.Length)
                            m1m3State.SetButtonStates[index] = item.IsChecked == true ? 1 : 0;
                        break;
                    case "Port":
                        if (index >= 0 && index < m1m3State.PortStates.Length)
                            m1m3State.PortStates[index] = item.IsChecked == true ? 1 : 0;
                        break;
                    case "FULL":
                        if (index >= 0 && index < m1m3State.FullStates.Length)
                            m1m3State.FullStates[index] = item.IsChecked == true ? 1 : 0;
                        break;
                    case "Mini":
                        if (index >= 0 && index < m1m3State.MiniStates.Length)
                            m1m3State.MiniStates[index] = item.IsChecked == true ? 1 : 0;
                        break;
                    case "Visor":
                        if (index >= 0 && index < m1m3State.VisorStates.Length)
                            m1m3State.VisorStates[index] = item.IsChecked == true ? 1 : 0;
                        break;
                    case "Traffic":
                        if (index >= 0 && index < m1m3State.TrafficStates.Length)
                            m1m3State.TrafficStates[index] = item.IsChecked == true ? 1 : 0;
                        break;
                }
            }
        }

       

        

        // 按钮状态控制
        private void UpdateButtonStatesByTag(string tag)
        {
            // Every button is repainted below, so hover backups would point at stale images and
            // are dropped. Clearing the selection ties in with the disabled editor set up next.
            _btnOriginalBackground.Clear();
            CurrentSelectedBtn = null;
            // With no selection the page is disabled, so no edit is made that has nowhere to go.
            UpdateCurrentControlEnabledStatus();
            // The repaint below replaces a Backlight red preview, so the next Backlight paints it
            // again.
            _isBacklightSelected = false;
            // First enables every button and paints it blue, then the switch disables the groups
            // that do not belong to the tag. An unknown tag leaves all 18 enabled and blue.
            ResetAllButtonsEnabled();

            // Example for tag "2": Btn1–5 and M1–M3 are disabled and shown gray, or green when
            // they hold data, while Btn6–15 are enabled and blue. Tag "4" disables every button.
            switch (tag)
            {
                case "1":
                    SetButtonsEnabled(BtnGroup1_5, true, "蓝");
                    SetButtonsEnabled(BtnGroup6_15, false, "灰");
                    SetButtonsEnabled(BtnGroupM1_M3, false, "灰");
                    break;
                case "2":
                    SetButtonsEnabled(BtnGroup1_5, false, "灰");
                    SetButtonsEnabled(BtnGroup6_15, true, "蓝");
                    SetButtonsEnabled(BtnGroupM1_M3, false, "灰");
                    break;
                case "3":
                    SetButtonsEnabled(BtnGroup1_5, false, "灰");
                    SetButtonsEnabled(BtnGroup6_15, false, "灰");
                    SetButtonsEnabled(BtnGroupM1_M3, true, "蓝");
                    break;
                case "4":
                    SetButtonsEnabled(AllButtonGroups, false, "灰");
                    break;
            }
        }

        /// <summary>
        /// Used as a clean base before per-tag painting; enabled buttons always get the color asked
        /// for.
        /// </summary>
        private void ResetAllButtonsEnabled()
        {
            SetButtonsEnabled(AllButtonGroups, true, "蓝");
        }

        /// <summary>
        /// Does nothing when the color word has no entry in _colorImageMapping. Enabled buttons get
        /// the requested color. Disabled buttons get green when their cache holds non-initial data,
        /// otherwise the requested color. Example: Btn8 with one Port checked, shown under tag "1",
        /// is disabled and green.
        /// </summary>
        private void SetButtonsEnabled(List<Button> buttons, bool isEnabled, string color)
        {
            if (buttons == null || !_colorImageMapping.ContainsKey(color)) return;
            foreach (var btn in buttons.Where(btn => btn != null))
            {
                btn.IsEnabled = isEnabled;
                if (!isEnabled)
                {
                    // 禁用时：判断按钮是否已「有数据」
                    string finalBgColor = color; // 原始传入的颜色（灰色）
                    bool hasData = false;  // 标记按钮是否有数据

                    // The group lists decide which cache is checked; a button in no group can
                    // never turn green.
                    if (BtnGroup1_5.Contains(btn))
                    {
                        // Btn1-5：基于实例的数据判断
                        var btnData = Btn1_5DataList.FirstOrDefault(d => d.BtnName == btn.Name);
                        if (btnData != null && !IsBtn1_5DataInitial(btnData))
                        {
                            hasData = true;
                        }
                    }
                    else if (BtnGroup6_15.Contains(btn))
                    {
                        // Btn6-15：基于实例的缓存判断
                        _btn6_15AllStates.TryGetValue(btn.Name, out var cached);
                        // TryGetValue leaves cached as null for an unknown name, and the
                        // initial-state checks treat null as "no data".
                        if (!IsBtn6_15StateInitial(cached))
                        {
                            hasData = true;
                        }
                    }
                    else if (BtnGroupM1_M3.Contains(btn))
                    {
                        // M1-M3：基于实例的缓存判断
                        _btnM1_M3AllStates.TryGetValue(btn.Name, out var cached);
                        if (!IsBtnM1_M3StateInitial(cached))
                        {
                            hasData = true;
                        }
                    }
                    // 有数据 → 设为绿色（优先级高于禁用状态）
                    if (hasData)
                    {
                        // Green takes priority over the requested color for disabled buttons only.
                        finalBgColor = "绿";
                    }
                    else
                    {
                        finalBgColor = color; // 空数据 → 保留灰色
                    }
                    // 替换背景图 + 禁用状态
                    btn.Background = CreateImageBrush(_colorImageMapping[finalBgColor](btn.Name));
                }
                else
                {
                    // An enabled button always gets the requested color, even when its cache holds
                    // data.
                    btn.Background = CreateImageBrush(_colorImageMapping[color](btn.Name));
                }
            }
        }

        private void SetBtnEnabled(Button btn, bool isEnabled, string color)
        {
            SetButtonsEnabled(new List<Button> { btn }, isEnabled, color);
        }
       

        /// <summary>
        /// Handles a click on any of the 18 buttons. It highlights the shown editor's border, saves
        /// the old selection's state and loads the new one for 6–15 and M1–M3, and then toggles the
        /// pick. A click on the button that is already red and picked deselects it, and a click on
        /// any other button makes that button red and the rest of its group blue.
        /// </summary>
        private void FunctionButton_Click(object sender, RoutedEventArgs e)
        {
            Button currentBtn = sender as Button;
            if (currentBtn == null) return;

            var currentButtonGroup = GetButtonGroup(currentBtn);
            if (currentButtonGroup == null) return;

            // Only the shown tab's group is enabled (see UpdateButtonStatesByTag), so the editor
            // in MainContentControl is the type that matches the clicked button's name list.
            if (ButtonConstants.BasicButtons.Contains(currentBtn.Name))
            {
                var ctrl  = MainContentControl.Content as Btn1_5_Control;
                ctrl.setBorder();
            }
            if (ButtonConstants.ManualModeButtons.Contains(currentBtn.Name))
            {
                var ctrl = MainContentControl.Content as BtnM1_M3_Control;
                ctrl.setBorder();

            }
            if (ButtonConstants.ExtendedButtons.Contains(currentBtn.Name))
            {
                var ctrl = MainContentControl.Content as Btn6_15_Control;
                ctrl.setBorder();
            }

            // 状态保存/加载（兼容所有分组）
            if (BtnGroup6_15.Contains(currentBtn))
            {
                // 保存旧按钮状态
                if (!string.IsNullOrEmpty(CurrentSelectedBtn) && MainContentControl.Content is Btn6_15_Control prevCtrl)
                {
                    // Saved while CurrentSelectedBtn still names the old button, so the editor's
                    // contents go back to the button they were loaded from. Clicking the same
                    // button again saves it and then reloads it.
                    SaveCurrentControlStateToBtn(CurrentSelectedBtn, prevCtrl);
                }
                // 切换到新按钮
                CurrentSelectedBtn = currentBtn.Name;
                // 加载新按钮状态
                if (MainContentControl.Content is Btn6_15_Control ctrl)
                {
                    // Loading also resyncs this button's entries in the occupancy cache and
                    // refreshes the M1–M3 disabled list.
                    LoadBtnStateToControl(CurrentSelectedBtn, ctrl);
                }

            }
            // Same save-then-load order as the 6–15 branch, with extra steps so the M1–M3 editor's
            // own change logic does not react to the bulk load.
            if (BtnGroupM1_M3.Contains(currentBtn))
            {
                // 第一步：保存旧M1-M3按钮的状态
                if (!string.IsNullOrEmpty(CurrentSelectedBtn) && MainContentControl.Content is BtnM1_M3_Control prevCtrl)
                {
                    SaveM1_M3ControlStateToBtn(CurrentSelectedBtn, prevCtrl);
                }

                // 第二步：切换到新按钮
                CurrentSelectedBtn = currentBtn.Name;

                // 第三步：加载当前控件并做防重载处理
                if (MainContentControl.Content is BtnM1_M3_Control newCtrl)
                {
                    // 1. 开启“跳过事件”状态（修改AssignMode无触发）
                    newCtrl.SetSkipUpdateAssignMode(true);

                    // 2. 先清空选中队列（仅改数据，不触发UI查询）
                    newCtrl.ClearSelectedQueue();

                    // 3. 数据填充（仅改_selectedQueue缓存）
                    LoadM1_M3BtnStateToControl(CurrentSelectedBtn, newCtrl);

                    // 4. 加载完成后：延迟关闭“跳过事件”状态（让UI稳定后再恢复事件）
                    Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() =>
                    {
                        // Background priority is below render priority, so the flag is turned off
                        // only after pending layout and render work. Changes raised while the
                        // loaded values settle are still skipped.
                        newCtrl.SetSkipUpdateAssignMode(false);
                    }));

                    // ========== 页面渲染后刷新按钮的时长显示 ==========
                    // 直接调用同步方法（立即执行，无需Dispatcher，UI已加载）
                    newCtrl.SyncSelectedBtnSirenTones();
                }

            }
            // 判断当前按钮是否已是选中样式
            string btnDefaultImagePath = GetRedImagePathByBtnName(currentBtn.Name);
            // The button counts as already picked when its brush image's URI path contains its red
            // image path; for Btn6 that path is "/Assest/rg_btn_06.png".
            bool isDefaultStyle = false;
            if (currentBtn.Background is ImageBrush firstIb && firstIb.ImageSource is BitmapImage firstBi)
            {
                isDefaultStyle = firstBi.UriSource?.AbsolutePath.Contains(btnDefaultImagePath) == true;
            }
            // For 6–15 and M1–M3, CurrentSelectedBtn was just set to this name above, so only the
            // red-image test decides. For Btn1–5 the name must already be the picked one. Example:
            // a second click on a red, picked Btn2 sets needReset.
            bool needReset = isDefaultStyle && CurrentSelectedBtn == currentBtn.Name;

            // 处理组内其他按钮
            foreach (var otherBtn in currentButtonGroup.Where(btn => btn != null && btn != currentBtn))
            {
                // The other buttons of the group become blue, and their hover backup is set to
                // blue so MouseLeave does not bring back an old red or yellow image.
                SetBtnEnabled(otherBtn, true, "蓝");
                string otherDefaultImagePath = GetBlueImagePathByBtnName(otherBtn.Name);
                _btnOriginalBackground[otherBtn] = CreateImageBrush(otherDefaultImagePath).ImageSource;
            }

            // 处理当前按钮
            string currentDefaultImagePath = GetBlueImagePathByBtnName(currentBtn.Name);
            // Deselect path: blue image, gray editor border, blue hover backup and no selection,
            // which then disables the editor.
            if (needReset)
            {
                SetBtnEnabled(currentBtn, true, "蓝");
                // 取消选中：恢复灰色边框
                if (ButtonConstants.BasicButtons.Contains(currentBtn.Name))
                {
                    var ctrl = MainContentControl.Content as Btn1_5_Control;
                    ctrl.setGrayBorder();
                }
                if (ButtonConstants.ManualModeButtons.Contains(currentBtn.Name))
                {
                    var ctrl = MainContentControl.Content as BtnM1_M3_Control;
                    ctrl.setGrayBorder();

                }
                if (ButtonConstants.ExtendedButtons.Contains(currentBtn.Name))
                {
                    var ctrl = MainContentControl.Content as Btn6_15_Control;
                    ctrl.setGrayBorder();
                }

                // Stores the blue image as the hover backup, so leaving the button after this
                // click shows blue, not the yellow hover image.
                _btnOriginalBackground[currentBtn] = CreateImageBrush(currentDefaultImagePath).ImageSource;
                CurrentSelectedBtn = null;
            }
            else
            {
                // Select path: the red hover backup keeps the button red when the mouse leaves it.
                SetBtnEnabled(currentBtn, true, "红");
                _btnOriginalBackground[currentBtn] = CreateImageBrush(btnDefaultImagePath).ImageSource;
                CurrentSelectedBtn = currentBtn.Name;
            }
            // 刷新M1-M3的禁用列表
            RefreshM1M3DisabledOptions();


            // 修改当前控件启用状态
            UpdateCurrentControlEnabledStatus();
            // 更新Btn1-5控件UI
            UpdateBtn15ControlUI();
        }

        // 辅助方法1：更新当前显示控件的启用状态
        private void UpdateCurrentControlEnabledStatus()
        {
            // Pattern order matters: the Btn1–5 case is tested first, and the ICheckableControl
            // case then covers the other editors. The input editor is matched inside that case and
            // left enabled.
            if (MainContentControl.Content == null) return;

            bool isControlEnabled = !string.IsNullOrEmpty(CurrentSelectedBtn);

            switch (MainContentControl.Content)
            {
                case Btn1_5_Control btn15Ctrl:
                    btn15Ctrl.IsEnabled = isControlEnabled;
                    break;
                case ICheckableControl checkableCtrl:
                    if (checkableCtrl is UserControl uc)
                    {
                        // The input page stays usable with no button picked; only the other
                        // editors follow the selection.
                        if (checkableCtrl is Input1_8_Control)
                        {
                            // 输入1-8页面：保持控件启用，左侧InputListView永远可用
                        }
                        else
                        {
                            // 非输入控件：正常禁用整个控件
                            uc.IsEnabled = isControlEnabled;
                        }
                    }
                    break;
            }
        }
        // 辅助方法2：更新Btn1-5控件UI
        private void UpdateBtn15ControlUI()
        {
            // currentData is null when nothing is picked or the picked name is not a Btn1–5 name,
            // and it is passed to RefreshUI as is.
            if (MainContentControl.Content is Btn1_5_Control btn15Ctrl)
            {
                // 根据当前选中的按钮名，获取对应的实例数据
                var currentData = Btn1_5DataList.FirstOrDefault(data => data.BtnName == CurrentSelectedBtn);
                btn15Ctrl.RefreshUI(currentData);
            }
        }


        /// <summary>
        /// Returns the list object itself, so callers walk the live group. Null for a button in no
        /// group, which FunctionButton_Click treats as nothing to do.
        /// </summary>
        private List<Button> GetButtonGroup(Button btn)
        {
            if (BtnGroup1_5.Contains(btn)) return BtnGroup1_5;
            if (BtnGroup6_15.Contains(btn)) return BtnGroup6_15;
            if (BtnGroupM1_M3.Contains(btn)) return BtnGroupM1_M3;
            return null;
        }

        private ImageBrush CreateImageBrush(string imagePath)
        {
            var ib = new ImageBrush { Stretch = Stretch.UniformToFill };
            BitmapImage bi = new BitmapImage();
            try
            {
                bi.BeginInit();
                // The pack URI resolves the path against the application's own resources, so the
                // path must start with "/".
                bi.UriSource = new Uri($"pack://application:,,,{imagePath}", UriKind.Absolute);
                bi.UriCachePolicy = new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore);
                bi.EndInit();
                // Freezing makes the bitmap read-only, which lets WPF share it and use it from
                // other threads.
                bi.Freeze();
            }
            catch (Exception)
            {
                // On any failure the button gets an image brush with no image, and the error is
                // not passed on.
                return new ImageBrush(); // 返回空ImageBrush，极少发生
            }
            ib.ImageSource = bi;
            return ib;
        }

        // 返回灰色
        private static string GetDefaultImagePathByBtnName(string btnName)
        {
            // Each color method passes three file names (Btn1–5 shape, Btn6–15 shape, M1–M3 shape)
            // that differ only in their color prefix: gg gray, bg blue, rg red, grg green, yg
            // yellow.
            return GetImagePathByBtnName(btnName, "/Assest/gg_btn_03.png", "/Assest/gg_btn_06.png", "/Assest/gg_btn_07.png");
        }
        //返回蓝色
        private static string GetBlueImagePathByBtnName(string btnName)
        {
            return GetImagePathByBtnName(btnName, "/Assest/bg_btn_03.png", "/Assest/bg_btn_06.png", "/Assest/bg_btn_07.png");
        }
        // 背景图路径逻辑

        private static string GetRedImagePathByBtnName(string btnName)
        {

            return GetImagePathByBtnName(btnName, "/Assest/rg_btn_03.png", "/Assest/rg_btn_06.png", "/Assest/rg_btn_07.png");
        }

        private static string GetGreenImagePathByBtnName(string btnName)
        {

            return GetImagePathByBtnName(btnName, "/Assest/grg_btn_03.png", "/Assest/grg_btn_06.png", "/Assest/grg_btn_07.png");
        }
        private static string GetYellowImagePathByBtnName(string btnName)
        {

            return GetImagePathByBtnName(btnName, "/Assest/yg_btn_03.png", "/Assest/yg_btn_06.png", "/Assest/yg_btn_07.png");
        }

        
        /// <summary>
        /// Picks one of three paths from the button name. Examples: "Btn3" gives path1_5, "Btn12"
        /// gives path6_15, and "BtnM2" gives pathM because of the BtnM test. "Btn16", a non-numeric
        /// suffix, null or "" also give pathM.
        /// </summary>
        private static string GetImagePathByBtnName(string btnName, string path1_5, string path6_15, string pathM)
        {
            if (string.IsNullOrEmpty(btnName)) return pathM;

            // 安全解析Btn编号
            if (btnName.StartsWith("Btn") && !btnName.StartsWith("BtnM") &&
                int.TryParse(btnName.Substring(3), out int btnNum))
            {
                if (btnNum >= 1 && btnNum <= 5) return path1_5;
                if (btnNum >= 6 && btnNum <= 15) return path6_15;
            }
            return pathM;
        }

        // 悬停事件
        private void Btn_MouseEnter(object sender, MouseEventArgs e)
        {
            // Disabled buttons keep their gray or green look with no hover change.
            var btn = sender as Button;
            if (!btn.IsEnabled) return;

            // The image is recorded only when the button has no backup yet, so repeated enters
            // never record the yellow hover image as the original. Backups persist until a click
            // or a repaint replaces or clears them.
            if (!_btnOriginalBackground.ContainsKey(btn) && btn.Background is ImageBrush ib)
            {
                _btnOriginalBackground[btn] = ib.ImageSource;
            }

            string hoverImagePath = GetYellowImagePathByBtnName(btn.Name);
            btn.Background = CreateImageBrush(hoverImagePath);
        }

        private void Btn_MouseLeave(object sender, MouseEventArgs e)
        {
            var btn = sender as Button;
            if (!btn.IsEnabled) return;

            // Restores the recorded image, or the blue image when there is no usable backup.
            if (_btnOriginalBackground.TryGetValue(btn, out ImageSource originalSource) && originalSource != null)
            {
                btn.Background = new ImageBrush(originalSource) { Stretch = Stretch.UniformToFill };
            }
            else
            {
                string defaultImagePath = GetBlueImagePathByBtnName(btn.Name);
                btn.Background = CreateImageBrush(defaultImagePath);
            }
        }
 

        /// <summary>
        /// Startup connection: takes the last name from the available-port list and opens it at
        /// 9600 baud, 8 data bits, no parity, one stop bit. Each failed attempt costs one retry and
        /// a 3 s wait. Example: with no ports at all, five attempts over about 15 s, then the
        /// heartbeat loop takes over whatever the outcome.
        /// </summary>
        private async void AutoConnectAndSend()
        {
            UpdateSerialStatus("程序启动，开始初始化串口检测...");

            // 1. 初始连接检测：最多重试5次
            bool initialConnectSuccess = false;
            // _currentRetryCount is a field and is never reset, so this bound covers the whole
            // window life.
            while (_currentRetryCount < MaxRetryCount && !initialConnectSuccess)
            {
                string[] availablePorts = SerialPortHelper.Instance.GetAvailablePorts();
                if (availablePorts.Length == 0)
                {
                    _currentRetryCount++;
                    UpdateSerialStatus($"初始检测：未发现可用串口，{_currentRetryCount}/{MaxRetryCount}次尝试...");
                    await Task.Delay(ConnectRetryInterval);
                    continue;
                }
                // The same fixed settings are used again in ReconnectSerialAsync, so both paths
                // open the port the same way.
                var config = new SerialPortHelper.SerialPortConfig
                {
                    PortName = availablePorts.Last(),
                    BaudRate = 9600,
                    DataBits = 8,
                    Parity = Parity.None,
                    StopBits = StopBits.One
                };
                initialConnectSuccess = SerialPortHelper.Instance.InitSerial(config);
                if (initialConnectSuccess)
                {
                    UpdateSerialStatus($"初始检测：成功连接串口 {config.PortName}");
                    break;
                }
                else
                {
                    _currentRetryCount++;
                    UpdateSerialStatus($"初始检测：连接串口 {config.PortName} 失败，{_currentRetryCount}/{MaxRetryCount}次尝试...");
                    await Task.Delay(ConnectRetryInterval);
                }
            }
            // These messages go only to debug output through UpdateSerialStatus; the UI indicator
            // changes only through OnSerialDataReceived and the disconnect branches.
            if (initialConnectSuccess)
            {
                UpdateSerialStatus($"初始连接成功，进入持续发送模式（每{5}秒一次）...");
            }
            else
            {
                UpdateSerialStatus($"初始连接尝试结束（已达最大次数），进入持续发送模式（每3秒自动重试连接并发送）...");

            }


            //2. 核心：无论初始连接是否成功，都进入「3秒一次发送循环」，自动处理重连+发送
            await AutoSendDataAsync();
        }

        //实时监听串口状态

        private async Task AutoSendDataAsync()
        {
            // Never exits, so the await in AutoConnectAndSend never completes. Each pass
            // reconnects when the port is not open, sends the heartbeat frame and waits 3 s. A
            // failed reconnect shows the disconnected look, waits 3 s and skips the send.
            while (true)
            {
                try
                {
                    // 1. 检查串口连接状态：立即重连，不等待间隔
                    if (!SerialPortHelper.Instance.IsConnected)
                    {
                        UpdateSerialStatus($"当前连接已断开，尝试重连...");
                        // Can take about 2 s (two attempts with a 1 s pause after each) before it
                        // reports failure.
                        bool reconnectSuccess = await ReconnectSerialAsync();

                        // 2. 重连失败 → 更新UI为断开状态 + 3秒后再次尝试重连
                        if (!reconnectSuccess)
                        {
                            // 更新UI显示断开
                            Dispatcher.Invoke(() =>
                            {
                                // The same disconnected look as UpdateReceiveStatus. Only
                                // OnSerialDataReceived turns it back to connected, when the device
                                // actually replies.
                                connectionIcon.Kind = (PackIconKind)1891;
                                MyUsb.Foreground = Brushes.Gray;
                                MyUsb.IsEnabled = false;
                                connectionIcon.Foreground = Brushes.Red;
                                deviceStatusText.Text = $"Device Disconnected";
                                MyUsb.IsEnabled = false;
                                MyUsbTitle.IsEnabled = false;
                            });
                            UpdateSerialStatus($"重连失败，3秒后再次尝试...");
                            await Task.Delay(ConnectRetryInterval);
                            continue; // 跳过发送，直接进入下一次循环
                        }
                    }

                    // 3. 连接正常/重连成功 → 立即发送预设16进制数据
                    if (SerialPortHelper.Instance.SendBytes(_autoSendData, out string sendResult))
                    {
                        // The timestamp appears only in the debug log line; it is not part of the
                        // bytes sent.
                        string hr = $"HEART_BEAT:{DateTime.Now:HH:mm:ss}";

                        UpdateSerialStatus($"定时发送成功：" + $"{hr} | 数据：" +
                            BitConverter.ToString(_autoSendData).Replace("-", " "));
                    }
                    else
                    {
                        // A failed send leaves the indicator as it is; the next pass checks
                        // IsConnected again.
                        UpdateSerialStatus($"发送失败：{sendResult}");
                    }

                    // 4. 固定3秒等待
                    await Task.Delay(ConnectRetryInterval);
                }
                catch (Exception ex)
                {
                    // 捕获所有异常，防止循环退出
                    UpdateSerialStatus($"发送循环异常：{ex.Message}");
                    // The wait after an exception keeps an error that repeats on every pass from
                    // spinning the loop without pause.
                    await Task.Delay(ConnectRetryInterval); // 异常后也等3秒，避免死循环
                }
            }
        }

        /// <summary>
        /// 异步重连串口（快速重试）
        /// </summary>
        private async Task<bool> ReconnectSerialAsync()
        {
            // The port list is read once per reconnect call, and the last name is tried, as at
            // startup.
            string[] availablePorts = SerialPortHelper.Instance.GetAvailablePorts();
            if (availablePorts.Length == 0)
            {
                UpdateSerialStatus($"无可用串口，重连失败");
                return false;
            }

            var selectedPort = availablePorts.Last();
            var config = new SerialPortHelper.SerialPortConfig
            {
                PortName = selectedPort,
                BaudRate = 9600,
                DataBits = 8,
                Parity = Parity.None,
                StopBits = StopBits.One
            };

            // 重连仍用快速间隔2次尝试（不影响核心3秒发送）
            for (int i = 0; i < 2; i++)
            {
                // Two attempts with a 1 s pause after each failure. Example: both fail, so false
                // comes back after about 2 s, and the caller then waits a further 3 s.
                if (SerialPortHelper.Instance.InitSerial(config))
                {
                    UpdateSerialStatus($"串口" + config.PortName + $"重连成功");
                    return true;
                }
                UpdateSerialStatus($"第{i + 1}次重连串口{selectedPort}失败");
                await Task.Delay(1000); // 1秒短间隔
            }
            // The caller shows the disconnected look and retries on its next pass.
            return false;
        }

        /// <summary>
        /// 输出串口状态日志
        /// </summary>
        private void UpdateSerialStatus(string status)
        {
            // 控制台输出核心日志
            System.Diagnostics.Debug.WriteLine(status);
        }

       

        // 保存当前Btn6-15控件的状态到指定按钮的缓存
        private void SaveCurrentControlStateToBtn(string btnName, Btn6_15_Control ctrl)
        {
            // Copies each checkbox list into its int array by position (1 for checked, 0
            // otherwise). The loops run over the control's item counts, so each state array must
            // be at least as long as its list. An unknown button name saves nothing.
            if (!_btn6_15AllStates.TryGetValue(btnName, out var state)) return;
            // ========== 第一步：保存所有复选框状态（Port 0-14） ==========
            for (int i = 0; i < ctrl.PortItems.Count; i++)
            {
                state.PortStates[i] = ctrl.PortItems[i].IsChecked == true ? 1 : 0;
            }

            // ========== 第二步：保存所有复选框状态（FullLights 0-14） ==========
            for (int i = 0; i < ctrl.FullLightsItems.Count; i++)
            {
                state.FullStates[i] = ctrl.FullLightsItems[i].IsChecked == true ? 1 : 0;
            }

            // ========== 第三步：保存所有复选框状态（MiniLights 0-14） ==========
            for (int i = 0; i < ctrl.MiniLightsItems.Count; i++)
            {
                state.MiniStates[i] = ctrl.MiniLightsItems[i].IsChecked == true ? 1 : 0;
            }

            // ========== 第四步：保存所有复选框状态（VisorLights 0-14） ==========
            for (int i = 0; i < ctrl.VisorLightsItems.Count; i++)
            {
                state.VisorStates[i] = ctrl.VisorLightsItems[i].IsChecked == true ? 1 : 0;
            }

            // ========== 第五步：保存所有复选框状态（TrafficLights 0-49） ==========
            for (int i = 0; i < ctrl.TrafficLightsItems.Count; i++)
            {
                state.TrafficStates[i] = ctrl.TrafficLightsItems[i].IsChecked == true ? 1 : 0;
            }

            // 保存下拉框和秒数
            state.SelectedButtonType = ctrl.SelectedButtonType;
            // Null timer values are stored as 0. SelectedOption is not saved here; the Btn6–15
            // ComboBox handler writes it directly.
            state.TimerMinutes = ctrl.TimerMinutes ?? 0;
            state.TimerSeconds = ctrl.TimerSeconds ?? 0;
        }

        // 从缓存加载指定按钮的状态到当前Btn6-15控件
        private void LoadBtnStateToControl(string btnName, Btn6_15_Control ctrl)
        {
            // Reverse of SaveCurrentControlStateToBtn. It also refreshes the button's number label
            // and ComboBox from SelectedOption, resyncs the occupancy cache for this button and
            // refreshes the M1–M3 disabled list. An unknown name returns before any change.
            if (!_btn6_15AllStates.TryGetValue(btnName, out var state)) return;

            // ========== 第一步：加载所有复选框状态（Port 0-14） ==========
            for (int i = 0; i < ctrl.PortItems.Count; i++)
            {
                ctrl.PortItems[i].IsChecked = (state.PortStates[i] == 1);
            }

            // ========== 第二步：加载所有复选框状态（FullLights 0-14） ==========
            for (int i = 0; i < ctrl.FullLightsItems.Count; i++)
            {
                ctrl.FullLightsItems[i].IsChecked = (state.FullStates[i] == 1);
            }

            // ========== 第三步：加载所有复选框状态（MiniLights 0-14） ==========
            for (int i = 0; i < ctrl.MiniLightsItems.Count; i++)
            {
                ctrl.MiniLightsItems[i].IsChecked = (state.MiniStates[i] == 1);
            }

            // ========== 第四步：加载所有复选框状态（VisorLights 0-14） ==========
            for (int i = 0; i < ctrl.VisorLightsItems.Count; i++)
            {
                ctrl.VisorLightsItems[i].IsChecked = (state.VisorStates[i] == 1);
            }

            // ========== 第五步：加载所有复选框状态（TrafficLights 0-49） ==========
            for (int i = 0; i < ctrl.TrafficLightsItems.Count; i++)
            {
                ctrl.TrafficLightsItems[i].IsChecked = (state.TrafficStates[i] == 1);
            }

            // 加载下拉框和秒数
            ctrl.SelectedButtonType = state.SelectedButtonType;
            ctrl.TimerSeconds = state.TimerSeconds ?? 0;
            ctrl.TimerMinutes = state.TimerMinutes ?? 0;
            

            // 2. 同步标题按钮（Btn6-15）的TextBlock和ComboBox值（核心）
            if (FindName(btnName) is Button titleBtn)
            {
                // 用FindName精准找控件
                TextBlock valueText = titleBtn.FindName($"{btnName}_ValueText") as TextBlock;
                ComboBox comboBox = titleBtn.FindName($"{btnName}_ComboBox") as ComboBox;

                // 同步TextBlock显示值
                if (valueText != null)
                {
                    // A value of 0 hides the label; any other value is shown as its number.
                    // Example: SelectedOption 2 shows "2".
                    if (state.SelectedOption == 0)
                    {
                        valueText.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        valueText.Text = state.SelectedOption.ToString();
                        valueText.Visibility = Visibility.Visible;
                    }
                }

                // 同步ComboBox选中项
                if (comboBox != null)
                {
                    // 用LINQ精准匹配ComboBox项
                    var matchedItem = comboBox.Items.Cast<ComboBoxItem>()
                        .FirstOrDefault(item => item.Content.ToString() == state.SelectedOption.ToString());
                    // Items are matched by their text against the number; when none matches, the
                    // first item is selected.
                    if (matchedItem != null)
                    {
                        comboBox.SelectedItem = matchedItem;
                    }
                    else
                    {
                        comboBox.SelectedIndex = 0; // 兜底：选不到就选0
                    }
                }
            }
            //同步全局占用缓存
            SyncBtn615StateToGlobalCache(btnName, ctrl);

            // The occupancy cache now matches the checkboxes just loaded, so a shown M1–M3 editor
            // gets the updated keys.
            RefreshM1M3DisabledOptions();
        }
        /// 同步Btn6-15当前按钮的选项到全局缓存（切换按钮/加载配置时兜底）
        private void SyncBtn615StateToGlobalCache(string btnName, Btn6_15_Control ctrl)
        {
            // 遍历Port选项（index=串口位置，如Port_0=第1位串口）
            SyncModuleToGlobalCache(btnName, "Port", ctrl.PortItems);
            // 遍历FullLights选项（index=步号，如FullLights_1=第2步全灯）
            SyncModuleToGlobalCache(btnName, "FullLights", ctrl.FullLightsItems);
            // 遍历MiniLights选项
            SyncModuleToGlobalCache(btnName, "MiniLights", ctrl.MiniLightsItems);
            // 遍历VisorLights选项
            SyncModuleToGlobalCache(btnName, "VisorLights", ctrl.VisorLightsItems);
            // 遍历TrafficLights选项
            SyncModuleToGlobalCache(btnName, "TrafficLights", ctrl.TrafficLightsItems);
        }

        /// <summary>
        /// 同步单个模块的选项到全局缓存（内部辅助方法）
        /// </summary>
        private void SyncModuleToGlobalCache(
            string btnName,
            string moduleType,
            ObservableCollection<PortCheckBoxItem> items)
        {
            // Adds or removes btnName for every item of one module, so afterwards the cache
            // matches the control for this button only; entries of other buttons are untouched.
            // The long module names ("FullLights" and so on) are the ones used in cache keys, not
            // the short types passed to HandleCheckChanged.
            foreach (var optItem in items)
            {
                // The key uses the item's PortId, not its position in the list.
                string key = $"{moduleType}_{optItem.PortId}"; // Key规则与LoadBtnStateToControl一致
                if (optItem.IsChecked == true)
                {
                    // 选中 → 加入缓存
                    if (!_allBtn615OccupiedOptions.ContainsKey(key))
                    {
                        _allBtn615OccupiedOptions[key] = new HashSet<string>();
                    }
                    _allBtn615OccupiedOptions[key].Add(btnName);
                }
                else
                {
                    // 未选中 → 从缓存移除
                    if (_allBtn615OccupiedOptions.TryGetValue(key, out var btnSet))
                    {
                        btnSet.Remove(btnName);
                        // 兜底：空集合则删除Key
                        if (btnSet.Count == 0)
                        {
                            _allBtn615OccupiedOptions.Remove(key);
                        }
                    }
                }
            }
        }


        // 保存当前M1-M3控件的状态到指定按钮的缓存
        private void SaveM1_M3ControlStateToBtn(string btnName, BtnM1_M3_Control ctrl)
        {
            // Mirrors the Btn6–15 save and adds the Set Button states and MyTimerSeconds. The
            // occupancy cache is not touched, since M1–M3 choices disable nothing.
            if (!_btnM1_M3AllStates.TryGetValue(btnName, out var state)) return;

            // 1. 按钮类型与时长
            state.SelectedButtonType = ctrl.SelectedButtonType;
            state.TimerMinutes = ctrl.TimerMinutes ?? 0;
            state.MyTimerSeconds = ctrl.MyTimerSeconds ?? 0;

            // 2. 已有状态项(SetButtonStates、PortStates、FullStates、MiniStates、VisorStates、TrafficStates)
            for (int i = 0; i < ctrl.SetButtonItems.Count; i++)
                state.SetButtonStates[i] = ctrl.SetButtonItems[i].IsChecked == true ? 1 : 0;
            for (int i = 0; i < ctrl.PortItems.Count; i++)
                state.PortStates[i] = ctrl.PortItems[i].IsChecked == true ? 1 : 0;
            for (int i = 0; i < ctrl.FullLightsItems.Count; i++)
                state.FullStates[i] = ctrl.FullLightsItems[i].IsChecked == true ? 1 : 0;
            for (int i = 0; i < ctrl.MiniLightsItems.Count; i++)
                state.MiniStates[i] = ctrl.MiniLightsItems[i].IsChecked == true ? 1 : 0;
            for (int i = 0; i < ctrl.VisorLightsItems.Count; i++)
                state.VisorStates[i] = ctrl.VisorLightsItems[i].IsChecked == true ? 1 : 0;
            for (int i = 0; i < ctrl.TrafficLightsItems.Count; i++)
                state.TrafficStates[i] = ctrl.TrafficLightsItems[i].IsChecked == true ? 1 : 0;

        }

        // 从缓存加载指定按钮的状态到当前M1-M3控件
        private void LoadM1_M3BtnStateToControl(string btnName, BtnM1_M3_Control ctrl)
        {
            // 1. 开启批量加载标记：阻断所有Set项的单项选中/取消事件
            ctrl.SetBatchLoadingState(true);

            // 2. 先清空选中队列（确保初始状态干净）
            ctrl.ClearSelectedQueue();

            // 3. 解绑SetButtonItem的事件（关键！防止加载时触发事件）
            ctrl.UnbindSetButtonItemEvents();

            // The batch flag and unbinding come before any item changes, and every exit rebinds
            // and clears the flag, including this early return for an unknown name.
            if (!_btnM1_M3AllStates.TryGetValue(btnName, out var state))
            {
                // Rebinding here keeps the editor usable even when no state exists for btnName.
                ctrl.BindSetButtonItemEvents();
                ctrl.SetBatchLoadingState(false);
                return;
            }

            // ========== 第一步：加载核心绑定项 ==========
            ctrl.TimerMinutes = state.TimerMinutes;
            ctrl.MyTimerSeconds = state.MyTimerSeconds;

            for (int i = 0; i < ctrl.SetButtonItems.Count; i++)
            {
                ctrl.SetButtonItems[i].IsChecked = (state.SetButtonStates[i] == 1);
            }

            for (int i = 0; i < ctrl.PortItems.Count; i++)
                ctrl.PortItems[i].IsChecked = (state.PortStates[i] == 1);
            for (int i = 0; i < ctrl.FullLightsItems.Count; i++)
                ctrl.FullLightsItems[i].IsChecked = (state.FullStates[i] == 1);
            for (int i = 0; i < ctrl.MiniLightsItems.Count; i++)
                ctrl.MiniLightsItems[i].IsChecked = (state.MiniStates[i] == 1);
            for (int i = 0; i < ctrl.VisorLightsItems.Count; i++)
                ctrl.VisorLightsItems[i].IsChecked = (state.VisorStates[i] == 1);
            for (int i = 0; i < ctrl.TrafficLightsItems.Count; i++)
                ctrl.TrafficLightsItems[i].IsChecked = (state.TrafficStates[i] == 1);

            // ========== 第二步：同步选中队列 ==========
            ctrl.ClearSelectedQueue();
            // The queue is rebuilt from Set Button items with PortId 0 to 4 that are checked, in
            // list order. Example: Set Buttons 1, 3 and 7 checked puts 1 and 3 in the queue; 7 is
            // left out.
            var checkedItems = ctrl.SetButtonItems
                .Where(item => item.PortId >= 0 && item.PortId <= 4 && item.IsChecked == true)
                .ToList();
            foreach (var item in checkedItems)
            {
                ctrl.AddToSelectedQueue(item.PortId);
            }

            // 4. 重新绑定SetButtonItem的事件
            ctrl.BindSetButtonItemEvents();

            // 5. 关闭批量加载标记：恢复事件逻辑
            ctrl.SetBatchLoadingState(false);

            // 加载按钮类型
            ctrl.SelectedButtonType = state.SelectedButtonType;
           
        }

        /// <summary>
        /// Unchecks every list, including TonesItems, which SaveM1_M3ControlStateToBtn does not
        /// store, and zeroes the type and timers. The cache is not changed.
        /// </summary>
        private void ClearM1_M3ControlState(BtnM1_M3_Control ctrl)
        {
            // ========== 第一步：清空核心绑定项 ==========
            foreach(var item in ctrl.SetButtonItems) item.IsChecked = false;
            foreach(var item in ctrl.PortItems) item.IsChecked = false;
            foreach(var item in ctrl.FullLightsItems) item.IsChecked = false;
            foreach(var item in ctrl.MiniLightsItems) item.IsChecked = false;
            foreach(var item in ctrl.VisorLightsItems) item.IsChecked = false;
            foreach(var item in ctrl.TrafficLightsItems) item.IsChecked = false;
            // Tones are cleared only on screen; the M1–M3 state object in this window has no tones
            // array written to it.
            foreach(var item in ctrl.TonesItems) item.IsChecked = false;
            ctrl.SelectedButtonType = 0;
            ctrl.MyTimerSeconds = 0;
            ctrl.TimerMinutes = 0;

        }




        ////更新可播报选项
        // 全局静态方法：更新Btn1-5的雷达解除状态
        public static void UpdateGlobalRadioRebroadcastStatus()
        {
            // Static, so the Btn1–5 editor can call it without holding the window; it reaches the
            // shown editor through Instance. Returns before anything is set when the data list
            // does not exist yet.
            if (Btn1_5DataList == null) return;

            // 先更新缓存的雷达解除状态
            bool oldRadioStatus = IsAnyRadioRebroadcastSelected;
            // The flag is recomputed from all five buttons on each call. Example: Btn2 with tone
            // index 9 and Btn4 with audio output 2 sets the flag, and Btn4's audio output becomes
            // 0 below.
            IsAnyRadioRebroadcastSelected = Btn1_5DataList.Any(data => data.SelectedSirenTone == 9);

            // 有按钮选中雷达解除时，处理AudioOutput
            if (IsAnyRadioRebroadcastSelected)
            {
                foreach (var data in Btn1_5DataList)
                {
                    // 任意一个选雷达解除 → 该按钮的AudioOutput强制设为0（无声）
                    if (data.SelectedAudioOutput != 0)
                    {
                        data.SelectedAudioOutput = 0;
                    }
                }
            }

            // 关键：强制刷新当前Btn1-5控件的UI
            Instance?.RefreshAllBtn15Controls();
        }

        // 刷新当前Btn1-5控件的音频输出约束
        private void RefreshAllBtn15Controls()
        {
            // Only a shown Btn1–5 editor is refreshed; the constraint reaches other editors the
            // next time they read the data.
            if (MainContentControl.Content is Btn1_5_Control btn15Ctrl)
            {
                btn15Ctrl.UpdateAudioOutputConstraint();
            }
        }

        // 辅助方法：判断Btn1-5的指定按钮数据
        private bool IsBtn1_5DataInitial(Btn1_5Data data)
        {
            // 注意：这里的初始状态是 0/0/0
            return data.SelectedAudioOutput == 0 &&
                   data.SelectedButtonType == 0 &&
                   data.SelectedSirenTone == 0;
        }



        //判断Btn6-15是否保存了数据
        private bool IsBtn6_15StateInitial(Btn6_15SingleState state)
        {
            // A button counts as holding data when any option is checked or its type or a timer is
            // non-zero. SelectedOption (the ComboBox number) is not part of this test, so a button
            // with only that value stays gray.
            if (state == null) return true;

            // 第一步：原有判断（端口/灯相关）
            bool isPortLightStateInitial =
                state.PortStates.All(x => x == 0) &&
                state.FullStates.All(x => x == 0) &&
                state.MiniStates.All(x => x == 0) &&
                state.VisorStates.All(x => x == 0) &&
                state.TrafficStates.All(x => x == 0);

            // The type and both timers must all be zero for the state to count as initial.
            bool isTimerStateInitial =
                state.SelectedButtonType == 0 &&
                state.TimerMinutes == 0 && state.TimerSeconds == 0;

            // 第三步：合并两个判断结果
            return isPortLightStateInitial && isTimerStateInitial;
        }

        // 判断M1-M3的缓存状态是否为初始值（内部辅助）
        private bool IsBtnM1_M3StateInitial(BtnM1_M3SingleState state)
        {
            // Same test as for 6–15, plus the Set Button array and MyTimerSeconds in place of
            // TimerSeconds.
            if (state == null) return true; // 没缓存直接判断为初始值
                                            // 第一步：原有判断（端口/灯相关）
            bool isPortLightStateInitial =
                state.SetButtonStates.All(x => x == 0) &&
                state.PortStates.All(x => x == 0) &&
                state.FullStates.All(x => x == 0) &&
                state.MiniStates.All(x => x == 0) &&
                state.VisorStates.All(x => x == 0) &&
                state.TrafficStates.All(x => x == 0);

            // 第二步：判断（选中下拉框 + 秒数框）
            bool isTimerStateInitial =
                state.SelectedButtonType == 0 &&
                state.TimerMinutes == 0 && state.MyTimerSeconds == 0;

            // 第三步：合并两个判断结果
            return isPortLightStateInitial && isTimerStateInitial;
        }

        /// <summary>
        /// Sends the whole configuration: rate limit, save the shown editor, snapshot every cache,
        /// build the byte frame in ButtonHEXUtils and write it to the port. A good send runs a 3 s
        /// progress animation that ends in a success dialog, and a failed send shows a message box
        /// instead.
        /// </summary>
        private void sendData(object sender, MouseButtonEventArgs e)
        {
            //   1冷却时间判断
            if (DateTime.Now - _lastSendDataTime < _sendDataCooldown)
            {
                // 冷却中，直接返回，不发送数据
                return;
            }

            // Stamped before the send, so a failed send also starts the 3 s cooldown.
            _lastSendDataTime = DateTime.Now; // 更新上次执行时间

           

           
            // 第一步：强制同步当前控件的最新数据到全局（必做！）
            SyncCurrentDisplayControlData();
            // 第二步：获取所有控件的最新缓存数据
            AllControlsLatestData latestData = GetAllControlsLatestValues();

            //打印
            byte[] sendData = ButtonHEXUtils.createSendData(latestData);
            // Logs each byte with its index in two-digit hex, for example "第0位:6B".
            for (int i = 0; i < sendData.Length; i++)
            {
                Debug.WriteLine($"第{i}位:{sendData[i]:X2}");
            }
            // A good send is logged only; the connection indicator is not changed here.
            if (SerialPortHelper.Instance.SendBytes(sendData, out string sendResult))
            {
                string hr = $"HEART_BEAT:{DateTime.Now:HH:mm:ss}";

                UpdateSerialStatus($"烧入数据发送成功：" + $"{hr} | 数据：" +
                    BitConverter.ToString(sendData).Replace("-", " "));
            }
            else
            {
                // Returning here keeps the progress bar hidden and the status text shown.
                MessageBox.Show("Complete Fail！");
                // A failed send shows only the failure: the progress bar starts after a good send.
                return;
            }

            // The progress bar takes the status text's place until the animation finishes.
            progBar.Visibility = Visibility.Visible;
            deviceStatusText.Visibility = Visibility.Hidden;

            // 1. 创建3秒的进度条动画（从0到100）
            DoubleAnimation progressAnimation = new DoubleAnimation
            {
                From = 0,
                To = 100,
                Duration = TimeSpan.FromSeconds(3) // 核心：3秒动画时长
            };

            // 2. 动画完成后的回调（隐藏进度条）
            progressAnimation.Completed += (s, args) =>
            {
                // Restores the status text before the dialog opens.
                progBar.Visibility = Visibility.Hidden;
                deviceStatusText.Visibility = Visibility.Visible;
                var logoImage = new BitmapImage(new Uri("pack://application:,,,/Assest/successLogo.png"));
                var dialog = new SuccessDialog("", "Programming Complete!", logoImage)
                {
                    Owner = this
                };
                // ShowDialog is modal, so the Completed handler stays here until the dialog
                // closes.
                dialog.ShowDialog();
            };

            // 3. 启动进度条动画
            progBar.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, progressAnimation);
        }
        /// <summary>
        /// Writes a second association variant under HKCU\Software\Classes with its own ProgID
        /// string: it deletes the old extension and ProgID trees, then recreates the extension key,
        /// the description, the icon and the open command. Errors only reach debug output.
        /// </summary>
        private void RegisterCustomIXLATOIcon()
        {
            try
            {
                // 自定义文件类型（彻底脱离后缀绑定）
                string progId = "JalbeNexFile";
                string iconPath = AppDomain.CurrentDomain.BaseDirectory + @"Assest\IXLATOFileIcon.ico";
                System.Diagnostics.Debug.WriteLine($"自定义文件类型：{progId}");
                System.Diagnostics.Debug.WriteLine($"图标路径：{iconPath}");

                // 打开注册表
                RegistryKey classesKey = Registry.CurrentUser.CreateSubKey("Software\\Classes");


                // 强制删除旧的绑定（彻底清除缓存）
                classesKey.DeleteSubKeyTree(FILE_EXT, false);
                // The false argument makes a missing key no error, so the first run and later runs
                // behave the same.
                classesKey.DeleteSubKeyTree(progId, false);

                // 绑定.stl为自定义文件类型
                RegistryKey ixlatoFileKey = classesKey.CreateSubKey(FILE_EXT);
                ixlatoFileKey.SetValue("", progId);
                ixlatoFileKey.SetValue("ContentType", "application/octet-stream");
                ixlatoFileKey.SetValue("PerceivedType", "Document");
                ixlatoFileKey.Close();

                // 自定义文件类型+图标
                RegistryKey progIdKey = classesKey.CreateSubKey(progId);
                progIdKey.SetValue("", "IXLATO IntelliSiren 自定义配置文件");

                RegistryKey iconKey = progIdKey.CreateSubKey("DefaultIcon");
                // The icon value is the quoted file path with no resource index.
                iconKey.SetValue("", $"\"{iconPath}\"");
                iconKey.Close();

                // 绑定打开程序
                string appExePath = Environment.ProcessPath;
                RegistryKey cmdKey = progIdKey.CreateSubKey("shell\\open\\command");
                // Explorer replaces %1 with the chosen file's path; the quotes keep paths with
                // spaces as one argument.
                cmdKey.SetValue("", $"\"{appExePath}\" \"%1\"");
                cmdKey.Close();

                progIdKey.Close();
                classesKey.Close();

                System.Diagnostics.Debug.WriteLine("✅ 【自定义STL文件】图标注册成功！刷新后立即生效");
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debug.WriteLine($"❌ 注册失败：{ex.Message}");
            }
        }
            /// <summary>
            /// Saves every cache to a file the user picks. When the input page is shown, its
            /// selected entry is saved first and a "Park Kill" selection is raised by hand, so the
            /// control's own selection handler runs even if that item was already selected. The
            /// shown editor is then synced, the dialog runs, and the project object is built from
            /// the live caches.
            /// </summary>
            private async void SaveAsMenuItem_Click(object sender, RoutedEventArgs e)
            {
                
                // The input page keeps its latest edits inside the control, so they are pushed
                // into _input1_8GlobalState before the file is built.
                if (MainContentControl.Content is Input1_8_Control inputCtrl)
                {
                if (!string.IsNullOrEmpty(inputCtrl._currentSelectedInput) && inputCtrl._inputStateDict.ContainsKey(inputCtrl._currentSelectedInput))
                {
                    inputCtrl.SaveInputState(inputCtrl._currentSelectedInput);
                    Debug.WriteLine($"【保存STL前主动同步】已保存Input1-8当前选中项「{inputCtrl._currentSelectedInput}」的最新状态");
                }
                string old = inputCtrl._currentSelectedInput;
                // Setting SelectedItem to the value it already has raises no event, so RaiseEvent
                // below delivers a SelectionChanged with "Park Kill" as the added item either way.
                inputCtrl.InputListView.SelectedItem = "Park Kill";
                inputCtrl.InputListView.RaiseEvent(
                    new SelectionChangedEventArgs(
                        Selector.SelectionChangedEvent,
                        new List<object> { },          // 删除并清除旧值
                        new List<object> { "Park Kill" }   // 添加新值（强制触发）
                    )
                );

                // 再额外保存一次最新的输入1-8状态到全局（强制落地）
                _input1_8GlobalState.InputStateDict = new Dictionary<string, Input1_8SingleState>(inputCtrl._inputStateDict);
                _input1_8GlobalState.CurrentSelectedInput = inputCtrl._currentSelectedInput;
            }
            SyncCurrentDisplayControlData();
                // The await returns control to the dispatcher for 30 ms, so work queued by the
                // steps above runs before the save dialog opens.
                await Task.Delay(30);
                // 1. 弹出保存文件对话框
                var saveDialog = new Microsoft.Win32.SaveFileDialog
                {
                    Filter = "IXLATO IntelliSiren File(*.ixlato)|*.ixlato|All Files (*.*)|*.*",
                    DefaultExt = FILE_EXT,      // 关键：确保保存时匹配这个后缀
                    Title = "Save The File",
                    OverwritePrompt = false,
                };

                // Cancelling the dialog ends the method with nothing written. OverwritePrompt is
                // off, so picking an existing file asks no confirmation.
                if (saveDialog.ShowDialog() == true)
                { // ========== 组装项目数据 ==========
                    IXLATOProjectData projectData = new IXLATOProjectData();

                    // 保存Btn1-5数据
                    projectData.Btn1_5DataList = Btn1_5DataList.ToList();

                    // 逐项复制Btn6-15与M1-M3的状态
                    foreach (var kvp in _btn6_15AllStates) projectData.Btn6_15States[kvp.Key] = kvp.Value;
                    // Keys are copied into the project's own dictionaries, but the state objects
                    // are the live ones. The input state below is assigned by reference.
                    foreach (var kvp in _btnM1_M3AllStates) projectData.BtnM1_M3States[kvp.Key] = kvp.Value;

                    // 将输入1-8的全局状态保存进去
                    projectData.Input1_8State = _input1_8GlobalState;

                    // 保存文件
                    if (IXLATOFileHelper.SaveIXLATOFile(saveDialog.FileName, projectData))
                    {
                        var logoImage = new BitmapImage(new Uri("pack://application:,,,/Assest/successLogo.png"));
                        var dialog = new SuccessDialog("", "Save Successful", logoImage)
                        {
                            Owner = this
                        };
                        dialog.ShowDialog();
                    }
                }
            }
            // 注册.stl文件类型和图标（程序启动时自动执行）
            private void RegisterIXLATOFileAssociation()
            {
                // Registers the extension for the current user only (HKCU). If the icon file is
                // missing it returns before any change. Otherwise it clears the user's choice key,
                // the extension key and the ProgID key, rebuilds them, and then tells the shell
                // that associations changed. Each delete has its own try, so one failure does not
                // stop the rest.
                try
                {
                    // 获取执行文件路径（兼容调试/发布模式，避免获取到宿主进程）
                    string appPath = Environment.ProcessPath;

                    // 过滤VS调试器的vshost.exe，强制指向主程序
                    if (appPath.Contains(".vshost.exe", StringComparison.OrdinalIgnoreCase))
                    {
                        // A program path containing ".vshost.exe" is rewritten to the plain ".exe"
                        // name, so the open command names the real program.
                        appPath = appPath.Replace(".vshost.exe", ".exe");
                    }
                    // 获取图标路径
                    string iconPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, @"Assest\IXLATOFileIcon.ico");
                    // Without the icon no registration happens at all, and any keys from an
                    // earlier run are left as they were.
                    if (!File.Exists(iconPath))
                    {
                        // 跳过函数，让后面执行其他函数
                        return;
                    }

                    // 核心：彻底删除 .ixlato 的专属HKCU关联（Win11最高优先级，不删这个，文件会跳转文本编辑器）
                    string hkcuUserChoicePath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.ixlato\UserChoice";
                    try
                    {
                        // Every call passes throwOnMissingSubKey: false, so only real failures
                        // such as access errors reach the empty catch blocks.
                        Registry.CurrentUser.DeleteSubKeyTree(hkcuUserChoicePath, throwOnMissingSubKey: false);
                    }
                    catch { }

                    // 清理系统默认的.stl关联
                    try
                    {
                        // Removing the old keys first means values from earlier runs, such as a
                        // ContentType, do not survive next to the new ones.
                        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.ixlato", throwOnMissingSubKey: false);
                    }
                    catch { }
                    // 清理旧的ProgID
                    try
                    {
                        Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\JalbeNex.File", throwOnMissingSubKey: false);
                    }
                    catch { }

                    // 1. 创建.stl文件关联
                    using (var regClasses = Registry.CurrentUser.CreateSubKey(@"Software\Classes", writable: true))
                    {
                        // 1.1 关联文件后缀 .ixlato → 自定义ProgID
                        using (var ixlatoKey = regClasses.CreateSubKey(FILE_EXT, writable: true))
                        {
                            // The extension's default value names the ProgID; the shell reads the
                            // icon and the commands from that ProgID key.
                            ixlatoKey.SetValue("", PRIVATE_PROGID); // 文件类型标识
                            ixlatoKey.SetValue("PerceivedType", "Document"); // 文件类型分类（文档）
                        }

                        // 1.2 创建自定义STL ProgID（核心：绑定图标）
                        using (var progidKey = regClasses.CreateSubKey( PRIVATE_PROGID, writable: true))
                        {
                            // The ProgID's default value is the type description shown for files
                            // of this kind.
                            progidKey.SetValue("", "IXLATO"); // 文件类型描述

                            // 绑定自定义图标（文件图标显示的核心！）
                            using (var iconKey = progidKey.CreateSubKey("DefaultIcon", writable: true))
                            {
                                iconKey.SetValue("", $"\"{iconPath}\",0"); // 0=图标索引（仅1个图标用0）
                            }

                            // 绑定双击打开程序（让.stl文件双击能用本软件打开）
                            using (var shellKey = progidKey.CreateSubKey(@"shell\open\command", writable: true))
                            {
                                shellKey.SetValue("", $"\"{appPath}\" \"%1\""); // %1 = 被双击的文件路径
                            }
                            // Setting the shell key's default value to "open" makes open the verb
                            // used on double-click.
                            using (var shellKey = progidKey.CreateSubKey(@"shell", writable: true))
                            {
                                // 默认动作：打开
                                shellKey.SetValue("", "open");
                            }
                        }
                    }
                    // 刷新系统图标缓存（让图标立即生效）
                    SHChangeNotify(SHCNE_ASSOCCHANGED, SHCNF_IDLIST, IntPtr.Zero, IntPtr.Zero);
                }
                catch (Exception)
                {
                    // 注册失败不影响程序使用
                }
            }

            // 系统函数：刷新文件图标
            [System.Runtime.InteropServices.DllImport("shell32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
            private static extern void SHChangeNotify(int wEventId, int uFlags, IntPtr lpItem1, IntPtr lpItem2);
        
        // 系统常量：图标刷新标识
        private const int SHCNE_ASSOCCHANGED = 0x08000000;
        /// <summary>
        /// SHCNE_ASSOCCHANGED is sent with SHCNF_IDLIST and both item pointers zero, the Win32 form
        /// for saying that file associations changed; the shell then refreshes icons and handlers.
        /// </summary>
        private const int SHCNF_IDLIST = 0x0000;

        /// <summary>
        /// 加载.ixlato
        /// </summary>
        private void OpenMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // A cancelled dialog loads nothing; the project load method does all the work and
            // shows its own success dialog.
            var openDialog = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "IXLATO IntelliSiren File (*.ixlato)|*.ixlato|All Files (*.*)|*.*",
                Title = "Open the File"
            };

            if (openDialog.ShowDialog() == true)
                LoadIXLATOProject(openDialog.FileName);
        }

        /// <summary>
        /// 加载.ixlato到所有页面
        /// </summary>
        private void LoadIXLATOProject(string filePath)
        {
            // Replaces every cache with the file's data, rebuilds the occupancy cache from the
            // loaded arrays, refreshes the shown editor, repaints the buttons for the current tab,
            // refreshes the 6–15 labels and shows a success dialog. A null result from the file
            // helper returns before anything changes, with no message.
            var projectData = IXLATOFileHelper.LoadIXLATOFile(filePath);
            if (projectData == null) return;

            // Clear and Add keep the same ObservableCollection instance that the static
            // Btn1_5DataList property exposes.
            Btn1_5DataList.Clear();
            foreach (var item in projectData.Btn1_5DataList) Btn1_5DataList.Add(item);
            // The dictionaries end up holding exactly the file's keys. A button missing from the
            // file has no state afterwards, so lookups for it fail and it counts as empty.
            _btn6_15AllStates.Clear();
            foreach (var item in projectData.Btn6_15States)
                _btn6_15AllStates[item.Key] = item.Value;
            _btnM1_M3AllStates.Clear();
            foreach (var item in projectData.BtnM1_M3States)
                _btnM1_M3AllStates[item.Key] = item.Value;
            // Replaced by reference; the input editor reads it the next time it is built or
            // refreshed.
            _input1_8GlobalState = projectData.Input1_8State;
            // Cleared so keys from the previous project do not survive; the rebuild then adds only
            // the loaded buttons' options.
            _allBtn615OccupiedOptions.Clear();
            RebuildBtn615OccupiedOptionsCache();
            // Runs while the old selection is still set, so the shown editor reloads that button
            // from the new data before UpdateButtonStatesByTag clears the selection.
            RefreshCurrentControlData();
            // Runs after the state dictionaries are replaced. Disabled groups then turn green
            // for buttons that now hold data, and the selection is cleared, which disables the page.
            UpdateButtonStatesByTag(_currentTitleTag);
            RefreshAllBtn615TextBlocks();
            RefreshM1M3DisabledOptions();

            var logoImage = new BitmapImage(new Uri("pack://application:,,,/Assest/successLogo.png"));
            var dialog = new SuccessDialog("", "Loaded Successfully", logoImage)
            {
                Owner = this
            };
            dialog.ShowDialog();
        }


        /// <summary>
        /// 重建Btn6-15的全局缓存（加载配置后调用）
        /// 遍历所有按钮的选项状态，重建_allBtn615OccupiedOptions
        /// </summary>
        private void RebuildBtn615OccupiedOptionsCache()
        {
            // 遍历所有Btn6-15按钮的缓存（_btn6_15AllStates）
            foreach (var btnPair in _btn6_15AllStates)
            {
                // For each button, every array position holding 1 becomes a key. Example: Btn9
                // with TrafficStates[3] == 1 puts Btn9 under "TrafficLights_3". Positions are used
                // here and PortId in SyncModuleToGlobalCache, so the keys agree as long as each
                // item's PortId equals its position.
                string btnName = btnPair.Key;    // 按钮名（如Btn7）
                var btnState = btnPair.Value;    // 按钮的选项状态

                // 遍历Port选项（index=串口位置，如Port_0=第1个串口位）
                for (int index = 0; index < btnState.PortStates.Length; index++)
                {
                    // Only the value 1 counts as checked; any other value is treated like 0.
                    if (btnState.PortStates[index] == 1)
                    {
                        string optionKey = $"Port_{index}";
                        AddBtnToOccupiedOptions(optionKey, btnName);
                    }
                }

                // 遍历FullLights选项（index=步号，如FullLights_1=第2步全灯）
                for (int index = 0; index < btnState.FullStates.Length; index++)
                {
                    if (btnState.FullStates[index] == 1)
                    {
                        string optionKey = $"FullLights_{index}";
                        AddBtnToOccupiedOptions(optionKey, btnName);
                    }
                }

                // 遍历MiniLights选项
                for (int index = 0; index < btnState.MiniStates.Length; index++)
                {
                    if (btnState.MiniStates[index] == 1)
                    {
                        string optionKey = $"MiniLights_{index}";
                        AddBtnToOccupiedOptions(optionKey, btnName);
                    }
                }

                // 遍历VisorLights选项
                for (int index = 0; index < btnState.VisorStates.Length; index++)
                {
                    if (btnState.VisorStates[index] == 1)
                    {
                        string optionKey = $"VisorLights_{index}";
                        AddBtnToOccupiedOptions(optionKey, btnName);
                    }
                }

                // 遍历TrafficLights选项
                for (int index = 0; index < btnState.TrafficStates.Length; index++)
                {
                    if (btnState.TrafficStates[index] == 1)
                    {
                        string optionKey = $"TrafficLights_{index}";
                        AddBtnToOccupiedOptions(optionKey, btnName);
                    }
                }
            }
        }

        /// <summary>
        /// 辅助方法：将按钮加入指定选项的占用集合
        /// </summary>
        private void AddBtnToOccupiedOptions(string optionKey, string btnName)
        {
            // 初始化选项的HashSet（避免空值引用）
            if (!_allBtn615OccupiedOptions.ContainsKey(optionKey))
            {
                // A set is created on the first use of a key. The HashSet ignores a button name
                // added twice, so a rebuild over existing entries does not repeat a button.
                _allBtn615OccupiedOptions[optionKey] = new HashSet<string>();
            }

            // 加入按钮（HashSet自动去重，不会出现重复按钮）
            _allBtn615OccupiedOptions[optionKey].Add(btnName);
            System.Diagnostics.Debug.WriteLine($"【加载配置】Btn6-15的{btnName}选中选项{optionKey}，当前选中该选项的按钮：{string.Join(",", _allBtn615OccupiedOptions[optionKey])}");
        }
        /// <summary>
        /// Refreshes only the editor type that is shown. The Btn1–5, 6–15 and M1–M3 editors are
        /// refreshed only when a button is picked. The input editor is always refreshed: it gets a
        /// copy of the saved dictionary, its list selection is cleared and its fields are reset, so
        /// no input shows as picked.
        /// </summary>
        private void RefreshCurrentControlData()
        {
            // 1. 刷新Btn1-5控件UI（空选中不操作）
            if (MainContentControl.Content is Btn1_5_Control btn15Ctrl)
            {
                if (!string.IsNullOrEmpty(CurrentSelectedBtn))
                {
                    var currentData = Btn1_5DataList.FirstOrDefault(d => d.BtnName == CurrentSelectedBtn);
                    btn15Ctrl.RefreshUI(currentData);
                }
            }
            // 2. 刷新Btn6-15控件UI
            else if (MainContentControl.Content is Btn6_15_Control btn615Ctrl && !string.IsNullOrEmpty(CurrentSelectedBtn))
            {
                LoadBtnStateToControl(CurrentSelectedBtn, btn615Ctrl);
            }
            // 3. 刷新M1-M3控件UI
            else if (MainContentControl.Content is BtnM1_M3_Control btnM1M3Ctrl && !string.IsNullOrEmpty(CurrentSelectedBtn))
            {
                LoadM1_M3BtnStateToControl(CurrentSelectedBtn, btnM1M3Ctrl);
            }
            // 4. 刷新Input1-8控件UI
            else if (MainContentControl.Content is Input1_8_Control input18Ctrl)
            {
                // 恢复输入1-8全局数据（加载新配置）
                input18Ctrl._inputStateDict = new Dictionary<string, Input1_8SingleState>(_input1_8GlobalState.InputStateDict);
                // The remembered selection is kept in the control even though the list's
                // SelectedItem is cleared just below.
                input18Ctrl._currentSelectedInput = _input1_8GlobalState.CurrentSelectedInput;

                // 清空列表选中状态
                input18Ctrl.InputListView.SelectedItem = null;
                // 重置所有控件值到默认
                input18Ctrl.SelectedButtonType = 0;
                input18Ctrl.SelectedAudioOutput = 0;
                input18Ctrl.TimerMinutes = 0;
                input18Ctrl.TimerSeconds = 0;
                // -1 is the selector convention for "no item selected".
                input18Ctrl.SelectedSirenIndex = -1;
     
            }
        }

        // 菜单项：清空所有按钮状态
        private void ClearAllButtonsDataMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // Resets everything after a Yes: Btn1–5 to the constructor's defaults, every 6–15 and
            // M1–M3 state to a new empty object, and the input page to eight empty entries. It
            // then refreshes the editor, repaints the buttons, clears the occupancy cache and
            // resets the byte builder. Any other answer returns with no change.
            var confirm = MessageBox.Show(
                "Are you sure you want to clear all data?",
                "Confirm Clear",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning
            );

            if (confirm != MessageBoxResult.Yes) return;

            // Clear and refill keep the same collection instance, as in the project load.
            Btn1_5DataList.Clear();
            var defaultBtn1_5Data = new List<Btn1_5Data>
                {
                    new Btn1_5Data { BtnId = 1, BtnName = "Btn1", SelectedAudioOutput = 0, SelectedButtonType = 0, SelectedSirenTone = 0 },
                    new Btn1_5Data { BtnId = 2, BtnName = "Btn2", SelectedAudioOutput = 0, SelectedButtonType = 0, SelectedSirenTone = 0 },
                    new Btn1_5Data { BtnId = 3, BtnName = "Btn3", SelectedAudioOutput = 0, SelectedButtonType = 0, SelectedSirenTone = 0 },
                    new Btn1_5Data { BtnId = 4, BtnName = "Btn4", SelectedAudioOutput = 0, SelectedButtonType = 0, SelectedSirenTone = 0 },
                    new Btn1_5Data { BtnId = 5, BtnName = "Btn5", SelectedAudioOutput = 0, SelectedButtonType = 0, SelectedSirenTone = 0 }
                };
            foreach (var data in defaultBtn1_5Data)
            {
                Btn1_5DataList.Add(data);
            }

            // 清空Btn6-15全局缓存（保留Key，重置数据）
            foreach (var key in _btn6_15AllStates.Keys.ToList())
            {
                // Keys are kept and only the values are replaced, so buttons missing after a
                // loaded project stay missing.
                _btn6_15AllStates[key] = new Btn6_15SingleState(); // 新建空实例，所有状态归0
            }

            // 清空BtnM1-M3全局缓存（操作实例字典，而非静态）
            foreach (var key in _btnM1_M3AllStates.Keys.ToList())
            {
                _btnM1_M3AllStates[key] = new BtnM1_M3SingleState(); // 新建空实例，所有状态归0
            }

            // 清空输入1-8全局缓存（重置为默认状态）
            _input1_8GlobalState = new Input1_8GlobalState();
            // 重新初始化8个Input项（空状态）
            var inputNames = new List<string> { "Input 1", "Input 2", "Input 3", "Input 4", "Ignition", "Park Kill", "Horn Ring", "Backlight" };
            // The same eight entry names are used in RefreshInput1_8ControlUI; both lists must
            // match for the rebuilt dictionaries to agree.
            foreach (var name in inputNames)
            {
                _input1_8GlobalState.InputStateDict[name] = new Input1_8SingleState();
            }
            // 重置当前选中项
            _input1_8GlobalState.CurrentSelectedInput = string.Empty;

            // 刷新当前显示的控件
            RefreshCurrentControlData();
            // 刷新所有按钮状态
            UpdateButtonStatesByTag(_currentTitleTag);
            // 更新界面
            RefreshAllBtn615TextBlocks();

            RefreshInput1_8ControlUI();

            // Cleared after the repaints, since every 6–15 state is now empty and no option is in
            // use.
            _allBtn615OccupiedOptions.Clear();

            RefreshM1M3DisabledOptions();
            // Also resets the byte builder's own state, so the next send starts from defaults.
            ButtonHEXUtils.ResetIXLATOHex();

            var logoImage = new BitmapImage(new Uri("pack://application:,,,/Assest/successLogo.png"));
            var dialog = new SuccessDialog("", "All buttons reset to default.", logoImage)
            {
                Owner = this
            };
            dialog.ShowDialog();
        }

        /// <summary>
        /// Clears the input editor only when it is shown. It empties the selected entry through the
        /// control's clear handler, builds eight empty entries, resets the fields, and then
        /// switches tabs to index 2 and back to index 3, which saves the empty dictionary and
        /// rebuilds the editor from it. When another editor is shown, only the saved global state
        /// is rebuilt.
        /// </summary>
        private void RefreshInput1_8ControlUI()
        {


            // 刷新当前显示的Input1-8控件UI
            if (MainContentControl.Content is Input1_8_Control input18Ctrl)
            {
                // ClearButton_Click is called with null arguments, so it runs only when an entry
                // is selected, the case it works on.
                if (!string.IsNullOrEmpty(input18Ctrl._currentSelectedInput))
                {
                    // 调用清空按钮的处理逻辑
                    input18Ctrl.ClearButton_Click(null, null);

                }
                // 重新初始化内部字典（彻底清空）
                input18Ctrl._inputStateDict = new Dictionary<string, Input1_8SingleState>();
                var inputNames = new List<string> { "Input 1", "Input 2", "Input 3", "Input 4", "Ignition", "Park Kill", "Horn Ring", "Backlight" };
                foreach (var name in inputNames)
                {
                    input18Ctrl._inputStateDict[name] = new Input1_8SingleState();
                }
                // 重置控件选中状态和值
                input18Ctrl._currentSelectedInput = string.Empty;
                input18Ctrl.InputListView.SelectedItem = null;
                input18Ctrl.SelectedButtonType = 0;
                input18Ctrl.SelectedAudioOutput = 0;
                input18Ctrl.TimerMinutes = 0;
                input18Ctrl.TimerSeconds = 0;
                input18Ctrl.SelectedSirenIndex = -1;

                // The first switch saves the control's fresh dictionary into _input1_8GlobalState;
                // the second builds a new input editor from it.
                TitleButton_Click(_allTitleTabs[2], null);
                TitleButton_Click(_allTitleTabs[3], null);


            }
            else
            {
              
                // 全局缓存初始化（防止全局缓存还是上一次的状态）
                _input1_8GlobalState = new Input1_8GlobalState();
                // The input page is not shown here, so the next visit to tab "4" restores from
                // these empty entries.
                var inputNames = new List<string> { "Input 1", "Input 2", "Input 3", "Input 4", "Ignition", "Park Kill", "Horn Ring", "Backlight" };
                foreach (var name in inputNames)
                {
                    _input1_8GlobalState.InputStateDict[name] = new Input1_8SingleState();
                }
            }
        }


        // 关于菜单项
        private void AboutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            // The window passes itself in, and ShowDialog keeps the About window modal.
            var aboutWindow = new AboutWindow(this); // 把主窗口实例传过去
            aboutWindow.ShowDialog();
        }

        // 隐藏所有Btn6-Btn15的ComboBox
        private void HideAllBtnComboBox()
        {
            // Looks up the ComboBoxes by the naming pattern Btn6_ComboBox to Btn15_ComboBox;
            // missing ones are skipped.
            for (int i = 6; i <= 15; i++)
            {
                if (FindName($"Btn{i}_ComboBox") is ComboBox cb)
                {
                    cb.Visibility = Visibility.Hidden;
                }
            }
        }
        // 点击空白区域，隐藏所有Btn6-Btn15的ComboBox
        private void MainGrid_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // 获取实际点击的元素
            var originalSource = e.OriginalSource as FrameworkElement;
            // A preview event tunnels down before the clicked element sees it. A click on any
            // Button or ComboBox, including parts whose TemplatedParent is one, keeps the
            // ComboBoxes open; any other click hides them all.
            if (originalSource == null) return;

            // 判断是否点击了Btn6-Btn15按钮或其内部元素
            bool isClickBtn615 = originalSource is Button ||
                                 originalSource.TemplatedParent is Button;

            // 判断是否点击了Btn6-Btn15的ComboBox或其内部元素
            bool isClickBtn615ComboBox = originalSource is ComboBox ||
                                         originalSource.TemplatedParent is ComboBox;

            // 既不是Btn6-15按钮，也不是ComboBox → 隐藏所有ComboBox
            if (!isClickBtn615 && !isClickBtn615ComboBox)
            {
                HideAllBtnComboBox();
            }
        }

        // 右键Btn6-15 → 显示/隐藏对应ComboBox
        private void Btn6_15_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the right-click as handled so it goes no further.
            e.Handled = true;
            var btn = sender as Button;
            if (btn == null) return;

            // Each button's ComboBox is named after it, for example Btn11 and Btn11_ComboBox.
            var combo = btn.FindName(btn.Name + "_ComboBox") as ComboBox;
            if (combo == null) return;

            // Toggles: opening this ComboBox first hides every other one, so at most one is
            // visible; a second right-click hides it again.
            if (combo.Visibility == Visibility.Hidden)
            {
                // 显示当前ComboBox，隐藏其他所有
                HideAllBtnComboBox();
                combo.Visibility = Visibility.Visible;
                combo.Focus();
            }
            else
            {
                // 之前已显示，隐藏当前ComboBox
                combo.Visibility = Visibility.Hidden;
            }
        }

        // 选择完成后同步缓存并隐藏ComboBox
        private void Btn6_15_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Stores the chosen number as the button's SelectedOption, updates its label and hides
            // the ComboBox. The ComboBox's Tag must hold the button name and each item must be a
            // ComboBoxItem with integer text. Example: choosing "3" for Btn11 stores 3 and shows
            // "3"; choosing "0" stores 0 and hides the label.
            var comboBox = sender as ComboBox;
            if (comboBox == null || comboBox.SelectedItem == null) return;

            // 1. 获取选中值和按钮名
            string selectedValue = (comboBox.SelectedItem as ComboBoxItem).Content.ToString();
            // int.Parse throws on text that is not a number.
            int selectedValueInt = int.Parse(selectedValue);
            string btnName = comboBox.Tag?.ToString();
            var btn = FindName(btnName) as Button;
            if (btn == null) return;

            // 2. 同步到该按钮的独立缓存
            if (_btn6_15AllStates.TryGetValue(btnName, out var state))
            {
                // Written straight into the cache; no editor save is needed for this value.
                state.SelectedOption = selectedValueInt; // 无需取模，0/1/2/3 全支持
            }

            // 3. 更新TextBlock显示（0时隐藏）
            var textBlock = btn.FindName($"{btnName}_ValueText") as TextBlock;
            if (textBlock != null)
            {
                if (selectedValue == "0")
                {
                    textBlock.Visibility = Visibility.Hidden;
                }
                else
                {
                    textBlock.Text = selectedValue;
                    textBlock.Visibility = Visibility.Visible;
                }
            }

            // 4. 选择完成后立即隐藏ComboBox
            comboBox.Visibility = Visibility.Hidden;
            // Handled stops the event from bubbling to parent elements.
            e.Handled = true; // 阻止事件冒泡
        }

        // ComboBox下拉关闭时兜底隐藏
        private void ComboBox_DropDownClosed(object sender, EventArgs e)
        {
            // Hides the ComboBox even when the drop-down closes without a new choice.
            var comboBox = sender as ComboBox;
            if (comboBox != null)
            {
                comboBox.Visibility = Visibility.Hidden;
            }
        }

        // 遍历所有Btn6-15按钮，刷新标题显示
        private void RefreshAllBtn615TextBlocks()
        {
            // Walks Btn6 to Btn15 by name. A button with no state, no element or no label is
            // skipped and its label keeps its current content.
            for (int i = 6; i <= 15; i++)
            {
                string btnName = $"Btn{i}";
                // 从缓存读取实际选中值
                if (_btn6_15AllStates.TryGetValue(btnName, out var state))
                {
                    int value = state.SelectedOption;
                    var btn = FindName(btnName) as Button;
                    if (btn == null) continue;

                    var textBlock = btn.FindName($"{btnName}_ValueText") as TextBlock;
                    if (textBlock == null) continue;

                    // 0时隐藏，有值时显示对应序号
                    if (value == 0)
                    {
                        textBlock.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        textBlock.Text = value.ToString();
                        textBlock.Visibility = Visibility.Visible;
                    }
                }

            }
        }

        // ===================== 核心方法：获取所有控件的当前缓存值 =====================
        /// <summary>
        /// 获取所有功能控件的最新数据（Btn1-5 + Btn6-15 + BtnM1-M3 + 输入1-8）
        /// </summary>
        public AllControlsLatestData GetAllControlsLatestValues()
        {
            // Syncs the shown editor first, so the snapshot includes edits not yet saved. Every
            // collection is copied one level deep: new collections and dictionaries hold the same
            // state objects, and the occupancy copy shares its HashSets.
            SyncCurrentDisplayControlData();
            // 组装用于发送的最新数据（此时缓存数据已经是同步后的）
            var latestData = new AllControlsLatestData
            {
                Btn1_5LatestData = new ObservableCollection<Btn1_5Data>(Btn1_5DataList),

                // 克隆Btn6_15的最新缓存（避免引用修改）
                Btn6_15LatestData = new Dictionary<string, Btn6_15SingleState>(_btn6_15AllStates),

                // 克隆BtnM1_M3的最新缓存
                BtnM1_M3LatestData = new Dictionary<string, BtnM1_M3SingleState>(_btnM1_M3AllStates),

                // 克隆输入1-8的最新缓存（核心！确保最新）
                Input1_8LatestData = new Input1_8GlobalState
                {
                    InputStateDict = new Dictionary<string, Input1_8SingleState>(_input1_8GlobalState.InputStateDict ?? new Dictionary<string, Input1_8SingleState>()),
                    CurrentSelectedInput = _input1_8GlobalState.CurrentSelectedInput ?? string.Empty
                },

                // 克隆Btn6-15选项占用缓存（用于M1-M3禁用）
                Btn615OccupiedOptions = new Dictionary<string, HashSet<string>>(_allBtn615OccupiedOptions)
            };


            return latestData;
        }

        // ===================== 强制同步当前显示的控件数据到全局缓存 =====================
        /// <summary>
        /// 核心方法：强制同步当前显示的控件数据（用户可能直接点击保存，未触发控件切换）
        /// </summary>
        private void SyncCurrentDisplayControlData()
        {
            // Writes the shown editor's unsaved contents into the caches without switching
            // anything; saving a file and sending data both depend on it. For the Btn1–5 editor
            // only a log line is written here.
            if (MainContentControl.Content == null)
            {
                return;
            }

            // 按类型同步当前显示的控件状态到全局缓存
            if (MainContentControl.Content is Btn1_5_Control)
            {
           
                System.Diagnostics.Debug.WriteLine("已同步Btn1-5控件最新数据");
            }
            else if (MainContentControl.Content is Btn6_15_Control btn615Ctrl)
            {
                // 保存当前Btn6-15控件的状态到当前选中的按钮
                if (!string.IsNullOrEmpty(CurrentSelectedBtn))
                {
                    // Saves the arrays and then resyncs this button's occupancy entries, so the
                    // cache matches what is on screen.
                    SaveCurrentControlStateToBtn(CurrentSelectedBtn, btn615Ctrl);
                    SyncBtn615StateToGlobalCache(CurrentSelectedBtn, btn615Ctrl);
                    System.Diagnostics.Debug.WriteLine($"已同步Btn6-15控件（{CurrentSelectedBtn}）最新数据");
                }
            }
            else if (MainContentControl.Content is BtnM1_M3_Control btnM1M3Ctrl)
            {
                // 保存当前M1-M3控件的状态到当前选中的按钮
                if (!string.IsNullOrEmpty(CurrentSelectedBtn))
                {
                    // Only the M1–M3 state is saved; the occupancy cache covers Btn6–15 only.
                    SaveM1_M3ControlStateToBtn(CurrentSelectedBtn, btnM1M3Ctrl);
                    System.Diagnostics.Debug.WriteLine($"已同步BtnM1-M3控件（{CurrentSelectedBtn}）最新数据");
                }
            }
            else if (MainContentControl.Content is Input1_8_Control input18Ctrl)
            {
                // 保存Input1-8当前选中项状态到内部字典
                if (!string.IsNullOrEmpty(input18Ctrl._currentSelectedInput) && input18Ctrl._inputStateDict.ContainsKey(input18Ctrl._currentSelectedInput))
                {
                    // The control's dictionary is updated for the selected entry, and a copy of it
                    // replaces the global one below.
                    input18Ctrl.SaveInputState(input18Ctrl._currentSelectedInput);
                }

                // 写入全局实例
                _input1_8GlobalState.InputStateDict = new Dictionary<string, Input1_8SingleState>(input18Ctrl._inputStateDict ?? new Dictionary<string, Input1_8SingleState>());
                _input1_8GlobalState.CurrentSelectedInput = input18Ctrl._currentSelectedInput ?? string.Empty;
                System.Diagnostics.Debug.WriteLine("已同步Input1-8控件最新数据");
            }
        }


        /// <summary>
        /// Tabs are compared by their Tag text. The matching tab gets a red 3-pixel border and the
        /// others a gray 1-pixel border.
        /// </summary>
        void SetSelectedTabStyle(string targetTag)
        {
            // 遍历所有目录按钮，高亮选中的，重置未选中的
            foreach (var tabBtn in _allTitleTabs)
            {
                string btnTag = tabBtn.Tag?.ToString();
                if (btnTag == targetTag)
                {
                    // 选中样式：红色加粗边框
                    tabBtn.BorderBrush = Brushes.Red;
                    tabBtn.BorderThickness = new Thickness(3);          // 加粗边框提示选中
                }
                else
                {
                    // 未选中样式：恢复默认
                    tabBtn.BorderBrush = Brushes.Gray;
                    tabBtn.BorderThickness = new Thickness(1);
                }
            }
        }
    }
}
