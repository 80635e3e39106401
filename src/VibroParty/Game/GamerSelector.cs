/*
 * Keeps a network session and a selection index that starts at -1, and subscribes to the session's
 * GamerLeft event with an empty handler.
 */
using System;
using Microsoft.Xna.Framework.Net;

namespace VibroParty
{
    class GamerSelector
    {
        private int selectedGamer = -1;

        private NetworkSession Session;

        public GamerSelector(NetworkSession session)
        {
            Session = session;
            Session.GamerLeft += new EventHandler<GamerLeftEventArgs>(session_GamerLeft);
        }

        protected void session_GamerLeft(object sender, GamerLeftEventArgs e)
        {
        }
    }
}
