/*
 * Drives both motors with one level that follows a raised-cosine wave, advanced each frame by the
 * elapsed time. HandleInput's X and Y nudge the speed and strength, which stay within 0..1. Draw
 * adds a controller picture and a help line over the base drawing.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VibroParty.Player;

namespace VibroParty.Vibration
{
    /// <summary>
    /// Vibration that rises and falls with time, instead of holding a level.
    /// </summary>
    class PulsatingVibrationManager : VibrationManager
    {
        public double Speed; //how fast it pulses, 0..1 (1 is four pulses a second)
        public double Strength; //the peak of each pulse, 0..1

        protected double Phase;

        public PulsatingVibrationManager()
        {
            Speed = 0.5;
            Strength = 0.5;
            Phase = 0;
        }

        public override void Update(GameTime gameTime)
        {
            // With Speed 0.5, a 1/60 s frame adds 0.5·4·2π/60 ≈ 0.21 rad, which gives two pulses a
            // second; the modulo keeps Phase within [0, 2π).
            Phase = (Phase + gameTime.ElapsedGameTime.TotalSeconds * Speed * 4 * 2 * Math.PI) % (2 * Math.PI);
            // (1 − cos)/2 is 0 at phase 0 and rises to 1 at π, so the level swings between 0 and
            // Strength.
            double level = Strength * (1 - Math.Cos(Phase)) / 2;
            SetVibration(level, level);
            base.Update(gameTime);
        }

        public override void HandleInput(double X, double Y)
        {
            // Each call moves a value by a tenth of the input, so a full deflection of 1 takes ten
            // calls to go from 0 to 1.
            Speed += X * 0.1;
            Strength += Y * 0.1;
            if (Speed > 1) Speed = 1;
            if (Speed < 0) Speed = 0;
            if (Strength > 1) Strength = 1;
            if (Strength < 0) Strength = 0;
        }

        public override string ToString()
        {
            return "Pulsating";
        }

        public override void Draw(SpriteBatch spriteBatch, Rectangle destination)
        {
            base.Draw(spriteBatch, destination);
            string Controlling = "Move the left stick to change pulse speed and strength.";
            Vector2 ControllingSize = VibroPlayer.ControllingFont.MeasureString(Controlling);
            spriteBatch.Draw(DirectVibrationManager.ControllerTexture,
                    new Rectangle(destination.Center.X - 150, destination.Top + 40,
                        300, 233),
                    Color.White);
            spriteBatch.DrawString(VibroPlayer.ControllingFont, Controlling,
                new Vector2(destination.Center.X - (ControllingSize.X / 2), destination.Bottom - ControllingSize.Y),
                Color.White);
        }
    }
}
