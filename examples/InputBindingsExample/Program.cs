// Captures a button, a hat and an axis from a stand-in controller through JoystickMonitor, then
// prints what Deserialize makes of each stored binding given as an argument.

using System;
using System.Collections.Generic;
using System.Threading;
using InputBindings;
using SharpDX.DirectInput;

namespace InputBindingsExample
{
    internal static class Program
    {
        private static readonly Binding button = new Binding();
        private static readonly Binding hat = new Binding();
        private static readonly AxisBinding axis = new AxisBinding();
        /// <summary>
        /// One signal per kind of input, so Wait can return once the button, hat and axis bindings
        /// are all assigned. Signalling more than three times would throw.
        /// </summary>
        private static readonly CountdownEvent captured = new CountdownEvent(3);
        /// <summary>
        /// The monitor's deviceIndex is also used to index this list. That relies on both
        /// enumerations listing controllers in the same order. In the stub, both are copies of the
        /// attached list in attach order.
        /// </summary>
        private static IList<DeviceInstance> devices;

        private static void Main(string[] args)
        {
            // The controller is attached before GetDevices and Initialize so that both of them
            // list it.
            JoystickState live = DirectInput.AttachController("Stand-in stick", 8, 1, ObjectGuid.XAxis, ObjectGuid.Slider);
            devices = new DirectInput().GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly);
            JoystickMonitor.Initialize(OnButton, OnHat, OnAxis, 20);

            // These changes are made after Initialize, so the monitor's polls see them as changes
            // from the starting state.
            live.Buttons[2] = true;
            live.PointOfViewControllers[0] = 9000;
            live.X = 40000;
            // If the wait times out, a binding that was never assigned serializes as an empty
            // string.
            if (!captured.Wait(5000))
            {
                Console.WriteLine("Not every input was reported.");
            }
            Console.WriteLine("button: " + button.Serialize() + " -> " + button.Describe());
            Console.WriteLine("hat:    " + hat.Serialize() + " -> " + hat.Describe());
            Console.WriteLine("axis:   " + axis.Serialize() + " -> " + axis.Describe());

            foreach (string stored in args)
            {
                // Only an "axis:" prefix goes to AxisBinding. Button, pov and key strings all go
                // to Binding.
                if (stored.StartsWith("axis:", StringComparison.CurrentCultureIgnoreCase))
                {
                    var read = new AxisBinding();
                    read.Deserialize(stored);
                    Console.WriteLine(stored + " -> " + read.Describe() + " -> " + read.Serialize());
                }
                else
                {
                    var read = new Binding();
                    read.Deserialize(stored);
                    Console.WriteLine(stored + " -> " + read.Describe() + " -> " + read.Serialize());
                }
            }
            JoystickMonitor.Shutdown();
        }

        private static string DeviceName(int deviceIndex)
        {
            return JoystickMonitor.Devices[deviceIndex].DeviceHandle.Properties.InstanceName;
        }

        private static void OnButton(int deviceIndex, int index, int value)
        {
            // Only presses are handled, and releases with value 0 are ignored. TryAssign refuses a
            // second assignment, so Signal runs at most once here.
            if (value == 1 && button.TryAssign(devices[deviceIndex].InstanceGuid, index, -1, DeviceName(deviceIndex), JoystickMonitor.Devices[deviceIndex].Buttons[index].ButtonName, -1))
            {
                captured.Signal();
            }
        }

        private static void OnHat(int deviceIndex, int index, int value)
        {
            // The hat's reported value becomes the stored direction.
            if (hat.TryAssign(devices[deviceIndex].InstanceGuid, -1, index, DeviceName(deviceIndex), JoystickMonitor.Devices[deviceIndex].Povs[index].PovName, value))
            {
                captured.Signal();
            }
        }

        private static void OnAxis(int deviceIndex, string axisName, int value)
        {
            // The axis value is not stored; only the axis name and labels are assigned.
            if (axis.TryAssign(devices[deviceIndex].InstanceGuid, axisName, DeviceName(deviceIndex), JoystickMonitor.Devices[deviceIndex].Axes[axisName].AxisName))
            {
                captured.Signal();
            }
        }
    }
}
