/*
 * Shows an about panel for the program and handles its offline registration. The constructor reads
 * or creates a per-application four-character registration code in the current user's registry,
 * builds every child control and three menus, and leaves the control hidden. The host must add it
 * to a form, call ForceResize to lay it out and install LocalMenu. Menu handlers then swap the
 * parent form's menu and switch between the about view, the code entry view and a full-size
 * picture overlay. Registration succeeds when the typed code equals a value derived digit by digit
 * from the registration code; that value is stored and checked again on every read of Registered,
 * and closing is reported through AboutClosed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;

namespace ZalviMex
{
	/// <summary>
	/// Summary description for NSAbout.
	/// </summary>
	public class NSAbout : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// These parts are joined with the application name into RegKey, so each application keeps
		/// its own registration and authorization values.
		/// </summary>
		const string userRoot = "HKEY_CURRENT_USER";
		const string subkey = @"Software\Obrolix Software";
		const string keyRegCode = "RegCode";
		const string keyAuthCode = "AuthCode";

		string	AppCode;
		string	AppName;
		string 	AppVersion;
		Bitmap	ProgramLogo;
		Bitmap	NSLogo;
		Bitmap  ads;

		MainMenu	MenuAbout;
		MainMenu	MenuRegistration;
		MainMenu	MenuInformation;

		Rectangle	paintArea;

		string		registerString;
		string		unregisterString;
		string		labelUp1;
		string		labelUp2;

		/// <summary>
		/// ActivateMode is the only method that changes this after construction, and it ignores
		/// calls that ask for the mode already in force.
		/// </summary>
		bool		Mode;			//0 - about mode, 1 - register mode

		private Label labelUp;
		private PictureBox NSLogoBox;
		private Label PGMName;
		private Label NSCopyright;
		private Label NSLink;
		private Label RegLabel;
		private Label AuthLabel;
		private PictureBox PGMLogoBox;
		private string AppRegCode;
		private string RegKey;

		private MenuItem menuRegister;
		private MenuItem menuInfo;
		private PictureBox pBox;
		private NSRegCode UCregCode;
		private Panel pan;

		[DllImport("coredll.dll")]
		private static extern bool SystemParametersInfo(
			uint uiAction,
			uint uiParam,
			StringBuilder pvParam,
			uint fWinIni);

		private ImageAttributes ia = new ImageAttributes();

		/// <summary>
		/// logo may be null, in which case no program logo box is created and ForceResize uses its
		/// layout without one; vBuild only appears in the name label.
		/// </summary>
		public NSAbout(string appCode, string appName, string appVersion, string vBuild, ref Bitmap logo)
		{
			AppName = appName;
			AppVersion = appVersion;
			AppCode = appCode;

			RegKey = userRoot + @"\" + subkey + @"\" + appName;

			// Registry.GetValue returns the given default when the value is missing and null when
			// the key itself is missing, so both cases are tested.
			AppRegCode = (string)Registry.GetValue(RegKey, keyRegCode, "not_found");
			if (AppRegCode == "not_found" || AppRegCode == null)
			{				
				Random r = new Random();
				// The new code is appCode followed by two random digits, e.g. appCode "12" gives
				// something like "1207"; Registered and getAuthCode accept only four characters,
				// so this works only with a two-character appCode.
				Registry.SetValue(RegKey, keyRegCode, appCode + r.Next(0,10).ToString() + r.Next(0,10).ToString());				
				// Reading back confirms the write took effect; if it still fails, a message is
				// shown and the application exits.
				AppRegCode = (string)Registry.GetValue(RegKey, keyRegCode, "not_found");
				if (AppRegCode == "not_found" || AppRegCode == null)
				{
					System.Windows.Forms.MessageBox.Show("Fatal error in registration module");
					System.Windows.Forms.Application.Exit();
				}
			}

			MenuAbout = new MainMenu();
			MenuRegistration = new MainMenu();

			Assembly caller = Assembly.GetExecutingAssembly();
			Stream data = caller.GetManifestResourceStream("ZalviMex.logo.png");
			NSLogo = new Bitmap(data);
			NSLogoBox = new PictureBox();

			// On Pocket PC or Smartphone screens wider than 320 pixels the box is twice the bitmap
			// size, and StretchImage scales the image up to fill it.
			if (Screen.PrimaryScreen.Bounds.Width > 320 && (Platform == Platforms.PocketPC || Platform == Platforms.SmartPhone))
			{
				NSLogoBox.Size = new Size(NSLogo.Width*2, NSLogo.Height*2);
			}
			else
			{
				NSLogoBox.Size = new Size(NSLogo.Width, NSLogo.Height);
			}

			NSLogoBox.SizeMode = PictureBoxSizeMode.StretchImage;
			NSLogoBox.Image = NSLogo;

			this.Controls.Add(NSLogoBox);

			// The path is relative; when the file is absent, a blank 240 by 320 bitmap lets the
			// info overlay still show something in the same ratio OnInfoMenu uses.
			if (File.Exists("ads.png"))
			{
				ads = new Bitmap("ads.png");
			}
			else
			{
				ads = new Bitmap(240,320);
			}
			pBox = new PictureBox();
			
			pBox.Image = ads;
			pBox.Visible = false;
			pBox.SizeMode = PictureBoxSizeMode.StretchImage;
			this.Controls.Add(pBox);

			// In info view this white panel covers the whole control behind the picture, so the
			// about controls do not show at its sides.
			pan = new Panel();
			pan.BackColor = Color.White;
			pan.Visible = false;
			this.Controls.Add(pan);

			PGMName = new Label();

			PGMName.Text = appName + " " + appVersion + "\nBuild: " + vBuild;
			switch(Platform)
			{
				case Platforms.PocketPC:
					PGMName.Text += "\nPlatform: Pocket PC";
					break;
				case Platforms.SmartPhone:
					PGMName.Text += "\nPlatform: Smartphone";
					break;
				case Platforms.Desktop:
					PGMName.Text += "\nPlatform: PC";
					break;
				case Platforms.Unknown:
					PGMName.Text += "\nPlatform: Unknown";
					break;
			}
			
			PGMName.Font = new Font ("Verdana", 10.0f, FontStyle.Bold);
			this.Controls.Add(PGMName);

			NSCopyright = new Label();
			NSCopyright.ForeColor = Color.Gray;
			NSCopyright.Text = "Obrolix Software \n© 2004 - " + System.DateTime.Now.Year.ToString();
			NSCopyright.Font = new Font (NSCopyright.Font.Name, NSCopyright.Font.Size, FontStyle.Bold);
			this.Controls.Add(NSCopyright);

			NSLink = new Label();
			NSLink.Text = "www.obrolix.com";
			NSLink.Font = new Font (NSLink.Font.Name, NSLink.Font.Size, FontStyle.Bold);
			NSLink.ForeColor = Color.Blue;
			
			this.Controls.Add(NSLink);

			RegLabel = new Label();
			RegLabel.Font = new Font(RegLabel.Font.Name, RegLabel.Font.Size, FontStyle.Bold);
			RegLabel.TextAlign = ContentAlignment.TopCenter;
			this.Controls.Add(RegLabel);
			
			// The text and colour come from Registered; this is repeated in ForceResize and after
			// a successful registration.
			TuneRegStr(ref RegLabel);

			ProgramLogo = logo;

			if (ProgramLogo != null)
			{
				PGMLogoBox = new PictureBox();

				if (Screen.PrimaryScreen.Bounds.Width > 320 && (Platform == Platforms.PocketPC || Platform == Platforms.SmartPhone))
				{
					PGMLogoBox.Size = new Size(ProgramLogo.Width*2, ProgramLogo.Height*2);
				}
				else
				{
					PGMLogoBox.Size = new Size(ProgramLogo.Width, ProgramLogo.Height);
				}

				PGMLogoBox.SizeMode = PictureBoxSizeMode.StretchImage;
				PGMLogoBox.Image = ProgramLogo;

				this.Controls.Add(PGMLogoBox);
			}
			
			// Each text falls back to English when MultiLang returns an empty string.
			registerString = MultiLang.LangItem("registered");
			if (registerString == "") registerString = "Registered";

			unregisterString = MultiLang.LangItem("unregistered");
			if (unregisterString == "") unregisterString = "Unregistered";

			labelUp1 = MultiLang.LangItem("enter_code");
			if (labelUp1 == "") labelUp1 = "Enter authorization code";

			labelUp2 = MultiLang.LangItem("failed_code");
			if (labelUp2 == "") labelUp2 = "Failed to authorize, try again";
			
			MenuItem itemOk;
			itemOk = new MenuItem ();
			itemOk.Text = MultiLang.LangItem("ok");
			if (itemOk.Text == "") itemOk.Text = "OK";
			
			menuInfo = new MenuItem();
			menuInfo.Text = MultiLang.LangItem("info");
			if (menuInfo.Text == "") menuInfo.Text = "Info";
			
			MenuAbout.MenuItems.Add(itemOk);

			// Unregistered users get a Register item and registered users an Info item; OnRegOk
			// replaces Register with Info once a code is accepted.
			if (!Registered)
			{
				menuRegister = new MenuItem();
				menuRegister.Text = MultiLang.LangItem("register");
				if (menuRegister.Text == "") menuRegister.Text = "Register";

				MenuAbout.MenuItems.Add(menuRegister);
				menuRegister.Click += new EventHandler (OnRegMenu);
			}
			else
			{
				MenuAbout.MenuItems.Add(menuInfo);
				menuInfo.Click += new EventHandler(OnInfoMenu);
			}
			
			
			MenuItem itemReg;
			itemReg = new MenuItem ();
			itemReg.Text = itemOk.Text;
			MenuRegistration.MenuItems.Add(itemReg);

			MenuItem itemRegCancel;
			itemRegCancel = new MenuItem();
			itemRegCancel.Text = "Cancel";
			MenuRegistration.MenuItems.Add(itemRegCancel);

			MenuInformation = new MainMenu();
			MenuItem itemInfo;
			itemInfo = new MenuItem();
			itemInfo.Text = itemOk.Text;
			MenuInformation.MenuItems.Add(itemInfo);


			itemOk.Click += new EventHandler(OnOkClicked);
			itemReg.Click += new EventHandler(OnRegOk);
			itemInfo.Click += new EventHandler(OnInfoOk);
			itemRegCancel.Click += new EventHandler (OnRegCancel);


			// The control stays hidden until the host shows it.
			this.Visible = false;
			paintArea = new Rectangle();
			Mode = false;
			this.BackColor = Color.White;

			labelUp = new Label();
			labelUp.Visible = false;
			labelUp.TextAlign = ContentAlignment.TopCenter;
			string authcode = MultiLang.LangItem("get_auth");
			if (authcode == "") authcode = "To get authorization code visit";
			string reg_reg = MultiLang.LangItem("your_reg");
			if (reg_reg == "") reg_reg = "Your registration code:";
			// The registration code is shown here so the user can quote it when asking for an
			// authorization code.
			labelUp.Text = authcode +"\nwww.obrolix.com/register\n"+reg_reg+" " + AppRegCode;
			this.Controls.Add(labelUp);

			AuthLabel = new Label();
			AuthLabel.Visible = false;
			AuthLabel.TextAlign = ContentAlignment.TopCenter;
			AuthLabel.Text = labelUp1;
			this.Controls.Add(AuthLabel);

			UCregCode = new NSRegCode();
			UCregCode.Visible = false;
			this.Controls.Add(UCregCode);
		}

		

		/// <summary>
		/// On a match the code is stored, the menu item swapped and the about view restored; on a
		/// mismatch a red message appears, the entry resets to "0000" and ForceResize lays
		/// everything out again from the parent size.
		/// </summary>
		private void OnRegOk(object sender, EventArgs e)
		{
			string authCode = getAuthCode(AppRegCode);
			if (authCode == UCregCode.Text)
			{
                Registry.SetValue(RegKey, keyAuthCode, authCode);
				MenuAbout.MenuItems.Remove(menuRegister);
				MenuAbout.MenuItems.Add(menuInfo);
				// The constructor attached no Click handler to menuInfo on the unregistered path,
				// so attaching it here gives the item exactly one handler.
				menuInfo.Click += new EventHandler(OnInfoMenu);
				this.SuspendLayout();
				ActivateMode(false);
				((Form)this.Parent).Menu = MenuAbout;
				TuneRegStr(ref RegLabel);
				this.ResumeLayout();

			}
			else
			{
				AuthLabel.Text = labelUp2;
				AuthLabel.ForeColor = Color.Red;
				UCregCode.Text = "0000";
				ForceResize();
			}
		}

		/// <summary>
		/// Because of the early return, a repeated call does not reset the prompt, so a failure
		/// message stays until the view is left.
		/// </summary>
		private void ActivateMode(bool mode)
		{
			if (Mode == mode) return;
			Mode = mode;

			if (!mode)
			{
				labelUp.Visible = false;
				AuthLabel.Visible = false;
				NSLogoBox.Visible = true;
				if (PGMLogoBox != null) PGMLogoBox.Visible = true;
				PGMName.Visible = true;
				NSCopyright.Visible = true;
				NSLink.Visible = true;
				RegLabel.Visible = true;
				UCregCode.Visible = false;
			}
			else
			{
				labelUp.Visible = true;
				AuthLabel.Visible = true;
				NSLogoBox.Visible = false;
				if (PGMLogoBox != null) PGMLogoBox.Visible = false;

				PGMName.Visible = false;
				NSCopyright.Visible = false;
				NSLink.Visible = false;
				RegLabel.Visible = false;
				UCregCode.Visible = true;
				// Entering code view always restores the black default prompt, clearing a red
				// failure message left from an earlier attempt.
				AuthLabel.Text = labelUp1;
				AuthLabel.ForeColor = Color.Black;
			}
		}


		/// <summary>
		/// This and the other menu handlers assume the direct parent is a Form; the cast throws
		/// InvalidCastException otherwise.
		/// </summary>
		private void OnRegCancel(object sender, EventArgs e)
		{
			this.SuspendLayout();
			ActivateMode(false);
			((Form)this.Parent).Menu = MenuAbout;
			this.ResumeLayout();
		}

		private void OnInfoOk(object sender, EventArgs e)
		{
			this.SuspendLayout();
			pBox.Visible = false;
			pan.Visible = false;
			pan.SendToBack();
			pBox.SendToBack();
			pBox.Focus();
			pBox.BackColor = Color.White;
			((Form)this.Parent).Menu = MenuAbout;
			this.ResumeLayout();
		}

		private void OnRegMenu(object sender, EventArgs e)
		{
			this.SuspendLayout();
			ActivateMode(true);
			((Form)this.Parent).Menu = MenuRegistration;
			AuthLabel.BringToFront();
			UCregCode.BringToFront();
			UCregCode.Focus();

			this.ResumeLayout();
		}

		/// <summary>
		/// In landscape the picture keeps a 240:320 ratio of the height and is centred, e.g. a 320
		/// by 240 client gives w = 180 and x = 70; in portrait it takes the full width and is
		/// stretched to the height.
		/// </summary>
		private void OnInfoMenu(object sender, EventArgs e)
		{
			this.SuspendLayout();
			((Form)this.Parent).Menu = MenuInformation;
			int w;
			int x;

			if (this.ClientSize.Height < this.ClientSize.Width)
			{
				w = this.ClientSize.Height * 240 / 320;
				x = (this.ClientSize.Width - w)/2;
			}
			else
			{
				w = this.ClientSize.Width; 
				x = 0;
			}

			pBox.Size = new Size(w, this.ClientSize.Height);
			pBox.Location = new Point(x, 0);

			pBox.SizeMode = PictureBoxSizeMode.StretchImage;
			pBox.Visible = true;

			pan.Size = new Size(this.ClientSize.Width, this.ClientSize.Height);
			pan.Location = new Point(0,0);
			pan.Visible = true;
			pan.BackColor = Color.White;
			// The panel is raised first and the picture after it, so the picture ends up on top of
			// the white background.
			pan.BringToFront();

			pBox.BringToFront();
			this.ResumeLayout();
		}

		/// <summary>
		/// Only the event is raised; the host decides whether to hide or dispose the control.
		/// </summary>
		private void OnOkClicked(object sender, EventArgs e)
		{
			OnAboutClosed();
		}

		/// <summary>
		/// The host should install this as its form menu when showing the control; the handlers
		/// switch the form back to this same object.
		/// </summary>
		public MainMenu LocalMenu
		{
			get { return MenuAbout;}
		}

		private void TuneRegStr(ref Label reg)
		{
			if (!Registered)
			{
				reg.Text = unregisterString;
				reg.ForeColor = Color.Red;
			}
			else
			{
				reg.Text = registerString;
				reg.ForeColor = Color.Green;
			}
		}

		/// <summary>
		/// Needs Parent to be set, since the control takes its parent's full client area; the
		/// company logo is anchored to the bottom left and the other controls are placed around it.
		/// </summary>
		public void ForceResize()
		{
			this.Location = new Point(0,0);
			this.ClientSize = new Size(this.Parent.ClientSize.Width, this.Parent.ClientSize.Height);
			paintArea.X = 0; paintArea.Y = 0;
			paintArea.Width = this.ClientSize.Width; paintArea.Height = this.ClientSize.Height;

			labelUp.Size = new Size(paintArea.Width-10,80);
			labelUp.Location = new Point(5,5);
			AuthLabel.Location = new Point(5,labelUp.Location.Y+labelUp.Size.Height);

			AuthLabel.Size = new Size(paintArea.Width-10,AuthLabel.Size.Height+1);

			AuthLabel.BringToFront();

			NSLogoBox.Location = new Point(5,paintArea.Height-5-NSLogoBox.Size.Height);
			NSCopyright.Size = new Size(paintArea.Width-10-NSLogoBox.Width,NSLogoBox.Size.Height);
			NSCopyright.Location = new Point(10+NSLogoBox.Size.Width, NSLogoBox.Location.Y);
			NSLink.Size = new Size(paintArea.Width-10-NSLogoBox.Size.Width, NSLogoBox.Size.Height/3);
			NSLink.Location = new Point(10+NSLogoBox.Size.Width, NSLogoBox.Location.Y+NSLogoBox.Size.Height - NSLink.Size.Height);
			NSLink.BringToFront();

			int width,height;

			if (paintArea.Height > paintArea.Width)
				width = paintArea.Width - 40; 
			else width = paintArea.Height - 40;

			// The width is rounded down to a multiple of 4 and widened by 8, e.g. a 240 by 294
			// area gives 200, then 208, and a height of 69.
			width = (width / 4) * 4 + 8;
			height = width/3;

			UCregCode.Location = new Point((paintArea.Width - width) / 2, AuthLabel.Location.Y + AuthLabel.Height);

			UCregCode.Size = new Size(width, height);
			UCregCode.BringToFront();
			// With a program logo, the logo and name form the top row and the status label fills
			// the space down to the company logo; without one, the name gets a 20-pixel strip with
			// the status label below it.
			if (PGMLogoBox != null)
			{
				PGMLogoBox.Location = new Point(5,5);
				PGMName.Size = new Size(paintArea.Width-15-PGMLogoBox.Width,PGMLogoBox.Size.Height-3);
				PGMName.Location = new Point(10+PGMLogoBox.Width, PGMLogoBox.Location.Y+3);
				RegLabel.Location = new Point(5,PGMLogoBox.Location.Y+PGMLogoBox.Height+5);
				RegLabel.Size = new Size(paintArea.Width-10,NSLogoBox.Location.Y-RegLabel.Location.Y);
			} else
			{
				PGMName.Size = new Size(paintArea.Width-10,20);
				PGMName.Location = new Point(5, 8);
				RegLabel.Size = new Size(paintArea.Width-10,RegLabel.Height);
				RegLabel.Location = new Point(5,PGMName.Location.Y+PGMName.Height+5);
			}
			TuneRegStr(ref RegLabel);
		}

		/// <summary>
		/// Nothing is cached: both registry values are read on every access, and the stored
		/// authorization code is compared with the one derived from AppRegCode as it was read in
		/// the constructor.
		/// </summary>
		public bool Registered
		{
			get
			{
				string appreg, auth;
				string regcode = null;
				regcode = (string)Registry.GetValue(RegKey, keyRegCode,"not_found");
				if (regcode == null || regcode == "" || regcode.Length != 4) 
					return false;
				else
				{
					appreg = (string)Registry.GetValue(RegKey, keyAuthCode,"not_found");
					// The default "not_found" is longer than four characters, so a missing value
					// also fails the length test.
					if (appreg == null || appreg == "not_found" || appreg == "" || appreg.Length != 4)
					{
						return false;
					}
					else
					{
						auth = null;
						auth = getAuthCode(AppRegCode);
						if (auth == appreg) return true; else return false;
					}
				}
			}
		}

		public delegate void AboutClosedHandler(object sender, AboutClosedArgs e);

		public event AboutClosedHandler AboutClosed;

		/// <summary>
		/// Copying the delegate to a local first means a handler removed between the test and the
		/// call cannot cause a null invocation.
		/// </summary>
		protected virtual void OnAboutClosed()
		{
			AboutClosedArgs args = new AboutClosedArgs();
			AboutClosedHandler handler = AboutClosed;
			if (handler != null)
				handler(this, args);			
		}
		/// <summary>
		/// Each output digit is the last digit of a*b+a+b for a pair of neighbouring input digits,
		/// with the last digit paired with the first, e.g. "1234" gives 5, 11, 19, 9 and so "5199";
		/// any length other than 4 returns "Err", and a non-digit character makes Convert.ToInt32
		/// throw FormatException.
		/// </summary>
		private string getAuthCode(string regCode)
		{
			string authCode = "";
			if (regCode.Length != 4)
				return "Err";
			int a = Convert.ToInt32(regCode[0].ToString());
			int b = Convert.ToInt32(regCode[1].ToString());
			int v = a * b + a + b;
			string tmp = v.ToString();
			authCode += tmp[tmp.Length-1].ToString();

			a = Convert.ToInt32(regCode[1].ToString());
			b = Convert.ToInt32(regCode[2].ToString());
			v = a * b + a + b;
			tmp = v.ToString();
			authCode += tmp[tmp.Length-1].ToString();

			a = Convert.ToInt32(regCode[2].ToString());
			b = Convert.ToInt32(regCode[3].ToString());
			v = a * b + a + b;
			tmp = v.ToString();
			authCode += tmp[tmp.Length-1].ToString();

			a = Convert.ToInt32(regCode[3].ToString());
			b = Convert.ToInt32(regCode[0].ToString());
			v = a * b + a + b;
			tmp = v.ToString();
			authCode += tmp[tmp.Length-1].ToString();

			return authCode;
		}

		static uint SPI_GETPLATFORMTYPE=0x0101;
		/// <summary>
		/// -1 means not yet detected; the field is static, so detection is shared by all instances
		/// and runs once per process.
		/// </summary>
		static int	platform = -1; //0 - desktop, 1 - pocket, 2 - smartphone
		/// <summary>
		/// Unknown is 9, not the next number in sequence, so comparisons must use these names
		/// rather than ranges.
		/// </summary>
		public class Platforms		//0 - desktop, 1 - pocket, 2 - smartphone
		{
			public const int Desktop = 0;
			public const int PocketPC = 1;
			public const int SmartPhone = 2;
			public const int Unknown = 9;
		}

		public static int Platform
		{
			get
			{
				if (platform != -1) return platform;

				// The enum name is lowered, giving "wince" on Windows CE and "win32nt" on NT-based
				// desktops; anything else stays undetected here.
				string OSVerPtf = System.Environment.OSVersion.Platform.ToString().ToLower();
				
				switch(OSVerPtf)
				{
					case "wince":
						// The buffer capacity matches the 200 passed as uiParam; the call's return
						// value is ignored, so a failure leaves the text empty and the platform
						// ends up Unknown.
						StringBuilder wplatf = new StringBuilder(200);
						SystemParametersInfo(
							SPI_GETPLATFORMTYPE,
							200,
							wplatf, 
							0);

						string osv = wplatf.ToString().ToLower();
						switch(osv)
						{
							case "smartphone":
								platform = Platforms.SmartPhone;
								break;
							case "pocketpc":
								platform = Platforms.PocketPC;
								break;
							default:
								break;
						}
						break;
					case "win32nt":
						platform = Platforms.Desktop;
						break;
					default:
						break;
				}
				// Unrecognised platforms are cached as Unknown too, so later reads return at once
				// instead of detecting again.
				if (platform == -1)
					platform = Platforms.Unknown;
				
				return platform;
			}
		}
	}

	/// <summary>
	/// Carries no data; raising it only signals that the user closed the about view.
	/// </summary>
	public class AboutClosedArgs : EventArgs
	{
	}
}
