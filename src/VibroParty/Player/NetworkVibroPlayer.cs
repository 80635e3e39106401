/*
 * Player bound to one network gamer. When that gamer is on this machine, it owns pad input, a
 * gamepad rumble target and a network target, reads every packet addressed to the gamer each
 * frame, and broadcasts its vibration state and manager data. When the gamer is remote, the object
 * only mirrors state that local players' packets write into it. Each packet is a method string
 * followed by typed fields, and every handler reads the fields in the order the sender wrote them.
 * Control of a local player's vibration passes to a remote sender of input, and the start and
 * leave-confirmation menus appear in a MessageWindow.
 */
using System;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using VibroParty.Vibration;
using VibroParty.Menu;
using Microsoft.Xna.Framework;

namespace VibroParty.Player
{
    /// <summary>
    /// A VibroPlayer that is tied to a NetworkGamer with a LocalNetworkGamer recieving data from it.  
    /// </summary>
    class NetworkVibroPlayer : VibroPlayer
    {
        /// <summary>
        /// Used only to return to the main menu when the player leaves.
        /// </summary>
        protected Game1 Game;
        public NetworkVibrationTarget NetworkVibrationTarget;

        protected NetworkGamer NetGamer; //this gamer
        protected PacketReader NetInput; //to read network packets
        protected PacketWriter NetOutput; //to write network packets

        /// <summary>
        /// Null means no remote gamer holds control; it is cleared when that gamer's object is
        /// disposed or a releaseControl packet arrives.
        /// </summary>
        protected NetworkGamer Controller; //the remote machine that has control over this machine
        
        protected String ControlText;

        protected ControllerVibrationTarget ControllerTarget;

        /// <summary>
        /// Non-null while a menu is open; Update then routes input to the window instead of the
        /// stick.
        /// </summary>
        protected MessageWindow ConfirmationWindow;
        protected Rectangle Position;
        protected MenuSystem StartMenu;
        protected MenuSystem ConfirmLeave;

        /// <summary>
        /// Instantiates a player object.  Should be passed either a LocalNetworkGamer, in which case the object
        /// is tied to the local machine and updated with information from it, or a NetworkGamer, in which case the object
        /// is tied to a remote network device and updated through the network.
        /// </summary>
        /// <param name="gamer"></param>
        public NetworkVibroPlayer(NetworkGamer gamer, Game1 game)
        {
            Game = game;
            // Position is refreshed on every Draw, and the menus open over it, so a menu opened
            // before the first Draw gets an empty rectangle.
            Position = new Rectangle();
            NetInput = new PacketReader();
            NetOutput = new PacketWriter();
            Controller = null;
            NetGamer = gamer;
            // Setting Gamer sets the gamer's Tag to this object, which the receive loop in Update
            // relies on to find the player behind each sender.
            Gamer = gamer;
            ControlText = "";

            if(gamer is LocalNetworkGamer)
            { //this player is on the local device
                /*attach an input manager and vibration target tied to that device*/
                PlayerIndex player = ((LocalNetworkGamer)gamer).SignedInGamer.PlayerIndex;
                Input = new InputManager(player);
                NetworkVibrationTarget = new NetworkVibrationTarget((LocalNetworkGamer)gamer);
                ControllerTarget = new ControllerVibrationTarget(player);
                // The rumble target is added to every manager, so whichever manager is current
                // drives the pad's motors.
                foreach (VibrationManager v in VibrationManagers)
                    v.AddTarget(ControllerTarget);

                StartMenu = new MenuSystem(Input, NameFont, new Rectangle(), CloseMessageWindow);
                StartMenu.AddItem("Close Menu", CloseMessageWindow);
                StartMenu.AddItem("Send Invite", SendInvite);
                StartMenu.AddItem("Leave Session", LeaveGameConfirm);

                // The first item has no action, and both "No" and the menu's constructor callback
                // return to the start menu.
                ConfirmLeave = new MenuSystem(Input, NameFont, new Rectangle(), ShowStartMenu);
                ConfirmLeave.AddItem("Quit session?", null);
                ConfirmLeave.AddItem("Yes", LeaveGame);
                ConfirmLeave.AddItem("No", ShowStartMenu);

                // The version string goes to the whole session, and each receiver strips the
                // seven-letter prefix before checking it.
                NetOutput.Write("version" + Game1.Version);
                ((LocalNetworkGamer)gamer).SendData(NetOutput, SendDataOptions.None);
            }
            else 
            { //this player is remote
                /*announce it all to all NetworkVibroPlayers on local devices*/
                foreach (LocalNetworkGamer localGamer in gamer.Session.LocalGamers)
                {
                    // Only local gamers that already have a player attached announce, and their
                    // status and vibration type go only to the new remote gamer.
                    if (localGamer.Tag != null)
                    {
                        ((NetworkVibroPlayer)localGamer.Tag).SendStatus(gamer);
                        ((NetworkVibroPlayer)localGamer.Tag).SendUpdateVibeType(gamer);
                        // This version packet is broadcast to the whole session, not only to the
                        // new gamer.
                        NetOutput.Write("version" + Game1.Version);
                        localGamer.SendData(NetOutput, SendDataOptions.None);
                    }
                }
            }
        }

