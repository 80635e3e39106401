#region Using Statements
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Net;
using VibroParty.Menu;
#endregion

namespace VibroParty.Player
{
	/// <summary>
	/// A split-screen player driven by one pad. It can take control of another local player's
	/// vibration target.
	/// </summary>
	class LocalVibroPlayer : VibroPlayer
	{
		/// <summary>
		/// If a LocalVibroPlayer is created without a specified player, any new
		/// controllers that attempt to connect will use them.  Once all LocalVibroPlayers
		/// are claimed, new controllers can't play!  To join, the new controller holder
		/// must quit and return to the menu.
		/// </summary>
		static LocalVibroPlayer[] Players;

		//The actual PlayerIndex of this object.  Only
		//set if the LocalVibroPlayer is created with a player.
		//If not, it's assigned when a controller attempts
		//to use it.
		private PlayerIndex _Player;
		/// <summary>
		/// The actual PlayerIndex of this object.  Only
		/// set if the LocalVibroPlayer is created with a player.
		/// If not, it's assigned when a controller attempts
		/// to use it.
		/// </summary>
		public PlayerIndex Player
		{
			get
			{
				return _Player;
			}
			protected set
			{
				_Player = value;
			}
		}
		/// <summary>
		/// True if a controller has claimed this player object yet.
		/// </summary>
		public bool PlayerSet;

		/// <summary>
		/// The vibration target this object controls
		/// </summary>
		LocalVibroPlayer Target;
		/// <summary>
		/// The player object controling this one.
		/// </summary>
		LocalVibroPlayer Controller;
		/// <summary>
		/// True if this object is controlled by its Controller
		/// </summary>
		bool HasControl;

		Game1 Game;

		/// <summary>
		/// Menu called up when a player hits start
		/// </summary>
		MenuSystem StartMenu;
		/// <summary>
		/// Menu called up when a player chooses to leave
		/// </summary>
		MenuSystem ConfirmLeave;
		/// <summary>
		/// The currently active menu, or null if none are active
		/// </summary>
		MessageWindow CurrentMenu;
		/// <summary>
		/// This player's targeting area
		/// </summary>
		Rectangle Position;
		/// <summary>
		/// Vibration target for this player's controller
		/// </summary>
		ControllerVibrationTarget ControllerVibe;

		/// <summary>
		/// Creates an unclaimed player object, which can be set
		/// by a controller using SetPlayer()
		/// </summary>
		public LocalVibroPlayer(Game1 game)
		{
			// Until SetPlayer runs, Input, the menus and ControllerVibe stay null, and Draw shows
			// only the connect prompt.
			Game = game;
			PlayerSet = false;
		}

		/// <summary>
		/// Creates a player, linking it to a controller
		/// </summary>
		/// <param name="player">Controller that will drive this player</param>
		public LocalVibroPlayer(PlayerIndex player, Game1 game)
		{
			Game = game;
			SetPlayer(player);
		}

		public override void Draw(SpriteBatch spriteBatch, Rectangle destination, GameSession session)
		{
			if (PlayerSet)
			{
				base.Draw(spriteBatch, destination, session);
				// Position is recorded only when the player is drawn. A menu opened before the
				// first draw gets an empty rectangle.
				Position = destination;
				if (CurrentMenu != null)
				{
					CurrentMenu.Position = destination;
					CurrentMenu.Draw(spriteBatch);
				}
			}
			else
			{
				// The prompt is centred: with centre (320,240) and text 200×20, it is drawn at
				// (220,230).
				Vector2 messageSize = ControllingFont.MeasureString("Connect another controller.");
				spriteBatch.DrawString(ControllingFont, "Connect another controller.",
					new Vector2(destination.Center.X - messageSize.X / 2, destination.Center.Y - messageSize.Y / 2),
					Color.White);
			}
		}

		/// <summary>
		/// Called by a controller to take control of this player.  Might just
		/// be us when a controller is first attached.
		/// </summary>
		/// <param name="player"></param>
		public void SetPlayer(PlayerIndex player)
		{
			PlayerSet = true;
			//First time set us up as a target
			if (Players == null)
			{
				// Shared by every instance and session, with one slot for each of PlayerIndex One
				// to Four. Entries are never cleared here, so a later claim with the same index
				// replaces one.
				Players = new LocalVibroPlayer[4];
			}

			Players[(int)player] = this;

			Player = player;
			// A new claim starts by targeting itself, with no controller and no control.
			Target = this;
			Controller = null;
			HasControl = false;

			Input = new InputManager(player);

			// The controller target is created only once. A later claim just repoints it, so
			// managers never receive the same targets twice.
			if (ControllerVibe == null)
			{
				ControllerVibe = new ControllerVibrationTarget(player);
				foreach (VibrationManager manager in VibrationManagers)
				{
					manager.AddTarget(ControllerVibe);
					manager.AddTarget(VisualTarget);
				}
			}
			else ControllerVibe.Player = player;



			// For example, "Controller One".
			GamerTag = "Controller " + player;

			// The menus are rebuilt on each claim so they read the new InputManager.
			StartMenu = new MenuSystem(Input, NameFont, new Rectangle(),
				new MenuAborted(CloseStartMenu));
			StartMenu.AddItem("Close Menu", CloseStartMenu);
			StartMenu.AddItem("Leave Session", LeaveGameConfirm);

			ConfirmLeave = new MenuSystem(Input, NameFont, new Rectangle(),
				new MenuAborted(ShowStartMenu));
			ConfirmLeave.AddItem
			(
				"Quit session and return\nto main menu?",
				null
			);
			ConfirmLeave.AddItem("Yes", LeaveGame);
			ConfirmLeave.AddItem("No", ShowStartMenu);
		}

