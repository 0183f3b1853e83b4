using System;
using System.Collections.Generic;
using Microsoft.Win32;

namespace Melsarex.MultiMark.Helpers
{
	public static class RegistryHelper
	{
		public static bool SetKey(List<string> path, string keyName, object value)
		{
			// get branch to path
			try
			{
				var myKey = Registry.CurrentUser.OpenSubKey("Software", true); // the assume path is in CurrenUser\Software\.... 
				if (myKey == null)
					return false;

				RegistryKey x = myKey;
				foreach (var s in path)
				{
					var key = s.Trim();
					if (key != string.Empty)
					{
						myKey = x.OpenSubKey(key, true);
						if (myKey == null)
							myKey = x.CreateSubKey(key);
						x = myKey;
					}
				}

				myKey.SetValue(keyName, value);
			}
			catch (Exception e)
			{
				return false;
			}

			return true;
		}

		public static string GetKey(List<string> path, string keyName, string defaultValue)
		{
			// get branch to path
			try
			{
				var myKey = Registry.CurrentUser.OpenSubKey("Software", true); // the assume path is in CurrenUser\Software\.... 
				if (myKey == null)
					return null;

				RegistryKey x = myKey;
				foreach (var s in path)
				{
					var key = s.Trim();
					if (key != string.Empty)
					{
						myKey = x.OpenSubKey(key, true);
						if (myKey == null)
							myKey = x.CreateSubKey(key);
						x = myKey;
					}
				}

				var value = myKey.GetValue(keyName.Trim());


				if (value == null)
				{
					myKey.SetValue(keyName, defaultValue);
					value = defaultValue;
				}

				return value.ToString();
			}
			catch (Exception e)
			{
				return null;
			}
		}


		public static bool DeleteKey(List<string> path, string keyName)
		{
			// get branch to path
			try
			{
				var myKey = Registry.CurrentUser.OpenSubKey("Software", true); // the assume path is in CurrenUser\Software\.... 
				if (myKey == null)
					return false;

				foreach (var s in path)
				{
					var key = s.Trim();
					if (key != string.Empty)
					{
						myKey = myKey.OpenSubKey(key, true);
						if (myKey == null)
							return false;
					}
				}

				var value = myKey.GetValue(keyName.Trim());

				if (value != null)
					myKey.DeleteValue(keyName.Trim());


				return true;
			}
			catch (Exception e)
			{
				return false;
			}
		}
	}
}
