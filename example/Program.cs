using System;
using DranoRex;

namespace DranoRex.Example
{
    /// <summary>
    /// Uses the library as a kiosk program would. The first argument, if any, is the brightness
    /// to set on the first monitor.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            new CObsalinIdsMngr();
            foreach (CTouch ts in CObsalinIdsMngr.tList)
                Console.WriteLine("touch screen {0}: calibrated {1}, monitor {2}", ts.nScreenIndex, ts.bCalibrated, ts.nVideoIndex);
            foreach (CVideo v in CObsalinIdsMngr.vList)
            {
                UInt32 brightness = 0, contrast = 0, power = 0;
                string firmware = "";
                v.getBrightness(ref brightness);
                v.getContrast(ref contrast);
                v.getFirmwareVersion(ref firmware);
                v.getVideoPowerStatus(ref power);
                Console.WriteLine("monitor {0}: touch screen {1}, brightness {2}, contrast {3}, firmware {4}, power {5}",
                    v.nVideoIndex, v.nScreenIndex, brightness, contrast, firmware, power);
            }
            if (args.Length > 0 && CObsalinIdsMngr.vList.Count > 0)
            {
                CVideo first = CObsalinIdsMngr.vList[0];
                UInt32 ret = first.setBrightness(UInt32.Parse(args[0])), brightness = 0;
                first.getBrightness(ref brightness);
                Console.WriteLine("monitor 0: setBrightness({0}) = {1}, brightness now {2}", args[0], ret, brightness);
            }
            sIdsHardInfo hw = new CHardwareInfo().getHardwareInfo();
            Console.WriteLine("hardware: ambient {0}, CPU {1} at {2}% load, fan {3}, hottest disk {4}",
                hw.m_nAmbTemp, hw.m_nCpuTemp, hw.m_nCpuLoad, hw.m_nFanSpeed, hw.m_nHddTemp);
            Console.WriteLine("volume: {0}", new CMasterVolume().volume);
        }
    }
}
