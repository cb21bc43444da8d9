using System.Collections.Generic;

namespace JalbeNex
{
    /// <summary>
    /// Everything a .ixlato file holds: each page's state, with the button states keyed by button
    /// name.
    /// </summary>
    public class IXLATOProjectData
    {
        public List<Btn1_5Data> Btn1_5DataList { get; set; } = new List<Btn1_5Data>();
        public Dictionary<string, Btn6_15SingleState> Btn6_15States { get; set; } = new Dictionary<string, Btn6_15SingleState>();
        public Dictionary<string, BtnM1_M3SingleState> BtnM1_M3States { get; set; } = new Dictionary<string, BtnM1_M3SingleState>();
        public Input1_8GlobalState Input1_8State { get; set; } = new Input1_8GlobalState();
    }
}
