using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using IxveNix;
using Microsoft.Samples.DirectX.UtilityToolkit;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RENRINEX.Tests
{
    /// <summary>
    /// Starts the game the way Project.Main wires it (framework, window, device, RENRINEX_Game),
    /// from the game folder beside the test assembly, and drives frames and keys through it.
    /// </summary>
    public sealed class GameHarness : IDisposable
    {
        public readonly Framework Framework;
        public readonly Project Me;

        public GameHarness()
        {
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Framework = new Framework();
            Me = new Project(Framework);
            Framework.Disposing += Handler<EventHandler>("OnDestroyDevice");
            Framework.DeviceLost += Handler<EventHandler>("OnLostDevice");
            Framework.DeviceCreated += Handler<DeviceEventHandler>("OnCreateDevice");
            Framework.DeviceReset += Handler<DeviceEventHandler>("OnResetDevice");
            Framework.SetWndProcCallback(Me.OnMsgProc);
            Framework.SetCallbackInterface(Me);
            Framework.SetConstantFrameTime(false);
            Framework.Initialize(true, true, true);
            Framework.CreateWindow("RENRINEX The Game  -  Copyright© 2006 TortaDor 1.1");
            Framework.Window.KeyDown += Handler<KeyEventHandler>("OnKeyEventDown");
            Framework.Window.KeyUp += Handler<KeyEventHandler>("OnKeyEventUp");
            Framework.CreateWindow("RENRINEX The Game  -  Copyright© 2006 TortaDor 1.1", null, null, 0, 0);
            Framework.CreateDevice(0, true, 800, 600, Me);
            Framework.Window.Show();
        }

        private T Handler<T>(string name) where T : class
        {
            return Delegate.CreateDelegate(typeof(T), Me, name) as T;
        }

        /// <summary>One frame through the callback interface with the given elapsed time.</summary>
        public void Frame(float elapsedTime)
        {
            Me.OnFrameMove(Project.MyDevice, 0, elapsedTime);
            Me.OnFrameRender(Project.MyDevice, 0, elapsedTime);
        }

        public void Frames(int count, float elapsedTime)
        {
            for (int i = 0; i < count; i++)
                Frame(elapsedTime);
        }

        /// <summary>A key pressed and released in the window (its KeyDown and KeyUp handlers).</summary>
        public void Press(Keys key)
        {
            Invoke(Framework.Window, "OnKeyDown", new KeyEventArgs(key));
            Invoke(Framework.Window, "OnKeyUp", new KeyEventArgs(key));
        }

        /// <summary>A key held or released on the keyboard path that DirectInput follows.</summary>
        public void Hold(Keys key, bool down)
        {
            Message m = Message.Create(Framework.Window.Handle, down ? 0x100 : 0x101, (IntPtr)(int)key, IntPtr.Zero);
            Application.FilterMessage(ref m);
        }

        public static object Get(object target, string field)
        {
            return target.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
        }

        public static object Invoke(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(target, args);
        }

        public void Dispose()
        {
            Framework.Dispose();
        }
    }

    /// <summary>
    /// Keeps a file as it was before the test and puts it back afterwards.
    /// </summary>
    public sealed class KeptFile : IDisposable
    {
        public readonly string Path;
        private readonly byte[] mBefore;

        public KeptFile(string name)
        {
            Path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/" + name;
            mBefore = File.Exists(Path) ? File.ReadAllBytes(Path) : null;
        }

        public void Dispose()
        {
            if (mBefore != null)
                File.WriteAllBytes(Path, mBefore);
            else if (File.Exists(Path))
                File.Delete(Path);
        }
    }

    /// <summary>
    /// Moves a file of the game folder aside until disposed, and closes the warning boxes that its
    /// failed load opens.
    /// </summary>
    public sealed class MissingFile : IDisposable
    {
        private readonly string mPath;
        private readonly Timer mCloser = new Timer { Interval = 50 };
        public int BoxesClosed;

        public MissingFile(string folder, string name)
        {
            mPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder, name);
            File.Move(mPath, mPath + ".aside");
            mCloser.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    box.Close();
                    BoxesClosed++;
                }
            };
            mCloser.Start();
        }

        public void Dispose()
        {
            mCloser.Dispose();
            File.Move(mPath + ".aside", mPath);
        }
    }
}
