/*
 * Checks the installed NVIDIA driver version and, when it is below a fixed minimum, adds a driver
 * notice to the application's notice list. The driver's display name comes from the registry's
 * display class key, with a fixed name as the fallback.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;

using BelbeTia.Core.Win32;
using Comrade.Reactions;

namespace Comrade
{
	public class DisplayDriverCheck
	{
		public const string NVIDIA_MIN_VERSION_DISPLAY = "174.74";
		/// <summary>
		/// Integer form of the minimum that ver is compared against; 17474 is the displayed
		/// "174.74" with the dot removed.
		/// </summary>
		private const int NVIDIA_MIN_VERSION = 17474;

		public static void CheckDriver()
		{
			string driver_desc;
			string version;
			int ver = NVIDIA_MIN_VERSION;
			// ver starts at the minimum, and a false result ends the check with no notice.
			if (BelbeTia.Core.Win32.Win32Helper.GetNvidiaForceWareVersion(ref ver) == false)
			{
				return;
			}
			
			getInfo(out driver_desc, out version);
			if (String.IsNullOrEmpty(driver_desc))
				driver_desc = "NVIDIA ForceWare";

			// For example, 16985 is below 17474 and produces a notice, while an equal version does
			// not.
			if (ver < NVIDIA_MIN_VERSION)
			{
				NoticeBase notice = DriverNotice.CreateNotice(driver_desc, ver.ToString());
				if (notice != null)
				{
					App.Notices.Add(notice);
				}
			}
		}

		/// <summary>
		/// 從登錄中取得驅動程序的詳細信息
		/// 包括驅動名稱、驅動版本
		/// 取不到時為空字串
		/// </summary>
		static void getInfo(out string description, out string version)
		{

			description = string.Empty;
			version = string.Empty;
			// Any registry exception is swallowed, so the outputs keep whatever was already
			// assigned.
			try
			{
				RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\Class", false);
				// Takes the first subkey whose Class value is exactly "Display"; with no match,
				// both outputs stay empty.
				rk = FindKey(rk, "Class", "Display");
				if (rk == null)
					return;

				description = getKeyValue(rk, "DriverDesc");
				version = getKeyValue(rk, "DriverVersion");
				
			}
			catch (Exception)
			{
			}
		}

		static RegistryKey FindKey(RegistryKey key, string name, string value)
		{
			string[] names = key.GetSubKeyNames();
			foreach (string n in names)
			{
				RegistryKey r = key.OpenSubKey(n, false);
				if (r == null)
					continue;

				string name_value = r.GetValue(name) as string;
				if (name_value != null && name_value.Equals(value))
					return r;
			}
			return null;
		}
		static string getKeyValue(RegistryKey key, string value)
		{
			string[] names = key.GetSubKeyNames();
			foreach (string n in names)
			{
				RegistryKey r = key.OpenSubKey(n, false);
				// Only the first subkey is read, because the loop returns on its first pass.
				return r.GetValue(value) as string;
			}
			return string.Empty;
		}
	}
}
