/*
 * Keeps a list of mesh wrappers keyed by file name. addMesh only registers a name, and the meshes
 * load when resetGraphics calls each wrapper's reset.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;

namespace IxveNix
{
    public class RENRINEX_MeshHolder
    {
        public List<RENRINEX_Mesh> mMeshes = new List<RENRINEX_Mesh>();

        public RENRINEX_MeshHolder()
        {
        }

        public void addMesh(string fileName)
        {
            // A name that is already present is ignored, so each file has exactly one wrapper.
            for (int i = 0; i < mMeshes.Count; i++)
                if (mMeshes[i].mFileName == fileName)
                    return;
            mMeshes.Add(new RENRINEX_Mesh(fileName));
        }

        public void resetGraphics()
        {
            for (int i = 0; i < mMeshes.Count; i++)
                mMeshes[i].reset();
        }

        /// <summary>
        /// Removes the first match only and does nothing for an unknown name.
        /// </summary>
        public void removeMesh(string name)
        {
            int i;
            for (i = 0; i < mMeshes.Count; i++)
                if (mMeshes[i].mFileName == name)
                    break;

            if (i < mMeshes.Count)
                mMeshes.RemoveAt(i);
        }

        public void removeAllMeshes()
        {
            mMeshes.Clear();
        }

        public RENRINEX_Mesh getMesh(int index)
        {
            // An index out of range falls back to the first mesh; on an empty list, mMeshes[0]
            // throws ArgumentOutOfRangeException.
            if (index < 0 || index >= mMeshes.Count)
                return mMeshes[0];
            else
                return mMeshes[index];
        }

        public RENRINEX_Mesh getMesh(string name)
        {
            for (int i = 0; i < mMeshes.Count; i++)
                if (mMeshes[i].mFileName == name)
                    return mMeshes[i];

            // An unknown name also falls back to the first mesh, with the same exception on an
            // empty list.
            return mMeshes[0];
        }

    }
}
