/*
 * Drives a networked gamer's vibration from this local gamer. Every message is a string tag
 * followed by its fields, written into one shared PacketWriter and sent through Controller. Target
 * starts as the local gamer itself and can be cycled through the session's gamers. Control over it
 * is requested with obtainControlRequest, settled in HandleControlRequestResponse, and dropped
 * with releaseControl. updateControlStatus is broadcast after each such change, and Update streams
 * the macro and micro levels every SendInterval milliseconds.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;

namespace VibroParty.Vibration
{
    class NetworkVibrationTarget : VibrationTarget
    {
        /// <summary>
        /// Shared by every instance and created by the first constructor call.
        /// </summary>
        protected static PacketWriter Output;

        protected bool RequestingControl, HasControl;
        
        protected NetworkGamer _Target;
        public NetworkGamer Target
        {
            get { return _Target; }
            protected set { _Target = value; }
        }
        
        protected LocalNetworkGamer Controller;

        protected double SendCountdown;
        public static double SendInterval = 100;

        public NetworkVibrationTarget(LocalNetworkGamer controller)
        {
            if (Output == null) Output = new PacketWriter();
            HasControl = false;
            RequestingControl = false;
            
            Controller = controller;
            Target = this.Controller;
            SendUpdateControlStatus(null);

            SendCountdown = 0;
        }

        public override void Update(GameTime gameTime)
        {
            // SendCountdown starts at 0, so the first Update sends at once; with 16.7 ms frames
            // the countdown reaches -0.1 after six frames, giving one packet every six frames.
            if (SendCountdown <= 0)
            {
                SendCountdown = SendInterval;
                
                Output.Write("inputVector");
                Output.Write(MacroVibration);
                Output.Write(MicroVibration);
                Controller.SendData(Output, SendDataOptions.InOrder);
            }

            SendCountdown -= gameTime.ElapsedGameTime.TotalMilliseconds;

            base.Update(gameTime);
        }

        public void NextTarget()
        {
            if(!HasControl)
            {
                NetworkGamer newTarget = Controller;
                bool wrap = true;
                // Picks the gamer after Target, wrapping around to the first; e.g. with A, B, C
                // and Target C, wrap is set at C, so newTarget stays A. If Target is absent, the
                // first gamer is chosen.
                foreach (NetworkGamer gamer in Controller.Session.AllGamers)
                {
                    if (wrap)
                    {
                        newTarget = gamer;
                        wrap = false;
                    }
                    if (gamer == Target)
                    {
                        wrap = true;
                    }
                }
                Target = newTarget;
                SendUpdateControlStatus(null);
            }
        }
        public void PreviousTarget()
        {
            if (!HasControl)
            {
                NetworkGamer newTarget = Controller;
                bool wrap = true;
                // Picks the gamer before Target: the loop breaks on reaching Target unless it is
                // the first gamer, in which case it runs on to the last; with A, B, C, Target A
                // yields C.
                foreach (NetworkGamer gamer in Controller.Session.AllGamers)
                {
                    if (gamer == Target && !wrap)
                    {
                        break;
                    }
                    wrap = false;
                    newTarget = gamer;
                }
                // Sends releaseControl to the target being left before switching.
                ReleaseControl(Target);
                Target = newTarget;
                SendUpdateControlStatus(null);
            }
        }

        public void ToggleControl()
        {
            if (HasControl) ReleaseControl(Target);
            else RequestControl();
        }

        public void RequestControl()
        {
            if (!HasControl && !RequestingControl)
            {
                RequestingControl = true;
                Output.Write("obtainControlRequest");
                try
                {
                    // The request goes only to Target; if sending throws, the pending flag is
                    // cleared so a later request can be made.
                    Controller.SendData(Output, SendDataOptions.None, Target);
                }
                catch (Exception)
                {
                    RequestingControl = false;
                }
            }
            SendUpdateControlStatus(null);
        }

        public void NextType()
        {
            Output.Write("nextVibrationType");
            try
            {
                Controller.SendData(Output, SendDataOptions.None);
            }
            catch (Exception)
            {
            }
        }

        #region Packets

        public void HandleControlRequestResponse(NetworkGamer target, bool accepted)
        {
            // A reply from a gamer other than the current Target, such as after the target changed
            // while waiting, is answered with releaseControl; a refusal from Target only clears
            // the pending flag.
            if (accepted && target == Target) HasControl = true;
            else if (target != Target) ReleaseControl(target);
            RequestingControl = false;
            SendUpdateControlStatus(null);
        }

        protected void ReleaseControl(NetworkGamer target)
        {
            HasControl = false;
            Output.Write("releaseControl");
            Controller.SendData(Output, SendDataOptions.None, target);
            SendUpdateControlStatus(null);
        }

        public void SendUpdateControlStatus(NetworkGamer destination)
        {
            Output.Write("updateControlStatus");
            // A null destination broadcasts to the whole session; otherwise the status goes to one
            // gamer.
            Output.Write(Target.Id);
            Output.Write(RequestingControl);
            Output.Write(HasControl);
            if (destination == null) Controller.SendData(Output, SendDataOptions.InOrder);
            else Controller.SendData(Output, SendDataOptions.InOrder, destination);
        }

        #endregion
    }
}
