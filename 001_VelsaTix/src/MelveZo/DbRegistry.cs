using Microsoft.Win32;

namespace MelveZo
{
	public sealed class DbRegistry
	{

		public static void RemoveKey(string Path)
		{
			//not allowed in vista 32bits, need to modify HKLM/Software/Microsoft/WindowsNT/CurrentVersion/Image File Execution Options
			//it may be not allowed because the software is Installed directly in %programFile% and not %programData%
			try
			{
				Registry.LocalMachine.DeleteSubKeyTree(Path);
			}
			catch {}
		}

		/// <summary>
		/// A missing key, a missing value and any access error all return an empty string.
		/// </summary>
		public static string ReadKey(string Path, string SubKey)
		{
			try
			{
				RegistryKey k = Registry.LocalMachine.OpenSubKey(Path);
				if (k == null)
				{
					return string.Empty;
				}
				
				string v = k.GetValue(SubKey).ToString();

				k.Close();
				
				return v;
			}
			catch 
			{
                return string.Empty; 
			}
		}

		public static void WriteKey(string Path, string SubKey, string Value, RegistryValueKind Kind)
		{
			try
			{
				// The key must already exist. Nothing is created, and any failure is ignored.
				RegistryKey k = Registry.LocalMachine.OpenSubKey(Path, true);
				k.SetValue(SubKey, Value, Kind);
			}
			catch
			{

			}
		}
	}
}
