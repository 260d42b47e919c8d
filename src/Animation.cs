/*
 * Loads a skinned, animated mesh hierarchy from the mesh folder, advances its animation and draws
 * it with indexed vertex blending. reset builds the frame tree through AnimationAllocation, which
 * calls back into generateSkinnedMesh for every skinned container while the file is still loading.
 * Only after loading finishes does setupBoneMatrices link each bone name to its frame, because
 * that lookup searches from mRootFrame. Each frame, update advances the controller and pushes
 * combined matrices down the tree, and render walks the same tree in the same sibling-then-child
 * order, reading those matrices. All loading and drawing go through Project.MyDevice, so reset can
 * only run once that device exists.
 */
using System;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX.AudioVideoPlayback;
using Microsoft.DirectX.DirectSound;

using Device = Microsoft.DirectX.Direct3D.Device;

namespace IxveNix
{
    public class Animation : IDisposable
    {
        /// <summary>
        /// Null until reset runs, so Dispose, update and render all require a prior reset.
        /// </summary>
        private AnimationRootFrame mRootFrame;
        /// <summary>
        /// Path relative to the mesh folder; AnimationHolder.getAnimation also matches on this
        /// exact string.
        /// </summary>
        public string mFileName;
        public Animation(string newFileName)
        {
            mFileName = newFileName;
        }

        /// <summary>
        /// Disposes only the animation controller, which a file without animation data lacks;
        /// without a prior reset mRootFrame is null and this throws.
        /// </summary>
        public  void Dispose()
        {
            if (mRootFrame.AnimationController != null)
                mRootFrame.AnimationController.Dispose();
        }

        /// <summary>
        /// Reads the file from disk on every call, so calling it again rebuilds the whole
        /// hierarchy; the allocator gets this instance so it can call generateSkinnedMesh during
        /// loading.
        /// </summary>
        public void reset()
        {
            AnimationAllocation alloc = new AnimationAllocation(this);
            mRootFrame = Mesh.LoadHierarchyFromFile("mesh\\" + mFileName, MeshFlags.Managed, Project.MyDevice, alloc, null);
            setupBoneMatrices(mRootFrame.FrameHierarchy as AnimationFrame);
        }
        



        private static readonly ColorValue WhiteColor = new ColorValue(1f, 1f, 1f, 1f);
        private static readonly ColorValue Color2 = new ColorValue(0.25f, 0.25f, 0.25f, 1f);

      

        /// <summary>
        /// A zero or negative step skips both the animation advance and the matrix update, so the
        /// last pose stays in place.
        /// </summary>
        public void update(float elapsedTime, Matrix parentTransformation)
        {
            if (elapsedTime > 0.0f)
            {
                if (mRootFrame.AnimationController != null)
                {
                    mRootFrame.AnimationController.AdvanceTime(elapsedTime);
                }
                
                updateFrameMatrices(mRootFrame.FrameHierarchy as AnimationFrame, parentTransformation);
            }
        }


        

        public void render()
        {
            
            drawFrame(mRootFrame.FrameHierarchy as AnimationFrame);
            
        }

    
        /// <summary>
        /// Local is multiplied before parent because Direct3D uses row vectors, so a vertex moves
        /// by its own frame first and then by each ancestor. Siblings share the parent's matrix,
        /// while children receive this frame's combined one. Example: a child translated by (0,1,0)
        /// under a parent translated by (2,0,0) ends with a combined translation of (2,1,0).
        /// </summary>
        private void updateFrameMatrices(AnimationFrame frame, Matrix parentMatrix)
        {
            frame.CombinedTransformationMatrix = frame.TransformationMatrix
                                               * parentMatrix;

            if (frame.FrameSibling != null)
            {
                updateFrameMatrices(frame.FrameSibling as AnimationFrame,
                                    parentMatrix);
            }

            if (frame.FrameFirstChild != null)
            {
                updateFrameMatrices(frame.FrameFirstChild as AnimationFrame,
                                    frame.CombinedTransformationMatrix);
            }
        }

       

