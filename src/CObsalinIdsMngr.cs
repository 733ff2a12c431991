/*
 * Keeps lists of attached touch-screen and video devices and wraps host tasks around them: a
 * tablet input service restart, package install and uninstall, reboot, beeps, cursor visibility
 * and file version lookups. The constructor sets the DLL directory, reads the trace flag from the
 * registry and fills the device lists. The lists are static, so tList and vList expose the lists
 * of whichever instance was built last, while an instance's finalizer empties only the lists it
 * created. When tracing is on, each step writes a timestamped line with the value of
 * Marshal.GetLastWin32Error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using CoreAudioApi;

namespace DranoRex
{
	/// <summary>
	/// A new value has every field at 0, so any reading that getHardwareInfo does not find is
	/// reported as 0.
	/// </summary>
	public struct sIdsHardInfo
	{
		public int m_nHddTemp;
		public int m_nCpuTemp;
		public int m_nAmbTemp;
		public int m_nCpuLoad;
		public int m_nFanSpeed;
	}

	public class CObsalinIdsMngr
	{
		/// <summary>
		/// Carries both values to the beep thread, because ParameterizedThreadStart passes a single
		/// object.
		/// </summary>
		public class CBeepParams
		{
			public int m_iFrequency;
			public int m_iDuration;
			public	  CBeepParams(int f, int d) { m_iFrequency=f; m_iDuration=d;}
	    }

		/// <summary>
		/// Static, shared by all instances and replaced each time a new instance is constructed.
		/// </summary>
		private static List<CTouch> m_tList;
		private static List<CVideo> m_vList;
		// The lists this instance built; its finalizer empties these, not those of a newer instance.
		private List<CTouch> m_tOwnList;
		private List<CVideo> m_vOwnList;
		/// <summary>
		/// Static, and also read by CHardwareInfo, so one registry read turns tracing on for both
		/// classes.
		/// </summary>
		public static bool m_bDebugTrace = false;

		public CObsalinIdsMngr()
		{
#region SetDllDirectory
			// Set before the device lists are built; the finalizer resets it to an empty string.
			CUtils.SetDllDirectory("\\Program Files\\Obsalin Touch Solutions\\");
			Trace.WriteLineIf(m_bDebugTrace, "[" + String.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CObsalinIdsMngr()  SetDllDirectory(\\Program Files\\Obsalin Touch Solutions\\)");
#endregion
			// Chained assignment makes the static field and this instance's field refer to the
			// same new list.
			m_tList = m_tOwnList = new List<CTouch>();
			m_vList = m_vOwnList = new List<CVideo>();

			// Determine debug mode
			isDebugEnabled();
			try
			{
				// Any exception is thrown on to the caller, so construction fails and the lists
				// stay empty.
				initializeDevices();
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}
		/// <summary>
		/// Runs on the finalizer thread at a time the garbage collector chooses. It resets the DLL
		/// directory for the whole process, even if a newer instance still exists.
		/// </summary>
		~CObsalinIdsMngr()
		{
			cleanUp();
#region SetDllDirectory
			CUtils.SetDllDirectory(String.Empty);
			Trace.WriteLineIf(m_bDebugTrace, "[" + String.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::~CObsalinIdsMngr()  SetDllDirectory(string.Empty)");
#endregion
		}

		private bool isDebugEnabled()
		{
#region Retrieve trace status
			// Always opens the 64-bit registry view, whatever the bitness of the running process.
			RegistryKey localMachine	= RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
			using (RegistryKey Subkey	= localMachine.OpenSubKey (@"Software\Obsalin Touch Solutions"))
			{
				if (Subkey != null)
				{
					var value = Subkey.GetValue("EnableDebug");
					// Any value other than the text "0" turns tracing on, and a missing value turns
					// it off. If the key is missing, the current flag is kept.
					m_bDebugTrace	= (value != null) ? !value.ToString().Equals("0") : false;
				}
			}
			Trace.WriteLineIf(m_bDebugTrace, "[" + String.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::isDebugEnabled() = " + m_bDebugTrace + " GetLastError() = " + Marshal.GetLastWin32Error());
#endregion
			return  m_bDebugTrace;
		}

		private void cleanUp()
		{
			m_vOwnList.Clear();
			m_tOwnList.Clear();
			Trace.WriteLineIf(m_bDebugTrace, "[" + String.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::cleanUp() (m_vOwnList & m_tOwnList) GetLastError() = " + Marshal.GetLastWin32Error());
		}

		/// <summary>
		/// Appends to the static lists without clearing them, so calling it again adds a second
		/// object for each index from 0 to count-1.
		/// </summary>
		public void initializeDevices()
		{
			// Create a list of Obsalin Touch Screens - attached to the host
			int tsCount = CTouch.getTouchScreenCount();

			for (int i=0; i<tsCount; ++i)
			{
				m_tList.Add(new CTouch(i));
			}

			// Create a list of Obsalin Video Devices - attached to the host
			int vCount = CVideo.getVideoCount();
			for (int i=0; i<vCount; ++i)
			{
				m_vList.Add(new CVideo(i));
			}
			Trace.WriteLineIf(m_bDebugTrace, "[" + String.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::initializeDevices()  GetLastError() = " + Marshal.GetLastWin32Error());
		}

		/// <summary>
		/// Works over the lists filled by initializeDevices; on empty lists it only writes the
		/// trace line.
		/// </summary>
		public void updateMappingInfo()
		{
			foreach (CTouch ts in m_tList)
				ts.initTouchScrnIdxNVideoIdx();

			foreach (CVideo v in m_vList)
				v.initTouchScrnIdxNVideoIdx();
			Trace.WriteLineIf(m_bDebugTrace, "[" + String.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::updateMappingInfo()  GetLastError() = " + Marshal.GetLastWin32Error());
		}

		public static List<CTouch> tList
		{
			get
			{
				return m_tList;
			}
		}
		public static List<CVideo> vList
		{			
			get
			{
				return m_vList;
			}
		}

		/// <summary>
		/// The second ShellExecute call is not made until the fixed 3000 ms pause ends. The
		/// previous cursor is put back afterwards.
		/// </summary>
		public static void restartTabletInputService()
		{
			IntPtr hCursor			= CUtils.LoadCursor(IntPtr.Zero, CUtils.IDC_WAIT);
			IntPtr hPrevCursor		= CUtils.SetCursor(hCursor);
			CUtils.ShellExecute(IntPtr.Zero, "open", "sc.exe", "STOP TabletInputService", "", CUtils.ShowCommands.SW_HIDE);
			Thread.Sleep(3000);
			CUtils.ShellExecute(IntPtr.Zero, "open", "sc.exe", "START TabletInputService", "", CUtils.ShowCommands.SW_HIDE);
			CUtils.SetCursor(hPrevCursor);
			Trace.WriteLineIf(m_bDebugTrace, "[" + String.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::restartTabletInputService()  GetLastError() = " + Marshal.GetLastWin32Error());
		}

		/// <summary>
		/// The setup executable is taken from inside localPkgDirPath, which is also used as the
		/// working directory. The result of the execute call is returned unchanged.
		/// </summary>
		public static bool installObsalinDriverPkg(string localPkgDirPath, bool bWaitForCompletetion)
		{
			string strFullFilePath	= localPkgDirPath + "\\ObsalinSetup.exe";
			bool bRetVal			= CObsalinMtApi.ObsalinExecute(strFullFilePath, "/S /iu /ia", localPkgDirPath, bWaitForCompletetion);
			Trace.WriteLineIf(m_bDebugTrace, "[" + String.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::installObsalinDriverPkg(string " + localPkgDirPath + ", bool " + bWaitForCompletetion.ToString() + ") " + bRetVal + " GetLastError() = " + Marshal.GetLastWin32Error());
			return bRetVal;
		}

		public static bool uninstallObsalinDriverPkg(bool bWaitForCompletetion)
		{
			// SpecialFolder.ProgramFiles resolves for the running process, so a 32-bit process on
			// a 64-bit system gets the x86 Program Files folder.
			string driverInstallFolder  = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			driverInstallFolder			= driverInstallFolder + "\\Obsalin Touch Solutions\\";
			string strFullFilePath		= driverInstallFolder + "\\ObsalinX.exe";
			bool bRetVal				= CObsalinMtApi.ObsalinExecute(strFullFilePath, "/S /U", driverInstallFolder, bWaitForCompletetion);
			Trace.WriteLineIf(m_bDebugTrace, "[" + String.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::uninstallObsalinDriverPkg(bool " + bWaitForCompletetion.ToString() + ") " + bRetVal + " GetLastError() = " + Marshal.GetLastWin32Error());
			return bRetVal;
		}

		public static UInt32 rebootIDS()
		{
			UInt32 retVal = CObsalinMtApi.ObsalinRebootSystem();
			Trace.WriteLineIf(m_bDebugTrace, "[" + String.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::rebootIDS() = " + retVal + " GetLastError() = " + Marshal.GetLastWin32Error());
			return retVal;
		}

		/// <summary>
		/// Returns at once: the beep plays on a new thread, so the caller does not wait for the
		/// duration, given in milliseconds.
		/// </summary>
		public void beep(int freq, int len)
		{
			CBeepParams beepParams = new CBeepParams(freq, len);
			Thread thr =  new Thread(new ParameterizedThreadStart(beepThreadFunc));
			thr.Start(beepParams);
		}
		private static void beepThreadFunc(object obj)
		{
			CBeepParams pBeep = (CBeepParams)obj;
			Console.Beep(pBeep.m_iFrequency, pBeep.m_iDuration);
		}

		/// <summary>
		/// Each string becomes major.minor.build.private, for example 3.2.0.14. Driver files are
		/// read from the amd64 or i386 subfolder according to the operating system's bitness.
		/// FileVersionInfo throws if a file is missing, and any ref strings after that file are
		/// left unchanged.
		/// </summary>
		public void getComponentsVersionInfo(ref string strObsalinSetup, ref string strObsalinConfig, ref string strObsalinBusSys, ref string strObsalinMTUsbSys, ref string strObsalinMTSerSys, ref string strObsalinMTAprSys)
		{
			bool is64bit = Environment.Is64BitOperatingSystem;

			FileVersionInfo myFileVersionInfo = FileVersionInfo.GetVersionInfo( @"C:\Program Files\Obsalin Touch Solutions\ObsalinX.exe");
			strObsalinSetup		= string.Format("{0}.{1}.{2}.{3}", myFileVersionInfo.FileMajorPart, myFileVersionInfo.FileMinorPart, myFileVersionInfo.FileBuildPart, myFileVersionInfo.FilePrivatePart);

			
			myFileVersionInfo = FileVersionInfo.GetVersionInfo(@"C:\Program Files\Obsalin Touch Solutions\ObsalinConfig.exe");
			strObsalinConfig	= string.Format("{0}.{1}.{2}.{3}", myFileVersionInfo.FileMajorPart, myFileVersionInfo.FileMinorPart, myFileVersionInfo.FileBuildPart, myFileVersionInfo.FilePrivatePart);

			myFileVersionInfo = FileVersionInfo.GetVersionInfo(@"C:\Program Files\Obsalin Touch Solutions\" + ((is64bit) ? "\\amd64\\" : "\\i386\\") + "ObsalinBus.sys");
			strObsalinBusSys = string.Format("{0}.{1}.{2}.{3}", myFileVersionInfo.FileMajorPart, myFileVersionInfo.FileMinorPart, myFileVersionInfo.FileBuildPart, myFileVersionInfo.FilePrivatePart);

			myFileVersionInfo = FileVersionInfo.GetVersionInfo(@"C:\Program Files\Obsalin Touch Solutions\" + ((is64bit) ? "\\amd64\\" : "\\i386\\") + "ObsalinMTUsb.sys");
			strObsalinMTUsbSys = string.Format("{0}.{1}.{2}.{3}", myFileVersionInfo.FileMajorPart, myFileVersionInfo.FileMinorPart, myFileVersionInfo.FileBuildPart, myFileVersionInfo.FilePrivatePart);

			myFileVersionInfo = FileVersionInfo.GetVersionInfo(@"C:\Program Files\Obsalin Touch Solutions\" + ((is64bit) ? "\\amd64\\" : "\\i386\\") + "ObsalinMTSer.sys");
			strObsalinMTSerSys = string.Format("{0}.{1}.{2}.{3}", myFileVersionInfo.FileMajorPart, myFileVersionInfo.FileMinorPart, myFileVersionInfo.FileBuildPart, myFileVersionInfo.FilePrivatePart);

			myFileVersionInfo = FileVersionInfo.GetVersionInfo(@"C:\Program Files\Obsalin Touch Solutions\" + ((is64bit) ? "\\amd64\\" : "\\i386\\") + "ObsalinMTApr.sys");
			strObsalinMTAprSys = string.Format("{0}.{1}.{2}.{3}", myFileVersionInfo.FileMajorPart, myFileVersionInfo.FileMinorPart, myFileVersionInfo.FileBuildPart, myFileVersionInfo.FilePrivatePart);

		}

		public string getVersion(bool bGet3Parts)
		{
			System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
			FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(assembly.Location);
			if (bGet3Parts == true)
				return String.Format("{0}.{1}.{2}", fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart);
			else
				return String.Format("{0}.{1}.{2}.{3}", fileVersionInfo.FileMajorPart, fileVersionInfo.FileMinorPart, fileVersionInfo.FileBuildPart, fileVersionInfo.FilePrivatePart);
		}

		public string getDate()
		{
			// Year padded to four digits, month and day to two, joined by hyphens.
			return String.Format("{0:D4}-{1:D2}-{2:D2}", DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
		}

		/// <summary>
		/// Calls CUtils.ShowCursor repeatedly until its result is non-negative when showing, or
		/// negative when hiding, then makes one more call in the same direction.
		/// </summary>
		public void showCursor(bool bShow)
		{
			if (bShow == true)
			{
				do { } while (CUtils.ShowCursor(true) < 0);
					CUtils.ShowCursor(true);
			}
			else
			{
				do { } while (CUtils.ShowCursor(false) >= 0);
					CUtils.ShowCursor(false);
			}
		}

		/// <summary>
		/// Returns an empty string only when the file is not found; any other exception from
		/// GetVersionInfo goes to the caller.
		/// </summary>
		public string getProductVersion(string strFullFilePath)
		{
			FileVersionInfo fileVersionInfo	= null;
			try
			{
				fileVersionInfo = FileVersionInfo.GetVersionInfo(strFullFilePath);
			}
			catch (FileNotFoundException)
			{
				Trace.WriteLineIf(m_bDebugTrace, "[" + String.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::getProductVersion(string " + strFullFilePath + ") = FileNotFoundException GetLastError() = " + Marshal.GetLastWin32Error());
				return "";
			}
			Trace.WriteLineIf(m_bDebugTrace, "[" + String.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::getProductVersion() = " + fileVersionInfo.ProductVersion + " GetLastError() = " + Marshal.GetLastWin32Error());
			return fileVersionInfo.ProductVersion;
		}
	}
}
