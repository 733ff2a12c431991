/*
 * Wraps one touch screen of the Obsalin library, addressed by its screen index, and links it to a
 * video monitor index. The constructor reads the screen's calibration data and either maps its
 * Windows monitor number to a video index and marks the screen calibrated, or falls back to video
 * index 0 and uncalibrated. CVideo later scans the CTouch list in CObsalinIdsMngr and matches on
 * these two values. The other methods forward one library call each and return its bool result.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace DranoRex
{
    public class CTouch
    {
        /// <summary>
        /// Default sound settings: BeepOnRelease, BeepFreq 2000, BeepTime 500 and both output flags
        /// set to 1; the properties only expose these fields.
        /// </summary>
        public class CSoundData
        {
            public CTouch._BEEP_FLAG BeepFlag { get => this.m_enBeepFlag; set => this.m_enBeepFlag = value; }
            public int BeepFreq { get => this.m_nBeepFreq; set => this.m_nBeepFreq = value; }
            public int BeepTime { get => this.m_nBeepTime; set => this.m_nBeepTime = value; }
            public int UseExternalSpeaker { get => this.m_nUseExternalSpeaker; set => this.m_nUseExternalSpeaker = value; }
            public int UseMotherboardBeeper { get => this.m_nUseMotherboardBeeper; set => this.m_nUseMotherboardBeeper = value; }

            private CTouch._BEEP_FLAG m_enBeepFlag = CTouch._BEEP_FLAG.BeepOnRelease;
            private int m_nBeepFreq = 2000;
            private int m_nBeepTime = 500;
            private int m_nUseExternalSpeaker = 1;
            private int m_nUseMotherboardBeeper = 1;
        }

        /// <summary>
        /// Bit flags, so values combine: BeepOnTouch | BeepOnRelease gives 3, and NoBeep (0) means
        /// neither bit is set.
        /// </summary>
        [Flags]
        public enum _BEEP_FLAG
        {
            NoBeep = 0,
            BeepOnTouch = 1,
            BeepOnRelease = 2
        }

        public struct CUNTOUCH_TIMEOUT_DATA
        {
            public Int32 m_nScreenNumber;
            public UInt32 m_tTimeOut;
            public UInt32 m_nWidth;
            public UInt32 m_nHeight;
        }

        /// <summary>
        /// Fixed at construction, with no setter; each library call here that takes a screen
        /// argument passes this index.
        /// </summary>
        private int m_nScreenIndex;
        /// <summary>
        /// Video monitor index this screen maps to; set by initTouchScrnIdxNVideoIdx and compared
        /// by CVideo when pairing.
        /// </summary>
        private int m_nVideoIndex;
        /// <summary>
        /// True only when calibration data was read; CVideo skips uncalibrated screens when
        /// pairing.
        /// </summary>
        private bool m_bCalibrated;
        private CObsalinMtApi.OBSALIN_DIAGNOSTICS m_diag;

        public int nScreenIndex
        {
            get
            {
                return m_nScreenIndex;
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

        public bool bCalibrated
        {
            get
            {
                return m_bCalibrated;
            }
            set
            {
                m_bCalibrated = value;
            }
        }

        /// <summary>
        /// The index is stored before the mapping call because initTouchScrnIdxNVideoIdx reads it
        /// through nScreenIndex.
        /// </summary>
        public CTouch(int nScreenIndex = 0)
        {
            try
            {
                m_nScreenIndex = nScreenIndex;
                // The message, including GetLastWin32Error, is built even when tracing is off,
                // because arguments are evaluated before WriteLineIf checks its condition.
                Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CTouch::CTouch(int " + nScreenIndex + ") GetLastError() = " + Marshal.GetLastWin32Error());
                initTouchScrnIdxNVideoIdx();
            }
            catch (System.Exception err)
            {
                throw err;
            }
        }
        /// <summary>
        /// The finalizer only writes a trace line and releases nothing; it runs whenever the
        /// garbage collector finalizes the object.
        /// </summary>
        ~CTouch()
        {
            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CTouch::~CTouch()");
        }

        public bool getTouchDiagnostics(ref CObsalinMtApi.OBSALIN_DIAGNOSTICS diag)
        {
            bool ret = CObsalinMtApi.ObsalinGetDiagnosticsData(m_nScreenIndex, ref diag);
            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CTouch::getTouchDiagnostics(ref CObsalinMtApi.OBSALIN_DIAGNOSTICS " + diag.ToString() + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

        public bool enableBeep(bool bEnable)
        {
            // Takes no screen index, so the beep setting is not tied to this instance's screen.
            bool ret = CObsalinMtApi.ObsalinEnableBeep(bEnable);
            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CTouch::enableBeep(bool " + bEnable.ToString() + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

        public bool enableTouch(bool bEnable)
        {
            bool ret = CObsalinMtApi.ObsalinEnableTouch(m_nScreenIndex, bEnable);
            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CTouch::enableTouch(bool " + bEnable.ToString() + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

        public bool isEnableTouch()
        {
            bool ret = CObsalinMtApi.ObsalinIsTouchEnabled(m_nScreenIndex);
            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CTouch::ObsalinIsTouchEnabled(" + m_nScreenIndex + ") = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

        /// <summary>
        /// Returns true on every path, so callers learn about missing calibration only from
        /// bCalibrated. Example: readable data naming Windows monitor 2 sets m_nVideoIndex to
        /// ObsalinGetMonitorIndexByWinMonNum(2) and bCalibrated to true; unreadable data resets
        /// them to 0 and false.
        /// </summary>
        public bool initTouchScrnIdxNVideoIdx()
        {
            CObsalinMtApi.OBSALIN_CAL_DATA cal;
            cal = new CObsalinMtApi.OBSALIN_CAL_DATA();

            if (CObsalinMtApi.ObsalinGetCalData(nScreenIndex, ref cal))
            {
                // The calibration holds a Windows monitor number; it is turned into the library's
                // video monitor index, the numbering CVideo compares against.
                m_nVideoIndex = CObsalinMtApi.ObsalinGetMonitorIndexByWinMonNum((int)cal.WindowsMonitorNumber);

                Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CTouch::initTouchScrnIdxNVideoIdx() calibrated! GetLastError() = " + Marshal.GetLastWin32Error());
                Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CTouch::initTouchScrnIdxNVideoIdx() nScreenIndex(" + nScreenIndex + ") is mapped to m_nVideoIndex(" + m_nVideoIndex + ")");
                m_bCalibrated = true;
            }
            else
            {
                Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CTouch::initTouchScrnIdxNVideoIdx() not calibrated! All monitors are mapped to m_nVideoIndex(0) GetLastError() = " + Marshal.GetLastWin32Error());

                // Index 0 gives an uncalibrated screen a usable value, while bCalibrated false
                // keeps CVideo from pairing it with monitor 0.
                m_nVideoIndex = 0;
                m_bCalibrated = false;
            }
            return true;
        }

        // get the current state
        public static int getTouchScreenCount()
        {
            // Static, so the screen count is available before any CTouch exists.
            int ret = CObsalinMtApi.ObsalinGetScreenCount();

            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CTouch::getTouchScreenCount() = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

        /// <summary>
        /// Starts the defaults tool with "-w" from its install folder without waiting, so the
        /// result only reflects the launch call.
        /// </summary>
        public bool applyDriverDefaults()
        {
            bool noWait = true;
            // !noWait passes false for the wait argument; both paths are fixed, so the tool must
            // be installed in that folder.
            bool ret = CObsalinMtApi.ObsalinExecute("C:\\Program Files\\Obsalin Touch Solutions\\ObsalinDriverDefaults.exe", "-w", "C:\\Program Files\\Obsalin Touch Solutions", !noWait);
            Trace.WriteLineIf(CObsalinIdsMngr.m_bDebugTrace, "[" + string.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CTouch::applyDriverDefaults() = " + ret + " GetLastError() = " + Marshal.GetLastWin32Error());
            return ret;
        }

    }
}
