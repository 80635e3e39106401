using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Content;
using VibroParty.Vibration;

namespace VibroParty.Player
{
    /// <summary>
    /// Represents a player in the Vibro Party session
    /// </summary>
    public abstract class VibroPlayer
    {
        /// <summary>
        /// A texture with a single color that can be used to draw fullscreen or part of screen flood-fills
        /// </summary>
        static public Texture2D PixelTexture;

        /// <summary>
        /// The base font to draw names in
        /// </summary>
        static public SpriteFont NameFont;

        /// <summary>
        /// The smaller font to display controlling instructions in
        /// </summary>
        static public SpriteFont ControllingFont;

        /// <summary>
        /// Padding around sections
        /// </summary>
        static public int Padding = 10;
        
        /// <summary>
        /// An input manager to be implanted by subclasses.  Handles inputs for this player
        /// and stores them after Update() until the next call.
        /// </summary>
        protected InputManager Input;

        /// <summary>
        /// A list of vibration managers that the player may use to shake themselves up
        /// </summary>
        protected List<VibrationManager> VibrationManagers;
        /// <summary>
        /// Index into VibrationManagers. It is sent to peers as the vibration type, so every
        /// machine must build the list in the same order.
        /// </summary>
        protected int CurrentVibrationManager;

        /// <summary>
        /// A VibrationTarget that visually represents vibration levels for the player
        /// </summary>
        public VisualVibrationTarget VisualTarget;

        /// <summary>
        /// This player's profile image
        /// </summary>
        protected Texture2D GamerPic;

        /// <summary>
        /// This player's gamertag
        /// </summary>
        protected String GamerTag;

        protected GamerProfile Profile;

        private Gamer _Gamer;
        /// <summary>
        /// value must not be null. Tags the gamer with this player and starts the profile fetch,
        /// and GetProfileDone fills in GamerPic later.
        /// </summary>
        public virtual Gamer Gamer { get { return _Gamer; } set { value.Tag = this; _Gamer = value; GamerTag = Gamer.Gamertag; value.BeginGetProfile(GetProfileDone, 0); } }

        protected String VibeText;

        /// <summary>
        /// Sets up a new player object with no gamer initialized.  Will not work properly if Gamer is set, input manager
        /// is not properly implemented by subclasses, or GamerTag is null, whoops
        /// </summary>
        public VibroPlayer()
        {
            CurrentVibrationManager = 0;

            VibrationManagers = new List<VibrationManager>();
            // The order fixes the network index: 0 Direct, 1 Constant, 2 Pulsating.
            VibrationManagers.Add(new DirectVibrationManager());
            VibrationManagers.Add(new ConstantVibrationManager());
            VibrationManagers.Add(new PulsatingVibrationManager());

            VisualTarget = new VisualVibrationTarget();

            GamerTag = "";

            // Computed once here and not refreshed when the current manager changes.
            VibeText = VibrationManagers[CurrentVibrationManager].ToString();
        }

        /// <summary>
        /// Simply updates input manager and vibration manager
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void Update(GameTime gameTime)
        {
            if (Input != null) Input.Update(gameTime);
            if (VibrationManagers[CurrentVibrationManager] != null) VibrationManagers[CurrentVibrationManager].Update(gameTime);
        }

        /// <summary>
        /// Gets a color to draw the gamer picture with, based on their talking status (in fact is the only
        /// way to determine talking status.
        /// </summary>
        /// <returns></returns>
        protected Color GetGamerPicColor()
        {
            Color color = GamerPic != null ? Color.White : Color.Gray;
            if (Gamer is NetworkGamer)
            {
                // Only network gamers are dimmed: alpha 255 while talking and 128 otherwise. Other
                // gamers keep full alpha.
                color.A = (byte)(((NetworkGamer)Gamer).IsTalking ? 255 : 128);
            }
            return color;
        }

        /// <summary>
        /// Draws this players sprite, name, and vibration information
        /// </summary>
        /// <param name="spriteBatch"></param>
        /// <param name="destination"></param>
        public virtual void Draw(SpriteBatch spriteBatch, Rectangle destination, GameSession session)
        {
            Vector2 size = NameFont.MeasureString(GamerTag);
            
            // With Padding 10, the name sits at top+10, the bars run from top+80 to top+230 and
            // the manager panel from top+240 to top+540.
            VisualTarget.Draw(spriteBatch, new Rectangle(destination.Left + Padding, destination.Top + Padding + 70, destination.Width - Padding * 2, 150));
            spriteBatch.DrawString(NameFont, GamerTag, new Vector2(destination.Center.X - size.X / 2, destination.Top + Padding), Color.White);
            if (VibrationManagers[CurrentVibrationManager] != null)
                VibrationManagers[CurrentVibrationManager].Draw(spriteBatch, new Rectangle(destination.Left + Padding, destination.Top + Padding * 2 + 220, destination.Width - Padding * 2, 300));
        }
        
        /// <summary>
        /// Callback that is used when the profile is retreived - no matter how its done.  Sets the gamer pic
        /// or doesn't
        /// </summary>
        /// <param name="result"></param>
        protected void GetProfileDone(IAsyncResult result)
        {            
            // Runs as the async profile callback. Without the privilege, GamerPic stays null and
            // the picture is drawn gray with PixelTexture. Other exceptions are not caught.
            try
            {
                Profile = Gamer.EndGetProfile(result);
                GamerPic = Profile.GamerPicture;
            }
            catch (GamerPrivilegeException)
            { 
                //do nothin, gamerPic is null so change gamerPic color
            }
        }
    }
}
