/*
 * Vibration mode with a steady pair of macro and micro levels, starting at 0.5 each, that stick
 * input nudges up or down in steps of a tenth of the input.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using VibroParty.Player;

namespace VibroParty.Vibration
{
    class ConstantVibrationManager : VibrationManager
    {
        public ConstantVibrationManager()
        {
            SetVibration(0.5, 0.5);
        }

        public void SetVibration(double macro, double micro)
        {
            MacroVibration = macro;
            MicroVibration = micro;
            base.SetVibration(macro, micro);
        }

        public override void Update(GameTime gameTime)
        {
            base.Update(gameTime);
        }

        public override void HandleInput(double X, double Y)
        {
            double NewMacro, NewMicro;
            // The compound assignment changes the fields before clamping, but SetVibration then
            // stores the clamped values; e.g. macro 0.95 with X = 1 gives 1.05, which is clamped
            // to 1.
            NewMacro = MacroVibration += X * 0.1;
            NewMicro = MicroVibration += Y * 0.1;
            if (NewMacro > 1) NewMacro = 1;
            if (NewMacro < 0) NewMacro = 0;
            if (NewMicro > 1) NewMicro = 1;
            if (NewMicro < 0) NewMicro = 0;
            SetVibration(NewMacro, NewMicro);
        }

        public override string ToString()
        {
            return "Constant";
        }

        public override void Draw(SpriteBatch spriteBatch, Rectangle destination)
        {
            base.Draw(spriteBatch, destination);
            string Controlling = "Move the left stick to increase or decrease vibration.";
            Vector2 ControllingSize = VibroPlayer.ControllingFont.MeasureString(Controlling);
            // Draws the 300 by 233 controller picture centered horizontally, 40 pixels below the
            // top, with the caption centered along the bottom edge.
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
