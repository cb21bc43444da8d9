using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace JalbeNex
{
    /// <summary>
    /// Every page's state at the moment of a send, filled by MainWindow.GetAllControlsLatestValues
    /// and read by ButtonHEXUtils.createSendData.
    /// </summary>
    public class AllControlsLatestData
    {
        public ObservableCollection<Btn1_5Data> Btn1_5LatestData { get; set; }
        public Dictionary<string, Btn6_15SingleState> Btn6_15LatestData { get; set; }
        public Dictionary<string, BtnM1_M3SingleState> BtnM1_M3LatestData { get; set; }
        public Input1_8GlobalState Input1_8LatestData { get; set; }
        public Dictionary<string, HashSet<string>> Btn615OccupiedOptions { get; set; }
    }
}
