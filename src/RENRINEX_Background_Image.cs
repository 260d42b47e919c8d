/*
 * Draws a full-screen 2D background by stretching one texture over a pre-transformed quad given in
 * screen coordinates. The constructor registers the texture with the level's shared texture holder
 * by file name and allocates a managed four-vertex buffer. The corners are filled in only by
 * reset, which must run with the screen size before the first render. render sets an identity
 * world matrix, turns lighting and depth testing off for the draw, and turns both back on
 * afterwards.
 */
using System.Windows.Forms;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.DirectInput;
using Microsoft.Samples.DirectX.UtilityToolkit;

namespace IxveNix
{
    /// <summary>
    /// <para>This class represents a level 2d background image.  It loades an
    /// image of any size upto the maximum texture size of the graphics card.
    /// works on devices without their own hardware transform and clip abilities.</para>
    /// 
    /// <para>This class does not check to see if the texture is valid, to ensure
    /// that any image projection works on the current device add the image to
    /// the device context.</para>
    /// </summary>
    public class RENRINEX_Background_Image : RENRINEX_Background
    {
        public RENRINEX_Background_Image(string fileName)
        {
            //Add to the level texture holder
            mTextureName = fileName;
            // reset and render look the texture up by this same file name, so it must match the
            // key the holder stored.
            RENRINEX_BaseLevel.mLevelTexHolder.addTexture(fileName);

            //Create the vertex buffer
            mVertexBuffer = new VertexBuffer(typeof(CustomVertex.TransformedTextured), 4,
                                             Project.MyDevice, Usage.None,
                                             CustomVertex.TransformedTextured.Format, Pool.Managed);

        }// End Function

        /// <summary>
        /// Called with the screen size. For example, 800 by 600 gives corners (0,0), (800,0),
        /// (800,600) and (0,600), so the image fills the screen whatever its own pixel size.
        /// </summary>
        public override void reset(int width, int height)
        {
            //Setup the vertex buffer
            CustomVertex.TransformedTextured[] verts =
                (CustomVertex.TransformedTextured[])mVertexBuffer.Lock(0, LockFlags.None);

            // XYZ is in screen coor.  Texture is loaded from left to right.
            // top to bottom.  
    
            //Create the top left
            verts[0].Position = new Vector4(0, 0, 150.0f, 1.0f);
            verts[0].Tu = 0.0f;  verts[0].Tv = 0.0f;

            //Create the top right
            verts[1].Position   = new Vector4(width, 0, 150.0f, 1.0f);
            verts[1].Tu = 1.0f; verts[1].Tv = 0.0f;

            //Create the bottom right
            verts[2].Position = new Vector4(width, height, 150.0f, 1.0f);
            verts[2].Tu = 1.0f;  verts[2].Tv = 1.0f;

            //Create the bottom left
            verts[3].Position = new Vector4(0, height, 150.0f, 1.0f);
            verts[3].Tu = 0.0f;  verts[3].Tv = 1.0f;

            //Unlock the vertex buffer
            mVertexBuffer.Unlock();

            //Send the texture
            mTexture = RENRINEX_BaseLevel.mLevelTexHolder.getTexture(mTextureName);

        }// End Function

        public override void update(float elapsedTime)
        {
            //The background image is not dynamic, so we don't need to handle
            //anything here.
        }// End Function

        public override void render()
        {
            //First thing to do is reset the world matrix so that the image
            //pops up in front of everything else.
            Project.MyDevice.Transform.World = Matrix.Identity;

            //Set up for drawing..
            Project.MyDevice.RenderState.Lighting = false;
            // With depth testing off, the quad neither tests against nor blocks other geometry by
            // depth, so draw order alone decides what appears over it.
            Project.MyDevice.RenderState.ZBufferEnable = false;

            // The texture is fetched from the holder by name on every draw.
            Project.MyDevice.SetTexture(0, RENRINEX_BaseLevel.mLevelTexHolder.getTexture(mTextureName));
            Project.MyDevice.SetStreamSource(0, mVertexBuffer, 0);
            Project.MyDevice.VertexFormat = CustomVertex.TransformedTextured.Format;
            // A triangle fan from vertex 0 over corners ordered top-left, top-right, bottom-right,
            // bottom-left yields exactly two triangles that cover the rectangle.
            Project.MyDevice.DrawPrimitives(PrimitiveType.TriangleFan, 0, 2);

            //Restore parameters
            Project.MyDevice.RenderState.Lighting = true;
            // Lighting and depth testing are always set back on, not restored to whatever they
            // were before the call.
            Project.MyDevice.RenderState.ZBufferEnable = true;

        }// End Function

        private string mTextureName;
        private Texture mTexture;
        private VertexBuffer mVertexBuffer;

    }// End Class

}// End NameSpace
