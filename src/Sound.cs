/*
 * Wraps an XACT audio engine, wave bank and sound bank loaded from the Content folder, with cue
 * objects held in a fixed-size array of numbered slots. newCue(string, float) fills the next free
 * slot and returns its index, and newCue(int, string) replaces a given slot. Muting and unmuting
 * set the cue variable "volume" to 0 or 100. Update must be called each frame to advance the
 * engine and apply general.audioEnabled to slot 0.
 */
using System;

using Microsoft.Xna.Framework.Audio;

namespace LinkPop
{
    public class Sound
    {
        AudioEngine audioEngine;
        WaveBank waveBank;
        SoundBank soundBank;
        /// <summary>
        /// Cue slots. Their count is fixed by the constructor's noOfCues.
        /// </summary>
        Cue[] nuCue;

        /// <summary>
        /// Count of slots filled by newCue(string, float), which is also the next slot it will use.
        /// </summary>
        int activeCues;

        public Sound(int noOfCues)
        {
            audioEngine = new AudioEngine("Content\\tower.xgs");
            waveBank = new WaveBank(audioEngine, "Content\\Wave Bank.xwb");
            soundBank = new SoundBank(audioEngine, "Content\\Sound Bank.xsb");

            nuCue = new Cue[noOfCues];
        }

        /// <summary>
        /// Returns the index of the slot it filled, or -1 once every slot has been handed out. A
        /// failure to set the volume variable is ignored.
        /// </summary>
        public int newCue(string cueName, float safe)
        {
            if (activeCues < nuCue.Length)
            {
                nuCue[activeCues] = soundBank.GetCue(cueName);
                nuCue[activeCues].Play();
                try
                {
                    nuCue[activeCues].SetVariable("volume", 100);
                }
                catch
                {
                }

                activeCues++;
                return activeCues - 1;
            }

            return -1;
        }

        public void playCue(int cueNum)
        {
            try
            {
                if (nuCue[cueNum] != null)
                    if (!nuCue[cueNum].IsPlaying)
                        nuCue[cueNum].Play();
            }
            catch (InvalidOperationException)
            {
                string cueName = nuCue[cueNum].Name;
                newCue(cueNum, cueName);
            }
        }

        /// <summary>
        /// Toggles the cue: a paused cue resumes, and any other cue is paused.
        /// </summary>
        public void pauseCue(int cueNum)
        {
            if (nuCue[cueNum].IsPaused)
                nuCue[cueNum].Resume();
            else
                nuCue[cueNum].Pause();
        }

        public void stopCue(int cueNum)
        {
            if (nuCue[cueNum] != null)
                if (nuCue[cueNum].IsPlaying)
                    nuCue[cueNum].Stop(AudioStopOptions.Immediate);
        }

        public void Update(float elapsed)
        {
            audioEngine.Update();
            // The audio setting is applied to slot 0 only.
            if (general.audioEnabled)
                unMuteCue(0);
            else
                muteCue(0);

        }

        internal void Unload(object sender, EventArgs args)
        {
            foreach (Cue q in nuCue)
                if (q != null)
                    q.Dispose();

            audioEngine.Dispose();
            waveBank.Dispose();
            soundBank.Dispose();
        }

        internal Cue getCue(int num)
        {
            return nuCue[num];
        }


        public void unMuteCue(int cueNum)
        {
            if (nuCue[cueNum] != null)
                nuCue[cueNum].SetVariable("volume", 100);
        }

        public void muteCue(int cueNum)
        {
            if (nuCue[cueNum] != null)
                nuCue[cueNum].SetVariable("volume", 0);
        }

        /// <summary>
        /// Replaces each filled slot with a new cue of the same name and plays it, so all current
        /// sounds restart from the beginning together.
        /// </summary>
        internal void sync()
        {
            for (int i = 0; i < nuCue.Length; i++)
            {
                if (nuCue[i] != null)
                {
                    string cueName = nuCue[i].Name;
                    nuCue[i].Dispose();
                    nuCue[i] = soundBank.GetCue(cueName);
                    nuCue[i].Play();
                }
            }
        }

        /// <summary>
        /// Any exception while replacing the slot is ignored. When audio is disabled, slot 0 is
        /// muted.
        /// </summary>
        internal void newCue(int cueNum, string cueName)
        {
            try
            {
                nuCue[cueNum] = soundBank.GetCue(cueName);
                nuCue[cueNum].Play();
                nuCue[cueNum].SetVariable("volume", 100);
                if(!general.audioEnabled)
                    muteCue(0);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stops and disposes only the cues that are playing at that moment.
        /// </summary>
        internal void stopAllCues()
        {
            foreach (Cue q in nuCue)
            {
                if (q != null)
                    if (q.IsPlaying)
                    {
                        q.Stop(AudioStopOptions.Immediate);
                        q.Dispose();
                    }
            }

        }
    }
}
