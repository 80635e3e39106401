// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (Xbox LIVE sign-in, trial and
// marketplace, game invites, profiles), which MonoGame lacks. Nobody is signed in at start;
// Guide.ShowSignIn signs gamers in at once; the game stays in trial (the marketplace sells
// nothing) unless a test sets Guide.SimulateTrialMode to false.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public class GuideAlreadyVisibleException : Exception
    {
    }

    public class GamerPrivilegeException : Exception
    {
    }

    public class GamerPrivileges
    {
        /// <summary>
        /// Both are fixed at true in this stub, whereas XNA reports what the gamer's account
        /// allows.
        /// </summary>
        public bool AllowOnlineSessions { get { return true; } }
        public bool AllowPurchaseContent { get { return true; } }
    }

    public class GamerProfile
    {
        public Texture2D GamerPicture { get { return null; } }
    }

    public abstract class Gamer
    {
        static List<SignedInGamer> signedIn = new List<SignedInGamer>();

        public static ReadOnlyCollection<SignedInGamer> SignedInGamers
        {
            get { lock (signedIn) return new List<SignedInGamer>(signedIn).AsReadOnly(); }
        }

        public string Gamertag { get; protected set; }
        public object Tag;

        public IAsyncResult BeginGetProfile(AsyncCallback callback, object state)
        {
            return Async.Begin(() => new GamerProfile(), callback, state);
        }

        public GamerProfile EndGetProfile(IAsyncResult result)
        {
            return Async.End<GamerProfile>(result);
        }

        internal static SignedInGamer SignIn(PlayerIndex player)
        {
            lock (signedIn)
            {
                foreach (SignedInGamer gamer in signedIn)
                    if (gamer.PlayerIndex == player) return null;
                SignedInGamer added = new SignedInGamer(player);
                signedIn.Add(added);
                return added;
            }
        }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut; //nobody signs out here

        public PlayerIndex PlayerIndex { get; private set; }
        public GamerPrivileges Privileges { get; private set; }

        internal SignedInGamer(PlayerIndex player)
        {
            PlayerIndex = player;
            Gamertag = "Player " + player;
            Privileges = new GamerPrivileges();
        }

        internal static void RaiseSignedIn(SignedInGamer gamer)
        {
            if (SignedIn != null) SignedIn(null, new SignedInEventArgs(gamer));
        }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; private set; }
    }

    public static class Guide
    {
        public static bool SimulateTrialMode = true;

        public static bool IsTrialMode { get { return SimulateTrialMode; } }

        /// <summary>
        /// Signs in up to paneCount gamers at the first PlayerIndex values not yet signed in.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (PlayerIndex player = PlayerIndex.One; player <= PlayerIndex.Four && paneCount > 0; player++)
            {
                SignedInGamer gamer = Gamer.SignIn(player);
                if (gamer == null) continue;
                paneCount--;
                SignedInGamer.RaiseSignedIn(gamer);
            }
        }

        /// <summary>
        /// The marketplace sells nothing here: the game stays in trial.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        /// <summary>
        /// Unlike XNA, no guide screen opens and the recipients are ignored; the invite goes
        /// straight to NetworkSession.Invite.
        /// </summary>
        public static void ShowGameInvite(PlayerIndex player, IEnumerable<Gamer> recipients)
        {
            NetworkSession.Invite(player);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            // No selector is shown, unlike XNA, which lets the player pick a device; a new device
            // comes back without asking.
            return Async.Begin(() => new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return Async.End<StorageDevice>(result);
        }
    }
}
