/*
 * Holds one binding, either a keyboard combination or a single controller button, and converts it
 * to and from a text form. LoadFromString parses "key:" strings of '+'-joined names through
 * JoystickMonitor.KeyByName, or "button:" strings made of device name, button name, device GUID
 * and button index. ToBindingString writes the same format back, and GetDisplayText gives readable
 * text. AddKey and BindButton add to the binding, while Reset clears it together with the public
 * flags. JoystickMonitor.Initialize has to run first, because key handling reads its name tables.
 */
using System.Windows.Input;
using System.Collections.Generic;
using System;

namespace InputBindings {
	[Obsolete( "This has been replaced by Binding to allow support for the POV switch." )]
	internal class KeyButtonMappingInstance {
		/// <summary>
		/// Tells whether the key set or the button fields are in use; AddKey, BindButton and the
		/// parser set it.
		/// </summary>
		private MappingType mappingType;
		private string deviceName;
		private string buttonName;
		private Guid deviceGuid;
		private int buttonIndex;
		public bool IsArmed;
		public bool IsLocked;
		public bool IsCaptured;
		public bool IsLatched;
		public bool IsRecording;
		/// <summary>
		/// The keys in the combination; only the keys matter, and every stored value is true.
		/// </summary>
		private Dictionary<Key,bool> keys;
		public KeyButtonMappingInstance() {
			mappingType = MappingType.None;
			keys = new Dictionary<Key,bool>();
			Reset();
		}
		
		public void LoadFromString( string binding) {
			Reset();
			// An empty string leaves a cleared, unbound mapping.
			if ( binding == "" ) {
				return;
			}
			string lower = binding.ToLower();
			if ( lower.StartsWith( "button:", StringComparison.CurrentCultureIgnoreCase ) ) {
				mappingType = MappingType.Button;
				// Substring(7) removes the "button:" prefix. Commas inside names are stored as
				// VK_COMMA so the string splits into exactly four parts.
				string[] parts = binding.Substring(7).Split(new char[]{ ',' });
				// Any other number of parts leaves the type as Button with every field reset, so
				// IsUnbound returns true.
				if ( parts.Length == 4 ) {
					Guid guid = Guid.Empty;
					int index = -1;
					try {
						// A GUID that fails to parse stays Guid.Empty and a bad index becomes -1;
						// either one leaves the mapping unbound.
						Guid.TryParse( parts[ 2], out guid );
						if ( !int.TryParse( parts[ 3], out index ) ) {
							index = -1;
						}
						deviceName = parts[ 0].Replace( "VK_COMMA", "," );
						buttonName = parts[ 1].Replace( "VK_COMMA", "," );
						deviceGuid = guid;
						buttonIndex = index;
					}
					catch {
					}
				}
			}
			else {
				if ( lower.StartsWith( "key:", StringComparison.CurrentCultureIgnoreCase ) ) {
					mappingType = MappingType.Keyboard;
					// Names missing from KeyByName are skipped, and AddKey's limits can drop
					// further keys, so the loaded set may be smaller than the string.
					string[] keyNames = binding.Substring(4).Split(new char[]{ '+' });
					int count = keyNames.Length;
					for (int i = 0; i < count; i++) {
						if ( JoystickMonitor.KeyByName.ContainsKey( keyNames[ i]) ) {
							AddKey( JoystickMonitor.KeyByName[ keyNames[ i]] );
						}
					}
					return;
				}
			}
		}
		
		public string ToBindingString() {
			if ( HasButtonBinding() || HasKeys() ) {
				if ( mappingType == MappingType.Keyboard ) {
					return "key:" + GetKeyString();
				}
				if ( mappingType == MappingType.Button ) {
					// Format "B" writes the GUID in braces, which Guid.TryParse in LoadFromString
					// reads back.
					return "button:" + deviceName.Replace( ",", "VK_COMMA" ) + "," + buttonName.Replace( ",", "VK_COMMA" ) + "," + deviceGuid.ToString( "B" ) + "," + buttonIndex.ToString();
				}
			}
			return "";
		}
		
