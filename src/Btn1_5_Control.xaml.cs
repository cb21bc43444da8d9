/*
 * Drives the settings panel for buttons Btn1 to Btn5. Radio and list events write the chosen
 * button type, audio output and siren tone index into the MainWindow.Btn1_5DataList entry whose
 * BtnName equals MainWindow.Instance.CurrentSelectedBtn, and RefreshUI copies such an entry back
 * onto the controls. UpdateAudioOutputConstraint reads the shared flag
 * MainWindow.IsAnyRadioRebroadcastSelected and, while it is set, locks the output to Single Tone.
 * When a tone is selected, MainWindow is notified before that local check runs.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace JalbeNex
{
    /// <summary>
    /// Interaction logic for Btn1_5_Control.xaml
    /// </summary>
    public partial class Btn1_5_Control : UserControl
    {
        // 音效列表
        public ObservableCollection<string> ListData { get; set; }

        public Btn1_5_Control()
        {
            InitializeComponent();

            // The position in this list is the value stored as SelectedSirenTone, so the empty
            // first entry is index 0 and "Radio Rebroadcast" is 9. Reordering or inserting items
            // changes what saved indexes mean.
            ListData = new ObservableCollection<string>
            {
                "",
                "Wail",
                "Mech",
                "Yelp",
                "Sting",
                "Tool",
                "Hi-Lo",
                "Horn A",
                "Horn B",
                "Radio Rebroadcast"
            };

            // Binding against the control itself lets the XAML reach ListData.
            this.DataContext = this;
        }

        /// <summary>
        /// Marks the three TabA panels red; setGrayBorder puts them back to gray.
        /// </summary>
        public void setBorder()
        {
            TabA_A.BorderBrush = Brushes.Red;
            TabA_B.BorderBrush = Brushes.Red;
            TabA_C.BorderBrush = Brushes.Red;
        }

        public void setGrayBorder()
        {
            TabA_A.BorderBrush = Brushes.Gray;
            TabA_B.BorderBrush = Brushes.Gray;
            TabA_C.BorderBrush = Brushes.Gray;
        }

        private void LvSirenTones_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (sender is ListView lv)
            {
                if (lv.SelectedIndex != -1)
                {
                    // Setting the index to -1 is itself a selection change.
                    lv.SelectedIndex = -1; // 双击取消选择
                }
            }
        }

        /// <summary>
        /// 设置类型按钮选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetButtonType_RadioChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton radio && radio.IsChecked == true)
            {
                // The button's visible text decides the value: exactly "On/Off" gives 0, and any
                // other content gives 1.
                string selected = radio.Content.ToString();

                // Only the entry named by CurrentSelectedBtn is changed. If no entry has that
                // name, nothing is stored and only a debug line is written.
                var btnData = MainWindow.Btn1_5DataList
                    .FirstOrDefault(data => data.BtnName == MainWindow.Instance.CurrentSelectedBtn);

                if (btnData != null)
                {
                    btnData.SelectedButtonType = selected.Equals("On/Off") ? 0 : 1;
                }
                else
                {
                    Debug.WriteLine("未找到btnId的数据");
                }

                Debug.WriteLine("Set Button Type 选中：" + selected);
            }
        }

        /// <summary>
        /// 按钮输出设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SetAudioOutput_RadioChecked(object sender, RoutedEventArgs e)
        {
            if (sender is RadioButton radio && radio.IsChecked == true)
            {
                string selected = radio.Content.ToString();

                var btnData = MainWindow.Btn1_5DataList
                    .FirstOrDefault(data => data.BtnName == MainWindow.Instance.CurrentSelectedBtn);

                if (btnData != null)
                {
                    // Same text mapping: exactly "Single Tone" gives 0, anything else gives 1.
                    btnData.SelectedAudioOutput = selected.Equals("Single Tone") ? 0 : 1;
                }
                else
                {
                    Debug.WriteLine("未找到btnId的数据");
                }

                // 同时更新 Btn1-5 的 SelectedAudioOutput
                if (MainWindow.Instance != null && MainWindow.Btn1_5DataList != null)
                {
                    int audioOutputValue = selected.Equals("Single Tone") ? 0 : 1;
                    // The output is then copied to every entry named Btn1 through Btn5, so the
                    // five buttons share one audio output. For example, with CurrentSelectedBtn
                    // set to Btn3 and Dual Tone checked, all five entries get 1.
                    foreach (var data in MainWindow.Btn1_5DataList)
                    {
                        if (IsBtn1To5(data.BtnName))
                        {
                            data.SelectedAudioOutput = audioOutputValue;
                        }
                    }
                }
            }
        }

        private bool IsBtn1To5(string btnName)
        {
            // Matches exact, case-sensitive names only, so "btn1" or "Btn6" returns false.
            return btnName == "Btn1" || btnName == "Btn2" || btnName == "Btn3" || btnName == "Btn4" || btnName == "Btn5";
        }

        /// <summary>
        /// 警笛具体音效选中
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SirenTones_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            if (sender is ListView lv)
            {
                int selectedIndex = lv.SelectedIndex;

                var btnData = MainWindow.Btn1_5DataList
                    .FirstOrDefault(data => data.BtnName == MainWindow.Instance.CurrentSelectedBtn);

                if (btnData != null)
                {
                    // The raw index is stored without a range check, including -1 when the
                    // selection is cleared.
                    btnData.SelectedSirenTone = selectedIndex;
                }

                // 刷新控制器以更新锁定状态
                MainWindow.UpdateGlobalRadioRebroadcastStatus(); // 通知主界面更新
                UpdateAudioOutputConstraint(); // 本地控制UI
            }
        }

        /// <summary>
        /// 根据数据刷新控制器状态
        /// </summary>
        /// <param name="data"></param>
        public void RefreshUI(Btn1_5Data data)
        {
            // With no data, every choice is cleared and the audio constraint is not applied.
            if (data == null)
            {
                rbOnOff.IsChecked = false;
                rbManualMode.IsChecked = false;
                rbSingleTone.IsChecked = false;
                rbDualTone.IsChecked = false;
                lvSirenTones.SelectedIndex = -1;
            }
            else
            {
                // Values other than 0 and 1 leave both radios of a pair unchecked.
                rbOnOff.IsChecked = (data.SelectedButtonType == 0);
                rbManualMode.IsChecked = (data.SelectedButtonType == 1);

                rbSingleTone.IsChecked = (data.SelectedAudioOutput == 0);
                rbDualTone.IsChecked = (data.SelectedAudioOutput == 1);

                // Only indexes inside ListData are selected. For example, 9 picks Radio
                // Rebroadcast, while -1, or 10 with ten items, clears both the selection and
                // keyboard focus.
                if (data.SelectedSirenTone >= 0 && data.SelectedSirenTone < ListData.Count)
                {
                    lvSirenTones.SelectedIndex = data.SelectedSirenTone;

                    lvSirenTones.Focus();

                    // The container can be null if the list has not generated that item yet; in
                    // that case only the list itself gets focus.
                    var item = lvSirenTones.ItemContainerGenerator.ContainerFromIndex(data.SelectedSirenTone) as ListViewItem;
                    if (item != null)
                    {
                        item.Focus();
                        Keyboard.Focus(item);
                    }
                }
                else
                {
                    lvSirenTones.SelectedIndex = -1;
                    Keyboard.ClearFocus();
                }

                UpdateAudioOutputConstraint();
            }
        }

        public void UpdateAudioOutputConstraint()
        {
            bool anyRadioSelected = MainWindow.IsAnyRadioRebroadcastSelected;
            // While any button uses Radio Rebroadcast, Dual Tone is disabled and Single Tone is
            // forced on. Otherwise Dual Tone is only re-enabled, and the current check is left as
            // it is.
            if (anyRadioSelected)
            {
                rbDualTone.IsEnabled = false;
                rbSingleTone.IsChecked = true;
            }
            else
            {
                rbDualTone.IsEnabled = true;
            }
        }
    }
}
