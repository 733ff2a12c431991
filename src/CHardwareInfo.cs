/*
 * Reads current hardware sensor readings through OpenHardwareMonitor and condenses them into one
 * sIdsHardInfo. The constructor loads saved settings and opens a Computer with mainboard, CPU,
 * GPU, fan-controller and disk monitoring on and RAM off, and both objects are kept for the
 * object's lifetime. Each getHardwareInfo call refreshes every hardware node with a visitor, then
 * picks sensors by the position of their hardware in the Computer's list and by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OpenHardwareMonitor;
using OpenHardwareMonitor.Hardware;

namespace DranoRex
{
	public class CHardwareInfo
	{
		PersistentSettings	settings;
		Computer			computer;

		public CHardwareInfo()
		{
			this.settings = new PersistentSettings();
			// The settings file sits beside the executable with its extension swapped, so app.exe
			// reads app.config.
			this.settings.Load(Path.ChangeExtension(Application.ExecutablePath, ".config"));

			this.computer 					= new Computer(this.settings);
			this.computer.MainboardEnabled  = true;
			this.computer.CPUEnabled        = true;
			this.computer.RAMEnabled        = false;
			this.computer.GPUEnabled        = true;
			this.computer.FanControllerEnabled = true;
			this.computer.HDDEnabled        = true;
			this.computer.Open();
			// The flag is the static one set from the registry when a CObsalinIdsMngr is built, so
			// before that it is still false and nothing is traced.
			if (CObsalinIdsMngr.m_bDebugTrace == true) System.Diagnostics.Trace.WriteLine("[" + String.Format("{0:HH:mm:ss.fff tt}", DateTime.Now) + "] DranoRex::CObsalinIdsMngr::CHardwareInfo::CHardwareInfo()  GetLastError() = " + Marshal.GetLastWin32Error());
		}

		// compare is used to sort sensors
		private static int CompareSensor(ISensor a, ISensor b)
		{
			// Orders by sensor type first, then by index within a type. The scans below keep the
			// last match, so this order decides which reading is used.
			int c = a.SensorType.CompareTo(b.SensorType);
			if (c == 0)
				return a.Index.CompareTo(b.Index);
			else
				return c;
		}

		/// <summary>
		/// Refreshes values only: Update runs on each hardware node and recursively on its
		/// sub-hardware, while sensors and parameters are not touched.
		/// </summary>
		class UpdateVisitor : IVisitor
		{
			public void VisitComputer(IComputer computer)
			{
				computer.Traverse(this);
			}

			public void VisitHardware(IHardware hardware)
			{
				hardware.Update();
				foreach (IHardware subHardware in hardware.SubHardware)
					subHardware.Accept(this);
			}

			public void VisitSensor(ISensor sensor) { }
			public void VisitParameter(IParameter parameter) { }
		}

		public sIdsHardInfo getHardwareInfo()
		{
			var visitor = new UpdateVisitor();
			this.computer.Accept(visitor);
			IHardware hardMainboard = null;
			IHardware hardCpu = null;
			List<IHardware> listHddCtrlHardware = new List<IHardware>();
			// Hardware is chosen by position alone: entry 0 is treated as the mainboard, entry 1
			// as the CPU, and every later entry, whatever its kind, is scanned for "Temperature"
			// sensors. With fewer than two entries the mainboard or CPU variable stays null.
			for (int i = 0; i < this.computer.Hardware.Length; ++i)
			{
				if (i == 0)
					hardMainboard = this.computer.Hardware[0];
				if (i == 1)
					hardCpu = this.computer.Hardware[1];
				if (i >= 2)
					listHddCtrlHardware.Add(this.computer.Hardware[i]);
			}
			// Collect the interesting sensors
			sIdsHardInfo retVal = new sIdsHardInfo();
			foreach (IHardware subHardware in hardMainboard.SubHardware)
			{
				var sensors = subHardware.Sensors;
				Array.Sort(sensors, CompareSensor);

				foreach (ISensor ss in sensors)
				{
					// When several sensors match, the last one in sorted order with a reading wins.
					if (ss.Name.Contains("Temperature") && ss.Value != null)
						retVal.m_nAmbTemp = (int)ss.Value;
					if (ss.Name.Contains("Fan") && ss.Value != null)
						retVal.m_nFanSpeed = (int)ss.Value;
				}
			}
			{
				var sensors = hardCpu.Sensors;
				Array.Sort(sensors, CompareSensor);

				foreach (ISensor ss in sensors)
				{
					var strIdentifier = ss.Identifier.ToString();
					// Keeps the highest temperature found, with values cut to int: readings of
					// 45.0 and 52.7 give 52. Since the field starts at 0, a negative reading is
					// never stored.
					if (strIdentifier.Contains("temperature"))
					{
						if (ss.Value != null)
							if (((int)ss.Value) >= retVal.m_nCpuTemp)
								retVal.m_nCpuTemp = (int)ss.Value;
					}
					// Only a sensor whose name contains "CPU Total" sets the load, and the last
					// such sensor in sorted order wins.
					if (ss.Name.Contains("CPU Total") && ss.Value != null)
						retVal.m_nCpuLoad = (int)ss.Value;
				}
			}
			foreach (IHardware hardDisk in listHddCtrlHardware)
			{
				var sensors = hardDisk.Sensors;
				Array.Sort(sensors, CompareSensor);

				foreach (ISensor ss in sensors)
				{
					// Takes the maximum across all sensors of all listed hardware, so two disks at
					// 38 and 41 give 41.
					if (ss.Name.Contains("Temperature") && ss.Value != null)
						if (((int)ss.Value) >= retVal.m_nHddTemp)
							retVal.m_nHddTemp = (int)ss.Value;
				}
			}
			return retVal;
		}
	}
}
