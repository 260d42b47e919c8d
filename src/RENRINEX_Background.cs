/*
 * Abstract base for backgrounds: subclasses implement reset to a width and height, per-frame
 * update by elapsed time, and render.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.DirectX.AudioVideoPlayback;

namespace IxveNix
{
    public abstract class RENRINEX_Background
    {
        public abstract void reset(int width, int height);
        public abstract void update(float elapsedTime);
        public abstract void render();

        public RENRINEX_Background()
        {
        }
    }
}
