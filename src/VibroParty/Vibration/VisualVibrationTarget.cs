/*
 * Target that shows its last received levels as two horizontal bars, red for macro at the top and
 * green for micro at the bottom. Each bar is a dark full-width track with a bright fill whose
 * width is proportional to the level, and each has a text label.
 */
using System;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using VibroParty.Player;

namespace VibroParty
{
    public class VisualVibrationTarget : VibrationTarget
    {
        public static Texture2D Texture;

        public void Draw(SpriteBatch spriteBatch, Rectangle position)
        {
            Color macroColor = Color.Red;
            Color microColor = Color.Green;
            microColor.G = 200;
            // Each bar takes 45 percent of the height, leaving a gap between them; a height of 150
            // gives 67-pixel bars.
            Double halfHeight = position.Height * 0.45;

            Rectangle macroBar = new Rectangle(position.Left, position.Top, position.Width, (int)halfHeight);
            Rectangle microBar = new Rectangle(position.Left, (int)(position.Bottom - halfHeight), position.Width, (int)halfHeight);

            spriteBatch.Draw(Texture, macroBar, Color.DarkRed);
            spriteBatch.Draw(Texture, microBar, Color.DarkGreen);

            // The fill width is the level times the track width, so 0.5 on a 300-pixel track fills
            // 150 pixels.
            macroBar.Width = (int)(MacroVibration * position.Width);
            microBar.Width = (int)(MicroVibration * position.Width);

            spriteBatch.Draw(Texture, macroBar, macroColor);
            spriteBatch.Draw(Texture, microBar, microColor);

            // Labels start 20 pixels in and 15 pixels above each bar's centre.
            spriteBatch.DrawString(VibroPlayer.ControllingFont,
                "Strong/slow motor",
                new Vector2(macroBar.Left + 20, macroBar.Center.Y - 15),
                Color.White);

            spriteBatch.DrawString(VibroPlayer.ControllingFont,
                "Weak/fast motor",
                new Vector2(microBar.Left + 20, microBar.Center.Y - 15),
                Color.White);
        }
    }
}
