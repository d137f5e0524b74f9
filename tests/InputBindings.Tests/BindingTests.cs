/*
 * Xunit tests for Binding, AxisBinding and the older KeyButtonMappingInstance. Each test assigns
 * keys, buttons, hats or axes, turns them into stored "kind:fields" strings, reads those strings
 * back and checks what Describe shows. The constructor runs JoystickMonitor.Initialize and then
 * Shutdown, because key descriptions depend on name tables that Initialize builds. The
 * assembly-wide attribute stops test classes from running at once, since both test classes start
 * and stop the same static JoystickMonitor.
 */
using System;
using System.Windows.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace InputBindings.Tests
{
#pragma warning disable CS0618 // KeyButtonMappingInstance is obsolete but still in use
    public class BindingTests
    {
        /// <summary>
        /// A fixed GUID lets the expected strings embed its "B" text, which is the braced and
        /// hyphenated form that Serialize writes.
        /// </summary>
        private static readonly Guid Device = new Guid("0b8c3e2a-41d7-4c2d-9e5f-3a6b7c8d9e01");
        private static readonly string DeviceText = Device.ToString("B");

        /// <summary>
        /// Xunit creates a new instance for every test, so the tables are rebuilt before each one.
        /// The monitor is shut down at once because these tests poll no controller.
        /// </summary>
        public BindingTests()
        {
            // The key name tables are built by Initialize.
            JoystickMonitor.Initialize(interval: 1);
            JoystickMonitor.Shutdown();
        }

        [Fact]
        public void KeyPressesAreStoredAndDescribed()
        {
            var binding = new Binding();
            Assert.True(binding.TryPressKey(Key.LeftCtrl));
            Assert.True(binding.TryPressKey(Key.NumPad7));
            // Serialize writes "key:" and then the virtual-key names joined by "+", and
            // SerializeValue writes the same text without the prefix. Describe maps each stored
            // name through the display table, so VK_NUMPAD7 is shown as Num_7 while Ctrl stays
            // Ctrl.
            Assert.Equal("key:Ctrl+VK_NUMPAD7", binding.Serialize());
            Assert.Equal("Ctrl+VK_NUMPAD7", binding.SerializeValue());
            Assert.Equal("Ctrl+Num_7", binding.Describe());
        }

        [Fact]
        public void KeysAreReadFromText()
        {
            var fromText = new Binding();
            // SetKeysFromString stores the text as given, so Num_7 is not turned back into
            // VK_NUMPAD7. Describe still maps it again, and Num_7 shows as "home".
            fromText.SetKeysFromString("Shift+Num_7");
            Assert.Equal("key:Shift+Num_7", fromText.Serialize());
            Assert.Equal("Shift+home", fromText.Describe());

            var stored = new Binding();
            stored.Deserialize("key:Ctrl+VK_COMMA");
            Assert.Equal("Ctrl+,", stored.Describe());
            // A binding that holds keys counts as mapped, so it needs no joystick mapping.
            Assert.False(stored.NeedsMapping());
        }

        [Fact]
        public void KeyCombinationsTakeTwoKeysOrThreeWithShiftOrCtrl()
        {
            var plain = new Binding();
            Assert.True(plain.TryPressKey(Key.A));
            // Pressing the same key twice is refused. A third key is refused when neither key is
            // Shift or Ctrl. LWin is refused even as the first key.
            Assert.False(plain.TryPressKey(Key.A));
            Assert.True(plain.TryPressKey(Key.B));
            Assert.False(plain.TryPressKey(Key.C));
            Assert.False(new Binding().TryPressKey(Key.LWin));

            var withCtrl = new Binding();
            // With Ctrl first, a third key is accepted, but a fourth is not.
            Assert.True(withCtrl.TryPressKey(Key.RightCtrl));
            Assert.True(withCtrl.TryPressKey(Key.A));
            Assert.True(withCtrl.TryPressKey(Key.B));
            Assert.False(withCtrl.TryPressKey(Key.C));

            // The obsolete type keeps the same limits: two plain keys, or three keys when the
            // first is Shift.
            var olderPlain = new KeyButtonMappingInstance();
            Assert.True(olderPlain.AddKey(Key.A));
            Assert.True(olderPlain.AddKey(Key.B));
            Assert.False(olderPlain.AddKey(Key.C));

            var olderWithShift = new KeyButtonMappingInstance();
            Assert.True(olderWithShift.AddKey(Key.LeftShift));
            Assert.True(olderWithShift.AddKey(Key.A));
            Assert.True(olderWithShift.AddKey(Key.B));
            Assert.False(olderWithShift.AddKey(Key.C));
        }

        [Fact]
        public void ButtonBindingIsAssignedStoredAndReadBack()
        {
            var binding = new Binding();
            Assert.True(binding.NeedsMapping());
            // Arguments are device GUID, button index, hat index, device label, object label and
            // direction. A -1 hat index and a -1 direction mark a button binding.
            Assert.True(binding.TryAssign(Device, 3, -1, "Stick", "Button 3", -1));
            Assert.True(binding.IsMapped());
            Assert.False(binding.NeedsMapping());
            string stored = binding.Serialize();
            // Button strings hold device label, object label, device GUID and button index,
            // separated by commas.
            Assert.Equal("button:Stick,Button 3," + DeviceText + ",3", stored);

            var readBack = new Binding();
            readBack.Deserialize(stored);
            Assert.Equal("Stick, Button 3", readBack.Describe());
            Assert.Equal(stored, readBack.Serialize());

            var copy = new Binding();
            copy.CopyFrom(readBack);
            Assert.True(copy.IsMapped());
            Assert.Equal(3, copy.GetButtonIndex());
            // Reset returns the copy to the unmapped state. It does not touch readBack, which
            // CopyFrom copied from.
            copy.Reset();
            Assert.False(copy.IsMapped());
            Assert.True(copy.NeedsMapping());
        }

        [Fact]
        public void HatBindingIsAssignedStoredAndReadBack()
        {
            var binding = new Binding();
            Assert.True(binding.TryAssign(Device, -1, 0, "Stick", "Hat 0", 9000));
            string stored = binding.Serialize();
            // Hat strings add the hat index and the direction after the GUID, so there are five
            // fields.
            Assert.Equal("pov:Stick,Hat 0," + DeviceText + ",0,9000", stored);

            var readBack = new Binding();
            readBack.Deserialize(stored);
            Assert.Equal("Stick, Hat 0:9000", readBack.Describe());
            // GetPovDirection returns an unsigned value, so the expected value needs the u suffix.
            Assert.Equal(9000u, readBack.GetPovDirection());
        }

        [Fact]
        public void SecondButtonIsPairedOnlyWhenAsked()
        {
            // With hasSecondary set, the first button leaves the binding still needing mapping.
            // The second button completes it, and Describe joins the two names with "|". A third
            // button is refused.
            var paired = new Binding { hasSecondary = true };
            Assert.True(paired.TryAssign(Device, 2, -1, "Stick", "Button 2", -1));
            Assert.True(paired.NeedsMapping());
            Assert.True(paired.TryAssign(Device, 7, -1, "Stick", "Button 7", -1));
            Assert.False(paired.NeedsMapping());
            Assert.Equal("Stick, Button 2|Button 7", paired.Describe());
            Assert.False(paired.TryAssign(Device, 9, -1, "Stick", "Button 9", -1));

            var single = new Binding();
            Assert.True(single.TryAssign(Device, 2, -1, "Stick", "Button 2", -1));
            // Without hasSecondary, a second assignment is refused, the first button stays, and
            // the secondary index stays -1.
            Assert.False(single.TryAssign(Device, 7, -1, "Stick", "Button 7", -1));
            Assert.Equal(2, single.GetButtonIndex());
            Assert.Equal(-1, single.GetSecondaryIndex());
        }

        [Fact]
        public void CommasInLabelsSurviveStorage()
        {
            var button = new Binding();
            button.TryAssign(Device, 1, -1, "Stick, left", "Trigger, 2nd stage", -1);
            // A comma in a label is stored as VK_COMMA, so splitting on commas still finds the
            // right fields. Reading the string back restores the comma.
            Assert.StartsWith("button:StickVK_COMMA left,", button.Serialize());
            var readButton = new Binding();
            readButton.Deserialize(button.Serialize());
            Assert.Equal("Stick, left, Trigger, 2nd stage", readButton.Describe());

            var axis = new AxisBinding();
            axis.TryAssign(Device, "XAxis", "Stick, left", "Pitch, fine");
            var readAxis = new AxisBinding();
            readAxis.Deserialize(axis.Serialize());
            Assert.Equal("Stick, left, Pitch, fine", readAxis.Describe());
        }

        [Fact]
        public void StoredStringsWithWrongFieldsOrBadGuidStayUnmapped()
        {
            var binding = new Binding();
            // Three fields where a button needs four leave the binding unmapped, and Serialize
            // gives an empty string. A GUID that does not parse has the same effect, and Describe
            // is empty.
            binding.Deserialize("button:Stick,Button 3,3");
            Assert.True(binding.NeedsMapping());
            Assert.Equal("", binding.Serialize());
            binding.Deserialize("pov:Stick,Hat 0,{not-a-guid},0,9000");
            Assert.False(binding.IsMapped());
            Assert.Equal("", binding.Describe());

            var axis = new AxisBinding();
            axis.Deserialize("axis:Stick,Twist,{not-a-guid},RzAxis");
            Assert.Equal("", axis.Serialize());
            // When an axis string has a missing field, GetAxisIndex gives 0. The assertions below
            // give RzAxis 3, XAxis 4 and slider 7, so 0 is none of these.
            axis.Deserialize("axis:Stick,Twist,RzAxis");
            Assert.Equal(0, axis.GetAxisIndex());

            var older = new KeyButtonMappingInstance();
            // The obsolete type also rejects an unparsable GUID and stays unbound.
            older.LoadFromString("button:Stick,Button 5,{not-a-guid},5");
            Assert.True(older.IsUnbound());
            Assert.Equal("", older.ToBindingString());
        }

        [Fact]
        public void AxisBindingIsAssignedStoredAndReadBack()
        {
            var axis = new AxisBinding();
            Assert.True(axis.TryAssign(Device, "RzAxis", "Stick", "Twist"));
            axis.isReversed = true;
            string stored = axis.Serialize();
            // A reversed axis is stored with "^" before its axis name, and Describe adds "
            // (Reverse)".
            Assert.Equal("axis:Stick,Twist," + DeviceText + ",^RzAxis", stored);

            var readBack = new AxisBinding();
            readBack.Deserialize(stored);
            Assert.Equal("Stick, Twist (Reverse)", readBack.Describe());
            Assert.Equal(3, readBack.GetAxisIndex());
        }

        [Fact]
        public void AxisBindingRefusesReassignmentUntilReset()
        {
            var axis = new AxisBinding();
            Assert.True(axis.TryAssign(Device, "XAxis", "Stick", "Axis 0"));
            // Once an axis is assigned, it refuses another assignment and keeps index 4 from XAxis
            // until Reset clears it.
            Assert.False(axis.TryAssign(Device, "slider", "Stick", "Axis 1"));
            Assert.Equal(4, axis.GetAxisIndex());
            axis.Reset();
            Assert.True(axis.TryAssign(Device, "slider", "Stick", "Axis 1"));
            Assert.Equal(7, axis.GetAxisIndex());
        }

        [Fact]
        public void OlderMappingBindsButtonsAndKeys()
        {
            var mapping = new KeyButtonMappingInstance();
            Assert.True(mapping.BindButton(Device, 5, "Stick", "Button 5"));
            // BindButton refuses a second button once one is bound.
            Assert.False(mapping.BindButton(Device, 6, "Stick", "Button 6"));
            string stored = mapping.ToBindingString();
            Assert.Equal("button:Stick,Button 5," + DeviceText + ",5", stored);
            var loaded = new KeyButtonMappingInstance();
            loaded.LoadFromString(stored);
            Assert.Equal("Stick, Button 5", loaded.GetDisplayText());

            var keys = new KeyButtonMappingInstance();
            keys.LoadFromString("key:Ctrl+VK_NUMPAD7");
            Assert.Equal("Ctrl+Num_7", keys.GetDisplayText());
            Assert.True(keys.AddKey(Key.A));
            // AddKey on keys loaded from text appends a non-modifier key, so A is added after the
            // stored VK_NUMPAD7.
            Assert.Equal("key:Ctrl+VK_NUMPAD7+A", keys.ToBindingString());
        }
    }
}