        public override void Draw(SpriteBatch spriteBatch, Rectangle destination, GameSession session)
        {
            // A gray flat texture stands in while the profile picture is not loaded or could not
            // be read.
            Texture2D image = GamerPic != null ? GamerPic : PixelTexture;
            Position = destination;

            // The base draws the name, bars and manager panel first, so the picture and any open
            // menu are drawn on top.
            base.Draw(spriteBatch, destination, session);

            Color imageColor = GetGamerPicColor();

            //actual gamer pic draw
            int size = 64;
            // The 64-pixel picture sits inside the padding at the cell's top-left, above the bars,
            // which the base starts 70 pixels lower.
            spriteBatch.Draw(image, new Rectangle(destination.Left + Padding, destination.Top + Padding, size, size), imageColor);

            if (ConfirmationWindow != null)
            {
                // The window follows the player's cell, so it moves if the slot's rectangle
                // changes.
                ConfirmationWindow.Position = destination;
                ConfirmationWindow.Draw(spriteBatch);
            }
        }

        public Boolean IsConnected()
        {
            // Turns false once the gamer object has been disposed, which happens when the gamer
            // leaves the session.
            return !this.NetGamer.IsDisposed;
        }

        public override void Update(GameTime gameTime)
        {
            // The base call polls input and updates the current manager before packets are
            // processed.
            base.Update(gameTime);
            if (NetGamer is LocalNetworkGamer)
            {
                LocalNetworkGamer localGamer = (LocalNetworkGamer)NetGamer;

                // A controller that has left the session releases control.
                if (Controller != null && Controller.IsDisposed)
                {
                    Controller = null;
                }

                //handle network messages
                while (localGamer.IsDataAvailable)
                {
                    NetworkGamer sender;

                    //read actual message
                    localGamer.ReceiveData(NetInput, out sender);
                    // The sender's Tag is the player object for that gamer on this machine, so
                    // state packets update the sender's copy, not this player.
                    NetworkVibroPlayer senderPlayer = (NetworkVibroPlayer)sender.Tag;
                    String method = NetInput.ReadString();

                    if (method == "nextVibrationType")
                    { //next vibration type flipflop
                        // A packet from this gamer itself is ignored while a remote gamer holds
                        // control.
                        if (NetGamer.Id == sender.Id && Controller != null) continue;

                        // Any remote sender becomes the controller, even if another remote gamer
                        // held control; the gamer's own packet leaves control empty.
                        Controller = NetGamer.Id != sender.Id ? sender : null;
                        // The index cycles through the managers; with the three added by the base
                        // constructor it goes 0, 1, 2, 0.
                        if (CurrentVibrationManager == VibrationManagers.Count - 1) CurrentVibrationManager = 0;
                        else CurrentVibrationManager++;

                        // The new index is broadcast so every machine shows the same vibration
                        // type.
                        SendUpdateVibeType(null);
                    }
                    else if (method == "inputVector")
                    {
                        if (NetGamer.Id == sender.Id && Controller != null) continue;

                        Controller = NetGamer.Id != sender.Id ? sender : null;
                        
                        // The two doubles are the stick x and y, passed to the current manager;
                        // for example, Direct Control turns them into motor levels.
                        double x = NetInput.ReadDouble();
                        double y = NetInput.ReadDouble();
                        VibrationManagers[CurrentVibrationManager].HandleInput(x, y);
                    }
                    else if (method == "obtainControlRequest")
                    {
                        // The reply is the response method name followed by one bool, which is
                        // true only when no gamer held control and the requester now does.
                        NetOutput.Write("obtainControlRequestResponse");
                        if (Controller == null)
                        {
                            Controller = sender;
                            NetOutput.Write(true);
                        }
                        else
                        {
                            NetOutput.Write(false);
                        }
                        // The reply goes only to the requesting gamer.
                        localGamer.SendData(NetOutput, SendDataOptions.None, sender);
                    }
                    else if (method == "obtainControlRequestResponse")
                    {
                        NetworkVibrationTarget.HandleControlRequestResponse(sender, NetInput.ReadBoolean());
                    }
                    else if (method == "releaseControl")
                    {
                        // Control is cleared whichever gamer sends the packet.
                        Controller = null;
                    }
                    else if (method == "updateVibrationState")
                    {
                        // C# evaluates arguments left to right, so the first double read is macro
                        // and the second micro, matching the order written below.
                        senderPlayer.VisualTarget.SetVibration(
                            NetInput.ReadDouble(),
                            NetInput.ReadDouble());
                    }
                    else if (method == "updateControlStatus")
                    {
                        // The fields are read as a byte id, then requesting, then controlling, in
                        // the same left-to-right order.
                        senderPlayer.UpdateControlStatus(
                            NetInput.ReadByte(),
                            NetInput.ReadBoolean(),
                            NetInput.ReadBoolean());
                        
                    }
                    else if (method == "updateVibeType")
                    {
                        // UpdateVibeType ignores an index outside the sender's manager list.
                        senderPlayer.UpdateVibeType(
                            NetInput.ReadInt16());
                    }
                    else if (method == "updateVibrationManager")
                    {
                        // The name is compared with each manager's ToString, such as "Direct
                        // Control", and the matching manager reads the rest of the packet.
                        String managerName = NetInput.ReadString();
                        foreach (VibrationManager v in senderPlayer.VibrationManagers)
                        {
                            if (v.ToString() == managerName)
                            {
                                v.HandleUpdatePacket(NetInput);
                            }
                        }
                    }
                    else if (method.StartsWith("version", StringComparison.Ordinal))
                    {
                        // Substring(7) drops the "version" prefix and passes the rest to the
                        // version check.
                        Game1.CheckVersion(method.Substring(7));
                    }
                }

                //send vibration state
                NetOutput.Write("updateVibrationState");
                // Macro is written before micro on every frame; receivers show these levels on
                // this player's visual bars.
                NetOutput.Write(VibrationManagers[CurrentVibrationManager].MacroVibration);
                NetOutput.Write(VibrationManagers[CurrentVibrationManager].MicroVibration);
                localGamer.SendData(NetOutput, SendDataOptions.None);

                // A manager writes its packet only when PrepareUpdatePacket returns true; the base
                // returns false, so managers that do not override it send nothing.
                foreach (VibrationManager v in VibrationManagers)
                {
                    if (v.PrepareUpdatePacket(NetOutput))
                        localGamer.SendData(NetOutput, SendDataOptions.None);
                }

                //get input and give control to the next manager
                if (Input != null)
                {
                    // While a menu is open, the stick and buttons go only to the menu, so no new
                    // stick vibration is sent.
                    if (ConfirmationWindow != null)
                    {
                        ConfirmationWindow.Update(gameTime);
                    }
                    else
                    {
                        Vector2 inputVector = Input.LeftStickVector;
                        // The stick vector is passed on every frame, including zero when the stick
                        // is centred.
                        NetworkVibrationTarget.SetVibration(inputVector.X, inputVector.Y);
                        if (Input.A_Pressed)
                            NetworkVibrationTarget.NextType();
                        if (Input.Start_Pressed)
                            ShowStartMenu();
                    }
                }
                // The network target is updated on every frame for a local player, whether or not
                // a menu is open.
                NetworkVibrationTarget.Update(gameTime);
            }
        }

