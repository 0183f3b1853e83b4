using System;
using System.Linq;

namespace Jalvania
{
	public class LicenseHelper
	{
		public uint GetMaxUserCount(string serial)
		{
			var l = serial.Split('-');
			if (l.Count() != 4)
				return 0;
			
			var usercount_key = AppKey.FromHex(l[1]) & 0xff;
	
			return usercount_key;
		}

	}

	public class AppKey
	{
		private string _name;
		private uint _key1;
		private static Random _myrandom;

		public string Name
		{
			get { return _name; }
		}

		public uint Key1
		{
			get { return _key1; }
		}

		public AppKey(string name, uint key1)
		{
			_key1 = key1;
			_name = name;
		}

		public AppKey(string name, string hexkey1)
		{
			_key1 = FromHex(hexkey1);
			_name = name;
		}

		public static string ToHex(uint v)
		{
			return v.ToString("X8");
		}

		public static uint FromHex(string v)
		{
			uint v2 = 0;

			try
			{
				v2 = UInt32.Parse(v, System.Globalization.NumberStyles.HexNumber);
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.Message);
			}

			return v2;
		}

		public static ulong LongRandom(long min = 0, long max = int.MaxValue)
		{
			if (_myrandom == null)
				_myrandom = new Random();

			var result = (ulong) _myrandom.Next((int) min, (int) max);
			result <<= 32;
			result |= (ulong) _myrandom.Next((int) min, (int) max);
			return result;
		}

		public static UInt32 RandomInt()
		{
			if (_myrandom == null)
				_myrandom = new Random();

			var result = (uint) _myrandom.Next(Int32.MinValue, Int32.MaxValue);
			return result;
		}
	}
}
