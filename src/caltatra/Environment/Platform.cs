/*
 * Answers platform questions for code that runs both on desktop Windows and on Windows CE. It
 * reports which family and which Windows Mobile flavour the process runs on, whether the file
 * tested by IsCASIO exists, the Windows folder, the program's own folder and the desktop Windows
 * release. The CE-only answers come from SystemParametersInfo in coredll.dll through
 * NativeMethods. No result is cached here; every property asks again on each access.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;

namespace caltatra.Environment
{
    public static class Platform
    {
        #region public interface

        public enum WindowsVersion
        {
            WINDOWS_95 = 0,
            WINDOWS_98 = 1,
            WINDOWS_ME = 2,
            WINDOWS_NT = 3,
            WINDOWS_2K = 4,
            WINDOWS_XP = 5,
            WINDOWS_SERVER2003 = 6,
            WINDOWS_VISTA = 7,
            WINDOWS_7 = 8,
            UNKNOWN = 9
            ,NONE=10
        }

        /// <summary>
        /// Any platform other than WinCE counts as desktop here, so this property and IsWindowsCE
        /// are always opposites.
        /// </summary>
        public static Boolean IsDesktopWindows
        {
            get { return (System.Environment.OSVersion.Platform != PlatformID.WinCE); }
        }

        public static Boolean IsWindowsCE
        {
            get { return (System.Environment.OSVersion.Platform == PlatformID.WinCE); }
        }

        /// <summary>
        /// IsWindowsCE is checked first, and &amp;&amp; stops there on desktop, so the coredll.dll
        /// import is never reached where that library is absent. On CE, a failed native query
        /// throws ApplicationException out of the property getter.
        /// </summary>
        public static Boolean IsWindowsMobileStandard
        {
            get { return IsWindowsCE && (NativeMethods.GetPlatformType() == "SmartPhone"); }
        }

        public static Boolean IsWindowsMobileClassic
        {
            get { return IsWindowsCE && !NativeMethods.GetHasRadio() && (NativeMethods.GetPlatformType() == "PocketPC"); }
        }

        public static Boolean IsWindowsMobileProfessional
        {
            get { return IsWindowsCE && NativeMethods.GetHasRadio() && (NativeMethods.GetPlatformType() == "PocketPC"); }
        }

        public static Boolean IsEmulator
        {
            get { return IsWindowsCE && (NativeMethods.GetOEMInfo() == "Microsoft DeviceEmulator"); }
        }

        public static Boolean IsCASIO
        {
            // Tests only whether the file exists, on every access; on desktop the rooted path
            // resolves against the current drive, e.g. C:\Windows\ClbSys.dll.
            get { return System.IO.File.Exists(@"\Windows\ClbSys.dll"); }
        }

        /// <summary>
        /// Returns the Windows folder for the current platform.
        /// </summary>
        /// <returns>for example "C:\Windows" or "\Windows"</returns>
        public static String GetWindowsPath()
        {
            // Every Windows Mobile test requires IsWindowsCE, so this condition is true exactly
            // when IsWindowsCE is. CE gets \Windows with no trailing separator, while the desktop
            // branch returns the Folders path, which ends in a backslash.
            if (Platform.IsWindowsMobileClassic || Platform.IsWindowsMobileProfessional || Platform.IsWindowsMobileStandard || Platform.IsWindowsCE)
            {
                return @"\Windows";
            }
            else if (Platform.IsDesktopWindows)
            {
                return Folders.GetWindowsDirectory();
            }
            else
            {
                return "";
            }
        }

        public static String GetHomeDir()
        {
            String dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase) + @"\";
            if (Platform.IsWindowsMobileClassic || Platform.IsWindowsMobileProfessional || Platform.IsWindowsMobileStandard || Platform.IsWindowsCE)
            {
                // Codebase uses a slightly different format in .NET CF ("file://\my docs...")
                return dir;
            }
            else if (Platform.IsDesktopWindows)
            {
                // Removes the six characters file:\ so that file:\C:\App\ becomes C:\App\.
                dir = dir.Remove(0, 6);
                return dir;
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// Maps Major.Minor of OSVersion to the enum, e.g. 5.1 gives WINDOWS_XP. For 4.0 the result
        /// is WINDOWS_95 only when the platform is Win32Windows, otherwise WINDOWS_NT. Any pair not
        /// listed, such as 6.2 or 10.0, gives UNKNOWN, and Windows CE gives NONE.
        /// </summary>
        public static WindowsVersion GetWindowsVersion()
        {
            if (!IsDesktopWindows)
                return Platform.WindowsVersion.NONE;

            OperatingSystem os = System.Environment.OSVersion;
            switch (os.Version.Major)
            {
                case 4:
                    switch (os.Version.Minor)
                    {
                        case 0:
                            if (os.Platform == PlatformID.Win32Windows)
                                return Platform.WindowsVersion.WINDOWS_95;
                            return Platform.WindowsVersion.WINDOWS_NT;
                        case 10:
                            return Platform.WindowsVersion.WINDOWS_98;
                        case 90:
                            return Platform.WindowsVersion.WINDOWS_ME;
                        default:
                            return Platform.WindowsVersion.UNKNOWN;
                    }
                case 5:
                    switch (os.Version.Minor)
                    {
                        case 0:
                            return Platform.WindowsVersion.WINDOWS_2K;
                        case 1:
                            return Platform.WindowsVersion.WINDOWS_XP;
                        case 2:
                            return Platform.WindowsVersion.WINDOWS_SERVER2003;
                        default:
                            return Platform.WindowsVersion.UNKNOWN;
                    }
                case 6:
                    switch (os.Version.Minor)
                    {
                        case 0:
                            return Platform.WindowsVersion.WINDOWS_VISTA;
                        case 1:
                            return Platform.WindowsVersion.WINDOWS_7;
                        default:
                            return Platform.WindowsVersion.UNKNOWN;
                    }
                default:
                    return Platform.WindowsVersion.UNKNOWN;
            }
        }
        #endregion public interface

        #region NativeMethods

        /// <summary>
        /// Caller handles native errors
        /// </summary>
        static class NativeMethods
        {
            /// <summary>
            /// SystemParametersInfo action codes for reading the platform type string and the OEM
            /// info string.
            /// </summary>
            private const UInt32 SPI_GETPLATFORMTYPE = 0x0101;
            private const UInt32 SPI_GETOEMINFO = 0x0102;

            [DllImport("coredll.dll")]
            // MSDN: "The winnt.h header defines SystemParametersInfo as an alias that automatically selects the ANSI or Unicode version of this function 
            // based on the definition of the UNICODE preprocessor constant. Mixing usage of the encoding-neutral alias with code that not encoding-neutral 
            // can lead to mismatches that result in compilation or runtime errors. For more information, see Conventions for Function Prototypes."
            private static extern Int32 SystemParametersInfo(UInt32 uiAction, UInt32 uiParam, StringBuilder pvParam, UInt32 fWiniIni);

            // Private, wil be called by the public NativeMethod Get* functions.
            private static String GetSystemParameter(UInt32 uiParam)
            {
                // A 128-character buffer whose capacity is passed as uiParam to state how much the
                // call may fill; a zero return from the API counts as failure.
                StringBuilder sb = new StringBuilder(128);
                if (SystemParametersInfo(uiParam, (UInt32)(sb.Capacity), sb, 0) == 0)
                    throw new ApplicationException("Failed to get system parameter");
                return sb.ToString();
            }

            public static String GetPlatformType()
            {
                return GetSystemParameter(SPI_GETPLATFORMTYPE);
            }

            public static String GetOEMInfo()
            {
                return GetSystemParameter(SPI_GETOEMINFO);
            }

            public static Boolean GetHasRadio()
            {
                return false;
            }

            #region Get Windows Folders - NOT USED

            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
            public static extern UInt32 GetWindowsDirectory(
                StringBuilder lpBuffer,
                UInt32 uSize);

            #endregion Get Windows Folders

        }

        #endregion NativeMethods
    }
}
