/*
 * Stand-in for the DirectX sample framework, written for this project: only the window message
 * numbers that the framework stand-in and the game's message handlers deal with. There are no
 * P/Invoke declarations, since nothing here calls Win32 directly (under Mono the messages are
 * emulated by Windows Forms).
 */
namespace Microsoft.Samples.DirectX.UtilityToolkit
{
    public static class NativeMethods
    {
        /// <summary>Win32 window message numbers, as found in Message.Msg.</summary>
        public enum WindowMessage : uint
        {
            Create = 0x0001,
            Destroy = 0x0002,
            Move = 0x0003,
            Size = 0x0005,
            Activate = 0x0006,
            SetFocus = 0x0007,
            KillFocus = 0x0008,
            Paint = 0x000F,
            Close = 0x0010,
            Quit = 0x0012,
            KeyDown = 0x0100,
            KeyUp = 0x0101,
            Char = 0x0102,
            SysKeyDown = 0x0104,
            SysKeyUp = 0x0105,
            SysCommand = 0x0112,
            MouseMove = 0x0200,
            LButtonDown = 0x0201,
            LButtonUp = 0x0202,
            EnterSizeMove = 0x0231,
            ExitSizeMove = 0x0232,
        }
    }
}
