/*
 * Keeps two copies of a flight-controller parameter structure, one edited locally and one last
 * reported by the device over the USB serial link, and moves them between the device and the UI.
 * ReadParameter sends a read request, and the reply arrives in Evnet_IsReceiveEvent, which
 * unmarshals the payload into com_Parameter, fills tmp_Parameter on the first reply after a
 * request, compares the two byte by byte, updates a status label and passes both to the UI through
 * UpdateParamterToUI. A 500 ms timer lets the UI push its edits into tmp_Parameter through
 * UpdateParamterFromUI. WriteParameter marshals tmp_Parameter and sends it back with the write
 * command byte.
 */
using System;
using RendaRo;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Windows.Controls;
/// <summary>
/// 参数读写逻辑
/// </summary>
namespace FlightTools_V2
{
    class ParameterLogic
    {

        /// <summary>
        /// Local working copy: the UI edits it, and WriteParameter sends it.
        /// </summary>
        RendaRo.SGlobalVariable.tSimpleFcParameter tmp_Parameter;
        /// <summary>
        /// Mirror of the structure last received from the device.
        /// </summary>
        RendaRo.SGlobalVariable.tSimpleFcParameter com_Parameter;

        DispatcherTimer TimeCom1;

        /// <summary>
        /// While true, the next valid reply also overwrites the local copy. It starts true so that
        /// the first reply fills tmp_Parameter.
        /// </summary>
        public Boolean RequrestParameter = true;
        /// <summary>
        /// Set by CompareData when the local and device copies differ, and handed to both UI
        /// callbacks.
        /// </summary>
        public Boolean ReqSave = false;

        public Label L_State_MsgOut = null;
        public ParameterLogic()
        {
            TimeCom1 = new DispatcherTimer();
            TimeCom1.Interval = new TimeSpan(0, 0, 0, 0, 500);
            // The timer starts as soon as the object is built. Its ticks run on the dispatcher
            // thread that created it.
            TimeCom1.IsEnabled = true;
            TimeCom1.Tick += new EventHandler(timer_Tick_2HZ);
            tmp_Parameter = new SGlobalVariable.tSimpleFcParameter();
        }

        public event TimeCallEventHandler UpdateParamterToUI;
        public event TimeCallEventHandler UpdateParamterFromUI;

        private void timer_Tick_2HZ(object sender, EventArgs e)
        {

            if (UpdateParamterFromUI != null)
                UpdateParamterFromUI(ReqSave, ref tmp_Parameter, ref com_Parameter);

            // After a link failure the local copy is reloaded from the next reply instead of being
            // compared with possibly stale data.
            if (SGlobalVariable.mUsbCommunication.IsLinkFail)
            {
                ReqSave = false;
                RequrestParameter = true;
            }
        }

