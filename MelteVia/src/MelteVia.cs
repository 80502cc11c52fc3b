using System;
using System.Windows.Forms;
using System.Drawing;
using System.Reflection;
using System.Collections;
using ZalviMex;

namespace MelteVia
{
	/// <summary>
	/// NS Pairs
	///		-Memory-Game
	/// </summary>
	public class MelteVia
	{
		public MelteVia()
		{
		}
		public const string NameSpaceID     = "MelteVia";
		public const string ConfigFile      = "obvato.cfg";
		public const string TranslateID     = "meltevia";
		public const string DefaultLanguage = "English";
		public const string ProgramName    = "NS Pairs";
		public const string Version        = "1.01";
		public const string SoftwareID	   = "33";
		/// <summary>
		/// SetAndShow and readScoreData join this name to the directory of the executing assembly's
		/// first module.
		/// </summary>
		public const string ScoreFile = "nsmemscore.dat";
	}
	/// <summary>
	/// Summary description for TallaTix.
	/// </summary>
	public class TallaTix : System.Windows.Forms.UserControl
	{

		#region HELPER_CLASSES
		/// <summary>
		/// One table row, with every field kept as text and "-" in HighScore marking an empty slot;
		/// selected is set only on the entry SetAndShow just added, and OnPaint draws such a row in
		/// bold.
		/// </summary>
		public class HSElement
		{
			public string HighScore;
			public string Steps;
			public string Time;
			public bool selected;
		}

		public class HighScoreComparer: System.Collections.IComparer
		{
			/// <summary>
			/// Sorts by descending numeric score with "-" placeholders last, so "80", "-", "120"
			/// becomes "120", "80", "-". Equal strings return 0 before any parsing, so
			/// Convert.ToInt32 runs only on two differing non-placeholder values and throws if
			/// either is not an integer.
			/// </summary>
			int IComparer.Compare(Object x, Object y) 
			{
				HSElement lhsp1 = (HSElement)x;
				HSElement lhsp2 = (HSElement)y;
			
				if (lhsp1.HighScore == "-" && lhsp2.HighScore == "-")
					return 0;
				if (lhsp1.HighScore == "-" && lhsp2.HighScore != "-")
					return 1;
				if (lhsp1.HighScore != "-" && lhsp2.HighScore == "-")
					return -1;
				if (lhsp1.HighScore == lhsp2.HighScore)
					return 0;
				if	(Convert.ToInt32(lhsp1.HighScore) > Convert.ToInt32(lhsp2.HighScore))
					return -1;
				else
					return 1;

			}
		}
		#endregion HELPER_CLASSES

		#region INIT
		/// <summary>
		/// Rows for difficulty index 0, 1 and 2, in that order in the file.
		/// </summary>
		ArrayList easyScore;
		ArrayList normScore;
		ArrayList hardScore;
		ComboBox scoreCombo;
		
		/// <summary>
		/// Reused by every paint; srcRect is reset to the full client area before the final blit.
		/// </summary>
		Rectangle srcRect = new Rectangle();
		Rectangle destRect = new Rectangle();
		SolidBrush whBrush = new SolidBrush(Color.White);
		int repeatCountX,repeatCountY;
		int i, j;
		Font hsFont = new Font("Verdana", 8, FontStyle.Regular);
		Font hsFontBold = new Font("Verdana", 8, FontStyle.Bold);
		SolidBrush sbBlack = new SolidBrush(Color.Black);
		/// <summary>
		/// Cached tiled background at the current client size, rebuilt only when that size changes.
		/// </summary>
		Bitmap freeSpace=null;
		Bitmap bgImage;
		/// <summary>
		/// Treats Aquamarine pixels as transparent, both when tiles are drawn and when the cache is
		/// blitted.
		/// </summary>
		System.Drawing.Imaging.ImageAttributes ia;
		/// <summary>
		/// Mirrors the combo index (0 easy, 1 normal, 2 hard); OnPaint reads the combo directly.
		/// </summary>
		int gameType;

