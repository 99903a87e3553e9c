using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using FlightTools_V2;
using RendaRo;
using Xunit;

namespace FlightToolsV2.Tests
{
    /// <summary>
    /// 通过飞控替身测试与飞控通信的功能
    /// </summary>
    [Collection("FlightController")]
    public class FlightControllerTests : IDisposable
    {
        private readonly FlightControllerStandIn mController = new FlightControllerStandIn();
        private readonly HidUsbCommunication mUsb = SGlobalVariable.mUsbCommunication;

        public FlightControllerTests()
        {
            mUsb.Open(mController);
        }

        public void Dispose()
        {
            mController.Close();
        }

        /// <summary>
        /// 发送请求, 等待同一命令的应答数据
        /// </summary>
        private byte[] Request(byte cmd, byte[] databuf, int len)
        {
            byte[] answer = null;
            ManualResetEvent received = new ManualResetEvent(false);
            HidUsbCommunication.Evnet_ReceiveEvent handler = delegate (byte c, byte[] data, int datalen)
            {
                // The null check keeps only the first answer with this command, so later frames
                // with the same command cannot overwrite it.
                if (c == cmd && answer == null)
                {
                    answer = data;
                    received.Set();
                }
            };
            // The handler is subscribed before sending, so an answer that arrives quickly is not
            // lost.
            mUsb.ReceiveEvent += handler;
            mUsb.SenderPackToUsart(ref databuf, cmd, len);
            // On a 2000 ms timeout the method returns null, and the calling test then fails when
            // it uses the result.
            received.WaitOne(2000);
            mUsb.ReceiveEvent -= handler;
            return answer;
        }

        private byte[] ReadParameter()
        {
            return Request(SGlobalVariable.CI_SimplePram1, new byte[] { 0x00, SGlobalVariable.ToolsVersion, 100 }, 3);
        }

        private static SGlobalVariable.tSimpleFcParameter ToParameter(byte[] databuf)
        {
            // The struct starts at offset 2, after the mode byte and the version that the answer
            // echoes.
            return (SGlobalVariable.tSimpleFcParameter)ParameterLogic.BytesToStruts(databuf, 2, typeof(SGlobalVariable.tSimpleFcParameter));
        }

        [Fact]
        public void LiveDataComesBackAsRecordData()
        {
            SGlobalVariable.tRecordData_little set = new SGlobalVariable.tRecordData_little { RcInput = new Int16[8], GyroX = 123, Compass = 3599 };
            set.RcInput[0] = -80;
            set.RcInput[7] = 4;
            mController.RecordData = set;

            // Length 0 sends the command with no payload, and the one-byte buffer is only a
            // placeholder.
            byte[] databuf = Request(SGlobalVariable.CI_GetRecData, new byte[1], 0);

            // Live data has no header bytes, so the struct is read from offset 0.
            SGlobalVariable.tRecordData_little rec = (SGlobalVariable.tRecordData_little)ParameterLogic.BytesToStruts(databuf, 0, typeof(SGlobalVariable.tRecordData_little));
            Assert.Equal(-80, rec.RcInput[0]);
            Assert.Equal(4, rec.RcInput[7]);
            Assert.Equal(123, rec.GyroX);
            Assert.Equal(3599, rec.Compass);
        }

        [Fact]
        public void ReadGivesTheControllersParameters()
        {
            byte[] databuf = ReadParameter();

            Assert.Equal(0, databuf[0]);
            Assert.Equal(SGlobalVariable.ToolsVersion, databuf[1]);
            SGlobalVariable.tSimpleFcParameter par = ToParameter(databuf);
            string name = Encoding.ASCII.GetString(par.ProductName);
            // ProductName is NUL-padded ASCII, so the text is cut at the first NUL before
            // comparing.
            Assert.Equal(FlightControllerStandIn.Name, name.Remove(name.IndexOf('\0')));
            Assert.Equal(50, par.ParVar.Gain_Gyro_yaw);
            Assert.Equal(12345u, par.DevId);
            Assert.Equal(100, mController.MotorTest);
        }

