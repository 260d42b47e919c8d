/*
 * Stand-in for the DirectX sample framework, written for this project: TextHelper writes lines of
 * text one below the other through a Direct3D font and sprite, and Utility holds the warning shown
 * when falling back to the reference device. There is no text measuring, wrapping or shadowing.
 */
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Font = Microsoft.DirectX.Direct3D.Font;

namespace Microsoft.Samples.DirectX.UtilityToolkit
{
    public class TextHelper
    {
        private readonly Font font;
        private readonly Sprite sprite;
        private readonly int lineHeight;
        private Point insertionPoint;
        private Color color = Color.White;

        /// <summary>The sprite may be null; the font then draws on its own.</summary>
        public TextHelper(Font font, Sprite sprite, int lineHeight)
        {
            this.font = font;
            this.sprite = sprite;
            this.lineHeight = lineHeight;
        }

        public void Begin()
        {
            if (sprite != null)
                sprite.Begin(SpriteFlags.AlphaBlend);
        }

        public void End()
        {
            if (sprite != null)
                sprite.End();
        }

        public void SetInsertionPoint(int x, int y)
        {
            insertionPoint = new Point(x, y);
        }

        public void SetForegroundColor(Color color)
        {
            this.color = color;
        }

        /// <summary>Draws the text at the insertion point, then moves it down one line.</summary>
        public void DrawTextLine(string text)
        {
            font.DrawText(sprite, text, insertionPoint.X, insertionPoint.Y, color);
            insertionPoint.Y += lineHeight;
        }
    }

    public static class Utility
    {
        /// <summary>Warns that the slow reference (software) device is used instead of hardware.</summary>
        public static void DisplaySwitchingToRefWarning(Framework framework, string title)
        {
            MessageBox.Show(framework == null ? null : framework.Window,
                "No suitable hardware device was found, so the Direct3D reference device is used. "
                + "It renders in software and will be very slow.",
                title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
