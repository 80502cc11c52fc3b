/*
 * A Windows Forms control that runs a memory game of matching card pairs. Init shuffles pairs of
 * ids into a grid of Card objects. ForceResize fits the control to its parent, lays the cards out
 * and sets ready, so it must follow Init. The first click or key opens every card for a short
 * countdown; after that, each second open card starts a one-second timer that removes the pair or
 * closes it again, and clearing the board raises OnGameOverEvent with a score. Every redraw goes
 * through DrawField, which builds the frame in an offscreen bitmap and then copies it to the
 * screen.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.ComponentModel;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

namespace MelteVia
{
	/// <summary>
	/// Description	: game field for memory board 
	/// </summary>

	public class NSGameField : UserControl 
	{
		// GameOverEventHandler
		public delegate void GameOverHandler(object sender, GameOverArgs e);

		//
		// globals variables
		//

		private bool SmartPhonePlatform;
		/// <summary>
		/// Counts cards opened during play; it is shown in the status line and reported as
		/// GameSteps.
		/// </summary>
		private int steps;

		/// <summary>
		/// Reentrancy guard for DrawField: a call made while it is set returns without drawing.
		/// </summary>
		private bool drawing;
		/// <summary>
		/// Set by ForceResize once paintArea has a size; until then OnPaint draws nothing.
		/// </summary>
		private bool ready;

		/// <summary>
		/// True only while the player may open cards. It is false during the opening countdown and
		/// while a revealed pair waits for its timer, so input is ignored then.
		/// </summary>
		private bool gameStarted;
		/// <summary>
		/// Set by Init; the next click or key press starts the preview countdown. It also selects
		/// the start prompt in the status line.
		/// </summary>
		private bool startit;

		private Pen pen = new Pen(Color.Black);
		private Font sFont = new Font("Verdana", 10, FontStyle.Bold);
		private Font lFont = new Font("Verdana", 8, FontStyle.Bold);
		private SolidBrush fontBrush = new SolidBrush(Color.Black);

		/// <summary>
		/// bgImage is the tile, fullBackground caches the tiled background at paintArea size, and
		/// drawPanel is the offscreen frame.
		/// </summary>
		private Bitmap bgImage;
		private Bitmap fullBackground;
		private Bitmap drawPanel;

		private Rectangle paintArea;
		private Rectangle srcRect;
		private Rectangle destRect;

		/// <summary>
		/// The color key makes Aquamarine pixels transparent in every DrawImage call that uses it.
		/// </summary>
		private ImageAttributes ia;
		
		/// <summary>
		/// Cards in column-major order, so index = column * gameH + row, because Init fills it with
		/// columns as the outer loop. Keyboard navigation depends on this order.
		/// </summary>
		ArrayList cardsArray;

		// GAME TYPE
		private int GameType;

		/// <summary>
		/// Runs once a second (Interval 1000) while playing, advancing the elapsed time and
		/// redrawing the clock.
		/// </summary>
		private void OnGameDuration(object sender, EventArgs e) 
		{
			// Frequency 1000
			gameDurationSeconds++;

			Graphics graficos = this.CreateGraphics();				
			DrawField(ref graficos);
			graficos.Dispose();
		}

		/// <summary>
		/// Runs one second after a matching second card opens. Disabling the timer first makes it
		/// act once. It then turns every open card into Removed and counts the removed ones.
		/// </summary>
		private void OnCorrectOpen(object sender, EventArgs e) 
		{
			correctOpenTimer.Enabled = false;

			int removed = 0;

			foreach(Card c in cardsArray)
			{
				if (c.state == Card.States.Open)
				{
					c.state = Card.States.Removed;
				}

				if (c.state == Card.States.Removed)
					removed++;
			}

			selectedCard = null;

			// When every card is removed the game ends, scored by the sum of the card scores (each
			// starts at 1000 and shrinks on misses).
			if (cardsArray.Count == removed)
			{
				int score = 0;

				foreach(Card c in cardsArray)
				{
					score += c.Score;
				}

				GameOver(score);

			}
			else
			{
				Graphics graficos = this.CreateGraphics();
				DrawField(ref graficos);
				graficos.Dispose();

				// Input returns only here, so a third card cannot be opened while the pair is on
				// show.
				gameStarted = true;
			}
		}

		/// <summary>
		/// Runs one second after a mismatched second card opens: both open cards close again and
		/// lose half their score.
		/// </summary>
		private void OnFalseOpen(object sender, EventArgs e) 
		{
			falseOpenTimer.Enabled = false;

			foreach(Card c in cardsArray)
			{
				if (c.state == Card.States.Open)
				{
					c.state = Card.States.Closed;
					c.Score = c.Score / 2;
					// Integer halving from 1000 gives 500, 250, 125, then 62, which becomes 80.
					// Then 40, 20, 10, 5, then 2, which becomes 1. Later halvings give 0, which
					// becomes 1 again, so a card's score never drops below 1.
					if (c.Score > 60 && c.Score < 100)
					{
						c.Score = 80;
					}
					if (c.Score < 5)
					{
						c.Score = 1;
					}
				}
			}
			
			selectedCard = null;

			Graphics graficos = this.CreateGraphics();
			DrawField(ref graficos);
			graficos.Dispose();

			gameStarted = true;
		}

		/// <summary>
		/// Countdown handler for the preview. Starting from 7, seven ticks show 6 down to 0, and
		/// the eighth tick takes the else branch, so the cards stay open for about eight seconds.
		/// </summary>
		private void OnTick(object sender, EventArgs e) 
		{
			if (secondsLeft > 0)
			{
				secondsLeft--;
			}
			else
			{
				// -1 hides the countdown text in DrawField.
				secondsLeft = -1;
	
				showCardsTimer.Enabled = false;
				foreach(Card c in cardsArray)
				{
					c.state = Card.States.Closed;
				}
				gameStarted = true;
				selectedCard = null;
				gameDurationSeconds = 0;
				gameDuration.Enabled = true;
			}

			Graphics graficos = this.CreateGraphics();				
			DrawField(ref graficos);
			graficos.Dispose();
		}

		/// <summary>
		/// Same start sequence as the startit branches of the input handlers: open every card and
		/// start a 7-second countdown.
		/// </summary>
		private void OnStartGame(object sender, MouseEventArgs e)
		{
			foreach(Card c in cardsArray)
			{
				c.state = Card.States.Open;
			}

			secondsLeft = 7;
			showCardsTimer.Interval=1000;
			showCardsTimer.Enabled = true;	// DELEGATE

			Graphics graficos = this.CreateGraphics();
			DrawField(ref graficos);
			graficos.Dispose();
		}

		// GAME VARS
		private int secondsLeft;
		private Timer showCardsTimer;
		private Timer correctOpenTimer;
		private Timer falseOpenTimer;

		private Timer gameDuration;
		private int gameDurationSeconds;

		private Card selectedCard;

		/// <summary>
		/// Picks grid columns (width), rows (height) and the square cell size sWidth from GameType
		/// and orientation. For example, Normal in portrait on a 240-pixel-wide client gives 6x6
		/// cells of 40 pixels. Small and Smallest keep the cell size of the larger grid
		/// (ClientWidth/6 or /9) but use fewer cells, which the offsets then center. Every grid has
		/// an even cell count (36, 20, 12), so the pairs fill it. An unmatched GameType such as the
		/// constructor's -1 leaves all three at zero.
		/// </summary>
		private void getGameScreen(out int sWidth, out int width, out int height)
		{
			sWidth = width = height = 0;

			switch(GameType)
			{
				case GameTypes.Normal:
					if (this.ClientSize.Width < this.ClientSize.Height)
					{
						width = 6;
						height = 6;
						sWidth = this.ClientSize.Width / width;
					}
					else
					{
						width = 9;
						height = 4;
						sWidth = this.ClientSize.Width / width;
					}
		
					break;
	
				case GameTypes.Small:
					if (this.ClientSize.Width < this.ClientSize.Height)
					{
						width = 5;
						height = 4;
						sWidth = this.ClientSize.Width / 6;
					}
					else
					{
						width = 5;
						height = 4;
						sWidth = this.ClientSize.Width / 9;
					}
					break;

				case GameTypes.Smallest:
					if (this.ClientSize.Width < this.ClientSize.Height)
					{
						width = 4;
						height = 3;
						sWidth = this.ClientSize.Width / 6;
					}
					else
					{
						width = 4;
						height = 3;
						sWidth = this.ClientSize.Width / 9;
					}

					break;

				case GameTypes.Demo:
					if (this.ClientSize.Width < this.ClientSize.Height)
					{
						width = 6;
						height = 6;
						sWidth = this.ClientSize.Width / width;
					}
					else
					{
						width = 9;
						height = 4;
						sWidth = this.ClientSize.Width / width;
					}
					break;
			}
		}

		/// <summary>
		/// Index in cardsArray of the keyboard cursor, or -1 when there is none; a mouse click
		/// clears it.
		/// </summary>
		int CurrentKeySelected;

		protected override void OnKeyDown(KeyEventArgs e)
		{
			bool needRedraw = false;
			if (!this.Visible)
			{
				return;
			}
			if (gameStarted)
			{
				Card c;
				// The first key press in play only shows the cursor on card 0, without acting on
				// the key.
				if (CurrentKeySelected == -1)
				{
					CurrentKeySelected = 0;
					c = (Card)cardsArray[CurrentKeySelected];
					c.keySelected = true;
					needRedraw = true;
					
				}
				else
				{
					switch(e.KeyCode)
					{
						case Keys.D:
						case Keys.Right:
							c = (Card)cardsArray[CurrentKeySelected];
							c.keySelected = false;
							// Because of column-major order, adding gameH moves one column right,
							// wrapping to the first column. With a 4x3 grid (12 cards), index 10 +
							// 3 = 13 becomes 1, the same row in column 0.
							CurrentKeySelected = CurrentKeySelected + gameH;
							if (CurrentKeySelected >= gameH*gameW)
							{
								CurrentKeySelected = CurrentKeySelected - gameH*gameW;
							}
							c = (Card)cardsArray[CurrentKeySelected];
							c.keySelected = true;
							needRedraw = true;
							break;


						case Keys.A:
						case Keys.Left:
							c = (Card)cardsArray[CurrentKeySelected];
							c.keySelected = false;
							// Subtracting gameH moves one column left, wrapping to the last
							// column.
							CurrentKeySelected = CurrentKeySelected - gameH;
							if (CurrentKeySelected < 0)
							{
								CurrentKeySelected = CurrentKeySelected + gameH*gameW;
							}
							c = (Card)cardsArray[CurrentKeySelected];
							c.keySelected = true;
							needRedraw = true;
							break;

						case Keys.S:
						case Keys.Down:
							// +1
							c = (Card)cardsArray[CurrentKeySelected];
							c.keySelected = false;
							CurrentKeySelected++;
							// Down wraps inside the column: with gameH 3, index 5 becomes 6, and 6
							// % 3 == 0, so it returns to 3, the top of the same column.
							if (CurrentKeySelected % gameH == 0)
							{
								CurrentKeySelected = CurrentKeySelected  - gameH;
							}
							c = (Card)cardsArray[CurrentKeySelected];
							c.keySelected = true;
							needRedraw = true;
							break;

						case Keys.W:
						case Keys.Up:
							// -1
							c = (Card)cardsArray[CurrentKeySelected];
							c.keySelected = false;
							// At the top row, Up jumps to the bottom row of the same column.
							if (CurrentKeySelected % gameH == 0)
							{
								CurrentKeySelected = CurrentKeySelected + gameH - 1;
							}
							else
							{
								CurrentKeySelected--;
							}
							c = (Card)cardsArray[CurrentKeySelected];
							c.keySelected = true;
							needRedraw = true;
							break;

						// Keys
						case Keys.Return:
						case Keys.Space:
							c = (Card)cardsArray[CurrentKeySelected];
							// The first closed card becomes selectedCard. A second closed card is
							// compared by id and starts the match or mismatch timer. Open or
							// removed cards are ignored.
							if (c.state == Card.States.Closed && selectedCard == null)
							{
								c.state = Card.States.Open;
								steps++;
								selectedCard = c;
								needRedraw = true;
							}
							else if (c.state == Card.States.Closed && selectedCard != null)
							{
								if (c.id == selectedCard.id)
								{
									c.state = Card.States.Open;
									steps++;
									correctOpenTimer.Enabled = true;
								}
								else
								{
									c.state = Card.States.Open;
									steps++;
									falseOpenTimer.Enabled = true;
								}
								// Input stays blocked until OnCorrectOpen or OnFalseOpen sets
								// gameStarted again.
								gameStarted = false;
								needRedraw = true;
							}
							break;

						case Keys.Back:
							// Abandons the game; -1 is the score that tells GameOver to skip the
							// bonus and time fields.
							GameOver(-1);
							break;
					}
				}					
			}
			else
			{
				// Before the game has started, any key begins the preview.
				if (startit)
				{
					startit = false;
					foreach(Card c in cardsArray)
					{
						c.state = Card.States.Open;
					}

					secondsLeft = 7;
					showCardsTimer.Interval = 1000;
					showCardsTimer.Enabled = true;	// DELEGATE
					needRedraw = true;
				}
			}



			if (needRedraw)
			{
				Graphics graficos = this.CreateGraphics();
				DrawField(ref graficos);
				graficos.Dispose();
			}
		}

		/// <summary>
		/// Only the first card containing the click is handled, because of the break; clicks
		/// between or outside cards do nothing. The rules match the Return/Space branch of
		/// OnKeyDown.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e) 
		{
			
			if (gameStarted)
			{
				foreach(Card c in cardsArray)
				{
					if (c.isInside(e.X, e.Y))
					{
						if (c.state == Card.States.Closed && selectedCard == null)
						{
							c.state = Card.States.Open;
							steps++;
							selectedCard = c;
						}
						else if (c.state == Card.States.Closed && selectedCard != null)
						{
							if (c.id == selectedCard.id)
							{
								c.state = Card.States.Open;
								steps++;
								correctOpenTimer.Enabled = true;
							}
							else
							{
								c.state = Card.States.Open;
								steps++;
								falseOpenTimer.Enabled = true;
							}
							gameStarted = false;
						}

						// Clicking a card hides the keyboard cursor, so the next key press shows
						// it again at card 0.
						if (CurrentKeySelected != -1)
						{
							Card c2;
							c2 = (Card)cardsArray[CurrentKeySelected];
							c2.keySelected = false;
							CurrentKeySelected = -1;
						}
						
						Graphics graficos = this.CreateGraphics();
						DrawField(ref graficos);
						graficos.Dispose();
						break;
					}

				}
			}
			else
			{
				if (startit)
				{
					startit = false;
					foreach(Card c in cardsArray)
					{
						c.state = Card.States.Open;
					}

					secondsLeft = 7;
					showCardsTimer.Interval=1000;
					showCardsTimer.Enabled = true;	// DELEGATE
				
					Graphics graficos = this.CreateGraphics();
					DrawField(ref graficos);
					graficos.Dispose();
				}
			}
		}

		/// <summary>
		/// Loads the embedded background and the card strip. The card back is the first 38x38 tile,
		/// and the face for id n sits at x = 38 * n, so ids start at 1 to skip the back tile (id 1
		/// is at x 38).
		/// </summary>
		public NSGameField()
		{
			startit = false;
			CurrentKeySelected = -1;

			GameType = -1;
			
			drawing = false;
			ready = false;

			Assembly a = Assembly.GetExecutingAssembly();

			// Cargar el fondo
			Stream str;
			str = a.GetManifestResourceStream("MelteVia.background.png");
			bgImage = new Bitmap(str);


			// Cargar las imagenes
			str = a.GetManifestResourceStream("MelteVia.cards.png");
			Card.cardImages = new Bitmap(str);

			// Set rect card closed(back)
			Card.closedRect = new Rectangle(0,0,38,38);

			// Create offscreen space

			drawPanel = new Bitmap(1,1);
			fullBackground = new Bitmap(1,1);
	
			paintArea = new Rectangle();
			srcRect = new Rectangle();
			destRect = new Rectangle();

			// Image Attributes used to make transparent
			ia = new ImageAttributes();
			ia.SetColorKey(Color.Aquamarine, Color.Aquamarine);

			cardsArray = new ArrayList();

			// card start timer
			gameStarted = false;
			
			showCardsTimer = new Timer();
			showCardsTimer.Tick += new EventHandler(OnTick);

			correctOpenTimer = new Timer();
			correctOpenTimer.Tick += new EventHandler(OnCorrectOpen);
			correctOpenTimer.Interval = 1000;

			falseOpenTimer = new Timer();
			falseOpenTimer.Tick += new EventHandler(OnFalseOpen);
			falseOpenTimer.Interval = 1000;

			secondsLeft = -1;

			gameDuration = new Timer();
			gameDuration.Tick += new EventHandler(OnGameDuration);
			gameDuration.Interval = 1000;

			// FIND SPECIAL PLATFORM
			if (ZalviMex.NSAbout.Platform == ZalviMex.NSAbout.Platforms.SmartPhone)
			{
				SmartPhonePlatform = true;
			}
			else
			{
				SmartPhonePlatform = false;
			}


		}

		/// <summary>
		/// Starts a new board. For a 4x3 grid, p holds ids 1 to 6, each twice, and each cell takes
		/// a random entry from p and removes it, so every id appears on exactly two cards.
		/// </summary>
		public void Init(int gametype)
		{
			cardsArray.Clear();

			GameType = gametype;
			gameStarted = false;
			CurrentKeySelected = -1;

			secondsLeft = -1;

			getGameScreen(out sWidth, out gameW, out gameH);

			int k, j;
			int id;
			Random r;

			// Generar la secuencial
			ArrayList p = new ArrayList();
			id = 1;
			for(k=0; k<(gameW*gameH/2); k++)
			{
				p.Add(id);
				p.Add(id);
				++id;
			}

			// Centers the grid horizontally and raises it 30 pixels to leave room for the status
			// line, clamped at 0. For example, 240x268 with 6x6 cells of 40 gives offsetX 0 and
			// offsetY (28/2) - 30 = -16, which becomes 0.
			offsetX = (this.ClientSize.Width - (sWidth * gameW))/2;
			offsetY = (this.ClientSize.Height - (sWidth * gameH))/2 - 30;
			
			if (offsetY < 0)
			{
				offsetY = 0;
			}

			// Inicializar la tabla
			
			r = new Random();
			for(k=0; k<gameW; k++)
			{
				for(j=0; j<gameH; j++)
				{
					Card c = new Card();
					c.state = Card.States.Closed;

					// With a single entry left, it is taken directly instead of through Random.
					if (p.Count == 1)
					{
						id = (int)p[0];
						p.Clear();
					}
					else
					{
						id = r.Next(0,p.Count);
						int oid = id;
						id = (int)p[id];
						p.RemoveAt(oid);
					}

					c.id = id;

					c.srcRect.X = 38*id;
					c.srcRect.Y = 0;
					c.srcRect.Width = 38;
					c.srcRect.Height = 38;

					// The +1 offset and -2 size leave a one-pixel gap on each side of a card.
					c.destRect.X = offsetX + (k * sWidth) + 1;
					c.destRect.Y = offsetY + (j * sWidth) + 1;
					c.destRect.Width = sWidth - 2;
					c.destRect.Height = sWidth - 2;

					c.Score = 1000;
					
					cardsArray.Add(c);
				}
			}

		
			// Waits for the first click or key to start the preview; the steps count is also
			// reset.
			startit = true;

			steps = 0;
		}


		/// <summary>
		/// Requires a Parent and a cardsArray filled by Init for the same GameType, since the loop
		/// reads gameW * gameH cards by index. It moves the cards but keeps their order, ids and
		/// states.
		/// </summary>
		public void ForceResize()
		{
			{

				this.Location = new Point(0,0);

				this.ClientSize = new Size(this.Parent.ClientSize.Width, this.Parent.ClientSize.Height);
				
				paintArea.X = 0;
				paintArea.Y = 0;
				paintArea.Width = this.ClientSize.Width;
				paintArea.Height = this.ClientSize.Height;
			

				ready = true;
				
				getGameScreen(out sWidth, out gameW, out gameH);

				offsetX = (this.ClientSize.Width - (sWidth * gameW))/2;
				offsetY = (this.ClientSize.Height - (sWidth * gameH))/2 - 30;
			
				if (offsetY < 0)
				{
					offsetY = 0;
				}

				int k,j;

				int cc = 0;
				for(k=0; k<gameW; k++)
				{
					for(j=0; j<gameH; j++,cc++)
					{
						Card c = (Card)cardsArray[cc];

						// Screens wider than 320 on a Pocket PC or Smartphone get a 2-pixel gap around
						// each card instead of 1.
						if (Screen.PrimaryScreen.Bounds.Width > 320)
						{
							if (ZalviMex.NSAbout.Platform == ZalviMex.NSAbout.Platforms.PocketPC || ZalviMex.NSAbout.Platform == ZalviMex.NSAbout.Platforms.SmartPhone)
							{
								c.destRect.X = offsetX + (k * sWidth) + 2;
								c.destRect.Y = offsetY + (j * sWidth) + 2;
								c.destRect.Width = sWidth - 4;
								c.destRect.Height = sWidth - 4;
								continue;
							}
						}


						c.destRect.X = offsetX + (k * sWidth) + 1;
						c.destRect.Y = offsetY + (j * sWidth) + 1;
						c.destRect.Width = sWidth - 2;
						c.destRect.Height = sWidth - 2;
					}
				}
			}

			if (!this.Visible)
			{
				return;
			}

			Graphics graficos = this.CreateGraphics();
			DrawField(ref graficos);
			graficos.Dispose();
		}

		/// <summary>
		/// Left empty so the background is not erased before each paint; DrawField covers the whole
		/// paintArea, which avoids flicker.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}


		/// <summary>
		/// Loop counters and tile counts used by DrawField.
		/// </summary>
		private int repeatCountX, i, repeatCountY, j;
		private int sWidth, gameW, gameH;
		private int offsetX, offsetY;
		
		protected override void OnPaint(PaintEventArgs e)
		{
			if (!ready)
			{
				return;
			}

			Graphics g = e.Graphics;

			DrawField(ref g);


			base.OnPaint(e);
		}

		/// <summary>
		/// Returns at once if a draw is already running. The tiled background is rebuilt only when
		/// paintArea changes size; each frame after that copies the cache and then draws the cards
		/// and the status line on top.
		/// </summary>
		private void DrawField(ref Graphics g)
		{			
			if (!drawing)
			{
				drawing = true;
			}
			else
			{
				return;
			}

			// Create the buffer
			
			if ((drawPanel == null) || (drawPanel.Height != paintArea.Height) || (drawPanel.Width != paintArea.Width))
			{
				if (drawPanel != null) drawPanel.Dispose();
				if (fullBackground != null) fullBackground.Dispose();
				drawPanel = new Bitmap(paintArea.Width, paintArea.Height);
				fullBackground = new Bitmap(paintArea.Width, paintArea.Height);

				
				// Create the graphics object that will do the 
				// paining operations for us 
				Graphics bg = Graphics.FromImage(fullBackground);


				// Calcular cuantas veces debemos repetir el dibujo
				// del fondo
				repeatCountX = paintArea.Width / bgImage.Width + 1;
				repeatCountY = paintArea.Height / bgImage.Height + 1;
			
				// Dibujar el fondo simple
				srcRect.X = 0;
				srcRect.Y = 0;
				srcRect.Width = bgImage.Width;
				srcRect.Height = bgImage.Height;
				destRect.Width = bgImage.Width;
				destRect.Height = bgImage.Height;

				for (i=0; i<repeatCountX; i++)
				{
					destRect.X = i * bgImage.Width;
					for (j=0; j<repeatCountY; j++)
					{
						destRect.Y = j * bgImage.Height;
						bg.DrawImage(bgImage, destRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel, ia);
					}
				}
			
				bg.Dispose();
			}
			
			Graphics buffer = Graphics.FromImage(drawPanel);
			// Copying the cached background clears the previous frame in drawPanel.
			buffer.DrawImage(fullBackground, paintArea, paintArea.X, paintArea.Y, paintArea.Width, paintArea.Height, GraphicsUnit.Pixel, ia);
	
			// Dibujar las cartas
			foreach(Card c in cardsArray)
			{
				c.DrawCard(ref buffer);
			}


			// Dibujar los marcadores
			buffer.DrawLine(pen, 0, sWidth * gameH + offsetY*2 + 1, this.ClientSize.Width, sWidth * gameH + offsetY*2 + 1);

			// The status line shows the countdown, the start prompt (one line on SmartPhone, two
			// elsewhere), or the step count and the clock, in that order of priority.
			if (secondsLeft != -1)
			{
				buffer.DrawString(ZalviMex.MultiLang.LangItem("seconds_left") + secondsLeft, sFont, fontBrush, 10, sWidth * gameH + offsetY*2 + 7);
			}
			else if (startit)
			{
				if (!SmartPhonePlatform)
				{
						sfStr = buffer.MeasureString(ZalviMex.MultiLang.LangItem("start_game"), lFont);
						leftOffset = (int)((drawPanel.Width - sfStr.Width)/2);
						buffer.DrawString(ZalviMex.MultiLang.LangItem("start_game"), lFont, fontBrush, leftOffset,sWidth * gameH + offsetY*2 + 1);
					
						sfStr = buffer.MeasureString(ZalviMex.MultiLang.LangItem("start_game2"), lFont);
						leftOffset2 = (int)((drawPanel.Width - sfStr.Width)/2);	
						buffer.DrawString(ZalviMex.MultiLang.LangItem("start_game2"), lFont, fontBrush, leftOffset2, sWidth * gameH + offsetY*2 + 1 + sfStr.Height);
				}
				else
				{
					sfStr = buffer.MeasureString(ZalviMex.MultiLang.LangItem("start_game3"), lFont);
					leftOffset = (int)((drawPanel.Width - sfStr.Width)/2);
					buffer.DrawString(ZalviMex.MultiLang.LangItem("start_game3"), lFont, fontBrush, leftOffset,sWidth * gameH + offsetY*2 + 1);

				}
			}
			else
			{
				buffer.DrawString(ZalviMex.MultiLang.LangItem("steps") + steps, sFont, fontBrush, 10, sWidth * gameH + offsetY*2 + 7);

				// Formats the clock as mm:ss. 75 seconds gives "15", then "1:15", then "01:15";
				// 605 seconds gives "10:05", which already has 5 characters.
				int minutes = gameDurationSeconds / 60;
				int seconds = gameDurationSeconds % 60;

				string si = seconds.ToString();
				if (si.Length < 2)
					si = "0" + si;
				si = minutes.ToString() + 
					":" + 
					si;

                
				if (si.Length < 5)
					si = "0" + si;

				sfStr = buffer.MeasureString(si, sFont);
				buffer.DrawString(si, sFont, fontBrush,  (int)(this.ClientSize.Width - sfStr.Width - 10), sWidth * gameH + offsetY*2 + 7);
			}
			buffer.Dispose();
			
			// Copies the finished frame to the target in a single draw.
			g.DrawImage(drawPanel, paintArea, paintArea.X, paintArea.Y, paintArea.Width, paintArea.Height, GraphicsUnit.Pixel, ia);
			drawing = false;
		}

		//
		// Case states
		//
		public class Card
		{
			/// <summary>
			/// Pair identifier shared by exactly two cards; it also selects the face tile.
			/// </summary>
			public int id;

			private ImageAttributes ia;

			/// <summary>
			/// Holds one of the States constants.
			/// </summary>
			public int state;
			public Rectangle destRect;
			public Rectangle srcRect;

			public static Bitmap cardImages;
			public static Rectangle closedRect;

			/// <summary>
			/// Starts at 1000 in Init and is halved on each miss by OnFalseOpen, with a floor of 1.
			/// </summary>
			public int Score;

			public bool keySelected;

			public Card()
			{
				ia = new ImageAttributes();
				ia.SetColorKey(Color.Aquamarine, Color.Aquamarine);
		
				srcRect = new Rectangle();
				destRect = new Rectangle();

				keySelected = false;
			}
           
			private Rectangle selectedRect = new Rectangle();
			private Pen redPen = new Pen(Color.Red);
			private Pen blackPen = new Pen(Color.Black);

			/// <summary>
			/// An open card draws its face from srcRect with a black border, and a closed card
			/// draws the shared back tile. A removed card draws nothing, leaving the background
			/// visible. keySelected adds three nested red rectangles, making a cursor border 3
			/// pixels thick.
			/// </summary>
			public void DrawCard(ref Graphics g)
			{
				switch(state)
				{
					case States.Open:
						g.DrawImage(cardImages, destRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel, ia);

							selectedRect.X = destRect.X;
							selectedRect.Y = destRect.Y;
							selectedRect.Width = destRect.Width - 1;
							selectedRect.Height = destRect.Height - 1;
							
							g.DrawRectangle(blackPen, selectedRect);
						


						break;


					case States.Closed:

						g.DrawImage(cardImages, destRect, closedRect.X, closedRect.Y, closedRect.Width, closedRect.Height, GraphicsUnit.Pixel, ia);
				
							selectedRect.X = destRect.X;
							selectedRect.Y = destRect.Y;
							selectedRect.Width = destRect.Width - 1;
							selectedRect.Height = destRect.Height - 1;



						break;


				}

				if (keySelected)
				{

						selectedRect.X = destRect.X - 1;
						selectedRect.Y = destRect.Y - 1;
						selectedRect.Width = destRect.Width + 1;
						selectedRect.Height = destRect.Height + 1;

						g.DrawRectangle(redPen, selectedRect);

						selectedRect.X = destRect.X;
						selectedRect.Y = destRect.Y;
						selectedRect.Width = destRect.Width - 1;
						selectedRect.Height = destRect.Height -1;

						g.DrawRectangle(redPen, selectedRect);

						selectedRect.X = destRect.X + 1;
						selectedRect.Y = destRect.Y + 1;
						selectedRect.Width = destRect.Width - 3;
						selectedRect.Height = destRect.Height - 3;

						g.DrawRectangle(redPen, selectedRect);

				}
			}
			
			/// <summary>
			/// Both edges are tested inclusively against the Rectangle bounds.
			/// </summary>
			public bool isInside(int x, int y)
			{
				if ((x >= destRect.Left) && (x <= destRect.Right))
				{
					if ((y >= destRect.Top) && (y <= destRect.Bottom))
					{
						return true;
					}
				}
				return false;
			}
			
			public class States
			{
				public const int Closed = 0;
				public const int Open= 1;
				public const int Removed = 2;
			}
		}
		//
		// Game types
		//
		public class GameTypes
		{
			/// <summary>
			/// Values passed to Init; Demo matches Normal in layout but gets no time bonus in
			/// GameOver.
			/// </summary>
			public const int Normal = 2;
			public const int Small = 1;
			public const int Smallest = 0;
			public const int Demo = 3;
		}

		/// <summary>
		/// Disables all four timers and input. startit is left unchanged.
		/// </summary>
		public void StopEverything()
		{
			showCardsTimer.Enabled = false;
			correctOpenTimer.Enabled = false;
			falseOpenTimer.Enabled = false;
			gameDuration.Enabled = false;
			gameStarted = false;
		}


		public event GameOverHandler OnGameOverEvent;

		/// <summary>
		/// The time bonus divides the base time by the elapsed seconds and truncates to tens. For
		/// Smallest at 70 seconds: 120000 / 70 = 1714, then 171 * 10 = 1710, which is added to the
		/// card-score sum.
		/// </summary>
		void GameOver(int score) 
		{ 
			int FinalScore = 0;
			StopEverything();
			
			GameOverArgs e1 = new GameOverArgs();


			e1.Score = score;
			e1.GameType = GameType;

			// An abandoned game (-1) keeps that score and leaves GameSteps and GameTime unset.
			if (e1.Score != -1)
			{
				// Time bonus
				switch(GameType)
				{
					case GameTypes.Smallest:
						FinalScore = 2*60*1000 / gameDurationSeconds /10 * 10;
						break;
	
					case GameTypes.Small:
						FinalScore = 5*60*1000 / gameDurationSeconds /10 * 10;
						break;

					case GameTypes.Normal:
						FinalScore = 9*60*1000 / gameDurationSeconds /10 * 10;
						break;
				}
			
				e1.Score = e1.Score + FinalScore;
				e1.GameSteps = steps;

				int minutes;
				int seconds;
				minutes = gameDurationSeconds / 60;
				seconds = gameDurationSeconds  % 60;

				e1.GameTime = seconds.ToString();
				if (e1.GameTime.Length < 2)
				{
					e1.GameTime = "0" + e1.GameTime;
				}
				e1.GameTime = minutes.ToString() +
					":" +
					e1.GameTime;

				if (e1.GameTime.Length < 5)
				{
					e1.GameTime = "0" + e1.GameTime;
				}

			}

			OnGameOverEvent(this, e1); 
		}
		
		/// <summary>
		/// Used by DrawField to center the start prompt lines.
		/// </summary>
		int leftOffset, leftOffset2;
		SizeF sfStr;
	}

	/// <summary>
	/// Payload of OnGameOverEvent; Score is -1 when the player quit with Back.
	/// </summary>
	public class GameOverArgs: EventArgs 
	{
		public int Score;
		public int GameSteps;
		public string GameTime;
		public int GameType;
	}
}
