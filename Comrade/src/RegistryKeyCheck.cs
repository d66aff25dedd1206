/*
 * Verifies and rewrites the registry entries that register a "comrade" URL protocol handler and a
 * browser plugin, both tied to the executable path passed in. CheckRegistryKeys walks the protocol
 * key under HKEY_CLASSES_ROOT and the plugin key under HKEY_LOCAL_MACHINE, and returns false at
 * the first missing key or differing value. FixRegistryKeys writes those same values, creating any
 * missing keys under HKEY_LOCAL_MACHINE\Software\Classes, which HKEY_CLASSES_ROOT merges into its
 * view. Both methods derive the plugin DLL path the same way, from the directory of exepath.
 */
using System;
using Microsoft.Win32;
using BelbeTia.Core.Diagnostics;

namespace Comrade
{
    public class RegistryKeyCheck
    {
        /// <summary>
        /// Returns true only when every value matches what FixRegistryKeys writes; string
        /// comparisons ignore case.
        /// </summary>
        public static bool CheckRegistryKeys(string exepath)
        {
            try
            {
                RegistryKey key = Registry.ClassesRoot.OpenSubKey("comrade");
                // just make sure the protocol is registered
                if (key == null)
                    return false;

                // A missing or empty default value fails the check, as does any text other than
                // the protocol description.
                string value = (string)key.GetValue(null);
                if (string.IsNullOrEmpty(value) || string.Compare(value, "URL:Comrade Protocol", true) != 0)
                    return false;

                value = (string)key.GetValue("URL Protocol");
                // The "URL Protocol" value must exist and be empty; a missing value reads as null
                // and fails.
                if (value == null || value != String.Empty)
                    return false;

                RegistryKey subKey = key.OpenSubKey("DefaultIcon");
                if (subKey == null)
                    return false;

                string iconPath = (string)subKey.GetValue(null);
                // The icon must equal exepath exactly apart from case, so a value with an icon
                // index appended, such as ",0", fails.
                if (string.IsNullOrEmpty(iconPath) || string.Compare(iconPath, exepath, true) != 0)
                    return false;

                subKey = key.OpenSubKey("shell");
                if (subKey == null)
                    return false;

                subKey = subKey.OpenSubKey("open");
                if (subKey == null)
                    return false;

                subKey = subKey.OpenSubKey("command");
                if (subKey == null)
                    return false;

                string data = (string)subKey.GetValue(null);
                // Only the prefix is checked, so arguments after the quoted "%1" still pass; this
                // prefix is the full string FixRegistryKeys writes.
                if (string.IsNullOrEmpty(data) || !data.StartsWith("\"" + exepath + "\" \"%1\"", true, null))
                    return false;

                RegistryKey pluginKey = Registry.LocalMachine.OpenSubKey(@"Software\MozillaPlugins\@comrade.belbetia.com/comrade");
                if (pluginKey == null)
                    return false;

                data = (string)pluginKey.GetValue("ProductName");
                // A missing ProductName reads as null, which string.Compare orders before any
                // string, so the check fails without throwing.
                if (string.Compare(data, "BelbeTia Comrade", true) != 0)
                    return false;

                data = (string)pluginKey.GetValue("Path");
                // For exepath C:\Apps\Comrade\comrade.exe this gives
                // C:\Apps\Comrade\npcomrade.dll. A path with no backslash makes index -1,
                // Substring throws, and the catch returns false.
                int index = exepath.LastIndexOf(@"\");
                string dllLocation = exepath.Substring(0, index) + @"\npcomrade.dll";
                if (string.IsNullOrEmpty(data) || string.Compare(data, dllLocation, true) != 0)
                    return false;

                subKey = pluginKey.OpenSubKey("MimeTypes");
                if (subKey == null)
                    return false;

                subKey = subKey.OpenSubKey("application/x-comrade");
                if (subKey == null)
                    return false;

                data = (string)subKey.GetValue("Description");
                if (string.IsNullOrEmpty(data) || string.Compare(data, "BelbeTia Comrade", true) != 0)
                    return false;

                data = (string)subKey.GetValue("Suffixes");
                if (string.IsNullOrEmpty(data) || string.Compare(data, ".comrade", true) != 0)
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
        /// Repairs the two registrations in separate try blocks, so an exception in the protocol
        /// part is logged and the plugin part still runs. A null from CreateSubKey returns from the
        /// whole method, which skips the plugin part.
        /// </summary>
        public static void FixRegistryKeys(string exepath)
        {
            try
            {
                // Opening with write access throws if the process may not write here; the
                // exception is logged below.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Classes\comrade", true);
                if (key == null)
                {
                    key = Registry.LocalMachine.CreateSubKey(@"Software\Classes\comrade");
                    if (key == null)
                        return;
                }

                key.SetValue(null, "URL:Comrade Protocol");
                // An empty "URL Protocol" value is what CheckRegistryKeys expects.
                key.SetValue("URL Protocol", "");
                RegistryKey subKey = key.OpenSubKey("DefaultIcon", true);
                if (subKey == null)
                {
                    subKey = key.CreateSubKey("DefaultIcon");
                    if (subKey == null)
                        return;
                }
                subKey.SetValue(null, exepath);

                subKey = key.OpenSubKey("shell", true);
                if (subKey == null)
                {
                    subKey = key.CreateSubKey("shell");
                    if (subKey == null)
                        return;
                }

                RegistryKey childKey = subKey.OpenSubKey("open", true);
                if (childKey == null)
                {
                    childKey = subKey.CreateSubKey("open");
                    if (childKey == null)
                        return;
                }

                // The next key is opened or created under shell\open, giving shell\open\command.
                subKey = childKey;
                childKey = subKey.OpenSubKey("command", true);
                if (childKey == null)
                {
                    childKey = subKey.CreateSubKey("command");
                    if (childKey == null)
                        return;
                }

                // The quoted exe path followed by the quoted "%1" placeholder is the exact prefix
                // that CheckRegistryKeys looks for.
                childKey.SetValue(null, "\"" + exepath + "\" \"%1\"");
            }
            catch (Exception ex)
            {
                Log.Info("Unable to fix the registry for protocol: " + ex.Message);
            }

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
                int index = exepath.LastIndexOf(@"\");
                // Uses the same derivation as the check, so the stored Path matches it. An exepath
                // without a backslash throws here and is logged.
                string dllLocation = exepath.Substring(0, index) + @"\npcomrade.dll";
                key.SetValue("Path", dllLocation);

                RegistryKey subKey = key.OpenSubKey("MimeTypes", true);
                if (subKey == null)
                {
                    subKey = key.CreateSubKey("MimeTypes");
                    if (subKey == null)
                        return;
                }

                RegistryKey childKey = subKey.OpenSubKey("application/x-comrade", true);
                if (childKey == null)
                {
                    childKey = subKey.CreateSubKey("application/x-comrade");
                    if (childKey == null)
                        return;
                }

                subKey = childKey;
                subKey.SetValue("Description", "BelbeTia Comrade");
                // These two values are the last ones CheckRegistryKeys compares.
                subKey.SetValue("Suffixes", ".comrade");
            }
            catch (Exception ex)
            {
                Log.Info("Unable to fix the registry for Mozilla Plugin: " + ex.Message);
            }
        }
    }
}
