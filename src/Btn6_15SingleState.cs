/*
 * Holds the serializable settings of one button: its type, an optional timer, one option value and
 * per-light state arrays whose lengths follow the name tables of Btn6_15_Control.
 */
using System;

namespace JalbeNex
{
    [Serializable]
    public class Btn6_15SingleState
    {
        public int SelectedButtonType { get; set; } = 0;         // On/Off 或 Manual
        public int? TimerSeconds { get; set; } = 0;
        public int? TimerMinutes { get; set; } = 0;
        public int SelectedOption { get; set; } = 0;             // 单个 RadioButton（0 或 1）

        public int[] PortStates { get; set; }
        public int[] FullStates { get; set; }
        public int[] MiniStates { get; set; }
        public int[] VisorStates { get; set; }
        public int[] TrafficStates { get; set; }

        public Btn6_15SingleState()
        {
            // PortStates has a fixed length of 14, while the other arrays take their lengths from
            // the name arrays. Every element starts at 0.
            PortStates = new int[14];
            FullStates = new int[Btn6_15_Control.lightbarNames.Length];
            MiniStates = new int[Btn6_15_Control.miniLightNames.Length];
            VisorStates = new int[Btn6_15_Control.visorLightNames.Length];
            TrafficStates = new int[Btn6_15_Control.trafficNames.Length];
        }
    }
}
