using System;
using System.IO;
using System.Xml.Serialization;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;



namespace LinkPop
{
    /// <summary>
    /// Loads and saves one Setting per profile as XML in the "LinkAttack" storage container,
    /// prompting through the Guide for sign-in and a storage device when needed.
    /// </summary>
    public class SettingManager
    {
        private DateTime lastRequest = DateTime.Now;
        private Setting setting = null;
        public bool doPreLoadFailed = false;
        public bool loaded = false;
        public bool cancelledStorageSelect = false; //DO NOT HOUND OR NAG.
        /// <summary>
        /// Set once the sign-in prompt has been shown, so later retries skip the prompt and fall
        /// through to the storage steps.
        /// </summary>
        public bool mightHaveCancelledDontAskUnlessThisIsFalse = false;

        private Game1.Mode currentMode = Game1.Mode.Arcade;

        public SettingManager(Game game)
        {
            doPreLoad();
        }
        public SettingManager(GraphicsDevice theDevice, ContentManager theLoader)
        {
            doPreLoad();
        }

        /// <summary>
        /// Makes one attempt per call. Update calls this again while doPreLoadFailed is true and
        /// nothing is loaded, so every path that sets it true means "retry next frame".
        /// </summary>
        private void doPreLoad()
        {
            try
            {
                if (!Guide.IsVisible) {
                    // Count is checked first, so the indexer is only reached when someone is
                    // signed in.
                    if ((Gamer.SignedInGamers.Count == 0 || Gamer.SignedInGamers[general.controllerInUse] == null) && mightHaveCancelledDontAskUnlessThisIsFalse == false)
                    {
                        Guide.ShowSignIn(1, false);
                        doPreLoadFailed = true;
                        mightHaveCancelledDontAskUnlessThisIsFalse = true;
                    }
                    else
                    {
                        if (Gamer.SignedInGamers[general.controllerInUse] != null)
                        {
                            if (general.generalDevice == null || general.generalDevice.IsConnected == false)
                            {
                                Guide.BeginShowStorageDeviceSelector(LoadCallBack, null);
                                // Cleared so Update does not reopen the selector while it is up.
                                // LoadCallBack carries on from here.
                                doPreLoadFailed = false;
                            }
                            else
                            {
                                doTheDamnLoadAlready();
                            }
                        }
                    }
                }
                else
                {
                    // The Guide can't be shown over itself, so wait and retry.
                    doPreLoadFailed = true;
                }
            }
            catch
            {
                // Any failure just retries, including the Guide opening between the check and the
                // call.
                doPreLoadFailed = true;
            }
        }

        /// <summary>
        /// A missing file is created with defaults and saved, and an existing one is read. Only
        /// InvalidOperationException is caught here; when it happens, the passed-in value is
        /// returned and a retry is requested.
        /// </summary>
        public Setting preLoad(Setting settingList, string saveLocation)
        {
            bool someExceptionOccured = false;
            try
            {
                string path = null;
                using (StorageContainer container = general.generalDevice.OpenContainer("LinkAttack"))
                {
                    path = Path.Combine(container.Path, saveLocation);
                    if (!File.Exists(path))
                    {
                        settingList = createNewScoreTable(settingList);
                    }
                    else
                    {
                        settingList = loadHighScores(settingList, saveLocation);
                    }
                }
            }
            catch (InvalidOperationException exc)
            {
                string err = exc.Message;
                someExceptionOccured = true;
            }
            // Success stops Update's retries; failure asks for another.
            if (someExceptionOccured == false)
            {
                loaded = true;
                doPreLoadFailed = false;
            }

            else
            {
                loaded = false;
                doPreLoadFailed = true;
            }
            return settingList;
        }

        internal void Update(float elapsed)
        {
            if (doPreLoadFailed == true && loaded == false)
            {
                doPreLoad();
            }
            if (setting != null)
            {
                loaded = true;
            }

        }

        /// <summary>
        /// The file name is per gamertag, or "settingsFor" + "guest" without a signed-in gamer.
        /// finallyDoTheSave builds the same name, and the two must stay in step.
        /// </summary>
        private void doTheDamnLoadAlready()
        {
            string customUserName = "guest";
            if (Gamer.SignedInGamers.Count > 0)
            {
                if (Gamer.SignedInGamers[general.controllerInUse] != null)
                {
                    customUserName = Gamer.SignedInGamers[general.controllerInUse].Gamertag + "";
                }
            }
            setting = preLoad(setting, "settingsFor" + customUserName);
        }

        internal void Draw(SpriteBatch spriteBatch, float elapsed)
        {
        }

