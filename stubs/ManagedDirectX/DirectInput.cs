// Stand-in for the DirectInput part of Managed DirectX 1.1, written for this project.
// The keyboard device follows the application's Windows Forms key messages once acquired and
// reports the keys held at that moment. It does not read the hardware directly, does not see
// keys pressed while another application has focus (a key held when the window loses focus
// stays down until it is pressed and released again), and knows only the keys the game checks.
// No game controllers are ever found, so the joystick members exist but report nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
    public static class SystemGuid
    {
        public static readonly Guid Keyboard = new Guid("9b3c8a41-5d2e-4f1a-8c67-0e4d1b2a7f10");
    }

    /// <summary>The keys the game looks for; other keys are not reported.</summary>
    public enum Key
    {
        Return,
        Space,
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow,
        W,
        A,
        S,
        D,
        LeftShift,
        RightShift,
        NumPad0,
        LeftControl,
        RightControl,
    }

    public enum DeviceClass
    {
        All,
        Keyboard,
        GameControl,
    }

    public enum EnumDevicesFlags
    {
        AllDevices,
        AttachedOnly,
    }

    [Flags]
    public enum DeviceObjectTypeFlags
    {
        Axis = 0x3,
    }

    [Flags]
    public enum DeviceObjectInstanceFlags
    {
        ForceFeedbackActuator = 0x1,
    }

    public enum DeviceDataFormat
    {
        Keyboard,
        Joystick,
    }

    public enum ParameterHow
    {
        ById,
    }

    public struct InputRange
    {
        public int Min;
        public int Max;

        public InputRange(int min, int max)
        {
            Min = min;
            Max = max;
        }
    }

    public class DeviceInstance
    {
        public Guid InstanceGuid { get; private set; }

        internal DeviceInstance(Guid instanceGuid)
        {
            InstanceGuid = instanceGuid;
        }
    }

    public class DeviceList : IEnumerable<DeviceInstance>
    {
        private readonly List<DeviceInstance> items;

        internal DeviceList(IEnumerable<DeviceInstance> instances)
        {
            items = new List<DeviceInstance>(instances);
        }

        public int Count { get { return items.Count; } }
        public IEnumerator<DeviceInstance> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class DeviceObjectInstance
    {
        public int ObjectId { get; set; }
        public int Flags { get; set; }
        public int Offset { get; set; }
    }

    public class DeviceObjectList : IEnumerable<DeviceObjectInstance>
    {
        private readonly List<DeviceObjectInstance> items = new List<DeviceObjectInstance>();

        public int Count { get { return items.Count; } }
        public IEnumerator<DeviceObjectInstance> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class DeviceProperties
    {
        public bool AxisModeAbsolute { get; set; }

        /// <summary>Accepted and ignored: there are no axes whose values could be scaled.</summary>
        public void SetRange(ParameterHow how, int objectId, InputRange range)
        {
        }
    }

    /// <summary>A centred stick with no buttons held.</summary>
    public struct JoystickState
    {
        public int X;
        public int Y;

        public byte[] GetButtons()
        {
            return new byte[0];
        }
    }

    public class Device : IDisposable
    {
        private readonly bool isKeyboard;
        private bool acquired;
        private DeviceDataFormat? dataFormat;

        public Device(Guid deviceGuid)
        {
            isKeyboard = deviceGuid == SystemGuid.Keyboard;
            Properties = new DeviceProperties();
            Objects = new DeviceObjectList();
        }

        public DeviceProperties Properties { get; private set; }
        public DeviceObjectList Objects { get; private set; }
        public JoystickState CurrentJoystickState { get { return new JoystickState(); } }

        public void SetDataFormat(DeviceDataFormat format)
        {
            dataFormat = format;
        }

        /// <summary>As in DirectInput, a device without a data format cannot be acquired.</summary>
        public void Acquire()
        {
            if (dataFormat == null)
                throw new InvalidOperationException("The data format has not been set.");
            if (isKeyboard)
                KeyboardTracker.Start();
            acquired = true;
        }

        public void Unacquire()
        {
            acquired = false;
        }

        /// <summary>The keys held right now; empty until the device is acquired.</summary>
        public Key[] GetPressedKeys()
        {
            if (!isKeyboard || !acquired)
                return new Key[0];
            return KeyboardTracker.PressedKeys();
        }

        public void Dispose()
        {
            Unacquire();
        }
    }

    /// <summary>
    /// Keeps the set of held keys from the key messages the application's message loop
    /// dispatches. The filter only watches: it never swallows a message.
    /// </summary>
    internal class KeyboardTracker : IMessageFilter
    {
        private const int WM_KEYDOWN = 0x100;
        private const int WM_KEYUP = 0x101;
        private const int WM_SYSKEYDOWN = 0x104;
        private const int WM_SYSKEYUP = 0x105;

        private const int VK_SHIFT = 0x10;
        private const int VK_CONTROL = 0x11;

        // Scan codes of the right-hand Shift and Control keys. Windows sends PC scan codes (right
        // Control is left Control's code with the extended-key flag); Mono on X11 sends X key
        // codes instead and sets the extended-key flag on other keys too.
        private const int WindowsRightShift = 0x36;
        private const int X11LeftControl = 0x25;
        private const int X11RightShift = 0x3E;
        private const int X11RightControl = 0x69;

        private static readonly Dictionary<int, Key> VirtualKeys = new Dictionary<int, Key>
        {
            { 0x0D, Key.Return },
            { 0x20, Key.Space },
            { 0x25, Key.LeftArrow },
            { 0x26, Key.UpArrow },
            { 0x27, Key.RightArrow },
            { 0x28, Key.DownArrow },
            { 0x41, Key.A },
            { 0x44, Key.D },
            { 0x53, Key.S },
            { 0x57, Key.W },
            { 0x60, Key.NumPad0 },
            { 0xA0, Key.LeftShift },
            { 0xA1, Key.RightShift },
            { 0xA2, Key.LeftControl },
            { 0xA3, Key.RightControl },
        };

        private static readonly object Sync = new object();
        private static readonly HashSet<Key> Held = new HashSet<Key>();
        private static bool started;

        public static void Start()
        {
            lock (Sync)
            {
                if (started)
                    return;
                started = true;
            }
            Application.AddMessageFilter(new KeyboardTracker());
        }

        public static Key[] PressedKeys()
        {
            lock (Sync)
            {
                Key[] keys = new Key[Held.Count];
                Held.CopyTo(keys);
                return keys;
            }
        }

        public bool PreFilterMessage(ref Message m)
        {
            bool down = m.Msg == WM_KEYDOWN || m.Msg == WM_SYSKEYDOWN;
            bool up = m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYUP;
            if (!down && !up)
                return false;

            Key key;
            if (TryMapKey((int)m.WParam.ToInt64(), m.LParam.ToInt64(), out key))
            {
                lock (Sync)
                {
                    if (down)
                        Held.Add(key);
                    else
                        Held.Remove(key);
                }
            }
            return false;
        }

        private static bool TryMapKey(int virtualKey, long lParam, out Key key)
        {
            // Bits 16-23 of lParam hold the scan code and bit 24 the extended-key flag, which
            // tell the left and right keys apart when only the generic code is given.
            int scanCode = (int)((lParam >> 16) & 0xFF);
            bool extended = ((lParam >> 24) & 1) != 0;

            if (virtualKey == VK_SHIFT)
            {
                bool right = scanCode == WindowsRightShift || scanCode == X11RightShift;
                key = right ? Key.RightShift : Key.LeftShift;
                return true;
            }
            if (virtualKey == VK_CONTROL)
            {
                bool right = scanCode == X11RightControl || (extended && scanCode != X11LeftControl);
                key = right ? Key.RightControl : Key.LeftControl;
                return true;
            }
            return VirtualKeys.TryGetValue(virtualKey, out key);
        }
    }
}

namespace Microsoft.DirectX.Direct3D
{
    // The game calls Manager.CheckDeviceFormat and Manager.GetDevices unqualified in a file that
    // imports both Direct3D and DirectInput, so the DirectInput enumeration joins the one
    // Manager class declared in Direct3D.cs.
    public static partial class Manager
    {
        /// <summary>No game controllers are attached here, so the list is always empty.</summary>
        public static Microsoft.DirectX.DirectInput.DeviceList GetDevices(
            Microsoft.DirectX.DirectInput.DeviceClass deviceClass,
            Microsoft.DirectX.DirectInput.EnumDevicesFlags flags)
        {
            return new Microsoft.DirectX.DirectInput.DeviceList(
                new Microsoft.DirectX.DirectInput.DeviceInstance[0]);
        }
    }
}
