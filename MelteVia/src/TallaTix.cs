/*
 * Shows a ten-row high-score table for each of three difficulty levels, stored as 30 text lines in
 * a file beside the assembly. readScoreData rebuilds the easy, normal and hard lists from that
 * file, creating it with placeholder lines if it is absent. SetAndShow reloads, inserts a new
 * marked result, re-sorts, cuts the list back to ten and rewrites the file in easy, normal, hard
 * order. OnPaint tiles a cached background and draws whichever list the combo box selects.
 * ForceResize needs a parent and sets the size and combo layout that OnPaint's columns depend on.
 */
using System;
using System.IO;

using System.Reflection;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Collections;

namespace MelteVia
{
	public class TallaTix : UserControl
	{
		private SolidBrush whBrush= new SolidBrush(Color.White);

		private ArrayList easyScore;
		private ArrayList normScore;
		private ArrayList hardScore;

		private ComboBox scoreCombo;
		private Rectangle srcRect=new Rectangle();
		private Rectangle destRect=new Rectangle();
		private int repeatCountX;
		private int repeatCountY;
		/// <summary>
		/// Shared loop counters for the tiling loops in OnPaint.
		/// </summary>
		private int i;
		private int j;
		/// <summary>
		/// Client-sized bitmap holding the tiled background; OnPaint rebuilds it only when the
		/// client size changes.
		/// </summary>
		private Bitmap freeSpace;
		private Bitmap bgImage;
		private ImageAttributes ia;
		Font hsFont=new Font("Verdana",8,FontStyle.Regular);
		Font hsFontBold=new Font("Verdana",8,FontStyle.Bold);
		SolidBrush sbBlack=new SolidBrush(Color.Black);
		int gameType;
		ArrayList curArray;

		public class HSElement
		{
			public string HighScore;
			public string Steps;
			public string Time;
			/// <summary>
			/// Set only for the entry just added by SetAndShow; OnPaint draws that row in bold.
			/// </summary>
			public bool selected;
		}
		public class HighScoreComparer : IComparer
		{
			/// <summary>
			/// Orders placeholder "-" entries after real scores and real scores from highest to
			/// lowest by integer value. For example, "120" against "80" returns -1, so 120 comes
			/// first.
			/// </summary>
			int IComparer.Compare(Object x, Object y) 
			{

                HSElement ex = (HSElement)x;
                HSElement ey = (HSElement)y;
	
				if ((ex.HighScore=="-") && (ey.HighScore=="-"))
					return 0;
				if ((ex.HighScore=="-") && (ey.HighScore!="-"))
					return 1;
				if ((ex.HighScore!="-") && (ey.HighScore=="-"))
					return -1;
				if (ex.HighScore==ey.HighScore)
				{
					return 0;
				} else if (System.Convert.ToInt32(ex.HighScore)<=System.Convert.ToInt32(ey.HighScore))
				{
					return 1;
				} else 
				{
					return -1;
				}
			}
		}
		public TallaTix()
		{
			easyScore=new ArrayList();
			normScore=new ArrayList();
			hardScore=new ArrayList();
			scoreCombo=new ComboBox();
			Controls.Add(scoreCombo);
			scoreCombo.DropDownStyle=ComboBoxStyle.DropDownList;
			scoreCombo.Items.Add(ZalviMex.MultiLang.LangItem("easy"));
			scoreCombo.Items.Add(ZalviMex.MultiLang.LangItem("normal"));
			scoreCombo.Items.Add(ZalviMex.MultiLang.LangItem("hard"));
			scoreCombo.SelectedIndex=1;
			scoreCombo.Font=new Font("Verdana",8,FontStyle.Bold);
			scoreCombo.SelectedIndexChanged+=new EventHandler(scoreCombo_SelectedIndexChanged);
			Assembly thisAsm=Assembly.GetExecutingAssembly();
			Stream imageStream=thisAsm.GetManifestResourceStream("MelteVia.background.png");
			bgImage=new Bitmap(imageStream);
			ia=new ImageAttributes();
			// Pixels of this exact colour become transparent wherever the control draws with ia.
			ia.SetColorKey(Color.Aquamarine,Color.Aquamarine);
			this.gameType=1;
		}

		private void scoreCombo_SelectedIndexChanged(object sender, EventArgs e)
		{
			// The displayed list follows the combo. Setting SelectedIndex from code also lands
			// here when the index actually changes.
			this.gameType=scoreCombo.SelectedIndex;
			Invalidate();
		}

