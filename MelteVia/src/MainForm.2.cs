/*
 * Hosts five child screens (about, game-mode list, game field, high scores, help) and shows one at
 * a time through ActivateControl, which hides the current screen, swaps the form's main menu and
 * shows the requested one. The constructor reads the saved language, loads embedded bitmaps and
 * the help HTML, then InitializeComponent builds the menus and child controls from those values;
 * OnLoad sizes the list and picks the first screen. lastActiveControl holds where About, Help or
 * the high-score screen return to, with -1 meaning the list. The list's owner-draw events are
 * painted here with tiled, color-keyed bitmaps.
 */
namespace MelteVia
{
	using System;
	using System.ComponentModel;
	using System.Drawing;
	using System.Drawing.Imaging;
	using System.IO;
	using System.Reflection;
	using System.Windows.Forms;

	using ZalviMex;

	/// <summary>
	/// Summary description for MainForm.
	/// </summary>
	public class MainForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Builds the form and runs the message loop on it until the application exits.
		/// </summary>
		public static void Main(string[] args)
		{
			MainForm f = new MainForm();

			Application.Run(f);
		}

		/// <summary>
		/// Makes Aquamarine pixels transparent; every DrawImage call in this form passes it.
		/// </summary>
		private ImageAttributes     ia;

		private NSAbout             nsAbout;

		private NSList              nsList;

		private NSGameField nsGameField;

		private TallaTix tallaTix;

		private	NSHelp				nsHelp;

		private Font				font = new Font( "Verdana", 10, FontStyle.Bold );

		private Bitmap              logoBitmap;
		private Bitmap              backList;
		private Rectangle           backListSrc;
		private Rectangle           backListDest;

		private Bitmap              backListS;
		private Rectangle           backListSSrc;
		private Rectangle           backListSDest;

		private Bitmap              freeSpace;
		private Bitmap              bgImage;

		/// <summary>
		/// OnLoad resets this to -1 before the first switch, so the first ActivateControl call is
		/// never skipped by its "same control" check.
		/// </summary>
		private int                 CurrentControl   = NSControls.About;
		/// <summary>
		/// Screen to return to when About or Help closes; -1 sends About and Help to the list
		/// instead.
		/// </summary>
		private int                 lastActiveControl = -1;

		private MainMenu            MM;
		private MainMenu            GM;
		private MainMenu            HSM;

		private Rectangle			srcRect  = new Rectangle();
		private Rectangle			destRect = new Rectangle();

		private string				StartText;
		private string				StopText;

		private Pen					p = new Pen(Color.White);
		private Pen					p1 = new Pen(Color.Black);
		private SolidBrush			sb = new SolidBrush(Color.Black);
		private SolidBrush			fb = new SolidBrush(Color.Yellow);
		private SolidBrush			bg = new SolidBrush(Color.White);
		private SolidBrush			blueBrush = new SolidBrush(Color.Blue);

		private MenuItem			menuStart;
		private MenuItem			menuStop;

		private string				VersionBuild;

		private			string		helpHtml;

		/// <summary>
		/// These values are the screen ids used by ActivateControl; OnLoad and OnAboutClose pass
		/// the literals 0 and 1, which equal About and List.
		/// </summary>
		public class NSControls
		{
			public const int About			= 0;
			public const int List			= 1;
			public const int GameField		= 2;
			public const int HighScore		= 3;
			public const int Help			= 4;
		};

