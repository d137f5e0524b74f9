/*
 * Watches attached DirectInput game controllers, reports button, point-of-view and axis changes
 * through callbacks supplied by the caller, and converts key names between their stored and
 * display forms. Initialize builds the key-name tables and stores the callbacks, interval and
 * threshold in static fields. It then opens every attached game controller, records its objects in
 * a DeviceState, seeds their current values without firing any callback and starts a background
 * polling thread. That thread compares each new reading with the stored state, invokes the
 * matching callback on a change and writes the new value back. Shutdown stops the thread, then
 * unacquires and disposes each device and the DirectInput object.
 */
using SharpDX.DirectInput;
using System.Windows.Input;
using System.Collections.Generic;
using System;
using System.Threading;

namespace InputBindings {
	/// <summary>
	/// All state is static, so the process has only one monitor, and KeyNames, KeyByName and
	/// Devices stay null until Initialize has run.
	/// </summary>
	internal class JoystickMonitor {
		/// <summary>
		/// Invoked on the polling thread with the device's position in Devices, the button or POV
		/// index, and a value: for buttons 1 means pressed and 0 means released, for POVs it is the
		/// raw controller value.
		/// </summary>
		public delegate void ButtonPressedHandler(int deviceIndex, int index, int value);
		/// <summary>
		/// Invoked on the polling thread with the device's position in Devices, the axis key from
		/// GetAxisName and the new raw axis value.
		/// </summary>
		public delegate void AxisChangedHandler(int deviceIndex, string axisName, int value);
		/// <summary>
		/// Milliseconds the polling thread sleeps between passes.
		/// </summary>
		private static int pollInterval;
		/// <summary>
		/// Minimum absolute change from the last stored axis value that counts as movement. Smaller
		/// moves are neither reported nor stored, so slow drift builds up until it crosses the
		/// threshold.
		/// </summary>
		private static int axisThreshold;
		/// <summary>
		/// Maps each supported key to the name used in binding strings; a key missing here cannot
		/// be added to a binding.
		/// </summary>
		public static Dictionary<Key,string> KeyNames;
		public static Dictionary<string,Key> KeyByName;
		private static DirectInput directInput;
		private static Thread pollThread;
		/// <summary>
		/// Set by ReleaseDevices to end PollLoop; the loop checks it only at the top of each pass.
		/// </summary>
		private static bool stopRequested;
		private static ButtonPressedHandler buttonHandler;
		private static ButtonPressedHandler povHandler;
		private static AxisChangedHandler axisHandler;
		/// <summary>
		/// One entry per attached game controller, in enumeration order; an entry's index in this
		/// list is the deviceIndex passed to the callbacks.
		/// </summary>
		public static List<DeviceState> Devices;
		/// <summary>
		/// By default this polls every 200 ms and reports an axis once it moves at least 1024 from
		/// its stored value. Any callback may be null, in which case that kind of change is still
		/// tracked but not reported.
		/// </summary>
		public static void Initialize( ButtonPressedHandler onButton=null,  ButtonPressedHandler onPov=null,  AxisChangedHandler onAxis=null,  int interval=200,  int threshold=1024) {
			KeyNames = new Dictionary<Key,string>();
			KeyNames[Key.A] = "A";
			KeyNames[Key.B] = "B";
			KeyNames[Key.C] = "C";
			KeyNames[Key.D] = "D";
			KeyNames[Key.E] = "E";
			KeyNames[Key.F] = "F";
			KeyNames[Key.G] = "G";
			KeyNames[Key.H] = "H";
			KeyNames[Key.I] = "I";
			KeyNames[Key.J] = "J";
			KeyNames[Key.K] = "K";
			KeyNames[Key.L] = "L";
			KeyNames[Key.M] = "M";
			KeyNames[Key.N] = "N";
			KeyNames[Key.O] = "O";
			KeyNames[Key.P] = "P";
			KeyNames[Key.Q] = "Q";
			KeyNames[Key.R] = "R";
			KeyNames[Key.S] = "S";
			KeyNames[Key.T] = "T";
			KeyNames[Key.U] = "U";
			KeyNames[Key.V] = "V";
			KeyNames[Key.W] = "W";
			KeyNames[Key.X] = "X";
			KeyNames[Key.Y] = "Y";
			KeyNames[Key.Z] = "Z";
			KeyNames[Key.D1] = "1";
			KeyNames[Key.D2] = "2";
			KeyNames[Key.D3] = "3";
			KeyNames[Key.D4] = "4";
			KeyNames[Key.D5] = "5";
			KeyNames[Key.D6] = "6";
			KeyNames[Key.D7] = "7";
			KeyNames[Key.D8] = "8";
			KeyNames[Key.D9] = "9";
			KeyNames[Key.D0] = "0";
			// Number-pad keys get VK_NUMPADn names, while the navigation keys below reuse Num_n
			// names; ToDisplayName and ToVirtualKeyName convert between these and readable text.
			KeyNames[Key.NumPad0] = "VK_NUMPAD0";
			KeyNames[Key.NumPad1] = "VK_NUMPAD1";
			KeyNames[Key.NumPad2] = "VK_NUMPAD2";
			KeyNames[Key.NumPad3] = "VK_NUMPAD3";
			KeyNames[Key.NumPad4] = "VK_NUMPAD4";
			KeyNames[Key.NumPad5] = "VK_NUMPAD5";
			KeyNames[Key.NumPad6] = "VK_NUMPAD6";
			KeyNames[Key.NumPad7] = "VK_NUMPAD7";
			KeyNames[Key.NumPad8] = "VK_NUMPAD8";
			KeyNames[Key.NumPad9] = "VK_NUMPAD9";
			KeyNames[Key.Capital] = "Caps_Lock";
			KeyNames[Key.Divide] = "VK_DIVIDE";
			KeyNames[Key.Multiply] = "VK_MULTIPLY";
			KeyNames[Key.Subtract] = "VK_SUBTRACT";
			KeyNames[Key.Add] = "VK_ADD";
			KeyNames[Key.Decimal] = "VK_DECIMAL";
			KeyNames[Key.Back] = "Backspace";
			KeyNames[Key.Tab] = "Tab";
			KeyNames[Key.Pause] = "VK_PAUSE";
			KeyNames[Key.Oem4] = "VK_LBRACKET";
			KeyNames[Key.Oem6] = "VK_RBRACKET";
			KeyNames[Key.OemPlus] = "VK_PLUS";
			KeyNames[Key.OemPeriod] = "VK_PERIOD";
			KeyNames[Key.Oem3] = "VK_TILDE";
			KeyNames[Key.OemComma] = "VK_COMMA";
			KeyNames[Key.Oem1] = "VK_SEMICOLON";
			KeyNames[Key.Oem7] = "VK_QUOTE";
			KeyNames[Key.Return] = "Enter";
			// Left and right modifiers share one name, so a stored binding cannot tell them apart.
			KeyNames[Key.LeftShift] = "Shift";
			KeyNames[Key.RightShift] = "Shift";
			KeyNames[Key.LeftCtrl] = "Ctrl";
			KeyNames[Key.RightCtrl] = "Ctrl";
			KeyNames[Key.Oem102] = "VK_BACKSLASH";
			KeyNames[Key.Oem2] = "VK_SLASH";
			KeyNames[Key.OemMinus] = "VK_MINUS";
			KeyNames[Key.Scroll] = "Scroll_Lock";
			KeyNames[Key.Escape] = "Esc";
			KeyNames[Key.F1] = "F1";
			KeyNames[Key.F2] = "F2";
			KeyNames[Key.F3] = "F3";
			KeyNames[Key.F4] = "F4";
			KeyNames[Key.F5] = "F5";
			KeyNames[Key.F6] = "F6";
			KeyNames[Key.F7] = "F7";
			KeyNames[Key.F8] = "F8";
			KeyNames[Key.F9] = "F9";
			KeyNames[Key.F10] = "F10";
			KeyNames[Key.F11] = "F11";
			KeyNames[Key.F12] = "F12";
			KeyNames[Key.Space] = "Space";
			// Arrow and navigation keys are stored under the Num_ name of the number-pad key in
			// the same position, e.g. Home as Num_7.
			KeyNames[Key.Left] = "Num_4";
			KeyNames[Key.Right] = "Num_6";
			KeyNames[Key.Up] = "Num_8";
			KeyNames[Key.Down] = "Num_2";
			KeyNames[Key.Insert] = "Num_0";
			KeyNames[Key.Delete] = "Num_del";
			KeyNames[Key.Home] = "Num_7";
			KeyNames[Key.End] = "Num_1";
			KeyNames[Key.Prior] = "Num_9";
			KeyNames[Key.Next] = "Num_3";
			KeyByName = new Dictionary<string,Key>();
			// The shared modifier names occur twice, and only the first pair seen is kept, so
			// Shift and Ctrl each map back to a single Key.
			foreach (KeyValuePair<Key,string> entry in KeyNames) {
				if ( !KeyByName.ContainsKey( entry.Value ) ) {
					KeyByName.Add( entry.Value, entry.Key );
				}
			}
			// These are stored before OpenDevices because its seeding pass reads axisThreshold and
			// the thread it starts reads the rest.
			pollInterval = interval;
			buttonHandler = onButton;
			povHandler = onPov;
			axisHandler = onAxis;
			axisThreshold = threshold;
			OpenDevices();
		}
		
