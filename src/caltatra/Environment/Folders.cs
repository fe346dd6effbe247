/*
 * Builds paths to the running program's folder and to standard Windows special folders, and checks
 * for and creates folders. Each special-folder path ends in a backslash so that a file name can be
 * appended directly.
 */
using System;
using System.IO;
using System.Reflection;

namespace caltatra.Environment
{
    public static class Folders
    {
        public static String GetApplicationFolder()
        {
            // Uses the entry assembly, so when this is called from a library it gives the host
            // program's folder, not the library's.
            return Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
        }

        public static String GetPersonalDirectory()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\";
        }

        public static String GetUserApplicationSettingsDirectory()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + @"\";
        }

        public static String GetGlobalApplicationSettingsDirectory()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + @"\";
        }

        public static String GetWindowsDirectory()
        {
            return System.Environment.GetFolderPath(System.Environment.SpecialFolder.Windows) + @"\";
        }

        public static string GetAssemblyFolderString()
        {
            // A relative path, e.g. "CALTATRA\MyApp\", meant to be appended to one of the settings
            // folders above.
            return @"CALTATRA\" + Assembly.GetEntryAssembly().GetName().Name + @"\";
        }

        public static Boolean ExistFolder(String _foldername)
        {
            return System.IO.Directory.Exists(_foldername);
        }

        /// <summary>
        /// Nothing happens when the folder already exists. A creation failure reaches the caller as
        /// a plain Exception carrying only the original message, so callers cannot catch
        /// IOException or UnauthorizedAccessException here.
        /// </summary>
        public static void CreateFolder(String _foldername)
        {
            if (System.IO.Directory.Exists(_foldername) == false)
            {
                try
                {
                    System.IO.Directory.CreateDirectory(_foldername);
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
            }
        }

    }
}
