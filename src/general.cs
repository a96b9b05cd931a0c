using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework;

namespace LinkPop
{
    public static class general
    {
        /// <summary>
        /// Null until a storage device is assigned; check it before any storage access.
        /// </summary>
        public static StorageDevice generalDevice = null;
        public static PlayerIndex controllerInUse = PlayerIndex.One; // can only load one controller settings file, so just load the one being used if there's multiple controllers.
        //--- PlayerSelect packets
        public static PlayerIndex player1 = PlayerIndex.One;
        /// <summary>
        /// Both players default to controller One, so player2 equals player1 until one is
        /// reassigned.
        /// </summary>
        public static PlayerIndex player2 = PlayerIndex.One;
        public static int unlockedLevels = -1; //endless levels, {currently} 
        public static int unlockedBombLevels = -1;
        public static int unlockedLineLevels = -1;
        public static int unlockedNumberLevels = -1;
        public static Boolean audioEnabled = true;
        public static Boolean displayBackground = true;
    }
}
