/*
 * Shows live flight-controller telemetry and starts the RC and IMU calibrations. showdata reads
 * the shared SGlobalVariable.RecordData record. It moves the channel sliders and fills the sensor
 * and attitude labels. It feeds the attitude dashboard and shows the RC calibration step and its
 * tip image. The two button handlers confirm with the user, then send a calibration command packet
 * through SGlobalVariable.mUsbCommunication.
 */
using System;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using RendaRo;

namespace FlightTools_V2
{
    /// <summary>
    /// Page_DataView.xaml 的交互逻辑
    /// </summary>
    public partial class Page_DataView : Page
    {
        public Page_DataView()
        {
            InitializeComponent();
            // The tip image stays hidden until showdata reports an RC calibration step of 3, 4 or
            // 5.
            img_cailbration_tip.Visibility = Visibility.Hidden;
        }


        /// <summary>
        /// Reads the shared record as it stands, so the caller decides how often the page
        /// refreshes. Every label and slider is rewritten on each call.
        /// </summary>
        public void showdata()
        {
            // Pitch, roll and yaw are halved and shifted by 50, so 0 lands mid-slider. For
            // example, RcInput[0]=40 gives 40/2+50=70.
            s_Pitch.Value = SGlobalVariable.RecordData.RcInput[0] / 2 + 50;
            s_Roll.Value = SGlobalVariable.RecordData.RcInput[1] / 2 + 50;
            // Throttle is shown unscaled, so its slider takes the raw value.
            s_Thr.Value = SGlobalVariable.RecordData.RcInput[2] / 1;
            s_Yaw.Value = SGlobalVariable.RecordData.RcInput[3] / 2 + 50;


            // CH5 and CH6 are divided by 2.5 rather than 2. For example, 50 gives 50/2.5+50=70.
            s_CH5.Value = SGlobalVariable.RecordData.RcInput[4] / 2.5 + 50;
            s_CH6.Value = SGlobalVariable.RecordData.RcInput[5] / 2.5 + 50;

            l_ch1.Content = SGlobalVariable.RecordData.RcInput[0].ToString();
            l_ch2.Content = SGlobalVariable.RecordData.RcInput[1].ToString();
            l_ch3.Content = SGlobalVariable.RecordData.RcInput[2].ToString();
            l_ch4.Content = SGlobalVariable.RecordData.RcInput[3].ToString();
            l_ch5.Content = SGlobalVariable.RecordData.RcInput[4].ToString();
            l_ch6.Content = SGlobalVariable.RecordData.RcInput[5].ToString();
            l_ch7.Content = SGlobalVariable.RecordData.RcInput[6].ToString();

            // Gyro values are divided by 10 and shown with one decimal, so 123 shows as "12.3".
            L_gx.Content = (SGlobalVariable.RecordData.GyroX / 10.0).ToString("F1");
            L_gy.Content = (SGlobalVariable.RecordData.GyroY / 10.0).ToString("F1");
            L_gz.Content = (SGlobalVariable.RecordData.GyroZ / 10.0).ToString("F1");

            // Accelerometer and magnetometer values are divided by 1000 and shown with three
            // decimals, so 1000 shows as "1.000".
            L_ax.Content = (SGlobalVariable.RecordData.AccX / 1000.0).ToString("F3");
            L_ay.Content = (SGlobalVariable.RecordData.AccY / 1000.0).ToString("F3");
            L_az.Content = (SGlobalVariable.RecordData.AccZ / 1000.0).ToString("F3");
            L_mx.Content = (SGlobalVariable.RecordData.MagX / 1000.0).ToString("F3");
            L_my.Content = (SGlobalVariable.RecordData.MagY / 1000.0).ToString("F3");
            L_mz.Content = (SGlobalVariable.RecordData.MagZ / 1000.0).ToString("F3");

            // AttX/1000 is passed to Asin and AttY, AttZ to Atan2, then both are multiplied by
            // 57.6. For example, AttX=500 gives Asin(0.5)≈0.5236, times 57.6 ≈ 30.2.
            double att_x = (Math.Asin(SGlobalVariable.RecordData.AttX / 1000.0) * 57.6);
            double att_y = Math.Atan2(SGlobalVariable.RecordData.AttY/1000.0, SGlobalVariable.RecordData.AttZ/1000.0) * 57.6;
            L_att_x.Content = att_x.ToString("F1");
            L_att_y.Content = att_y.ToString("F1");
            // Compass is divided by 10, and the same value goes to the dashboard with both
            // computed angles.
            L_att_z.Content = (SGlobalVariable.RecordData.Compass /10.0).ToString("F1");

            AttDashBoard.SetAttAngle(att_x, att_y, SGlobalVariable.RecordData.Compass /10.0);


            // Any positive value in RcInput[7] disables the RC calibration button, so a
            // calibration cannot be restarted while one is running.
            if (SGlobalVariable.RecordData.RcInput[7] > 0)
                B_CailbrationRc.IsEnabled = false;
            else
                B_CailbrationRc.IsEnabled = true;
            // The tip is made visible first, and the default branch hides it again. Each call
            // therefore settles the tip's visibility on its own.
            img_cailbration_tip.Visibility = Visibility.Visible;
            // Steps 3, 4 and 5 each prefix a step number to a localized string from the first
            // merged resource dictionary. Each also loads the stick image for that step. Any other
            // value clears the label.
            switch (SGlobalVariable.RecordData.RcInput[7])
            {
                case 3:
                    l_RcState.Content = "1:" + Application.Current.Resources.MergedDictionaries[0]["LS_RcState1"].ToString();
                    img_cailbration_tip.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/JoyStickTop.png"));
                    break;
                case 4:
                    l_RcState.Content = "2:" + Application.Current.Resources.MergedDictionaries[0]["LS_RcState2"].ToString();
                    img_cailbration_tip.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/JoyStickBottom.png"));
                    break;
                case 5:
                    l_RcState.Content = "3:" + Application.Current.Resources.MergedDictionaries[0]["LS_RcState3"].ToString();
                    img_cailbration_tip.Source = new BitmapImage(new Uri("pack://application:,,,/Resource/JoyStickMiddle.png"));
                    break;
                default:
                    l_RcState.Content = "";
                    img_cailbration_tip.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void Button_Click_CailbrationRc(object sender, RoutedEventArgs e)
        {
            // A "No" answer returns before anything is sent.
            if (MessageBox.Show(Application.Current.Resources.MergedDictionaries[0]["LS_StartToCailbration"].ToString(), "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;

            // The RC calibration command carries a single zeroed byte and passes 0 as the last
            // argument.
            byte[] TxBuffer = new byte[1];
            SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref TxBuffer, SGlobalVariable.CI_CalibrationRc, 0);
        }

        private void Button_Click_CailbrationIMU(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Application.Current.Resources.MergedDictionaries[0]["LS_StartToCailbration"].ToString(), "", MessageBoxButton.YesNo) == MessageBoxResult.No)
                return;
            // The IMU calibration sends the byte 3 under CI_Calibrate1 and passes 1 as the last
            // argument.
            byte[] TxBuffer =new byte[]{ 3};
            SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref TxBuffer, SGlobalVariable.CI_Calibrate1, 1);
        }
    }


}
