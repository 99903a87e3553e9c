/*
 * Carries framed commands between the program and the flight controller over a HID stream.
 * SenderPackToUsart wraps data in 0xAA 0x55, command, length, data and an 8-bit sum, then splits
 * the frame across 65-byte reports. A background thread started by Open reads reports and feeds
 * their bytes to ReceiveByte, which rebuilds frames, checks the sum and raises ReceiveEvent.
 * mStream is the shared link: Open sets it, Close clears it when reading ends or a write fails,
 * and a device-change message reopens the device only while mStream is null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using HidSharp;

namespace RendaRo
{
    /// <summary>
    /// 通过USB HID与飞控通信
    /// 帧格式: 0xAA 0x55 cmd len data... sum, 按65字节的报告收发(报告号0, 字节数, 最多63个帧字节)
    /// </summary>
    public class HidUsbCommunication
    {
        public const int VendorId = 0x0483;
        public const int ProductId = 0x5750;
        private const int ReportLength = 65;
        private const int WM_DEVICECHANGE = 0x0219;

        public delegate void Evnet_ReceiveEvent(byte cmd, byte[] databuf, int datalen);
        /// <summary>
        /// 收到校验正确的数据帧, 在读线程上触发
        /// </summary>
        public event Evnet_ReceiveEvent ReceiveEvent;

        private Stream mStream;
        private DateTime mLastFrameTime = DateTime.MinValue;

        /// <summary>
        /// 未连接或1秒内没有收到正确的数据帧
        /// </summary>
        public bool IsLinkFail
        {
            // Open resets mLastFrameTime to MinValue, so a fresh link reports failure until its
            // first good frame arrives.
            get { return mStream == null || (DateTime.Now - mLastFrameTime).TotalMilliseconds > 1000; }
        }

        /// <summary>
        /// 监听窗口消息, 设备插入时重新连接
        /// </summary>
        public void Init(Window window)
        {
            HwndSource source = PresentationSource.FromVisual(window) as HwndSource;
            if (source != null)
                source.AddHook(new HwndSourceHook(WndProc));
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Any device-change message triggers a search; the message is never marked handled.
            if (msg == WM_DEVICECHANGE && mStream == null)
                Open();
            return IntPtr.Zero;
        }

        /// <summary>
        /// 查找并打开飞控
        /// </summary>
        public void Open()
        {
            HidDevice device = DeviceList.Local.GetHidDeviceOrNull(VendorId, ProductId);
            HidStream stream;
            // If no matching device exists or it cannot be opened, nothing changes.
            if (device != null && device.TryOpen(out stream))
            {
                // With an infinite timeout, the read thread waits between frames instead of
                // failing, since ReadThread treats any read error as a closed link.
                stream.ReadTimeout = Timeout.Infinite;
                Open(stream);
            }
        }

        /// <summary>
        /// 在已打开的流上通信, 启动读线程
        /// </summary>
        public void Open(Stream stream)
        {
            mLastFrameTime = DateTime.MinValue;
            mStream = stream;
            Thread thread = new Thread(ReadThread);
            thread.IsBackground = true;
            thread.Start(stream);
        }

        private void Close(Stream stream)
        {
            // mStream is cleared only if it still refers to this stream, so an old read thread
            // that ends cannot discard a newer link.
            if (mStream == stream)
                mStream = null;
            stream.Close();
        }

        /// <summary>
        /// 打包并发送数据
        /// </summary>
        public void SenderPackToUsart(ref byte[] databuf, byte cmd, int len)
        {
            Stream stream = mStream;
            if (stream == null)
                return;
            byte[] frame = new byte[len + 5];
            frame[0] = 0xAA;
            frame[1] = 0x55;
            frame[2] = cmd;
            frame[3] = (byte)len;
            // The sum covers cmd, len and data but not the header, truncated to 8 bits; for
            // example, cmd 0x07, len 5 and data 0,10,0,0,0 give 0x16.
            byte sum = (byte)(cmd + len);
            for (int i = 0; i < len; i++)
            {
                frame[4 + i] = databuf[i];
                sum += databuf[i];
            }
            frame[len + 4] = sum;
            try
            {
                // The lock keeps the reports of one frame in order when several threads send.
                lock (stream)
                {
                    // Each report carries up to 63 frame bytes after the report id and count. The
                    // 58-byte frame of a full firmware pack fits in one report, while a 70-byte
                    // frame goes out as 63 then 7 bytes.
                    for (int pos = 0; pos < frame.Length; pos += ReportLength - 2)
                    {
                        byte[] report = new byte[ReportLength];
                        report[1] = (byte)Math.Min(ReportLength - 2, frame.Length - pos);
                        Array.Copy(frame, pos, report, 2, report[1]);
                        stream.Write(report, 0, ReportLength);
                    }
                }
            }
            catch (Exception)
            {
                // The caller sees no error; a waiting Firmware step simply times out.
                Close(stream);
            }
        }

        /// <summary>
        /// 读线程: 把报告中的字节组成数据帧
        /// </summary>
        private void ReadThread(object obj)
        {
            Stream stream = (Stream)obj;
            byte[] report = new byte[ReportLength];
            List<byte> frame = new List<byte>();
            while (true)
            {
                int count;
                try
                {
                    count = stream.Read(report, 0, ReportLength);
                }
                catch (Exception)
                {
                    // A read error is treated like the end of the stream.
                    count = 0;
                }
                if (count <= 0)
                    break;
                // Only the count in byte 1 is used, capped by the bytes actually read, so report
                // padding is skipped.
                for (int i = 2; i < count && i < report[1] + 2; i++)
                    ReceiveByte(frame, report[i]);
            }
            Close(stream);
        }

        private void ReceiveByte(List<byte> frame, byte b)
        {
            frame.Add(b);
            // Resyncs on a bad header byte but keeps a 0xAA as a possible new start, so the bytes
            // AA AA 55 still begin a frame at the second AA.
            if ((frame.Count == 1 && b != 0xAA) || (frame.Count == 2 && b != 0x55))
            {
                frame.Clear();
                if (b == 0xAA)
                    frame.Add(b);
                return;
            }
            // A frame needs 5 + len bytes: the header, cmd, len, the data and the sum.
            if (frame.Count < 4 || frame.Count < frame[3] + 5)
                return;
            byte sum = 0;
            for (int i = 2; i < frame.Count - 1; i++)
                sum += frame[i];
            byte cmd = frame[2];
            int len = frame[3];
            byte[] databuf = frame.GetRange(4, len).ToArray();
            // The buffer is cleared before the sum test, so a bad frame is dropped whole and
            // decoding restarts at the next byte.
            frame.Clear();
            if (sum != b)
                return;
            mLastFrameTime = DateTime.Now;
            // Runs on the read thread, so handlers that touch WPF controls must dispatch to the UI
            // thread.
            Evnet_ReceiveEvent handler = ReceiveEvent;
            if (handler != null)
                handler(cmd, databuf, len);
        }
    }
}
