/*
 * Supplies the hierarchy loader with this game's frame and mesh container types while a mesh file
 * is read. Frames start with identity matrices. Each mesh container gets ambient copied from
 * diffuse, normals added when they are missing and textures loaded by file name from the working
 * directory. Skinned containers also get their bone offset matrices before the owning Animation
 * converts them to blended meshes.
 */
using System;
using System.IO;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxveNix
{
    public class AnimationAllocation : AllocateHierarchy
    {
        private Animation parent;
        public AnimationAllocation(Animation p)
        {
            parent = p;
        }

        public override Frame CreateFrame(String name)
        {
            AnimationFrame frame = new AnimationFrame();
            frame.Name = name;
            frame.TransformationMatrix = Matrix.Identity;
            frame.CombinedTransformationMatrix = Matrix.Identity;
            return frame;
        }

         public override MeshContainer CreateMeshContainer(string name, MeshData meshData,
            Microsoft.DirectX.Direct3D.ExtendedMaterial[] materials, EffectInstance[] effectInstances,
             GraphicsStream adjacency, SkinInformation skinInfo)
        {
            // A container with no mesh throws ArgumentException, which aborts the whole load.
            if (meshData.Mesh == null)
            {
                throw new ArgumentException();
            }

            for (int a = 0; a < materials.Length; a++)
            {
                Material m3d = materials[a].Material3D;
                // Ambient takes the diffuse colour, so ambient light tints each material the same
                // way.
                m3d.Ambient = m3d.Diffuse;
                materials[a].Material3D = m3d;
            }

            // A mesh with no vertex format is cloned to position, normal and one texture
            // coordinate, and its normals are computed; the original is disposed.
            if (meshData.Mesh.VertexFormat == VertexFormats.None)
            {
                Mesh temp = meshData.Mesh.Clone(meshData.Mesh.Options.Value,
                                                    VertexFormats.PositionNormal |
                                                        VertexFormats.Texture1,
                                                    meshData.Mesh.Device);

                temp.ComputeNormals();

                meshData.Mesh.Dispose();

                meshData.Mesh = temp;
            }

            AnimationMeshContainer container = new AnimationMeshContainer();
            container.Name = name;

            int faces = meshData.Mesh.NumberFaces;

            Device device = meshData.Mesh.Device;

            // Any mesh still lacking normals is cloned with a normal component added, and normals
            // are computed on the clone.
            if ((meshData.Mesh.VertexFormat & VertexFormats.Normal) == 0)
            {
                Mesh temp = meshData.Mesh.Clone(
                    meshData.Mesh.Options.Value,
                    meshData.Mesh.VertexFormat | VertexFormats.Normal,
                    device);

                meshData.Mesh.Dispose();
                meshData.Mesh = temp;
                meshData.Mesh.ComputeNormals();
            }

            container.SetMaterials(materials);
            container.SetAdjacency(adjacency);
            
            Texture[] meshTextures = new Texture[materials.Length];
            for (int i = 0; i < materials.Length; i++)
            {
                if (materials[i].TextureFilename != null)
                {
                    // Only the file-name part of the stored path is kept; materials without a
                    // texture leave a null slot, so that subset draws untextured.
                    string filename = Path.GetFileName(materials[i].TextureFilename);
                    meshTextures[i] = Microsoft.DirectX.Direct3D.TextureLoader.FromFile(Project.MyDevice, Directory.GetCurrentDirectory() + "\\" + filename);
                }
            }

            container.SetTextures(meshTextures);
            container.MeshData = meshData;

            if (skinInfo != null)
            {
                container.SkinInformation = skinInfo;

                int bones = skinInfo.NumberBones;
                Matrix[] offsets = new Matrix[bones];
                for (int a = 0; a < bones; a++)
                {
                    offsets[a] = skinInfo.GetBoneOffsetMatrix(a);
                }

                container.SetOffsetMatrices(offsets);

                // MeshData, adjacency and skin data must be set before this call, because
                // generateSkinnedMesh reads them and replaces the mesh with its blended form.
                parent.generateSkinnedMesh(container);
            }

            return container;
        }
    }
}
