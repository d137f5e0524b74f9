// Stand-in for SharpDX.DirectInput, the DirectInput layer and the game controllers behind it,
// which this machine lacks and the package registry here does not serve. It holds only the
// members that JoystickMonitor calls, plus DirectInput.AttachController, by which a caller
// attaches a stand-in controller and gets back its live state to change.

using System;
using System.Collections.Generic;

namespace SharpDX.DirectInput
{
    public enum DeviceClass { GameControl }

    public enum DeviceEnumerationFlags { AttachedOnly }

    public enum DeviceAxisMode { Absolute }

    public static class ObjectGuid
    {
        /// <summary>
        /// Each field is a new random GUID in every process in this stub. DirectInput's object-type
        /// GUIDs, by contrast, are fixed constants.
        /// </summary>
        public static readonly Guid Button = Guid.NewGuid();
        public static readonly Guid PovController = Guid.NewGuid();
        public static readonly Guid XAxis = Guid.NewGuid();
        public static readonly Guid YAxis = Guid.NewGuid();
        public static readonly Guid ZAxis = Guid.NewGuid();
        public static readonly Guid RxAxis = Guid.NewGuid();
        public static readonly Guid RyAxis = Guid.NewGuid();
        public static readonly Guid RzAxis = Guid.NewGuid();
        public static readonly Guid Slider = Guid.NewGuid();
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; internal set; }
        internal string InstanceName;
        internal int ButtonCount;
        internal int PovCount;
        internal Guid[] Axes;
        internal JoystickState State;
    }

    public class DirectInput : IDisposable
    {
        private static readonly List<DeviceInstance> attached = new List<DeviceInstance>();
        internal bool Disposed;

        /// <summary>
        /// Attaches a controller with buttons numbered from 0, hats and the given axes (ObjectGuid
        /// values). The returned state is the live one: what the caller changes, the next
        /// GetCurrentState reads.
        /// </summary>
        public static JoystickState AttachController(string instanceName, int buttons, int hats, params Guid[] axes)
        {
            var instance = new DeviceInstance { InstanceGuid = Guid.NewGuid(), InstanceName = instanceName, ButtonCount = buttons, PovCount = hats, Axes = axes, State = new JoystickState() };
            lock (attached)
            {
                attached.Add(instance);
            }
            return instance.State;
        }

        public IList<DeviceInstance> GetDevices(DeviceClass deviceClass, DeviceEnumerationFlags flags)
        {
            lock (attached)
            {
                return new List<DeviceInstance>(attached);
            }
        }

        public void Dispose()
        {
            Disposed = true;
        }
    }

    public class JoystickProperties
    {
        /// <summary>
        /// This stub only stores the value, and the state it returns is the same whatever the mode.
        /// SharpDX applies the axis mode to the device.
        /// </summary>
        public DeviceAxisMode AxisMode { get; set; }
        public string InstanceName { get; internal set; }
    }

    public struct DeviceObjectId
    {
        public int InstanceNumber { get; internal set; }
    }

    public class DeviceObjectInstance
    {
        public string Name { get; internal set; }
        public int Offset { get; internal set; }
        public Guid ObjectType { get; internal set; }
        public DeviceObjectId ObjectId { get; internal set; }
    }

    public class Joystick : IDisposable
    {
        private readonly DirectInput directInput;
        private readonly DeviceInstance instance;
        private bool acquired;
        private bool disposed;

        public Joystick(DirectInput directInput, Guid instanceGuid)
        {
            this.directInput = directInput;
            foreach (DeviceInstance attachedInstance in directInput.GetDevices(DeviceClass.GameControl, DeviceEnumerationFlags.AttachedOnly))
            {
                if (attachedInstance.InstanceGuid == instanceGuid)
                {
                    instance = attachedInstance;
                }
            }
            if (instance == null)
            {
                throw new ArgumentException("No controller is attached with this instance GUID.", "instanceGuid");
            }
            Properties = new JoystickProperties { InstanceName = instance.InstanceName };
        }

        public JoystickProperties Properties { get; private set; }

        public bool IsDisposed
        {
            get { return disposed || directInput.Disposed; }
        }

        public void Dispose()
        {
            disposed = true;
        }

        public void Acquire()
        {
            acquired = true;
        }

        public void Unacquire()
        {
            acquired = false;
        }

        /// <summary>
        /// One object per button, then per hat, then per axis, each kind numbered from 0. The
        /// offset is the object's place in this list.
        /// </summary>
        public IList<DeviceObjectInstance> GetObjects()
        {
            var objects = new List<DeviceObjectInstance>();
            for (int i = 0; i < instance.ButtonCount; i++)
            {
                AddObject(objects, "Button " + i, ObjectGuid.Button, i);
            }
            for (int i = 0; i < instance.PovCount; i++)
            {
                AddObject(objects, "Hat " + i, ObjectGuid.PovController, i);
            }
            for (int i = 0; i < instance.Axes.Length; i++)
            {
                AddObject(objects, "Axis " + i, instance.Axes[i], i);
            }
            return objects;
        }

        private static void AddObject(List<DeviceObjectInstance> objects, string name, Guid objectType, int instanceNumber)
        {
            objects.Add(new DeviceObjectInstance { Name = name, Offset = objects.Count, ObjectType = objectType, ObjectId = new DeviceObjectId { InstanceNumber = instanceNumber } });
        }

        public JoystickState GetCurrentState()
        {
            if (!acquired || IsDisposed)
            {
                throw new InvalidOperationException("The device is not acquired.");
            }
            return instance.State.Copy();
        }
    }

    /// <summary>
    /// 128 buttons, 4 hats (-1 when centred) and 2 sliders, as DirectInput's joystick state has.
    /// </summary>
    public class JoystickState
    {
        public bool[] Buttons = new bool[128];
        public int[] PointOfViewControllers = { -1, -1, -1, -1 };
        public int X;
        public int Y;
        public int Z;
        public int RotationX;
        public int RotationY;
        public int RotationZ;
        public int[] Sliders = new int[2];

        internal JoystickState Copy()
        {
            var copy = (JoystickState)MemberwiseClone();
            copy.Buttons = (bool[])Buttons.Clone();
            copy.PointOfViewControllers = (int[])PointOfViewControllers.Clone();
            copy.Sliders = (int[])Sliders.Clone();
            return copy;
        }
    }
}
