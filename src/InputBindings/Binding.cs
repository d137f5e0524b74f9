/*
 * Holds one input binding: a keyboard chord or a joystick button or POV direction (Binding), or a
 * joystick axis (AxisBinding). Each converts to and from a comma-separated text form. Deserialize
 * and SetKeysFromString start from the state Reset leaves. TryPressKey and TryAssign fill a
 * binding from live input. Serialize writes the prefix key:, button:, pov: or axis: and escapes
 * commas inside names as VK_COMMA, so Split(',') on reading yields the expected field count. Key
 * names are resolved through the KeyByName and KeyNames tables on JoystickMonitor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace InputBindings
{
    /// <summary>
    /// Stores either a set of held keys in currentKeys or a joystick device GUID with a button, an
    /// optional secondary button, or a POV index. ctype records which kind is active and selects
    /// the branch taken in Serialize, Describe and NeedsMapping.
    /// </summary>
    internal class Binding
    {
        private BindingKind ctype = BindingKind.None;

        private string deviceText = "";
        private string buttonText = "";
        private string secondaryButtonText = "";

        private string povText = "";

        private Guid inputDeviceGuid = Guid.Empty;

        /// <summary>
        /// Button, secondary and POV indices use -1 for unassigned, and IsMapped, NeedsMapping and
        /// Serialize all test for that value.
        /// </summary>
        private int button = -1;

        private int secondaryButton = -1;

        private int pov = -1;

        private int povDegree = -1;

        /// <summary>
        /// These option flags are cleared by Reset and copied by CopyFrom, but none of them is part
        /// of the text Serialize writes.
        /// </summary>
        public bool isInverted = false;

        public bool isLocked = false;

        public bool isRepeating = false;

        public bool isToggled = false;

        public bool isHeld = false;

        public bool hasSecondary = false;

        private enum BindingKind { None, Keyboard, Joystick }

        /// <summary>
        /// Keys of a keyboard chord. Only the keys matter to serialization; TryPressKey sets each
        /// value to true and CopyKeyStatesFrom overwrites the values.
        /// </summary>
        private Dictionary<Key, bool> currentKeys;

        public Binding()
        {
            ctype = BindingKind.None;

            // Must exist before Reset runs, because Reset calls currentKeys.Clear() and would
            // otherwise throw NullReferenceException.
            currentKeys = new Dictionary<Key, bool>();

            Reset();
        }

        /// <summary>
        /// Parses a '+'-joined chord such as LeftCtrl+A. Names missing from KeyByName are skipped,
        /// and keys beyond the CanPressKey limit are dropped without error.
        /// </summary>
        public void SetKeysFromString(string inputKey)
        {
            Reset();

            if (inputKey == "") { return; }

            ctype = BindingKind.Keyboard;
            foreach (string keyPart in inputKey.Split('+'))
            {
                if (JoystickMonitor.KeyByName.ContainsKey(keyPart)) { TryPressKey(JoystickMonitor.KeyByName[keyPart]); }
            }
        }

        public void Deserialize(string binding)
        {
            Reset();

            if (binding == "") { return; }

            string lower = binding.ToLower();

            // The prefix is compared ignoring case, but the payload is cut from the original
            // string so names keep their case. 'button:' is 7 characters, so Substring(7) starts
            // at the device name.
            if (lower.StartsWith("button:", StringComparison.CurrentCultureIgnoreCase))
            {
                ctype = BindingKind.Joystick;

                string[] info = binding.Substring(7).Split(',');

                // Expects exactly four fields: device name, button name, device GUID and button
                // index. Any other count leaves the fields reset while the kind is already
                // Joystick, so IsMapped stays false and Serialize returns an empty string.
                if (info.Length == 4)
                {
                    Guid guid = Guid.Empty;
                    int newButton = -1;
                    try
                    {
                        // A GUID that fails to parse comes back as Guid.Empty, so the binding
                        // stays unmapped.
                        Guid.TryParse(info[2], out guid);

                        // int.TryParse yields 0 on failure, so -1 is restored here to keep the
                        // unassigned marker; otherwise bad text would read as button 0.
                        if (!int.TryParse(info[3], out newButton)) { newButton = -1; }

                        deviceText = info[0].Replace("VK_COMMA", ",");
                        buttonText = info[1].Replace("VK_COMMA", ",");
                        inputDeviceGuid = guid;
                        button = newButton;
                    }
                    catch
                    {
                    }
                }
            }

            // Control reaches here after the button branch too, but a string starting with
            // 'button:' cannot also start with 'pov:' or 'key:', so nothing further changes.
            if (lower.StartsWith("pov:", StringComparison.CurrentCultureIgnoreCase))
            {
                ctype = BindingKind.Joystick;

                string[] info = binding.Substring(4).Split(',');

                // Expects five fields: device, POV name, GUID, POV index and degree. For example,
                // pov:Stick,Hat,{guid},0,9000 gives pov 0 and povDegree 9000.
                if (info.Length == 5)
                {
                    Guid guid = Guid.Empty;
                    int newPov = -1;
                    try
                    {
                        Guid.TryParse(info[2], out guid);

                        if (!int.TryParse(info[3], out newPov)) { newPov = -1; }

                        deviceText = info[0].Replace("VK_COMMA", ",");
                        povText = info[1].Replace("VK_COMMA", ",");
                        inputDeviceGuid = guid;
                        pov = newPov;

                        // Unlike the index, a failed parse here leaves povDegree at 0 rather than
                        // -1.
                        int.TryParse(info[4], out povDegree);
                    }
                    catch
                    {
                    }
                }

                return;
            }
            else if (lower.StartsWith("key:", StringComparison.CurrentCultureIgnoreCase))
            {
                ctype = BindingKind.Keyboard;

                foreach (string keyPart in binding.Substring(4).Split('+'))
                {
                    if (JoystickMonitor.KeyByName.ContainsKey(keyPart))
                    {
                        TryPressKey(JoystickMonitor.KeyByName[keyPart]);
                    }
                }

                return;
            }
        }

        /// <summary>
        /// Writes the form Deserialize reads back. For example, device "Pad, 2" with button "B1" at
        /// index 3 becomes button:PadVK_COMMA 2,B1,{guid},3. A button wins over a POV when both are
        /// set, and the secondary button is not written.
        /// </summary>
        public string Serialize()
        {
            // Keyboard chords have no device GUID, so they pass this test through HasPressedKeys.
            if (IsMapped() || HasPressedKeys())
            {
                if (ctype == BindingKind.Keyboard)
                {
                    return "key:" + KeyAsText();
                }
                else if (ctype == BindingKind.Joystick)
                {
                    if (buttonText != "" && button != -1)
                    {
                        return "button:" + deviceText.Replace(",", "VK_COMMA") + "," + buttonText.Replace(",", "VK_COMMA") + "," + inputDeviceGuid.ToString("B") + "," + button.ToString();
                    }
                    else if (povText != "" && pov != -1)
                    {
                        return "pov:" + deviceText.Replace(",", "VK_COMMA") + "," + povText.Replace(",", "VK_COMMA") + "," + inputDeviceGuid.ToString("B") + "," + pov.ToString() + "," + povDegree.ToString();
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Same output as Serialize, except that a keyboard chord is written without the 'key:'
        /// prefix.
        /// </summary>
        public string SerializeValue()
        {
            if (IsMapped() || HasPressedKeys())
            {
                if (ctype == BindingKind.Keyboard)
                {
                    return KeyAsText();
                }
                else if (ctype == BindingKind.Joystick)
                {
                    if (buttonText != "" && button != -1)
                    {
                        return "button:" + deviceText.Replace(",", "VK_COMMA") + "," + buttonText.Replace(",", "VK_COMMA") + "," + inputDeviceGuid.ToString("B") + "," + button.ToString();
                    }
                    else if (povText != "" && pov != -1)
                    {
                        return "pov:" + deviceText.Replace(",", "VK_COMMA") + "," + povText.Replace(",", "VK_COMMA") + "," + inputDeviceGuid.ToString("B") + "," + pov.ToString() + "," + povDegree.ToString();
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Builds the readable label. Keyboard chords go through KeyAsDisplayText. Joystick
        /// bindings join device and input names, for example "Pad, B1|B2" when a secondary is set
        /// or "Pad, Hat:9000" for a POV.
        /// </summary>
        public string Describe()
        {
            if (IsMapped() || HasPressedKeys())
            {
                if (ctype == BindingKind.Keyboard)
                {
                    return KeyAsDisplayText();
                }
                else if (ctype == BindingKind.Joystick)
                {
                    if (!IsMapped()) { return "UNMAPPED"; }

                    if (buttonText != "" && button != -1)
                    {
                        if (!hasSecondary)
                            return deviceText + ", " + buttonText;
                        else
                            return deviceText + ", " + buttonText + "|" + secondaryButtonText;
                    }
                    else if (povText != "" && pov != -1)
                    {
                        return deviceText + ", " + povText + ":" + povDegree.ToString();
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// Returns every field to its unassigned value and sets the kind to None. The constructor,
        /// Deserialize and SetKeysFromString all begin here.
        /// </summary>
        public void Reset()
        {
            currentKeys.Clear();
            inputDeviceGuid = Guid.Empty;
            deviceText = "";
            buttonText = "";
            button = -1;
            secondaryButtonText = "";
            secondaryButton = -1;
            isLocked = false;
            isRepeating = false;
            isInverted = false;
            isToggled = false;
            pov = -1;
            povText = "";
            povDegree = -1;
            isHeld = false;
            hasSecondary = false;
            ctype = BindingKind.None;
        }

        /// <summary>
        /// Copies the mapping and flags but not ctype or currentKeys. The target keeps its own kind
        /// and chord, so NeedsMapping and Serialize on it still follow its old kind.
        /// </summary>
        public void CopyFrom(Binding other)
        {
            deviceText = other.deviceText;
            buttonText = other.buttonText;
            secondaryButtonText = other.secondaryButtonText;
            povText = other.povText;
            inputDeviceGuid = other.inputDeviceGuid;
            button = other.button;
            secondaryButton = other.secondaryButton;
            pov = other.pov;
            povDegree = other.povDegree;
            isInverted = other.isInverted;
            isLocked = other.isLocked;
            isRepeating = other.isRepeating;
            isToggled = other.isToggled;
            isHeld = other.isHeld;
            hasSecondary = other.hasSecondary;
        }

        /// <summary>
        /// Keyboard bindings never need a device input. Any other binding needs mapping when no
        /// GUID is set, when neither a button nor a POV is set, or when hasSecondary asks for a
        /// second button that is still -1. TryAssign changes a binding only while this holds.
        /// </summary>
        public bool NeedsMapping()
        {
            if (ctype == BindingKind.Keyboard) { return false; }
            if (inputDeviceGuid == Guid.Empty)
            {
                return true;
            }
            else
            {
                if ((button == -1 && pov == -1) || (secondaryButton == -1 && hasSecondary))
                {
                    return true;
                }
            }
            return false;
        }

        public int GetButtonIndex()
        {
            return button;
        }

        public int GetSecondaryIndex()
        {
            return secondaryButton;
        }

        public int GetPovIndex()
        {
            return pov;
        }

        /// <summary>
        /// Casts without a range check; in the default unchecked context an unset degree of -1
        /// becomes uint.MaxValue.
        /// </summary>
        public uint GetPovDirection()
        {
            return (uint)povDegree;
        }

        public Guid GetDeviceGuid()
        {
            return inputDeviceGuid;
        }

        /// <summary>
        /// Applies a detected input only while NeedsMapping holds and the input differs from the
        /// current one. With hasSecondary true and both slots at -1, assigning 5 sets button 5.
        /// Assigning 7 next sets secondaryButton 7, and NeedsMapping turns false. A POV is taken
        /// only when newButton is -1, and any accepted input sets the kind to Joystick.
        /// </summary>
        public bool TryAssign(Guid newInputDeviceGuid, int newButton, int newPov, string newDeviceText, string newButtonText, int newPovDegree)
        {
            if (NeedsMapping())
            {
                if ((inputDeviceGuid != newInputDeviceGuid) || (button != newButton || (secondaryButton != newButton && hasSecondary) || (pov != newPov)))
                {
                    inputDeviceGuid = newInputDeviceGuid;
                    deviceText = newDeviceText;
                    if (newButton != -1)
                    {
                        // When a secondary is already present, the pair restarts: the primary is
                        // cleared here, and the block below stores the new button and clears the
                        // secondary.
                        if(secondaryButton != -1) { button = -1; }
                        // This check runs before the primary is filled, so the first button given
                        // to an empty binding never lands in the secondary slot.
                        if (secondaryButton == -1 && hasSecondary && button != -1)
                        {
                            secondaryButton = newButton;
                            secondaryButtonText = newButtonText;
                        }
                        if (button == -1)
                        {
                            button = newButton;
                            buttonText = newButtonText;
                            secondaryButton = -1;
                            secondaryButtonText = "";
                        }
                    }
                    else if (newPov != -1)
                    {
                        pov = newPov;
                        povText = newButtonText;
                        povDegree = newPovDegree;
                    }
                    ctype = BindingKind.Joystick;

                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True only with a device GUID plus a button or POV index, so keyboard chords never count
        /// as mapped here.
        /// </summary>
        public bool IsMapped()
        {
            if (inputDeviceGuid != Guid.Empty)
            {
                if (button != -1 || pov != -1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Walks a snapshot list of this binding's keys so that values can be overwritten during
        /// the loop. Other must contain each of these keys, or the indexer throws
        /// KeyNotFoundException; keys found only in other are ignored.
        /// </summary>
        public void CopyKeyStatesFrom(Binding other)
        {
            foreach (Key k in new List<Key>(currentKeys.Keys))
            {
                currentKeys[k] = other.currentKeys[k];
            }
        }

        /// <summary>
        /// Allows two keys, or three when Shift or Ctrl is already held, so the order of presses
        /// matters. A, LeftCtrl, B gives three keys, because B is checked after Ctrl is present. A,
        /// B, LeftCtrl stops at two, because LeftCtrl arrives at count 2 with no modifier yet held.
        /// A joystick binding accepts no keys.
        /// </summary>
        private bool CanPressKey()
        {
            if (ctype == BindingKind.Joystick)
            {
                return false;
            }

            if (currentKeys.ContainsKey(Key.LeftShift)
                || currentKeys.ContainsKey(Key.RightShift)
                || currentKeys.ContainsKey(Key.LeftCtrl)
                || currentKeys.ContainsKey(Key.RightCtrl))
            {
                if (currentKeys.Count < 3)
                {
                    return true;
                }
            }
            else
            {
                if (currentKeys.Count < 2)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the live dictionary, so changes made by the caller alter this binding's chord.
        /// </summary>
        public Dictionary<Key, bool> GetPressedKeys()
        {
            return currentKeys;
        }

        /// <summary>
        /// Joins the KeyNames entries with '+' in the dictionary's enumeration order. Keys added
        /// through TryPressKey always have a KeyNames entry.
        /// </summary>
        private string KeyAsText()
        {
            if (ctype != BindingKind.Keyboard)
            {
                return "";
            }

            string text = "";

            foreach (KeyValuePair<Key, bool> k in currentKeys)
            {
                if (text != "") { text += "+"; }
                text += JoystickMonitor.KeyNames[k.Key];
            }

            return text;
        }

        /// <summary>
        /// An empty chord shows as UNMAPPED; otherwise the stored text is passed to
        /// JoystickMonitor.ToDisplayName.
        /// </summary>
        private string KeyAsDisplayText()
        {
            if (ctype != BindingKind.Keyboard)
            {
                return "";
            }

            if (!HasPressedKeys()) { return "UNMAPPED"; }

            return JoystickMonitor.ToDisplayName(KeyAsText());
        }

        /// <summary>
        /// Adds a key only if it has a KeyNames entry, the chord limit allows it and it is not
        /// already present, then switches the kind to Keyboard. A duplicate returns false, so
        /// callers can tell whether the chord changed. A joystick binding rejects keys until Reset.
        /// </summary>
        public bool TryPressKey(Key k)
        {
            if (JoystickMonitor.KeyNames.ContainsKey(k) && CanPressKey())
            {
                if (!currentKeys.ContainsKey(k))
                {
                    currentKeys[k] = true; ctype = BindingKind.Keyboard; return true;
                }
            }
            return false;
        }

        public bool HasPressedKeys()
        {
            if (currentKeys.Count > 0)
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Axis counterpart of Binding: it keeps a device GUID, display names and an axis path string.
    /// isReversed is stored as a '^' before the path in the text form.
    /// </summary>
    internal class AxisBinding
    {
        public bool isReversed = false;

        private string axisText = "";
        private Guid inputDeviceGuid = Guid.Empty;
        private string deviceText = "";
        private string axisPath = "";

        public AxisBinding()
        {
            Reset();
        }

        public string Serialize()
        {
            if (IsAssigned())
            {
                // For example, a reversed Z axis is written as axis:Pad,Throttle,{guid},^ZAxis.
                return "axis:" + deviceText.Replace(",", "VK_COMMA") + "," + axisText.Replace(",", "VK_COMMA") + "," + inputDeviceGuid.ToString("B") + "," + (isReversed ? "^" : "") + axisPath;
            }
            return "";
        }

        public string Describe()
        {
            if (IsAssigned())
            {
                return deviceText + ", " + axisText + (isReversed ? " (Reverse)" : "");
            }
            return "";
        }

        /// <summary>
        /// Maps the path to a fixed code from 1 to 7; for example, XAxis gives 4. An empty or
        /// unknown path gives 0, and matching is case-sensitive, so "xaxis" also gives 0.
        /// </summary>
        public short GetAxisIndex()
        {
            short axisIndex = 0;
            switch (axisPath)
            {
                case "RxAxis": axisIndex = 1; break;
                case "RyAxis": axisIndex = 2; break;
                case "RzAxis": axisIndex = 3; break;
                case "XAxis": axisIndex = 4; break;
                case "YAxis": axisIndex = 5; break;
                case "ZAxis": axisIndex = 6; break;
                case "slider": axisIndex = 7; break;
            }

            return axisIndex;
        }

        public bool IsReversed()
        {
            return isReversed;
        }

        public Guid GetDeviceGuid()
        {
            return inputDeviceGuid;
        }

        public string GetAxisType()
        {
            return axisPath;
        }

        public void Deserialize(string binding)
        {
            Reset();

            if (binding == "") { return; }

            if (binding.StartsWith("axis:", StringComparison.CurrentCultureIgnoreCase))
            {
                string[] info = binding.Substring(5).Split(',');

                // Expects four fields: device, axis name, GUID and path. Any other count leaves
                // the binding reset.
                if (info.Length == 4)
                {
                    Guid guid = Guid.Empty;
                    try
                    {
                        // A bad GUID yields Guid.Empty, so IsAssigned reports false. With the
                        // names and path filled, IsIncomplete is also false, and TryAssign will
                        // not replace the values until Reset.
                        Guid.TryParse(info[2], out guid);
                        deviceText = info[0].Replace("VK_COMMA", ",");
                        axisText = info[1].Replace("VK_COMMA", ",");
                        inputDeviceGuid = guid;

                        if (info[3].StartsWith("^", StringComparison.CurrentCultureIgnoreCase))
                        {
                            axisPath = info[3].Substring(1);
                            isReversed = true;
                        }
                        else
                        {
                            axisPath = info[3];
                            isReversed = false;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        public void Reset()
        {
            deviceText = "";
            isReversed = false;
            axisPath = "";
            axisText = "";
            inputDeviceGuid = Guid.Empty;
        }

        /// <summary>
        /// Checks the names and path but not the GUID. IsAssigned checks GUID and path instead, so
        /// the two are not exact opposites.
        /// </summary>
        public bool IsIncomplete()
        {
            if (deviceText == "" || axisText == "" || axisPath == "")
            {
                return true;
            }
            return false;
        }

        public bool IsAssigned()
        {
            if (inputDeviceGuid == Guid.Empty || axisPath == "")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Overwrites all four values only while the binding is incomplete, leaving isReversed as
        /// it was. A complete binding must be Reset before it accepts a new axis.
        /// </summary>
        public bool TryAssign(Guid newInputDeviceGuid, string newAxisPath, string newDeviceText, string newAxisText)
        {
            if (IsIncomplete())
            {
                inputDeviceGuid = newInputDeviceGuid;
                axisPath = newAxisPath;
                deviceText = newDeviceText;
                axisText = newAxisText;
                return true;
            }
            return false;
        }

        public void CopyFrom(AxisBinding other)
        {
            isReversed = other.isReversed;
            deviceText = other.deviceText;
            inputDeviceGuid = other.inputDeviceGuid;
            axisText = other.axisText;
            axisPath = other.axisPath;
        }
    }
}
