/*
 * Builds a fixed 219-byte frame from the UI's button, manual-mode and input settings in one shared
 * static buffer. createSendData clears the buffer and restores its three header bytes. It then
 * writes buttons 1-5 at bytes 3-7, buttons 6-15 in 11-byte blocks from byte 8, M1-M3 in 18-byte
 * strides from byte 123, inputs 1-4 in 11-byte blocks from byte 172, and Horn Ring at byte 216.
 * Most block bytes come from per-offset calculator tables that fold on/off arrays into bit-flag
 * bytes through CalculateHexSum or GetHexSum, followed by three timer bytes from createTimerHEX.
 * Last, byte 217 gets the low 8 bits of the sum of bytes 0-216 and byte 218 gets 0xFE.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JalbeNex
{
    internal class ButtonHEXUtils        
    {
        //首部
        public static byte[] IXLATO_HEX = new byte[219]; // 全局STL_HEX数组，无需实例化即可操作
        public static byte IXLATO_NOT_CHECKED = 0;//未选择  
        /// <summary>
        /// Header for bytes 0..2. It is written by the static constructor and again after every
        /// ResetIXLATOHex, because the clear zeroes it.
        /// </summary>
        public static byte[] Headers_HEX = { 0x5C, 0xC5, 0xD5 }; // 十六进制指令数组

        //DS鸣工内容 双声道
        public static byte[] DS_D_HEX2 = { 0x00, 0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08, 0x09, 0x00 }; 

        //DS警报 双声道
        public static byte[] DS_C_HEX2 = { 0x80, 0x81, 0x82, 0x83, 0x84, 0x85, 0x86, 0x87, 0x88, 0x89, 0x00 }; 

        //SS鸣工 单声道
        public static byte[] SS_D_HEX2 = { 0x40, 0x41, 0x42, 0x43, 0x44, 0x45, 0x46, 0x47, 0x48, 0x49, 0x00 };

        //SS警报 单声道
        public static byte[] SS_C_HEX2 = { 0xC0, 0xC1, 0xC2, 0xC3, 0xC4, 0xC5, 0xC6, 0xC7, 0xC8, 0xC9, 0x00 };

        //枚举区域数据  
        public static byte[] ASSIGN_L_HEX = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40, 0x80 };//该枚举区按钮数值
        /// <summary>
        /// Each enum table holds single-bit values matched to state entries by position, so adding
        /// the values of the enabled entries sets one bit per entry.
        /// </summary>
        public static byte[] ASSIGN_R_HEX = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40 };//该枚举区按钮数值
        /// <summary>
        /// PORT_L_HEX covers port entries 0-6 and PORT_R_HEX entries 7-13 of a 14-entry array, for
        /// example entries 7 and 9 on give 0x01 + 0x04 = 0x05 in the right byte.
        /// </summary>
        public static byte[] PORT_L_HEX = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40 };//该枚举区按钮数值
        public static byte[] PORT_R_HEX = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40 };//该枚举区按钮数值
        public static byte[] LIGHT_L_HEX = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20, 0x40 };//该枚举区按钮数值
        /// <summary>
        /// Six entries, one per odd position 1, 3, ..., 11 of a 13-entry full-light array. The
        /// seven even positions use LIGHT_L_HEX.
        /// </summary>
        public static byte[] LIGHT_R_HEX = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20 };//该枚举区按钮数值
        public static byte[] MINI_HEX = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20 };//该枚举区按钮数值
        public static byte[] VISOR_HEX = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x20 };//该枚举区按钮数值
        /// <summary>
        /// GetHexSum reaches only indices 0-4, for the even traffic positions 0, 2, 4, 6 and 8.
        /// Index 5 (0x00) and index 6 (0x80) are added by the left traffic calculators according to
        /// SelectedButtonType.
        /// </summary>
        public static byte[] TRAFFIC_L_HEX = { 0x01, 0x02, 0x04, 0x08, 0x10, 0x00, 0x80 };//该枚举区按钮数值
        /// <summary>
        /// Four entries, one per odd traffic position 1, 3, 5 and 7.
        /// </summary>
        public static byte[] TRAFFIC_R_HEX = { 0x01, 0x02, 0x04, 0x08 };//该枚举区按钮数值
        public static byte[] TIME_HEX = { 0xE7, 0x2A, 0x13 };//该枚举区按钮数值

        // 按钮6-15数据块
        private const int Btn6StartIndex = 8;
        /// <summary>
        /// Stride between consecutive blocks of buttons 6-15. Offsets 0-7 come from the calculator
        /// table and offsets 8-10 from the timer.
        /// </summary>
        private const int BtnIndexCount = 11;
        private const int TimeInternalStartIndex = 8;

        // 按钮6-15通用字段计算器（Key：数据块内偏移）
        private static readonly Dictionary<int, Func<Btn6_15SingleState, byte>> _commonIxlatoCalculators = new Dictionary<int, Func<Btn6_15SingleState, byte>>
        {
            { 0, state => CalculateHexSum(state.PortStates, 0, 7, PORT_L_HEX) },
            { 1, state => CalculateHexSum(state.PortStates, 7, state.PortStates.Length, PORT_R_HEX, -7) },
            { 2, state =>
                {
                    // A null array becomes empty, so this byte is 0. The copy keeps the linked
                    // flag out of the caller's array and out of offset 3, which reads the
                    // original.
                    int[] fullStates = state.FullStates == null ? new int[0] : (int[])state.FullStates.Clone();
                    // 第3项开启时联动开启第1项
                    if (fullStates.Length >= 3 && fullStates[2] == 1)
                    {
                        fullStates[0] = 1;
                    }
                    // Even positions 0, 2, ..., 12 map in turn to LIGHT_L_HEX, for example only
                    // entry 2 on forces entry 0 on and gives 0x01 + 0x02 = 0x03.
                    return GetHexSum(0, fullStates.Length, fullStates, LIGHT_L_HEX, false).orangeHex1;
                }
            },
            { 3, state => GetHexSum(0, state.FullStates.Length, state.FullStates, LIGHT_R_HEX, true).orangeHex2 },
            { 4, state =>
                {
                    int[] miniStates = state.MiniStates == null ? new int[0] : (int[])state.MiniStates.Clone();
                    // 第2项开启时联动开启第1项
                    if (miniStates.Length >= 3 && miniStates[1] == 1)
                    {
                        miniStates[0] = 1;
                    }
                    // For example {0,1,0,0,0,0} links entry 0 on and gives 0x01 + 0x02 = 0x03.
                    // Arrays shorter than three entries skip the link.
                    return CalculateHexSum(miniStates, 0, miniStates.Length, MINI_HEX);
                }
            },
            { 5, state =>
                {
                    int[] visorStates = state.VisorStates == null ? new int[0] : (int[])state.VisorStates.Clone();
                    // 第2项开启时联动开启第1项
                    if (visorStates.Length >= 3 && visorStates[1] == 1)
                    {
                        visorStates[0] = 1;
                    }
                    // Same linking rule as the mini byte, summed over VISOR_HEX.
                    return CalculateHexSum(visorStates, 0, visorStates.Length, VISOR_HEX);
                }
            },
            { 6, state =>
                {
                    // Odd traffic positions 1, 3, 5 and 7 fill the low nibble through
                    // TRAFFIC_R_HEX.
                    byte trafficRight = GetHexSum(0, state.TrafficStates.Length, state.TrafficStates, TRAFFIC_R_HEX, true).orangeHex2;
                    // 选项对应高4位
                    int[] optionValues = { 0x00, 0x10, 0x20, 0x30, 0x40 };
                    // SelectedOption is clamped to 0-4 and adds 0x00-0x40 on top, for example
                    // entry 3 on with option 2 gives 0x02 + 0x20 = 0x22, and option 9 is treated
                    // as 4.
                    int optionIndex = Math.Clamp(state.SelectedOption, 0, optionValues.Length - 1);
                    return (byte)(trafficRight + optionValues[optionIndex]);
                }
            },
            { 7, state =>
                {
                    // Needs a non-null array of at least six entries, because entries 1, 3 and 5
                    // are read below without a length check.
                    int[] trafficStates = (int[])state.TrafficStates.Clone();
                    // Entry 0 on also turns on entries 1 and 8, so entry 8 adds 0x10 to the
                    // even-position sum.
                    if (trafficStates.Length > 0 && trafficStates[0] == 1)
                    {
                        if (trafficStates.Length > 1) trafficStates[1] = 1;
                        if (trafficStates.Length > 8) trafficStates[8] = 1;
                    }
                    // These rules run after the first one, so entry 2 alone turns on entry 0 but
                    // not entries 1 or 8. Only entry 2 on gives 0x01 + 0x02 = 0x03.
                    if (trafficStates.Length > 2 && trafficStates[2] == 1)
                    {
                        trafficStates[0] = 1;
                    }
                    // Entries 1, 3 and 5 are odd positions that add nothing to this byte
                    // themselves; they only force entry 0 on.
                    if (trafficStates[1] == 1 || trafficStates[3] == 1 || trafficStates[5] == 1)
                    {
                        trafficStates[0] = 1;
                    }
                    // Even positions 0, 2, 4, 6 and 8 map to TRAFFIC_L_HEX[0..4], for example only
                    // entry 0 on yields entries 0 and 8, so 0x01 + 0x10 = 0x11.
                    byte trafficLeft = GetHexSum(0, trafficStates.Length, trafficStates, TRAFFIC_L_HEX, false).orangeHex1;
                    // Button type 0 adds TRAFFIC_L_HEX[5] (0x00) and any other type adds
                    // TRAFFIC_L_HEX[6] (0x80), so the previous example becomes 0x91 for type 1.
                    return (byte)(trafficLeft + (state.SelectedButtonType == 0 ? TRAFFIC_L_HEX[5] : TRAFFIC_L_HEX[6]));
                }
            }
        };

        /// <summary>
        /// Only these ten names are processed. Any other key in the incoming dictionary is skipped.
        /// </summary>
        private static readonly Dictionary<string, int> _btnNameToSeq = new Dictionary<string, int>
        {
            ["Btn6"] = 6, ["Btn7"] = 7, ["Btn8"] = 8, ["Btn9"] = 9, ["Btn10"] = 10,
            ["Btn11"] = 11, ["Btn12"] = 12, ["Btn13"] = 13, ["Btn14"] = 14, ["Btn15"] = 15
        };

        // 手动按钮M1-M3数据块
        private const int BtnM1StartIndex = 123;
        /// <summary>
        /// Stride of the M1-M3 blocks. Only offsets 0-12 of each are written, ten calculator bytes
        /// and then the timer at 10-12, so M3 ends at byte 171, just before the first input block
        /// at 172.
        /// </summary>
        private const int BtnM1IndexCount = 18;
        private const int TimeM1InternalStartIndex = 10;

        /// <summary>
        /// The button 6-15 rules shifted by two, with two assign bytes first and no option nibble
        /// on the right traffic byte. Offset 0 sums set-button entries 0-7 with ASSIGN_L_HEX.
        /// Offset 1 scans from 0, but entries 0-7 map to negative indices and are skipped, so
        /// entries 8-14 meet ASSIGN_R_HEX. An array shorter than eight entries makes offset 0
        /// return 0.
        /// </summary>
        private static readonly Dictionary<int, Func<BtnM1_M3SingleState, byte>> _commonM1_M3IxlatoCalculators = new Dictionary<int, Func<BtnM1_M3SingleState, byte>>
        {
            { 0, state => CalculateHexSum(state.SetButtonStates, 0, 8, ASSIGN_L_HEX) },
            { 1, state => CalculateHexSum(state.SetButtonStates, 0, state.SetButtonStates.Length, ASSIGN_R_HEX, -8) },
            { 2, state => CalculateHexSum(state.PortStates, 0, 7, PORT_L_HEX) },
            { 3, state => CalculateHexSum(state.PortStates, 7, state.PortStates.Length, PORT_R_HEX, -7) },
            { 4, state =>
                {
                    int[] fullStates = state.FullStates == null ? new int[0] : (int[])state.FullStates.Clone();
                    // 第3项开启时联动开启第1项
                    if (fullStates.Length >= 3 && fullStates[2] == 1)
                    {
                        fullStates[0] = 1;
                    }
                    return GetHexSum(0, fullStates.Length, fullStates, LIGHT_L_HEX, false).orangeHex1;
                }
            },
            { 5, state => GetHexSum(0, state.FullStates.Length, state.FullStates, LIGHT_R_HEX, true).orangeHex2 },
            { 6, state =>
                {
                    int[] miniStates = state.MiniStates == null ? new int[0] : (int[])state.MiniStates.Clone();
                    // 第2项开启时联动开启第1项
                    if (miniStates.Length >= 3 && miniStates[1] == 1)
                    {
                        miniStates[0] = 1;
                    }
                    return CalculateHexSum(miniStates, 0, miniStates.Length, MINI_HEX);
                }
            },
            { 7, state =>
                {
                    int[] visorStates = state.VisorStates == null ? new int[0] : (int[])state.VisorStates.Clone();
                    // 第2项开启时联动开启第1项
                    if (visorStates.Length >= 3 && visorStates[1] == 1)
                    {
                        visorStates[0] = 1;
                    }
                    return CalculateHexSum(visorStates, 0, visorStates.Length, VISOR_HEX);
                }
            },
            { 8, state => GetHexSum(0, state.TrafficStates.Length, state.TrafficStates, TRAFFIC_R_HEX, false).orangeHex2 },
            { 9, state =>
                {
                    int[] trafficStates = (int[])state.TrafficStates.Clone();
                    if (trafficStates.Length > 0 && trafficStates[0] == 1)
                    {
                        if (trafficStates.Length > 1) trafficStates[1] = 1;
                        if (trafficStates.Length > 8) trafficStates[8] = 1;
                    }
                    if (trafficStates.Length > 2 && trafficStates[2] == 1)
                    {
                        trafficStates[0] = 1;
                    }
                    if (trafficStates[1] == 1 || trafficStates[3] == 1 || trafficStates[5] == 1)
                    {
                        trafficStates[0] = 1;
                    }
                    byte trafficLeft = GetHexSum(0, trafficStates.Length, trafficStates, TRAFFIC_L_HEX, true).orangeHex1;
                    return (byte)(trafficLeft + (state.SelectedButtonType == 0 ? TRAFFIC_L_HEX[5] : TRAFFIC_L_HEX[6]));
                }
            }
        };

        /// <summary>
        /// Seq 1-3 gives block starts 123, 141 and 159.
        /// </summary>
        private static readonly Dictionary<string, int> _btnMNameToSeq = new Dictionary<string, int>
        {
            ["BtnM1"] = 1, ["BtnM2"] = 2, ["BtnM3"] = 3
        };

        // 输入1-8数据块
        private const int BtnInput1StartIndex = 172;
        /// <summary>
        /// Inputs 1-4 start at 172, 183, 194 and 205. Horn Ring (seq 5) would start at 216, and its
        /// 11 bytes do not fit the 219-byte frame.
        /// </summary>
        private const int BtnInputIndexCount = 11;
        private const int TimeInputInternalStartIndex = 8;

        /// <summary>
        /// Same as the button 6-15 table, except the right traffic byte at offset 6 carries no
        /// option nibble.
        /// </summary>
        private static readonly Dictionary<int, Func<Input1_8SingleState, byte>> _commonInputIxlatoCalculators = new Dictionary<int, Func<Input1_8SingleState, byte>>
        {
            { 0, state => CalculateHexSum(state.PortStates, 0, 7, PORT_L_HEX) },
            { 1, state => CalculateHexSum(state.PortStates, 7, state.PortStates.Length, PORT_R_HEX, -7) },
            { 2, state =>
                {
                    int[] fullStates = state.FullLightStates == null ? new int[0] : (int[])state.FullLightStates.Clone();
                    // 第3项开启时联动开启第1项
                    if (fullStates.Length >= 3 && fullStates[2] == 1)
                    {
                        fullStates[0] = 1;
                    }
                    return GetHexSum(0, fullStates.Length, fullStates, LIGHT_L_HEX, false).orangeHex1;
                }
            },
            { 3, state => GetHexSum(0, state.FullLightStates.Length, state.FullLightStates, LIGHT_R_HEX, true).orangeHex2 },
            { 4, state =>
                {
                    int[] miniStates = state.MiniLightStates == null ? new int[0] : (int[])state.MiniLightStates.Clone();
                    // 第2项开启时联动开启第1项
                    if (miniStates.Length >= 3 && miniStates[1] == 1)
                    {
                        miniStates[0] = 1;
                    }
                    return CalculateHexSum(miniStates, 0, miniStates.Length, MINI_HEX);
                }
            },
            { 5, state =>
                {
                    int[] visorStates = state.VisorLightStates == null ? new int[0] : (int[])state.VisorLightStates.Clone();
                    // 第2项开启时联动开启第1项
                    if (visorStates.Length >= 3 && visorStates[1] == 1)
                    {
                        visorStates[0] = 1;
                    }
                    return CalculateHexSum(visorStates, 0, visorStates.Length, VISOR_HEX);
                }
            },
            { 6, state => GetHexSum(0, state.TrafficStates.Length, state.TrafficStates, TRAFFIC_R_HEX, false).orangeHex2 },
            { 7, state =>
                {
                    int[] trafficStates = (int[])state.TrafficStates.Clone();
                    if (trafficStates.Length > 0 && trafficStates[0] == 1)
                    {
                        if (trafficStates.Length > 1) trafficStates[1] = 1;
                        if (trafficStates.Length > 8) trafficStates[8] = 1;
                    }
                    if (trafficStates.Length > 2 && trafficStates[2] == 1)
                    {
                        trafficStates[0] = 1;
                    }
                    if (trafficStates[1] == 1 || trafficStates[3] == 1 || trafficStates[5] == 1)
                    {
                        trafficStates[0] = 1;
                    }
                    byte trafficLeft = GetHexSum(0, trafficStates.Length, trafficStates, TRAFFIC_L_HEX, true).orangeHex1;
                    return (byte)(trafficLeft + (state.SelectedButtonType == 0 ? TRAFFIC_L_HEX[5] : TRAFFIC_L_HEX[6]));
                }
            }
        };

        /// <summary>
        /// Keys match exactly, including case and the space. Any other name is skipped.
        /// </summary>
        private static readonly Dictionary<string, int> _btnInput1_8NameToSeq = new Dictionary<string, int>
        {
            ["Input 1"] = 1, ["Input 2"] = 2, ["Input 3"] = 3, ["Input 4"] = 4, ["Horn Ring"] = 5
        };

        /// <summary>
        /// Fills the header when the type is first used, so a frame read before any reset still
        /// starts with it.
        /// </summary>
        static ButtonHEXUtils()
        {
            // 设置首部数据
            IXLATO_HEX[0] = Headers_HEX[0];
            IXLATO_HEX[1] = Headers_HEX[1];
            IXLATO_HEX[2] = Headers_HEX[2];
        }

        /// <summary>
        /// 重置STL_HEX数组至初始状态（清空后重新设置前3个元素）
        /// </summary>
        public static void ResetIXLATOHex()
        {
            // 1. 清空整个STL_HEX数组（所有元素设为0）
            Array.Clear(IXLATO_HEX, 0, IXLATO_HEX.Length);

            // 2. 重新设置前3个元素（首部数据）
            if (IXLATO_HEX.Length >= 3)
            {
                IXLATO_HEX[0] = Headers_HEX[0];
                IXLATO_HEX[1] = Headers_HEX[1];
                IXLATO_HEX[2] = Headers_HEX[2];
            }
        }

        /// <summary>
        /// 设置按钮1-5的HEX数据（STL列表的发送数据）
        /// </summary>
        /// <param name="btn1_5DataList">按钮1-5的数据列表</param>
        public static void SetBtn1_5HEX(ObservableCollection<Btn1_5Data> btn1_5DataList)
        {            
            // Entries are written in list order, so when two entries share a BtnId the later one's
            // byte remains.
            foreach (var btnData in btn1_5DataList)
            {
                // SelectedSirenTone must be -1 or 0-10. Any other value indexes outside the
                // 11-entry table.
                int btnId = btnData.BtnId;
                // 过滤无效按钮ID（0或超过5）
                if (btnId < 1 || btnId > 5)
                {                    
                    continue;
                }

                // Button ids 1..5 land at bytes 3..7. SelectedSirenTone indexes an 11-entry table,
                // and index 10 gives 0x00 in every table. A cleared tone (-1) sends 0x00 as well.
                int ixlatoHexIndex = btnId + 2;
                // 调用通用方法获取对应数组
                byte[] selectedCommandArray = getOriginalCommandArray(btnData.SelectedButtonType, btnData.SelectedAudioOutput);

                // 直接根据选项下标取值
                IXLATO_HEX[ixlatoHexIndex] = btnData.SelectedSirenTone == -1 ? IXLATO_NOT_CHECKED : selectedCommandArray[btnData.SelectedSirenTone];
            }
        }

        /// <summary>
        /// 通用方法：获取指令组合对应的原始数组
        /// </summary>
        public static byte[] getOriginalCommandArray(int selectedButtonType, int selectedAudioOutput)
        {
            // Type and output, each 0 or 1, pick one of four tables, for example type 1 with
            // output 0 gives DS_C_HEX2, where tone 3 yields 0x83.
            var keyMap = new Dictionary<(int, int), byte[]>
                {
                    { (0, 0), DS_D_HEX2 },
                    { (1, 0), DS_C_HEX2 },
                    { (0, 1), SS_D_HEX2 },
                    { (1, 1), SS_C_HEX2 }
                };

            // Any other pair, such as type 2, falls back to SS_C_HEX2.
            return keyMap.TryGetValue((selectedButtonType, selectedAudioOutput), out var commandArray)
                ? commandArray
                : SS_C_HEX2;
        }

        /// <summary>
        /// Writes each named button's 11-byte block, for example Btn9 gets base 8 + 3 * 11 = 41,
        /// calculator bytes 41-48 and timer bytes 49-51.
        /// </summary>
        public static void SetBtn6_15HEX(Dictionary<string, Btn6_15SingleState> btn6_15Dict)
        {
            // A null or empty dictionary writes nothing, so under createSendData bytes 8-117 stay
            // 0x00.
            if (btn6_15Dict == null || btn6_15Dict.Count == 0)
                return;


            // 遍历所有按钮状态，生成数据帧
            foreach (var (btnName, state) in btn6_15Dict)
            {
                // 1. 解析按钮序号（Btn6→6，Btn7→7，...，Btn15→15）
                if (!_btnNameToSeq.TryGetValue(btnName, out int seq))
                    continue; // 跳过非法按钮名（如"BtnX"）

                // 2. 计算当前按钮的数据块起始位置
                int baseIndex = Btn6StartIndex + (seq - 6) * BtnIndexCount;
                // 3. 数据块边界检查（避免越界）
                if (baseIndex < 0 || baseIndex + BtnIndexCount > IXLATO_HEX.Length)
                {
                    // Btn15 ends at byte 117, so none of the ten known names reaches this skip.
                    continue; // 超出索引范围，跳过该按钮                    
                }

                //设置前8个元素
                foreach (var (i, calculator) in _commonIxlatoCalculators)
                {
                    // All eight calculator keys are below 8, so each is written. A key of 8 or
                    // more would be skipped instead of landing on the timer bytes.
                    if (i < TimeInternalStartIndex)
                    {
                        int targetIndex = baseIndex + i;
                        IXLATO_HEX[targetIndex] = calculator(state);
                    }

                }

                // 插入计时器数据（第8、9、10位）
                byte[] timeBytes = createTimerHEX(state.TimerSeconds.ToString(), state.TimerMinutes.ToString());
                // Bytes follow the createTimerHEX order: seconds low byte, minutes low byte, then
                // both high nibbles.
                for (int j = 0; j < 3; j++)
                {
                    int internalIndex = TimeInternalStartIndex + j;
                    int targetIndex = baseIndex + internalIndex;
                    // createTimerHEX returns three bytes, so all three timer offsets are filled.
                    if (j < timeBytes.Length && targetIndex < IXLATO_HEX.Length)
                    {
                        IXLATO_HEX[targetIndex] = timeBytes[j];
                    }
                }
            }            
        }

        /*
        orangeHex1/orangeHex2 ：
        接收端分别对应每位计算st、d值；
        每bit位数据：0 代表信号 st 关闭 d 为0。即当前叠加到数据域，1 代表信号 st 开启 d 为数据域1～9（具体见数据域解释），
        st表示状态、d表示数据域；
        */
        //对应二项数据
        public static (byte orangeHex1, byte orangeHex2) GetHexSum(int start, int end, int[] state, byte[] bytes
            , bool flag)
        {
            // 增强输入校验：同时检查state和bytes长度与查询范围匹配
            if (bytes == null || bytes.Length == 0 ||
                state == null || state.Length == 0 ||
                start < 0 || end > state.Length || start >= end)
            {
                // A null or empty array or an invalid range returns (0, 0) instead of throwing,
                // for example an empty array that replaced a null one.
                return (0, 0);
            }

            byte orangeHex1 = 0; // 橙1区域总和
            byte orangeHex2 = 0; // 橙2区域总和

            // 遍历每个比特，按照偶数位橙1、奇数位橙2的规则校验state值
            int index1 = 0;
            // index1 and index2 count the even and odd positions visited, not the enabled ones, so
            // bytes[k] belongs to the k-th even or odd position of the range.
            int index2 = 0;
            // For example start 0, state {1,1,0,1} and a table {0x01,0x02,...}: position 0 adds
            // 0x01 to the first sum, and positions 1 and 3 add 0x01 and 0x02 to the second, giving
            // (0x01, 0x03).
            for (int i = start; i < end; i++)
            {
                // 偶数位映射到橙1的字节数组bytes
                if (i % 2 == 0)
                {
                    // Positions beyond the table's length are ignored, not wrapped to its start.
                    if (index1 < bytes.Length)
                    {
                        if (state[i] == 1)
                        {
                            orangeHex1 += bytes[index1]; // 1代表该比特位启用，取对应字节值
                        }
                        index1++;
                    }
                }
                // 奇数位映射到橙2的字节数组
                else
                {
                    if (index2 < bytes.Length)
                    {
                        if (state[i] == 1)
                        {
                            orangeHex2 += bytes[index2]; // 1代表该比特位启用，取对应字节值
                        }
                        index2++;
                    }
                }
            }

            return (orangeHex1, orangeHex2);
        }

        /// <summary>
        /// 计算指定范围内按钮状态对应的十六进制总和
        /// </summary>
        /// <param name="result">按钮状态数组（1=启用，0=禁用）</param>
        /// <param name="start">计算起始索引</param>
        /// <param name="end">计算结束索引（不包含）</param>
        /// <param name="bytes">对应十六进制值字节数组</param>
        /// <param name="bytesIndexOffset">result索引到bytes索引的偏移量（bytesIndex = resultIndex + offset）</param>
        /// <returns>氛围内启用的按钮对应的十六进制总和</returns>
        private static byte CalculateHexSum(int[] result, int start, int end, byte[] bytes, int bytesIndexOffset = 0)
        {
            // Returns 0 for a null array or an invalid range, for example end 7 on an array
            // shorter than seven entries gives 0.
            byte hexSum = 0;
            // 输入合法性校验
            if (result == null || bytes == null || start < 0 || end > result.Length || start >= end)
                return hexSum;

            // 遍历范围内的按钮状态
            for (int i = start; i < end; i++)
            {
                if (result[i] == 1) // 按钮启用时累加对应值
                {
                    // The offset lets a second table cover a later slice, for example with offset
                    // -7, entry 9 reads PORT_R_HEX[2] = 0x04.
                    int bytesIndex = i + bytesIndexOffset;
                    // 避免数组越界
                    if (bytesIndex >= 0 && bytesIndex < bytes.Length)
                    {
                        hexSum += bytes[bytesIndex];
                    }
                }
            }
            return hexSum;
        }

        /// <summary>
        /// For example BtnM2 gets base 123 + 18 = 141, calculator bytes 141-150 and timer bytes
        /// 151-153.
        /// </summary>
        public static void SetBtnM1_M3HEX(Dictionary<string, BtnM1_M3SingleState> btnM1_M3Dict)
        {
            if (btnM1_M3Dict == null || btnM1_M3Dict.Count == 0)
                return;

            // 遍历所有按钮状态
            foreach (var (btnName, state) in btnM1_M3Dict)
            {
                // 1. 解析按钮序号
                if (!_btnMNameToSeq.TryGetValue(btnName, out int seq))
                    continue;

                // 2. 计算数据块起始位置
                int baseIndex = BtnM1StartIndex + (seq - 1) * BtnM1IndexCount;
                // 3. 边界检查
                if (baseIndex < 0 || baseIndex + BtnM1IndexCount > IXLATO_HEX.Length)
                {
                    continue;
                }

                // 插入通用字段（前10个：0~9）
                foreach (var (i, calculator) in _commonM1_M3IxlatoCalculators)
                {
                    // Unlike the button 6-15 loop there is no offset filter, so every key 0-9 is
                    // written.
                    int targetIndex = baseIndex + i;
                    IXLATO_HEX[targetIndex] = calculator(state);
                }
                // Seconds are read from MyTimerSeconds.
                byte[] timeBytes = createTimerHEX(state.MyTimerSeconds.ToString(), state.TimerMinutes.ToString());
                // 插入计时器（10~12）
                for (int j = 0; j < 3; j++)
                {
                    int internalIndex = TimeM1InternalStartIndex + j;
                    int targetIndex = baseIndex + internalIndex;
                    if (j < timeBytes.Length && targetIndex < IXLATO_HEX.Length)
                    {
                        IXLATO_HEX[targetIndex] = timeBytes[j];
                    }
                }
            }
        }

        /// <summary>
        /// 将批量输入配置转换为单片机可直接读取的控制指令
        /// </summary>
        /// <param name="inputGlobalState">全局状态</param>
        public static void SetBtnInput1_8HEX(Input1_8GlobalState inputGlobalState)
        {
            var inputConfigs = inputGlobalState.InputStateDict;
            if (inputConfigs == null || inputConfigs.Count == 0)
                return;

            foreach (var (inputName, state) in inputConfigs)
            {
                if (!_btnInput1_8NameToSeq.TryGetValue(inputName, out int seq))
                    continue;

                // 特殊处理Horn Ring
                if (inputName.Equals("Horn Ring") && state.SelectedSirenIndex != -1)
                {
                    // Horn Ring writes only byte 216. With index -1 it falls through to the block
                    // path, fails the size check at 216 and writes nothing, so byte 216 keeps the
                    // 0x00 that createSendData's reset put there.
                    byte[] selectedCommandArray = getOriginalCommandArray(state.SelectedButtonType, state.SelectedAudioOutput);
                    // SelectedSirenIndex must be 0-10 here, for example type 0, output 1 and index
                    // 2 write SS_D_HEX2[2] = 0x42.
                    IXLATO_HEX[216] = selectedCommandArray[state.SelectedSirenIndex];
                    continue; // 直接跳过Horn Ring的所有后续逻辑，进入下一个循环
                }

                // 常规输入按钮（无选择框）：按原逻辑生成数据块
                int baseIndex = BtnInput1StartIndex + (seq - 1) * BtnInputIndexCount;
                // 3. 边界检查
                if (baseIndex < 0 || baseIndex + BtnInputIndexCount > IXLATO_HEX.Length)
                {
                    continue;
                }

                // 插入公共指令（前8字节）
                foreach (var (i, calculator) in _commonInputIxlatoCalculators)
                {
                    // Every key 0-7 is written, then the timer at offsets 8-10, so Input 2 fills
                    // bytes 183-190 and 191-193.
                    int targetIndex = baseIndex + i;
                    IXLATO_HEX[targetIndex] = calculator(state);
                }

                byte[] timeBytes = createTimerHEX(state.TimerSeconds.ToString(), state.TimerMinutes.ToString());
                
                for (int internalIndex = 0; internalIndex < 3; internalIndex++)
                {
                    int index = TimeInputInternalStartIndex + internalIndex;
                    int targetIndex = baseIndex + index;
                    // 对应索引分别为：8（秒低字节）、9（分低字节）、10（复用高4位）
                    if (internalIndex < timeBytes.Length && targetIndex < IXLATO_HEX.Length)
                    {
                        IXLATO_HEX[targetIndex] = timeBytes[internalIndex];
                    }
                }
            }         
        }

        /// <summary>
        /// 分钟秒针
        /// </summary>
        public static byte[] createTimerHEX(string second, string minute)
        {            
            int seconds = int.Parse(second);                     // 主窗口传入的秒
            int minutes = int.Parse(minute);                     // 主窗口传入的分

            // Each value becomes four lowercase hex digits. The low two form a byte and only the
            // low nibble of the high two is kept, so 12 bits survive.
            string timeSec = seconds.ToString("x4");         // "0000"
            string timeMin = minutes.ToString("x4");         // "0000"

            string secLowHex = timeSec.Substring(2, 2);    // "00"
            string minLowHex = timeMin.Substring(2, 2);    // "00"

            // A value of 4096 or more loses its upper bits, for example 4096 formats as "1000" and
            // packs to 0x00 in both its low byte and its nibble.
            int minHighInt = Convert.ToInt32(timeMin.Substring(0, 2), 16);  // minutes的高2位
            int secHighInt = Convert.ToInt32(timeSec.Substring(0, 2), 16);    // seconds的高2位

            // Minutes' high nibble goes in the upper half and seconds' in the lower. For example
            // 75 s and 300 min format as "004b" and "012c" and give bytes 0x4B, 0x2C and 0x10.
            byte highNibbles = (byte)(((minHighInt & 0x0F) << 4) | (secHighInt & 0x0F));

            byte[] resultbytes = {
            (byte)Convert.ToInt32(secLowHex, 16),
            (byte)Convert.ToInt32(minLowHex, 16),
            highNibbles,
        };
            return resultbytes;
        }

        /// <summary>
        /// 计算并设置STL_HEX数组第218位校验和（低8位有效）
        /// 校验逻辑：第0~216位（共217位）所有数据相加，取低8位作为校验和存入第218位
        /// </summary>
        public static void CalculateAndSetLastByte()
        {
            try
            {
                // 1. 双重空值校验（防更严谨）
                if (IXLATO_HEX == null)
                {
                    throw new ArgumentNullException(nameof(IXLATO_HEX), "数组不能为null");
                }

                // 2. 收紧长度校验：长度必须大于等于217（第217位是最后一个验证字节）
                if (IXLATO_HEX.Length < 217)
                {
                    throw new ArgumentException("数组长度必须至少为217", nameof(IXLATO_HEX));
                }

                // 3. 累加第0~216位所有数据（共217个字节）
                int sum = 0; // 用int避免溢出，后续取低8位
                // Bytes 217 and 218 are left out, so the checksum covers neither itself nor the
                // trailing byte. The int sum peaks at 217 * 255 = 55335.
                for (int i = 0; i <= 216; i++) // 严格包含0和216，剔除超范围的217
                {
                    sum += IXLATO_HEX[i];
                }

                // 4. 保留低8位（与0xFF按位与，等价于取和的二进制最低8位）
                byte lowerEightBits = (byte)(sum & 0xFF);

                // 5. 设置第218位为低8位结果（第218位是校验字节，必然存在）               
                IXLATO_HEX[217] = lowerEightBits;
                // For example a sum of 0x1234 stores 0x34 in byte 217, and byte 218 always gets
                // 0xFE.
                IXLATO_HEX[218] = 0xFE;

            }
            catch (Exception ex)
            {
                // 捕获所有异常，弹窗展示友好提示（无需主窗口处理）
                System.Windows.MessageBox.Show(
                    $"计算失败：{ex.Message}",
                    "错误",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Error
                );
            }
        }

        /// <summary>
        /// Setter order does not matter because their byte ranges do not overlap. Each frame
        /// starts from a reset, so bytes a setter passes over are 0x00, and the same shared array
        /// is returned on every call. On failure a message box is shown and the buffer is still
        /// returned.
        /// </summary>
        public static byte[] createSendData(AllControlsLatestData allData)
        {
            // The reset must come first, so gaps no setter writes, such as bytes 118-122, 136-140
            // and 154-158, go out as 0x00 and not as the previous frame's values.
            ResetIXLATOHex();
            SetBtn1_5HEX(allData.Btn1_5LatestData);
            SetBtn6_15HEX(allData.Btn6_15LatestData);
            SetBtnM1_M3HEX(allData.BtnM1_M3LatestData);
            SetBtnInput1_8HEX(allData.Input1_8LatestData);
            // Must run after every setter, because it sums bytes 0-216 as they stand.
            CalculateAndSetLastByte();


            return IXLATO_HEX;
        }
    }
}
