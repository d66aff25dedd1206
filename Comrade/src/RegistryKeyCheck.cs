using System;
using Microsoft.Win32;
using BelbeTia.Core.Diagnostics;

namespace Comrade
{
    public class RegistryKeyCheck
    {
        /// <summary>
        /// Returns true only if every protocol and plugin entry points at exepath; the first
        /// missing or mismatched entry returns false. String comparisons ignore case.
        /// </summary>
        public static bool CheckRegistryKeys(string exepath)
        {
            try
            {
                RegistryKey key = Registry.ClassesRoot.OpenSubKey("comrade");
                // just make sure the protocol is registered
                if (key == null)
                    return false;

                string value = (string)key.GetValue(null);
                if (string.IsNullOrEmpty(value) || string.Compare(value, "URL:Comrade Protocol", true) != 0)
                    return false;

                value = (string)key.GetValue("URL Protocol");
                // The "URL Protocol" value must exist and be an empty string. A missing value
                // reads as null and fails the check just as any text would.
                if (value == null || value != String.Empty)
                    return false;

                RegistryKey key2 = key.OpenSubKey("DefaultIcon");
                if (key2 == null)
                    return false;

                string value2 = (string)key2.GetValue(null);
                if (string.IsNullOrEmpty(value2) || string.Compare(value2, exepath, true) != 0)
                    return false;

                key2 = key.OpenSubKey("shell");
                if (key2 == null)
                    return false;

                key2 = key2.OpenSubKey("open");
                if (key2 == null)
                    return false;

                key2 = key2.OpenSubKey("command");
                if (key2 == null)
                    return false;

                string value3 = (string)key2.GetValue(null);
                // This is a prefix match, so extra arguments after "%1" are still accepted. A null
                // culture means the current culture.
                if (string.IsNullOrEmpty(value3) || !value3.StartsWith("\"" + exepath + "\" \"%1\"", true, null))
                    return false;

                RegistryKey key3 = Registry.LocalMachine.OpenSubKey(@"Software\MozillaPlugins\@comrade.belbetia.com/comrade");
                if (key3 == null)
                    return false;

                value3 = (string)key3.GetValue("ProductName");
                // A missing ProductName reads as null, which compares unequal, so the check
                // returns false.
                if (string.Compare(value3, "BelbeTia Comrade", true) != 0)
                    return false;

                value3 = (string)key3.GetValue("Path");
                // This example shows how the plugin path is built: "C:\Games\Comrade\comrade.exe"
                // gives "C:\Games\Comrade\npcomrade.dll". If exepath has no backslash, index is -1
                // and Substring throws. The catch below then handles it.
                int index = exepath.LastIndexOf(@"\");
                string dllLocation = exepath.Substring(0, index) + @"\npcomrade.dll";
                if (string.IsNullOrEmpty(value3) || string.Compare(value3, dllLocation, true) != 0)
                    return false;

                key2 = key3.OpenSubKey("MimeTypes");
                if (key2 == null)
                    return false;

                key2 = key2.OpenSubKey("application/x-comrade");
                if (key2 == null)
                    return false;

                value3 = (string)key2.GetValue("Description");
                if (string.IsNullOrEmpty(value3) || string.Compare(value3, "BelbeTia Comrade", true) != 0)
                    return false;

                value3 = (string)key2.GetValue("Suffixes");
                if (string.IsNullOrEmpty(value3) || string.Compare(value3, ".comrade", true) != 0)
                    return false;
            }
            catch (Exception ex)
            {
                // Any registry or path exception ends the check here, after it is logged, and the
                // entries count as wrong so that the caller offers to fix them.
                Log.Info("Regkey check for protocol had an expection: " + ex.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Rewrites the same entries that CheckRegistryKeys reads, using the same exepath. Existing
        /// keys are opened for writing, and missing ones are created.
        /// </summary>
        public static void FixRegistryKeys(string exepath)
        {
            try
            {
                // This writes under LocalMachine\Software\Classes, which is merged into the
                // ClassesRoot view that the check reads. Writing needs access to LocalMachine.
                // Without it, the exception is logged below.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Classes\comrade", true);
                if (key == null)
                {
                    key = Registry.LocalMachine.CreateSubKey(@"Software\Classes\comrade");
                    // This return leaves the whole method, so the plugin entries below are skipped
                    // as well.
                    if (key == null)
                        return;
                }

                key.SetValue(null, "URL:Comrade Protocol");
                key.SetValue("URL Protocol", "");
                RegistryKey key2 = key.OpenSubKey("DefaultIcon", true);
                if (key2 == null)
                {
                    key2 = key.CreateSubKey("DefaultIcon");
                    if (key2 == null)
                        return;
                }
                key2.SetValue(null, exepath);

                key2 = key.OpenSubKey("shell", true);
                if (key2 == null)
                {
                    key2 = key.CreateSubKey("shell");
                    if (key2 == null)
                        return;
                }

                RegistryKey key3 = key2.OpenSubKey("open", true);
                if (key3 == null)
                {
                    key3 = key2.CreateSubKey("open");
                    if (key3 == null)
                        return;
                }

                key2 = key3;
                key3 = key2.OpenSubKey("command", true);
                if (key3 == null)
                {
                    key3 = key2.CreateSubKey("command");
                    if (key3 == null)
                        return;
                }

                // This must match the prefix the check expects: the quoted exe path, a space, then
                // the quoted "%1".
                key3.SetValue(null, "\"" + exepath + "\" \"%1\"");
            }
            catch (Exception ex)
            {
                Log.Info("Unable to fix the registry for protocol: " + ex.Message);
            }

            // This has its own try, so an exception while fixing the protocol still lets the
            // plugin entries be written.
            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\MozillaPlugins\@comrade.belbetia.com/comrade", true);
                if (key == null)
                {
                    key = Registry.LocalMachine.CreateSubKey(@"Software\MozillaPlugins\@comrade.belbetia.com/comrade");
                    if (key == null)
                        return;
                }
                key.SetValue("ProductName", "BelbeTia Comrade");
                // This uses the same directory rule as the check, so both agree on the DLL
                // location. It throws if exepath has no backslash.
                int index = exepath.LastIndexOf(@"\");
                string dllLocation = exepath.Substring(0, index) + @"\npcomrade.dll";
                key.SetValue("Path", dllLocation);

                RegistryKey key2 = key.OpenSubKey("MimeTypes", true);
                if (key2 == null)
                {
                    key2 = key.CreateSubKey("MimeTypes");
                    if (key2 == null)
                        return;
                }

                RegistryKey key3 = key2.OpenSubKey("application/x-comrade", true);
                if (key3 == null)
                {
                    key3 = key2.CreateSubKey("application/x-comrade");
                    if (key3 == null)
                        return;
                }

                key2 = key3;
                key2.SetValue("Description", "BelbeTia Comrade");
                key2.SetValue("Suffixes", ".comrade");
            }
            catch (Exception ex)
            {
                Log.Info("Unable to fix the registry for Mozilla Plugin: " + ex.Message);
            }
        }
    }
}