		/// <summary>
		/// Turns a stored key name, or a '+'-joined list of names, into readable text by plain
		/// substring replacement in a fixed order. Example: "Ctrl+VK_NUMPAD7" becomes "Ctrl+Num_7",
		/// while "Num_7" (Home) becomes "home".
		/// </summary>
		public static string ToDisplayName( string name) {
			name = name.Replace( "VK_MINUS", "-" );
			name = name.Replace( "VK_BACKSLASH", "\\" );
			name = name.Replace( "VK_SLASH", "/" );
			name = name.Replace( "VK_QUOTE", "'" );
			name = name.Replace( "VK_SEMICOLON", ";" );
			name = name.Replace( "VK_COMMA", "," );
			name = name.Replace( "VK_TILDE", "`" );
			name = name.Replace( "VK_PERIOD", "." );
			name = name.Replace( "VK_PLUS", "=" );
			name = name.Replace( "VK_RBRACKET", "]" );
			name = name.Replace( "VK_LBRACKET", "[" );
			// Named keys become lowercase words, which ToVirtualKeyName maps back.
			name = name.Replace( "VK_PAUSE", "pause" );
			name = name.Replace( "VK_ADD", "add" );
			name = name.Replace( "VK_SUBTRACT", "subtract" );
			name = name.Replace( "VK_DIVIDE", "divide" );
			// The Num_x rules run before the VK_NUMPADx ones, so a number-pad key stays Num_x and
			// is never shown with the text of the navigation key that Num_x names.
			name = name.Replace( "Num_7", "home" );
			name = name.Replace( "Num_1", "end" );
			name = name.Replace( "Num_9", "pageup" );
			name = name.Replace( "Num_3", "pagedown" );
			name = name.Replace( "Num_0", "insert" );
			name = name.Replace( "Num_del", "delete" );
			name = name.Replace( "Num_8", "uparrow" );
			name = name.Replace( "Num_2", "downarrow" );
			name = name.Replace( "Num_4", "leftarrow" );
			name = name.Replace( "Num_6", "rightarrow" );
			name = name.Replace( "VK_NUMPAD0", "Num_0" );
			name = name.Replace( "VK_NUMPAD1", "Num_1" );
			name = name.Replace( "VK_NUMPAD2", "Num_2" );
			name = name.Replace( "VK_NUMPAD3", "Num_3" );
			name = name.Replace( "VK_NUMPAD4", "Num_4" );
			name = name.Replace( "VK_NUMPAD5", "Num_5" );
			name = name.Replace( "VK_NUMPAD6", "Num_6" );
			name = name.Replace( "VK_NUMPAD7", "Num_7" );
			name = name.Replace( "VK_NUMPAD8", "Num_8" );
			name = name.Replace( "VK_NUMPAD9", "Num_9" );
			return name;
		}
		
