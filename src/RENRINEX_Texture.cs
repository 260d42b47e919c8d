/*
 * Holds one texture file from the texture folder under the current directory. The constructor
 * loads it and shows a message box on failure, leaving mTexture null. reset disposes the texture
 * and reloads it, and the finalizer disposes whatever is loaded.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxveNix
{
    public class RENRINEX_Texture
    {
        public String mFileName;
        public Texture mTexture = null;

        public RENRINEX_Texture(String newFileName)
        {
            mFileName = newFileName;
            try
            {
                mTexture = TextureLoader.FromFile(Project.MyDevice, System.IO.Directory.GetCurrentDirectory() + "\\texture\\" + mFileName);
            }
            catch (Exception)
            {
                System.Windows.Forms.MessageBox.Show("could not load file " + newFileName,"Image file missing.", System.Windows.Forms.MessageBoxButtons.OK,
      System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }

        ~RENRINEX_Texture()
        {
            if(mTexture != null)
            {
                mTexture.Dispose();
            }
        }

        public void reset()
        {
            if(mTexture != null)
            {
                mTexture.Dispose();
            }
            // This load is not wrapped in try, so a failure here propagates to the caller of
            // reset.
            mTexture = TextureLoader.FromFile(Project.MyDevice, System.IO.Directory.GetCurrentDirectory() + "\\texture\\" + mFileName);
        }
    }
}