		public string GetDisplayText() {
			if ( HasButtonBinding() || HasKeys() ) {
				if ( mappingType == MappingType.Keyboard ) {
					return GetKeyDisplayText();
				}
				if ( mappingType == MappingType.Button ) {
					return deviceName + ", " + buttonName;
				}
			}
			return "";
		}
		
		public void Reset() {
			keys.Clear();
			deviceGuid = Guid.Empty;
			deviceName = "";
			buttonName = "";
			buttonIndex = -1;
			mappingType = MappingType.None;
			IsArmed = false;
			IsLocked = false;
			IsCaptured = false;
			IsLatched = false;
			IsRecording = false;
		}
		
		public bool IsUnbound() {
			if ( mappingType == MappingType.Keyboard ) {
				return false;
			}
			// A button binding needs both a device GUID other than Guid.Empty and an index other
			// than -1.
			if ( deviceGuid == Guid.Empty || buttonIndex == -1 ) {
				return true;
			}
			return false;
		}
		
		public int GetButtonIndex() {
			return buttonIndex;
		}
		
		/// <summary>
		/// Binds only when the mapping is unbound and the GUID or index differs from the stored
		/// one; the result tells whether the binding changed.
		/// </summary>
		public bool BindButton( Guid guid,  int index,  string device,  string button) {
			if ( IsUnbound() ) {
				if ( deviceGuid != guid || buttonIndex != index ) {
					deviceGuid = guid;
					buttonIndex = index;
					deviceName = device;
					buttonName = button;
					mappingType = MappingType.Button;
					return true;
				}
			}
			return false;
		}
		
		public bool HasButtonBinding() {
			if ( deviceGuid != Guid.Empty && buttonIndex != -1 ) {
				return true;
			}
			return false;
		}
		
		/// <summary>
		/// Allows at most three keys when Shift or Ctrl is among them, otherwise two. Example:
		/// Ctrl, then A, then B gives three keys, but after A and B there is no room left for Ctrl.
		/// </summary>
		private bool CanAddKey() {
			if ( mappingType == MappingType.Button ) {
				return false;
			}
			if ( keys.ContainsKey( Key.LeftShift ) || keys.ContainsKey( Key.RightShift ) || keys.ContainsKey( Key.LeftCtrl ) || keys.ContainsKey( Key.RightCtrl ) ) {
				if ( keys.Count < 3 ) {
					return true;
				}
			}
			else {
				if ( keys.Count < 2 ) {
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// Returns the live dictionary, so any change the caller makes alters this binding.
		/// </summary>
		public Dictionary<Key,bool> GetPressedKeys() {
			return keys;
		}
		
		private string GetKeyString() {
			if ( mappingType != MappingType.Keyboard ) {
				return "";
			}
			string result = "";
			// Keys are joined in dictionary order, using their names from
			// JoystickMonitor.KeyNames.
			foreach( KeyValuePair<Key,bool> entry in keys) {
				if ( result != "" ) {
					result += "+";
				}
				result += JoystickMonitor.KeyNames[ entry.Key ];
			}
			return result;
		}
		
		private string GetKeyDisplayText() {
			if ( mappingType != MappingType.Keyboard ) {
				return "";
			}
			return JoystickMonitor.ToDisplayName( GetKeyString() );
		}
		
		public bool AddKey( Key key) {
			// Fails for a key with no stored name, for a duplicate, or when CanAddKey refuses.
			if ( JoystickMonitor.KeyNames.ContainsKey( key ) && CanAddKey() && !keys.ContainsKey( key ) ) {
				keys[ key] = true;
				mappingType = MappingType.Keyboard;
				return true;
			}
			return false;
		}
		
		public bool HasKeys() {
			return keys.Count > 0;
		}
		
		private enum MappingType {
			None,
			Keyboard,
			Button,
		}
	}
}
