// Stand-in for Calib.SystemLibNet, the system library of the CASIO handheld, which no registry
// serves. It holds only what caltatra.Environment.BeepFunctions calls: Api.SysPlayBuzzer reports
// the tone it was asked for on standard error and answers 0.
using System;

namespace Calib.SystemLibNet
{
    public static class Api
    {
        public static int SysPlayBuzzer(int tone, int volume, int duration)
        {
            Console.Error.WriteLine("SysPlayBuzzer: tone {0}, volume {1}, duration {2}", tone, volume, duration);
            return 0;
        }
    }
}
