using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace VibroParty
{
    /// <summary>
    /// A VibrationTarget is implemented by classes that respond to vibration commands from the VibroPlayer
    /// abstract class.  A target could vibrate the controller, change an image, print vibration levels on
    /// a screen, or send a network packet.
    /// </summary>
    public abstract class VibrationTarget
    {
        protected double MacroVibration; //variables updated by SetVibration
        protected double MicroVibration;

        /// <summary>
        /// Set by any level change and cleared by the base Update, so overrides must read it before
        /// calling base.Update.
        /// </summary>
        protected Boolean Changed;

        /// <summary>
        /// Changes the two vibration levels.
        /// </summary>
        /// <param name="macro"></param>
        /// <param name="micro"></param>
        public void SetVibration(double macro, double micro)
        {
            // Levels are stored unclamped, so callers must keep them in range.
            SetMacroVibration(macro);
            SetMicroVibration(micro);
        }

        public void SetMacroVibration(double macro)
        {
            MacroVibration = macro;
            Changed = true;
        }

        public void SetMicroVibration(double micro)
        {
            MicroVibration = micro;
            Changed = true;
        }

        /// <summary>
        /// Call Update when you feel like actually executing the vibration command.  More like, update your
        /// visual representation of the vibration, or pass along a vibration packet to the network.
        /// </summary>
        /// <param name="gameTime"></param>
        public virtual void Update(GameTime gameTime)
        {
            Changed = false;
        }
    }
}
