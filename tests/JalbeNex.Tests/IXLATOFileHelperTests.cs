/*
 * Covers four cases on temp files: a project is saved and loaded back with each page's values,
 * unreadable or missing files load as null, null or absent JSON parts load as empty collections,
 * and a save into a missing folder reports failure.
 */
using System.Collections.Generic;
using System.IO;
using JalbeNex;
using JalbeNex.Helpers;
using Xunit;

namespace JalbeNex.Tests
{
    public class IXLATOFileHelperTests
    {
        [Fact]
        public void SaveAsThenOpenGivesBackEveryPage()
        {
            // A random name keeps parallel or repeated runs from sharing a file.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ixlato");
            var m2 = new BtnM1_M3SingleState { SelectedButtonType = 1, TimerMinutes = 2, MyTimerSeconds = 30 };
            m2.SetButtonStates[3] = 1;
            m2.TrafficStates[8] = 1;
            var input3 = new Input1_8SingleState { TimerSeconds = 7 };
            input3.PortStates[13] = 1;
            var project = new IXLATOProjectData
            {
                Btn1_5DataList = new List<Btn1_5Data> { new Btn1_5Data { BtnId = 2, BtnName = "Btn2", SelectedAudioOutput = 1, SelectedSirenTone = 9 } }
            };
            project.BtnM1_M3States["BtnM2"] = m2;
            project.Input1_8State.InputStateDict["Input 3"] = input3;
            project.Input1_8State.InputStateDict["Horn Ring"] = new Input1_8SingleState { SelectedSirenIndex = 4 };
            project.Input1_8State.CurrentSelectedInput = "Input 3";
            // The finally block deletes the temp file even when an assertion fails.
            try
            {
                Assert.True(IXLATOFileHelper.SaveIXLATOFile(path, project));
                var loaded = IXLATOFileHelper.LoadIXLATOFile(path);

                var btn2 = Assert.Single(loaded.Btn1_5DataList);
                Assert.Equal(("Btn2", 2, 1, 9), (btn2.BtnName, btn2.BtnId, btn2.SelectedAudioOutput, btn2.SelectedSirenTone));
                // Btn6_15States was never filled. The saved empty dictionary must come back empty,
                // not null.
                Assert.Empty(loaded.Btn6_15States);
                var loadedM2 = loaded.BtnM1_M3States["BtnM2"];
                Assert.Equal((1, 2, 30), (loadedM2.SelectedButtonType, loadedM2.TimerMinutes, loadedM2.MyTimerSeconds));
                // Arrays are compared element by element, so every saved set-button and traffic
                // flag must survive.
                Assert.Equal(m2.SetButtonStates, loadedM2.SetButtonStates);
                Assert.Equal(m2.TrafficStates, loadedM2.TrafficStates);
                Assert.Equal("Input 3", loaded.Input1_8State.CurrentSelectedInput);
                Assert.Equal(input3.PortStates, loaded.Input1_8State.InputStateDict["Input 3"].PortStates);
                Assert.Equal(7, loaded.Input1_8State.InputStateDict["Input 3"].TimerSeconds);
                Assert.Equal(4, loaded.Input1_8State.InputStateDict["Horn Ring"].SelectedSirenIndex);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void OpenGivesNullForAFileThatIsNotAProjectOrIsMissing()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ixlato");
            // This text is not JSON, so deserialization throws and the helper returns null.
            File.WriteAllText(path, "not a project");
            try
            {
                Assert.Null(IXLATOFileHelper.LoadIXLATOFile(path));
            }
            finally
            {
                File.Delete(path);
            }
            // The file is gone by now, so reading throws and the helper again returns null.
            Assert.Null(IXLATOFileHelper.LoadIXLATOFile(path));
        }

        [Fact]
        public void OpenFillsNullAndMissingPartsWithEmptyOnes()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".ixlato");
            // Nulls are skipped when loading, so Btn1_5DataList and InputStateDict keep their
            // starting empty values. The two dictionaries absent from the JSON keep theirs.
            File.WriteAllText(path, "{\"Btn1_5DataList\": null, \"Input1_8State\": {\"InputStateDict\": null}}");
            try
            {
                var loaded = IXLATOFileHelper.LoadIXLATOFile(path);
                Assert.Empty(loaded.Btn1_5DataList);
                Assert.Empty(loaded.Btn6_15States);
                Assert.Empty(loaded.BtnM1_M3States);
                Assert.Empty(loaded.Input1_8State.InputStateDict);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void SaveAsReportsAFolderThatCannotBeWritten()
        {
            // The random folder is never created, so the write throws and Save returns false.
            // Nothing is left to delete.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "project.ixlato");
            Assert.False(IXLATOFileHelper.SaveIXLATOFile(path, new IXLATOProjectData()));
        }
    }
}
