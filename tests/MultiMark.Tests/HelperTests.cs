using System;
using System.Collections.Generic;
using System.IO;
using Jalvania;
using Melsarex.MultiMark.Helpers;
using Xunit;

namespace MultiMark.Tests
{
	public class HelperTests
	{
		[Fact]
		public void ASerialsUserCountIsTheLowByteOfItsSecondGroup()
		{
			var helper = new LicenseHelper();
			Assert.Equal(0xA5u, helper.GetMaxUserCount("0000-12A5-0000-0000"));
			Assert.Equal(0u, helper.GetMaxUserCount("0000-12A5-0000"));
			Assert.Equal(0u, helper.GetMaxUserCount("0000-12A5-0000-0000-0000"));
			Assert.Equal(0u, helper.GetMaxUserCount(ApplicationInfo.Shadow));
		}

		[Fact]
		public void AppKeysConvertHexBothWaysAndMakeRandomKeysInRange()
		{
			Assert.Equal("00ABCDEF", AppKey.ToHex(0xABCDEF));
			Assert.Equal(0xFFFFFFFFu, AppKey.FromHex("ffffffff"));
			Assert.Equal(0u, AppKey.FromHex("not hex"));
			Assert.Equal(0x1234u, new AppKey("app", "1234").Key1);

			ulong key = AppKey.LongRandom(3, 5);
			Assert.InRange(key >> 32, 3ul, 4ul);
			Assert.InRange(key & 0xFFFFFFFF, 3ul, 4ul);
		}

		[Fact]
		public void SettingsAreSetReadDefaultedAndDeletedUnderAPath()
		{
			var path = new List<string> { ApplicationInfo.ApplicationName, " tests ", Guid.NewGuid().ToString() };
			Assert.Equal("first", RegistryHelper.GetKey(path, "Pen", "first"));
			Assert.Equal("first", RegistryHelper.GetKey(path, "Pen", "second"));
			Assert.True(RegistryHelper.SetKey(path, "Pen", 7));
			Assert.Equal("7", RegistryHelper.GetKey(path, "Pen", "second"));
			Assert.True(RegistryHelper.DeleteKey(path, "Pen"));
			Assert.Equal("third", RegistryHelper.GetKey(path, "Pen", "third"));
			Assert.False(RegistryHelper.DeleteKey(new List<string> { Guid.NewGuid().ToString() }, "Pen"));
		}

		[Fact]
		public void TheScreenshotsFolderIsMadeWhenMissing()
		{
			Assert.Equal("multimark", ApplicationInfo.ApplicationName);
			string folder = ApplicationInfo.ScreenShotsFolder;
			Directory.Delete(folder);
			Assert.True(Directory.Exists(ApplicationInfo.ScreenShotsFolder));
		}
	}
}
