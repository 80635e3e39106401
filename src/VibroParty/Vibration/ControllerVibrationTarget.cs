/*
 * Vibration target that pushes its stored macro and micro levels to one gamepad's left and right
 * motors on each Update, then clears its changed flag.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace VibroParty
{
    class ControllerVibrationTarget : VibrationTarget
    {
        public PlayerIndex Player;

        public ControllerVibrationTarget(PlayerIndex player) : base()
        {
            this.Player = player;
        }

        public override void Update(GameTime gameTime)
        {
            GamePad.SetVibration(this.Player,
                (float)MacroVibration,
                (float)MicroVibration);
            base.Update(gameTime);
        }
    }
}