        /// <summary>
        /// A new window is created each time, over the cell where the player was last drawn.
        /// </summary>
        protected void ShowStartMenu()
        {
            StartMenu.Position = Position;
            ConfirmationWindow = new MessageWindow(Position, "", Input, StartMenu);
        }

        protected void CloseMessageWindow()
        {
            ConfirmationWindow = null;
        }

        protected void SendInvite()
        {
            Guide.ShowGameInvite(((LocalNetworkGamer)NetGamer).SignedInGamer.PlayerIndex, null);
        }

        /// <summary>
        /// This is reached only from the start menu, so ConfirmationWindow is already open and only
        /// its menu is swapped.
        /// </summary>
        protected void LeaveGameConfirm()
        {
            ConfirmLeave.Position = Position;
            ConfirmationWindow.Menu = ConfirmLeave;
        }

        protected void LeaveGame()
        {
            Game.ReturnToMainMenu();
        }

        /// <summary>
        /// Responds to an update control status packet by changing the control status text.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="requesting"></param>
        /// <param name="controlling"></param>
        public void UpdateControlStatus(byte id, Boolean requesting, Boolean controlling)
        {
            // An id that matches no gamer in the session shows "----" instead of a gamertag.
            NetworkGamer gamer = NetGamer.Session.FindGamerById(id);
            if (controlling)
            {
                // Controlling wins over requesting: (5, true, true) gives "Controlling:" followed
                // by gamer 5's tag.
                ControlText = "Controlling:\n";
            }
            else if (requesting)
            {
                ControlText = "Requesting control:\n";
            }
            else
            {
                ControlText = "Selecting control:\n";
            }
            ControlText += gamer != null ? gamer.Gamertag : "----";
        }

