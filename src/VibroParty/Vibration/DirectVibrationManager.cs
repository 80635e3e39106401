/*
 * Manager that maps stick position straight to motor strength: each axis is magnified, clamped to
 * the range -1 to 1 and made positive, then stored and pushed to every target. It also draws a
 * controller picture and a one-line instruction under the base header.
 */
using System;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using VibroParty.Player;

namespace VibroParty
{
    public class DirectVibrationManager : VibrationManager
    {
        public static Texture2D ControllerTexture; //an image to draw

        /// <summary>
        /// A public wrapper around the base's protected SetVibration.
        /// </summary>
        public void SetVibration(double macro, double micro)
        {
            base.SetVibration(macro, micro);
        }

        public override void HandleInput(double X, double Y)
        {
            // Scaling by 1.3 reaches full strength at about 0.77 deflection: 0.5 becomes 0.65,
            // while -0.9 becomes -1.17, is clamped to -1 and ends as 1.
            X *= 1.3;
            Y *= 1.3;
            if (X > 1) X = 1;
            if (Y > 1) Y = 1;
            if (X < -1) X = -1;
            if (Y < -1) Y = -1;
            // X drives the macro level and Y the micro level, and direction is ignored, so left
            // and right give the same strength.
            SetVibration(Math.Abs(X), Math.Abs(Y));
        }

        public override String ToString()
        {
            return "Direct Control";
        }

        public override void Draw(SpriteBatch spriteBatch, Rectangle destination)
        {
            base.Draw(spriteBatch, destination);

            String text = "Move the left stick to control vibration speed.";
            Vector2 size = VibroPlayer.ControllingFont.MeasureString(text);

            spriteBatch.Draw(ControllerTexture, new Rectangle(
                destination.Center.X - 150,
                destination.Top + 40,
                300,
                233), Color.White);

            spriteBatch.DrawString(VibroPlayer.ControllingFont, text, new Vector2(
                destination.Center.X - size.X / 2,
                destination.Bottom - size.Y), Color.White);
        }
    }
}
