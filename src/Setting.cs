/*
 * Holds the player's progress and options: unlocked level counts per mode, each starting at 1, and
 * music and background flags, both starting true, each exposed through a matching read/write
 * property.
 */
using System;
using System.Xml.Serialization; 


namespace LinkPop
{
    [Serializable()]
    public class Setting
    {
        int unlockedLevels = 1;
        int unlockedLineLevels = 1;
        int unlockedBombLevels = 1;
        int unlockedDiceLevels = 1;
        bool musicEnabled = true;
        bool displayBackground = true;

        /// <summary>
        /// A public parameterless constructor is what XmlSerializer needs to rebuild an instance;
        /// all fields keep their defaults.
        /// </summary>
        public Setting() {
            
        }

        /// <summary>
        /// Sets only the main unlocked count; the line, bomb and dice counts stay at 1.
        /// </summary>
        public Setting(int unlocked) {
            this.unlockedLevels = unlocked;
        }

        public int NoOfUnlockedLevels
        {
            get { return this.unlockedLevels; }
            set { this.unlockedLevels = value; }
        }
        public int NoOfUnlockedBombLevels
        {
            get { return this.unlockedBombLevels; }
            set { this.unlockedBombLevels = value;}
        }
        public int NoOfUnlockedLineLevels
        {
            get { return this.unlockedLineLevels; }
            set { this.unlockedLineLevels = value; }
        }
        public int NoOfUnlockedDiceLevels
        {
            get { return this.unlockedDiceLevels; }
            set { this.unlockedDiceLevels = value; }
        }
        public bool audioEnabled
        {
            get { return this.musicEnabled; }
            set { this.musicEnabled = value; }
        }
        public bool backgroundEnabled
        {
            get { return this.displayBackground; }
            set { this.displayBackground = value; }
        }
    }
}
