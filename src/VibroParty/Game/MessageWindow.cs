/*
 * Draws a translucent box over a rectangle, with a one-line message centred in it and, when a menu
 * is attached, that menu drawn inside the box and updated each frame. The constructor gives the
 * menu the window's InputManager, so the menu reads the same player's buttons as the window.
 */
using System;
using Microsoft.Xna.Framework;
using VibroParty.Player;
using Microsoft.Xna.Framework.Graphics;
using VibroParty.Menu;

namespace VibroParty
{
    class MessageWindow
    {
        public Rectangle Position;

        private String Message;
        private Vector2 MessageSize; //the measured string of the message

        private InputManager Input;

        public MenuSystem Menu;

        public MessageWindow(Rectangle position, String message, InputManager input, MenuSystem menu)
        {
            Position = position;
            Message = message;
            Input = input;
            Menu = menu;
            if (Menu != null) Menu.Input = Input;
        }

        public void Draw(SpriteBatch spriteBatch)
        {
            Color bkgdColor = Color.Black;
            // Alpha 220 of 255 leaves the cell behind slightly visible through the black box.
            bkgdColor.A = 220;

            //draw background color over whole box
            spriteBatch.Draw(VibroPlayer.PixelTexture, Position, bkgdColor);

            //if the message isn't measured, measure it
            if (MessageSize.X == 0) MessageSize = VibroPlayer.NameFont.MeasureString(Message);

            // The message and the menu are treated as one block for vertical centring: with text
            // 30 high and a menu 100 high the block is 140, so the text starts 70 above the box
            // centre.
            Single height = MessageSize.Y + 10;
            if (Menu != null) height += Menu.Position.Height;
            
            spriteBatch.DrawString(VibroPlayer.NameFont, Message, new Vector2(
                Position.Center.X - MessageSize.X / 2,
                Position.Center.Y - height / 2), Color.White);

            if (Menu != null) Menu.Draw(spriteBatch);
        }

        public void Update(GameTime gameTime)
        {
            if (Menu != null) Menu.Update(gameTime);
        }
    }

}
