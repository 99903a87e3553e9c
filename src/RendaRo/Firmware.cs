/*
 * Sends a firmware image to the flight controller as a series of CI_UpdateFw commands over the
 * shared HID link, and stops at the first missing or bad answer. UpgradeByHid reads the whole file
 * and sums its bytes. It then sends a start step with the length, data steps of up to 48 bytes
 * each tagged with their offset, and an end step carrying the sum. SendStep waits on mAnswerEvent,
 * which the receive handler sets from the HID read thread after storing the answered step and
 * state.
 */
using System;
using System.IO;
using System.Threading;

namespace RendaRo
{
    /// <summary>
    /// 通过USB HID升级飞控固件
    /// 命令 CI_UpdateFw: 开始(0, 长度), 数据(1, 偏移, 最多48字节), 结束(2, 累加和), 每步的应答为(步骤, 状态 0:正确)
    /// </summary>
    public class Firmware
    {
        private const byte StepStart = 0;
        private const byte StepData = 1;
        private const byte StepEnd = 2;
        private const int PackSize = 48;
        private const int AnswerTimeout = 1000;

        public delegate void ReportProgressHandler(int Progress);

        /// <summary>
        /// 固件文件路径
        /// </summary>
        public string BinFilePatch;
        /// <summary>
        /// 进度回调(10-100%)
        /// </summary>
        public ReportProgressHandler ReportProgress;

        private AutoResetEvent mAnswerEvent = new AutoResetEvent(false);
        private byte mAnswerStep;
        private byte mAnswerState;

        /// <summary>
        /// 升级固件, 任何一步没有应答或应答错误即停止
        /// </summary>
        public bool UpgradeByHid()
        {
            // Throws before the handler is attached if the path is null or the file cannot be
            // read.
            byte[] bin = File.ReadAllBytes(BinFilePatch);
            UInt32 sum = 0;
            foreach (byte b in bin)
                sum += b;

            HidUsbCommunication usb = SGlobalVariable.mUsbCommunication;
            usb.ReceiveEvent += Evnet_IsReceiveEvent;
            try
            {
                // An empty file still sends a start step with length 0 and an end step with sum 0,
                // because the loop is skipped.
                if (!SendStep(usb, StepStart, (UInt32)bin.Length, bin, 0, 0))
                    return false;
                Progress(10);
                for (int offset = 0; offset < bin.Length; offset += PackSize)
                {
                    int len = Math.Min(PackSize, bin.Length - offset);
                    if (!SendStep(usb, StepData, (UInt32)offset, bin, offset, len))
                        return false;
                    // Maps data progress into 10–99; for example, a 100-byte file reports 52, 95
                    // and 99 after its three packs.
                    Progress(10 + 89 * (offset + len) / bin.Length);
                }
                if (!SendStep(usb, StepEnd, sum, bin, 0, 0))
                    return false;
                Progress(100);
                return true;
            }
            finally
            {
                // Runs on every exit, including early false returns, so handlers from several
                // upgrades never pile up on the shared link.
                usb.ReceiveEvent -= Evnet_IsReceiveEvent;
            }
        }

        private void Progress(int percent)
        {
            if (ReportProgress != null)
                ReportProgress(percent);
        }

        private bool SendStep(HidUsbCommunication usb, byte step, UInt32 value, byte[] bin, int offset, int len)
        {
            byte[] databuf = new byte[5 + len];
            databuf[0] = step;
            BitConverter.GetBytes(value).CopyTo(databuf, 1);
            Array.Copy(bin, offset, databuf, 5, len);
            // Reset comes first so that an answer left over from an earlier step cannot end this
            // wait at once.
            mAnswerEvent.Reset();
            usb.SenderPackToUsart(ref databuf, SGlobalVariable.CI_UpdateFw, databuf.Length);
            // Fails on a 1 s timeout, on an answer for another step, or on a nonzero state.
            return mAnswerEvent.WaitOne(AnswerTimeout) && mAnswerStep == step && mAnswerState == 0;
        }

        private void Evnet_IsReceiveEvent(byte cmd, byte[] databuf, int datalen)
        {
            if (cmd != SGlobalVariable.CI_UpdateFw || datalen < 2)
                return;
            mAnswerStep = databuf[0];
            mAnswerState = databuf[1];
            mAnswerEvent.Set();
        }
    }
}