		public MainForm()
		{
			MultiLang.Init( "meltevia", "MelteVia");

			NSOptions.Init( "nspairs.cfg" );

			string language = NSOptions.getStrValue( "language" );
			// An empty setting means no language has been saved yet, so English is chosen and
			// written back to the options.
			if( language == "" )
			{
				language = "English";
				NSOptions.setStrValue("language", language );
			}
			MultiLang.SetLanguage( language );

			Assembly assembly = Assembly.GetExecutingAssembly();

			// Only the build part of the assembly version is kept; it is later handed to the about
			// box.
			VersionBuild = assembly.GetName().Version.Build.ToString();

			Stream s;

			s = assembly.GetManifestResourceStream("MelteVia.logo01.png");
			logoBitmap = new Bitmap(s);

			s = assembly.GetManifestResourceStream("MelteVia.listback.png");
			backList = new Bitmap(s);
			backListSrc = new Rectangle();
			backListSrc.Y = 0;
			backListSrc.X = 0;
			backListSrc.Width = backList.Width;
			backListSrc.Height = backList.Height;
			backListDest = new Rectangle();

			s = assembly.GetManifestResourceStream("MelteVia.listback_selected.png");
			backListS = new Bitmap(s);
			backListSSrc = new Rectangle();
			backListSSrc.Y = 0;
			backListSSrc.X = 0;
			backListSSrc.Width = backListS.Width;
			backListSSrc.Height = backListS.Height;
			backListSDest = new Rectangle();

			s = assembly.GetManifestResourceStream("MelteVia.meltevia.ico");
			this.Icon = new System.Drawing.Icon(s);
		
			s = assembly.GetManifestResourceStream("MelteVia.background.png");
			bgImage = new Bitmap(s);

			ia = new ImageAttributes();
			// Low and high keys are the same colour, so only exact Aquamarine is keyed out.
			ia.SetColorKey( Color.Aquamarine, Color.Aquamarine );

			//
			// html help
			//
			helpHtml = "Help not found";
			// Help files live in a "help" folder beside the executable, named after the lowercased
			// current language, e.g. "german.html"; english.html is the fallback and "Help not
			// found" remains if neither file exists.
			string fname = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName) + @"\help\";
			string mylang = fname + ZalviMex.MultiLang.GetLanguage().ToLower() + ".html";
			if(File.Exists(mylang))
			{
				StreamReader sr = File.OpenText(mylang);

				if( sr != null )
				{
					helpHtml = sr.ReadToEnd();
					sr.Close();
				}
			}
			else
			{
				mylang = fname + "english.html";
				if(File.Exists(mylang))
				{
					StreamReader sr = File.OpenText(mylang);

					if( sr != null )
					{
						helpHtml = sr.ReadToEnd();
						sr.Close();
					}
				}
			}

