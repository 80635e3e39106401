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
	public class ConfigurationMenuItem : MenuItem
	{
		//The items that we can toggle between on this menu item
		private List<object> Items;

		//Our current item selected
		private int CurrentItem;
		//Retrieves the current item selected, which functions as
		//our current configuration setting for whatever we do.
		public object SelectedItem
		{
			get
			{
				return Items[CurrentItem];
			}
		}

		//Start with one item (maybe the only one we'll "configure")
		public ConfigurationMenuItem(string menuText,
			SpriteFont font, object FirstItem)
			:
			base(menuText, DoNothing, font)
		{
			//Bit hacky, but we need it configured after having null because
			//of the base call...
			SelectionDelegate = NextItem;

			// Items always holds at least FirstItem, so CurrentItem stays within 0..Count-1 and
			// SelectedItem never indexes an empty list.
			Items = new List<object>();
			Items.Add(FirstItem);
			CurrentItem = 0;
		}

		//Used to suppress errors on the "base(...)" call
		protected static void DoNothing()
		{
		}

		//Add another item we configure
		public void AddItem(object item)
		{
			Items.Add(item);
		}

		//Go to the next configuration item
		public override void NextItem()
		{
			// Wraps forward, so three items cycle 0, 1, 2, 0. The constructor makes this the
			// selection delegate, so activating the item also advances it and the item counts as
			// Selectable.
			CurrentItem++;
			if (CurrentItem >= Items.Count)
				CurrentItem = 0;
		}
		public override void PreviousItem()
		{
			CurrentItem--;
			// Wraps backward: from index 0 it jumps to the last item.
			if (CurrentItem < 0)
				CurrentItem = Items.Count - 1;
		}

		public override void Draw(SpriteBatch spriteBatch, SpriteFont font, 
			Rectangle destination, Color color)
		{
			Vector2 position = new Vector2(destination.Left, destination.Top);
			spriteBatch.DrawString(font, Text, position, color);

			if (CurrentItem < Items.Count)
			{
				string valueName = Items[CurrentItem].ToString();
				Vector2 valueSize = font.MeasureString(valueName);

				// The label sits at the left edge and the value is right-aligned: Right 400 and a
				// 60-wide value start at x 340.
				position = new Vector2(destination.Right - valueSize.X, destination.Top);
				spriteBatch.DrawString(font, valueName, position, color);
			}
		}
	}
}
