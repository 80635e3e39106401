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
            Single center = position.Center.X;
            Color color1 = Color.Red;
            Color color2 = Color.Green;
            color2.G = 200;
            Double halfHeight = position.Height * 0.45;

            Rectangle rectangle1 = new Rectangle(position.Left, position.Top, position.Width, (int)halfHeight);
            Rectangle rectangle2 = new Rectangle(position.Left, (int)(position.Bottom - halfHeight), position.Width, (int)halfHeight);

            spriteBatch.Draw(Texture, rectangle1, Color.DarkRed);
            spriteBatch.Draw(Texture, rectangle2, Color.DarkGreen);

            rectangle1.Width = (int)(MacroVibration * position.Width);
            rectangle2.Width = (int)(MicroVibration * position.Width);

            spriteBatch.Draw(Texture, rectangle1, color1);
            spriteBatch.Draw(Texture, rectangle2, color2);

            spriteBatch.DrawString(VibroPlayer.ControllingFont,
                "Strong/slow motor",
                new Vector2(rectangle1.Left + 20, rectangle1.Center.Y - 15),
                Color.White);

            spriteBatch.DrawString(VibroPlayer.ControllingFont,
                "Weak/fast motor",
                new Vector2(rectangle2.Left + 20, rectangle2.Center.Y - 15),
                Color.White);
        }
    }
}
