/*
 * Wraps one process-wide serial port behind a lazily created singleton. CurrentConfig holds the
 * settings, InitSerial closes any existing port and opens a new one from them, and the send
 * methods reopen a closed port through CheckSerialAvailable before writing. Data events from the
 * underlying port are passed on through SerialDataReceived. Most steps and failures are reported
 * as time-stamped text through SerialStatusChanged instead of being thrown. GetAvailablePorts
 * queries WMI for plug-and-play devices to build a list of COM names, and SetPortName switches the
 * name while keeping the previous open or closed state.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;

namespace JalbeNex.Helpers
{
    public class SerialPortHelper
    {
        #region 单例模式
        /// <summary>
        /// Lazy&lt;T&gt; uses thread-safe creation by default, so concurrent first reads of
        /// Instance still build only one helper; the private constructor stops other code from
        /// creating more.
        /// </summary>
        private static readonly Lazy<SerialPortHelper> _instance = new Lazy<SerialPortHelper>(() => new SerialPortHelper());
        public static SerialPortHelper Instance => _instance.Value;

        /// <summary>
        /// Null until InitSerial creates it and again after CloseSerial; callers test both null and
        /// IsOpen because a failed Open leaves a created but closed port here.
        /// </summary>
        private SerialPort _serialPort;
        /// <summary>
        /// Handlers receive the underlying port's DataReceived arguments unchanged; SerialPort
        /// raises that event on a secondary thread, so handlers that touch UI need to marshal back
        /// to it.
        /// </summary>
        public event SerialDataReceivedEventHandler SerialDataReceived;
        private SerialPort SerialPortInstance => _serialPort;
        /// <summary>
        /// Shared and mutable: SetPortName edits it in place and InitSerial(SerialPortConfig) swaps
        /// the reference, but neither change reaches an open port until the next InitSerial.
        /// </summary>
        public SerialPortConfig CurrentConfig { get; private set; } = new SerialPortConfig();
        /// <summary>
        /// Serializes SendBytes calls so one write and its drain wait finish before another starts.
        /// </summary>
        private readonly object _sendLock = new object();

        private SerialPortHelper() { }
        #endregion

        #region 事件
        public event Action<string> SerialStatusChanged;
        #endregion

        #region 公共方法
        /// <summary>
        /// Rebuilds the port from CurrentConfig. It closes the old port first so the same COM name
        /// is not held twice, then configures the new port with DTR and RTS asserted, attaches the
        /// forwarding handler and calls Open. Any exception, whether a setter rejects a config
        /// value or Open fails because the port is missing or busy, becomes a status message and a
        /// false return.
        /// </summary>
        public bool InitSerial()
        {
            try
            {
                CloseSerial();

                _serialPort = new SerialPort
                {
                    PortName = CurrentConfig.PortName,
                    BaudRate = CurrentConfig.BaudRate,
                    DataBits = CurrentConfig.DataBits,
                    Parity = CurrentConfig.Parity,
                    StopBits = CurrentConfig.StopBits,
                    ReadTimeout = CurrentConfig.ReadTimeout,
                    WriteTimeout = CurrentConfig.WriteTimeout,
                    Encoding = CurrentConfig.Encoding,
                    DtrEnable = true,
                    RtsEnable = true
                };

                // 绑定内部事件，转发给外部订阅者
                _serialPort.DataReceived += (sender, e) =>
                {
                    // 触发外部事件，把数据传出去
                    SerialDataReceived?.Invoke(sender, e);
                };

                _serialPort.Open();
                NotifyStatus($"串口初始化成功：{CurrentConfig.PortName}（{CurrentConfig.BaudRate}）");
                return true;
            }
            catch (Exception ex)
            {
                string errorMsg = $"串口初始化失败：{ex.Message}";
                NotifyStatus(errorMsg);
                return false;
            }
        }

        /// <summary>
        /// 串口连接状态
        /// </summary>
        public bool IsConnected => _serialPort != null && _serialPort.IsOpen;

        /// <summary>
        /// 初始化串口（支持自定义配置）
        /// </summary>
        /// <param name="customConfig">自定义串口配置</param>
        public bool InitSerial(SerialPortConfig customConfig)
        {
            if (customConfig == null)
                throw new ArgumentNullException(nameof(customConfig));

            // The caller's object is kept by reference, so later edits to it, by the caller or by
            // SetPortName, change CurrentConfig too.
            CurrentConfig = customConfig; // 加载自定义配置
            return InitSerial(); // 复用核心初始化逻辑
        }

        /// <summary>
        /// 发送字符串数据
        /// </summary>
        public bool SendString(byte[] data, out string errorMsg)
        {
            errorMsg = string.Empty;
            // The out call reassigns errorMsg, so the empty default only remains when the port is
            // usable.
            if (!CheckSerialAvailable(out errorMsg)) return false;

            try
            {
                _serialPort.Write(data, 0, data.Length);
                // BitConverter.ToString gives "01-AB" for {0x01, 0xAB}; replacing the dashes gives
                // "01 AB" for the log.
                NotifyStatus($"发送字符串成功：{BitConverter.ToString(data).Replace("-", " ")}");
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = $"字符串发送失败：{ex.Message}";
                NotifyStatus(errorMsg);
                return false;
            }
        }

        /// <summary>
        /// 发送字节数组数据
        /// </summary>
        public bool SendBytes(byte[] dataBytes, out string errorMsg)
        {
            errorMsg = string.Empty;
            // Null or empty arrays are rejected before any automatic reconnect is tried.
            if (dataBytes == null || dataBytes.Length == 0)
            {
                errorMsg = "发送字节数组不能为空";
                NotifyStatus(errorMsg);
                return false;
            }

            if (!CheckSerialAvailable(out errorMsg)) return false;

            try
            {
                lock (_sendLock) // 串口发送加锁
                {
                    // The bytes reach the driver's output buffer first; the loop below then polls
                    // BytesToWrite every 10 ms until it is zero. The calling thread and the lock
                    // stay held for the whole wait. If the port closes meanwhile, BytesToWrite
                    // throws and the catch returns false.
                    _serialPort.Write(dataBytes, 0, dataBytes.Length);
                    // 等待发送完成（关键：避免数据未发出就处理后续指令）
                    while (_serialPort.BytesToWrite > 0)
                    {
                        System.Threading.Thread.Sleep(10);
                    }
                }
                NotifyStatus($"发送字节数组成功：{BitConverter.ToString(dataBytes).Replace("-", " ")}");
                return true;
            }
            catch (Exception ex)
            {
                errorMsg = $"字节数组发送失败：{ex.Message}";
                NotifyStatus(errorMsg);
                return false;
            }
        }

        /// <summary>
        /// 关闭串口
        /// </summary>
        public void CloseSerial()
        {
            // The "closed" status is sent only when an open port was actually closed; the field is
            // cleared in every case, so IsConnected becomes false.
            if (_serialPort != null && _serialPort.IsOpen)
            {
                _serialPort.Close();
                _serialPort.Dispose();
                NotifyStatus("串口已关闭");
            }
            _serialPort = null;
        }
        #endregion

        #region 私有辅助方法
        /// <summary>
        /// A null or closed port triggers a full InitSerial from CurrentConfig, which posts its own
        /// status; true comes back only when that Open succeeded.
        /// </summary>
        private bool CheckSerialAvailable(out string errorMsg)
        {
            errorMsg = string.Empty;
            if (_serialPort == null || !_serialPort.IsOpen)
            {
                NotifyStatus("串口未打开，尝试自动初始化...");
                if (!InitSerial())
                {
                    errorMsg = "串口初始化失败，无法发送数据";
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 单独修改串口端口名
        /// </summary>
        /// <param name="portName">新端口名（如COM3）</param>
        public bool SetPortName(string portName)
        {
            if (string.IsNullOrWhiteSpace(portName))
            {
                string errorMsg = "端口名不能为空或仅含空格";
                NotifyStatus(errorMsg);
                return false;
            }

            bool isCurrentlyConnected = _serialPort != null && _serialPort.IsOpen;

            if (isCurrentlyConnected)
            {
                CloseSerial();
                // CurrentConfig.PortName still holds the old name here because it is replaced only
                // on the next step.
                NotifyStatus($"端口切换：关闭当前端口[{CurrentConfig.PortName}]");
            }

            CurrentConfig.PortName = portName;
            NotifyStatus($"端口名已设置为：{portName}");

            if (isCurrentlyConnected)
            {
                return InitSerial();
            }

            return true;
        }

        /// <summary>
        /// 获取当前电脑可用串口列表
        /// </summary>
        /// <returns></returns>
        public string[] GetAvailablePorts()
        {
            try
            {
                List<string> ch340Ports = new List<string>();
                using (var searcher = new ManagementObjectSearcher("SELECT Name, PnpDeviceID FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                {
                    foreach (ManagementBaseObject device in searcher.Get())
                    {
                        string deviceName = device["Name"]?.ToString() ?? string.Empty;
                        if (deviceName.IndexOf("CH340", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            string comPort = ExtractComPort(deviceName);
                            if (!string.IsNullOrEmpty(comPort))
                            {
                                ch340Ports.Add(comPort);
                            }
                        }
                    }
                }
                return ch340Ports.Distinct().ToArray();
            }
            catch (Exception ex)
            {
                NotifyStatus($"获取CH340串口失败：{ex.Message}");
                return Array.Empty<string>();
            }
        }

        /// <summary>
        /// 从设备名称中提取COM端口号
        /// </summary>
        /// <param name="deviceName">完整设备名称（如"USB-SERIAL CH340 (COM3)"）</param>
        /// <returns>COM端口号（如"COM3"），提取失败返回null</returns>
        private string ExtractComPort(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName)) return null;
            // The first match wins, so "USB Serial (COM12)" gives "COM12"; because matching
            // ignores case, a lower-case "com3" is returned as written, not upper-cased.
            Match match = Regex.Match(deviceName, @"COM\d+", RegexOptions.IgnoreCase);
            return match.Success ? match.Value : null;
        }

        private void NotifyStatus(string status)
        {
            // Each message is prefixed with local time, such as "[14:05:09] 串口已关闭"; with no
            // subscriber the message is dropped.
            SerialStatusChanged?.Invoke($"[{DateTime.Now:HH:mm:ss}] {status}");
        }
        #endregion

        #region 配置类
        /// <summary>
        /// The defaults describe 9600 baud, 8 data bits, no parity and one stop bit (8N1), with
        /// 1500 ms read and write timeouts and ASCII encoding.
        /// </summary>
        public class SerialPortConfig
        {
            public string PortName { get; set; } = "COM1";
            public int BaudRate { get; set; } = 9600;
            public int DataBits { get; set; } = 8;
            public Parity Parity { get; set; } = Parity.None;
            public StopBits StopBits { get; set; } = StopBits.One;
            public int ReadTimeout { get; set; } = 1500;
            public int WriteTimeout { get; set; } = 1500;
            public System.Text.Encoding Encoding { get; set; } = System.Text.Encoding.ASCII;
        }
        #endregion
    }
}