		/// <summary>
		/// List drawn by the last paint; stays as it was when the combo index matches no case.
		/// </summary>
		ArrayList curArray;
		public TallaTix()
		{
			easyScore = new ArrayList();
			normScore = new ArrayList();
			hardScore = new ArrayList();
			scoreCombo = new ComboBox();
			this.Controls.Add(scoreCombo);
			scoreCombo.DropDownStyle = ComboBoxStyle.DropDownList;
			scoreCombo.Items.Add(ZalviMex.MultiLang.LangItem("easy"));
			scoreCombo.Items.Add(ZalviMex.MultiLang.LangItem("normal"));
			scoreCombo.Items.Add(ZalviMex.MultiLang.LangItem("hard"));
			// Set before the handler is attached below, so it triggers no repaint; it matches
			// gameType = 1.
			scoreCombo.SelectedIndex = 1;
			scoreCombo.Font = new Font("Verdana", 8, FontStyle.Bold);
			scoreCombo.SelectedIndexChanged += new EventHandler(scoreCombo_SelectedIndexChanged);
			Assembly myAssembly = Assembly.GetExecutingAssembly();
			System.IO.Stream str = myAssembly.GetManifestResourceStream("MelteVia.background.png");
			bgImage = new Bitmap(str);
			ia = new System.Drawing.Imaging.ImageAttributes();
			ia.SetColorKey(Color.Aquamarine, Color.Aquamarine);
			gameType = 1;
		}
		#endregion INIT
		#region EVENT_HANDLERS
		/// <summary>
		/// Keeps gameType in step with the user's choice and repaints the chosen list.
		/// </summary>
		private void scoreCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			gameType = scoreCombo.SelectedIndex;
			Invalidate();
		}
		#endregion EVENT_HANDLERS
		#region PUBLIC_METHODS
		/// <summary>
		/// gametype 0–2 picks the list to insert into. RemoveAt(10) needs at least eleven rows
		/// after the add, which holds when the file had ten rows per level. With a full list, the
		/// new entry is dropped again if it sorts last.
		/// </summary>
		public void SetAndShow(int gametype, string score, string steps, string time)
		{
			ArrayList actArray = null;
			// Reloading first rebuilds every row with selected false, so only the entry added here
			// is bold.
			readScoreData();
			
			switch (gametype)
			{
				case 0:
					actArray = easyScore;
					break;
				case 1:
					actArray = normScore;
					break;
				case 2:
					actArray = hardScore;
					break;
			}
			
			if (actArray != null)
			{
				HSElement scEle = new HSElement();
				scEle.HighScore = score;
				scEle.Steps = steps;
				scEle.Time = time;
				scEle.selected = true;
				actArray.Add(scEle);
				actArray.Sort(new HighScoreComparer());
				actArray.RemoveAt(10);
			}
			
			//	Datei schreiben
			string nPath = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
			if (!nPath.EndsWith("\\"))
				nPath += "\\";
			string filePath = nPath + MelteVia.ScoreFile;
			// CreateText overwrites the file. Lists are written easy, normal, hard so
			// readScoreData's boundaries at 10 and 20 find them again. A placeholder is written as
			// "- - --:--", which splits back into the same three fields.
			System.IO.StreamWriter sw = System.IO.File.CreateText(filePath);
			foreach (HSElement sci in easyScore)
			{
				sw.WriteLine(sci.HighScore+" "+sci.Steps+" "+sci.Time);
			}
			foreach (HSElement sci in normScore)
			{
				sw.WriteLine(sci.HighScore+" "+sci.Steps+" "+sci.Time);
			}
			foreach (HSElement sci in hardScore)
			{
				sw.WriteLine(sci.HighScore+" "+sci.Steps+" "+sci.Time);
			}
			sw.Close();
			
			gameType = gametype;
			// Changing the index also fires the combo handler; the explicit Invalidate covers the
			// case where the index is unchanged.
			scoreCombo.SelectedIndex = gameType;
			Invalidate();
		}
		/// <param name="gametype"></param>
		public void ShowScore(int gametype)
		{
			readScoreData();
			gameType = gametype;
			scoreCombo.SelectedIndex = gameType;
			Invalidate();
		}
		#endregion PUBLIC_METHODS
		#region PROTECTED_METHODS
		/// <summary>
		/// Clears all three lists and, if the file is absent, first creates it with thirty "-"
		/// lines. Each line is then assigned to a list by its line counter, so any lines past
		/// thirty go to hard.
		/// </summary>
		void readScoreData()
		{
			
			easyScore.Clear();
			normScore.Clear();
			hardScore.Clear();

			
			string nPath = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
			if (!nPath.EndsWith("\\"))
				nPath += "\\";
			string filePath = nPath + MelteVia.ScoreFile;
			System.IO.StreamReader sr;
			
			if (System.IO.File.Exists(filePath) )
			{
				sr = System.IO.File.OpenText(filePath);
			}
			else
			{
				System.IO.StreamWriter sw = System.IO.File.CreateText(filePath);
				for (int x = 0; x < 30; x++)
				{
					sw.WriteLine("-");
				}
				sw.Close();
				sr = System.IO.File.OpenText(filePath);
			}
			string untxt = null;
			int counter = 0;
			
			while ((untxt = sr.ReadLine()) != null)
			{
				HSElement sce = new HSElement();
				if (counter < 10)
				{
					if (untxt == "-")
					{
						sce.HighScore = "-";
						sce.Steps     = "-";
						sce.Time      = "--:--";
						sce.selected  = false;
						easyScore.Add(sce);
					}
					else
					{
						// Splits on single spaces, so "150 24 01:35" gives score 150, steps 24 and
						// time 01:35. Fields beyond the third are ignored, and any missing ones
						// stay null.
						string[] list = untxt.Split(' ');
						int lc = 0;
						foreach (string item in list)
						{
							switch (lc)
							{
								case 0:		sce.HighScore = item;
									break;
								case 1:		sce.Steps = item;
									break;
								case 2:		sce.Time = item;
									break;
								default:	break;
							}
							sce.selected = false;
							lc++;
						}
						
						easyScore.Add(sce);
					}
				}
				else
				{
					if (counter >= 10 && counter < 20)
					{
						if (untxt == "-")
						{
							sce.HighScore = "-";
							sce.Steps     = "-";
							sce.Time      = "--:--";
							sce.selected = false;
							normScore.Add(sce);
						}
						else
						{
							string[] list = untxt.Split(' ');
							int lc = 0;
							foreach (string item in list)
							{
								switch (lc)
								{
									case 0:		sce.HighScore = item;
										break;
									case 1:		sce.Steps = item;
										break;
									case 2:		sce.Time = item;
										break;
									default:	break;
								}
								lc++;
							}
							sce.selected = false;
							normScore.Add(sce);
						}
					}
					else if (counter >= 20)
					{
						if (untxt == "-")
						{
							sce.HighScore = "-";
							sce.Steps     = "-";
							sce.Time      = "--:--";
							sce.selected = false;
							hardScore.Add(sce);
						}
						else
						{
							string[] list = untxt.Split(' ');
							int lc = 0;
							foreach (string item in list)
							{
								switch (lc)
								{
									case 0:		sce.HighScore = item;
										break;
									case 1:		sce.Steps = item;
										break;
									case 2:		sce.Time = item;
										break;
									default:	break;
								}
								lc++;
							}
							sce.selected = false;
							hardScore.Add(sce);
						}
					}
				}
				counter++;
			}
			sr.Close();
			// Sorting here puts rows in rank order even if the file was not.
			easyScore.Sort(new HighScoreComparer());
			normScore.Sort(new HighScoreComparer());
			hardScore.Sort(new HighScoreComparer());
		}
		#endregion PROTECTED_METHODS
		#region OVERRIDE_METHODS
		/// <param name="e"></param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// Stops background clearing
		}
		
		/// <param name="e"></param>
		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics tGr;
			
			// Rebuilds the cache on the first paint or whenever the client size differs from the
			// cached bitmap.
			if ((freeSpace == null) || ((freeSpace.Height != ClientSize.Height) || (freeSpace.Width != ClientSize.Width)))
			{
				if (freeSpace != null) freeSpace.Dispose();
				freeSpace = new Bitmap(ClientSize.Width, ClientSize.Height);
				tGr = Graphics.FromImage(freeSpace);
				// The +1 covers a partial tile at the edge, e.g. width 250 with 100-pixel tiles
				// draws 3 tiles, clipped by the bitmap.
				repeatCountX = ClientSize.Width / bgImage.Width + 1;
				repeatCountY = ClientSize.Height / bgImage.Height + 1;
				srcRect.X = 0;
				srcRect.Y = 0;
				srcRect.Width = bgImage.Width;
				srcRect.Height = bgImage.Height;
				destRect.Width = bgImage.Width;
				destRect.Height = bgImage.Height;
				for (i = 0; i < repeatCountX;i++ )
				{
					destRect.X = i * bgImage.Width;
					
					for (j = 0; j < repeatCountY; j++)
					{
						destRect.Y = j * bgImage.Height;
						tGr.DrawImage(bgImage, destRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel, ia);
					}
				}
				tGr.Dispose();
			}
			srcRect.X = srcRect.Y = 0;
			srcRect.Width = ClientSize.Width;
			srcRect.Height = ClientSize.Height;
			// Copies the whole cached background onto the control in one draw.
			e.Graphics.DrawImage(freeSpace, srcRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel, ia);
			
			switch (scoreCombo.SelectedIndex)
			{
				case 0:
					curArray = easyScore;
					break;
				case 1:
					curArray = normScore;
					break;
				case 2:
					curArray = hardScore;
					break;
				default:
					break;
			}
			int c = 1;
			int liny = scoreCombo.Location.Y+scoreCombo.Size.Height+1;
			// Left edge of the table is one sixth of the width, matching the combo's left edge set
			// in ForceResize; width 300 gives 50.
			int linX = (ClientSize.Width-ClientSize.Width*2/3)/2;
			// stepsX is the x of the time column, right-aligned by the width of "00:00". With
			// width 300 and a measure of 30, it is 220.
			int stepsX = (int)(ClientSize.Width - linX - e.Graphics.MeasureString("00:00", hsFont).Width);
			// timeX is the x of the steps column: midway between linX and stepsX plus a tenth of
			// that span, e.g. 85 + 50 + 17 = 152.
			int timeX = (stepsX - linX) / 2 + linX+(stepsX-linX)/10;
			e.Graphics.DrawString(ZalviMex.MultiLang.LangItem("score"), hsFontBold, sbBlack, linX, liny);
			e.Graphics.DrawString(ZalviMex.MultiLang.LangItem("steps2"), hsFontBold, sbBlack, timeX - 5, liny);
			e.Graphics.DrawString(ZalviMex.MultiLang.LangItem("time"), hsFontBold, sbBlack, stepsX, liny);
			liny += (int)(e.Graphics.MeasureString(ZalviMex.MultiLang.LangItem("score"), hsFont)).Height;
			foreach (HSElement sci in curArray)
			{
				string num = c.ToString() + ". ";
				if (sci.selected)
				{
					// Right-aligns the rank number so it ends at linX.
					int usedX = (int)(linX - e.Graphics.MeasureString(num, hsFontBold).Width);
					e.Graphics.DrawString(num, hsFontBold, sbBlack, usedX, liny);
					e.Graphics.DrawString(sci.HighScore, hsFontBold, sbBlack, linX, liny);
					e.Graphics.DrawString(sci.Steps, hsFontBold, sbBlack, timeX, liny);
					e.Graphics.DrawString(sci.Time, hsFontBold, sbBlack, stepsX, liny);
				}
				else
				{
					int usedX = (int)(linX - e.Graphics.MeasureString(num, hsFont).Width);
					e.Graphics.DrawString(num, hsFont, sbBlack, usedX, liny);
					e.Graphics.DrawString(sci.HighScore, hsFont, sbBlack, linX, liny);
					e.Graphics.DrawString(sci.Steps, hsFont, sbBlack, timeX, liny);
					e.Graphics.DrawString(sci.Time, hsFont, sbBlack, stepsX, liny);
				}
				// Row height comes from measuring the rank text in the regular font.
				liny += (int)(e.Graphics.MeasureString(c.ToString(), hsFont)).Height;
				c++;
			}
			base.OnPaint (e);
		}
		#endregion OVERRIDE_METHODS
		#region PUBLIC_METHODS
		/// <summary>
		/// Needs Parent to be set. The combo is two thirds of the width, centred, at a thirtieth of
		/// the height; a 300×450 parent gives a 200-wide combo at (50, 15).
		/// </summary>
		public void ForceResize()
		{
			Location = new Point(0, 0);
			this.ClientSize = new Size(Parent.ClientSize.Width, Parent.ClientSize.Height);
			scoreCombo.Size = new Size(ClientSize.Width * 2 / 3, scoreCombo.Size.Height);
			scoreCombo.Location = new Point((ClientSize.Width - scoreCombo.Size.Width) / 2, ClientSize.Height / 30);
		}
		#endregion PUBLIC_METHODS

	}
}
