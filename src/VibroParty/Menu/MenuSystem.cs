using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace VibroParty.Menu
{
	/// <summary>
	/// A simple system for letting the player select a menu item.  Each
	/// control has its own MenuSystem.
	/// </summary>
	class MenuSystem
	{
		//Our list of menu items to draw
		protected List<MenuItem> Items;
		//The font to draw with
		protected SpriteFont Font;
		//Our position on the screen
		public Rectangle Position;
		//The input manager we use to control our selection
		public InputManager Input;
		//What to do if we're aborted with the Back key
		protected MenuAborted AbortMethod;

		//The active item we have, it's highlighted
		public int ActiveItem;

		/// <summary>
		/// Start a new menu with no configuration or assigned targeting
		///	areas.  Position will need to be set later to show its
		///	location onscreen properly
		/// </summary>
		public MenuSystem(InputManager inputManager, SpriteFont font,
			Rectangle position, MenuAborted abortMethod)
		{
			Items = new List<MenuItem>();
			Font = font;
			Position = position;
			ActiveItem = 0;
			Input = inputManager;
			AbortMethod = abortMethod;
		}

		//Called by a system that wants to draw this menu
		public void Draw(SpriteBatch spriteBatch)
		{
			// This skips forward past unavailable items. If none from ActiveItem to the end are
			// available, it wraps to 0 and stops there, even if item 0 is unavailable.
			if (Items.Count > 0)
			{
				while (!Items[ActiveItem].Available)
				{
					ActiveItem++;
					if (ActiveItem == Items.Count)
					{
						ActiveItem = 0;
						break;
					}
				}
			}
			// Items start 10 pixels below the top of Position.
			int top = Position.Top + 10;

			//Draw as if we were only highlighting the active item, which
			//makes it simpler if our menu is configurable - our configuration
			//settings have separate position rectangles but we can still highlight
			//them as if they were the current item
			for (int i = 0; i < Items.Count; i++)
			{
				Color color = Color.Gray;
				//Unselectable items are dark
				if (!Items[i].Available && Items[i].Selectable)
					color = new Color(70, 70, 70);
				//The active item is lighter
				else if (i == ActiveItem)
					color = Color.White;

				// Each row is the item's height plus one pixel. For example, heights 20 and 30 put
				// rows at Top+10 and Top+31.
				Items[i].Draw(spriteBatch, Font, 
					new Rectangle(Position.X, top, Position.Width, (int)Items[i].Size.Y + 1),
					color);

				top += (int)Items[i].Size.Y + 1;
			}
		}

		public virtual void Draw(GraphicsDevice graphicsDevice)
		{
			if (Items.Count > 0)
			{
				// This is the same skip as in Draw(SpriteBatch), applied before the batch is
				// created.
				while (!Items[ActiveItem].Available)
				{
					ActiveItem++;
					if (ActiveItem == Items.Count)
					{
						ActiveItem = 0;
						break;
					}
				}
			}

			SpriteBatch sb = new SpriteBatch(graphicsDevice);
			sb.Begin();
			Draw(sb);
			sb.End();
			sb.Dispose();
		}

		//Called to abort current menu operation
		protected virtual void CloseMenu()
		{
			AbortMethod();
		}

		//Called when any player presses a key.  Move our selection up, down,
		//or activate the current menu item as necessary.
		public void Update(GameTime gameTime)
		{
			// Back or B closes the menu and ignores all other input from this frame.
			if (Input.Back_Pressed || Input.B_Pressed)
			{
				CloseMenu();
				return;
			}

			if (Input.DownRequested)
			{
				// Moves down to the next available item, wrapping past the end. The loop ends back
				// at the original item if no other item is available.
				int origActive = ActiveItem;
				ActiveItem++;
				while (origActive != ActiveItem)
				{
					if(ActiveItem >= Items.Count)
					{
						ActiveItem = 0;
					}
					else if(Items[ActiveItem].Available)
						break;
					else
						ActiveItem++;
				}

			}
			else if (Input.UpRequested)
			{
				int origActive = ActiveItem;
				// Mirrors the move down: -1 wraps to the last item.
				ActiveItem--;
				while (origActive != ActiveItem)
				{
					if (ActiveItem < 0)
					{
						ActiveItem = Items.Count - 1;
					}
					else if (Items[ActiveItem].Available)
						break;
					else
						ActiveItem--;
				}
			}
			// Left and right change the active item's own option, and they act on the item
			// selected after this frame's move.
			if (Input.RightRequested)
			{
				Items[ActiveItem].NextItem();
			}
			else if (Input.LeftRequested)
			{
				Items[ActiveItem].PreviousItem();
			}
			// A is read after movement, so a Down and an A in the same frame activate the newly
			// selected item.
			if (Input.A_Pressed)
			{
				Items[ActiveItem].Activate();
			}
		}

		//Add a new MenuItem to our list, and calculate its size
		public void AddItem(String text, MenuItemSelected selectionDelegate)
		{
			AddItem(text, selectionDelegate, true);
		}
		public void AddItem(String text,
			MenuItemSelected selectionDelegate, bool active)
		{
			MenuItem m = new MenuItem(text, selectionDelegate, Font);
			m.Available = active;
			// Items added with active false are skipped by both Draw and navigation.
			Items.Add(m);
		}
		public void AddItem(MenuItem item)
		{
			Items.Add(item);
		}
	}
}
