using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Melsarex;
using Melsarex.MultiMark.Lib;
using Xunit;

namespace MultiMark.Tests
{
	public class DeviceTests
	{
		// Event lines: delay_ms index device_type event_type A B C, with AppKitNet's numbers:
		// devices 1 keyboard, 2 mouse, 4 network; events 10 relative motion, 13 button, 20 key.

		[Fact]
		public void ASecondMouseAndANetworkPointerEachGetAPenAndTheMouseDraws()
		{
			using (var rig = new Rig(
				"300 1 2 10 0 0 0", "0 2 4 10 0 0 0", "0 2 4 10 150 100 0",
				"50 1 2 10 60 50 0", "50 1 2 13 1 1 0", "50 1 2 10 40 0 0", "50 1 2 10 40 0 0", "50 1 2 13 1 0 0"))
			{
				var threads = new List<Thread>();
				rig.Controller.OnNewPen += (s, e) => threads.Add(Thread.CurrentThread);
				Ui.Until(() => rig.Controller.MultiPens.Count == 3);
				Assert.Equal(new[] { Thread.CurrentThread, Thread.CurrentThread }, threads);
				MultiPen mouse = rig.Controller.MultiPens.Single(p => p.Index == 1);
				MultiPen network = rig.Controller.MultiPens.Single(p => p.Index == 2);
				Assert.False(mouse.IsMaster);
				Assert.Equal((int)MultiDrawMode.Pencil, mouse.PenType);
				Ui.Until(() => network.Cursor.Visible);
				Assert.Equal((int)MultiDrawMode.Pencil, network.PenType);

				Ui.Until(() => !AppKitNet.Instance.GetDeviceByIndex(1).IsButtonDown(1) && mouse.X == 140);
				Ui.Pump(50);
				for (int x = 40; x <= 120; x += 10)
					Assert.True(Pixels.Is(rig.Canvas, x, 40, Color.Black), "x = " + x);
				Assert.True(Pixels.Is(rig.Canvas, 80, 50, Color.White));
			}
		}

		[Fact]
		public void TheDeviceLayerSortsMastersClampsMotionAndStopsOnShiftEscape()
		{
			var kit = new AppKitNet();
			var added = new List<InputDevice>();
			kit.DeviceAdded += a => { lock (added) added.Add(a.InputDevice); };
			kit.SetScreenLimit(10, 10, 300, 200);
			var log = new StringWriter();
			TextWriter console = Console.Out;
			Console.SetOut(TextWriter.Synchronized(log));
			try
			{
				Ui.NewDeviceLayer(
					"0 3 1 20 65 30 1", "0 4 1 20 66 48 1",
					"0 1 2 10 0 0 0", "0 1 2 10 1000 -5 0", "0 1 2 13 1 1 0", "0 1 2 13 1 0 0",
					"0 6 4 10 20 30 0", "0 600 2 10 0 0 0",
					"0 3 1 20 16 42 1", "0 3 1 20 27 1 1", "0 7 2 10 0 0 0");
				kit.Activate();
				Ui.Until(() => log.ToString().Contains("Shift Escape"));
				Ui.Pump(100);
			}
			finally
			{
				Console.SetOut(console);
			}

			Assert.Equal(0, kit.MasterMouseIndex);
			Assert.Equal(new[] { 0, 1, 6 }, added.Select(d => d.Index).ToArray());
			Assert.Equal(new[] { InputDeviceType.MOUSE, InputDeviceType.WUNDERDEVICE, InputDeviceType.NETWORK }, added.Select(d => d.Type).ToArray());
			Assert.Contains("KB with index 3 Mastered", log.ToString());
			Assert.DoesNotContain("KB with index 4", log.ToString());

			InputDevice mouse = kit.GetDeviceByIndex(1);
			Assert.Equal(new Point(300, 10), new Point(mouse.X, mouse.Y));
			Assert.False(mouse.IsButtonDown(1));
			Assert.True(mouse.IsButtonClicked(1));
			Assert.Null(kit.GetDeviceByIndex(600));
			Assert.Null(kit.GetDeviceByIndex(7));
			Assert.Equal(3, kit.Count);
			Assert.True(kit.SetMaster(1, true));

			var unwatched = new AppKitNet();
			unwatched.AddDevice(5, InputDeviceType.WUNDERDEVICE);
			Assert.Equal(1, unwatched.Count);
		}

		[Fact]
		public void TheSdkCheckIsRefusedAndMaxUsersHoldsBackDevices()
		{
			var kit = new AppKitNet();
			Assert.False(kit.SdkVerify(0x12345678, 0x9abcdef0));
			Assert.False(kit.IsValidSdk());
			Assert.False(string.IsNullOrEmpty(AppKitNet.AppCode()));

			var added = new List<int>();
			kit.SetScreenLimit(0, 0, 100, 100);
			kit.DeviceAdded += a => { lock (added) added.Add(a.InputDevice.Index); };
			try
			{
				Assert.Equal(0, kit.SetMaxUsers(2));
				Ui.NewDeviceLayer("0 1 2 10 0 0 0", "0 2 2 10 0 0 0", "0 1 2 10 5 5 0");
				kit.Activate();
				Ui.Until(() => kit.GetDeviceByIndex(1) != null && kit.GetDeviceByIndex(1).X == 5);
				Ui.Pump(50);
				Assert.Equal(new[] { 0, 1 }, added);
			}
			finally
			{
				kit.SetMaxUsers(1024);
				kit.Stop();
			}
		}

		[Fact]
		public void ADeviceHasButtonsZeroToFiveAndLatchesAClickUntilCleared()
		{
			var device = new InputDevice(1);
			device.SetButtonState(6, InputDevice.BUTTONSTATE_DOWN);
			device.SetButtonState(-1, InputDevice.BUTTONSTATE_DOWN);
			Assert.False(device.IsButtonDown(6));
			Assert.False(device.IsButtonClicked(-1));

			device.SetButtonState(5, InputDevice.BUTTONSTATE_DOWN);
			device.SetButtonState(5, InputDevice.BUTTONSTATE_UP);
			Assert.False(device.IsButtonDown(5));
			Assert.True(device.IsButtonClicked(5));
			device.ClearClicked(5);
			Assert.False(device.IsButtonClicked(5));

			device.SetButtonState(0, InputDevice.BUTTONSTATE_DOWN);
			device.ClearClicked(0);
			device.SetButtonState(0, InputDevice.BUTTONSTATE_DOWN);
			Assert.True(device.IsButtonDown(0));
			Assert.False(device.IsButtonClicked(0));
		}
	}
}
