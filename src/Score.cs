/*
 * Serializable record pairing a score with a time and a text tag. The parameterless constructor
 * leaves a score of 0, the default DateTime and an empty tag. The three-argument constructor sets
 * all of them at once.
 */
using System;

namespace LinkPop
{
    [Serializable]
    public class Score
    {
        int iScore = 0;

        public int score
        {
            get { return iScore; }
            set { iScore = value; }
        }

        DateTime iTime = new DateTime();

        public DateTime time
        {
            get { return iTime; }
            set { iTime = value; }
        }

        string iTag = "";

        public string tag
        {
            get { return iTag; }
            set { iTag = value; }
        }

        public Score()
        {

        }

        public Score(int score, DateTime time, string tag)
        {
            this.iScore = score;
            this.iTime = time;
            this.iTag = tag;
        }


    }
}
