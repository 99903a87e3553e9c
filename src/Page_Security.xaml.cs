/*
 * Moves flight-safety settings between a parameter structure and this page's controls.
 * ShowParameter fills the voltage boxes, the limit sliders, the speed choice, the low-voltage
 * return box and five mode combo boxes, and it always refreshes the live mode and battery readout
 * from pCom. GetParameter reads the controls back into par. Mode entries are paired by position
 * across ModeMapNameList and ModeMapVal, so a combo box index converts to a stored code and
 * GetModeIndex converts a code back.
 */
using RendaRo;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace FlightTools_V2
{
    /// <summary>
    /// Page_Security.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Security : Page
    {

        public Page_Security()
        {
            InitializeComponent();

            // Overwrites the built-in English names with entries from the first merged resource
            // dictionary. Slot order must stay aligned with ModeMapVal, since index i in one list
            // matches index i in the other.
            ModeMapNameList[0] = Application.Current.Resources.MergedDictionaries[0]["LS_Manual"].ToString();
            ModeMapNameList[1] = Application.Current.Resources.MergedDictionaries[0]["LS_Balance"].ToString();
            ModeMapNameList[2] = Application.Current.Resources.MergedDictionaries[0]["LS_Altitude"].ToString();
            ModeMapNameList[3] = Application.Current.Resources.MergedDictionaries[0]["LS_GPS"].ToString();
            ModeMapNameList[4] = Application.Current.Resources.MergedDictionaries[0]["LS_Cruise"].ToString();
            ModeMapNameList[5] = Application.Current.Resources.MergedDictionaries[0]["LS_AOC"].ToString();
            ModeMapNameList[6] = Application.Current.Resources.MergedDictionaries[0]["LS_Circular"].ToString();
            ModeMapNameList[7] = Application.Current.Resources.MergedDictionaries[0]["LS_GoHome"].ToString();
            ModeMapNameList[8] = Application.Current.Resources.MergedDictionaries[0]["LS_NONE"].ToString();


            if (cb_ModeMap == null)
            {
                cb_ModeMap = new ComboBox[5];
                cb_ModeMap[0] = cb_CH5_A;
                cb_ModeMap[1] = cb_CH5_B;
                cb_ModeMap[2] = cb_CH5_C;
                cb_ModeMap[3] = cb_CH6_B;
                cb_ModeMap[4] = cb_CH6_C;

                // Default selection for each box, in cb_ModeMap order: CH5 A starts at index 1,
                // CH5 B at 2, CH5 C at 3, CH6 B at 6 and CH6 C at 7.
                int[] seltable ={ 1, 2, 3, 6, 7 };

                for (int i = 0; i < cb_ModeMap.Length; i++)
                {
                    for (int j = 0; j < ModeMapNameList.Length; j++)
                    {
                        cb_ModeMap[i].Items.Add(ModeMapNameList[j]);
                    }
                    cb_ModeMap[i].SelectedIndex = seltable[i];
                    cb_ModeMap[i].HorizontalAlignment = HorizontalAlignment.Center;
                    cb_ModeMap[i].VerticalAlignment = VerticalAlignment.Center;
                    cb_ModeMap[i].Background = null;
                }
            }
        }

        /// <summary>
        /// Stored mode code for the entry of ModeMapNameList at the same index. The values are
        /// distinct, so GetModeIndex can search back from a code to its index.
        /// </summary>
        private static byte[] ModeMapVal = {0, 1, 2, 4, 8, 0X10, 0x20, 0x40, 0x80};
        private static string[] ModeMapNameList = {"Manual", "Balance", "Altitude", "GPS", "Cruise", "AOC", "Circular", "GoHome", "NONE" };
        private ComboBox[] cb_ModeMap = null;

        /// <summary>
        /// Linear search from a stored code to its list index; for example, 0x10 gives 5. A code
        /// that is not in the table falls back to index 0, the first entry.
        /// </summary>
        int GetModeIndex (int modval)
        {
            for (int i = 0; i < ModeMapVal.Length; i++)
            {
                if (ModeMapVal[i] == modval) return i;
            }
            return 0;
        }

        public void ShowParameter(bool SaveReq, ref SGlobalVariable.tSimpleFcParameter par, ref SGlobalVariable.tSimpleFcParameter pCom)
        {
            if (!SaveReq)
            {
                // The stored value is in tenths of a volt, so 115 shows as "11.5v".
                tb_alarm_voltage1.Text = ( ((double)(par.ParVar.AlarmVoltage)) / 10).ToString("F1") + "v";
                tb_alarm_voltage2.Text = (((double)(par.ParVar.LandVoltage)) / 10).ToString("F1") + "v";
                S_ALM_Height.Value = par.ParVar.Limit_Height;
                // Distance is stored in steps of five, so a stored 20 shows as 100 here;
                // GetParameter divides by five again.
                S_ALM_Distance.Value = par.ParVar.Limit_Distance * 5;
                S_ALM_RTH_Height.Value = par.ParVar.RTH_Height;
                s_joystick.Value = par.ParVar.JoystickScale;
                // The speed list starts at 40 and goes up in steps of 10, so a stored 60 selects
                // index 2. GetParameter reverses this with (index + 4) * 10.
                cb_MaxSpeed.SelectedIndex = par.ParVar.MaxFlySpeed / 10 - 4;

                cb_CH5_A.SelectedIndex = GetModeIndex(par.ParVar.ModeCtrMap[0]);
                cb_CH5_B.SelectedIndex = GetModeIndex(par.ParVar.ModeCtrMap[1]);
                cb_CH5_C.SelectedIndex = GetModeIndex(par.ParVar.ModeCtrMap[2]);
                cb_CH6_B.SelectedIndex = GetModeIndex(par.ParVar.ModeCtrMap[3]);
                cb_CH6_C.SelectedIndex = GetModeIndex(par.ParVar.ModeCtrMap[4]);
                cb_lowvoltage_rth.IsChecked = Convert.ToBoolean(par.ParVar.RTH_LowVoltage);
            }

            // These lines run even when SaveReq is true. The live mode name and battery voltage
            // from pCom stay current, and the editable fields above are left alone.
            l_Mode.Content = ModeMapNameList[GetModeIndex(pCom.WorkMode)];
            tb_voltage.Text = (((double)(pCom.BatteryVoltage)) / 10).ToString("F1") + "v";

        }
        /// <summary>
        /// Cuts str at the first occurrence of flag, so "11.5v" with "v" gives "11.5". Text without
        /// flag comes back unchanged.
        /// </summary>
        private string getstrpar(string str,string flag)
        {
            if (str.IndexOf(flag) > -1)
                str = str.Remove(str.IndexOf(flag));
            return str;
        }
        public void GetParameter(bool SaveReq, ref SGlobalVariable.tSimpleFcParameter par, ref SGlobalVariable.tSimpleFcParameter pCom)
        {
            // If a conversion throws, for example on non-numeric voltage text, the empty handler
            // ends the call. Fields after the failing one keep their previous values.
            try
            {
                par.ParVar.AlarmVoltage = (byte)(Convert.ToDouble(getstrpar(tb_alarm_voltage1.Text, "v")) * 10);
                par.ParVar.LandVoltage = (byte)(Convert.ToDouble(getstrpar(tb_alarm_voltage2.Text, "v")) * 10);
                par.ParVar.Limit_Distance = (byte)(S_ALM_Distance.Value / 5);
                par.ParVar.Limit_Height = (byte)(S_ALM_Height.Value);
                par.ParVar.RTH_Height = (byte)(S_ALM_RTH_Height.Value);
                par.ParVar.MaxFlySpeed = (byte)((cb_MaxSpeed.SelectedIndex + 4) * 10);
                par.ParVar.JoystickScale = (byte)(s_joystick.Value);
                // The combo box index is translated through ModeMapVal, which is the inverse of
                // GetModeIndex.
                par.ParVar.ModeCtrMap[0] = ModeMapVal[cb_CH5_A.SelectedIndex];
                par.ParVar.ModeCtrMap[1] = ModeMapVal[cb_CH5_B.SelectedIndex];
                par.ParVar.ModeCtrMap[2] = ModeMapVal[cb_CH5_C.SelectedIndex];
                par.ParVar.ModeCtrMap[3] = ModeMapVal[cb_CH6_B.SelectedIndex];
                par.ParVar.ModeCtrMap[4] = ModeMapVal[cb_CH6_C.SelectedIndex];
                // A checked box stores 1 and an unchecked box stores 0.
                par.ParVar.RTH_LowVoltage = Convert.ToByte(cb_lowvoltage_rth.IsChecked);
            }
            catch (Exception)
            {

            }
        }

    }
}
