/*
 * Fixed name sets for the basic buttons 1-5, the manual-mode buttons M1-M3 and the extended
 * buttons 6-15, each a HashSet exposed as IReadOnlyCollection. The extended and manual names match
 * the keys of the frame builder's name tables.
 */
using System.Collections.Generic;

namespace JalbeNex
{
    public static class ButtonConstants
    {
        // 基础按钮集
        public static readonly IReadOnlyCollection<string> BasicButtons = new HashSet<string>
        {
            "Btn1", "Btn2", "Btn3", "Btn4", "Btn5"
        };

        // 手动模式按钮集
        public static readonly IReadOnlyCollection<string> ManualModeButtons = new HashSet<string>
        {
            "BtnM1", "BtnM2", "BtnM3"
        };

        // 扩展按钮集（6-15）
        public static readonly IReadOnlyCollection<string> ExtendedButtons = new HashSet<string>
        {
            "Btn6", "Btn7", "Btn8", "Btn9", "Btn10",
            "Btn11", "Btn12", "Btn13", "Btn14", "Btn15"
        };

    }
}