		public void SetAndShow(int gametype, string score, string steps, string time)
		{
			ArrayList listbox=null;
			// Reloads first so the new entry merges with what is on disk. Reloading also clears
			// any bold mark left from an earlier call.
			readScoreData();
			switch (gametype)
			{
				case 0:
					listbox=easyScore;
					break;
				case 1:
					listbox=normScore;		
					break;
				case 2:
					listbox=hardScore;
					break;
			}
			if (listbox!=null)
			{
                HSElement inf = new HSElement();
				inf.HighScore=score;
				inf.Steps=steps;
				inf.Time=time;
				inf.selected=true;
				listbox.Add(inf);
				listbox.Sort(new HighScoreComparer());
				// After sorting, placeholders and lower scores sit at the end. Removing index 10
				// therefore returns an eleven-entry list to ten, dropping the weakest entry.
				listbox.RemoveAt(10);
			}

			string currentDir=
				Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            if (!currentDir.EndsWith("\\"))
            {
                currentDir += "\\";
            }

            String path=currentDir+"nsmemscore.dat";
			// CreateText truncates the file, so all three lists are written out again, ten lines
			// each, keeping the line positions readScoreData relies on.
			StreamWriter sw=File.CreateText(path);
			foreach (HSElement elem in easyScore)
			{
				sw.WriteLine(elem.HighScore+" "+elem.Steps+" "+elem.Time);
			}
			foreach (HSElement elem in normScore)
			{
				sw.WriteLine(elem.HighScore+" "+elem.Steps+" "+elem.Time);
			}
			foreach (HSElement elem in hardScore)
			{
				sw.WriteLine(elem.HighScore+" "+elem.Steps+" "+elem.Time);
			}

			sw.Close();

			this.gameType=gametype;
			scoreCombo.SelectedIndex=this.gameType;
			this.Invalidate();
		}
		public void ShowScore(int gametype)
		{
			readScoreData();
			this.gameType=gametype;
			scoreCombo.SelectedIndex=this.gameType;
			this.Invalidate();
		}