        /// <summary>
        /// 串口数据接收处理
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="databuf"></param>
        /// <param name="datalen"></param>
        public void Evnet_IsReceiveEvent(byte cmd, ref byte[] databuf, int datalen)
        {
            if (cmd == SGlobalVariable.CI_SimplePram1)
            {
                // Byte 1 carries the device's tool version, which must equal ours for the struct
                // layout to match. The struct payload starts at byte 2.
                if (databuf[1] == SGlobalVariable.ToolsVersion)
                {
                    com_Parameter = (RendaRo.SGlobalVariable.tSimpleFcParameter)BytesToStruts(databuf, 2, com_Parameter.GetType());
                    if (RequrestParameter)
                    {
                        RequrestParameter = false;
                        tmp_Parameter = (RendaRo.SGlobalVariable.tSimpleFcParameter)BytesToStruts(databuf, 2, tmp_Parameter.GetType());
                    }

                    // True means the local edits differ from the device's values, so a
                    // save-request message is shown. Otherwise the read succeeded and a
                    // timestamped message is shown.
                    if (CompareData())
                    {
                        if (L_State_MsgOut != null)
                            L_State_MsgOut.Content = App.Current.Resources.MergedDictionaries[0]["LS_SaveRequest"].ToString();
                    }
                    else
                    {
                        if (L_State_MsgOut != null)
                            L_State_MsgOut.Content = DateTime.Now.ToLongTimeString() + " " + App.Current.Resources.MergedDictionaries[0]["LS_ReadOk"].ToString();
                    }
                    // Byte 0 equal to 1 marks the reply to a write. Each later assignment
                    // overwrites the label, so the sensor error (0x40) wins over the magnetic
                    // error (0x80), which wins over the save and read messages.
                    if (databuf[0] == 1)

                    {
                        if (L_State_MsgOut != null)
                            L_State_MsgOut.Content = DateTime.Now.ToLongTimeString() + " " + App.Current.Resources.MergedDictionaries[0]["LS_SaveOk"].ToString();
                    }
                    if (L_State_MsgOut != null)
                    {
                        Int32 ss = com_Parameter.State2;
                        if ((ss & 0x80) > 0)
                            L_State_MsgOut.Content = DateTime.Now.ToLongTimeString() + " " + App.Current.Resources.MergedDictionaries[0]["LS_MagneticErr"].ToString();
                        if ((ss & 0x40) > 0)
                            L_State_MsgOut.Content = DateTime.Now.ToLongTimeString() + " " + App.Current.Resources.MergedDictionaries[0]["LS_SensorErr"].ToString();
                    }
                }
                else
                {
                    // The device version is shown divided by 10 with one decimal, so a version
                    // byte of 23 appears as "2.3".
                    if (L_State_MsgOut != null)
                        L_State_MsgOut.Content = DateTime.Now.ToLongTimeString() + " " + App.Current.Resources.MergedDictionaries[0]["LS_ToolsVerErr"].ToString() + (databuf[1] / 10.0).ToString("F1");
                    ReqSave = false;
                }


                // This runs even after a version mismatch. If the UI returns false, the next reply
                // reseeds the local copy.
                if (UpdateParamterToUI != null)
                {
                    if (!UpdateParamterToUI(ReqSave, ref tmp_Parameter, ref com_Parameter))
                        RequrestParameter = true;
                }
            }

        }
        /// <summary>
        /// 读取电调参数
        /// </summary>
        public void ReadParameter(byte TestMotorNum)
        {
            // A read frame is 3 bytes: command 0, tool version and motor number.
            byte[] databuf = new byte[3];
            //读取命令
            databuf[0] = 0x00;
            //当前上位机程序的版本
            databuf[1] = SGlobalVariable.ToolsVersion;
            databuf[2] = TestMotorNum;

            SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref databuf, SGlobalVariable.CI_SimplePram1, 3);
        }
        /// <summary>
        /// 写电调参数
        /// </summary>
        public void WriteParameter()
        {
            byte[] tmpbuf = StrutsToBytes(tmp_Parameter, tmp_Parameter.GetType());
            // A write frame is command 1, tool version, then the marshalled struct, so its length
            // is the struct size plus 2.
            byte[] databuf = new byte[tmpbuf.Length + 2];
            databuf[0] = 0x01;
            //当前上位机程序的版本
            databuf[1] = SGlobalVariable.ToolsVersion;

            Array.Copy(tmpbuf, 0, databuf, 2, tmpbuf.Length);
            SGlobalVariable.mUsbCommunication.SenderPackToUsart(ref databuf, SGlobalVariable.CI_SimplePram1, databuf.Length);

        }

        public delegate Boolean TimeCallEventHandler(Boolean SaveReq, ref RendaRo.SGlobalVariable.tSimpleFcParameter pLoc, ref RendaRo.SGlobalVariable.tSimpleFcParameter pCom);
        /// <summary>
        /// 结构体和byte数组相互转换
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="index"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public static object BytesToStruts(byte[] bytes, int index, Type type)
        {
            // Copies size bytes from index into a temporary unmanaged block, marshals them into a
            // boxed structure and frees the block. Returns null when the struct is larger than the
            // whole array.
            int size = Marshal.SizeOf(type);
            if (size > bytes.Length)
            {
                return null;
            }
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            Marshal.Copy(bytes, index, structPtr, size);
            object obj = Marshal.PtrToStructure(structPtr, type);
            Marshal.FreeHGlobal(structPtr);
            return obj;
        }
        /// <summary>
        /// 结构体转byte数组
        /// </summary>
        /// <param name="obj">要转换的结构体</param>
        /// <returns></returns>
        public static byte[] StrutsToBytes(object obj, Type type)
        {
            // Reverse of BytesToStruts: marshals the structure into unmanaged memory, then copies
            // exactly Marshal.SizeOf(type) bytes out.
            int size = Marshal.SizeOf(type);
            byte[] bytes = new byte[size];
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将结构体拷到分配好的内存空间  
            Marshal.StructureToPtr(obj, structPtr, true);
            //从内存空间拷到byte数组  
            Marshal.Copy(structPtr, bytes, 0, size);
            //释放内存空间  
            Marshal.FreeHGlobal(structPtr);
            return bytes;
        }

        /// <summary>
        /// 比较两个结构体是否存在差异
        /// </summary>
        /// <returns></returns>
        public Boolean CompareData()
        {
            // Only the ParVar member is compared, so status fields such as State2 never trigger a
            // save request. Both arrays come from the same type, so their lengths match.
            Byte[] com_database = StrutsToBytes(com_Parameter.ParVar, com_Parameter.ParVar.GetType());
            Byte[] tmp_database = StrutsToBytes(tmp_Parameter.ParVar, tmp_Parameter.ParVar.GetType());
            // The flag is reset on each call, so it reflects only the latest comparison. The loop
            // stops at the first differing byte.
            ReqSave = false;
            for (int i = 0; i < tmp_database.Length; i++)
            {
                if (tmp_database[i] != com_database[i])
                {
                    ReqSave = true;
                    return true;
                }
            }
            return false;
        }
    }
}
