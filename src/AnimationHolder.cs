/*
 * Keeps loaded Animation objects in a list that callers index or look up by file name.
 * resetGraphics reloads every entry from disk, and both getAnimation overloads fall back to the
 * first entry instead of failing.
 */
using System;
using System.Collections.Generic;

using Microsoft.DirectX;
using Microsoft.DirectX.Direct3D;
using System.Runtime.CompilerServices;
//Overview:
//This class holds the loaded animations
namespace IxveNix
{
    public class AnimationHolder
    {
        
        
        //Variables:

        //List will contain all the animations
        public List<Animation> MyAnimations = new List<Animation>();



        /// <summary>
        /// Only records the file name; nothing is loaded until resetGraphics calls reset.
        /// </summary>
        public void addAnimation(string FileName)
        {
            MyAnimations.Add(new Animation(FileName));
        }

        public void resetGraphics()
        {
            for (int i = 0; i < MyAnimations.Count; i++)
            {
                MyAnimations[i].reset();
            }
        }

        //Removes the animation at the given index
        //Returns: True if it was removed, False if the index is out of range
        public bool removeAnimation(int index)
        {
            if (index < 0 || index >= MyAnimations.Count)
                return false;
            MyAnimations.RemoveAt(index);
            return true;
        }
        
        public void removeAllAnimations()
        {
            MyAnimations.Clear();
        }

        /// <summary>
        /// An out-of-range index returns entry 0; if the list is empty, that access throws.
        /// </summary>
        public Animation getAnimation(int index)
        {
            if (index < 0 || index >= MyAnimations.Count)
                return MyAnimations[0];
            else
                return MyAnimations[index];
        }

        /// <summary>
        /// Uses an exact, case-sensitive match where the first hit wins; with no match it returns
        /// entry 0.
        /// </summary>
        public Animation getAnimation(string Name)
        {
            for (int i = 0; i < MyAnimations.Count; i++)
            {
                if (MyAnimations[i].mFileName == Name)
                    return MyAnimations[i];
            }
            return MyAnimations[0];
        }
    }
}
