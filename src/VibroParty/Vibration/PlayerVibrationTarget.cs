/*
 * Empty class with only a parameterless constructor.
 */
using Microsoft.Xna.Framework.Net;

namespace VibroParty.Vibration
{
    class PlayerVibrationTarget
    {
        public PlayerVibrationTarget() {
        }
    }
}
