/*
 * Holds the per-input settings that SetBtnInput1_8HEX turns into frame bytes: a dictionary from
 * input name to Input1_8SingleState, plus the selected input's name. Each single state carries
 * on/off arrays, tone type and output, timer values and a siren index.
 */
using System.Collections.Generic;

namespace JalbeNex
{
    public class Input1_8GlobalState
    {
        /// <summary>
        /// 所有输入按钮的独立配置存储
        /// Key：输入名称（InputName，如"Input 1"），Value：该输入的配置对象
        /// </summary>
        public Dictionary<string, Input1_8SingleState> InputStateDict { get; set; } = new Dictionary<string, Input1_8SingleState>();

        /// <summary>
        /// 当前选中的输入名称（上次关闭窗口时的选中状态）
        /// </summary>
        public string CurrentSelectedInput { get; set; }

        /// <summary>
        /// 构造函数：初始化空集合
        /// </summary>
        public Input1_8GlobalState()
        {
            // 设置初始值
            InputStateDict = new Dictionary<string, Input1_8SingleState>();
            CurrentSelectedInput = string.Empty;
        }
    }

    public class Input1_8SingleState
    {
        /// <summary>
        /// 主灯光状态数组（14个，对应LightList_Port）
        /// </summary>
        public int[] PortStates { get; set; } = new int[14];

        /// <summary>
        /// 全灯光状态数组（13个，对应LightList_Full）
        /// </summary>
        public int[] FullLightStates { get; set; } = new int[13];

        /// <summary>
        /// Mini灯光状态数组（6个，对应LightList_Mini）
        /// </summary>
        public int[] MiniLightStates { get; set; } = new int[6];

        /// <summary>
        /// Visor灯光状态数组（6个，对应LightList_Visor）
        /// </summary>
        public int[] VisorLightStates { get; set; } = new int[6];

        /// <summary>
        /// 警示灯状态数组（9个，对应LightList_Traffic）
        /// </summary>
        public int[] TrafficStates { get; set; } = new int[9];

        /// <summary>
        /// 选中鸣工类型（0=DS，1=C）
        /// </summary>
        public int SelectedButtonType { get; set; } = 0;

        /// <summary>
        /// 选中扬咪输出（0=Stereo，1=Mono）
        /// </summary>
        public int SelectedAudioOutput { get; set; } = 0;

        /// <summary>
        /// 计时器分钟数（0~60）
        /// </summary>
        public int TimerMinutes { get; set; } = 0;

        /// <summary>
        /// 计时器秒数（0~59）
        /// </summary>
        public int TimerSeconds { get; set; } = 0;

        /// <summary>
        /// 扩音选中索引（-1=未选中，0=UK,1=EU,2=British,3=French,4=NZ/AU,5=FiFi）
        /// </summary>
        public int SelectedSirenIndex { get; set; } = -1;

        /// <summary>
        /// 构造函数：初始化默认值
        /// </summary>
        public Input1_8SingleState()
        {
            // 设置初始值
            PortStates = new int[14];
            // The sizes fit the frame tables: 13 full entries give seven even and six odd
            // positions, matching LIGHT_L_HEX and LIGHT_R_HEX.
            FullLightStates = new int[13];
            MiniLightStates = new int[6];
            VisorLightStates = new int[6];
            // Nine traffic entries give five even and four odd positions, matching
            // TRAFFIC_L_HEX[0..4] and TRAFFIC_R_HEX. Nine entries also meet the left traffic
            // calculators' need for at least six.
            TrafficStates = new int[9];
            SelectedButtonType = 0;
            SelectedAudioOutput = 0;
            TimerMinutes = 0;
            TimerSeconds = 0;
            // With -1 the Horn Ring byte stays 0x00, while 0-10 picks an entry from the tone table
            // chosen by SelectedButtonType and SelectedAudioOutput.
            SelectedSirenIndex = -1;
        }
    }
}
