/*
 * Runs the whole game loop: a title screen that waits for any controller's A or Start, then a menu
 * stack, then one active game session, with an optional message window drawn over everything.
 * Update and Draw branch on two pieces of shared state. A non-null StartGameMenu means the title
 * screen is showing. Otherwise a null ActiveGame means Menus[ActiveMenu] is live. Asynchronous
 * network callbacks (join, invite, quick match) write ActiveGame and Message from outside the
 * loop, so those two fields are guarded by ActiveGameLock and MessageLock. LoadContent must build
 * every menu before the first Update, which indexes Menus[0] and the active menu. Menu items reach
 * the session and purchase paths through ForceSignIn, which gates each of them.
 */
using System.Threading;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.Storage;

using VibroParty.Menu;
using VibroParty.Player;

namespace VibroParty
{
    /// <summary>
    /// Holds the menus, the active session and the message overlay, and routes menu callbacks into
    /// session creation, sign-in checks, purchase and exit.
    /// </summary>
    public class Game1: Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Compared as a string, not as a number, by CheckVersion; with the same digit count,
        /// "005".CompareTo("004") is positive, so a reported "005" triggers the notice.
        /// </summary>
        public static string Version = "004";

        /// <summary>
        /// Set in the constructor so the static CheckVersion can reach the running game's message
        /// window; calling CheckVersion before the game is constructed would dereference null.
        /// </summary>
        private static Game1 Instance = null;
        public static bool VersionNoticeShown = false;
        
        /// <summary>
        /// Shows the update notice at most once per run, and only when the given version sorts
        /// after Version; the flag is set before the message is built.
        /// </summary>
        public static void CheckVersion(string version)
        {
            if( !VersionNoticeShown && version.CompareTo( Version ) > 0 )
            {
                VersionNoticeShown = true;
                Instance.ShowDismissableMessage( "A newer version of Remote Masseuse\nis available, please download it from\nthe XBox Live Marketplace." );
            }
        }
        
        /// <summary>
        /// Remaining trial play time in seconds; Update subtracts elapsed seconds only while in
        /// trial mode with a session active, and calls TrialCounterEnd once it reaches zero or
        /// below.
        /// </summary>
        public static double TrialCounter = 0;
        
        /// <summary>
        /// Session type used when creating sessions; ForceSignIn applies its online-privilege
        /// checks only when this is PlayerMatch.
        /// </summary>
        public static NetworkSessionType NetworkType = NetworkSessionType.PlayerMatch;
        
        public static bool AdminMode = false;
        
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        
        InputManager PrimaryInput;
        
        /// <summary>
        /// Null while the menus are showing; guarded by ActiveGameLock because join and invite
        /// callbacks assign it.
        /// </summary>
        GameSession ActiveGame = null;
        
        /// <summary>
        /// Indexed by ActiveMenu; LoadContent fills slots 0 (main), 3 (exit confirmation), 4 (trial
        /// purchase on exit), 5 (network) and 6 (session browser).
        /// </summary>
        MenuSystem[] Menus;
        MenuSystem TrialMainMenu = null;
        MenuSystem NormalMainMenu = null;
        MenuSystem StartGameMenu = null;
        /// <summary>
        /// OKMenu and TrialEndMenu are not in Menus; they are handed to a MessageWindow and run
        /// inside the overlay.
        /// </summary>
        MenuSystem OKMenu = null;
        MenuSystem TrialEndMenu = null;
        QuickMatchLocator QuickMatchFinder = null;
        ConfigurationMenuItem NetworkPrivacyType = null;
        NetworkGameSelectMenu GameSelectMenu = null;
        int ActiveMenu;
        /// <summary>
        /// Used only as a monitor object for Message, never as text.
        /// </summary>
        private string MessageLock = new string( 'l', 0 );
        /// <summary>
        /// The overlay shown on top of the menu or game; while it is non-null, Update suppresses
        /// input to everything beneath it.
        /// </summary>
        MessageWindow Message = null;
        private string ActiveGameLock = new string( 'l', 0 );
        
        SpriteFont MenuFont;
        Texture2D TitleScreen;
        Texture2D Background;
        
        public static Texture2D PixelTexture;
        
        /// <summary>
        /// Progress, from 0 to 7, through the button sequence that CheckAdminModeUnlock watches on
        /// the title screen.
        /// </summary>
        int AdminModeUnlockCodePosition;
        
