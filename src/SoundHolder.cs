/*
 * Keeps an ordered list of loaded sounds and lets callers play, stop or fetch them either by list
 * position or by the file name given at load time. Index-based methods check bounds and return
 * false for out-of-range values. Name-based methods scan linearly and act on the first sound whose
 * FileName matches exactly, including case.
 */
using System;
using System.Collections.Generic;

namespace IxveNix
{
    public class SoundHolder
    {
        public List<Sound> MySounds = new List<Sound>();

        public void addSound(string FileName)
        {
            // The sound is added even if its load failed, so indices stay aligned with the order
            // of addSound calls.
            MySounds.Add(new Sound(FileName));
        }// End Function

        public bool removeSound(int index)
        {
            if (index < 0 || index >= MySounds.Count)
                return false;

            // Removing shifts every later sound down one place, so indices held by callers above
            // this one now point one sound further on.
            MySounds[index].Dispose();
            MySounds.RemoveAt(index);
            return true;
        }// End Function

        public void removeAllSounds()
        {
            // Releases every sound's buffer before emptying the list.
            foreach (Sound sound in MySounds)
                sound.Dispose();
            MySounds.Clear();
        }

        public Sound getSound(int index)
        {
            // Out-of-range indices fall back to the first sound, so getSound(-1) and
            // getSound(Count) both return MySounds[0]. This needs at least one sound in the list.
            if (index < 0 || index >= MySounds.Count)
                return MySounds[0];
            else
                return MySounds[index];
        }// End Function

        public Sound getSound(string FileName)
        {
            for (int x = 0; x < MySounds.Count; x++)
            {
                if (MySounds[x].FileName == FileName)
                {
                    return MySounds[x];
                }
            }

            // Null means no match; a sound whose load failed still matches by its FileName.
            return null;
        }// End Function

        public bool play(int index)
        {
            if (index < 0 || index >= MySounds.Count)
                return false;

            MySounds[index].Play();
            return true;
        }// End Function

        public bool play(string FileName)
        {
            for (int x = 0; x < MySounds.Count; x++)
            {
                if (MySounds[x].FileName == FileName)
                {
                    MySounds[x].Play();
                    return true;
                }
            }

            return false;
        }// End Function

        public bool stop(int index)
        {
            if (index < 0 || index >= MySounds.Count)
                return false;

            MySounds[index].Stop();
            return true;
        }// End Function

        public bool stop(string fileName)
        {
            for (int x = 0; x < MySounds.Count; x++)
            {
                if (MySounds[x].FileName == fileName)
                {
                    MySounds[x].Stop();
                    return true;
                }
            }
            return false;
        }// End Function


    }// End Class

}// End NameSpace
