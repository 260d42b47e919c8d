/*
 * Wraps one mesh file. reset loads it from the mesh folder under the current directory and, on the
 * first successful load, copies its materials and registers each material's texture in the shared
 * texture holder. render then draws every subset with its material and texture, blending subsets
 * whose diffuse alpha is below 1.
 */
using System;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxveNix
{
    /// <summary>
    /// Mesh file with its materials and shared textures. It is only loaded by reset, and render
    /// draws nothing while no mesh is loaded.
    /// </summary>
    public class RENRINEX_Mesh
    {

        public String mFileName;

        /// <summary>
        /// Null until reset succeeds, and set back to null when loading fails.
        /// </summary>
        public Mesh mMesh = null;
        public Material[] mMeshMaterials;
        public RENRINEX_Texture[] mMeshTextures = null;

        ExtendedMaterial[] materials = null;


        public RENRINEX_Mesh(string newFileName)
        {
            mFileName = newFileName;
        }

        public void reset()
        {
            // Disposes the previous mesh before loading, so repeated resets do not keep old
            // copies.
            if (mMesh != null)
                mMesh.Dispose();

            try
            {
                // Load the mesh from the specified file
                mMesh = Mesh.FromFile(System.IO.Directory.GetCurrentDirectory()+"\\mesh\\"+mFileName,
                  MeshFlags.SystemMemory,
                  Project.MyDevice, out materials);

                // Materials and textures are built only once; later reloads keep the existing
                // arrays. Changes callers made to mMeshMaterials, such as emissive colours,
                // therefore survive a reset.
                if (mMeshTextures == null)
                {
                    mMeshTextures = new RENRINEX_Texture[materials.Length];
                    mMeshMaterials = new Material[materials.Length];

                    for (int i = 0; i < materials.Length; i++)
                    {
                        // Copy the material
                        mMeshMaterials[i] = materials[i].Material3D;
                        // Ambient reflectance copies the diffuse colour, so ambient light tints
                        // the mesh in that colour.
                        mMeshMaterials[i].Ambient = mMeshMaterials[i].Diffuse;

                        // Set the texture for this material
                        string name = System.IO.Path.GetFileName(materials[i].TextureFilename);
                        // Only the file name part is kept, and textures are looked up by that name
                        // in the texture folder. The wrapper is stored instead of the raw Texture,
                        // so render sees later reloads of the texture.
                        RENRINEX_BaseLevel.mLevelTexHolder.addTexture(name);
                        mMeshTextures[i] = RENRINEX_BaseLevel.mLevelTexHolder.getTextureHolder(name);
                    }
                }
            }
            catch (Exception)
            {
                mMesh = null;
                System.Windows.Forms.MessageBox.Show("Could not load mesh " + mFileName, "Meshfile missing.", System.Windows.Forms.MessageBoxButtons.OK,
          System.Windows.Forms.MessageBoxIcon.Exclamation);
            }
        }


        public void render()
        {
            if (mMesh == null)
                return;
            for (int i = 0; i < mMeshMaterials.Length; i++)
            {

                // sonderfall falls transparent
                // Subsets with diffuse alpha below 1 are blended onto what is already drawn and
                // should be drawn after opaque geometry.
                if (mMeshMaterials[i].DiffuseColor.Alpha < 1.0f)
                {
                    Project.MyDevice.Material = mMeshMaterials[i];
                    Project.MyDevice.SetTexture(0, mMeshTextures[i].mTexture);
                    // Blends source alpha over what is already drawn; alpha blending is switched
                    // off right after the subset so that later opaque draws are unaffected.
                    Project.MyDevice.RenderState.DiffuseMaterialSource = ColorSource.Material;
                    // blend
                    Project.MyDevice.RenderState.AlphaBlendEnable = true;
                    Project.MyDevice.RenderState.SourceBlend = Blend.SourceAlpha;
                    Project.MyDevice.RenderState.DestinationBlend = Blend.InvSourceAlpha;
                    

                    mMesh.DrawSubset(i);
                    Project.MyDevice.RenderState.AlphaBlendEnable = false;
                }
                else
                {
                    Project.MyDevice.Material = mMeshMaterials[i];
                    Project.MyDevice.SetTexture(0, mMeshTextures[i].mTexture);
                    mMesh.DrawSubset(i);
                }
            }
        }


    }
}
