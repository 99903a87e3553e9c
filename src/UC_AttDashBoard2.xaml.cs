/*
 * Updates an attitude display's transforms and heading text from given angles.
 */
using System.Windows.Controls;

namespace FlightTools_V2
{
    /// <summary>
    /// 姿态仪表: 地平线随横滚转动、随俯仰移动, 下方显示航向
    /// </summary>
    public partial class UC_AttDashBoard2 : UserControl
    {
        public UC_AttDashBoard2()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 设置姿态角(度)
        /// </summary>
        public void SetAttAngle(double pitch, double roll, double heading)
        {
            // Each pitch degree shifts the horizon 2 units, so 10° gives Y = 20.
            tt_Pitch.Y = pitch * 2;
            rt_Roll.Angle = -roll;
            tb_Heading.Text = heading.ToString("F1") + "°";
        }
    }
}
