/*
 * Shows device and firmware versions, looks up newer firmware online and runs the firmware update.
 * ShowParameter fills the labels and builds Dev_NameString, then starts bw_GetFirmwareInf in the
 * background. That worker downloads an XML description, and DecodeFwInf turns it into Fw_Web_Path
 * and the description fields, which the completion handler displays. The update button runs
 * bw_UpdateFirmware, which downloads Fw_Web_Path and saves it as Fw.sfw next to the executable. It
 * then hands that file and a progress callback to SGlobalVariable.mFirmware.UpgradeByHid. The
 * lookup uses Dev_NameString, and the download uses Fw_Web_Path, so ShowParameter and a finished
 * lookup come first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using RendaRo;
using Microsoft.Win32;
using System.Diagnostics;
using System.Xml;

namespace FlightTools_V2
{
    /// <summary>
    /// Page_Firmware.xaml 的交互逻辑
    /// </summary>
    public partial class Page_Firmware : Page
    {
        #region IAP
        string Fw_Web_Ver;
        string Fw_Web_Des_cn;
        string Fw_Web_Des_en;
        string Fw_Web_Path;
        string Fw_Web_Xml;
        BackgroundWorker bw_GetFirmwareInf;
        public BackgroundWorker bw_UpdateFirmware;
        string Dev_NameString;
        /// <summary>
        /// Resolves two levels in the XML. The FwPath under the root/Dev_NameString node gives the
        /// download path. The FwDes text there names a sibling node under the root whose Ver,
        /// Des_en and Des_cn are read. For example, Dev_NameString "AB_2_5" looks up
        /// root/AB_2_5/FwPath.
        /// </summary>
        private void DecodeFwInf(string xmlstr)
        {
            try
            {
                XmlDocument x = new XmlDocument();
                x.LoadXml(xmlstr);
                string struct_path = "/SharkFcFw/" + Dev_NameString;          
                Fw_Web_Path = x.SelectSingleNode(struct_path+"/FwPath").InnerText;
                struct_path = "/SharkFcFw/" + x.SelectSingleNode(struct_path+"/FwDes").InnerText;
                Fw_Web_Ver = x.SelectSingleNode(struct_path+"/Ver").InnerText;
                Fw_Web_Des_en = x.SelectSingleNode(struct_path+"/Des_en").InnerText;
                Fw_Web_Des_cn = x.SelectSingleNode(struct_path+"/Des_cn").InnerText;
            }
            catch (Exception)
            {
                // Any parse failure or missing node lands here. It clears the path and sets both
                // descriptions to the LS_NoFw resource text, but Fw_Web_Ver keeps its old value.
                Fw_Web_Path = null;
                Fw_Web_Des_cn = Application.Current.Resources.MergedDictionaries[0]["LS_NoFw"].ToString();
                Fw_Web_Des_en = Application.Current.Resources.MergedDictionaries[0]["LS_NoFw"].ToString();
            }
        }




        private void bw_GetFwInfCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Runs on the UI thread once the worker finishes, so the text box can be set here.
                // Only the English description is shown.
                tb_fw_web.Text = Fw_Web_Des_en;
            }
            catch (Exception ex)
            {
                tb_fw_web.Text = ex.ToString();
            }
        }
        /// <summary>
        /// Runs on a worker thread. GetTxtByURL returns an empty string on failure, so DecodeFwInf
        /// then takes its failure path.
        /// </summary>
        private void bw_GetFirmwareInformation(object sender, DoWorkEventArgs e)
        {
            string InfURL = "https://www.firmware-host.example/upload/FwInf_V2.txt";

            Fw_Web_Xml = GetTxtByURL(InfURL);
            DecodeFwInf(Fw_Web_Xml);
        }

        private void bw_UpdateFw_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            Progressbar1.Value = e.ProgressPercentage;
        }
        private void bw_UpdateFw_Completed(object sender, RunWorkerCompletedEventArgs e)
        {
        }
        private void CallBack_ProgressChanged(int Progress)
        {
            bw_UpdateFirmware.ReportProgress(Progress);
        }
        /// <summary>
        /// Runs on the worker thread, so progress goes through ReportProgress to reach the progress
        /// bar.
        /// </summary>
        private void bw_UpdateFw_DoWork(object sender, DoWorkEventArgs e)
        {


            string szFile = System.IO.Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName) + @"\Fw.sfw";
            try
            {
                WebRequest RequestWeb;
                // A path that is not https, or is null, throws inside the try. The catch then
                // shows the message and ends the update before any flashing starts.
                if (new Uri(Fw_Web_Path).Scheme != Uri.UriSchemeHttps)
                    throw new WebException("firmware path is not https: " + Fw_Web_Path);
                RequestWeb = HttpWebRequest.Create(Fw_Web_Path);
                RequestWeb.Timeout = 5000;

                HttpWebResponse response = (HttpWebResponse)RequestWeb.GetResponse();
                Stream streamResponse = response.GetResponseStream();
                int Length;
                int offsetx;
                // The whole file is buffered in memory at the size given by ContentLength, then
                // filled 2048 bytes at a time.
                byte[] byteBuffer1 = new byte[response.ContentLength];
                byte[] byteBuffer = new byte[2048];

                //读取Web信息流文件  

                offsetx = 0;
                do
                {
                    Length = streamResponse.Read(byteBuffer, 0, byteBuffer.Length);


                    if (Length > -1)
                    {
                        Array.Copy(byteBuffer, 0, byteBuffer1, offsetx, Length);
                        offsetx += Length;
                        // The download fills only the first tenth of the bar. Half the file
                        // reports 5, and the full file reports 10.
                        double temp = ((double)offsetx / byteBuffer1.Length) * 100;
                        temp = temp / 10;
                        bw_UpdateFirmware.ReportProgress((int)temp);
                    }
                } while (Length > 0);
                streamResponse.Close();
                File.WriteAllBytes(szFile, byteBuffer1);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return;
            }
            // Flashing starts only after the file is saved. From then on, mFirmware reports
            // progress through CallBack_ProgressChanged into the same worker.
            SGlobalVariable.mFirmware.BinFilePatch = szFile;
            SGlobalVariable.mFirmware.ReportProgress = CallBack_ProgressChanged;
            SGlobalVariable.mFirmware.UpgradeByHid();
        }


        #endregion

        public Page_Firmware()
        {
            InitializeComponent();
        }

        public void ShowParameter(bool SaveReq, ref SGlobalVariable.tSimpleFcParameter par,ref SGlobalVariable.tSimpleFcParameter pCom)
        {
            byte VerHw;//硬件版本
            byte VerMid;//机型版本
            VerHw = par.Ver_hw;
            VerMid = par.Ver_mid;
            // Firmware shows as version and build time, hardware as hardware and model version.
            // Flight time is divided by 60 and shown with one decimal plus "min".
            L_FW.Content = par.Ver_fw.ToString()+"."+par.BuildTime.ToString();
            l_HW.Content = VerHw + "." + VerMid;
            L_FT.Content = (par.FlyTime/60).ToString("F1")+"min";
            // ProductName bytes are decoded with the system default encoding, and the text is cut
            // at the first '\0'.
            string name = System.Text.Encoding.Default.GetString(par.ProductName, 0, par.ProductName.Length);
            name = name.Remove(name.IndexOf('\0'));
            L_DEV_Name.Content = name+","+par.DevId.ToString();
            // Builds the XML node name used by DecodeFwInf, for example "AB_2_5" for name "AB",
            // hardware 2 and model 5.
            Dev_NameString = name + "_" + VerHw + "_" + VerMid;
            L_OSD.Content = pCom.OsdVer.ToString();
            // The high bit of OsdUpdatePre marks an OSD update, and the low seven bits give its
            // number. For example, 0x83 appends "update:3".
            if ((pCom.OsdUpdatePre & 0x80) > 0)
            {
                L_OSD.Content += "----------update:" + (pCom.OsdUpdatePre & 0x7f);
            }

            // The worker is created once and reused. The IsBusy check skips a new lookup while one
            // is still running.
            if (bw_GetFirmwareInf == null)
            {
                bw_GetFirmwareInf = new BackgroundWorker();
                bw_GetFirmwareInf.WorkerSupportsCancellation = true;
                bw_GetFirmwareInf.WorkerReportsProgress = true;
                bw_GetFirmwareInf.DoWork += bw_GetFirmwareInformation;
                bw_GetFirmwareInf.RunWorkerCompleted += bw_GetFwInfCompleted;
            }
            if (!bw_GetFirmwareInf.IsBusy)
                bw_GetFirmwareInf.RunWorkerAsync();
        }
        public void GetParameter(ref SGlobalVariable.tSimpleFcParameter par, ref SGlobalVariable.tSimpleFcParameter pCom)
        {
        }

        private void Button_Click_UpdateFw(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Application.Current.Resources.MergedDictionaries[0]["Str_Public_UpdatefwConfirm"].ToString(), "update firmware", MessageBoxButton.YesNo, MessageBoxImage.Question) ==MessageBoxResult.No)
                return;
            
            // Created once on first use. A click during a running update does nothing.
            if (bw_UpdateFirmware == null)
            {
                bw_UpdateFirmware = new BackgroundWorker();
                bw_UpdateFirmware.WorkerSupportsCancellation = true;
                bw_UpdateFirmware.WorkerReportsProgress = true;
                bw_UpdateFirmware.DoWork += bw_UpdateFw_DoWork;
                bw_UpdateFirmware.RunWorkerCompleted += bw_UpdateFw_Completed;
                bw_UpdateFirmware.ProgressChanged += bw_UpdateFw_ProgressChanged;
            }
            if (!bw_UpdateFirmware.IsBusy)
            {
                bw_UpdateFirmware.RunWorkerAsync();
            }

        }

        private void Button_Click_UpdateOsd(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Application.Current.Resources.MergedDictionaries[0]["Str_Public_UpdateOsdConfirm"].ToString(), "update osd", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                return;
            byte[] TxBuffer = new byte[1];

            // Requests the OSD update with a single zeroed byte and 0 as the last argument.
            SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref TxBuffer, SGlobalVariable.CI_UpdateOsd, 0);

        }
        /// <summary>
        /// Fetches the whole body as text with a 5-second timeout. Any exception returns an empty
        /// string instead of throwing.
        /// </summary>
        private string GetTxtByURL(string Host)
        {
            string ret = "";

            try
            {

                WebRequest RequestWeb;
                RequestWeb = HttpWebRequest.Create(Host);
                RequestWeb.Timeout = 5000;
                HttpWebResponse response = (HttpWebResponse)RequestWeb.GetResponse();
                Stream streamResponse = response.GetResponseStream();
          

                StreamReader reader = new StreamReader(streamResponse, System.Text.Encoding.Default);
                ret = reader.ReadToEnd();

                streamResponse.Close();
                reader.Close();
            }
            catch (Exception)
            {
                return "";
            }
            return ret;
        }
    }
}