			// Runs last because the about and help controls it creates are given VersionBuild,
			// logoBitmap and helpHtml, which must already be set.
			InitializeComponent();
		}

		private void InitializeComponent() 
		{
			SuspendLayout();

			AutoScaleMode = AutoScaleMode.None;

			if( NSAbout.Platform != NSAbout.PocketPC && NSAbout.Platform != NSAbout.SmartPhone )
			{
				ClientSize = new Size( 240, 298 );
				FormBorderStyle = FormBorderStyle.FixedSingle;
				MaximizeBox = false;
			}
			WindowState = FormWindowState.Normal;
			Text = "NS Pairs 1.0";
			Name = "MainForm";

			//
			// High score menu
			//
			HSM = new MainMenu();

			MenuItem menuTop2 = new MenuItem();
			menuTop2.Text = MultiLang.LangItem("ok");

			HSM.MenuItems.Add( menuTop2 );


			//
			// Start game menu
			//
			MM = new MainMenu();

			menuStart = new MenuItem();
			StartText = ZalviMex.MultiLang.LangItem("start");
			menuStart.Text = StartText;

			MM.MenuItems.Add(menuStart);

			//
			// Stop game menu
			//
			GM = new MainMenu();

			menuStop = new MenuItem();
			StopText = ZalviMex.MultiLang.LangItem("stop");
			menuStop.Text = StopText;

			GM.MenuItems.Add(menuStop);

			MenuItem menuTop = new MenuItem();
			menuTop.Text = MultiLang.LangItem("menu");

			MM.MenuItems.Add(menuTop);

			MenuItem menuExit = new MenuItem();
			menuExit.Text = MultiLang.LangItem("exit");

			menuTop.MenuItems.Add(menuExit);

			MenuItem menuSep1 = new MenuItem();
			menuSep1.Text = "-";

			menuTop.MenuItems.Add(menuSep1);

			MenuItem menuHighScore = new MenuItem();
			menuHighScore.Text = ZalviMex.MultiLang.LangItem("highscore");

			menuTop.MenuItems.Add( menuHighScore );

			nsAbout = new NSAbout( "33", "NS Pairs", "1.0", VersionBuild, ref logoBitmap );
			nsAbout.Visible = false;
			nsAbout.AboutClosed += new NSAbout.AboutClosedHandler(OnAboutClose);
			Controls.Add( nsAbout );

			MenuItem menuHelp = new MenuItem();
			menuHelp.Text = ZalviMex.MultiLang.LangItem("help");

			menuTop.MenuItems.Add( menuHelp );

			MenuItem menuSep = new MenuItem();
			menuSep.Text = "-";

			menuTop.MenuItems.Add( menuSep );
			MenuItem menuAbout = new MenuItem();
			if( nsAbout.Registered == false )
				menuAbout.Text = MultiLang.LangItem("about") + "/" + MultiLang.LangItem("register");
			else
				menuAbout.Text = MultiLang.LangItem("about");
			menuTop.MenuItems.Add(menuAbout);
			
			nsList = new NSList();
			nsList.Visible = false;
			nsList.OnDrawListItem += new NSList.DrawListItemHandler(OnDrawItem);
			nsList.OnDrawEmptySpace += new NSList.DrawEmptySpaceHandler(OnDrawEmptySpace);
			KeyPreview = true;
			nsList.KeyDown += new KeyEventHandler(nsList.OnKeyDownExt);
			Controls.Add(nsList);

			nsGameField = new NSGameField();
			nsGameField.Visible = false;
			Controls.Add(nsGameField);
			nsGameField.OnGameOverEvent += new NSGameField.GameOverHandler(this.OnGameOver);

			tallaTix = new TallaTix();
			tallaTix.Visible = false;
			Controls.Add(tallaTix);

			nsHelp = new NSHelp( helpHtml );
			nsHelp.Visible = false;
			Controls.Add( nsHelp );
			nsHelp.HelpClosed += new NSHelp.HelpClosedHandler(OnHelpClose);

			menuExit.Click		+= new System.EventHandler(OnMenuExit);
			menuAbout.Click		+= new System.EventHandler(OnMenuAbout);
			menuStart.Click		+= new System.EventHandler(OnMenuStart);
			menuStop.Click		+= new System.EventHandler(OnMenuStop);
			menuHighScore.Click += new EventHandler(OnHighScore);
			menuTop2.Click		+= new EventHandler(OnOK);
			menuHelp.Click		+= new EventHandler(menuHelp_Click);

			ResumeLayout();
		}

		private void menuHelp_Click(object sender, EventArgs e)
		{
			// Remembers the screen that was showing so closing help returns to it.
			lastActiveControl = CurrentControl;
			ActivateControl( NSControls.Help );
		}

		/// <summary>
		/// After a game the high-score screen is shown first and then filled with the game's type,
		/// score, steps and time; OK later leads back to the list.
		/// </summary>
		private void OnGameOver(object sender, GameOverArgs e)
		{
			lastActiveControl = NSControls.List;
			ActivateControl(NSControls.HighScore);
			tallaTix.SetAndShow(e.GameType, e.Score.ToString(), e.GameSteps.ToString(), e.GameTime);
		}

		private void OnHighScore(object sender, EventArgs e)
		{
			lastActiveControl = NSControls.List;
			ActivateControl(NSControls.HighScore);
			// Opened from the menu, the table shown is the one for normal mode.
			tallaTix.ShowScore(NSList.NSGameMode.NSNormal);
		}

		private void OnOK(object sender, EventArgs e)
		{
			lastActiveControl = -1;
			ActivateControl(NSControls.List);
		}
		
		/// <summary>
		/// The running game is stopped before the list replaces it.
		/// </summary>
		private void OnMenuStop(object sender, EventArgs e)
		{
			lastActiveControl = -1;

			nsGameField.StopEverything();

			ActivateControl(NSControls.List);
		}

		private void OnMenuAbout(object sender, EventArgs e)
		{
			lastActiveControl = CurrentControl;
			ActivateControl(NSControls.About);
		}

		private void OnMenuExit(object sender, EventArgs e)
		{
			// Saves the selected list item so OnLoad can select the same game mode on the next
			// start.
			NSOptions.setIntValue( "gamemode", nsList.getCurrentItem() );
			Application.Exit();
		}

		/// <summary>
		/// ActivateControl(1) is the list screen.
		/// </summary>
		private void OnAboutClose(object sender, AboutClosedArgs e)
		{
			if( lastActiveControl == -1 )
				ActivateControl(1);
			else
				ActivateControl( lastActiveControl );
		}

		private void OnHelpClose(object sender, HelpClosedArgs e)
		{
			if(lastActiveControl == -1 )
				ActivateControl( NSControls.List );
			else
				ActivateControl( lastActiveControl );
		}

		protected override void OnLoad(EventArgs e)
		{
			int max = 0;
			SuspendLayout();

			// Clears the initial About value so ActivateControl(0) below actually shows the about
			// box.
			CurrentControl = -1;
			if( NSAbout.Platform == NSAbout.PocketPC || NSAbout.Platform == NSAbout.SmartPhone )
			{
				if( Screen.PrimaryScreen.Bounds.Height > Screen.PrimaryScreen.Bounds.Width )
				{
					max = Screen.PrimaryScreen.Bounds.Height;
				}
				else
				{
					max = Screen.PrimaryScreen.Bounds.Width;
				}

				// The longer side divided by ten plus one, e.g. a 240x320 screen gives 320 / 10 +
				// 1 = 33; this becomes the first argument of nsList.Init.
				max = max / 10 + 1;
			}
			else
				//
				// platform == WIN32
				//
			{
				// On desktop the outer form size is used, which is set in InitializeComponent.
				if( this.Size.Height > this.Size.Width )
				{
					max = this.Size.Height;
				}
				else
				{
					max = this.Size.Width;
				}

				max = max / 10 + 1;
			}
			//
			// Height == Width
			//
			nsList.Init( max, 3, 0, Color.LightGray, false, true );

			// Restores the mode saved by OnMenuExit or OnMenuStart.
			int gm = NSOptions.getIntValue("gamemode");
			nsList.setCurrentItem( gm );

			// Unregistered copies open on the about screen; registered ones go straight to the
			// list.
			if( nsAbout.Registered == false )
				ActivateControl(0);
			else
				ActivateControl(1);

			ResumeLayout();
		}

		private void ActivateControl( int cntrl )
		{
			// Re-selecting the visible screen does nothing, so it is not hidden and re-shown.
			if( cntrl == CurrentControl )
				return;

			switch( CurrentControl )
			{
				case NSControls.About :
					nsAbout.Visible = false;
					break;

				case NSControls.List :
					nsList.Visible = false;
					break;

				case NSControls.GameField :
					nsGameField.Visible = false;
					break;
				
				case NSControls.HighScore :
					tallaTix.Visible = false;
					break;

				case NSControls.Help :
					nsHelp.Visible = false;
					break;
			}

			// The old screen's menu is removed before the new screen's menu is set.
			Menu = null;

			switch( cntrl )
			{
				case NSControls.About :
					Menu = nsAbout.LocalMenu;
					nsAbout.ForceResize();
					nsAbout.Visible = true;
					Invalidate();

					break;

				case NSControls.Help :
					Menu = nsHelp.LocalMenu;
					nsHelp.ForceResize();
					nsHelp.Visible = true;
					Invalidate();
					// Focus is given after the control is visible.
					nsHelp.FocusNow();
					break;

				case NSControls.List :
					Menu = MM;
					menuStart.Text = StartText;
					nsList.ForceResize();
					nsList.Visible = true;
					nsList.Focus();
					Invalidate();
					break;

				// Unlike the other screens, no Invalidate is called here.
				case NSControls.HighScore :
					Menu = HSM;
					tallaTix.ForceResize();
					tallaTix.Visible = true;
					tallaTix.Focus();
					break;

				// StartGame chooses the menu and visibility itself, falling back to the list when
				// no mode matches.
				case NSControls.GameField :
					StartGame();
					break;
			}

			CurrentControl = cntrl;
		}

		private void StartGame()
		{
			bool start = false;

			// List items 0, 1 and 2 map to easy, normal and hard; any other index leaves start
			// false.
			switch( nsList.getCurrentItem() )
			{
				case 0 :
					//
					// Easy
					//
					nsGameField.Init( NSList.NSGameMode.NSEasy );
					start = true;
					break;

				case 1 :
					//
					// Normal
					//
					nsGameField.Init( NSList.NSGameMode.NSNormal);
					start = true;
					break;

				case 2 :
					//
					// Hard
					//
					nsGameField.Init( NSList.NSGameMode.NSHard );
					start = true;
					break;
			}

			if( start == true )
			{
				Menu = GM;
				nsGameField.ForceResize();
				nsGameField.Visible = true;
				nsGameField.Focus();
			}
			else
			{
				Menu = MM;
				nsList.ForceResize();
				nsList.Visible = true;
				nsList.Focus();
				menuStart.Text = StartText;
			}
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize(e);
		    //
			// Sometimes we are called before we are created :(
			// 

			if( nsAbout != null )
				nsAbout.ForceResize(); 

			if( nsList != null )
				nsList.ForceResize();

			if( nsGameField != null )
				nsGameField.ForceResize();

			if( tallaTix != null )
				tallaTix.ForceResize();

			if( nsHelp != null )
				nsHelp.ForceResize();
		}

		private void OnMenuStart(object sender, System.EventArgs e)
		{
			// -1 means no list item is selected, so the click is ignored.
			if( nsList.getCurrentItem() == -1 )
				return;

			NSOptions.setIntValue( "gamemode", nsList.getCurrentItem() );

			// The start item works as a toggle: during a game it returns to the list, otherwise it
			// starts a game.
			if( CurrentControl == NSControls.GameField)
			{
				ActivateControl( NSControls.List );
			}
			else
			{
				ActivateControl( NSControls.GameField );
			}
		}

		/// <summary>
		/// Shared loop state for OnDrawEmptySpace.
		/// </summary>
		int repeatCountX;
		int repeatCountY;
		int i;
		int j;

		private void OnDrawEmptySpace( object sender, DrawEmptySpace e )
		{
			// The tiled background is cached in freeSpace and rebuilt only when the empty area
			// changes size.
			if( freeSpace == null || 
				freeSpace.Height != e.size.Height || 
				freeSpace.Width != e.size.Width)
			{
				if( freeSpace != null ) freeSpace.Dispose();
				freeSpace = new Bitmap( e.size.Width, e.size.Height );
				Graphics graphics = Graphics.FromImage( freeSpace );

				// One extra tile per axis covers the remainder, e.g. a 240x100 area with a 64x64
				// tile needs 240 / 64 + 1 = 4 by 100 / 64 + 1 = 2 tiles; the overflow is clipped
				// by the bitmap's edge.
				repeatCountX = e.size.Width / bgImage.Width + 1;
				repeatCountY = e.size.Height / bgImage.Height + 1;
		
				srcRect.X = 0;
				srcRect.Y = 0;
				srcRect.Width = bgImage.Width;
				srcRect.Height = bgImage.Height;

				destRect.Width = bgImage.Width;
				destRect.Height = bgImage.Height;

				for( i=0; i < repeatCountX; i++ )
				{
					destRect.X = i * bgImage.Width;
					for( j=0; j < repeatCountY; j++ )
					{
						destRect.Y = j * bgImage.Height;

						graphics.DrawImage( bgImage, destRect ,
							srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height,
							GraphicsUnit.Pixel, ia);
					}
				}

				graphics.Dispose();
			}

			// srcRect is reused to copy the cached bitmap unscaled to the top-left of the empty
			// area.
			srcRect.X = srcRect.Y = 0;
			srcRect.Width = e.size.Width;
			srcRect.Height = e.size.Height;

			e.g.DrawImage( freeSpace, srcRect,
				srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height,
				GraphicsUnit.Pixel, ia);

			sStr = e.g.MeasureString( "www.pairsgame.example", font );
			// Centers the text: x is half of the width left over after the measured text width.
			xStr = (e.size.Width - sStr.Width)/2;
			yStr = (e.size.Height - sStr.Height)/2;

			e.g.DrawString( "www.pairsgame.example", font, blueBrush, xStr, yStr );
		}

		string strText = "";
		SizeF sStr;

		float xStr;
		float yStr;

		//
		// ITEMS
		//
		private void OnDrawItem( object sender, DrawListItem e )
		{
			// Cleared so an item number outside 0 to 2 draws an empty label.
			strText = "";

			// Selected items use the highlighted bitmap; both are stretched from their full source
			// size to the item's size.
			if( e.selected == true )
			{
				backListSDest.Y = 0;
				backListSDest.X = 0;
				backListSDest.Width = e.size.Width;
				backListSDest.Height = e.size.Height;

				e.g.DrawImage(backListS, backListSDest, 
					backListSSrc.X,
					backListSSrc.Y,
					backListSSrc.Width,
					backListSSrc.Height,
					GraphicsUnit.Pixel, ia );
			}
			else
			{
				backListDest.Y = 0;
				backListDest.X = 0;
				backListDest.Width = e.size.Width;
				backListDest.Height = e.size.Height;

				e.g.DrawImage(backList, backListDest, 
					backListSrc.X,
					backListSrc.Y,
					backListSrc.Width,
					backListSrc.Height,
					GraphicsUnit.Pixel, ia );
			}

			switch(e.ItemNum)
			{
				case 0 :
					strText = MultiLang.LangItem("easy_game");
					break;

				case 1 :
					strText = MultiLang.LangItem("normal_game");
					break;

				case 2:
					strText = MultiLang.LangItem("hard_game");
					break;
			}

			// The label is centered in the item the same way as the text in the empty area.
			sStr = e.g.MeasureString( strText, font );
			xStr = (e.size.Width - sStr.Width)/2;
			yStr = (e.size.Height - sStr.Height)/2;

			e.g.DrawString( strText, font, sb, xStr, yStr );
		}

		/// <summary>
		/// Only the components container is disposed here.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		private System.ComponentModel.IContainer components = null;
	}
}
