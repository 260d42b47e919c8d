/*
 * Stand-in for the DirectX sample framework, written for this project from what the game calls.
 * Framework owns one GraphicsWindow and one Direct3D device, runs the frame loop (move, render,
 * present), resets the device when the window's client size changes and raises the device events.
 * It does not enumerate adapters or display modes, has no settings dialog (only a flag), no real
 * fullscreen mode (ToggleFullscreen makes the window borderless and screen-sized), no command
 * line parsing, no hotkeys and no cursor handling; errors are written to standard error instead
 * of a message box.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;

namespace Microsoft.Samples.DirectX.UtilityToolkit
{
    public delegate IntPtr WndProcCallback(IntPtr hWnd, NativeMethods.WindowMessage msg,
        IntPtr wParam, IntPtr lParam, ref bool noFurtherProcessing);

    public delegate void DeviceEventHandler(object sender, DeviceEventArgs e);

    public interface IFrameworkCallback
    {
        void OnFrameMove(Device device, double appTime, float elapsedTime);
        void OnFrameRender(Device device, double appTime, float elapsedTime);
    }

    public interface IDeviceCreation
    {
        bool IsDeviceAcceptable(Caps caps, Format adapterFormat, Format backBufferFormat, bool windowed);
        void ModifyDeviceSettings(DeviceSettings settings, Caps caps);
    }

    /// <summary>
    /// What CreateDevice creates the device with; IDeviceCreation.ModifyDeviceSettings may change it.
    /// </summary>
    public class DeviceSettings
    {
        public int AdapterOrdinal;
        public DeviceType DeviceType;
        public CreateFlags BehaviorFlags;
        public Format AdapterFormat;
        public PresentParameters presentParams;
    }

    public static class FrameworkTimer
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>Seconds since the timer was first used, from the high-resolution clock.</summary>
        public static double GetTime()
        {
            return (double)clock.ElapsedTicks / Stopwatch.Frequency;
        }
    }

    public class Framework : IDisposable
    {
        public static readonly Size MinWindowSize = new Size(200, 200);
        private const string DefaultTitle = "Direct3D";
        /// <summary>The step passed as elapsed time when SetConstantFrameTime(true) was called.</summary>
        private const float ConstantFrameTime = 1 / 60f;

        private GraphicsWindow window;
        private Device device;
        private DeviceSettings settings;
        private IFrameworkCallback callback;
        private WndProcCallback wndProcCallback;
        private bool constantFrameTime;
        private bool reportErrors;
        private bool windowClosed;
        private bool inFrame;
        private Rectangle? windowedBounds;
        private double lastFrameTime = -1;
        private double statsStart = -1;
        private int statsFrames;

        public event DeviceEventHandler DeviceCreated;
        public event DeviceEventHandler DeviceReset;
        public event EventHandler DeviceLost;
        public event EventHandler Disposing;

        public GraphicsWindow Window { get { return window; } }
        public Device Device { get { return device; } }
        public bool IsDisposed { get; private set; }
        public int ExitCode { get; set; }
        /// <summary>The frame rate measured over the last half second or more, e.g. "60.00 fps".</summary>
        public string FrameStats { get; private set; } = "0.00 fps";
        /// <summary>Only records the last ShowSettingsDialog request; there is no dialog.</summary>
        public bool IsD3DSettingsDialogShowing { get; private set; }

        /// <summary>
        /// Only showMsgBoxOnError has an effect: errors leaving CreateDevice and MainLoop are then
        /// written to standard error before being rethrown.
        /// </summary>
        public void Initialize(bool parseCommandLine, bool handleDefaultHotkeys, bool showMsgBoxOnError)
        {
            reportErrors = showMsgBoxOnError;
        }

        /// <summary>Does nothing: there is no fullscreen mode whose cursor could be changed.</summary>
        public void SetCursorSettings(bool showCursorWhenFullscreen, bool clipCursorWhenFullscreen)
        {
        }

        /// <summary>When true, every frame gets an elapsed time of 1/60 s instead of the measured one.</summary>
        public void SetConstantFrameTime(bool isConstant)
        {
            constantFrameTime = isConstant;
        }

        public void SetWndProcCallback(WndProcCallback callback)
        {
            wndProcCallback = callback;
        }

        public void SetCallbackInterface(IFrameworkCallback callback)
        {
            this.callback = callback;
        }

        public void CreateWindow(string title)
        {
            CreateWindow(title, null, null, -1, -1);
        }

        /// <summary>
        /// The first call creates the window; later calls update the same window, so handlers
        /// attached to it stay. A null icon or menu is left unset; a negative x or y leaves the
        /// position to the system.
        /// </summary>
        public void CreateWindow(string title, Icon icon, MainMenu menu, int x, int y)
        {
            if (window == null)
            {
                window = new GraphicsWindow(this) { KeyPreview = true };
                window.ClientSizeChanged += delegate { ResetIfResized(); };
                window.FormClosed += delegate { windowClosed = true; };
            }
            window.Text = title;
            if (icon != null)
                window.Icon = icon;
            if (menu != null)
                window.Menu = menu;
            if (x >= 0 && y >= 0)
            {
                window.StartPosition = FormStartPosition.Manual;
                window.Location = new Point(x, y);
            }
        }

        /// <summary>
        /// Creates the device for the window (creating a window first if there is none), sized
        /// width x height or, when those are 0, to the window's client area. Raises DeviceCreated
        /// and then DeviceReset. The window stays a window even when windowed is false.
        /// </summary>
        public void CreateDevice(int adapter, bool windowed, int width, int height, IDeviceCreation callback)
        {
            try
            {
                if (window == null)
                    CreateWindow(DefaultTitle);
                if (width <= 0 || height <= 0)
                {
                    width = window.ClientSize.Width;
                    height = window.ClientSize.Height;
                }
                settings = new DeviceSettings
                {
                    AdapterOrdinal = adapter,
                    DeviceType = DeviceType.Hardware,
                    BehaviorFlags = CreateFlags.HardwareVertexProcessing,
                    AdapterFormat = Format.X8R8G8B8,
                    presentParams = new PresentParameters
                    {
                        Windowed = windowed,
                        SwapEffect = SwapEffect.Discard,
                        BackBufferWidth = width,
                        BackBufferHeight = height,
                        BackBufferFormat = Format.X8R8G8B8,
                        BackBufferCount = 1,
                        EnableAutoDepthStencil = true,
                        AutoDepthStencilFormat = DepthFormat.D16,
                        PresentationInterval = PresentInterval.Default,
                    },
                };

                Caps caps = Manager.GetDeviceCaps(adapter, DeviceType.Hardware);
                if (callback != null)
                {
                    if (!callback.IsDeviceAcceptable(caps, settings.AdapterFormat,
                            settings.presentParams.BackBufferFormat, windowed))
                        throw new NoCompatibleDevicesException();
                    callback.ModifyDeviceSettings(settings, caps);
                }

                PresentParameters pp = settings.presentParams;
                // Set before the device exists, so ResetIfResized ignores this change.
                window.ClientSize = new Size(pp.BackBufferWidth, pp.BackBufferHeight);
                try
                {
                    device = new Device(settings.AdapterOrdinal, settings.DeviceType, window,
                        settings.BehaviorFlags, pp);
                }
                catch (Exception e)
                {
                    throw new CreatingDeviceException(e);
                }

                if (DeviceCreated != null)
                    DeviceCreated(this, new DeviceEventArgs(device, BackBufferDescription()));
                if (DeviceReset != null)
                    DeviceReset(this, new DeviceEventArgs(device, BackBufferDescription()));
            }
            catch (Exception e)
            {
                Report(e);
                throw;
            }
        }

        /// <summary>
        /// Shows the window and runs frames until the window is closed or the framework disposed.
        /// </summary>
        public void MainLoop()
        {
            try
            {
                if (window == null)
                    CreateWindow(DefaultTitle);
                if (IsClosed)
                    return;
                window.Show();
                window.Activate();
                while (RunFrame())
                {
                }
            }
            catch (Exception e)
            {
                Report(e);
                throw;
            }
        }

        /// <summary>
        /// One pass of MainLoop: handles the pending window messages, then runs one frame
        /// (OnFrameMove, OnFrameRender, Present). The frame is skipped while there is no device or
        /// the window is minimized, and cut short as soon as the framework is disposed. Returns
        /// false once the window is closed or the framework disposed.
        /// </summary>
        public bool RunFrame()
        {
            inFrame = true;
            try
            {
                Application.DoEvents();
                if (IsClosed)
                    return false;
                // Mono does not raise ClientSizeChanged for every change (e.g. of the border
                // style), so the size is checked once per frame as well.
                ResetIfResized();
                if (device == null || callback == null || window.WindowState == FormWindowState.Minimized)
                {
                    Thread.Sleep(1);
                    return true;
                }

                double now = FrameworkTimer.GetTime();
                float elapsed = constantFrameTime ? ConstantFrameTime
                    : lastFrameTime < 0 ? 0f : (float)(now - lastFrameTime);
                lastFrameTime = now;

                callback.OnFrameMove(device, now, elapsed);
                if (IsClosed)
                    return false;
                callback.OnFrameRender(device, now, elapsed);
                if (IsClosed)
                    return false;
                device.Present();
                CountFrame(now);
                return true;
            }
            finally
            {
                inFrame = false;
                // Dispose called during the frame leaves the device to here, so the rest of that
                // frame's code never meets a disposed device.
                if (IsDisposed)
                    ReleaseDevice();
            }
        }

        /// <summary>
        /// Hands each message the window receives to the callback set with SetWndProcCallback.
        /// The window's own handling always runs afterwards.
        /// </summary>
        public void WindowsProcedure(ref Message m)
        {
            if (wndProcCallback == null)
                return;
            bool noFurtherProcessing = false;
            IntPtr result = wndProcCallback(m.HWnd, (NativeMethods.WindowMessage)m.Msg,
                m.WParam, m.LParam, ref noFurtherProcessing);
            if (noFurtherProcessing)
                m.Result = result;
        }

        /// <summary>Does not show anything; only records whether the dialog was asked for.</summary>
        public void ShowSettingsDialog(bool show)
        {
            IsD3DSettingsDialogShowing = show;
        }

        /// <summary>
        /// Switches the window between a normal window and a borderless one covering its screen
        /// (set through Bounds, since maximizing needs a window manager); the resulting size change
        /// resets the device.
        /// </summary>
        public void ToggleFullscreen()
        {
            if (window == null)
                return;
            if (windowedBounds == null)
            {
                windowedBounds = window.Bounds;
                window.FormBorderStyle = FormBorderStyle.None;
                window.Bounds = Screen.FromControl(window).Bounds;
            }
            else
            {
                window.FormBorderStyle = FormBorderStyle.Sizable;
                window.Bounds = windowedBounds.Value;
                windowedBounds = null;
            }
        }

        /// <summary>
        /// Raises DeviceLost and Disposing, closes the window (which ends MainLoop) and disposes the
        /// device. Only the first call does anything.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;
            IsDisposed = true;
            if (device != null && DeviceLost != null)
                DeviceLost(this, EventArgs.Empty);
            if (Disposing != null)
                Disposing(this, EventArgs.Empty);
            if (window != null && !window.IsDisposed)
                window.Close();
            if (!inFrame)
                ReleaseDevice();
        }

        private bool IsClosed
        {
            get { return IsDisposed || windowClosed || window == null || window.IsDisposed; }
        }

        /// <summary>Resets the device to the window's client size, if that is a new, usable size.</summary>
        private void ResetIfResized()
        {
            if (device == null || IsDisposed || window.WindowState == FormWindowState.Minimized)
                return;
            Size size = window.ClientSize;
            PresentParameters pp = settings.presentParams;
            if (size.Width <= 0 || size.Height <= 0
                || (size.Width == pp.BackBufferWidth && size.Height == pp.BackBufferHeight))
                return;

            if (DeviceLost != null)
                DeviceLost(this, EventArgs.Empty);
            pp.BackBufferWidth = size.Width;
            pp.BackBufferHeight = size.Height;
            try
            {
                device.Reset(pp);
            }
            catch (Exception e)
            {
                throw new ResettingDeviceException(e);
            }
            if (DeviceReset != null)
                DeviceReset(this, new DeviceEventArgs(device, BackBufferDescription()));
        }

        private SurfaceDescription BackBufferDescription()
        {
            PresentParameters pp = settings.presentParams;
            return new SurfaceDescription
            {
                Width = pp.BackBufferWidth,
                Height = pp.BackBufferHeight,
                Format = pp.BackBufferFormat,
            };
        }

        private void CountFrame(double now)
        {
            if (statsStart < 0)
            {
                statsStart = now;
                return;
            }
            statsFrames++;
            if (now - statsStart >= 0.5)
            {
                FrameStats = string.Format(CultureInfo.InvariantCulture, "{0:F2} fps",
                    statsFrames / (now - statsStart));
                statsStart = now;
                statsFrames = 0;
            }
        }

        private void ReleaseDevice()
        {
            if (device == null)
                return;
            device.Dispose();
            device = null;
        }

        private void Report(Exception e)
        {
            if (reportErrors)
                Console.Error.WriteLine(e);
        }
    }
}