        public void SendUpdateVibeType(NetworkGamer gamer)
        {
            if (NetGamer is LocalNetworkGamer)
            {
                LocalNetworkGamer localGamer = (LocalNetworkGamer)NetGamer;
                // InOrder delivery keeps the type packets in the order they were sent, to one
                // gamer when given, otherwise to the whole session.
                NetOutput.Write("updateVibeType");
                NetOutput.Write(CurrentVibrationManager);
                if(gamer != null)
                    localGamer.SendData(NetOutput, SendDataOptions.InOrder, gamer);
                else
                    localGamer.SendData(NetOutput, SendDataOptions.InOrder);
            }
        }

        public void UpdateVibeType(int vibeType)
        {
            // With three managers, 3 or -1 is ignored and the current type stays as it is.
            if (vibeType < 0 || vibeType >= VibrationManagers.Count) return;
            CurrentVibrationManager = vibeType;
        }

        /// <summary>
        /// Sends the most general status for its LocalNetworkGamer, intended to be called after gamer switches.
        /// </summary>
        public void SendStatus(NetworkGamer gamer)
        {
            // Only players for a local gamer create a NetworkVibrationTarget, so a player for a
            // remote gamer sends nothing.
            if (NetworkVibrationTarget != null)
            {
                NetworkVibrationTarget.SendUpdateControlStatus(gamer);
                SendUpdateVibeType(gamer);
            }
        }           
    }
}