        /// <summary>
        /// Makes sure the background network session is started only once, on the first Update
        /// outside trial mode.
        /// </summary>
        bool BackgroundCalled;
        /// <summary>
        /// Set by the InviteAccepted event and consumed at the start of Update, so that accepting
        /// an invite runs on the game loop rather than in the event handler.
        /// </summary>
        bool JoinInvited;

        /// <summary>
        /// Fixes the back buffer at 1280x720, which every full-screen rectangle in this class
        /// assumes. Registers the gamer services component that Guide and Gamer need. Subscribes to
        /// invite acceptance before any Update runs.
        /// </summary>
        public Game1( )
        {
            Instance = this;
            
            graphics = new GraphicsDeviceManager( this );
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            graphics.ApplyChanges();
            
            Content.RootDirectory = "Content";
            
            Components.Add( new GamerServicesComponent( this ) );
            
            // Seven slots, so that the menu indices used by SetActiveMenu fit.
            Menus = new MenuSystem[ 7 ];
            
            NetworkSession.InviteAccepted += OnInviteAccepted;
            
            // With a variable time step, elapsed time in each Update is real time, so the trial
            // counter and the input-suppression countdown track wall-clock time.
            IsFixedTimeStep = false;
            
            AdminModeUnlockCodePosition = 0;
            AdminMode = false;
        }
        
        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // Starts bound to controller one; the title screen rebinds it to whichever controller
            // presses A or Start first.
            PrimaryInput = new InputManager( PlayerIndex.One, true );
            
            base.Initialize();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch( GraphicsDevice );
            
            MenuFont = Content.Load < SpriteFont >( "MenuFont" );
            PixelTexture = VibroPlayer.PixelTexture = Content.Load < Texture2D >( "pixel" );
            VibrationManager.HeaderFont = Content.Load < SpriteFont >( "ManagerHeader" );
            DirectVibrationManager.ControllerTexture = Content.Load < Texture2D >( "DirectControl" );
            VisualVibrationTarget.Texture = VibroPlayer.PixelTexture;
            VibroPlayer.NameFont = Content.Load < SpriteFont >("PlayerNameFont");
            VibroPlayer.ControllingFont = Content.Load < SpriteFont >("ControllingFont");
            TitleScreen = Content.Load < Texture2D >( "TitleScreen" );
            Background = Content.Load < Texture2D >( "Background" );
            
            // Backing out of either main menu opens the exit confirmation rather than quitting at
            // once.
            NormalMainMenu = new MenuSystem( PrimaryInput, MenuFont, new Rectangle( 128, 400, 1024, 176 ), new MenuAborted( ShowExitConfirmation ) );
            NormalMainMenu.AddItem( "Solo Session", new MenuItemSelected( LaunchSoloSession ) );
            NormalMainMenu.AddItem( "Local Session", new MenuItemSelected( NewLocalSession ) );
            NormalMainMenu.AddItem( "Network Session", new MenuItemSelected( ShowNetworkMenu ) );
            NormalMainMenu.AddItem( "Quit", new MenuItemSelected( ShowExitConfirmation ) );
            
            TrialMainMenu = new MenuSystem( PrimaryInput, MenuFont, new Rectangle( 128, 400, 1024, 176 ), new MenuAborted( ShowExitConfirmation ) );
            TrialMainMenu.AddItem( "Solo Session", new MenuItemSelected( LaunchSoloSession ) );
            TrialMainMenu.AddItem( "Local Session", new MenuItemSelected( NewLocalSession ) );
            // In trial mode the network entry leads to the purchase flow instead of the network
            // menu.
            TrialMainMenu.AddItem( "Network Session (Full Version Only)", new MenuItemSelected( PurchaseFullVersion ) ); //locked in trial mode
            TrialMainMenu.AddItem( "Purchase Full Version", new MenuItemSelected( PurchaseFullVersion ) );
            TrialMainMenu.AddItem( "Quit", new MenuItemSelected( ShowExitConfirmation ) );
            
