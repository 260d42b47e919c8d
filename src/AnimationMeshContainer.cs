/*
 * Adds to a Direct3D mesh container what this game's animation code keeps per container: its
 * textures, and for skinned meshes the bone frames, offset matrices, bone combinations and the
 * counts that drawing loops over. AnimationAllocation fills it while loading and Animation reads it.
 */
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxveNix
{
    public class AnimationMeshContainer : MeshContainer
    {
        private Texture[] meshTextures = null;
        private AnimationFrame[] frameMatrices = null;
        private Matrix[] offsetMatrices = null;
        private BoneCombination[] bones = null;

        public Texture[] GetTextures() { return meshTextures; }
        public void SetTextures(Texture[] textures) { meshTextures = textures; }

        public AnimationFrame[] GetFrames() { return frameMatrices; }
        public void SetFrames(AnimationFrame[] frames) { frameMatrices = frames; }

        public Matrix[] GetOffsetMatrices() { return offsetMatrices; }
        public void SetOffsetMatrices(Matrix[] offsets) { offsetMatrices = offsets; }

        public BoneCombination[] GetBones() { return bones; }
        public void SetBones(BoneCombination[] b) { bones = b; }

        public int NumberAttributes;
        public int NumberInfluences;
        public int NumberPaletteEntries;
    }
}