        /// <summary>
        /// Draws every container chained on this frame through NextContainer, then recurses in the
        /// same order that updateFrameMatrices uses.
        /// </summary>
        private void drawFrame(AnimationFrame frame)
        {
            for (AnimationMeshContainer meshContainer = frame.MeshContainer as AnimationMeshContainer;
                meshContainer != null;
                meshContainer = 
                meshContainer.NextContainer as AnimationMeshContainer)
            {
                drawMeshContainer(meshContainer, frame);
            }

            if (frame.FrameSibling != null)
            {
                drawFrame(frame.FrameSibling as AnimationFrame);
            }

            if (frame.FrameFirstChild != null)
            {
                drawFrame(frame.FrameFirstChild as AnimationFrame);
            }
        }

    
        private void drawMeshContainer(AnimationMeshContainer mesh, AnimationFrame parent)
        {
            if (mesh.SkinInformation != null)
            {
                

                // VertexBlend counts explicit weights, one fewer than the influences because the
                // last weight is implied; one influence stores none, hence ZeroWeights. Example: 3
                // influences gives value 2, two explicit weights.
                if (mesh.NumberInfluences == 1)
                {
                    Project.MyDevice.RenderState.VertexBlend = VertexBlend.ZeroWeights;
                }
                else
                {
                    Project.MyDevice.RenderState.VertexBlend
                        = (VertexBlend)(mesh.NumberInfluences - 1);
                }

                if (mesh.NumberInfluences > 0)
                {
                    Project.MyDevice.RenderState.IndexedVertexBlendEnable = true;
                }

                // Each bone combination is one subset of the converted mesh with its own palette;
                // a BoneId of -1 marks an unused slot and leaves that palette matrix unchanged.
                BoneCombination[] boneCombos = mesh.GetBones();
                for (int a = 0; a < mesh.NumberAttributes; a++)
                {
                    for (int i = 0; i < mesh.NumberPaletteEntries; i++)
                    {
                        int matrixIndex = boneCombos[a].BoneId[i];
                        if (matrixIndex != -1)
                        {
                            // The offset matrix moves a vertex from mesh space into the bone's
                            // space, and the bone frame's combined matrix then moves it to world
                            // space.
                            Project.MyDevice.Transform.SetWorldMatrixByIndex(
                                i,
                                mesh.GetOffsetMatrices()[matrixIndex] *
                                mesh.GetFrames()[matrixIndex].CombinedTransformationMatrix);
                        }
                    }

                    // Material and texture are picked by the combination's AttributeId, because
                    // subset a of the blended mesh need not match material a.
                    Project.MyDevice.Material = mesh.GetMaterials()[
                        boneCombos[a].AttributeId].Material3D;
                    Project.MyDevice.SetTexture(0, mesh.GetTextures()[
                        boneCombos[a].AttributeId]);

                    mesh.MeshData.Mesh.DrawSubset(a);
                }
            }
            else
            {
                Project.MyDevice.RenderState.VertexBlend = VertexBlend.Disable;
                Project.MyDevice.Transform.World = parent.CombinedTransformationMatrix;

                ExtendedMaterial[] materials = mesh.GetMaterials();
                for (int a = 0; a < materials.Length; a++)
                {
                    Project.MyDevice.Material = materials[a].Material3D;
                    Project.MyDevice.SetTexture(0, mesh.GetTextures()[a]);
                    mesh.MeshData.Mesh.DrawSubset(a);
                }
            }
        }

 
        /// <summary>
        /// Replaces a container's mesh with an indexed blended mesh; AnimationAllocation calls this
        /// during loading, and a container without skin data throws ArgumentException.
        /// </summary>
        public void generateSkinnedMesh(AnimationMeshContainer mesh)
        {
            if (mesh.SkinInformation == null)
            {
                throw new ArgumentException();
            }

            MeshFlags flags = MeshFlags.OptimizeVertexCache;
            Caps caps = Project.MyDevice.DeviceCaps;
            if (caps.VertexShaderVersion >= new Version(1, 1))
            {
                flags |= MeshFlags.Managed;
            }
            else
            {
                flags |= MeshFlags.SystemMemory;
            }

            int maxInfluences;
            // Counts the most bones that influence any single face; the index buffer reference is
            // disposed right after.
            using (IndexBuffer ib = mesh.MeshData.Mesh.IndexBuffer)
            {
                maxInfluences = mesh.SkinInformation.GetMaxFaceInfluences(
                    ib, mesh.MeshData.Mesh.NumberFaces);
            }

            maxInfluences = Math.Min(maxInfluences, 12);

            // When the device palette can hold that many influences, the palette size is half its
            // capacity, capped at the bone count. Example: MaxVertexBlendMatrixIndex 255 with 40
            // bones gives min(128, 40) = 40.
            if (caps.MaxVertexBlendMatrixIndex + 1 >= maxInfluences)
            {
                mesh.NumberPaletteEntries =
                    Math.Min(
                        (caps.MaxVertexBlendMatrixIndex + 1) / 2,
                        mesh.SkinInformation.NumberBones
                        );

                flags |= MeshFlags.Managed;
            }
            else
            {
                // A smaller device palette falls back to the software palette of 256 matrices.
                mesh.NumberPaletteEntries = Math.Min(256, mesh.SkinInformation.NumberBones);
            }

            int influences = 0;
            BoneCombination[] boneCombos;

            MeshData data = mesh.MeshData;
            Mesh unblended = data.Mesh;
            // The influences and bone combinations produced here drive VertexBlend and the
            // per-subset palette in drawMeshContainer; NumberAttributes becomes the subset count
            // looped there.
            data.Mesh = mesh.SkinInformation.ConvertToIndexedBlendedMesh(
                data.Mesh,
                flags,
                mesh.GetAdjacencyStream(),
                mesh.NumberPaletteEntries,
                out influences,
                out boneCombos);
            // The blended mesh replaces the one that was loaded, which is released here.
            unblended.Dispose();

            mesh.NumberInfluences = influences;
            mesh.SetBones(boneCombos);
            mesh.NumberAttributes = boneCombos.Length;
            mesh.MeshData = data;
        }