		/// <summary>
		/// Reverses ToDisplayName by substring replacement. Num_n turns into VK_NUMPADn before the
		/// navigation words turn into Num_n. So "home" ends as Num_7 rather than VK_NUMPAD7, and
		/// "Num_7" ends as VK_NUMPAD7.
		/// </summary>
		public static string ToVirtualKeyName( string name) {
			name = name.Replace( "-", "VK_MINUS" );
			name = name.Replace( "\\", "VK_BACKSLASH" );
			name = name.Replace( "/", "VK_SLASH" );
			name = name.Replace( "'", "VK_QUOTE" );
			name = name.Replace( ";", "VK_SEMICOLON" );
			name = name.Replace( ",", "VK_COMMA" );
			name = name.Replace( "`", "VK_TILDE" );
			name = name.Replace( ".", "VK_PERIOD" );
			name = name.Replace( "=", "VK_PLUS" );
			name = name.Replace( "]", "VK_RBRACKET" );
			name = name.Replace( "[", "VK_LBRACKET" );
			name = name.Replace( "pause", "VK_PAUSE" );
			name = name.Replace( "add", "VK_ADD" );
			name = name.Replace( "subtract", "VK_SUBTRACT" );
			name = name.Replace( "divide", "VK_DIVIDE" );
			name = name.Replace( "Num_0", "VK_NUMPAD0" );
			name = name.Replace( "Num_1", "VK_NUMPAD1" );
			name = name.Replace( "Num_2", "VK_NUMPAD2" );
			name = name.Replace( "Num_3", "VK_NUMPAD3" );
			name = name.Replace( "Num_4", "VK_NUMPAD4" );
			name = name.Replace( "Num_5", "VK_NUMPAD5" );
			name = name.Replace( "Num_6", "VK_NUMPAD6" );
			name = name.Replace( "Num_7", "VK_NUMPAD7" );
			name = name.Replace( "Num_8", "VK_NUMPAD8" );
			name = name.Replace( "Num_9", "VK_NUMPAD9" );
			name = name.Replace( "home", "Num_7" );
			name = name.Replace( "end", "Num_1" );
			name = name.Replace( "pageup", "Num_9" );
			name = name.Replace( "pagedown", "Num_3" );
			name = name.Replace( "insert", "Num_0" );
			name = name.Replace( "delete", "Num_del" );
			name = name.Replace( "uparrow", "Num_8" );
			name = name.Replace( "downarrow", "Num_2" );
			name = name.Replace( "leftarrow", "Num_4" );
			name = name.Replace( "rightarrow", "Num_6" );
			return name;
		}
		
