/*
 * Hosts one window that switches between five child controls: the about screen, the game-mode
 * list, the game board, the score table and help. Only one is shown at a time, and each has its
 * own menu. The constructor loads settings, language, embedded images and the help and license
 * HTML. InitializeComponent then builds the menus and child controls and wires their events.
 * Screen changes go through ActivateControl, and CurrentControl and lastActiveControl let About
 * and Help return to the screen they were opened from, with -1 meaning the list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using ZalviMex;
using System.IO;
using System.Reflection;
using System.Drawing.Imaging;

namespace MelteVia
{
	public class MainForm : System.Windows.Forms.Form
	{
		#region Main
		/// <summary>
		/// Application.Run blocks until the form closes or OnMenuExit calls Application.Exit.
		/// </summary>
		public static void Main(string[] args)
		{
			MainForm mf = new MainForm();
			System.Windows.Forms.Application.Run(mf);
		}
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
		#endregion

		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Passed to every DrawImage call in this form, so its colour key applies to the
		/// background, list-row and tiled images alike.
		/// </summary>
		private ImageAttributes ia;

		private ZalviMex.NSAbout nsAbout;
		private ZalviMex.NSList nsList;
		private NSGameField nsGameField;
		private TallaTix tallaTix;
		private ZalviMex.NSHelp nsHelp;

		private Bitmap logoBitmap;

		/// <summary>
		/// The source rectangle always spans the whole bitmap, while the destination is rewritten
		/// for each row so the image stretches over it.
		/// </summary>
		private Bitmap backList;
		private Rectangle backListSrc;
		private Rectangle backListDest;

		private Bitmap backListS;
		private Rectangle backListSSrc;
		private Rectangle backListSDest;

		private Bitmap freeSpace;
		private Bitmap bgImage;


		/// <summary>
		/// Holds an NSControls value, or -1 before the first activation; ActivateControl compares
		/// against it to skip re-activating the screen already shown.
		/// </summary>
		int CurrentControl;
		/// <summary>
		/// The screen to restore when About or Help closes; -1 makes the close handlers fall back
		/// to the list.
		/// </summary>
		int lastActiveControl = -1;

		/// <summary>
		/// Integer screen ids used as the switch cases in ActivateControl, so each value must stay
		/// distinct.
		/// </summary>
		public class NSControls
		{
			public const int About		= 0;
			public const int List		= 1;
			public const int GameField	= 2;
			public const int HighScore	= 3;
			public const int Help		= 4;
		}

		private MainMenu MM;
		private MainMenu GM;
		private MainMenu HSM;
		private string StartText;
		private string StopText;
		private System.Windows.Forms.MenuItem menuStart;
		private System.Windows.Forms.MenuItem menuStop;

		string wantmore = "Want more?";
		string VersionBuild;
		string helpHtml;
		string licenseHtml;

		/// <summary>
		/// Scratch rectangles shared by OnDrawEmptySpace; every call overwrites them before use.
		/// </summary>
		Rectangle srcRect = new Rectangle();
		Rectangle destRect = new Rectangle();

		int repeatCountX;
		int repeatCountY;
		int i,j;

		string strText;
		SizeF sStr;
		float xStr, yStr;
		Pen p = new Pen(Color.White);
		Pen p1 = new Pen(Color.Black);

		SolidBrush sb = new SolidBrush(Color.Black);
		SolidBrush fb = new SolidBrush(Color.Yellow);
		SolidBrush bg = new SolidBrush(Color.White);
		SolidBrush blueBrush = new SolidBrush(Color.Blue);

		Font font = new Font("Verdana",10,FontStyle.Bold);

		public MainForm()
		{
			// Options and language must be set up before anything calls LangItem, which
			// InitializeComponent does for every menu caption.
			MultiLang.Init("meltevia","MelteVia");
			NSOptions.Init("nspairs.cfg");
			string sLang = NSOptions.getStrValue("language");
			// An empty setting means no language was chosen yet, so English is used and written
			// back to the options.
			if (sLang == "") 
			{
				sLang = "English";
				NSOptions.setStrValue("language",sLang);
			};
			MultiLang.SetLanguage(sLang);
			Assembly thisExe = System.Reflection.Assembly.GetExecutingAssembly();
			// Only the Build part of the assembly version is kept; it is handed to the about
			// control.
			VersionBuild = thisExe.GetName().Version.Build.ToString();

			// Resource names are the default namespace plus the file name and must match exactly.
			System.IO.Stream file = thisExe.GetManifestResourceStream("MelteVia.logo01.png");
			logoBitmap = new Bitmap(file);

			file = thisExe.GetManifestResourceStream("MelteVia.listback.png");
			backList = new Bitmap(file);
			backListSrc = new Rectangle();
			backListSrc.X = backListSrc.Y = 0;
			backListSrc.Width = backList.Width;
			backListSrc.Height = backList.Height;
			backListDest = new Rectangle();
			file = thisExe.GetManifestResourceStream("MelteVia.listback_selected.png");
			backListS = new Bitmap(file);
			backListSSrc = new Rectangle();
			backListSSrc.X = backListSSrc.Y = 0;
			backListSSrc.Width = backListS.Width;
			backListSSrc.Height = backListS.Height;
			backListSDest = new Rectangle();

			file = thisExe.GetManifestResourceStream("MelteVia.meltevia.ico");
			Icon = new Icon(file);
			file = thisExe.GetManifestResourceStream("MelteVia.background.png");
			bgImage = new Bitmap(file);

			ia = new ImageAttributes();
			// make background transparent
			ia.SetColorKey(Color.Aquamarine,Color.Aquamarine);


			// Looks for help\<language in lower case>.html beside the executable, for example
			// help\german.html, then help\english.html; if neither exists the placeholder text
			// stays. The {SOFT} token in the file is replaced with the name and version string.
			helpHtml = "Help not found";
			StreamReader helpFile;
			string execdir = Path.GetDirectoryName((Assembly.GetExecutingAssembly().GetModules())[0].FullyQualifiedName);
			string helpdir = execdir + "\\help\\";
			string helpfile = helpdir + (MultiLang.GetLanguage()).ToLower() + ".html";

			if (File.Exists(helpfile))
			{
				helpFile = File.OpenText(helpfile);
				if (helpFile !=null) 
				{   
					helpHtml =helpFile.ReadToEnd();
					helpFile.Close();
					helpHtml = helpHtml.Replace("{SOFT}","NS Pairs 1.01");
				}
			}
			else
			{
				// default
				helpfile = helpdir + "english.html";
				if (File.Exists(helpfile))
				{
					helpFile = File.OpenText(helpfile);
					if (helpFile !=null) 
					{   
						helpHtml =helpFile.ReadToEnd();
						helpFile.Close();
						helpHtml = helpHtml.Replace("{SOFT}","NS Pairs 1.01");
					}
				}
			}

			// Same lookup as for help, but the localized file uses an .htm extension while the
			// English fallback uses .html.
			licenseHtml = "License not found";
			StreamReader licenseFile;
			string licensedir = execdir + "\\license\\";
			string licensefile = licensedir + (MultiLang.GetLanguage()).ToLower() + ".htm";

			if (File.Exists(licensefile))
			{
				licenseFile = File.OpenText(licensefile);
				if (licenseFile !=null) 
				{   
					licenseHtml =licenseFile.ReadToEnd();
					licenseFile.Close();
					licenseHtml = licenseHtml.Replace("{SOFT}","NS Pairs 1.01");
				}
			}
			else
			{
				// default
				licensefile = licensedir + "english.html";
				if (File.Exists(licensefile))
				{
					licenseFile = File.OpenText(licensefile);
					if (licenseFile !=null) 
					{   
						licenseHtml =licenseFile.ReadToEnd();
						licenseFile.Close();
						licenseHtml = licenseHtml.Replace("{SOFT}","NS Pairs 1.01");
					}
				}
			}

			// Runs last because it uses helpHtml, licenseHtml, VersionBuild and logoBitmap, which
			// are all filled above.
			InitializeComponent();
		}
		/// <summary>
		/// Builds three menus: MM for the list (Start plus a submenu), GM with only Stop during a
		/// game, and HSM with OK for the score table. About and Help supply their own LocalMenu.
		/// Outside phone platforms the client area is fixed at 240x298 and cannot be maximised.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			if (NSAbout.Platform != NSAbout.Platforms.PocketPC &&
				NSAbout.Platform != NSAbout.Platforms.SmartPhone) 
			{
				this.ClientSize = new System.Drawing.Size(240, 298);
				this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
				this.MaximizeBox = false;
			};
			this.WindowState = System.Windows.Forms.FormWindowState.Normal;
			this.Text = "NS Pairs 1.01";
			this.Name = "MainForm";

			//----------------
			// HighScore Menu
			//----------------
			HSM = new MainMenu();
			MenuItem menuOK = new MenuItem();
			menuOK.Text = MultiLang.LangItem("ok");
			HSM.MenuItems.Add(menuOK);


			//----------------------
			// Main Menu Definition
			//----------------------
			MM = new MainMenu();

			menuStart = new MenuItem();
			StartText = MultiLang.LangItem("start");
			menuStart.Text = StartText;
			MM.MenuItems.Add(menuStart);

			//----------------------
			// Menu During the game
			//----------------------
			GM = new MainMenu();
			menuStop = new MenuItem();
			StopText = MultiLang.LangItem("stop");
			menuStop.Text = StopText;
			GM.MenuItems.Add(menuStop);
			
			MenuItem menuBase = new MenuItem();
			menuBase.Text = MultiLang.LangItem("menu");
			MM.MenuItems.Add(menuBase);

			MenuItem menuExit = new MenuItem();
			menuExit.Text = MultiLang.LangItem("exit");
			menuBase.MenuItems.Add(menuExit);
			
			MenuItem setsep1 = new MenuItem();
			setsep1.Text = "-";
			menuBase.MenuItems.Add(setsep1);

			MenuItem highscore = new MenuItem();
			highscore.Text = MultiLang.LangItem("highscore");
			menuBase.MenuItems.Add(highscore);

			// About Form
			nsAbout = new NSAbout("33","NS Pairs","1.01",VersionBuild,ref logoBitmap);
			nsAbout.Visible = false;
			nsAbout.AboutClosed +=new NSAbout.AboutClosedHandler(OnAboutClose);
			this.Controls.Add(nsAbout);
			
			MenuItem menuHelp = new MenuItem();
			menuHelp.Text =MultiLang.LangItem("help") + "/" + MultiLang.LangItem("license");
			menuBase.MenuItems.Add(menuHelp);
			
			MenuItem setsep3 = new MenuItem();
			setsep3.Text = "-";
			menuBase.MenuItems.Add(setsep3);

			MenuItem menuAbout = new MenuItem();
			if (!nsAbout.Registered)
			{
				menuAbout.Text = MultiLang.LangItem("about") + "/" + MultiLang.LangItem("register");
			}
			else
			{
				menuAbout.Text = MultiLang.LangItem("about");
			}
			menuBase.MenuItems.Add(menuAbout);
			
			wantmore = MultiLang.LangItem("wantmore");

			// List Form
			nsList = new NSList();
			nsList.Visible = false;
			nsList.OnDrawListItem += new NSList.DrawListItemHandler(OnDrawItem);
			nsList.OnDrawEmptySpace += new NSList.DrawEmptySpaceHandler(OnDrawEmptySpace);
			this.KeyPreview = true;
			this.nsList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.nsList.OnKeyDownExt);
			nsList.OnSelectItem +=new NSList.ItemSelectedHandler(nsList_OnSelectItem);
			this.Controls.Add(nsList);

			// GameField 
			nsGameField = new NSGameField();
			nsGameField.Visible = false;
			this.Controls.Add(nsGameField);
			nsGameField.OnGameOverEvent += new NSGameField.GameOverHandler(OnGameOver);

			//HighScore
			tallaTix = new TallaTix();
			tallaTix.Visible = false;
			this.Controls.Add(tallaTix);

			//Help
			nsHelp = new NSHelp(helpHtml, licenseHtml);
			nsHelp.Visible = false;
			this.Controls.Add(nsHelp);
			nsHelp.HelpClosed += new NSHelp.HelpClosedHandler(OnHelpClose);

			// Handlers
			menuExit.Click += new System.EventHandler(OnMenuExit);
			menuAbout.Click += new System.EventHandler(OnMenuAbout);
			menuStart.Click += new System.EventHandler(OnMenuStart);
			menuStop.Click += new System.EventHandler(OnMenuStop);

			highscore.Click +=new EventHandler(OnHighScore);

			menuOK.Click +=new EventHandler(OnOK);

			menuHelp.Click +=new EventHandler(menuHelp_Click);
			
			this.ResumeLayout();
		}

		/// <summary>
		/// Remembers the current screen so OnHelpClose can return to it.
		/// </summary>
		private void menuHelp_Click(object sender, System.EventArgs e)
		{
			lastActiveControl = CurrentControl;
			ActivateControl(NSControls.Help);
		}

		/// <summary>
		/// A score of -1 returns straight to the list. Any other score opens the score table with
		/// the list as the screen to return to; the table is activated before SetAndShow fills it.
		/// </summary>
		private void OnGameOver(object sender, GameOverArgs e)
		{
			if (e.Score != -1)
			{
				lastActiveControl = NSControls.List;
				ActivateControl(NSControls.HighScore);
				tallaTix.SetAndShow(e.GameType,e.Score.ToString(),e.GameSteps.ToString(),e.GameTime);
			}
			else
			{	
				lastActiveControl = -1;
				ActivateControl(NSControls.List);
			}
		}

		/// <summary>
		/// Always shows the normal-game scores, whatever mode is selected in the list.
		/// </summary>
		private void OnHighScore(object sender, System.EventArgs e)
		{
			lastActiveControl = NSControls.List;
			ActivateControl(NSControls.HighScore);
			tallaTix.ShowScore(ZalviMex.NSList.GameModes.NormalGame);
		}

		private void OnOK(object sender, System.EventArgs e)
		{
			lastActiveControl = -1;
			ActivateControl(NSControls.List);
		}

		/// <summary>
		/// The board is stopped before it is hidden, and lastActiveControl is reset so no later
		/// close handler returns to it.
		/// </summary>
		private void OnMenuStop(object sender, System.EventArgs e)
		{
			lastActiveControl = -1;
			nsGameField.StopEverything();
			ActivateControl(NSControls.List);
		}

		private void OnMenuAbout(object sender, System.EventArgs e)
		{
			// Same return mechanism as for help: OnAboutClose goes back to this screen.
			lastActiveControl = CurrentControl;
			ActivateControl(NSControls.About);
		}

		private void OnMenuExit(object sender, System.EventArgs e)
		{
			// Saves the selected list index so OnLoad can restore it on the next start.
			NSOptions.setIntValue("gamemode",this.nsList.getCurrentItem());
			System.Windows.Forms.Application.Exit();
		}

		/// <summary>
		/// Reactivates the remembered screen, or the list when none was recorded.
		/// </summary>
		private void OnAboutClose(object sender, AboutClosedArgs e)
		{
			if (lastActiveControl == -1)
			{
				ActivateControl(NSControls.List);
			}
			else
			{
				ActivateControl(lastActiveControl);
			}
		}

		/// <summary>
		/// Mirrors OnAboutClose for the help screen.
		/// </summary>
		private void OnHelpClose(object sender, HelpClosedArgs e)
		{
			if (lastActiveControl == -1)
			{
				ActivateControl(NSControls.List);
			}
			else
			{
				ActivateControl(lastActiveControl);
			}
		}

		/// <summary>
		/// Row height is one tenth of the longer side plus one. A 240x320 phone screen gives
		/// 320/10+1 = 33. On other platforms the form's outer Size is used instead of the screen.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			int itemHeight = 0;
	
			this.SuspendLayout();
			
			// With -1 the first ActivateControl hides nothing and never takes its early return.
			CurrentControl = -1;

			if (NSAbout.Platform == NSAbout.Platforms.PocketPC ||
				NSAbout.Platform == NSAbout.Platforms.SmartPhone)
			{
				if (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height > System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width) 
				{																
					itemHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Height;
				}
				else
				{
					itemHeight = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
				}
				itemHeight /= 10;
				itemHeight += 1;
			}
			else
			{
				if ( this.Size.Height > this.Size.Width) 
				{																
					itemHeight = this.Size.Height;
				}
				else
				{
					itemHeight = this.Size.Width;
				}
				itemHeight /= 10;
				itemHeight += 1;
			}

			nsList.Init(itemHeight,NSList.GameModes.GameCount,0,Color.LightGray,false,true);

			int lastgamemode = NSOptions.getIntValue("gamemode");
			nsList.setCurrentItem(lastgamemode);
			
			// An unregistered start shows About first; closing it goes to the list because
			// lastActiveControl is still -1.
			if (!nsAbout.Registered)
			{
				this.ActivateControl(NSControls.About);
			}
			else
			{
				this.ActivateControl(NSControls.List);
			}
			this.ResumeLayout();
		}
		/// <summary>
		/// Hides the current control, clears the menu, then shows the requested one with its menu.
		/// GameField is handed to StartGame, which sets the menu and visibility itself. A request
		/// for the current screen does nothing.
		/// </summary>
		private void ActivateControl(int cntrl)
		{
			if (cntrl == CurrentControl) return;

			switch (CurrentControl)
			{
				case NSControls.About:
					nsAbout.Visible = false;
					break;
				case NSControls.List:
					nsList.Visible = false;
					break;
				case NSControls.GameField:
					nsGameField.Visible = false;
					break;
				case NSControls.HighScore:
					tallaTix.Visible = false;
					break;
				case NSControls.Help:
					nsHelp.Visible = false;
					break;
			}

			// Cleared first so no earlier screen's menu remains when cntrl matches no case below.
			this.Menu = null;

			switch (cntrl)
			{
				case NSControls.About:
					this.Menu = nsAbout.LocalMenu;
					nsAbout.ForceResize();
					nsAbout.Visible = true;
					this.Invalidate();
					break;
				case NSControls.Help:
					this.Menu = nsHelp.LocalMenu;
					nsHelp.ForceResize();
					nsHelp.Visible = true;
					this.Invalidate();
					nsHelp.FocusNow();
					break;
				case NSControls.List:
					this.Menu = MM;
					menuStart.Text = StartText;
					nsList.ForceResize();
					nsList.Visible = true;
					nsList.ForceResize();
					nsList.Focus();
					break;
				case NSControls.HighScore:
					this.Menu = HSM;
					tallaTix.ForceResize();
					tallaTix.Visible = true;
					tallaTix.Focus();
					break;
				case NSControls.GameField:
					StartGame();
					break;
			}
			CurrentControl = cntrl;
		}

		/// <summary>
		/// The list's easy, normal and hard entries map to the board types Smallest, Small and
		/// Normal respectively.
		/// </summary>
		private void StartGame()
		{
			bool gameInitialized = false;
			// The easy, normal and hard items start their boards; any other index shows the list
			// again.
			switch (nsList.getCurrentItem())
			{
				case NSList.GameModes.EasyGame:
					nsGameField.Init(NSGameField.GameTypes.Smallest);
					gameInitialized = true;
					break;
				case NSList.GameModes.NormalGame:
					nsGameField.Init(NSGameField.GameTypes.Small);
					gameInitialized = true;
					break;
				case NSList.GameModes.HardGame:
					nsGameField.Init(NSGameField.GameTypes.Normal);
					gameInitialized = true;
					break;
			}
			
			if (gameInitialized)
			{
				this.Menu = this.GM;
				nsGameField.ForceResize();
				nsGameField.Visible = true;
				nsGameField.Focus();
			}
			else
			{
				this.Menu = MM;
				nsList.ForceResize();
				nsList.Visible = true;
				nsList.Focus();
				menuStart.Text = StartText;
			}
		}

		/// <summary>
		/// The null checks matter because setting ClientSize in InitializeComponent raises a resize
		/// before any child control exists.
		/// </summary>
		protected override void OnResize (EventArgs e)
		{
			base.OnResize (e);
			if (nsAbout != null) 	nsAbout.ForceResize();
			if (nsList != null)		nsList.ForceResize();
			if (nsGameField != null)	nsGameField.ForceResize();
			if (tallaTix != null)	tallaTix.ForceResize();
			if (nsHelp != null)			nsHelp.ForceResize();
		}

		/// <summary>
		/// An index of -1 means nothing is selected. Otherwise the mode is saved and the item
		/// toggles: during a game it returns to the list, and elsewhere it starts a game.
		/// </summary>
		private void OnMenuStart(object sender, System.EventArgs e)
		{
			if (nsList.getCurrentItem() == -1) return;
			NSOptions.setIntValue("gamemode",nsList.getCurrentItem());
			if (CurrentControl == NSControls.GameField)
			{
				this.ActivateControl(NSControls.List);
			}
			else
			{
				ActivateControl(NSControls.GameField);
			}
		}

		/// <summary>
		/// Choosing a list item saves it as the last mode and starts that game at once.
		/// </summary>
		private void nsList_OnSelectItem(object sender, ItemSelectedArgs e)
		{
			NSOptions.setIntValue("gamemode",e.ItemNum);
			ActivateControl(NSControls.GameField);
		}

		/// <summary>
		/// Tiles bgImage into the cached freeSpace bitmap, rebuilding it only when the requested
		/// size changes. With a 64x64 tile and a 240x100 area there are 240/64+1 = 4 columns and
		/// 100/64+1 = 2 rows, which covers 256x128 and is clipped to the bitmap.
		/// </summary>
		private void OnDrawEmptySpace(object sender, DrawEmptySpace e)
		{
			if (freeSpace == null || freeSpace.Height != e.size.Height || freeSpace.Width != e.size.Width)
			{
				Graphics gr;
			
				// The old cache is released before a bitmap of the new size replaces it.
				if (freeSpace != null) freeSpace.Dispose();
				freeSpace = new Bitmap(e.size.Width,e.size.Height);
				gr = Graphics.FromImage(freeSpace);
			
				repeatCountX = e.size.Width/bgImage.Width+1;
				repeatCountY = e.size.Height/bgImage.Height+1;

				srcRect.X = 0;
				srcRect.Y = 0;
				srcRect.Width  = bgImage.Width;
				srcRect.Height = bgImage.Height;
				destRect.Width = bgImage.Width;
				destRect.Height = bgImage.Height;
			
				for (i=0; i<repeatCountX; i++)
				{
					destRect.X = i*bgImage.Width;
					for (j=0; j<repeatCountY; j++)
					{
						destRect.Y = j*bgImage.Height;
						gr.DrawImage(bgImage,destRect,srcRect.X,srcRect.Y,srcRect.Width,srcRect.Height,
							GraphicsUnit.Pixel,ia);
					}
				}
				gr.Dispose();
			}

			// Copies the whole cached bitmap to the top-left of the area.
			srcRect.X = srcRect.Y = 0;
			srcRect.Width = e.size.Width;
			srcRect.Height = e.size.Height;

			e.g.DrawImage(freeSpace,srcRect,srcRect.X,srcRect.Y,srcRect.Width,srcRect.Height,
				GraphicsUnit.Pixel,ia);

			// The two text lines sit half a line height above and below the vertical centre. For a
			// 100-pixel area and 16-pixel text, the tops are at 42-8 = 34 and 42+8 = 50.
			sStr = e.g.MeasureString(wantmore, font);
			xStr = (e.size.Width-sStr.Width)/2;
			yStr = (e.size.Height-sStr.Height)/2-sStr.Height/2;
			e.g.DrawString(wantmore, font, blueBrush, xStr, yStr);
		
			sStr = e.g.MeasureString("www.obrolix.example", font);
			xStr = (e.size.Width-sStr.Width)/2;
			yStr = (e.size.Height-sStr.Height)/2+sStr.Height/2;
			e.g.DrawString("www.obrolix.example", font, blueBrush, xStr, yStr);
		}

		/// <summary>
		/// Stretches the normal or selected row bitmap over the item and centres the mode name on
		/// it. Indexes outside the three game modes draw an empty string.
		/// </summary>
		private void OnDrawItem(object sender, DrawListItem e)
		{
			strText = "";
			if (e.selected)
			{
				backListSDest.X = backListSDest.Y = 0;
				backListSDest.Width = e.size.Width;
				backListSDest.Height = e.size.Height;
				e.g.DrawImage(backListS,backListSDest,backListSSrc.X,backListSSrc.Y,backListSSrc.Width,backListSSrc.Height,
					GraphicsUnit.Pixel,ia);
			}
			else
			{
				backListDest.X = backListDest.Y = 0;
				backListDest.Width = e.size.Width;
				backListDest.Height = e.size.Height;
				e.g.DrawImage(backList,backListDest,backListSrc.X,backListSrc.Y,backListSrc.Width,backListSrc.Height,
					GraphicsUnit.Pixel,ia);
			}

			switch (e.ItemNum)
			{
				case NSList.GameModes.EasyGame:
					strText = MultiLang.LangItem("easy_game");
					break;
				case NSList.GameModes.NormalGame:
					strText = MultiLang.LangItem("normal_game");
					break;
				case NSList.GameModes.HardGame:
					strText = MultiLang.LangItem("hard_game");
					break;
			}

			sStr = e.g.MeasureString(strText, font);
			xStr = (e.size.Width-sStr.Width)/2;
			yStr = (e.size.Height-sStr.Height)/2;
			e.g.DrawString(strText, font, sb, xStr, yStr);
		}

	}
}
