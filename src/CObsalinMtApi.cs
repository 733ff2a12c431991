using System;
using System.Runtime.InteropServices;

namespace DranoRex
{
    /// <summary>
    /// Declarations of the vendor's driver DLL. Touch screens are addressed by their touch screen
    /// index, monitors by their video index; the ObsalinVideo calls answer 0 on success.
    /// </summary>
    public static class CObsalinMtApi
    {
        private const string DLL = "ObsalinMtApi.dll";

        public struct RANGE
        {
            public UInt32 min;
            public UInt32 max;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct OBSALIN_CAL_DATA
        {
            public UInt32 WindowsMonitorNumber;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct OBSALIN_DIAGNOSTICS
        {
            public UInt32 ControllerStatus;
            public UInt32 FirmwareVersion;
            public UInt32 TouchCount;
        }

        public enum MONITOR_POWER
        {
            MONITOR_POWER_ON = -1,
            MONITOR_POWER_LOW = 1,
            MONITOR_POWER_OFF = 2
        }

        [DllImport(DLL)] public static extern bool ObsalinExecute(string strFile, string strParameters, string strDirectory, bool bWait);
        [DllImport(DLL)] public static extern UInt32 ObsalinRebootSystem();

        [DllImport(DLL)] public static extern int ObsalinGetScreenCount();
        [DllImport(DLL)] public static extern bool ObsalinGetCalData(int nScreenIndex, ref OBSALIN_CAL_DATA cal);
        [DllImport(DLL)] public static extern int ObsalinGetMonitorIndexByWinMonNum(int nWindowsMonitorNumber);
        [DllImport(DLL)] public static extern bool ObsalinGetDiagnosticsData(int nScreenIndex, ref OBSALIN_DIAGNOSTICS diag);
        [DllImport(DLL)] public static extern bool ObsalinEnableBeep(bool bEnable);
        [DllImport(DLL)] public static extern bool ObsalinEnableTouch(int nScreenIndex, bool bEnable);
        [DllImport(DLL)] public static extern bool ObsalinIsTouchEnabled(int nScreenIndex);

        [DllImport(DLL)] public static extern UInt32 ObsalinVideoGetMonitorCount();
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoGetMonitorPowerStatus(int nVideoIndex, ref UInt32 nPowerStatus);
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoTurnMonitorOn(int nVideoIndex);
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoTurnMonitorOff(int nVideoIndex);
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoGetBrightnessRange(int nVideoIndex, ref UInt32 nMin, ref UInt32 nMax);
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoGetContrastRange(int nVideoIndex, ref UInt32 nMin, ref UInt32 nMax);
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoGetBrightness(int nVideoIndex, ref UInt32 nBrightness);
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoGetContrast(int nVideoIndex, ref UInt32 nContrast);
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoSetBrightness(int nVideoIndex, UInt32 nBrightness);
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoSetContrast(int nVideoIndex, UInt32 nContrast);
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoGetFirmwareVersion(int nVideoIndex, ref byte version, ref byte revision);
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoGetMonitorSN(int nVideoIndex, byte[] data, Int32 len);
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoGetCPUTemperature(int nVideoIndex, ref UInt32 nTemp);
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoGetMonitorAmbientTemperature(int nVideoIndex, ref UInt32 nTemp);
        [DllImport(DLL)] public static extern UInt32 ObsalinVideoRestoreFactoryDefaults(int nVideoIndex);
    }
}
