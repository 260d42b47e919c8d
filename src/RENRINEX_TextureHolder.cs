/*
 * Keeps one texture wrapper per file name. addTexture creates a wrapper for a new name, and the
 * wrapper loads its file at once; loadGraphics reloads every wrapper. The two getters return
 * either the current Texture or the wrapper itself, and null for an unknown name.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxveNix
{
    public class RENRINEX_TextureHolder
    {
        private List<RENRINEX_Texture> mTextures = new List<RENRINEX_Texture>();

        public RENRINEX_TextureHolder()
        {
        }

        public void addTexture(String texName)
        {
            foreach (RENRINEX_Texture dtex in mTextures)
                if (dtex.mFileName == texName)
                    return;

            mTextures.Add(new RENRINEX_Texture(texName));
        }

        public void loadGraphics()
        {
            foreach (RENRINEX_Texture dtex in mTextures)
                dtex.reset();
        }

        /// <summary>
        /// Returns the Texture object as it is now. A later loadGraphics replaces it, so callers
        /// that cache this value must fetch it again.
        /// </summary>
        public Texture getTexture(String texName)
        {
            foreach (RENRINEX_Texture dtex in mTextures)
                if (dtex.mFileName == texName)
                    return dtex.mTexture;
            return null;
        }

        /// <summary>
        /// The wrapper stays the same across reloads, so reading its mTexture at draw time always
        /// gets the current texture.
        /// </summary>
        public RENRINEX_Texture getTextureHolder(String texName)
        {
            foreach (RENRINEX_Texture dtex in mTextures)
                if (dtex.mFileName == texName)
                    return dtex;
            return null;
        }

        public void removeAll()
        {
            // Only drops the wrappers; their textures are disposed when the finalizer runs.
            mTextures.Clear();
        }

    }
}
