/*
 * Adds a combined world matrix to a Direct3D frame; Animation.updateFrameMatrices writes it,
 * drawing reads it, and it starts as identity.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;


namespace IxveNix
{
    public class AnimationFrame : Frame
    {
        private Matrix combined = Matrix.Identity;

        ///<summary>
        ///Gets or sets the final, combined transformation matrix for this frame and all its ancestors.
        ///</summary>
        public Matrix CombinedTransformationMatrix
        {
            get { return combined; }
            set { combined = value; }
        }
    }
}