            Menus[ 3 ] = new MenuSystem( PrimaryInput, MenuFont, new Rectangle( 384, 400, 512, 176 ), new MenuAborted( ReturnToMainMenu ) );
            // A MenuItem with a null callback serves as the question text above the Yes and No
            // choices.
            Menus[ 3 ].AddItem( new MenuItem( "Are you sure you want to exit?", null, MenuFont ) );
            Menus[ 3 ].AddItem( "Yes", new MenuItemSelected( CheckExitPurchase ) );
            Menus[ 3 ].AddItem( "No", new MenuItemSelected( ReturnToMainMenu ) );
            
            Menus[ 4 ] = new MenuSystem( PrimaryInput, MenuFont, new Rectangle( 384, 400, 512, 176 ), new MenuAborted( ReturnToMainMenu ) );
            Menus[ 4 ].AddItem( new MenuItem( "Before you exit, would you like to purchase the full version?", null, MenuFont ) );
            Menus[ 4 ].AddItem( "Yes", new MenuItemSelected( PurchaseFullVersionOnExit ) );
            // Declining the purchase offer exits directly through the base Exit.
            Menus[ 4 ].AddItem( "No", new MenuItemSelected( base.Exit ) );
            
            Menus[ 5 ] = new MenuSystem( PrimaryInput, MenuFont, new Rectangle( 384, 400, 512, 176 ), new MenuAborted( ReturnToMainMenu ) );
            
            Menus[ 5 ].AddItem( "Quick Session", new MenuItemSelected( NewQuickMatch ) );
            Menus[ 5 ].AddItem( "Create Public Session", new MenuItemSelected( NewPublicNetworkSession ) );
            Menus[ 5 ].AddItem( "Create Private Session", new MenuItemSelected( NewPrivateNetworkSession ) );
            Menus[ 5 ].AddItem( "Find Session", new MenuItemSelected( ShowFindSessions ) );
            Menus[ 5 ].AddItem( "Back to Main Menu", new MenuItemSelected( ReturnToMainMenu ) );
            
            // Kept in its own field as well as in Menus[6], so that ShowFindSessions can refresh
            // its session list.
            GameSelectMenu = new NetworkGameSelectMenu( this, PrimaryInput, MenuFont, new Rectangle( 192, 72, 896, 576 ), new MenuAborted( ReturnToMainMenu ) );
            Menus[ 6 ] = GameSelectMenu;
            
            OKMenu = new MenuSystem( PrimaryInput, MenuFont, new Rectangle( 384, 400, 512, 176 ), new MenuAborted( ClearMessage ) );
            OKMenu.AddItem( "Press A", new MenuItemSelected( ClearMessage ) );
            
            TrialEndMenu = new MenuSystem( PrimaryInput, MenuFont, new Rectangle( 384, 400, 512, 176 ), new MenuAborted( ClearMessage ) );
            TrialEndMenu.AddItem( "Yes", new MenuItemSelected( TrialEndPurchase ) );
            TrialEndMenu.AddItem( "No", new MenuItemSelected( ClearMessage ) );
            
            // The main menu is picked here for the first Draw; Update picks it again every frame,
            // so a purchase made while running switches to the full menu.
            if( Guide.IsTrialMode )
            {
                Menus[ 0 ] = TrialMainMenu;
            }
            else
            {
                Menus[ 0 ] = NormalMainMenu;
            }
            ActiveMenu = 0;
            
