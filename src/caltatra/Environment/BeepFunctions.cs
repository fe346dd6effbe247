/*
 * Plays a success or failure sound on whichever device the process runs on. The public methods
 * take the CASIO_Func buzzer path when Platform.IsCASIO is true. Otherwise they call the
 * MessageBeep import from User32.dll on desktop Windows, or from Coredll.dll on Windows CE. The
 * platform is checked again on every call, so nothing is remembered between beeps.
 */
using System;
using System.Runtime.InteropServices;

namespace caltatra.Environment
{
    public class BeepFunctions
    {


        #region Public Functions
        public static void FailBeep()
        {
            // IsCASIO is tested before the desktop check, so any machine where that marker file
            // exists gets the buzzer rather than MessageBeep.
            if (Platform.IsCASIO)
            {
                BeepFunctions.CASIO_Func.BUZZER_PlayBuzzer(BeepFunctions.CASIO_Func.BUZZER_Alarm);
            }
            else if (Platform.IsDesktopWindows)
            {
                BeepFunctions.PC_Func.MessageBeep(BeepFunctions.MessageBeepType.ERROR);
            }
            else
            {
                BeepFunctions.CE_Func.MessageBeep(BeepFunctions.MessageBeepType.ERROR);
            }
        }

        public static void SuccessBeep()
        {
            if (Platform.IsCASIO == true)
            {
                BeepFunctions.CASIO_Func.BUZZER_PlayBuzzer(BeepFunctions.CASIO_Func.BUZZER_Scanend);
            }
            else if (Platform.IsDesktopWindows)
            {
                BeepFunctions.PC_Func.MessageBeep(BeepFunctions.MessageBeepType.OK);
            }
            else
            {
                BeepFunctions.CE_Func.MessageBeep(BeepFunctions.MessageBeepType.OK);
            }
        }
        #endregion Public Functions

        #region Private Stuff
        #region CASIO Stuff
        public class CASIO_Func
        {
            /// <summary>
            /// Tone codes handed unchanged to SysPlayBuzzer; they are public static fields, not
            /// constants, so any caller can change what FailBeep and SuccessBeep play.
            /// </summary>
            public static int BUZZER_Alarm = 1;
            public static int BUZZER_Warning = 2;
            public static int BUZZER_Scanend = 3;
            public static int BUZZER_Click = 0;
            public static int BUZZER_User = 4;


            /// <summary>
            /// Sequential layout keeps the fields in declared order for native code, and the Bool
            /// attribute makes bMute marshal as a four-byte Win32 BOOL.
            /// </summary>
            [StructLayout(LayoutKind.Sequential)]
            private struct tagBUZZERSETTING
            {
                // Is Buzzer sound mute?
                [MarshalAs(UnmanagedType.Bool)]
                public bool bMute;
                // High buzzer volume
                public int dwVol;
                private tagBUZZERSETTING(bool bMute, int dwVol)
                {
                    //	Is Buzzer sound mute?
                    this.bMute = bMute;
                    //	High buzzer volume
                    this.dwVol = dwVol;
                }
            }

            

            public static void BUZZER_PlayBuzzer(int BUZZER_Tone)
            {
                Calib.SystemLibNet.Api.SysPlayBuzzer(BUZZER_Tone, 0, 0);
            }
        }

        #endregion CASIO Stuff

        #region PC Stuff
        public class PC_Func
        {
            [DllImport("User32.dll", SetLastError = true)]
            public static extern bool MessageBeep(MessageBeepType type);
        }
        #endregion PC Stuff

        #region CE Stuff
        public class CE_Func
        {
            [DllImport("Coredll.dll", SetLastError = true)]
            public static extern bool MessageBeep(MessageBeepType type);
        }
        #endregion CE Stuff

        #region Shared Stuff
        /// <summary>
        /// The values are the Win32 MessageBeep sound codes and are passed to the native call
        /// unchanged; DEFAULT as -1 arrives as the all-ones value that the API treats as a simple
        /// beep.
        /// </summary>
        public enum MessageBeepType
        {
            DEFAULT = -1,
            OK = 0,
            ERROR = 16,
            QUESTION = 32,
            WARNING = 48,
            INFORMATION = 64,
        }
        #endregion Shared Stuff
        #endregion Private Stuff
    }
}
