/*
 * Manages the board's slots. Active frames live in frames, and hidden spares in waitingFrames are
 * activated one at a time, in list order, by AddFrame. Lookups scan frames in list order. The hint
 * methods highlight every other frame whose gnome has the same level as a given gnome, and clear
 * those highlights.
 */
using System.Collections.Generic;
using Items;
using UnityEngine;

namespace Manager
{
    public class FrameManager : MonoBehaviour
    {
        public List<Frame> frames;
        public List<Frame> waitingFrames;

        /// <summary>
        /// True only when no frame is empty. An empty frames list also counts as full.
        /// </summary>
        public bool IsFramesFull
        {
            get
            {
                foreach (Frame frame in frames)
                    if (frame.IsEmpty)
                        return false;

                return true;
            }
        }

        /// <summary>
        /// Returns the first empty frame in list order, or null when all are filled.
        /// </summary>
        public Frame GetEmptyFrame()
        {
            foreach (Frame frame in frames)
                if (frame.IsEmpty)
                    return frame;

            return null;
        }

        public Frame AddFrame()
        {
            // Returns null once the spares run out. Otherwise the first spare is shown and
            // appended to the end of frames.
            if (waitingFrames.Count > 0)
            {
                Frame frame = waitingFrames[0];
                waitingFrames.RemoveAt(0);
                frame.gameObject.SetActive(true);
                frames.Add(frame);
                return frame;
            }

            return null;
        }

        public void ShowHints(Gnome gnome)
        {
            foreach (Frame frame in frames)
            {
                // Equals skips the given gnome's own frame, so only other gnomes at the same level
                // get a hint.
                if (frame.Gnome != null && !frame.Gnome.Equals(gnome) && frame.Gnome.level == gnome.level)
                    frame.ShowHint();
            }
        }

        public void RemoveHints()
        {
            foreach (Frame frame in frames)
            {
                // Only frames currently showing a hint are cleared.
                if (frame.IsUnderHint)
                    frame.RemoveHint();
            }
        }
    }
}
