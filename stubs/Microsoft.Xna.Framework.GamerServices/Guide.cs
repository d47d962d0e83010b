// Stand-ins for XNA Framework 3.1's Xbox gamer services. The game counts as not purchased
// (IsTrialMode is true) unless a test turns SimulateTrialMode off; the marketplace buys nothing.
// Sign-in signs in one local profile at PlayerIndex.One. The storage selector completes at once.
using System;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        public static bool SimulateTrialMode { get; set; } = true;
        public static bool IsTrialMode { get { return SimulateTrialMode; } }
        public static bool IsVisible { get { return false; } }

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Gamer.SignedInGamers.SignIn(PlayerIndex.One, new SignedInGamer(Environment.UserName));
        }

        /// <summary>Buys nothing; a pad with nobody signed in has no privilege to buy.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            if (Gamer.SignedInGamers[player] == null)
                throw new GamerPrivilegeException();
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return new CompletedResult();
        }

        /// <summary>Gives a device, or none while the storage is unplugged.</summary>
        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return StorageDevice.Unplugged ? null : new StorageDevice();
        }

        private class CompletedResult : IAsyncResult
        {
            public object AsyncState { get { return null; } }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public class GamerPrivilegeException : Exception { }

    public class Gamer
    {
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        internal SignedInGamer(string gamertag) { Gamertag = gamertag; }

        public bool IsGuest { get { return false; } }
    }

    public class SignedInGamerCollection
    {
        private readonly SignedInGamer[] gamers_ = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index] { get { return gamers_[(int)index]; } }

        internal void SignIn(PlayerIndex index, SignedInGamer gamer) { gamers_[(int)index] = gamer; }
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }
}