            // While StartGameMenu is non-null the title screen is showing; backing out of it exits
            // the game.
            StartGameMenu = new MenuSystem( PrimaryInput, MenuFont, new Rectangle( 384, 400, 512, 176 ), new MenuAborted( base.Exit ) );
            StartGameMenu.AddItem( "Press A to Start", new MenuItemSelected( StartGame ) );
        }
        
        /// <summary>
        /// Leaves the title screen by nulling StartGameMenu and sets a 500 ms input suppression, so
        /// the same A press does not also select the first main-menu item. Update counts the 500
        /// down by elapsed milliseconds: at about 16.7 ms per frame it lasts roughly 30 frames.
        /// </summary>
        public void StartGame( )
        {
            if( Guide.IsTrialMode )
            {
                Menus[ 0 ] = TrialMainMenu;
            }
            else
            {
                Menus[ 0 ] = NormalMainMenu;
            }
            
            StartGameMenu = null;
            InputManager.SuppressInputCounter = 500;
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            Content.Unload();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // The flag is cleared before accepting, so each accepted invite is handled once.
            if( JoinInvited )
            {
                JoinInvited = false;
                
                NetworkSessionManager.BackgroundDone = true;
                
                AcceptInvite();
            }
            
            // The background session starts only for the full version, on the first frame after
            // that check passes.
            if( !BackgroundCalled && !Guide.IsTrialMode )
            {
                BackgroundCalled = true;
                
                NetworkSessionManager.DoBackgroundSession();
            }
            
            // The admin sequence is polled only on the title screen. Controllers are tested in
            // order One to Four, so if two controllers press in the same frame, the lower index
            // becomes primary. Keyboard A counts as controller one.
            if( StartGameMenu != null )
            {
                CheckAdminModeUnlock();
                
                if(    GamePad.GetState( PlayerIndex.One ).Buttons.A == ButtonState.Pressed
                    || GamePad.GetState( PlayerIndex.One ).Buttons.Start == ButtonState.Pressed
                    || Keyboard.GetState().IsKeyDown( Keys.A )
                    )
                {
                    PrimaryInput.Player = PlayerIndex.One;
                    StartGame();
                }
                else if(    GamePad.GetState( PlayerIndex.Two ).Buttons.A == ButtonState.Pressed
                         || GamePad.GetState( PlayerIndex.Two ).Buttons.Start == ButtonState.Pressed
                         )
                {
                    PrimaryInput.Player = PlayerIndex.Two;
                    StartGame();
                }
                else if(    GamePad.GetState( PlayerIndex.Three ).Buttons.A == ButtonState.Pressed
                         || GamePad.GetState( PlayerIndex.Three ).Buttons.Start == ButtonState.Pressed
                         )
                {
                    PrimaryInput.Player = PlayerIndex.Three;
                    StartGame();
                }
                else if(    GamePad.GetState( PlayerIndex.Four ).Buttons.A == ButtonState.Pressed
                         || GamePad.GetState( PlayerIndex.Four ).Buttons.Start == ButtonState.Pressed
                         )
                {
                    PrimaryInput.Player = PlayerIndex.Four;
                    StartGame();
                }
            }
            
            // If no start press was seen, only the title menu updates this frame. After StartGame
            // has nulled the field, control falls through and the main menu updates in this same
            // frame, under the new suppression.
            if( StartGameMenu != null )
            {
                StartGameMenu.Update( gameTime );
                base.Update( gameTime );
                return;
            }
            
            // Clamped so that the counter never goes negative, however long a frame takes.
            InputManager.SuppressInputCounter -= gameTime.ElapsedGameTime.TotalMilliseconds;
            if( InputManager.SuppressInputCounter < 0 ) InputManager.SuppressInputCounter = 0;
            if( Guide.IsTrialMode )
            {
                // Trial time drains only while a session is running; time spent in menus is not
                // counted.
                if( ActiveGame != null )
                {
                    TrialCounter -= gameTime.ElapsedGameTime.TotalSeconds;
                    if( TrialCounter <= 0 )
                    {
                        TrialCounterEnd();
                    }
                }
                Menus[ 0 ] = TrialMainMenu;
            }
            else
            {
                Menus[ 0 ] = NormalMainMenu;
            }

            // An exception thrown anywhere in this block is caught below, which ends this frame's
            // update at that point and skips base.Update.
            try
            {
                lock( MessageLock )
                {
                    InputManager.SuppressInput = !IsActive;
                    
                    PrimaryInput.Update( gameTime );
                    
                    if( Message != null )
                    {
                        Message.Update( gameTime );
                        InputManager.SuppressInput = true;
                    }
                }
                
                lock( ActiveGameLock )
                {
                    if( ActiveGame != null )
                    {
                        ActiveGame.Update( gameTime );
                    }
                    else
                    {
                        // Only the menu updates when no session is active. All four pads are set
                        // to zero vibration every such frame, so none keeps vibrating after a
                        // session ends.
                        Menus[ ActiveMenu ].Update( gameTime );
                        
                        GamePad.SetVibration( PlayerIndex.One, 0, 0 );
                        GamePad.SetVibration( PlayerIndex.Two, 0, 0 );
                        GamePad.SetVibration( PlayerIndex.Three, 0, 0 );
                        GamePad.SetVibration( PlayerIndex.Four, 0, 0 );
                    }
                }
                
                InputManager.SuppressInput = false;
                // In admin mode, holding X on controller one or pressing keyboard X replaces
                // ActiveGame with an admin session, checked again on every frame the button is
                // held.
                if( AdminMode )
                {
                    if( GamePad.GetState( PlayerIndex.One ).Buttons.X == ButtonState.Pressed
                        || Keyboard.GetState().IsKeyDown( Keys.X )
                        )
                    {
                        ActiveGame = new AdminGameSession( this );
                    }
                }
                base.Update( gameTime );
            }
            catch( Exception )
            {
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear( Microsoft.Xna.Framework.Color.Black );
            
            // The background always draws first. Without a session, the title image and then the
            // title or active menu draw over it. The batch is ended before the menu or game draws,
            // because those take the GraphicsDevice and do their own drawing.
            lock( ActiveGameLock )
            {
                spriteBatch.Begin();
                
                spriteBatch.Draw( Background, new Rectangle( 0, 0, 1280, 720 ), Color.White );
                
                if( ActiveGame == null )
                {
                    spriteBatch.Draw( TitleScreen, new Rectangle( 0, 0, 1280, 720 ), Color.White );
                    spriteBatch.End();
                    
                    if( StartGameMenu != null )
                    {
                        StartGameMenu.Draw( GraphicsDevice );
                    }
                    else
                    {
                        Menus[ ActiveMenu ].Draw( GraphicsDevice );
                    }
                }
                else
                {
                    spriteBatch.End();
                    ActiveGame.Draw( GraphicsDevice );
                }
            }
            
            // The message overlay draws after the game or menu, so it appears on top; the admin
            // label draws last.
            lock( MessageLock )
            {
                if( Message != null )
                {
                    spriteBatch.Begin();
                    Message.Draw( spriteBatch );
                    spriteBatch.End();
                }
            }
            
            if( AdminMode )
            {
                spriteBatch.Begin();
                spriteBatch.DrawString( VibroPlayer.ControllingFont, "Admin", new Vector2( 128, 72 ), Color.White );
                spriteBatch.End();
            }
            
            base.Draw(gameTime);
        }
        
        /// <summary>
        /// Differs from NewLocalSession only in passing 1 instead of 2; both bind the session to
        /// the primary controller.
        /// </summary>
        protected void LaunchSoloSession( )
        {
            ActiveGame = new LocalGameSession( this, 1, PrimaryInput.Player );
        }
        
        protected void ConfigureLocalSession( )
        {
            SetActiveMenu( 1 );
        }
        
        protected void NewLocalSession( )
        {
            ActiveGame = new LocalGameSession( this, 2, PrimaryInput.Player );
        }

        /// <summary>
        /// Does nothing after a failed ForceSignIn, which has already opened sign-in or shown a
        /// warning. On success the locator is created after the waiting message, so the message is
        /// visible while the search runs.
        /// </summary>
        protected void NewQuickMatch( )
        {
            if( ForceSignIn( false ) )
            {
                Message = new MessageWindow( new Rectangle( 0, 0, 1280, 720 ), "Locating session...", null, null );
                QuickMatchFinder = new QuickMatchLocator( this );
            }
        }
        
        /// <summary>
        /// A null result starts a new public session of NetworkType and shows a waiting message;
        /// that session object is not stored here, and in this class ActiveGame is assigned from a
        /// created session by SessionCreated. A non-null result becomes the active game at once,
        /// and the waiting message is cleared.
        /// </summary>
        public void QuickMatchLookupDone( NetworkGameSession session )
        {
            if( session == null )
            {
                new NetworkGameSession( this, 2, NetworkType, NetworkGameSession.SessionPrivacy.Public );
                lock( MessageLock )
                {
                    Message = new MessageWindow( new Rectangle( 0, 0, 1280, 720 ), "No sessions found.\nCreating session...", null, null );
                }
            }
            else
            {
                lock( ActiveGameLock )
                {
                    ActiveGame = session;
                }
                lock( MessageLock )
                {
                    Message = null;
                }
            }
        }

        /// <summary>
        /// Installs a finished session as the active game and removes the "Creating session..."
        /// overlay; each lock is held only for its own assignment.
        /// </summary>
        public void SessionCreated( NetworkGameSession session )
        {
            lock( ActiveGameLock )
            {
                ActiveGame = session;
            }
            lock( MessageLock )
            {
                Message = null;
            }
        }

        protected void ConfigureNetworkSession( )
        {
            SetActiveMenu( 2 );
        }
        
        protected void ShowNetworkMenu( )
        {
            if( ForceSignIn( false ) )
            {
                SetActiveMenu( 5 );
            }
        }
        
        /// <summary>
        /// Resets PrimaryInput.Delay to one below PollingDelay and suppresses input for 500 ms, so
        /// the press that chose this menu does not act on the new one.
        /// </summary>
        protected void SetActiveMenu( int menu )
        {
            PrimaryInput.Delay = InputManager.PollingDelay - 1;
            InputManager.SuppressInputCounter = 500;
            
            ActiveMenu = menu;
        }
        
        /// <summary>
        /// Returns true only when the primary controller's gamer is signed in and holds the
        /// privileges needed. A missing sign-in opens the sign-in guide and returns false, so the
        /// user must pick the item again after signing in. The purchase check applies only when
        /// forPurchase is set. The two online checks apply only when it is not set and NetworkType
        /// is PlayerMatch. Example: a primary gamer who may go online, plus a second signed-in
        /// gamer who may not, fails the third check.
        /// </summary>
        protected bool ForceSignIn( bool forPurchase )
        {
            bool allowOnline = true;
            SignedInGamer primaryGamer = null;
            
            // One pass finds the gamer on the primary controller and also records whether every
            // signed-in gamer may join online sessions.
            foreach( SignedInGamer gamer in Gamer.SignedInGamers )
            {
                if( gamer.PlayerIndex == PrimaryInput.Player )
                {
                    primaryGamer = gamer;
                }
                
                if( !gamer.Privileges.AllowOnlineSessions )
                {
                    allowOnline = false;
                }
            }
            
            if( primaryGamer == null )
            {
                try
                {
                    // Opens a one-pane sign-in that does not require an online profile; if the
                    // guide is already open, the call is skipped and false is returned.
                    Guide.ShowSignIn( 1, false );
                }
                catch( GuideAlreadyVisibleException )
                {
                    //ignore, just loop back
                }
            }
            else if( forPurchase && !primaryGamer.Privileges.AllowPurchaseContent )
            {
                string warning = "The account you are signed in to (" + primaryGamer.Gamertag + ")\nis not allowed to purchase content from Live!\nPlease sign in with a different account.";
                ShowDismissableMessage( warning );
            }
            else if( !forPurchase && !primaryGamer.Privileges.AllowOnlineSessions && NetworkType == NetworkSessionType.PlayerMatch )
            {
                string warning = "The account you are signed in to (" + primaryGamer.Gamertag + ")\nis not allowed to join online sessions.\nPlease sign in with a different account.";
                ShowDismissableMessage( warning );
            }
            else if(!forPurchase && !allowOnline && NetworkType == NetworkSessionType.PlayerMatch )
            {
                string warning = "At least one of the signed in accounts\nis not allowed to join online sessions.\nPlease sign out any non-Gold accounts.";
                ShowDismissableMessage( warning );
            }
            else
            {
                return true;
            }
            
            return false;
        }
        
        /// <summary>
        /// Switches to the session browser before asking it to refresh its list of available games.
        /// </summary>
        protected void ShowFindSessions( )
        {
            if( ForceSignIn( false ) )
            {
                SetActiveMenu( 6 );
                GameSelectMenu.UpdateAvailableGames();
            }
        }

        /// <summary>
        /// Shows the waiting message before constructing the session; the private variant below
        /// differs only in its privacy value.
        /// </summary>
        public void NewPublicNetworkSession( )
        {
            if( ForceSignIn( false ) )
            {
                NetworkSessionType sessionType = NetworkType;
                NetworkGameSession.SessionPrivacy privacy = NetworkGameSession.SessionPrivacy.Public;
                
                lock( MessageLock )
                {
                    Message = new MessageWindow( new Rectangle( 0, 0, 1280, 720 ), "Creating session...", null, null );
                }
                new NetworkGameSession( this, 2, sessionType, privacy );
            }
        }
        
        public void NewPrivateNetworkSession( )
        {
            if( ForceSignIn( false ) )
            {
                NetworkSessionType sessionType = NetworkType;
                NetworkGameSession.SessionPrivacy privacy = NetworkGameSession.SessionPrivacy.Private;
                
                lock( MessageLock )
                {
                    Message = new MessageWindow( new Rectangle( 0, 0, 1280, 720 ), "Creating session...", null, null );
                }
                new NetworkGameSession( this, 2, sessionType, privacy );
            }
        }
        
        /// <summary>
        /// Starts an asynchronous join whose completion arrives in JoinDone, which is why the
        /// message is set under its lock.
        /// </summary>
        public void JoinNetworkSession( AvailableNetworkSession session )
        {
            if( ForceSignIn( false ) )
            {
                lock( MessageLock )
                {
                    Message = new MessageWindow( new Rectangle( 0, 0, 1280, 720 ), "Joining session...", null, null );
                }
                NetworkSessionManager.BeginJoinSession( session, new AsyncCallback( JoinDone ) );
            }
        }
        
        /// <summary>
        /// Wraps the joined session and reuses QuickMatchLookupDone with a non-null session to make
        /// it active and clear the overlay. A join error maps full and not-found to their own text
        /// and everything else to "Unknown error."; exceptions of other types are not caught here.
        /// </summary>
        protected void JoinDone( IAsyncResult result )
        {
            try
            {
                NetworkSession session = NetworkSessionManager.EndJoinSession( result );
                NetworkGameSession game = new NetworkGameSession( this, session );
                
                QuickMatchLookupDone( game );
            }
            catch( NetworkSessionJoinException exception )
            {
                string message;
                if( exception.JoinError == NetworkSessionJoinError.SessionFull )
                {
                    message = "Session full.";
                }
                else if( exception.JoinError == NetworkSessionJoinError.SessionNotFound )
                {
                    message = "Session not found.";
                }
                else
                {
                    message = "Unknown error.";
                }
                
                ShowDismissableMessage( "Unable to join session:\n" + message );
            }
        }
        
        /// <summary>
        /// The trial-end message is cleared first, so a sign-in warning shown by
        /// PurchaseFullVersion is not erased afterwards.
        /// </summary>
        protected void TrialEndPurchase( )
        {
            ClearMessage();
            PurchaseFullVersion();
        }

        /// <summary>
        /// Opens the marketplace for the primary controller only after ForceSignIn confirms a
        /// signed-in account with purchase rights.
        /// </summary>
        protected void PurchaseFullVersion( )
        {
            if( ForceSignIn( true ) )
            {
                Guide.ShowMarketplace( PrimaryInput.Player );
            }
        }
        
        /// <summary>
        /// After the purchase attempt the game returns to the main menu instead of exiting.
        /// </summary>
        protected void PurchaseFullVersionOnExit( )
        {
            PurchaseFullVersion();
            SetActiveMenu( 0 );
        }

        /// <summary>
        /// Switches back to the main menu and disposes any running session under the lock, so
        /// Update and Draw never see a disposed session.
        /// </summary>
        public void ReturnToMainMenu( )
        {
            lock( ActiveGameLock )
            {
                SetActiveMenu( 0 );
                if( ActiveGame != null )
                {
                    ActiveGame.Dispose();
                    ActiveGame = null;
                }
            }
        }
        
        /// <summary>
        /// Replaces any current message with one that OKMenu dismisses through ClearMessage.
        /// Messages built with a null input and menu elsewhere in this class have no dismiss choice
        /// of their own; they are removed by ClearMessage, SessionCreated, QuickMatchLookupDone or
        /// a newer message.
        /// </summary>
        public void ShowDismissableMessage( string message )
        {
            lock( MessageLock )
            {
                Message = new MessageWindow( new Rectangle( 0, 0, 1280, 720 ), message, PrimaryInput, OKMenu );
            }
        }

        /// <summary>
        /// Called from Update only when a session is active in trial mode. It offers the purchase
        /// through TrialEndMenu and disposes the session, so play stops while the offer is shown.
        /// </summary>
        public void TrialCounterEnd( )
        {
            Message = new MessageWindow( new Rectangle( 0, 0, 1280, 720 ), "The trial version only allows sessions to last one minute.\nWould you like to purchase the full version?", PrimaryInput, TrialEndMenu );
            lock( ActiveGameLock )
            {
                ActiveGame.Dispose();
                ActiveGame = null;
            }
        }
        
        public void ClearMessage( )
        {
            lock( MessageLock )
            {
                Message = null;
            }
        }
        
        /// <summary>
        /// Quit, or backing out of the main menu, leads here; Yes then runs CheckExitPurchase,
        /// which shows the purchase offer in trial mode and exits otherwise.
        /// </summary>
        protected void ShowExitConfirmation( )
        {
            SetActiveMenu( 3 );
        }
        
        protected void CheckExitPurchase( )
        {
            if( Guide.IsTrialMode )
            {
                SetActiveMenu( 4 );
            }
            else
            {
                base.Exit();
            }
        }

        /// <summary>
        /// Runs on the game loop from Update. It shows a waiting message, disposes any running
        /// session, and queues the join on the thread pool so that the frame does not wait for it.
        /// </summary>
        protected void AcceptInvite( )
        {
            lock( MessageLock )
            {
                Message = new MessageWindow( new Rectangle( 0, 0, 1280, 720 ), "Accepting invitation...", null, null );
            }
            
            lock( ActiveGameLock )
            {
                if( ActiveGame != null )
                {
                    ActiveGame.Dispose();
                    ActiveGame = null;
                }
                
                System.Threading.ThreadPool.QueueUserWorkItem( ThreadJoinInvited );
            }
        }
        
        /// <summary>
        /// Only records the invite; Update does the work on the next frame.
        /// </summary>
        protected void OnInviteAccepted( object sender, InviteAcceptedEventArgs args )
        {
            JoinInvited = true;
        }
        
        protected void ThreadJoinInvited( object threadContext )
        {
            NetworkSessionManager.BeginJoinInvited( new AsyncCallback( InviteDone ) );
        }
        
        /// <summary>
        /// The session becomes active only if EndJoinInvited succeeds. A
        /// NetworkSessionJoinException shows a dismissable message, and exceptions of other types
        /// are not caught here.
        /// </summary>
        protected void InviteDone( IAsyncResult result )
        {
            NetworkSession session;
            try
            {
                session = NetworkSessionManager.EndJoinInvited( result );
            }
            catch( NetworkSessionJoinException )
            {
                ShowDismissableMessage( "Unable to join session." );
                return;
            }
            
            ClearMessage();
            
            lock( ActiveGameLock )
            {
                ActiveGame = new NetworkGameSession( this, session );
            }
        }
        
        /// <summary>
        /// Advances at most one step per call while X stays held, and releasing X resets to 0. With
        /// X held, the steps are: press Y, release Y, press the left bumper, release it, press Y,
        /// add the right bumper while Y is held, release the right bumper with Y still held, then
        /// release Y. An input that does not match the next step leaves the position unchanged
        /// instead of resetting it.
        /// </summary>
        protected void CheckAdminModeUnlock( )
        {
            GamePadButtons buttons = GamePad.GetState( PlayerIndex.One ).Buttons;
            
            bool buttonX = buttons.X == ButtonState.Pressed;
            bool buttonY = buttons.Y == ButtonState.Pressed;
            bool bumperLeft = buttons.LeftShoulder == ButtonState.Pressed;
            bool bumperRight = buttons.RightShoulder == ButtonState.Pressed;
            
            if( !buttonX )
            {
                // Letting go of X at any point restarts the sequence from the beginning.
                AdminModeUnlockCodePosition = 0;
            }
            else if( AdminModeUnlockCodePosition == 0 && buttonY )
            {
                AdminModeUnlockCodePosition++;
            }
            else if( AdminModeUnlockCodePosition == 1 && !buttonY )
            {
                AdminModeUnlockCodePosition++;
            }
            else if( AdminModeUnlockCodePosition == 2 && bumperLeft )
            {
                AdminModeUnlockCodePosition++;
            }
            else if( AdminModeUnlockCodePosition == 3 && !bumperLeft )
            {
                AdminModeUnlockCodePosition++;
            }
            else if( AdminModeUnlockCodePosition == 4 && buttonY )
            {
                AdminModeUnlockCodePosition++;
            }
            else if( AdminModeUnlockCodePosition == 5 && bumperRight && buttonY )
            {
                AdminModeUnlockCodePosition++;
            }
            else if( AdminModeUnlockCodePosition == 6 && !bumperRight && buttonY )
            {
                AdminModeUnlockCodePosition++;
            }
            else if( AdminModeUnlockCodePosition == 7 && !buttonY )
            {
                // Reaching the last step sets AdminMode. The position stays at 7, and nothing in
                // this method clears the mode again.
                AdminMode = true;
            }
        }
    }
}