		/// <summary>
		/// Stops polling and releases all devices; the stored handlers and settings are left as
		/// they are.
		/// </summary>
		public static void Shutdown() {
			ReleaseDevices();
		}
		
		/// <summary>
		/// Maps a DirectInput object type to its key in DeviceState.Axes; the empty string marks
		/// objects that are not tracked as axes, such as buttons and POVs.
		/// </summary>
		private static string GetAxisName( System.Guid objectType) {
			if ( objectType == ObjectGuid.XAxis ) {
				return "XAxis";
			}
			if ( objectType == ObjectGuid.Slider ) {
				return "slider";
			}
			if ( objectType == ObjectGuid.YAxis ) {
				return "YAxis";
			}
			if ( objectType == ObjectGuid.ZAxis ) {
				return "ZAxis";
			}
			if ( objectType == ObjectGuid.RxAxis ) {
				return "RxAxis";
			}
			if ( objectType == ObjectGuid.RyAxis ) {
				return "RyAxis";
			}
			if ( objectType == ObjectGuid.RzAxis ) {
				return "RzAxis";
			}
			return "";
		}
		
		private static void OpenDevices() {
			directInput = new DirectInput();
			Devices = new List<DeviceState>();
			foreach (DeviceInstance instance in directInput.GetDevices(SharpDX.DirectInput.DeviceClass.GameControl, SharpDX.DirectInput.DeviceEnumerationFlags.AttachedOnly)) {
				DeviceState device = new DeviceState();
				device.DeviceHandle = new Joystick( directInput,instance.InstanceGuid );
				// Absolute mode makes axis readings positions rather than deltas, which the
				// threshold comparison against the stored value relies on.
				device.DeviceHandle.Properties.AxisMode = DeviceAxisMode.Absolute;
				// The device has to be acquired before GetCurrentState can read it.
				device.DeviceHandle.Acquire();
				JoystickState initialState = device.DeviceHandle.GetCurrentState();
				// The initial values come from the state arrays in object enumeration order, while
				// entries are keyed by ObjectId.InstanceNumber, which PollLoop later matches
				// against positions in the same arrays.
				int buttonSlot = 0;
				int povSlot = 0;
				foreach (DeviceObjectInstance deviceObject in device.DeviceHandle.GetObjects()) {
					if ( deviceObject.ObjectType == ObjectGuid.Button ) {
						ButtonState button = new ButtonState();
						button.ButtonName = deviceObject.Name;
						button.Offset = deviceObject.Offset;
						button.IsPressed = initialState.Buttons[ buttonSlot++];
						device.Buttons[ deviceObject.ObjectId.InstanceNumber ] = button;
					}
					if ( deviceObject.ObjectType == ObjectGuid.PovController ) {
						PovState pov = new PovState();
						pov.PovName = deviceObject.Name;
						pov.Offset = deviceObject.Offset;
						pov.Value = initialState.PointOfViewControllers[ povSlot++];
						device.Povs[ deviceObject.ObjectId.InstanceNumber ] = pov;
					}
					string axisName = GetAxisName( deviceObject.ObjectType );
					// Only the first object of each axis kind is kept, so a second slider is not
					// tracked; Value starts at 0 and is seeded below.
					if ( axisName != "" && !device.Axes.ContainsKey( axisName ) ) {
						AxisState axis = new AxisState();
						axis.AxisName = deviceObject.Name;
						axis.Value = 0;
						axis.Offset = deviceObject.Offset;
						device.Axes[ axisName ] = axis;
					}
				}
				Devices.Add( device );
			}
			{
				int deviceCount = Devices.Count;
				for (int deviceIndex = 0; deviceIndex < deviceCount; deviceIndex++) {
					// An exception while reading one device is swallowed, so the remaining devices
					// are still seeded and the thread still starts.
					try {
						JoystickState state = Devices[ deviceIndex ].DeviceHandle.GetCurrentState();
						int count = state.Buttons.Length;
						for (int buttonIndex = 0; buttonIndex < count; buttonIndex++) {
							if ( Devices[ deviceIndex ].Buttons.ContainsKey( buttonIndex ) ) {
								Devices[ deviceIndex ].Buttons[ buttonIndex ].SetPressed( state.Buttons[ buttonIndex ] );
							}
						}
						count = state.PointOfViewControllers.Length;
						for (int povIndex = 0; povIndex < count; povIndex++) {
							if ( Devices[ deviceIndex ].Povs.ContainsKey( povIndex ) ) {
								Devices[ deviceIndex ].Povs[ povIndex ].SetValue( state.PointOfViewControllers[ povIndex ] );
							}
						}
							// Axes follow the same threshold rule as PollLoop, but a reading
							// within the threshold of 0 is stored as 0. Example with threshold
							// 1024: an X reading of 500 stores 0, and an X reading of 32767 stores
							// 32767.
							foreach (KeyValuePair<string,AxisState> axis in Devices[ deviceIndex ].Axes) {
								int value = 0;
								switch ( axis.Key ) {
									case "RxAxis":
										if ( System.Math.Abs( state.RotationX - axis.Value.Value ) < axisThreshold ) {
											break;
										}
										value = state.RotationX;
										break;
									case "RyAxis":
										if ( System.Math.Abs( state.RotationY - axis.Value.Value ) < axisThreshold ) {
											break;
										}
										value = state.RotationY;
										break;
									case "RzAxis":
										if ( System.Math.Abs( state.RotationZ - axis.Value.Value ) < axisThreshold ) {
											break;
										}
										value = state.RotationZ;
										break;
									case "XAxis":
										if ( System.Math.Abs( state.X - axis.Value.Value ) < axisThreshold ) {
											break;
										}
										value = state.X;
										break;
									case "YAxis":
										if ( System.Math.Abs( state.Y - axis.Value.Value ) < axisThreshold ) {
											break;
										}
										value = state.Y;
										break;
									case "ZAxis":
										if ( System.Math.Abs( state.Z - axis.Value.Value ) < axisThreshold ) {
											break;
										}
										value = state.Z;
										break;
									case "slider":
										// Only the first entry of state.Sliders is read.
										if ( System.Math.Abs( state.Sliders[ 0] - axis.Value.Value ) >= axisThreshold ) {
											value = state.Sliders[ 0];
										}
										break;
								}
								axis.Value.SetValue( value );
							}
					}
					catch {
					}
				}
			}
			// IsBackground is left unset, so this is a foreground thread and keeps the process
			// alive until Shutdown sets stopRequested.
			pollThread = new Thread( new ThreadStart( PollLoop ));
			pollThread.Start();
		}
		