		private void readScoreData()
		{
			easyScore.Clear();
			normScore.Clear();
			hardScore.Clear();
			string currentDir=
				Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
            if (!currentDir.EndsWith("\\"))
            {
                currentDir += "\\";
            }
            string path=currentDir+"nsmemscore.dat";

			StreamReader sr;
			if (File.Exists(path))
			{
				sr=File.OpenText(path);
			} else 
			{
				StreamWriter sw=File.CreateText(path);
				// Thirty placeholder lines, ten for each difficulty level.
				for (int i=0;i<30;i++)
				{
					sw.WriteLine("-");
				}
				sw.Close();
				sr=File.OpenText(path);			
			}

			string read=null;
            int cnt = 0;

			while ((read=sr.ReadLine())!=null)
			{
                HSElement inf = new HSElement();
				if (cnt<10)
				{
					if (read=="-")
					{
						inf.HighScore="-";
						inf.Steps="-";
						inf.Time="--:--";
						inf.selected=false;
						easyScore.Add(inf);
                    }
                    else
                    {
						// Splits "score steps time" on single spaces. Fields beyond the third are
						// ignored, and missing fields stay null.
						string []st=read.Split(' ');
						int j=0;
						foreach (string elem in st)
						{
							switch (j)
							{
								case 0:
									inf.HighScore=elem;
									break;
								case 1:
									inf.Steps=elem;
									break;
								case 2:
									inf.Time=elem;
									break;
							}
							j++;
						}
                        inf.selected = false;
                        easyScore.Add(inf);
                    }
                }
                else if ((cnt>=10) && (cnt<20))
                {
						if (read=="-")
						{
							inf.HighScore="-";
							inf.Steps="-";
							inf.Time="--:--";
                        inf.selected = false;
                        normScore.Add(inf);
                    }
                    else
                    {
							string []st=read.Split(' ');
							int j=0;
							foreach (string elem in st)
							{
								switch (j)
								{
									case 0:
										inf.HighScore=elem;
										break;
									case 1:
										inf.Steps=elem;
										break;
									case 2:
										inf.Time=elem;
										break;
								}
								j++;
							}
                        inf.selected = false;
                        normScore.Add(inf);
                        }
                }
                else if (cnt >= 20)
                {
						if (read=="-")
						{
							inf.HighScore="-";
							inf.Steps="-";
							inf.Time="--:--";
                        inf.selected = false;
                        hardScore.Add(inf);
                    }
                    else
                    {
							string []st=read.Split(' ');
							int j=0;
							foreach (string elem in st)
							{
								switch (j)
								{
									case 0:
										inf.HighScore=elem;
										break;
									case 1:
										inf.Steps=elem;
										break;
									case 2:
										inf.Time=elem;
										break;
								}
								j++;
							}
                        inf.selected = false;
                        hardScore.Add(inf);
                        }
                    }
                cnt++;
			}
			sr.Close();

			// Sorting after loading puts the lists in display order whatever order the file held.
			easyScore.Sort(new HighScoreComparer());
			normScore.Sort(new HighScoreComparer());
			hardScore.Sort(new HighScoreComparer());
		}
		/// <summary>
		/// Left empty so no separate background erase happens; OnPaint covers the whole client area
		/// with the cached bitmap.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		protected override void OnPaint(PaintEventArgs e)
		{
			if ((freeSpace==null) || (freeSpace.Height!=ClientSize.Height) || 
				(freeSpace.Width!=ClientSize.Width))
			{
				if (freeSpace!=null) freeSpace.Dispose();
				freeSpace=new Bitmap(ClientSize.Width,ClientSize.Height);
				Graphics g=Graphics.FromImage(freeSpace);
				// The +1 covers a partial tile at the edge. Width 250 with a 100-pixel tile gives
				// 3 columns reaching 300.
				repeatCountX=ClientSize.Width/bgImage.Width+1;
				repeatCountY=ClientSize.Height/bgImage.Height+1;
				srcRect.X=0;
				srcRect.Y=0;
				srcRect.Width=bgImage.Width;
				srcRect.Height=bgImage.Height;
				destRect.Width=bgImage.Width;
				destRect.Height=bgImage.Height;
				for (  i=0;i<repeatCountX;i++)
				{
					destRect.X=i*bgImage.Width;
					for (  j=0;j<repeatCountY;j++)
					{
						destRect.Y=j*bgImage.Height;
						g.DrawImage(bgImage,destRect,srcRect.X,srcRect.Y,srcRect.Width,srcRect.Height,
							GraphicsUnit.Pixel,ia);
					}
				}		
				g.Dispose();


			}

			// Reuses srcRect to copy the whole cached bitmap in one call.
			srcRect.X=srcRect.Y=0;
			srcRect.Width=ClientSize.Width;
			srcRect.Height=ClientSize.Height;
			e.Graphics.DrawImage(freeSpace,srcRect,
				srcRect.X,srcRect.Y,srcRect.Width,srcRect.Height,GraphicsUnit.Pixel,ia);

			// Uses the combo's index, not gameType, to choose the list.
			switch (scoreCombo.SelectedIndex)
			{
				case 0:
					curArray=easyScore;
					break;
				case 1:
					curArray=normScore;
					break;
				case 2:
					curArray=hardScore;
					break;
			}
			int pos=1;
			// The first row starts one pixel below the combo box.
			int step=scoreCombo.Location.Y+scoreCombo.Size.Height+1;
			// One-sixth of the width, matching the combo's left edge from ForceResize. The time
			// column ends one-sixth from the right. For width 300 with "00:00" measuring 30,
			// colHS=50 and colTime=220. colSteps is the midpoint plus a tenth of the span:
			// 85+50+17=152.
			int colHS=(ClientSize.Width-ClientSize.Width*2/3)/2;
			int colTime=(int)(ClientSize.Width-colHS-e.Graphics.MeasureString("00:00",hsFont).Width);
			int colSteps=(colTime-colHS)/2+colHS+(colTime-colHS)/10;
			e.Graphics.DrawString(ZalviMex.MultiLang.LangItem("score"),hsFontBold,sbBlack,colHS,step);
			e.Graphics.DrawString(ZalviMex.MultiLang.LangItem("steps2"),hsFontBold,sbBlack,colSteps-5,step);
			e.Graphics.DrawString(ZalviMex.MultiLang.LangItem("time"),hsFontBold,sbBlack,colTime,step);
			step+=(int)e.Graphics.MeasureString(ZalviMex.MultiLang.LangItem("score"),hsFont).Height;
			foreach (HSElement it in curArray)
			{
				string num=pos.ToString()+". ";
				if (it.selected)
				{
					// The rank number is right-aligned so it ends at the score column.
					int x=(int)(colHS-e.Graphics.MeasureString(num,hsFontBold).Width);
					e.Graphics.DrawString(num,hsFontBold,sbBlack,x,step);
					e.Graphics.DrawString(it.HighScore,hsFontBold,sbBlack,colHS,step);
					e.Graphics.DrawString(it.Steps,hsFontBold,sbBlack,colSteps,step);
					e.Graphics.DrawString(it.Time,hsFontBold,sbBlack,colTime,step);

				} else 
				{
					int x=(int)(colHS-e.Graphics.MeasureString(num,hsFont).Width);
					e.Graphics.DrawString(num,hsFont,sbBlack,x,step);
					e.Graphics.DrawString(it.HighScore,hsFont,sbBlack,colHS,step);
					e.Graphics.DrawString(it.Steps,hsFont,sbBlack,colSteps,step);
					e.Graphics.DrawString(it.Time,hsFont,sbBlack,colTime,step);

				}
				// Each row advances by the measured height of the rank number in the regular font.
				step+=(int)e.Graphics.MeasureString(pos.ToString(),hsFont).Height;
				pos++;
			}
			base.OnPaint(e);
		}
		public void ForceResize()
		{
			Location=new System.Drawing.Point(0,0);
			// Parent must already be set; the control fills the parent's client area.
			ClientSize=new Size(Parent.ClientSize.Width,Parent.ClientSize.Height);
			scoreCombo.Size=new Size(ClientSize.Width*2/3,scoreCombo.Size.Height);
			// Centres the two-thirds-wide combo horizontally and places it one-thirtieth of the
			// height from the top.
			scoreCombo.Location=new System.Drawing.Point((ClientSize.Width-scoreCombo.Size.Width)/2,ClientSize.Height/30);

		}
	}
}
