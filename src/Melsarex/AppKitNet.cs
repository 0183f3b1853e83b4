/*
 * Wraps the native appkit.dll input library so that several pointing devices and keyboards can be
 * tracked at once. Activate registers AppCallback with the library and starts it. The library then
 * calls AppCallback for each input event; it asks for the device type, creates an InputDevice
 * through AddDevice the first time a device is seen, and updates that device's position and
 * buttons. The first mouse or network device to send an event becomes master. When UseOSMouse is
 * set, the callback skips the master's events and Update copies the operating system cursor into
 * it instead. The devices array is indexed by the library's device index and, together with the
 * DeviceAdded event, is how application code sees the devices.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Melsarex
{
	public delegate void MultiDeviceHandler(MultiDeviceArgs mdargs);

	public enum InputDeviceType
	{
		WUNDERDEVICE,
		NETWORK,
		MOUSE
	}

	/// <summary>
	/// Carries the affected device to DeviceAdded and DeviceRemoved handlers.
	/// </summary>
	public class MultiDeviceArgs : EventArgs
	{
		public InputDevice InputDevice;
		

		public MultiDeviceArgs(InputDevice inpdev)
		{
			InputDevice = inpdev;
	
		}
	}
	/// <summary>
	/// Holds one device's position and up to BUTTON_MAX buttons. A button number outside 0..5 reads
	/// as false, and writes to it are ignored.
	/// </summary>
	public class InputDevice
	{
		private const int BUTTON_MAX = 6;

		// Stores position of mouse cursor
		public int X;
		public int Y;
		public int ID;
		public int Index;
		public string Name;
		public InputDeviceType Type;

		public static bool BUTTONSTATE_DOWN = true;
		public static bool BUTTONSTATE_UP = false;

		/// <summary>
		/// Current up or down state for each button, written by SetButtonState.
		/// </summary>
		private bool[] buttonstate;
		/// <summary>
		/// Latched press flags: set when a button goes from up to down, and cleared only by
		/// ClearClicked.
		/// </summary>
		private bool[] buttonclicked;

		public InputDevice(int id)
		{
			ID = id;
			buttonstate = new bool[BUTTON_MAX];
			buttonclicked = new bool[BUTTON_MAX];
		}

		public bool IsButtonClicked(int button)
		{
			if (button < 0 || button >= BUTTON_MAX)
				return false;

			return buttonclicked[button];
		}

		public void ClearClicked(int button)
		{
			if (button < 0 || button >= BUTTON_MAX)
				return;

			buttonclicked[button] = false;
		}

		public bool IsButtonDown(int button)
		{
			if (button < 0 || button >= BUTTON_MAX)
				return false;

			return buttonstate[button];
		}

		/// <summary>
		/// A click is recorded only on an up-to-down change. For example, with button 1 up,
		/// SetButtonState(1, true) sets clicked; a second true call changes nothing; a later false
		/// call releases the button but leaves clicked true until ClearClicked(1).
		/// </summary>
		public void SetButtonState(int button, bool state)
		{
			if (button < 0 || button >= BUTTON_MAX)
				return;

			if (!buttonstate[button])
			{
				if (state)
					buttonclicked[button] = true;
			}
				buttonstate[button] = state;
		}
	}

	public class AppKitNet : IDisposable
	{
		bool done;

		public delegate int MetaCallback(int index, int event_type, int A, int B, int C);

		MetaCallback myeventcallback;

		private MultiDeviceHandler _multiDeviceAdded;
		private MultiDeviceHandler _multiDeviceRemoved;

		private InputDevice[] devices;
		
		/// <summary>
		/// The accessors change the handler list without a lock. If another thread replaces the
		/// field between the read and CompareExchange, the exchange returns a different delegate
		/// and the loop rebuilds the combination from that value.
		/// </summary>
		public event MultiDeviceHandler DeviceAdded
		{
			add
			{
				MultiDeviceHandler _myHandlerStorage = _multiDeviceAdded;
				MultiDeviceHandler a, b;

				do
				{
					a = _myHandlerStorage;
					b = (MultiDeviceHandler)Delegate.Combine(a, value);
					_myHandlerStorage = System.Threading.Interlocked.CompareExchange<MultiDeviceHandler>(ref _multiDeviceAdded, b, a);
				}
				while (_myHandlerStorage != a);
			}

			remove
			{
				MultiDeviceHandler _myHandlerStorage = _multiDeviceAdded;
				MultiDeviceHandler a, b;

				do
				{
					a = _myHandlerStorage;
					b = (MultiDeviceHandler)Delegate.Remove(a, value);
					_myHandlerStorage = System.Threading.Interlocked.CompareExchange<MultiDeviceHandler>(ref _multiDeviceAdded, b, a);
				}
				while (_myHandlerStorage != a);
			}

		}


		/// <summary>
		/// Same compare-and-swap pattern as DeviceAdded, applied to the removal handler list.
		/// </summary>
		public event MultiDeviceHandler DeviceRemoved
		{
			add
			{
				MultiDeviceHandler _myHandlerStorage = _multiDeviceRemoved;
				MultiDeviceHandler a, b;

				do
				{
					a = _myHandlerStorage;
					b = (MultiDeviceHandler)Delegate.Combine(a, value);
					_myHandlerStorage = System.Threading.Interlocked.CompareExchange<MultiDeviceHandler>(ref _multiDeviceRemoved, b, a);
				}
				while (_myHandlerStorage != a);
			}

			remove
			{
				MultiDeviceHandler _myHandlerStorage = _multiDeviceRemoved;
				MultiDeviceHandler a, b;

				do
				{
					a = _myHandlerStorage;
					b = (MultiDeviceHandler)Delegate.Remove(a, value);
					_myHandlerStorage = System.Threading.Interlocked.CompareExchange<MultiDeviceHandler>(ref _multiDeviceRemoved, b, a);
				}
				while (_myHandlerStorage != a);
			}

		}

		// Do not change this, contract with appkit.dll
		private enum DEVICE_TYPE
		{
			DEVICE_TYPE_NONE,
			DEVICE_TYPE_KEYBOARD,
			DEVICE_TYPE_MOUSE,
			DEVICE_TYPE_HID,
			DEVICE_TYPE_NETWORK
		}

		// Do not change this, contract with appkit.dll
		private enum EVENT_TYPE
		{
			EVENT_MOUSE_REL = 10,
			EVENT_MOUSE_ABS = 11,
			EVENT_MOUSE_WHEEL = 12,
			EVENT_MOUSE_BUTTON = 13,
			EVENT_KEYBOARD_KEY = 20,
			EVENT_HID_UNKNOWN = 30
		}


#region DLL Methods
		#region Base methods

		/// <summary>
		/// PtrToStringAnsi copies the native ANSI string into a managed string.
		/// </summary>
		public static string AppCode()
		{
			IntPtr ptr = appkit_appcode();
			string appcode = Marshal.PtrToStringAnsi(ptr);
			return appcode;
		}

		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int appkit_start();

		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int appkit_start_network();

		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int appkit_stop();

		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int appkit_mouse_position(int index, out int x, out int y);

		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int appkit_mouse_position_x(int index, out int x);

		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int appkit_mouse_position_y(int index, out int y);

		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int appkit_device_master(int index);

		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int appkit_device_unmaster(int index);

		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int appkit_event_callback_set(MulticastDelegate eventfunc);

		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int appkit_device_type(int index, out int type);

		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr appkit_appcode();
		#endregion

		#region License and sdk check

		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int appkit_license_check(string license_code);

		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int appkit_sdk_verify(UInt64 key, UInt64 appkey);

		#endregion
		[DllImport("appkit.dll", CallingConvention = CallingConvention.Cdecl)]
		private static extern int appkit_set_max_users(int max);

#endregion

		int count;
		int _max_screen_width;
		int _max_screen_height;
		int _min_screen_width;
		int _min_screen_height;

		bool _sdk_check_valid;

		public int Count
		{
			get
			{
				return count;
			}
		}

		/// <summary>
		/// x and y become the lower bounds and width and height the upper bounds, used directly as
		/// coordinates. For example, SetScreenLimit(100, 50, 800, 600) keeps X within 100..800 and
		/// Y within 50..600.
		/// </summary>
		public void SetScreenLimit(int x, int y, int width, int height)
		{
			_max_screen_width = width;
			_max_screen_height = height;
			_min_screen_width = x;
			_min_screen_height = y;
		}

		/// <summary>
		/// The uint arguments widen to UInt64 for the native call. Only a return of 1 counts as
		/// valid, and the result is cached for IsValidSdk.
		/// </summary>
		public bool SdkVerify(uint key, uint appkey)
		{
			_sdk_check_valid = appkit_sdk_verify(key, appkey) == 1;
			return _sdk_check_valid;
		}

		public int SetMaxUsers(int max)
		{
			int answer = appkit_set_max_users(max);

			return answer;
		}

		public bool IsValidSdk()
		{
			return _sdk_check_valid;
		}


		static AppKitNet appkitnet;

		/// <summary>
		/// Creates the shared instance on first access.
		/// </summary>
		public static AppKitNet Instance
		{
			get
			{
				if (appkitnet == null)
				{
					appkitnet = new AppKitNet();
				}
				return appkitnet;
			}
		}

		int _current_index;
		/// <summary>
		/// -1 means no master chosen yet; handleMaster and AppCallback fill these in from the first
		/// qualifying event.
		/// </summary>
		int _master_mouse_index = -1;
		int _master_keyboard_index = -1;
		int MaxPointDevices = 512;

		/// <summary>
		/// Stays true, so relative movement is always clamped. All four limit fields start at zero,
		/// so until SetScreenLimit or SetScreenSize is called, every clamped position ends up as 0.
		/// </summary>
		bool _enforce_screen_limits = true;

		// Keeps track of which index was given to which id (id is assigned from appkit.dll path index)
		Dictionary<int, int> _indexer = new Dictionary<int, int>();

		public bool UseOSMouse = true;

		public AppKitNet()
		{
			devices = new InputDevice[MaxPointDevices];		
		}

		// Adds a device to be managed
		public InputDevice AddDevice(int index, InputDeviceType type)
		{
	
			// Returns null when the table is full or the index has no slot. Otherwise the device
			// is stored at its own index, and DeviceAdded is raised on the calling thread before
			// Count increases.
			if (Count >= MaxPointDevices)
				return null;

			if (index < 0 || index >= MaxPointDevices)
				return null;

			InputDevice device = new InputDevice(index);
			device.Type = type;
			device.Index = index;

			lock (devices)
			{
				devices[device.Index] = device;
		
			}

			if (_multiDeviceAdded != null)
			{
				MultiDeviceArgs args = new MultiDeviceArgs(device);
				_multiDeviceAdded(args);
			}
			count++;

			return device;
		}

		// Stops and cleans up device path controller
		public void Stop()
		{
			done = true;
			appkit_stop();
		}


		// Activate
		public void Activate()
		{		
			// Keeping the delegate in a field keeps it reachable by the garbage collector while
			// the native library holds a pointer to it.
			myeventcallback = new MetaCallback(AppCallback);
	
			appkit_event_callback_set(myeventcallback);

			if (appkit_start_network() != 0)
			{
				MessageBox.Show("Activation not ok");
				return;
			}
	
		}

		// Initialize
		public bool Init(string application, string version)
		{
	
			
			return true;
		}

		// Updates the master mouse device from the operating system cursor and buttons
		public void Update()
		{
			// Returns immediately until a master mouse has been chosen by the callback.
			if (_master_mouse_index == -1)
				return;

			InputDevice indev = GetDeviceByIndex(_master_mouse_index);

			if (indev != null)
			{
				if (indev.Type == InputDeviceType.MOUSE)
				{
					Point pt = Control.MousePosition;

					MouseButtons btns = Control.MouseButtons;

					// These are equality tests on the button flags, so a button counts as down
					// only when it is the only button held.
					if (btns == MouseButtons.Left)
					{
						indev.SetButtonState(1, InputDevice.BUTTONSTATE_DOWN);

					} else
					{
						indev.SetButtonState(1, InputDevice.BUTTONSTATE_UP);
					}
					if (btns == MouseButtons.Right)
					{
						indev.SetButtonState(2, InputDevice.BUTTONSTATE_DOWN);

					} else
					{
						indev.SetButtonState(2, InputDevice.BUTTONSTATE_UP);
					}

					// Point.IsEmpty is true at (0, 0), so a cursor at the screen origin does not
					// update the stored position.
					if (!pt.IsEmpty)
					{
						indev.X = pt.X;
						indev.Y = pt.Y;
					}
				}
			}
		}

		public void SetScreenSize(int width, int height)
		{
			_max_screen_width = width;
			_max_screen_height = height;
		}
		
		public InputDevice GetDeviceByIndex(int index)
		{		
			if (index < 0 || index >= MaxPointDevices)
				return null;

			return devices[index];
		}

		public void Dispose()
		{
			appkit_stop();
		}

		/// <summary>
		/// Gives each new id the next sequential index, starting at 0, and returns the same index
		/// whenever that id is seen again.
		/// </summary>
		int getIndex(int id)
		{
			int index = 0;
			if (_indexer.ContainsKey(id))
			{
				index = _indexer[id];
			} else
			{
				index = _current_index++;
			_indexer.Add(id, index);
			}
			return index;
		}

		// make this devices master
		public bool SetMaster(int id, bool on)
		{
			if (on)
			{
				appkit_device_master(id);
			}
			else
			{
				appkit_device_unmaster(id);
			}
			return true;
		}

		public int MasterMouseIndex
		{
			get
			{
				return _master_mouse_index;
			}
		}

		// Stream position data from this device
		bool handleMaster(int id, int event_type, int A, int B, int C)
		{
			if (_master_mouse_index == -1)
			{
				appkit_device_master(id);
				_master_mouse_index = id;

				if (UseOSMouse)
				AddDevice(id, InputDeviceType.MOUSE);
				return false;
			}

			if (id == _master_mouse_index)
			{
				return true;
			}
			return false;
		}

#region callback method
		bool _shifton;

		// Called from appkit.dll - when arriving events are handed to the sdk by the operating system
		// Arriving events can correspond to the virtual device types 
		// WUNDERDEVICE, NETWORK or MOUSE, KEYBOARD
		int AppCallback(int index, int event_type, int A, int B, int C)
		{
			int device_type = 0;

			// Check type of device
			int ret = appkit_device_type(index, out device_type);

			if (ret == 0)
			{
				if ((int)DEVICE_TYPE.DEVICE_TYPE_KEYBOARD == device_type)
				{
					
					// When A is 0x10 and B is 42, the shift flag follows C, where 1 sets it and
					// any other value clears it. While the flag is set, an event with A equal to
					// 27 stops the library.
					if (A == 0x10 && B == 42)
					{
						_shifton = C==1;
					}
				
					if (_shifton && 27 == A)
					{
						Console.WriteLine("Shift Escape pressed (B = {0}, C= {1})", B, C);
						appkit_stop();
					}
					// The first keyboard to send an event is made master and remembered.
					if (-1 == _master_keyboard_index)
					{
						appkit_device_master(index);
						_master_keyboard_index = index;
						Console.WriteLine("KB with index {0} Mastered", index);
					}
				}

				// Mouse or WUNDERDEVICE #2
				if (((int)DEVICE_TYPE.DEVICE_TYPE_MOUSE == device_type) || ((int)DEVICE_TYPE.DEVICE_TYPE_NETWORK == device_type) )
				{
					// Event arrived, handle master mouse
					if (handleMaster(index, event_type, A, B, C) == true)
					{
						// With UseOSMouse, the master's own events are dropped here because Update
						// supplies its position.
						if (UseOSMouse)
							return 1;
					}
				
					InputDevice inpdev = GetDeviceByIndex(index);
					if (inpdev == null)
					{
						// A device first seen here starts at position (A, B). A mouse-type device
						// is recorded as WUNDERDEVICE, and a network device as NETWORK.
						if ((int)DEVICE_TYPE.DEVICE_TYPE_MOUSE == device_type)
							inpdev = AddDevice(index, InputDeviceType.WUNDERDEVICE);
						else if ((int)DEVICE_TYPE.DEVICE_TYPE_NETWORK == device_type)
							inpdev = AddDevice(index, InputDeviceType.NETWORK);

						if (inpdev != null)
						{
							inpdev.X = A;
							inpdev.Y = B;
						} else
						{
							// Returns 0 when AddDevice refuses the device; every other path
							// returns 1.
							return 0;
						}
					}

					if (event_type == (int)EVENT_TYPE.EVENT_MOUSE_BUTTON)
					{
						// For button events, A is the button number and a B of 1 means pressed.
						inpdev.SetButtonState(A, B == 1);
				
					}

					if (event_type == (int)EVENT_TYPE.EVENT_MOUSE_REL)
					{
						// accumulate the x,y deltas because this is the first device
						// following devices may use absolute mode (ie. tablets)

						inpdev.X += A;
						inpdev.Y += B;
						
						if (_enforce_screen_limits)
						{
							// Clamps the accumulated position to the limits. For example, with a
							// maximum width of 1920, X = 1910 and A = 25 gives 1935, which is
							// stored as 1920.
							inpdev.X = Math.Min(Math.Max(_min_screen_width, inpdev.X), _max_screen_width);
							inpdev.Y = Math.Min(Math.Max(_min_screen_height, inpdev.Y), _max_screen_height);
						}
					}
				}

			}

			return 1;
		}
		#endregion
	}
}
