using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace VibroParty
{
    /// <summary>
    /// Handles slightly smarter checking of controller button states to compare
    /// only the latest state of the controller.  Also keeps an internal counter
    /// so that held buttons repeat their presses at a fixed interval.
    /// </summary>
    public class InputManager
    {
        /// <summary>
        /// Each value indexes States and HoldCounters, which hold 20 slots, so the enum must stay
        /// under 20 members.
        /// </summary>
        public enum Button
        {
            Up,
            Down,
            Left,
            Right,
            A,
            B,
            X,
            Y,
            L,
            R,
            Back,
            Start
        }

        // Internal enum to remember the last state of each button held.
        public enum InputButtonState
        {
            Off,
            Pushed,
            Held
        }

        // How many milliseconds controller inputs are polled at the beginning.
        public static double PollingDelay = 1000;

        // Ignores any and all inputs regardless of player when this is true.
        protected static bool _SuppressInput = false;
        /// <summary>
        /// Reads true while either the flag is set or SuppressInputCounter is positive; setting
        /// false leaves a positive counter in effect.
        /// </summary>
        public static bool SuppressInput
        {
            set { _SuppressInput = value; }
            get { return _SuppressInput || SuppressInputCounter > 0; }
        }

        // A 'wait' timer that automatically drops SuppressInput to false.
        public static double SuppressInputCounter = 0;

        // The player to respond to the input of.
        public PlayerIndex Player;

        // Whether this InputManager is to ignore the controller and respond to keyboard input.
        public bool UseKeyboard;

        // Specifies ahow fast, in milliseconds, this InputSystem will update its button states.
        public double Delay;

        // The current state of each of the buttons recognized by this device.
        protected List<InputButtonState> States;

        // How long until the next poll is to be triggered, in milliseconds.
        protected List<double> HoldCounters;

        // These properties are based on the values owned by the Keyboard and
        // Gamepad classes, but are modified to handle issues such as Xbox
        // controllers disconnected.
        public bool Disconnected
        {
            // Checks the gamepad even when UseKeyboard is true.
            get { return !GamePad.GetState(Player).IsConnected; }
        }
        public bool UpRequested
        {
            get { return ButtonActive(Button.Up); }
        }
        public bool DownRequested
        {
            get { return ButtonActive(Button.Down); }
        }
        public bool LeftRequested
        {
            get { return ButtonActive(Button.Left); }
        }
        public bool RightRequested
        {
            get { return ButtonActive(Button.Right); }
        }
        public bool A_Pressed
        {
            get { return ButtonActive(Button.A); }
        }
        public bool B_Pressed
        {
            get { return ButtonActive(Button.B); }
        }
        public bool X_Pressed
        {
            get { return ButtonActive(Button.X); }
        }
        public bool Y_Pressed
        {
            get { return ButtonActive(Button.Y); }
        }
        public bool L_Pressed
        {
            get { return ButtonActive(Button.L); }
        }
        public bool R_Pressed
        {
            get { return ButtonActive(Button.R); }
        }
        public bool Back_Pressed
        {
            get { return ButtonActive(Button.Back); }
        }
        public bool Start_Pressed
        {
            get { return ButtonActive(Button.Start); }
        }
        /// <summary>
        /// Sticks and triggers read the pad directly, with no keyboard fallback, and report zero
        /// while input is suppressed.
        /// </summary>
        public Vector2 RightStickVector
        {
            get 
            {
                if (!SuppressInput) return GamePad.GetState(Player).ThumbSticks.Right;
                else return new Vector2();
            }
        }
        public Vector2 LeftStickVector
        {
            get
            {
                if (!SuppressInput) return GamePad.GetState(Player).ThumbSticks.Left;
                else return new Vector2();
            }
        }
        public float LeftTrigger
        {
            get {
                if (!SuppressInput) return GamePad.GetState(Player).Triggers.Left;
                else return 0;
            }
        }
        public float RightTrigger
        {
            get {
                if (!SuppressInput) return GamePad.GetState(Player).Triggers.Right;
                else return 0;
            }
        }

        /// <summary>
        /// The constructor, though ignores this.UseKeyboard and just points
        /// this InputManager to check the Gamepad for the local player.
        /// </summary>
        /// <param name="player">The local player to respond to</param>
        public InputManager(PlayerIndex player)
            : this(player, false)
        { }
        public InputManager(PlayerIndex player, bool keyboard)
        {
            Player = player;
            UseKeyboard = keyboard;
            Delay = 100; // Poll once every 100ms by default.
            States = new List<InputButtonState>(20);
            HoldCounters = new List<double>(20);
            // One slot per possible Button index; every button starts Off with no pending repeat.
            for (int i = 0; i < 20; i++)
            {
                States.Add(InputButtonState.Off);
                HoldCounters.Add(0d);
            }
        }

        /// <summary>
        /// Call this once per Update() call in your game, and make sure 
        /// it's called before any code that depends on its information.
        /// </summary>
        public void Update(GameTime gameTime)
        {
            double ElapsedTime = gameTime.ElapsedGameTime.TotalMilliseconds;
            UpdateStateInfo(ElapsedTime, Button.A, GamePad.GetState(Player).
                Buttons.A, Keys.A);
            UpdateStateInfo(ElapsedTime, Button.B, GamePad.GetState(Player).
                Buttons.B, Keys.B);
            UpdateStateInfo(ElapsedTime, Button.X, GamePad.GetState(Player).
                Buttons.X, Keys.X);
            UpdateStateInfo(ElapsedTime, Button.Y, GamePad.GetState(Player).
                Buttons.Y, Keys.Y);
            UpdateStateInfo(ElapsedTime, Button.L, GamePad.GetState(Player).
                Buttons.LeftShoulder, Keys.L);
            UpdateStateInfo(ElapsedTime, Button.R, GamePad.GetState(Player).
                Buttons.RightShoulder, Keys.R);
            // Up and Right count the left stick at or above 0.5; Down and Left count it at or
            // below -0.5.
            UpdateStateInfo(ElapsedTime, Button.Up, GamePad.GetState(Player).
                DPad.Up, Keys.Up, GamePad.GetState(Player).ThumbSticks.Left.Y
                , true);
            UpdateStateInfo(ElapsedTime, Button.Down, GamePad.GetState(Player).
                DPad.Down, Keys.Down, GamePad.GetState(Player).
                ThumbSticks.Left.Y, false);
            UpdateStateInfo(ElapsedTime, Button.Left, GamePad.GetState(Player).
                DPad.Left, Keys.Left, GamePad.GetState(Player).ThumbSticks.Left.X,
                false);
            UpdateStateInfo(ElapsedTime, Button.Right, GamePad.GetState(Player).
                DPad.Right, Keys.Right, GamePad.GetState(Player).
                ThumbSticks.Left.X, true);
            // On the keyboard, Back maps to Escape and Start to Enter.
            UpdateStateInfo(ElapsedTime, Button.Back, GamePad.GetState(Player).
                Buttons.Back, Keys.Escape);
            UpdateStateInfo(ElapsedTime, Button.Start, GamePad.GetState(Player).
                Buttons.Start, Keys.Enter);
        }

        //This function encapsulates the logic that remembers what buttons have
        //been held and handles how long between valid poles of each button.
        protected void UpdateStateInfo(double elapsedTime, Button button,
            ButtonState state, Keys key)
        {
            // A zero stick with thumbstickPositive false fails the 0 <= -0.5 test, so plain
            // buttons never trip the stick rule.
            UpdateStateInfo(elapsedTime, button, state, key, 0, false);
        }
        protected void UpdateStateInfo(double elapsedTime, Button button, 
            ButtonState state, Keys key, double thumbstick, bool thumbstickPositive)
        {
            // The keyboard can only force a press; it never clears a press already reported by the
            // pad.
            if (UseKeyboard)
            {
                if (Keyboard.GetState().IsKeyDown(key)) state = ButtonState.Pressed;
            }
            // Treat controls as a button if they're similar to buttons.
            if (thumbstickPositive ? thumbstick >= .5 : thumbstick <= -.5)
            {
                state = ButtonState.Pressed;
            }
            if (state == ButtonState.Pressed)
            {
                // First pressed frame: arm the counter at PollingDelay, which ButtonActive reads
                // as one press.
                if (States[((int)button)] == InputButtonState.Off)
                {
                    States[((int)button)] = InputButtonState.Pushed;
                    HoldCounters[(int)button] = PollingDelay;
                }
                else
                {
                    States[((int)button)] = InputButtonState.Held;
                    // While held, the counter counts down and resets to PollingDelay once it
                    // reaches zero, giving one repeat. With PollingDelay 1000 and 16 ms frames, a
                    // held button fires on its first frame and then every 63 frames.
                    HoldCounters[(int)button] -= elapsedTime;
                    if (HoldCounters[(int)button] <= 0)
                    {
                        HoldCounters[((int)button)] = PollingDelay;
                    }
                }
            }
            else
            {
                // Releasing zeroes the counter, so ButtonActive stays false until the next press
                // while PollingDelay is nonzero.
                States[((int)button)] = InputButtonState.Off;
                HoldCounters[((int)button)] = 0;
            }
        }

        /// <summary>
        /// Returns whether a Button is held down this frame while suppression
        /// is false and the poll delay had just elapsed.
        /// </summary>
        /// <param name="button">The button to look for</param>
        public bool ButtonActive(Button button)
        {
            if (!SuppressInput)
            {
                // Exact equality: true only on a frame where UpdateStateInfo just set the counter
                // to PollingDelay. Changing PollingDelay while a button is held breaks the match
                // until that button's next reset.
                return HoldCounters[(int)button] == PollingDelay;
            }
            else return false;
        }
    }
}
