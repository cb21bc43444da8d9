/*
 * Holds one button's saved configuration as plain settable properties. It has a 15-slot button
 * array, per-group state arrays sized like Btn6_15_Control's groups (14 ports, 13 full, 6 mini, 6
 * visor, 9 traffic), the selected type, timer values and button order.
 */
using System.Collections.Generic;

namespace JalbeNex;

public class BtnM1_M3SingleState
{
    public int[] SetButtonStates { get; set; } = new int[15];//记录按钮选择的用于切换的，UI时延和数据会延迟加载所以单独记录一份给下一个模板用。
    public int[] PortStates { get; set; } = new int[14];//记录测试和写入程序内容用。
    public int[] FullStates { get; set; } = new int[13];
    public int[] MiniStates { get; set; } = new int[6];
    public int[] VisorStates { get; set; } = new int[6];
    public int[] TrafficStates { get; set; } = new int[9];
    public int SelectedButtonType { get; set; } = 0;
    public int TimerMinutes { get; set; } = 0;
    public int MyTimerSeconds { get; set; } = 0;

    public List<int> SelectedBtnOrderList { get; set; } = new();//记录选择的btn顺序
    public int SelectedAssignBtnId { get; set; } = 0;//记录用哪个btnid进行切换。

}