        private void setupBoneMatrices(AnimationFrame frame)
        {
            if (frame.MeshContainer != null)
            {
                setupBoneMatrices(frame.MeshContainer as AnimationMeshContainer);
            }

            if (frame.FrameSibling != null)
            {
                setupBoneMatrices(frame.FrameSibling as AnimationFrame);
            }

            if (frame.FrameFirstChild != null)
            {
                setupBoneMatrices(frame.FrameFirstChild as AnimationFrame);
            }
        }


        /// <summary>
        /// The boneFrames array is indexed by bone number, like the offset matrices, which is what
        /// drawMeshContainer relies on; a bone name with no matching frame throws
        /// InvalidOperationException.
        /// </summary>
        private void setupBoneMatrices(AnimationMeshContainer mesh)
        {
            if (mesh.SkinInformation != null)
            {
                int numBones = mesh.SkinInformation.NumberBones;
                AnimationFrame[] boneFrames = new AnimationFrame[numBones];

                for (int a = 0; a < numBones; a++)
                {
                    AnimationFrame boneFrame = Frame.Find(
                    mRootFrame.FrameHierarchy, mesh.SkinInformation.GetBoneName(a)) as AnimationFrame;

                    if (boneFrame == null)
                    {
                        throw new InvalidOperationException("Could not find valid bone.");
                    }
                    else
                    {
                        boneFrames[a] = boneFrame;
                    }
                }

                mesh.SetFrames(boneFrames);
            }
        }
    }
}
