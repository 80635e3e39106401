using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace VibroParty
{
    /// <summary>
    /// A VibrationManager handles actually commanding a VibrationTarget to vibrate.
    /// </summary>
    public abstract class VibrationManager
    {
        public static SpriteFont HeaderFont;

        /// <summary>
        /// The last levels that were set. The network player broadcasts these every frame.
        /// </summary>
        public double MacroVibration;
        public double MicroVibration;

        protected List<VibrationTarget> Targets;

        public VibrationManager()
        {
            Targets = new List<VibrationTarget>();
        }

        /// <summary>
        /// Adds a target to the list of targets for this manager to update
        /// </summary>
        /// <param name="target"></param>
        public void AddTarget(VibrationTarget target)
        {
            // Duplicates are allowed, and a duplicated target is updated twice per frame.
            Targets.Add(target);
        }

        /// <summary>
        /// Removes the target at index i.  Safe to call with index out of bounds - returns null.
        /// Returns the removed target on success.
        /// </summary>
        /// <param name="i"></param>
        /// <returns></returns>
        public VibrationTarget RemoveTarget(int i)
        {
            // Only indices at or past Count return null. A negative index throws.
            if(Targets.Count <= i)
                return null;

            VibrationTarget removed = Targets[i];
            Targets.Remove(removed);
            return removed;
        }
        public void RemoveTarget(VibrationTarget target)
        {
            Targets.Remove(target);
        }
        
        public virtual void Update(GameTime gameTime)
        { 
            // The player calls Update only on its current manager, so a target shared by several
            // managers is updated once per frame.
            for(int i=0; i < Targets.Count; i++)
                Targets[i].Update(gameTime);
        }
        protected void SetVibration(double macro, double micro)
        {
            MacroVibration = macro;
            MicroVibration = micro;
            // Levels reach targets at once, and targets act on them in their own Update.
            for (int i = 0; i < Targets.Count; i++)
                Targets[i].SetVibration(macro, micro);
        }
        public abstract void HandleInput(double X, double Y);

        public virtual void Draw(SpriteBatch spriteBatch, Rectangle destination)
        {
            Vector2 size = HeaderFont.MeasureString(this.ToString());
            spriteBatch.DrawString(HeaderFont, ToString(), new Vector2(destination.Center.X - size.X/2, destination.Top), Color.White);
        }

        /// <summary>
        /// Packets contain a specific signature, followed by the specified manager's name, followed by the data
        /// specific to the manager.
        /// Handles an update packet, which proceeds a PrepareUpdatePacket with the same class more or less,
        /// 
        /// </summary>
        /// <param name="input"></param>
        public virtual void HandleUpdatePacket(PacketReader input) { }
        /// <summary>
        /// Returns true only when it has written a packet to output. The default writes nothing.
        /// </summary>
        public virtual Boolean PrepareUpdatePacket(PacketWriter output) { return false; }
    }
}
