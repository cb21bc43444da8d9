/*
 * Each test resets the static IXLATO_HEX frame, fills it from hand-built page states through one
 * ButtonHEXUtils setter, and compares fixed byte ranges with expected values. The frame is one
 * static array, so the reset at the start of each test keeps earlier bytes out.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xunit;

namespace JalbeNex.Tests
{
    /// <summary>
    /// Builds parts of the shared 219-byte frame. Btn6-15 blocks are left out: their state's
    /// constructor loads a WPF control, which can't run here.
    /// </summary>
    public class ButtonHEXUtilsTests
    {
        /// <summary>
        /// Copies a slice of the frame so a whole block can be compared with one Assert.Equal,
        /// which compares arrays element by element.
        /// </summary>
        private static byte[] Bytes(int start, int count)
        {
            var bytes = new byte[count];
            System.Array.Copy(ButtonHEXUtils.IXLATO_HEX, start, bytes, 0, count);
            return bytes;
        }

        [Fact]
        public void Buttons1To5WriteTheToneOfTheirTypeAndOutputTable()
        {
            ButtonHEXUtils.ResetIXLATOHex();

            ButtonHEXUtils.SetBtn1_5HEX(new ObservableCollection<Btn1_5Data>
            {
                new Btn1_5Data { BtnId = 1, SelectedButtonType = 0, SelectedAudioOutput = 0, SelectedSirenTone = 1 },
                new Btn1_5Data { BtnId = 2, SelectedButtonType = 1, SelectedAudioOutput = 1, SelectedSirenTone = 3 },
                new Btn1_5Data { BtnId = 5, SelectedButtonType = 1, SelectedAudioOutput = 0, SelectedSirenTone = 9 },
                new Btn1_5Data { BtnId = 6, SelectedButtonType = 1, SelectedAudioOutput = 1, SelectedSirenTone = 9 }
            });

            // Button n lands in byte n+2. Button 1 with tone 1 gives 0x01, button 2 with type 1,
            // output 1 and tone 3 gives 0xC3, and button 5 with type 1 and tone 9 gives 0x89.
            // Bytes 5 and 6 for the absent buttons 3 and 4 stay zero, and so does byte 8, which
            // BtnId 6 must not reach.
            Assert.Equal(new byte[] { 0x5C, 0xC5, 0xD5, 0x01, 0xC3, 0x00, 0x00, 0x89, 0x00 }, Bytes(0, 9));
        }

        [Fact]
        public void AClearedButtonToneSendsZeroWhereATonePreviouslyStood()
        {
            ButtonHEXUtils.ResetIXLATOHex();
            var btn3 = new Btn1_5Data { BtnId = 3, SelectedSirenTone = 4 };
            var list = new ObservableCollection<Btn1_5Data> { btn3 };
            ButtonHEXUtils.SetBtn1_5HEX(list);
            Assert.Equal(0x04, ButtonHEXUtils.IXLATO_HEX[5]);

            btn3.SelectedSirenTone = -1; // a double-click on the tone list
            ButtonHEXUtils.ResetIXLATOHex();
            ButtonHEXUtils.SetBtn1_5HEX(list);

            // The byte must come out as zero, not as a tone value.
            Assert.Equal(0x00, ButtonHEXUtils.IXLATO_HEX[5]);
        }

        [Fact]
        public void ButtonM2FillsItsBlockWithLinkedLightsTypeAndTimer()
        {
            ButtonHEXUtils.ResetIXLATOHex();
            var m2 = new BtnM1_M3SingleState { SelectedButtonType = 1, MyTimerSeconds = 300, TimerMinutes = 2 };
            m2.SetButtonStates[0] = 1;
            m2.SetButtonStates[9] = 1;
            m2.PortStates[1] = 1;
            m2.PortStates[7] = 1;
            m2.FullStates[2] = 1;   // also turns on full light 0
            m2.MiniStates[1] = 1;   // also turns on mini light 0
            m2.TrafficStates[0] = 1; // also turns on traffic 1 and 8

            // The extra BtnM9 key gets the same state. The zero checks below require that nothing
            // lands in 123-140 or 159-171.
            ButtonHEXUtils.SetBtnM1_M3HEX(new Dictionary<string, BtnM1_M3SingleState> { ["BtnM2"] = m2, ["BtnM9"] = m2 });

            // BtnM2's block runs from byte 141. Set buttons 0 and 9 give 0x01 and 0x02. Ports 1
            // and 7 give 0x02 in the first port byte and 0x01 in the second.
            Assert.Equal(new byte[] { 0x01, 0x02, 0x02, 0x01, 0x03, 0x00, 0x03, 0x00, 0x00, 0x91, 0x2C, 0x02, 0x01 }, Bytes(141, 13));
            Assert.All(Bytes(123, 18), b => Assert.Equal(0, b));
            Assert.All(Bytes(159, 13), b => Assert.Equal(0, b));
        }

        [Fact]
        public void NullMiniAndVisorLightArraysSendZero()
        {
            ButtonHEXUtils.ResetIXLATOHex();
            var m1 = new BtnM1_M3SingleState { MiniStates = null, VisorStates = null };
            m1.PortStates[0] = 1;
            var input1 = new Input1_8SingleState { MiniLightStates = null, VisorLightStates = null };
            input1.PortStates[0] = 1;
            var inputs = new Input1_8GlobalState();
            inputs.InputStateDict["Input 1"] = input1;

            ButtonHEXUtils.SetBtnM1_M3HEX(new Dictionary<string, BtnM1_M3SingleState> { ["BtnM1"] = m1 });
            ButtonHEXUtils.SetBtnInput1_8HEX(inputs);

            // Port 0 is the third byte of BtnM1's block, the same position port 1 takes in
            // BtnM2's. The null arrays must count as all off rather than throw.
            Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00 }, Bytes(123, 8));
            Assert.Equal(new byte[] { 0x01, 0x00, 0x00, 0x00, 0x00, 0x00 }, Bytes(172, 6));
        }

        [Fact]
        public void InputsFillTheirBlocksAndHornRingItsToneByte()
        {
            ButtonHEXUtils.ResetIXLATOHex();
            var input3 = new Input1_8SingleState { TimerSeconds = 4095, TimerMinutes = 1 };
            input3.PortStates[13] = 1;
            input3.FullLightStates[12] = 1;
            input3.VisorLightStates[1] = 1; // also turns on visor light 0
            input3.TrafficStates[3] = 1;    // turns on traffic 0, but not 1 and 8
            var global = new Input1_8GlobalState();
            global.InputStateDict["Input 3"] = input3;
            global.InputStateDict["Ignition"] = input3;
            global.InputStateDict["Horn Ring"] = new Input1_8SingleState { SelectedAudioOutput = 1, SelectedSirenIndex = 2 };

            ButtonHEXUtils.SetBtnInput1_8HEX(global);

            // Input 3's block is the 11 bytes from 194. Port 13 sets 0x40 in its second port byte.
            Assert.Equal(new byte[] { 0x00, 0x40, 0x40, 0x00, 0x00, 0x03, 0x02, 0x01, 0xFF, 0x01, 0x0F }, Bytes(194, 11));
            // The 22 bytes before Input 3's block stay zero, even with the Ignition entry holding
            // the same state.
            Assert.All(Bytes(172, 22), b => Assert.Equal(0, b));
            // 0x42 is the 0x40 that output 1 set in the first test, plus siren index 2.
            Assert.Equal(0x42, ButtonHEXUtils.IXLATO_HEX[216]);
        }
    }
}