        [Fact]
        public void WriteStoresTheEditedParametersUntilDefaultsAreRestored()
        {
            SGlobalVariable.tSimpleFcParameter par = ToParameter(ReadParameter());
            par.ParVar.Gain_Gyro_pitch = 99;
            par.ParVar.ModeCtrMap[4] = 0x80;
            byte[] tmpbuf = ParameterLogic.StrutsToBytes(par, par.GetType());
            // The write packet is 0x01, then the version, then the struct bytes, the same layout
            // that ToParameter reads back.
            byte[] databuf = new byte[tmpbuf.Length + 2];
            databuf[0] = 0x01;
            databuf[1] = SGlobalVariable.ToolsVersion;
            Array.Copy(tmpbuf, 0, databuf, 2, tmpbuf.Length);

            byte[] answer = Request(SGlobalVariable.CI_SimplePram1, databuf, databuf.Length);

            Assert.Equal(1, answer[0]);
            Assert.Equal(99, ToParameter(answer).ParVar.Gain_Gyro_pitch);
            SGlobalVariable.tSimpleFcParameter next = ToParameter(ReadParameter());
            Assert.Equal(99, next.ParVar.Gain_Gyro_pitch);
            Assert.Equal(0x80, next.ParVar.ModeCtrMap[4]);

            byte[] test = new byte[1];
            // Defaults are restored without waiting for an answer, and the next read shows the
            // default pitch gain of 40.
            mUsb.SenderPackToUsart(ref test, SGlobalVariable.CI_RecoverSys, 0);
            Assert.Equal(40, ToParameter(ReadParameter()).ParVar.Gain_Gyro_pitch);
        }

        [Fact]
        public void FirmwareUpgradeSendsTheWholeFile()
        {
            byte[] bin = new byte[300];
            // Seed 1 makes the 300-byte image the same on every run.
            new Random(1).NextBytes(bin);
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, bin);
            List<int> progress = new List<int>();
            SGlobalVariable.mFirmware.BinFilePatch = path;
            SGlobalVariable.mFirmware.ReportProgress = progress.Add;

            Assert.True(SGlobalVariable.mFirmware.UpgradeByHid());

            File.Delete(path);
            Assert.Equal(bin, mController.FirmwareImage);
            Assert.Equal(100, progress[progress.Count - 1]);
            // Progress must never decrease and must end at 100.
            for (int i = 1; i < progress.Count; i++)
                Assert.True(progress[i] >= progress[i - 1]);
        }

        [Fact]
        public void ErrorPaths()
        {
            // 链路: 没有应答时断开, 有应答后连接, 1秒没有应答再断开
            Assert.True(mUsb.IsLinkFail);
            Assert.NotNull(Request(SGlobalVariable.CI_GetRecData, new byte[1], 0));
            Assert.False(mUsb.IsLinkFail);
            // After 1.1 s with no answer the link counts as failed again, because the timeout is
            // about one second.
            Thread.Sleep(1100);
            Assert.True(mUsb.IsLinkFail);

            // 校验和错误的帧被丢弃, 其后正确的帧仍被接收; 一帧可以跨两个报告
            byte[] good = { 0xAA, 0x55, 0x09, 2, 7, 8, 0x09 + 2 + 7 + 8 };
            // There are three 65-byte reports; byte 1 holds the payload count and data starts at
            // byte 2. The first report carries all 7 frame bytes, but reports[8] zeroes its
            // checksum (expected 0x09+2+7+8=26). The second report carries 4 bytes of the same
            // frame and the third carries the remaining 3.
            byte[] reports = new byte[65 * 3];
            reports[1] = 7;
            good.CopyTo(reports, 2);
            reports[8] = 0;
            reports[65 + 1] = 4;
            Array.Copy(good, 0, reports, 65 + 2, 4);
            reports[130 + 1] = 3;
            Array.Copy(good, 4, reports, 130 + 2, 3);
            List<byte[]> frames = new List<byte[]>();
            ManualResetEvent received = new ManualResetEvent(false);
            HidUsbCommunication.Evnet_ReceiveEvent handler = delegate (byte cmd, byte[] data, int datalen)
            {
                frames.Add(data);
                received.Set();
            };
            mUsb.ReceiveEvent += handler;
            // Opening on a MemoryStream makes the link read these reports as incoming data.
            mUsb.Open(new MemoryStream(reports));
            received.WaitOne(2000);
            mUsb.ReceiveEvent -= handler;
            // Only the split frame passes, so the bad first frame was dropped and the parser
            // resynchronised.
            Assert.Single(frames);
            Assert.Equal(new byte[] { 7, 8 }, frames[0]);

            // 飞控应答错误(结束时累加和不符)或不应答时, 升级停止
            string path = Path.GetTempFileName();
            File.WriteAllBytes(path, new byte[100]);
            List<int> progress = new List<int>();
            SGlobalVariable.mFirmware.BinFilePatch = path;
            SGlobalVariable.mFirmware.ReportProgress = delegate (int p)
            {
                progress.Add(p);
                if (p == 99)
                    mController.FirmwareImage[0] ^= 0xFF;
            };
            mUsb.Open(mController);
            Assert.False(SGlobalVariable.mFirmware.UpgradeByHid());
            Assert.Contains(99, progress);
            // An empty stream never answers, so the upgrade fails, and in both runs 100 is never
            // reported.
            mUsb.Open(new MemoryStream());
            Assert.False(SGlobalVariable.mFirmware.UpgradeByHid());
            File.Delete(path);
            Assert.DoesNotContain(100, progress);
        }
    }
}
