// Stand-in for the flight controller, for the tests: it is not part of the program.
// A Stream that HidUsbCommunication.Open(Stream) takes in place of HidSharp's HidStream, with the same
// 65-byte reports (report id 0, a count byte, frame bytes 0xAA 0x55 cmd len data... sum). It answers from
// its own parameter block and record data as the controller would.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using FlightTools_V2;
using RendaRo;

namespace FlightToolsV2.Tests
{
    /// <summary>
    /// 飞控替身: 应答实时数据、参数读写、恢复默认和固件升级
    /// </summary>
    public class FlightControllerStandIn : Stream
    {
        public const string Name = "SharkFC";

        public SGlobalVariable.tSimpleFcParameter Parameter = Defaults();
        public SGlobalVariable.tRecordData_little RecordData = new SGlobalVariable.tRecordData_little { RcInput = new Int16[8] };
        /// <summary>
        /// 正在测试的电机(100: 无)
        /// </summary>
        public byte MotorTest = 100;
        /// <summary>
        /// 收到的固件
        /// </summary>
        public byte[] FirmwareImage;

        private readonly Queue<byte[]> mReports = new Queue<byte[]>();
        private readonly List<byte> mFrame = new List<byte>();
        private bool mClosed;

        public static SGlobalVariable.tSimpleFcParameter Defaults()
        {
            SGlobalVariable.tSimpleFcParameter par = new SGlobalVariable.tSimpleFcParameter();
            par.ParVar.Gain_Gyro_pitch = 40;
            par.ParVar.Gain_Gyro_roll = 40;
            par.ParVar.Gain_Gyro_yaw = 50;
            par.ParVar.Gain_Attitude = 60;
            par.ParVar.Gain_Altitude = 70;
            par.ParVar.Gain_Position = 80;
            par.ParVar.AlarmVoltage = 105;
            par.ParVar.LandVoltage = 100;
            par.ParVar.MaxFlySpeed = 60;
            par.ParVar.MotorMixMap = new sbyte[32];
            par.ParVar.ModeCtrMap = new byte[] { 1, 2, 4, 0x20, 0x40 };
            par.Ver_hw = 2;
            par.Ver_mid = 1;
            par.Ver_fw = 105;
            par.ProductName = new byte[16];
            Encoding.ASCII.GetBytes(Name).CopyTo(par.ProductName, 0);
            par.DevId = 12345;
            par.BatteryVoltage = 118;
            return par;
        }

        /// <summary>
        /// Takes the frame byte count from buffer[offset + 1] and ignores count, whereas HidSharp's
        /// HidStream writes count bytes as one report.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (mFrame)
            {
                for (int i = 0; i < buffer[offset + 1]; i++)
                    mFrame.Add(buffer[offset + 2 + i]);
                while (mFrame.Count > 0 && mFrame[0] != 0xAA)
                    mFrame.RemoveAt(0);
                if (mFrame.Count < 4 || mFrame.Count < mFrame[3] + 5)
                    return;
                int len = mFrame[3];
                byte sum = 0;
                for (int i = 2; i < len + 4; i++)
                    sum += mFrame[i];
                byte cmd = mFrame[2];
                byte[] data = mFrame.GetRange(4, len).ToArray();
                bool good = mFrame[1] == 0x55 && mFrame[len + 4] == sum;
                mFrame.RemoveRange(0, len + 5);
                if (good)
                    Answer(cmd, data);
            }
        }

        private void Answer(byte cmd, byte[] data)
        {
            if (cmd == SGlobalVariable.CI_GetRecData)
                Send(cmd, ParameterLogic.StrutsToBytes(RecordData, RecordData.GetType()));
            else if (cmd == SGlobalVariable.CI_SimplePram1)
            {
                if (data[0] == 0)
                    MotorTest = data[2];
                else
                    Parameter.ParVar = (SGlobalVariable.tParVar)ParameterLogic.BytesToStruts(data, 2, typeof(SGlobalVariable.tParVar));
                byte[] block = ParameterLogic.StrutsToBytes(Parameter, Parameter.GetType());
                byte[] answer = new byte[block.Length + 2];
                answer[0] = data[0];
                answer[1] = SGlobalVariable.ToolsVersion;
                block.CopyTo(answer, 2);
                Send(cmd, answer);
            }
            else if (cmd == SGlobalVariable.CI_RecoverSys)
                Parameter = Defaults();
            else if (cmd == SGlobalVariable.CI_UpdateFw)
                Send(cmd, new byte[] { data[0], UpdateFw(data) });
        }

        private byte UpdateFw(byte[] data)
        {
            UInt32 value = BitConverter.ToUInt32(data, 1);
            if (data[0] == 0)
                FirmwareImage = new byte[value];
            else if (data[0] == 1)
                Array.Copy(data, 5, FirmwareImage, (int)value, data.Length - 5);
            else
            {
                UInt32 sum = 0;
                foreach (byte b in FirmwareImage)
                    sum += b;
                return (byte)(sum == value ? 0 : 1);
            }
            return 0;
        }

        private void Send(byte cmd, byte[] data)
        {
            List<byte> frame = new List<byte> { 0xAA, 0x55, cmd, (byte)data.Length };
            frame.AddRange(data);
            byte sum = 0;
            for (int i = 2; i < frame.Count; i++)
                sum += frame[i];
            frame.Add(sum);
            lock (mReports)
            {
                for (int pos = 0; pos < frame.Count; pos += 63)
                {
                    byte[] report = new byte[65];
                    report[1] = (byte)Math.Min(63, frame.Count - pos);
                    frame.CopyTo(pos, report, 2, report[1]);
                    mReports.Enqueue(report);
                }
                Monitor.PulseAll(mReports);
            }
        }

        /// <summary>
        /// Blocks with no timeout until a report is queued or Close runs, whereas HidSharp's
        /// HidStream throws TimeoutException once its ReadTimeout passes.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (mReports)
            {
                while (mReports.Count == 0 && !mClosed)
                    Monitor.Wait(mReports);
                if (mClosed)
                    return 0;
                byte[] report = mReports.Dequeue();
                Array.Copy(report, 0, buffer, offset, report.Length);
                return report.Length;
            }
        }

        public override void Close()
        {
            lock (mReports)
            {
                mClosed = true;
                Monitor.PulseAll(mReports);
            }
            base.Close();
        }

        public override bool CanRead { get { return true; } }
        public override bool CanSeek { get { return false; } }
        public override bool CanWrite { get { return true; } }
        public override long Length { get { throw new NotSupportedException(); } }
        public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
        public override void SetLength(long value) { throw new NotSupportedException(); }
    }
}
