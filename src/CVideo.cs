/*
 * Wraps one video monitor of the Obsalin library, addressed by its video index, and links it back
 * to the touch screen calibrated to it. The constructor reads the brightness and contrast ranges,
 * probes current brightness, contrast and serial number, then searches the CTouch list in
 * CObsalinIdsMngr for a calibrated screen with the same video index. Most other methods forward
 * one library call with m_nVideoIndex and return its UInt32 status, where 0 means success, as the
 * constructor's checks show. CaptureScreen stands apart and copies the primary screen through GDI
 * calls in CUtils.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;

namespace DranoRex
{
    public class CVideo
    {
        private string m_strSerial;
        /// <summary>
        /// Minimum and maximum are filled by the constructor through ref to this struct's fields.
        /// </summary>
        private CObsalinMtApi.RANGE m_nBrightRange;
        private CObsalinMtApi.RANGE m_nContrastRange;
        private int m_nVideoIndex;          // range from 0 to ObsalinVideoGetMonitorCount()-1
        private int m_nScreenIndex = -1;    // range from 0 to ObsalinGetScreenCount()-1, -1 when no touch screen is mapped

        public int nScreenIndex 
        { 
            get 
            {
                return m_nScreenIndex;
            }
            set
            {
                m_nScreenIndex = value;
            }
        }

        public int nVideoIndex
        {
            get
            {
                return m_nVideoIndex;
            }
            set
            {
                m_nVideoIndex = value;
            }
        }

        /// <summary>
        /// Each step runs only if every earlier one returned 0, so the first failure skips the
        /// rest, the touch mapping included. The outcome stays in the local bResult: a failed step
        /// does not throw, and the object is still created with nScreenIndex at -1.
        /// </summary>
        public CVideo(int nVideoIndex = 0)
        {
            m_nVideoIndex = nVideoIndex;

            m_strSerial = "";
            bool bResult = true;
            UInt32 nTemp = 0;

            try
            {
                if (bResult)
                {
                    bResult = 0 == CObsalinMtApi.ObsalinVideoGetBrightnessRange(m_nVideoIndex, ref m_nBrightRange.min, ref m_nBrightRange.max);
                }
                if (bResult)
                {
                    bResult = 0 == CObsalinMtApi.ObsalinVideoGetContrastRange(m_nVideoIndex, ref m_nContrastRange.min, ref m_nContrastRange.max);
                }
                if (bResult)
                {
                    // The brightness and contrast read into nTemp only serve to test that these
                    // calls return 0.
                    bResult = 0 == this.getBrightness(ref nTemp);
                }
                if (bResult)
                {
                    bResult = 0 == this.getContrast(ref nTemp);
                }
                if (bResult)
                {
                    // m_strSerial was set to empty above, which matters because getSerial appends
                    // to the string it receives.
                    bResult = 0 == this.getSerial(ref m_strSerial);
                }

                Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::CVideo() GetLastError() = " + Marshal.GetLastWin32Error());

                if (bResult)
                {
                    // Depends on CObsalinIdsMngr.tList already holding the CTouch objects; built
                    // earlier, an empty list leaves nScreenIndex at -1 and the result false.
                    bResult = this.initTouchScrnIdxNVideoIdx();
                }
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }
        /// <summary>
        /// As in CTouch, the finalizer only writes a trace line.
        /// </summary>
        ~CVideo()
        {
            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::~CVideo()");
        }

        public bool initTouchScrnIdxNVideoIdx()
        {
            bool bRet = false;

            // The first calibrated CTouch with the same video index wins and the loop stops. Each
            // miss before it sets m_nScreenIndex to -1, and an empty list leaves the field
            // unchanged. Example: for video 1, entries (uncalibrated, video 1) then (calibrated,
            // video 1, screen 3) give -1 after the first pass, then 3 and true.
            for (int i = 0; i < CObsalinIdsMngr.tList.Count; i++)
            {
                if (CObsalinIdsMngr.tList[i].bCalibrated && m_nVideoIndex == CObsalinIdsMngr.tList[i].nVideoIndex)
                {
                    m_nScreenIndex = CObsalinIdsMngr.tList[i].nScreenIndex;

                    bRet = true;
                    Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::initTouchScrnIdxNVideoIdx() m_nVideoIndex(" + m_nVideoIndex + ") is mapped to m_nScreenIndex(" + m_nScreenIndex + ") GetLastError() = " + Marshal.GetLastWin32Error());
                    break;
                }
                else
                {
                    m_nScreenIndex = -1;

                    Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::initTouchScrnIdxNVideoIdx() m_nVideoIndex(" + m_nVideoIndex + ") is NOT mapped to m_nScreenIndex(" + m_nScreenIndex + ") GetLastError() = " + Marshal.GetLastWin32Error());
                }
            }

            return bRet;
        }

        // get the current state
        public static int getVideoCount()
        {
            // The library count is unsigned; the unchecked cast to int makes counts above
            // int.MaxValue negative.
            UInt32 ret = CObsalinMtApi.ObsalinVideoGetMonitorCount();

            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::getVideoCount() = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return (int)ret;
        }

        // get the current state
        public UInt32 getVideoPowerStatus(ref UInt32 nPowerStatus)
        {
            UInt32 ret = CObsalinMtApi.ObsalinVideoGetMonitorPowerStatus(m_nVideoIndex, ref nPowerStatus);

            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::getVideoPowerStatus(ref UInt32 " + nPowerStatus + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

        // set state
        public UInt32 setVideoPowerMode(CObsalinMtApi.MONITOR_POWER msPowerLevel)
        {
            // Only ON and OFF reach the library; any other power level skips both calls and
            // returns this value.
            UInt32 ret = 87; // The parameter is incorrect.
            if (msPowerLevel == CObsalinMtApi.MONITOR_POWER.MONITOR_POWER_ON)
            {
                ret = CObsalinMtApi.ObsalinVideoTurnMonitorOn(m_nVideoIndex);
            }
            else if (msPowerLevel == CObsalinMtApi.MONITOR_POWER.MONITOR_POWER_OFF)
            {
                ret = CObsalinMtApi.ObsalinVideoTurnMonitorOff(m_nVideoIndex);
            }

            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::setVideoPowerMode(CObsalinMtApi.MONITOR_POWER " + msPowerLevel + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

        // get the current state
        public UInt32 getBrightness(ref UInt32 nBrightness)
        {
            UInt32 ret = CObsalinMtApi.ObsalinVideoGetBrightness(m_nVideoIndex, ref nBrightness);

            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::getBrightness(ref UInt32 " + nBrightness + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

        // get the current state
        public UInt32 getContrast(ref UInt32 nContrast)
        {
            UInt32 ret = CObsalinMtApi.ObsalinVideoGetContrast(m_nVideoIndex, ref nContrast);

            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::getContrast(ref UInt32 " + nContrast + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

        // set state
        public UInt32 setBrightness(UInt32 nBrightness)
        {
            // The value goes to the library as given, without a check against m_nBrightRange.
            UInt32 ret = CObsalinMtApi.ObsalinVideoSetBrightness(m_nVideoIndex, nBrightness);

            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::setBrightness(UInt32 " + nBrightness + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

        // set state
        public UInt32 setContrast(UInt32 nContrast)
        {
            // Likewise not checked against m_nContrastRange.
            UInt32 ret = CObsalinMtApi.ObsalinVideoSetContrast(m_nVideoIndex, nContrast);

            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::setContrast(UInt32 " + nContrast + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

        public UInt32 updateVideoFirmware(ref string strFwVersion, Uri uri)
        {
            return 1;
        }

        // capture the screen
        public Image CaptureScreen()
        {
            // Captures only the primary screen, whatever m_nVideoIndex is. Size comes from its
            // bounds, e.g. Left 0 and Right 1920 give a width of 1920. Desktop pixels are blitted
            // into a compatible bitmap held by a memory DC.
            IntPtr hdcSrc = CUtils.GetWindowDC(CUtils.GetDesktopWindow());

            Int32 nScreenWidth = Screen.PrimaryScreen.Bounds.Right - Screen.PrimaryScreen.Bounds.Left;
            Int32 nScreenHeight = Screen.PrimaryScreen.Bounds.Bottom - Screen.PrimaryScreen.Bounds.Top;
            IntPtr hdcDest = CUtils.CreateCompatibleDC(hdcSrc);
            IntPtr hBitmap = CUtils.CreateCompatibleBitmap(hdcSrc, nScreenWidth, nScreenHeight);
            var hOld = CUtils.SelectObject(hdcDest, hBitmap);
            CUtils.BitBlt(hdcDest, 0, 0, nScreenWidth, nScreenHeight, hdcSrc, Screen.PrimaryScreen.Bounds.Left, Screen.PrimaryScreen.Bounds.Top, 0x40CC0020);
            // Selecting the previous object back detaches hBitmap, so the DC can be deleted while
            // the bitmap survives for FromHbitmap.
            CUtils.SelectObject(hdcDest, hOld);
            CUtils.DeleteDC(hdcDest);
            CUtils.ReleaseDC(CUtils.GetDesktopWindow(), hdcSrc);
            // FromHbitmap copies the pixels, so the GDI bitmap can be deleted right after.
            Image sshot = Image.FromHbitmap(hBitmap);
            CUtils.DeleteObject(hBitmap);

            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::CaptureScreen() GetLastError() = " + Marshal.GetLastWin32Error());
            return sshot;
        }

        public UInt32 getFirmwareVersion(ref string strFwVer)
        {
            byte version = 0, revision = 0;

            // version and revision start at 0 and are formatted only when the call returns 0, e.g.
            // 3 and 12 give "3.12"; on failure strFwVer keeps the caller's value. The trace shows
            // the incoming string, since it is written before the update.
            UInt32 ret = CObsalinMtApi.ObsalinVideoGetFirmwareVersion(m_nVideoIndex, ref version, ref revision);
            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::getFirmwareVersion(ref string " + strFwVer + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());

            if (ret == 0)
            {
                strFwVer = version.ToString() + "." + revision.ToString();
            }

            return ret;
        }

        public UInt32 getSerial(ref string serialID)
        {
            int i = 0;
            // The serial is read up to the first zero byte or the end of these 32 bytes, whichever
            // comes first.
            byte[] data = new byte[32];

            UInt32 ret = CObsalinMtApi.ObsalinVideoGetMonitorSN(m_nVideoIndex, data, data.Length);
            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::getSerial(ref string " + serialID + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());

            // Each byte becomes one char appended to serialID, so a non-empty input is extended,
            // not replaced; the bytes are read even when ret is nonzero. Example: bytes 'S', '1',
            // 0 append "S1".
            while (i < data.Length && data[i] != 0)
            {
                serialID += (char)data[i];
                i++;
            }

            return ret;
        }

        public UInt32 getVideoCpuTemp(ref UInt32 nTemp)
        {
            // nTemp is written by the library as is; no unit conversion happens here.
            UInt32 ret = CObsalinMtApi.ObsalinVideoGetCPUTemperature(m_nVideoIndex, ref nTemp);

            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::getVideoCpuTemp(ref UInt32 " + nTemp + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

        public UInt32 getMonitorAmbientTemp(ref UInt32 nTemp)
        {
            UInt32 ret = CObsalinMtApi.ObsalinVideoGetMonitorAmbientTemperature(m_nVideoIndex, ref nTemp);

            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::getMonitorAmbientTemp(ref UInt32 " + nTemp + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

        // Revert all the current settings back to the factory defaults.
        public UInt32 applyVideoDefaults()
        {
            // Resets this monitor alone, by m_nVideoIndex, and returns the library status
            // unchanged.
            UInt32 ret = CObsalinMtApi.ObsalinVideoRestoreFactoryDefaults(m_nVideoIndex);

            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CVideo::applyVideoDefaults() = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }
    }
}