        /// <summary>
        /// Returns null when no storage device is chosen. preLoad checks that the file exists
        /// first, since File.Open with FileMode.Open throws otherwise.
        /// </summary>
        public Setting loadHighScores(Setting setting, string fileLocation)
        {
            Setting someSetting = null;
            if (general.generalDevice != null)
            {
                string path = null;
                using (StorageContainer container = general.generalDevice.OpenContainer("LinkAttack"))
                {
                    path = Path.Combine(container.Path, fileLocation);
                }

                using (FileStream myFile = File.Open(path, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(Setting));
                        someSetting = (Setting)serializer.Deserialize(myFile);
                    }
                    finally
                    {
                        myFile.Close();
                    }
                }
            }
            return someSetting;
        }

        /// <summary>
        /// A fresh profile starts with 1 unlocked level and is written at once, so the next load
        /// finds the file.
        /// </summary>
        private Setting createNewScoreTable(Setting scoreList)
        {
            setting = new Setting();
            setting.NoOfUnlockedLevels = 1;
            SerializeScores();
            return setting;
        }
        /// <summary>
        /// Not written until SerializeScores is called.
        /// </summary>
        public void newSettings()
        {
            setting = new Setting();
            setting.NoOfUnlockedLevels = 6;
        }

        /// <summary>
        /// Nothing is saved while the Guide is visible, and a GuideAlreadyVisibleException drops
        /// the save. Neither case retries.
        /// </summary>
        public void SerializeScores()
        {
            bool serialiseLock = false;
            if (!Guide.IsVisible && serialiseLock == false)
            {
                serialiseLock = true;
                try
                {
                    if (general.generalDevice == null || general.generalDevice.IsConnected == false)
                    {
                        // With no usable device, the save continues in SerialiseCallBack once one
                        // is picked.
                        Guide.BeginShowStorageDeviceSelector(SerialiseCallBack, null);
                    }
                    else
                    {
                        finallyDoTheSave();
                    }
                }
                catch (GuideAlreadyVisibleException e) { }
            }
        }

        /// <summary>
        /// A null or disconnected device means the selector was cancelled. doPreLoadFailed stays
        /// false, so Update won't open it again.
        /// </summary>
        public void LoadCallBack(IAsyncResult result)
        {
            if (result.IsCompleted)
            {
                general.generalDevice = Guide.EndShowStorageDeviceSelector(result);
                if (general.generalDevice != null && general.generalDevice.IsConnected)
                {
                    doTheDamnLoadAlready();
                    //Hurray, i know where i'll save this setting!
                }
                else
                {
                    //Keep capturing input until you've got something.
                    cancelledStorageSelect = true;
                }
            }
        }

        /// <summary>
        /// If the Guide is visible when this runs, nothing is saved.
        /// </summary>
        public void SerialiseCallBack(IAsyncResult result)
        {
            if (result.IsCompleted && !Guide.IsVisible)
            {
                general.generalDevice = Guide.EndShowStorageDeviceSelector(result);
                if ((general.generalDevice != null && general.generalDevice.IsConnected))
                {
                    finallyDoTheSave();
                }
            }
            else
            {
                //Keep capturing input until you've got something.
            }
        }

        public Setting getSetting
        {
            get { return setting; }
        }

        /// <summary>
        /// FileMode.Create replaces the whole file. Every exception is swallowed, so a failed save
        /// leaves no trace for the caller.
        /// </summary>
        public void finallyDoTheSave()
        {
            string path = "";
            string dataPath = null;
            try
            {
                using (StorageContainer container = general.generalDevice.OpenContainer("LinkAttack"))
                {
                    dataPath = container.Path;// if this throws an exception, anything further is pointless
                    string customUserName = "guest";
                    //Set up path to save to (don't worry, if nothing other than this is loaded, it'll be default values).
                    if (Gamer.SignedInGamers.Count > 0)
                    {
                        if (Gamer.SignedInGamers[general.controllerInUse] != null)
                        {
                            customUserName = Gamer.SignedInGamers[general.controllerInUse].Gamertag + "";
                        }
                    }

                    path = Path.Combine(dataPath, "settingsFor" + customUserName);

                    using (FileStream myFile = File.Open(path, FileMode.Create))
                    {
                        try
                        {
                            XmlSerializer serializer = new XmlSerializer(typeof(Setting));

                            serializer.Serialize(myFile, setting);
                        }
                        finally
                        {
                            myFile.Close();
                        }
                    }
                }
            }
            catch (Exception e) { }
        }
    }
}
