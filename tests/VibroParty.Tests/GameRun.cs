/*
 * Runs the real Game1 with a test's script, each test in a process of its own. Play, called from a
 * [Fact] in the xUnit process, finds that test on the stack and starts this assembly with dotnet.
 * Main then reruns the same method in the child, where Play builds a Game1, adds a GameRun and
 * runs the game. GameRun.Draw advances a stack of nested script iterators one step per frame and
 * updates the test's other consoles. The static helpers read private game state by reflection, and
 * Pad drives SDL virtual controllers in the SDL that the game polls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Net;
using VibroParty;
using VibroParty.Menu;
using VibroParty.Player;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VibroParty.Tests
{
    /// <summary>A step of a script: wait until the condition holds (at most ten seconds).</summary>
    class Until
    {
        /// <summary>
        /// Checked once per frame by Draw, which sets the ten-second deadline when the step is
        /// taken.
        /// </summary>
        public Func<bool> Condition;
        public string What;
        public Until(string what, Func<bool> condition) { What = what; Condition = condition; }
    }

    /// <summary>
    /// Runs the real game with a test's script on its clock. A script yields a number of
    /// milliseconds to wait, an Until, or another script. Runs in Draw, which Game1 calls
    /// every frame even when its Update swallows an exception.
    /// </summary>
    class GameRun : DrawableGameComponent
    {
        /// <summary>Other consoles' sessions, made by the test, updated every frame.</summary>
        public static List<GameSession> Consoles = new List<GameSession>();

        /// <summary>
        /// Innermost script on top: a yielded script is pushed and finished ones are popped, so
        /// helpers such as Choose run to their end before the caller resumes.
        /// </summary>
        Stack<IEnumerator<object>> Scripts = new Stack<IEnumerator<object>>();
        Until Waiting;
        /// <summary>
        /// Game-time milliseconds; WaitUntil ends a numeric wait and Deadline ends an Until with a
        /// timeout.
        /// </summary>
        double WaitUntil, Deadline;
        /// <summary>
        /// First exception thrown by a script step or a console update; Play rethrows it after the
        /// game has exited.
        /// </summary>
        Exception Failure;

        GameRun(Game1 game, IEnumerable<object> script) : base(game)
        {
            Scripts.Push(script.GetEnumerator());
        }

        /// <summary>
        /// Static so that Play, called on a fresh test instance, can tell whether it is in the
        /// child; only Main sets it.
        /// </summary>
        static bool InChild;

        /// <summary>
        /// Runs the script in the game as the program starts it. MonoGame allows one game a
        /// process, so the calling test runs again in a process of its own, which plays it.
        /// </summary>
        public static void Play(Func<Game1, IEnumerable<object>> script)
        {
            if (!InChild)
            {
                // Play must be called from a method marked [Fact]; the first such frame on the
                // stack is the test to rerun.
                MethodBase test = Array.Find(new StackTrace().GetFrames(), f => f.GetMethod().IsDefined(typeof(FactAttribute))).GetMethod();
                // Output is redirected so the exception the child prints becomes the message of
                // the failed assert.
                ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
                start.ArgumentList.Add(typeof(GameRun).Assembly.Location);
                start.ArgumentList.Add(test.DeclaringType.FullName);
                start.ArgumentList.Add(test.Name);
                // .NET takes LocalApplicationData from XDG_DATA_HOME on Linux, so a fresh
                // temporary folder keeps files the game writes from carrying over between tests.
                start.Environment["XDG_DATA_HOME"] = Directory.CreateTempSubdirectory().FullName;
                using (Process child = Process.Start(start))
                {
                    // Output is read asynchronously before waiting, so the child never blocks on a
                    // full pipe.
                    Task<string> output = child.StandardOutput.ReadToEndAsync();
                    // A child still running after two minutes is killed; it does not report exit
                    // code 0, so the assert below fails.
                    if (!child.WaitForExit(120000)) child.Kill();
                    Assert.True(child.HasExited && child.ExitCode == 0, output.Result);
                }
                return;
            }
            GameRun run;
            // MonoGame allows one game per process, which is why each test runs in its own
            // process; the game is disposed before a failure is rethrown.
            using (Game1 game = new Game1())
            {
                run = new GameRun(game, script(game));
                game.Components.Add(run);
                // Blocks until the script ends and Draw calls Exit, or a step throws.
                game.Run();
            }
            // Capture keeps the original stack trace; in the child, Main receives it as the inner
            // exception of the reflective call.
            if (run.Failure != null) ExceptionDispatchInfo.Capture(run.Failure).Throw();
        }

        /// <summary>The test's own process: args are the test class and method.</summary>
        public static int Main(string[] args)
        {
            InChild = true;
            try
            {
                // args[0] is the test class's full name and args[1] the method name, as Play
                // passes them; each run gets a new instance of the class.
                Type type = typeof(GameRun).Assembly.GetType(args[0]);
                type.GetMethod(args[1]).Invoke(Activator.CreateInstance(type), null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                // Printed to the redirected output, which the parent shows in its assert; the exit
                // code 1 marks the failure.
                Console.WriteLine(e.InnerException);
                return 1;
            }
        }

        /// <summary>
        /// Each frame: update the other consoles, resolve a pending Until, honour a numeric wait,
        /// and only then take one script step.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            double now = gameTime.TotalGameTime.TotalMilliseconds;
            try
            {
                // Consoles are updated before any wait check, so their sessions keep running while
                // the script waits.
                foreach (GameSession console in Consoles) console.Update(gameTime);
                if (Waiting != null)
                {
                    if (!Waiting.Condition())
                    {
                        // For example, an Until taken at 3000 ms fails on the first frame after
                        // 13000 ms that still finds it false.
                        if (now > Deadline) throw new TimeoutException("Waited for: " + Waiting.What);
                        return;
                    }
                    Waiting = null;
                }
                // For example, yielding 200 at 5000 ms sets WaitUntil to 5200, and frames before
                // then return here.
                if (now < WaitUntil) return;
                while (Scripts.Count > 0 && !Scripts.Peek().MoveNext()) Scripts.Pop();
                if (Scripts.Count == 0)
                {
                    // The whole script has finished; ending the game lets Play return normally.
                    Game.Exit();
                    return;
                }
                object step = Scripts.Peek().Current;
                // A yielded value of any other type sets no wait, so the script just advances on
                // the next frame.
                if (step is int) WaitUntil = now + (int)step;
                else if (step is Until) { Waiting = (Until)step; Deadline = now + 10000; }
                else if (step is IEnumerable<object>) Scripts.Push(((IEnumerable<object>)step).GetEnumerator());
            }
            catch (Exception e)
            {
                // Only the first failure is kept; Exit ends the game loop so that Play can rethrow
                // it.
                Failure = Failure ?? e;
                Game.Exit();
            }
        }

        /// <summary>
        /// Walks up the base types because GetField with NonPublic does not return private fields
        /// declared on a base class; throws when no type in the chain declares the name.
        /// </summary>
        public static object Get(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (field != null) return field.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        /// <summary>Session properties with property 0 (the privacy) set.</summary>
        public static NetworkSessionProperties Property0(int value)
        {
            NetworkSessionProperties properties = new NetworkSessionProperties();
            properties[0] = value;
            return properties;
        }

        public static GameSession Session(Game1 game)
        {
            // Null when no session is active, which the tests check with Assert.Null.
            return (GameSession)Get(game, "ActiveGame");
        }

        public static VibroPlayer[] Players(GameSession session)
        {
            return (VibroPlayer[])Get(session, "Players");
        }

        public static VibroPlayer[] Players(Game1 game)
        {
            return Players(Session(game));
        }

        public static string TypeOf(VibroPlayer player)
        {
            // Name of the player's current vibration type, such as "Direct Control", taken from
            // its manager list at the current index.
            return ((List<VibrationManager>)Get(player, "VibrationManagers"))[(int)Get(player, "CurrentVibrationManager")].ToString();
        }

        public static double Bar(VibroPlayer player)
        {
            return (double)Get(player.VisualTarget, "MacroVibration");
        }

        /// <summary>Presses A on the title screen, once the pads are connected.</summary>
        public static IEnumerable<object> Start(Pad pad)
        {
            // 300 ms lets a frame run so the new pad gets its PlayerIndex before A goes down.
            yield return 300;
            pad.Button(Pad.A, true);
            yield return 100;
            pad.Button(Pad.A, false);
            yield return 100;
        }

        public static MenuSystem ActiveMenu(Game1 game)
        {
            // The game's menu array indexed by its ActiveMenu field.
            return ((MenuSystem[])Get(game, "Menus"))[(int)Get(game, "ActiveMenu")];
        }

        public static List<string> Texts(MenuSystem menu)
        {
            return ((List<MenuItem>)Get(menu, "Items")).ConvertAll(item => item.Text);
        }

        public static string Selected(MenuSystem menu)
        {
            // ActiveItem indexes the same item list that Texts reads, title lines included.
            return Texts(menu)[menu.ActiveItem];
        }

        public static string Message(Game1 game)
        {
            object window = Get(game, "Message");
            // Null when no message window is open.
            return window == null ? null : (string)Get(window, "Message");
        }

        /// <summary>The sprite batches that the graphics device holds undisposed: the game keeps one.</summary>
        public static int Batches(Game1 game)
        {
            // Reads MonoGame's private resource list while holding the device's own lock;
            // collected or disposed batches are not counted.
            List<WeakReference> resources = (List<WeakReference>)Get(game.GraphicsDevice, "_resources");
            lock (Get(game.GraphicsDevice, "_resourcesLock"))
                return resources.FindAll(r => r.Target is SpriteBatch batch && !batch.IsDisposed).Count;
        }

        /// <summary>Waits until the game takes input again.</summary>
        public static Until InputTaken()
        {
            // A counter of zero or below means the game reads input again, so Press and Choose
            // wait on it and no press is lost while input is held off.
            return new Until("input", () => InputManager.SuppressInputCounter <= 0);
        }

        /// <summary>Moves to the item and presses A.</summary>
        public static IEnumerable<object> Choose(Pad pad, MenuSystem menu, string item)
        {
            yield return InputTaken();
            // At most twelve Down presses; if the item is never selected, the assert fails instead
            // of pressing A on the wrong item.
            for (int i = 0; i < 12 && Selected(menu) != item; i++) yield return pad.Press(Pad.Down);
            Assert.Equal(item, Selected(menu));
            yield return pad.Press(Pad.A);
        }
    }

    /// <summary>
    /// An Xbox pad without hardware: an SDL virtual game controller in the SDL that MonoGame loaded.
    /// </summary>
    class Pad
    {
        public const int A = 0, B = 1, X = 2, Y = 3, Back = 4, Start = 6, LB = 9, RB = 10, Up = 11, Down = 12;

        /// <summary>
        /// Field order and sizes must match SDL's virtual joystick description, because the struct
        /// is passed by reference to native code.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct Desc
        {
            public ushort version, type, naxes, nbuttons, nhats, vendor, product, padding;
            public uint buttonMask, axisMask;
            public IntPtr name, userdata, update, setPlayerIndex, rumble, rumbleTriggers, setLed, sendEffect;
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int RumbleFunc(IntPtr userdata, ushort low, ushort high);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int AttachFunc(ref Desc desc);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate IntPtr OpenFunc(int index);
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        delegate int SetFunc(IntPtr joystick, int which, short value);

        /// <summary>
        /// Finds the function in the native library handle that MonoGame's Sdl class holds, so
        /// calls reach the same SDL instance the game polls.
        /// </summary>
        static T Export<T>(string name)
        {
            IntPtr sdl = (IntPtr)typeof(Game).Assembly.GetType("Sdl").GetField("NativeLibrary",
                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null);
            return Marshal.GetDelegateForFunctionPointer<T>(NativeLibrary.GetExport(sdl, name));
        }

        IntPtr Handle;
        /// <summary>
        /// Kept in a field so the delegate behind the native rumble pointer is not collected while
        /// SDL can still call it.
        /// </summary>
        RumbleFunc Rumble;
        /// <summary>
        /// Last motor strengths the game set, scaled from 0..65535 to 0..1.
        /// </summary>
        public float Low, High;

        /// <summary>Connects a new pad; the game gives it the next PlayerIndex once a frame has run.</summary>
        public Pad()
        {
            // For example, a low-motor value of 32767 gives Low of about 0.5.
            Rumble = (userdata, low, high) => { Low = low / 65535f; High = high / 65535f; return 0; };
            // Six axes and fifteen buttons; the masks 0x3F and 0x7FFF set one bit for each.
            Desc desc = new Desc { version = 1, type = 1, naxes = 6, nbuttons = 15, buttonMask = 0x7FFF, axisMask = 0x3F,
                name = Marshal.StringToHGlobalAnsi("Virtual Pad"), rumble = Marshal.GetFunctionPointerForDelegate(Rumble) };
            // Attach returns a device index, which Open turns into the handle that the setters
            // take.
            Handle = Export<OpenFunc>("SDL_JoystickOpen")(Export<AttachFunc>("SDL_JoystickAttachVirtualEx")(ref desc));
        }

        public void Button(int button, bool down)
        {
            Export<SetFunc>("SDL_JoystickSetVirtualButton")(Handle, button, (short)(down ? 1 : 0));
        }

        /// <summary>Sets the left stick, -1..1 each way, up positive.</summary>
        public void Stick(float x, float y)
        {
            // For example, x = 0.6 gives 19660; y is negated so that up on the stick is positive,
            // as the summary gives it.
            Export<SetFunc>("SDL_JoystickSetVirtualAxis")(Handle, 0, (short)(x * 32767));
            Export<SetFunc>("SDL_JoystickSetVirtualAxis")(Handle, 1, (short)(-y * 32767));
        }

        /// <summary>Presses the button once the game takes input again.</summary>
        public IEnumerable<object> Press(int button)
        {
            // Waits for input first, then holds the button 100 ms and releases it for another 100
            // ms, so the game sees each edge on a frame.
            yield return GameRun.InputTaken();
            Button(button, true);
            yield return 100;
            Button(button, false);
            yield return 100;
        }
    }
}