		/// <summary>
		/// Runs until stopRequested is set. Each pass reads every device, reports changed buttons,
		/// POVs and axes, stores each new value, then sleeps pollInterval milliseconds. All
		/// handlers run on this thread.
		/// </summary>
		private static void PollLoop() {
			while ( !stopRequested ) {
				{
					int deviceCount = Devices.Count;
					for (int deviceIndex = 0; deviceIndex < deviceCount; deviceIndex++) {
						try {
							JoystickState state = Devices[ deviceIndex ].DeviceHandle.GetCurrentState();
							int count = state.Buttons.Length;
							// For a device whose instance name contains either listed string, only
							// the first 33 button positions are examined.
							if ( Devices[ deviceIndex ].DeviceHandle.Properties.InstanceName.Contains( "X-56" ) || Devices[ deviceIndex ].DeviceHandle.Properties.InstanceName.Contains( "X-55" ) ) {
								if ( count > 33 ) {
									count = 33;
								}
							}
							for (int buttonIndex = 0; buttonIndex < count; buttonIndex++) {
								if ( Devices[ deviceIndex ].Buttons.ContainsKey( buttonIndex ) ) {
									// A callback fires only on a transition between pressed and
									// released, so a held button is reported once.
									if ( ( state.Buttons[ buttonIndex ]&& !Devices[ deviceIndex ].Buttons[ buttonIndex ].IsPressed ) || ( !state.Buttons[ buttonIndex ] && Devices[ deviceIndex ].Buttons[ buttonIndex ].IsPressed ) ) {
										int pressed = 0;
										if ( state.Buttons[ buttonIndex ] ) {
											pressed = 1;
										}
										if ( buttonHandler != null ) {
											buttonHandler.Invoke( deviceIndex, buttonIndex, pressed );
										}
										// The stored state is updated after the handler returns,
										// so during the call IsPressed still holds the previous
										// value.
										Devices[ deviceIndex ].Buttons[ buttonIndex ].SetPressed( state.Buttons[ buttonIndex ] );
									}
								}
							}
							count = state.PointOfViewControllers.Length;
							for (int povIndex = 0; povIndex < count; povIndex++) {
								// Any change in the raw POV value is reported; no threshold
								// applies.
								if ( Devices[ deviceIndex ].Povs.ContainsKey( povIndex ) && state.PointOfViewControllers[ povIndex ] != Devices[ deviceIndex ].Povs[ povIndex ].Value ) {
									if ( povHandler != null ) {
										povHandler.Invoke( deviceIndex, povIndex, state.PointOfViewControllers[ povIndex ] );
									}
									Devices[ deviceIndex ].Povs[ povIndex ].SetValue( state.PointOfViewControllers[ povIndex ] );
								}
							}
							foreach (KeyValuePair<string,AxisState> axis in Devices[ deviceIndex ].Axes) {
								// changed marks a real move separately from value, because 0 is
								// itself a valid axis reading.
								bool changed = false;
								int value= 0;
								switch ( axis.Key ) {
									case "RxAxis":
										if ( System.Math.Abs( state.RotationX - axis.Value.Value ) < axisThreshold ) {
											break;
										}
										changed = true;
										value = state.RotationX;
										break;
									case "RyAxis":
										if ( System.Math.Abs( state.RotationY - axis.Value.Value ) < axisThreshold ) {
											break;
										}
										changed = true;
										value = state.RotationY;
										break;
									case "RzAxis":
										if ( System.Math.Abs( state.RotationZ - axis.Value.Value ) < axisThreshold ) {
											break;
										}
										changed = true;
										value = state.RotationZ;
										break;
									case "XAxis":
										if ( System.Math.Abs( state.X - axis.Value.Value ) < axisThreshold ) {
											break;
										}
										changed = true;
										value = state.X;
										break;
									case "YAxis":
										if ( System.Math.Abs( state.Y - axis.Value.Value ) < axisThreshold ) {
											break;
										}
										changed = true;
										value = state.Y;
										break;
									case "ZAxis":
										if ( System.Math.Abs( state.Z - axis.Value.Value ) < axisThreshold ) {
											break;
										}
										changed = true;
										value = state.Z;
										break;
									case "slider":
										if ( System.Math.Abs( state.Sliders[ 0] - axis.Value.Value ) >= axisThreshold ) {
											changed = true;
											value = state.Sliders[ 0];
										}
										break;
								}
								// Example with threshold 1024 and a stored X of 32767: a reading
								// of 33000 differs by 233 and is ignored, while a reading of 40000
								// differs by 7233 and is stored and reported.
								if ( changed ) {
									axis.Value.SetValue( value );
									if ( axisHandler != null ) {
										axisHandler.Invoke( deviceIndex, axis.Key, value );
									}
								}
							}
						}
						catch {
						}
					}
				}
				Thread.Sleep( pollInterval );
			}
		}
		