		/// <summary>
		/// Takes control of another player's vibration target
		/// </summary>
		public void SetControl(LocalVibroPlayer player)
		{
			// Unlike ToggleControl, this does not call the target's RequestControl, so the
			// target's Controller stays unchanged.
			Target = player;
			HasControl = true;
		}

		public override void Update(GameTime gameTime)
		{
			//In case our controller disconnected
			if (Input.Disconnected)
			{
				// A disconnect unclaims the player, and Draw then shows the connect prompt. The
				// player's slot in Players stays filled.
				PlayerSet = false;
			}
			if (!PlayerSet)
				return;

			//Process what needs to be done
			base.Update(gameTime);

			//If the start menu is up, only let it see
			//input updates for now
			if (CurrentMenu == null)
			{
				// Target may be this player itself, so the stick always drives some manager when
				// control is held.
				if (HasControl)
				{
					Vector2 leftStick = Input.LeftStickVector;
					Target.VibrationManagers[Target.CurrentVibrationManager].HandleInput(leftStick.X, leftStick.Y);
				}

				if (Input.A_Pressed && HasControl)
					Target.NextType();
				if (Input.Start_Pressed)
				{
					ShowStartMenu();
				}
			}
			else
			{
				// While a menu is open, only the menu sees input.
				CurrentMenu.Update(gameTime);
			}
		}

		protected void ToggleControl()
		{
			if (HasControl)
			{
				HasControl = false;
				Target.ReleaseControl(this);
			}
			else
			{
				// Control is granted only if the target had no controller.
				HasControl = Target.RequestControl(this);
			}
		}

		/// <summary>
		/// Called by a gamer who has control, to release control.
		/// </summary>
		public void ReleaseControl(LocalVibroPlayer controller)
		{
			// Only the current controller can release control. Calls from anyone else are ignored.
			if (controller == Controller)
			{
				Controller = null;
			}
		}

		/// <summary>
		/// Called by a gamer to request control of this player.
		/// </summary>
		public bool RequestControl(LocalVibroPlayer controller)
		{
			if (Controller == null)
			{
				Controller = controller;
				return true;
			}
			else
				return false;
		}

		/// <summary>
		/// Switches to the "next" vibration type
		/// </summary>
		public void NextType()
		{
			CurrentVibrationManager++;
			// Wraps around: with 3 managers, index 2 goes to 0.
			if (CurrentVibrationManager == VibrationManagers.Count)
				CurrentVibrationManager = 0;
			VibeText = VibrationManagers[CurrentVibrationManager].ToString();
		}

		/// <summary>
		/// Switches to the player index above
		/// </summary>
		public void NextTarget()
		{
			// If Target is not in Players, index reaches 4 and wraps to slot 0.
			int index = 0;
			for (; index < 4; index++)
			{
				if (Target == Players[index])
					break;
			}
			index++;
			if (index > 3)
				index = 0;
			Target = Players[index];
		}

		/// <summary>
		/// Switches to the player index below
		/// </summary>
		public void PreviousTarget()
		{
			// If Target is not in Players, index goes from 4 to 3, so slot 3 is chosen.
			int index = 0;
			for (; index < 4; index++)
			{
				if (Target == Players[index])
					break;
			}
			index--;
			if (index < 0)
				index = 3;
			Target = Players[index];
		}

		public void ShowStartMenu()
		{
			StartMenu.Position = Position;
			// A non-null CurrentMenu sends all input to the menu in Update.
			CurrentMenu = new MessageWindow(Position, "", Input, StartMenu);
		}

		public void CloseStartMenu()
		{
			CurrentMenu = null;
		}

		public void LeaveGame()
		{
			Game.ReturnToMainMenu();
		}

		public void LeaveGameConfirm()
		{
			ConfirmLeave.Position = Position;
			CurrentMenu = new MessageWindow(Position, "", Input, ConfirmLeave);
		}


	}
}
