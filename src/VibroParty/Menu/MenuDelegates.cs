using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace VibroParty.Menu
{
    // The MenuAborted and MenuItemSelected delegates are used to handle user
    // input while in a menu.
    public delegate void MenuAborted();
    /// <summary>
    /// Items added with a null MenuItemSelected, such as placeholders, carry no action.
    /// </summary>
    public delegate void MenuItemSelected();
}
