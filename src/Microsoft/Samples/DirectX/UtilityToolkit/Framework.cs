/*
 * Provides the event arguments and window used by the utility framework. GraphicsWindow passes
 * every Windows message to its Framework before the normal Form handling. DeviceEventArgs carries
 * a device together with its back-buffer description.
 */
using System;
using System.Windows.Forms;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
#pragma warning disable 1634, 1691
namespace Microsoft.Samples.DirectX.UtilityToolkit
{
    public class DeviceEventArgs : EventArgs
    {
        public Device Device;
        public SurfaceDescription BackBufferDescription;

        public DeviceEventArgs(Device d, SurfaceDescription desc)
        {
            Device = d;
            BackBufferDescription = desc;

        } // End Function

    } // End Class

    public class GraphicsWindow : Form
    {
        Framework frame;
        public GraphicsWindow(Framework f)
        {
            this.frame = f;
            // The window cannot shrink below the framework's static minimum size.
            this.MinimumSize = Framework.MinWindowSize;
        } // End Function


        protected override void WndProc(ref Message m)
        {
            // The framework sees each message first, and base.WndProc still runs afterwards, so
            // default Form handling is kept.
            frame.WindowsProcedure(ref m);
            base.WndProc(ref m);
        } // End Function
    } // End Class
} // End NameSPace
