/*
 * Shows and reads back six gain settings: gyro pitch, roll and yaw, attitude, altitude and
 * position. Each slider maps one-to-one to a byte field of the parameter structure.
 */
using System.Windows;
using System.Windows.Controls;
using RendaRo;

namespace FlightTools_V2
{
    /// <summary>
    /// Page_set_base.xaml 的交互逻辑
    /// </summary>
    public partial class Page_set_base : Page
    {

        public Page_set_base()
        {
            InitializeComponent();
        }

        public void ShowParameter(bool SaveReq, ref SGlobalVariable.tSimpleFcParameter par, ref SGlobalVariable.tSimpleFcParameter pCom)
        {
            // During a save request nothing is refreshed, so slider positions the user is editing
            // are not overwritten.
            if (SaveReq) return;
            S_Gain_p.Value = par.ParVar.Gain_Gyro_pitch;
            S_Gain_r.Value = par.ParVar.Gain_Gyro_roll;
            S_Gain_y.Value = par.ParVar.Gain_Gyro_yaw;
            S_Gain_att.Value = par.ParVar.Gain_Attitude;
            S_Gain_alt.Value = par.ParVar.Gain_Altitude;
            S_Gain_gps.Value = par.ParVar.Gain_Position;
        }

        public void GetParameter(bool SaveReq, ref SGlobalVariable.tSimpleFcParameter par, ref SGlobalVariable.tSimpleFcParameter pCom)
        {
            // Slider values are cast to byte, which drops any fractional part.
            par.ParVar.Gain_Gyro_pitch = (byte)(S_Gain_p.Value);
            par.ParVar.Gain_Gyro_roll = (byte)(S_Gain_r.Value);
            par.ParVar.Gain_Gyro_yaw = (byte)(S_Gain_y.Value);
            par.ParVar.Gain_Attitude = (byte)(S_Gain_att.Value);
            par.ParVar.Gain_Altitude = (byte)(S_Gain_alt.Value);
            par.ParVar.Gain_Position = (byte)(S_Gain_gps.Value);
        }

    }
}