		/// <summary>
		/// The poll thread is stopped first so it no longer reads devices that are about to be
		/// disposed; Join waits for the current pass and its sleep to finish.
		/// </summary>
		private static void ReleaseDevices() {
			if ( pollThread != null && pollThread.IsAlive ) {
				stopRequested = true;
				pollThread.Join();
				// Cleared so that a later Initialize can run a new loop.
				stopRequested = false;
			}
			foreach (DeviceState device in Devices) {
				device.DeviceHandle.Unacquire();
				device.DeviceHandle.Dispose();
			}
			Devices.Clear();
			if ( directInput != null ) {
				directInput.Dispose();
			}
		}
		
		/// <summary>
		/// Last known state of one button, updated only through SetPressed.
		/// </summary>
		public class ButtonState {
			public string ButtonName;
			public bool IsPressed;
			public int Offset;
			
			public void SetPressed( bool pressed) {
				IsPressed = pressed;
			}
		}
		
		/// <summary>
		/// Last stored raw value of one axis; AxisName holds the device's own object name, not the
		/// key used in Axes.
		/// </summary>
		public class AxisState {
			public string AxisName;
			public int Offset;
			public int Value;
			
			public void SetValue( int value) {
				Value = value;
			}
		}
		
		/// <summary>
		/// Last raw value of one point-of-view controller, compared for inequality on each poll.
		/// </summary>
		public class PovState {
			public string PovName;
			public int Offset;
			public int Value;
			
			public void SetValue( int value) {
				Value = value;
			}
		}
		
		/// <summary>
		/// One opened controller and its tracked objects: buttons and POVs keyed by instance
		/// number, axes by GetAxisName key.
		/// </summary>
		public class DeviceState {
			public Joystick DeviceHandle;
			public Dictionary<int, ButtonState> Buttons;
			public Dictionary<int, PovState> Povs;
			public Dictionary<string, AxisState> Axes;
			
			public DeviceState() {
				Buttons = new Dictionary<int, ButtonState>();
				Axes = new Dictionary<string, AxisState>();
				Povs = new Dictionary<int, PovState>();
			}
			
			/// <summary>
			/// Unacquires the handle only if it is not disposed, so after ReleaseDevices this does
			/// nothing.
			/// </summary>
			~DeviceState() {
				if ( DeviceHandle != null && !DeviceHandle.IsDisposed ) {
					DeviceHandle.Unacquire();
				}
			}
		}
	}
}
