/*
 * Holds the command numbers, the byte layouts exchanged with the flight controller, and the
 * objects every part of the program shares. The structs use sequential layout with Pack = 1, so
 * marshalling yields their fields in order with no padding and with arrays inlined at their fixed
 * sizes. Field order and sizes therefore define the bytes each struct maps to. The static fields
 * give the program one HID link, one Firmware instance and one copy of the latest record data.
 */
using System;
using System.Runtime.InteropServices;

namespace RendaRo
{
    /// <summary>
    /// 全局变量：命令号、飞控数据结构和通信对象
    /// </summary>
    public class SGlobalVariable
    {
        /// <summary>
        /// 当前上位机程序的版本(x10)
        /// </summary>
        public const byte ToolsVersion = 20;

        /// <summary>
        /// 命令号
        /// </summary>
        public const byte CI_GetRecData = 0x01;
        public const byte CI_SimplePram1 = 0x02;
        public const byte CI_CalibrationRc = 0x03;
        public const byte CI_Calibrate1 = 0x04;
        public const byte CI_UpdateOsd = 0x05;
        public const byte CI_RecoverSys = 0x06;
        /// <summary>
        /// Firmware uses this number both for its requests and to recognise the answers.
        /// </summary>
        public const byte CI_UpdateFw = 0x07;

        /// <summary>
        /// 可修改的飞控参数
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tParVar
        {
            /// <summary>
            /// 16 single-byte fields followed by 32 and 5 inline bytes make tParVar marshal to 53
            /// bytes.
            /// </summary>
            public byte Gain_Gyro_pitch;
            public byte Gain_Gyro_roll;
            public byte Gain_Gyro_yaw;
            public byte Gain_Attitude;
            public byte Gain_Altitude;
            public byte Gain_Position;
            public byte MotorBias;
            public byte FrameNum;
            public byte AlarmVoltage;   //0.1v
            public byte LandVoltage;    //0.1v
            public byte Limit_Distance; //5m
            public byte Limit_Height;
            public byte RTH_Height;
            public byte MaxFlySpeed;
            public byte JoystickScale;
            public byte RTH_LowVoltage;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public sbyte[] MotorMixMap;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
            public byte[] ModeCtrMap;
        }

        /// <summary>
        /// 飞控参数块
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tSimpleFcParameter
        {
            /// <summary>
            /// Sizes add up to 53 + 3 + 2 + 4 + 4 + 16 + 4 + 3 + 2 = 91 bytes, so a parameter
            /// answer with two leading bytes still fits the one-byte frame length.
            /// </summary>
            public tParVar ParVar;
            public byte State2;
            public byte Ver_hw;
            public byte Ver_mid;
            public UInt16 Ver_fw;
            public UInt32 BuildTime;
            public UInt32 FlyTime;      //s
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
            public byte[] ProductName;  //以'\0'结尾
            public UInt32 DevId;
            public byte OsdVer;
            public byte OsdUpdatePre;
            public byte WorkMode;
            public UInt16 BatteryVoltage; //0.1v
        }

        /// <summary>
        /// 实时数据
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct tRecordData_little
        {
            /// <summary>
            /// 8 inline Int16 values followed by 13 more give this struct 42 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public Int16[] RcInput;     //RcInput[7]: 遥控校准步骤 3,4,5
            public Int16 GyroX;         //0.1deg/s
            public Int16 GyroY;
            public Int16 GyroZ;
            public Int16 AccX;          //1/1000
            public Int16 AccY;
            public Int16 AccZ;
            public Int16 MagX;          //1/1000
            public Int16 MagY;
            public Int16 MagZ;
            public Int16 AttX;          //重力向量 1/1000
            public Int16 AttY;
            public Int16 AttZ;
            public Int16 Compass;       //0.1deg
        }

        public static tRecordData_little RecordData;
        /// <summary>
        /// Firmware.UpgradeByHid sends through this same instance, so the link must be opened on it
        /// before an upgrade.
        /// </summary>
        public static HidUsbCommunication mUsbCommunication = new HidUsbCommunication();
        public static Firmware mFirmware = new Firmware();
    }
}
