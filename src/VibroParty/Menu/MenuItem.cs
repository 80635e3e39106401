using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace VibroParty.Menu
{
	public class MenuItem
	{
		//The text that'll be drawn onscreen
		public string Text;
		//The delegate that will be called when we're selected by a player.
		//Sometimes we can be selected but not do anything (submenus) - in that
		//case SelectionDelegate == null.
		protected MenuItemSelected SelectionDelegate;

		//A bit of caching
		public Vector2 Size;

		//True if we're selectable.  Some menu items (like configurable items)
		//we want to show on the menu and have it be our selection, while other
		//(like submenus) we need to show but can be ignored if the system chooses
		//directionally.  Also we still need to show them if the system is configured
		//as configurable instead of driven with a menu.  So if SelectionDelegate is
		//null, we can't be selected ourselves.
		public bool Selectable
		{
			get
			{
				return SelectionDelegate != null;
			}
		}

		//Color highlight this menu item - false if it's one of many options but
		//our option is inactive for some reason.
		protected bool _Available;
		public bool Available
		{
			get
			{
				// Setting Available to true cannot make an item without a selection delegate
				// available, because both conditions must hold.
				return _Available && Selectable;
			}
			set
			{
				_Available = value;
			}
		}

		public MenuItem(string menuText,
			MenuItemSelected itemSelection, SpriteFont font)
		{
			SelectionDelegate = itemSelection;
			Text = menuText;
			// Measured once here. Draw centers using this width, so it matches the text given at
			// construction.
			Size = font.MeasureString(menuText);
			this.Available = true;
		}

		//Call the delegate activating this menu item
		public void Activate()
		{
			// Callers should check Selectable first, since a null delegate makes this call throw
			// NullReferenceException.
			SelectionDelegate();
		}

		//Draw ourselves on the screen.  Most items where we're highlighted are
		//drawn white, others Gray; but some menus can't really be said to have
		//a "selected" so all items are drawn white to always look highlighted.
		public virtual void Draw(SpriteBatch spriteBatch, SpriteFont font, 
			Rectangle destination, Color color)
		{
			//Regular item - just a piece of text in the center
			Vector2 position = new Vector2(destination.Center.X - Size.X / 2, destination.Top);
			// Centered horizontally: a center X of 200 and a width of 80 put the text at x 160.
			spriteBatch.DrawString(font, Text, position, color);
		}

		//Allow the selection delegate (not this method) to be smart and decide
		//what to do with directional input
		public virtual void NextItem()
		{
		}
		/// <summary>
		/// Left empty here, so items without their own cycling ignore directional input.
		/// </summary>
		public virtual void PreviousItem()
		{
		}
	}
}
