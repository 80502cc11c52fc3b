/*
 * Runs a memory pairs game drawn on a user control. Init lays out a shuffled grid of paired cards,
 * and the first key or click shows all cards during a countdown. After that the player opens cards
 * two at a time. Cards live in cardsArray in column-major order, which the layout loops and the
 * keyboard navigation both depend on. Four Windows Forms timers drive the preview countdown, the
 * one-second pause after a matching or mismatching pair, and the game clock, while gameStarted
 * blocks input whenever a pause is pending. Every change redraws through DrawField, and when all
 * cards are removed, GameOver adds a time bonus and raises OnGameOverEvent.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using ZalviMex;
using System.Reflection;

namespace MelteVia
{
	/// <summary>
	///  NSGameField.cs
	/// </summary>
	public class NSGameField : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// One grid cell: id pairs it with its twin, state picks how it is drawn, and Score decays
		/// each time the card is part of a mismatched pair.
		/// </summary>
		public class Card
		{		    
			public int id;
			private ImageAttributes ia;
			public int state;
			public Rectangle destRect;
			public Rectangle srcRect;		    
			/// <summary>
			/// Shared sprite sheet of 38-pixel squares; the card back sits at x 0 (closedRect) and
			/// the face for id n at x 38*n, as set in Init.
			/// </summary>
			public static Bitmap cardImages;			
			public static Rectangle closedRect;
			public int Score;
            /// <summary>
            /// Scratch rectangle reused for every outline, so DrawCard allocates nothing per call.
            /// </summary>
            Rectangle selectedRect= new System.Drawing.Rectangle();
            public bool keySelected;
            Pen redPen = new Pen(Color.Red);
            Pen blackPen=new Pen(Color.Black);
			public class States
			{
				public	const	int	Closed	=	0;
				public	const	int	Open	=	1;
				public	const	int	Removed	=	2;
			}
			
			public Card()
			{
				// Aquamarine pixels in the sprite sheet are treated as transparent when drawn.
				ia	=	new	ImageAttributes();
				ia.SetColorKey(Color.Aquamarine,	Color.Aquamarine);
				srcRect = new Rectangle();
				destRect = new Rectangle();
                keySelected= false;
			}
			
			/// <summary>
			/// Open draws the face from srcRect with a black outline, Closed draws the back, and
			/// Removed draws nothing, leaving the background visible. A keyboard-selected card also
			/// gets three nested red rectangles one pixel apart, forming a three-pixel frame on the
			/// cell edge.
			/// </summary>
			public void DrawCard(ref Graphics g)
			{
				
                switch (state)
				{
                    // Case values are the States constants: 1 is Open, 0 is Closed.
                    case 1:
						g.DrawImage(cardImages,destRect,srcRect.X,srcRect.Y,srcRect.Width,srcRect.Height,GraphicsUnit.Pixel,ia);
						selectedRect.X=destRect.X;
						selectedRect.Y=destRect.Y;
                        // DrawRectangle covers Width+1 pixels, so subtracting one keeps the
                        // outline inside destRect.
                        selectedRect.Width= destRect.Width- 1;
            			selectedRect.Height= destRect.Height-1;
                        g.DrawRectangle(blackPen,selectedRect);
                        break;
                    case 0:
						g.DrawImage(cardImages,destRect,closedRect.X,closedRect.Y,closedRect.Width,closedRect.Height,GraphicsUnit.Pixel,ia);
			            selectedRect.X=destRect.X;
			            selectedRect.Y=destRect.Y;
                        selectedRect.Width= destRect.Width- 1;
            			selectedRect.Height= destRect.Height-1;
						break;
				}
                //Selected Key Render
                if (keySelected)
                {
			        selectedRect.X=destRect.X-1;
			        selectedRect.Y=destRect.Y-1;
                    selectedRect.Width= destRect.Width+ 1;
        			selectedRect.Height= destRect.Height+ 1;                
                    g.DrawRectangle(redPen,selectedRect);        
			        selectedRect.X=destRect.X;
			        selectedRect.Y=destRect.Y;
                    selectedRect.Width= destRect.Width- 1;
        			selectedRect.Height= destRect.Height- 1;
                    g.DrawRectangle(redPen,selectedRect);        	
			        selectedRect.X=destRect.X+1;
			        selectedRect.Y=destRect.Y+1;
                    selectedRect.Width= destRect.Width- 3;
        			selectedRect.Height= destRect.Height- 3;
                    g.DrawRectangle(redPen,selectedRect);        	
                }
			}
			/// <summary>
			/// The hit test is inclusive on all four edges, and Right and Bottom are one past the
			/// last pixel, so a point one pixel beyond the card still counts. Init and ForceResize
			/// leave a gap of at least one pixel between neighbours, so no point matches two cards.
			/// </summary>
			public bool isInside(int x,int y)
			{
				if (!(x < destRect.Left | x > destRect.Right | y < destRect.Top | y > destRect.Bottom))
					return true;
				else
					return false;
			}
		}
		
		#region Фон игры
		/// <summary>
		/// Tile image repeated across the control to form the background.
		/// </summary>
		private Bitmap bgImage;
		#endregion
		private Pen pen=new Pen(Color.Black);
		private Font sFont=new Font("Verdana",10,FontStyle.Bold);
		private Font lFont=new Font("Verdana",8,FontStyle.Bold);
		private SolidBrush fontBrush=new SolidBrush(Color.Black);
		private	int steps;
		/// <summary>
		/// Pre-tiled background at the current paint size, rebuilt only when paintArea changes
		/// size; drawPanel is the offscreen frame composed on top of it.
		/// </summary>
		private Bitmap fullBackground;
		/// <summary>
		/// Guard that makes DrawField return at once if a draw is already in progress.
		/// </summary>
		private bool drawing;
		private Bitmap drawPanel;
        private	Rectangle paintArea;
        private	Rectangle srcRect;
        private	Rectangle destRect;
        private	ImageAttributes ia;
        /// <summary>
        /// Cards in column-major order: index = column*gameH + row, matching the nested loops in
        /// Init and ForceResize.
        /// </summary>
        private	ArrayList cardsArray;
        /// <summary>
        /// One of GameTypes, or -1 before Init.
        /// </summary>
        private int	GameType;
	    /// <summary>
	    /// True when NSAbout.Platform is 2; DrawField then shows the single-line start prompt.
	    /// </summary>
	    private bool SmartPhonePlatform;
	    private bool ready;
        private	int repeatCountX; 
        private	int	i;
        private	int repeatCountY; 
        private	int	j;
        /// <summary>
        /// Cell side in pixels; gameW and gameH are the grid's columns and rows.
        /// </summary>
        private	int	sWidth;
        private	int	gameW;
        private	int	gameH;
        private	int	offsetX;
        private	int	offsetY;
        private	bool gameStarted;
        /// <summary>
        /// Preview countdown, or -1 when no countdown is shown; DrawField checks for -1 to choose
        /// the status text.
        /// </summary>
        private	int secondsLeft;
    	private	System.Windows.Forms.Timer showCardsTimer;
		private	System.Windows.Forms.Timer correctOpenTimer;        
		private	System.Windows.Forms.Timer falseOpenTimer;        
		private	System.Windows.Forms.Timer gameDuration;
	    /// <summary>
	    /// Set by Init so that the next key or click starts the preview instead of opening a card.
	    /// </summary>
	    private bool startit;
	    private int gameDurationSeconds;
	    /// <summary>
	    /// First opened card of the current pair, null while no card of a pair is open.
	    /// </summary>
	    private Card selectedCard;
	    /// <summary>
	    /// Index into cardsArray of the keyboard cursor, -1 while hidden.
	    /// </summary>
	    private int CurrentKeySelected;
	    private	SizeF sfStr;
        #region Параметры игры
		/// <summary>
		/// Grid sizes are chosen in getGameScreen; Demo lays out like Normal but gets no time bonus
		/// in GameOver.
		/// </summary>
		public class GameTypes{
			public	const	int Normal	=	2;
			public	const	int Small	=	1;
			public	const	int Smallest	=	0;    
            public	const	int Demo	=	3;
		}
		#endregion

        private int leftOffset;
        private int leftOffset2;
	    
	    /// <summary>
	    /// Loads the background and card sprite sheet from embedded resources and wires up the
	    /// timers. The 1x1 bitmaps make the first DrawField rebuild both at the real size.
	    /// ForceResize relies on cardsArray holding gameW*gameH cards, so Init must run before it.
	    /// </summary>
	    public NSGameField()
		{
		    startit= false;
		    CurrentKeySelected= -1;
			GameType = -1;
			drawing = false;
			ready = false;
			Assembly a = Assembly.GetExecutingAssembly();
			System.IO.Stream bmpStream = a.GetManifestResourceStream("MelteVia.background.png");			
			bgImage = new Bitmap(bmpStream);
			bmpStream = a.GetManifestResourceStream("MelteVia.cards.png");
			Card.cardImages = new Bitmap(bmpStream);			
			// The card back is the first 38x38 square of the sheet.
			Card.closedRect = new Rectangle(0,0,38,38);
			drawPanel = new Bitmap(1, 1);
			fullBackground = new Bitmap(1, 1);
			paintArea = new Rectangle();
			srcRect = new Rectangle();
			destRect = new Rectangle();
			ia=new ImageAttributes();
		    ia.SetColorKey(Color.Aquamarine,Color.Aquamarine);
			cardsArray=new ArrayList();
			gameStarted=false;
			showCardsTimer = new System.Windows.Forms.Timer();
			showCardsTimer.Tick += new EventHandler(OnTick);

			correctOpenTimer = new System.Windows.Forms.Timer();
			correctOpenTimer.Tick += new EventHandler(OnCorrectOpen);
			correctOpenTimer.Interval=1000;

			falseOpenTimer = new System.Windows.Forms.Timer();
			falseOpenTimer.Tick += new EventHandler(OnFalseOpen);
			falseOpenTimer.Interval=1000;

			secondsLeft=-1;
			
			gameDuration = new System.Windows.Forms.Timer();
			gameDuration.Tick += new EventHandler(OnGameDuration);
			gameDuration.Interval=1000;
			//Определение текущей платформы
			if (NSAbout.Platform==2)
				SmartPhonePlatform=true;
			else
				SmartPhonePlatform=false;

			
		}
		//Обработка событий таймера
		private void OnGameDuration( object sender,EventArgs e) 
		{
		    // Game clock: counts the seconds since the preview ended and redraws so the mm:ss
		    // display updates.
		    gameDurationSeconds++;
			Graphics tg;
			tg = this.CreateGraphics();
			DrawField(ref tg);
			tg.Dispose();
		}
		/// <summary>
		/// Fires one second after a matching pair: both open cards become Removed, and the same
		/// pass counts removed cards to detect the end. When every card is gone, the score is the
		/// sum of all remaining card Scores; otherwise input is re-enabled.
		/// </summary>
		private void OnCorrectOpen( object sender,EventArgs e) 
		{
			// Turned off first so the pause fires only once.
			correctOpenTimer.Enabled=false;
			int removedCount=0;
			Card card;
			foreach (Card tmpCard in cardsArray)
			{
			    card=(Card)tmpCard;
			    if (card.state==Card.States.Open)
			        card.state=Card.States.Removed;
			    if (card.state==Card.States.Removed)
			        removedCount++;
			}
            selectedCard=null;
			//Если все карты убраны
			if (cardsArray.Count==removedCount)
			{
				int tmpScore=0;
				foreach (Card tmpCard in cardsArray)
				{
				    card=(Card)tmpCard;
					tmpScore+=card.Score;
				}
				GameOver(tmpScore);
			}
			else
			{
				Graphics tg;
				tg = this.CreateGraphics();
				DrawField(ref tg);
				tg.Dispose();
				gameStarted=true;
			}
		}
		
		/// <summary>
		/// Fires one second after a mismatch: both open cards flip back and each loses half its
		/// Score, with 61–99 clamped to 80 and anything under 5 set to 1. From 1000 a card drops to
		/// 500, 250, 125, 62→80, 40, 20, 10, 5, 2→1, then stays at 1.
		/// </summary>
		private void OnFalseOpen( object sender,EventArgs e)
		{
			falseOpenTimer.Enabled=false;
            Card card;
			foreach (Card tmpCard in cardsArray)
			{
			    card=(Card)tmpCard;
				
			    if (card.state==Card.States.Open)
			    {
			        card.state=Card.States.Closed;
			        card.Score = card.Score/2;
			        if (card.Score > 60 & card.Score < 100) card.Score = 80;
			        if (card.Score < 5) card.Score = 1;
			    }
			}
	            selectedCard=null;
			Graphics tg;
			tg = this.CreateGraphics();
			DrawField(ref tg);
			tg.Dispose();
			gameStarted=true;
		}
		
		/// <summary>
		/// Preview countdown: starting from 7, each one-second tick decrements and shows the
		/// seconds left. The tick that finds 0 closes every card, enables input and starts the game
		/// clock from zero, so the preview lasts about eight seconds.
		/// </summary>
		private void OnTick(Object myObject, EventArgs myEventArgs) 
		{
		    Card card;	
			
			if (secondsLeft>0)
				secondsLeft--;
			else
			{
				secondsLeft=-1;
				showCardsTimer.Enabled=false;
                foreach (Card tmpCard in cardsArray)
				{
				    card=(Card)tmpCard;
					card.state=Card.States.Closed;			
				}
				gameStarted=true;
				selectedCard=null;
				gameDurationSeconds=0;
				gameDuration.Enabled=true;
				
			}	
			
			Graphics tg;
			tg = this.CreateGraphics();
			DrawField(ref tg);
			tg.Dispose();
			
		}
		/// <summary>
		/// Opens every card and starts the seven-second preview, the same steps OnKeyDown and
		/// OnMouseDown take while startit is set.
		/// </summary>
		private void OnStartGame( object sender, MouseEventArgs e)
		{
		    Card card;	
			
           	foreach (Card tmpCard in cardsArray)
			{
			    
				card=(Card)tmpCard;
				card.state=Card.States.Open;			
			}
				
			secondsLeft=7;
			showCardsTimer.Interval=1000;
			showCardsTimer.Enabled=true;
			Graphics tg;
			tg = this.CreateGraphics();
			DrawField(ref tg);
			tg.Dispose();
		}

		/// <summary>
		/// Picks the grid's columns (width), rows (height) and cell side from GameType and
		/// orientation. The cell side is the control width divided by 6 in portrait and by 9 in
		/// landscape for every type, so smaller grids keep the same card size; a 240-pixel-wide
		/// portrait control gives 40-pixel cells. An unknown GameType leaves all three at 0.
		/// </summary>
		private void getGameScreen( out int sWidth,out int width,out int height)
		{
			height = width = sWidth = 0;
			switch (GameType)
			{
				case	GameTypes.Normal:
					// Normal uses 6x6 in portrait and 9x4 in landscape; both hold 36 cards, or 18
					// pairs.
					if (this.ClientSize.Width < this.ClientSize.Height)
					{
						width = 6;
						height = 6;
						sWidth = this.ClientSize.Width / 6;
					}
					else
					{
						width = 9;
						height = 4;
						sWidth = this.ClientSize.Width / 9;
					}

					break;
				case	GameTypes.Small	:
					if (this.ClientSize.Width < this.ClientSize.Height)
					{
						// Small is 5x4 in both orientations: 20 cards, 10 pairs.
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
                   case	 GameTypes.Demo:
					if (this.ClientSize.Width < this.ClientSize.Height)
					{
						width = 6;
						height = 6;
						sWidth = this.ClientSize.Width / 6;
					}
					else
					{
						width = 9;
						height = 4;
						sWidth = this.ClientSize.Width / 9;
					}

					break;
				case	GameTypes.Smallest	:
					if (this.ClientSize.Width < this.ClientSize.Height)
					{
						// Smallest is 4x3 in both orientations: 12 cards, 6 pairs.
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
			}	
		}
		
		/// <summary>
		/// Keyboard play mirrors OnMouseDown. While play is on, the first key of any kind only
		/// shows the cursor on card 0. Later, arrows or WASD move the cursor with wraparound, and
		/// Return or Space opens the card under it. Before the preview, any key starts the preview
		/// instead.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			bool mustdraw=false;
			if(!Visible) return;
			if (gameStarted)
			{
			    if (CurrentKeySelected==-1)
			    {
			        CurrentKeySelected= 0;
			        Card tmpCard= ((Card)cardsArray[CurrentKeySelected]);
			        tmpCard.keySelected= true;
			        mustdraw= true;
			    }
			    else
			    switch (e.KeyCode)
			    {
			        
                    case Keys.Right:
                    case Keys.D: 
     				    
				        ((Card)cardsArray[CurrentKeySelected]).keySelected= false;
			            // Right moves one column, which is +gameH in column-major order, and wraps
			            // from the last column to the same row of the first. With a 6x6 grid,
			            // index 32 (column 5, row 2) → 38 → 2.
			            CurrentKeySelected+= gameH;
			            if (CurrentKeySelected>=gameH*gameW) CurrentKeySelected-=gameH*gameW;
			            ((Card)cardsArray[CurrentKeySelected]).keySelected= true;
			            mustdraw= true;
                    break;
                    case Keys.Left: 
                    case Keys.A: 
     				    
				        ((Card)cardsArray[CurrentKeySelected]).keySelected=false;
			            // Left moves one column back (-gameH) and wraps from the first column to
			            // the same row of the last.
			            CurrentKeySelected -= gameH;
			            if (CurrentKeySelected < 0) CurrentKeySelected += gameH * gameW;
			            ((Card)cardsArray[CurrentKeySelected]).keySelected= true;
			            mustdraw= true;
                    break;
                    
                    case Keys.Down: 
                    case Keys.S: 
     				    
				        ((Card)cardsArray[CurrentKeySelected]).keySelected= false;
			            CurrentKeySelected ++;
			            // Down moves one row. Stepping past the bottom lands on a multiple of
			            // gameH, the next column's top, so subtracting gameH wraps to the top of
			            // the same column; with gameH 6, index 5 → 6 → 0.
			            if (CurrentKeySelected % gameH == 0 ) CurrentKeySelected -= gameH;
			            ((Card)cardsArray[CurrentKeySelected]).keySelected= true;
			            mustdraw= true;
                    break;
                    case Keys.Up: 
                    case Keys.W: 
     				    
				        ((Card)cardsArray[CurrentKeySelected]).keySelected= false;
			            // Up from the top row (index a multiple of gameH) wraps to the bottom of
			            // the same column, e.g. 6 → 11 with gameH 6.
			            if ((CurrentKeySelected  % gameH == 0) ) CurrentKeySelected = CurrentKeySelected + gameH -1;
			            else CurrentKeySelected--;
			            ((Card)cardsArray[CurrentKeySelected]).keySelected= true;
			            mustdraw= true;
                    break;
                    
                    case Keys.Return: 
                    case Keys.Space: 
			            Card tmpCard= ((Card)cardsArray[CurrentKeySelected]);
			            // A card already Open or Removed is ignored, so choosing the first card of
			            // a pair again changes nothing.
			            if (tmpCard.state==Card.States.Closed && selectedCard==null)
			            {
							tmpCard.state=Card.States.Open;
							// Every opened card counts as one step.
							steps++;
						    selectedCard=tmpCard;
    					    mustdraw= true;
			            }
			            else if(tmpCard.state==Card.States.Closed && selectedCard!=null)
			            {
							// Matching ids complete a pair. Either way the second card stays open
							// until the one-second timer fires, and clearing gameStarted blocks
							// input until then.
							if (tmpCard.id==selectedCard.id)
							{
								tmpCard.state=Card.States.Open;
								steps++;
								correctOpenTimer.Enabled=true;
							}
							else
							{
								tmpCard.state=Card.States.Open;
								steps++;
								falseOpenTimer.Enabled=true;
							}
							gameStarted=false;
						  mustdraw= true;
			            }
                    break;
                }
			}
			else if (startit)
			{
               	// Starts the preview: all cards face up, with a seven-second countdown that OnTick
               	// runs.
               	startit=false;                

                foreach (Card tmpCard in cardsArray)
				{
					tmpCard.state=Card.States.Open;			
				}
				secondsLeft=7;
				showCardsTimer.Interval=1000;
				showCardsTimer.Enabled=true;
				mustdraw= true;			    
			}			
			if (mustdraw) 
			{
    			Graphics tg;
			    tg = this.CreateGraphics();
			    DrawField(ref tg);
			    tg.Dispose();
			}
		}

		/// <summary>
		/// Finds the card under the pointer and applies the same opening rules as the keyboard, and
		/// any click on a card hides the keyboard cursor. Clicks between cards do nothing. While
		/// startit is set, the first click anywhere starts the preview.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (gameStarted)
			{
				foreach (Card tmpCard in cardsArray)
				{
					if (tmpCard.isInside(e.X, e.Y))
					{
						if (tmpCard.state==Card.States.Closed && selectedCard==null)
						{
							tmpCard.state=Card.States.Open;
							steps++;
						    selectedCard=tmpCard;
						}
						else if(tmpCard.state==Card.States.Closed && selectedCard!=null)
						{
							if (tmpCard.id==selectedCard.id)
							{
								tmpCard.state=Card.States.Open;
								steps++;
								correctOpenTimer.Enabled=true;
							}
							else
							{
								tmpCard.state=Card.States.Open;
								steps++;
								falseOpenTimer.Enabled=true;
							}
							gameStarted=false;
						}
    				    if (CurrentKeySelected!=-1)      
    				    {
			                ((Card)cardsArray[CurrentKeySelected]).keySelected=false;
			                CurrentKeySelected=-1;
			            }
			            Graphics tg;
			            tg = this.CreateGraphics();
			            DrawField(ref tg);
			            tg.Dispose();
				    
						// Cards do not overlap, so the search stops at the first hit.
						break;
					}
				}
		        
  			}
			else if (startit)
			{
                startit=false;                
                foreach (Card tmpCard in cardsArray)
				{
					tmpCard.state=Card.States.Open;			
				}
				secondsLeft=7;
				showCardsTimer.Interval=1000;
				showCardsTimer.Enabled=true;
				Graphics tg;
				tg = this.CreateGraphics();
				DrawField(ref tg);
				tg.Dispose();
			}
		}

		/// <summary>
		/// Builds a new shuffled deck for gametype: ids 1..n/2 are each added twice, then each cell
		/// takes a random remaining id. Cards start Closed with Score 1000, and startit makes the
		/// next input start the preview. Smallest (4x3), for example, gives 12 cards with ids 1–6.
		/// </summary>
		public void Init( int gametype)
		{			
			cardsArray.Clear();
			GameType = gametype;
		    gameStarted=false;
		    CurrentKeySelected=-1;
		    secondsLeft=-1;
		    getGameScreen(out sWidth,out gameW,out gameH);
		    int i,j;
		    Random rnd;
		    
		    ArrayList pairs=new ArrayList();
		    int tmp=1;
		    for(i=0;i<gameW*gameH/2;i++)
		    {
		        pairs.Add(tmp);
		        pairs.Add(tmp);
		        tmp++;
		    }
		    
			offsetX = (ClientSize.Width - sWidth * gameW) / 2;
			// The grid sits 30 pixels above the vertical centre to leave room for the status line,
			// clamped so it never starts above the top edge.
			offsetY = (ClientSize.Height - sWidth * gameH) / 2-30;
			if (offsetY<0)
			    offsetY=0;
			rnd=new Random();
			int tmpint;
			Card tmpCard;
			for (i=0;i<gameW;i++)
			{
		        for (j=0;j<gameH;j++)
		        {
					tmpCard=new Card();
					tmpCard.state=Card.States.Closed;
					// With a single id left, it is taken directly.
					if (pairs.Count==1)
			        {
			            tmpint=(int)pairs[0];
			            pairs.Clear();
			        }
					else
					{	
			            int tmprnd=rnd.Next(0,pairs.Count);
			            tmpint=(int)pairs[tmprnd];
						pairs.RemoveAt(tmprnd);			        
			        }
			        tmpCard.id=tmpint;
					// The face for id n is the nth 38-pixel square after the card back.
					tmpCard.srcRect.X=38*tmpint;
					tmpCard.srcRect.Y=0;
					tmpCard.srcRect.Width=38;
					tmpCard.srcRect.Height=38;					
					// A one-pixel inset on each side leaves a two-pixel gap between neighbouring
					// cards.
					tmpCard.destRect.X=offsetX+i*sWidth+1;
					tmpCard.destRect.Y=offsetY+j*sWidth+1;
					tmpCard.destRect.Width=sWidth-2;
					tmpCard.destRect.Height=sWidth-2;
					tmpCard.Score=1000;					
					cardsArray.Add(tmpCard);
		        }
			}			
			startit=true;
			steps=0;
		}
		
        /// <summary>
        /// Stretches the control over its parent and repositions the existing cards for the new
        /// size without reshuffling. Cards are read in the same column-major order Init wrote them.
        /// Setting ready allows OnPaint to draw.
        /// </summary>
        public void ForceResize()
		{
			Location=new Point(0, 0);
            ClientSize = new Size(Parent.ClientSize.Width, Parent.ClientSize.Height);	
			paintArea.X=0;
			paintArea.Y=0;
			paintArea.Width=this.ClientSize.Width;
			paintArea.Height=this.ClientSize.Height;
			ready= true;
		    getGameScreen(out sWidth,out gameW,out gameH);
			offsetX = (ClientSize.Width - sWidth * gameW) / 2;
			offsetY = (ClientSize.Height - sWidth * gameH) / 2;
			offsetY -= 30;
			if (offsetY < 0) offsetY = 0;
		    int i,j;
		    Card tmpCard;
		    int tmpint=0;
		    for (i=0;i<gameW;i++)
		    {
		        for (j=0;j<gameH;j++)
		        {
		            tmpCard=(Card)cardsArray[tmpint];
		            // On platforms 1 and 2 with a primary screen wider than 320 pixels, cards get
		            // a two-pixel inset instead of one.
		            if 
		                (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width > 320 && (NSAbout.Platform==1 || NSAbout.Platform==2))
		            {
					    tmpCard.destRect.X=offsetX+i*sWidth+2;
					    tmpCard.destRect.Y=offsetY+j*sWidth+2;
					    tmpCard.destRect.Width=sWidth-4;
					    tmpCard.destRect.Height=sWidth-4;
		            }
		            else
		            {
					    tmpCard.destRect.X=offsetX+i*sWidth+1;
					    tmpCard.destRect.Y=offsetY+j*sWidth+1;
					    tmpCard.destRect.Width=sWidth-2;
					    tmpCard.destRect.Height=sWidth-2;
					}
					
					tmpint++;
		        }
 		    }
 		    if(!Visible) return;
			Graphics tg;
			tg = this.CreateGraphics();
			DrawField(ref tg);
			tg.Dispose();
		}
		
		/// <summary>
		/// Left empty so the control is not erased before each paint; DrawField covers the whole
		/// area itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
			if(ready == false) 	return;
			Graphics g = e.Graphics;
			DrawField(ref g);
			base.OnPaint(e);
		}
		
		/// <summary>
		/// Composes the whole frame offscreen and copies it to g with one DrawImage. The layers are
		/// the cached tiled background, the cards in array order and a divider line. Last comes a
		/// status text chosen by state: the countdown while secondsLeft is set, the start prompt
		/// while startit is set, otherwise the steps on the left and the mm:ss clock on the right.
		/// </summary>
		private void DrawField(ref Graphics g)
		{
			Graphics bg;
			Card card;
			// A nested call made while drawing returns without painting.
			if (drawing == false) drawing = true;
			else return;
			if (!(drawPanel != null && drawPanel.Height == paintArea.Height && drawPanel.Width == paintArea.Width))
			{
				if (drawPanel != null) drawPanel.Dispose();
				if (fullBackground != null) fullBackground.Dispose();
				drawPanel = new Bitmap(paintArea.Width, paintArea.Height);
				fullBackground = new Bitmap(paintArea.Width, paintArea.Height);
				bg = Graphics.FromImage(fullBackground);
				// One extra tile covers the remainder; a 240-pixel width with 64-pixel tiles needs
				// 240/64+1 = 4 columns.
				repeatCountX = paintArea.Width / bgImage.Width + 1;
				repeatCountY = paintArea.Height / bgImage.Height + 1;
				srcRect.X = 0;
				srcRect.Y = 0;
				srcRect.Width = bgImage.Width;
				srcRect.Height = bgImage.Height;
				destRect.Width = bgImage.Width;
				destRect.Height = bgImage.Height;
				for (i = 0 ; i < repeatCountX ; i++)
				{
					destRect.X = i * bgImage.Width;
					for (j = 0 ; j < repeatCountY ; j++)
					{
						destRect.Y = j * bgImage.Height;
						bg.DrawImage(bgImage,destRect,srcRect.X,srcRect.Y,srcRect.Width,srcRect.Height,GraphicsUnit.Pixel,ia);
					}
				}
				bg.Dispose();
			}
			
			Graphics dg = Graphics.FromImage(drawPanel);
			dg.DrawImage(fullBackground,paintArea,paintArea.X,paintArea.Y,paintArea.Width,paintArea.Height,GraphicsUnit.Pixel,ia);

		    {
		        foreach (Card tmpCard in cardsArray)
    		    {
				        card=(Card)tmpCard;
        				card.DrawCard(ref dg);
		        }
		    }
			    
		    // The divider is at sWidth*gameH + 2*offsetY + 1. Because offsetY is half the spare
		    // height minus 30, this is about 60 pixels above the bottom whenever offsetY was not
		    // clamped.
		    dg.DrawLine(pen,0,sWidth*gameH+offsetY*2+1,ClientSize.Width,sWidth*gameH+offsetY*2+1);
			if (secondsLeft!=-1)
			{
			    dg.DrawString(MultiLang.LangItem("seconds_left")+ secondsLeft.ToString(),sFont,fontBrush,10,sWidth*gameH+offsetY*2+7);
			}
			else if (startit)
			{
			    if (!SmartPhonePlatform)
			    {
				    sfStr = dg.MeasureString(MultiLang.LangItem("start_game"), lFont);
				    // Each prompt line is centred horizontally; the second sits one text height
				    // below the first.
				    leftOffset=(int)((drawPanel.Width - sfStr.Width) / 2); 
				    dg.DrawString(MultiLang.LangItem("start_game"), lFont, fontBrush, leftOffset, sWidth*gameH + offsetY*2 +1);
				    sfStr = dg.MeasureString(MultiLang.LangItem("start_game2"), lFont);
				    leftOffset2=(int)((drawPanel.Width- sfStr.Width) / 2);
				    dg.DrawString(MultiLang.LangItem("start_game2"), lFont, fontBrush, leftOffset2, sWidth*gameH + offsetY*2 +1+sfStr.Height);
				}
				else
			    {
				    sfStr = dg.MeasureString(MultiLang.LangItem("start_game3"), lFont);
				    leftOffset=(int)((drawPanel.Width - sfStr.Width) / 2); 
				    dg.DrawString(MultiLang.LangItem("start_game3"), lFont, fontBrush, leftOffset, sWidth*gameH + offsetY*2 +1);
				}				
			}
            else
            {
				dg.DrawString(MultiLang.LangItem("steps")+ steps.ToString(),sFont,fontBrush,10,sWidth*gameH+offsetY*2+7);
				
				// The clock is shown as mm:ss: 65 seconds gives "05", then "1:05", then "01:05".
				// GameOver formats GameTime the same way.
				int timeMinute=gameDurationSeconds/60;
				int timeSecond=gameDurationSeconds%60;
				string sec=timeSecond.ToString();
				if (sec.Length<2)
				    sec="0"+sec;
                sec=timeMinute.ToString()+":"+sec;
				if (sec.Length<5)
				    sec="0"+sec;
					
				// Right-aligned 10 pixels from the control's edge.
				dg.DrawString(sec,sFont,fontBrush,(int)(ClientSize.Width-dg.MeasureString(sec,sFont).Width-10),sWidth*gameH+offsetY*2+7);
			}			   
			dg.Dispose();
			
			g.DrawImage(drawPanel,paintArea,paintArea.X,paintArea.Y,paintArea.Width,paintArea.Height,GraphicsUnit.Pixel,ia);
			drawing = false;
		}		
		
		/// <summary>
		/// Halts every timer and blocks input; GameOver calls it before raising the event.
		/// </summary>
		public void StopEverything()
		{
			showCardsTimer.Enabled = false;
			correctOpenTimer.Enabled = false;
			falseOpenTimer.Enabled = false;
			gameDuration.Enabled=false;
			gameStarted= false;
		}

		public delegate void GameOverHandler(object sender, GameOverArgs e);

		public event GameOverHandler OnGameOverEvent;
        
        /// <summary>
        /// Adds a time bonus to the summed card scores: a per-type constant divided by the seconds
        /// played, rounded down to a multiple of 10. Smallest finished in 45 s gives 120000/45 =
        /// 2666 → 2660. Demo gets no bonus. The event also carries the step count and the mm:ss
        /// time.
        /// </summary>
        private void GameOver(int score)
        {
			int timeBonus = 0;
			StopEverything();
			GameOverArgs e = new GameOverArgs();
			e.Score = score;
			e.GameType=GameType;
			switch (e.GameType)
			{
				case GameTypes.Smallest: timeBonus = 120000/gameDurationSeconds/10 * 10; break;
				case GameTypes.Small: timeBonus = 300000/gameDurationSeconds/10 * 10; break;
				case GameTypes.Normal: timeBonus = 540000/gameDurationSeconds/10 * 10; break;
			}
			e.Score += timeBonus;
			e.GameSteps=steps;
		    int timeMinute=gameDurationSeconds/60;
		    int timeSecond=gameDurationSeconds%60;
		    e.GameTime=timeSecond.ToString();
			if (e.GameTime.Length<2)
			    e.GameTime="0"+e.GameTime;
            e.GameTime=timeMinute.ToString()+":"+e.GameTime;
			if (e.GameTime.Length<5)
			    e.GameTime="0"+e.GameTime;
			OnGameOverEvent(this, e);
        }
	}

	/// <summary>
	/// Result passed to OnGameOverEvent subscribers: final score, steps taken, mm:ss play time and
	/// the GameTypes value.
	/// </summary>
	public class GameOverArgs : System.EventArgs
	{
		public int Score = 0;
		public int GameSteps=0;
		public string GameTime;
		public int GameType;
	}
}
