// Stand-in for Xbox Live sign-in and the Guide (Microsoft.Xna.Framework.GamerServices), which MonoGame lacks.
// Nobody is signed in at start; ShowSignIn signs one local profile in on PlayerIndex.One at once.
// Message boxes and the storage device selector complete at once. The game is always in trial
// (unpaid): only a test's own call may set SimulateTrialMode to false. The marketplace buys nothing.
using System;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum GamerPresenceMode
    {
        None,
        AtMenu,
        WatchingCredits,
    }

    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert,
    }

    public class GuideAlreadyVisibleException : Exception
    {
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public class GamerPresence
    {
        public GamerPresenceMode PresenceMode { get; set; }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag)
        {
            Gamertag = gamertag;
            Avatar = AvatarDescription.CreateRandom();
        }

        /// <summary>
        /// Always false in this stub, unlike XNA, where it is true for a profile signed in to Xbox
        /// Live.
        /// </summary>
        public bool IsSignedInToLive { get { return false; } }

        public GamerPresence Presence { get; } = new GamerPresence();

        /// <summary>
        /// A random avatar in this stub, unlike XNA, where this is the signed-in profile's own
        /// avatar.
        /// </summary>
        public AvatarDescription Avatar { get; private set; }
    }

    public class SignedInGamerCollection
    {
        readonly SignedInGamer[] gamers = new SignedInGamer[4];

        public int Count
        {
            get { return Array.FindAll(gamers, g => g != null).Length; }
        }

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
        }

        internal void SignIn(PlayerIndex index, string gamertag)
        {
            if (gamers[(int)index] == null)
                gamers[(int)index] = new SignedInGamer(gamertag);
        }
    }

    public static class Guide
    {
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode
        {
            get { return SimulateTrialMode; }
        }

        public static bool IsVisible
        {
            // Fixed to false in this stub, unlike XNA, where it is true while the Guide is on
            // screen.
            get { return false; }
        }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            // Ignores paneCount and onlineOnly, unlike XNA, which uses them to shape the sign-in
            // pane it shows.
            Gamer.SignedInGamers.SignIn(PlayerIndex.One, "Player1");
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("Marketplace: nothing can be bought here.");
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, string[] buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            return Complete(focusButton, callback, state);
        }

        public static int? EndShowMessageBox(IAsyncResult result)
        {
            // Always returns the focus button in this stub, unlike XNA, which returns the button
            // the player chose, or null on cancel.
            return (int?)((CompletedResult)result).Result;
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedResult)result).Result;
        }

        static IAsyncResult Complete(object value, AsyncCallback callback, object state)
        {
            CompletedResult result = new CompletedResult(value, state);
            if (callback != null)
                callback(result);
            return result;
        }

        class CompletedResult : IAsyncResult
        {
            public CompletedResult(object result, object state)
            {
                Result = result;
                AsyncState = state;
            }

            public object Result { get; private set; }
            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }
}
