/*
 * Shows a four-digit code as tiles cut from an embedded strip image of ten digit glyphs, and lets
 * the user step each digit up or down with wraparound. Mouse clicks change a digit straight away,
 * by which half of its tile was hit; keys first pick a position, marked by a red frame, and then
 * step it or move between positions. All four digits live in Text, and every change goes through
 * the Text setter or DrawDigits, which first paints the whole control into an off-screen bitmap
 * and then copies that bitmap to the screen in one call. The tile layout is computed the same way
 * in DrawDigits and OnMouseDown, so the two must be changed together.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO;


namespace ZalviMex
{
	public class NSRegCode : System.Windows.Forms.UserControl
	{
		private SolidBrush		bgBrush;
		private Pen				fgPen;
		private Pen				fgPen1;
		private Pen				redPen;
		private SolidBrush		fgBrush;

		private int				x1;
		private int				x2;
		private int				x3;
		private int				x4;

		private int				blockWidth;
		/// <summary>
		/// Index of the keyboard-selected position, 0 to 3; -1 means none, and then no red frame is
		/// drawn.
		/// </summary>
		private int				currentDigit = -1;

		private Rectangle		srcRect;
		private Rectangle		destRect;

		private Bitmap digits = null;
		/// <summary>
		/// Off-screen buffer one pixel larger than the control each way, made again whenever the
		/// size changes.
		/// </summary>
		private Bitmap drawPanel;

		public NSRegCode()
		{
			// All indexing assumes exactly four characters, positions 0 to 3. Set without drawing,
			// so no window is made before the control has a parent.
			base.Text = "0000";

			bgBrush = new SolidBrush(Color.Black);
			fgPen = new Pen(Color.White, 1);
			redPen = new Pen(Color.Red, 3);
			fgPen1 = new Pen(Color.Black, 1);

			fgBrush = new SolidBrush(Color.White);

			Assembly myAssembly = Assembly.GetExecutingAssembly();
			Stream myStream = myAssembly.GetManifestResourceStream("ZalviMex.digits.png");
			digits = new Bitmap(myStream);

			srcRect = new Rectangle();
			destRect = new Rectangle();


			// A 1x1 placeholder, so the first DrawDigits always finds a size mismatch and makes a
			// full-size buffer.
			drawPanel = new Bitmap(1, 1);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			if (!Visible) return;

			bool doRefresh = false;

			// With no position selected, the first key press only selects digit 0 and is otherwise
			// ignored.
			if (currentDigit == -1) {
				doRefresh = true;
				currentDigit = 0;


			} else {
				switch (e.KeyCode) {
					case Keys.Down:
					case Keys.S:
						changeDigits(currentDigit, false);
						doRefresh = true;
						break;
					case Keys.Up:
					case Keys.W:
						changeDigits(currentDigit, true);
						doRefresh = true;
						break;
					case Keys.Left:
					case Keys.A:
						if (currentDigit == 0) currentDigit = 3;
						else currentDigit--;
						doRefresh = true;
						break;
					case Keys.Right:
					case Keys.D:
						if (currentDigit == 3) currentDigit = 0;
						else currentDigit++;
						doRefresh = true;
						break;
				}
			}
			if (doRefresh) {
				Graphics g = this.CreateGraphics();
				DrawDigits(ref g);
				g.Dispose();
			}
		}

		/// <summary>
		/// Left empty so the background is not erased before painting; DrawDigits covers the whole
		/// area itself.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e) {}

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;

			DrawDigits(ref g);
		}

		protected override void OnResize(EventArgs e)
		{
			base.OnResize (e);
			// A window made before the parent has one is never shown inside it, so a resize
			// before that only waits for OnPaint.
			if (!IsHandleCreated) return;

			Graphics g = this.CreateGraphics();

			DrawDigits(ref g);

			g.Dispose();
		}

		/// <summary>
		/// Returns the glyph's x position in the strip, in fixed steps of 40 pixels, so "7" gives
		/// 280; any other character falls through to 0, the same as "0".
		/// </summary>
		private int getOffset(int dn)
		{
			string ch = Text.Substring(dn, 1);
			int rt = 0;
			switch(ch)
			{
				case "0":
					rt = 0;
					break;
				case "1":
					rt = 40;
					break;
				case "2":
					rt = 80;
					break;
				case "3":
					rt = 120;
					break;
				case "4":
					rt = 160;
					break;
				case "5":
					rt = 200;
					break;
				case "6":
					rt = 240;
					break;
				case "7":
					rt = 280;
					break;
				case "8":
					rt = 320;
					break;
				case "9":
					rt = 360;
					break;
			}
			return rt;
		}

		public override string Text
		{
			set
			{
				// Every assignment, including those from changeDigits, redraws at once instead of
				// waiting for OnPaint.
				base.Text = value;
				Graphics g = this.CreateGraphics();
				DrawDigits(ref g);
				g.Dispose();

			}
			get
			{
				return base.Text;
			}
		}


		protected override void OnMouseDown(MouseEventArgs e)
		{
			if (digits == null) return;

			// A click clears any keyboard selection, so the red frame disappears.
			currentDigit = -1;

			// Same layout as DrawDigits: a width of 168 gives blockWidth 40 and tiles starting at
			// 6, 46, 86 and 126.
			blockWidth = ((Size.Width - 8) / 4);
			x1 = 6;
			x2 = x1 + blockWidth;
			x3 = x2 + blockWidth;
			x4 = x3 + blockWidth;

			int halfHeight = ((Size.Height - 12) / 2);

			// The upper half of a tile increments and the lower half decrements; with a height of
			// 72 the split is at y 36. Comparisons are strict, so clicks exactly on a tile edge or
			// on the split change nothing.
			if (e.X > x1 && e.X < x2 && e.Y > 0 && e.Y < 6 + halfHeight) changeDigits(0, true);
			if (e.X > x1 && e.X < x2 && e.Y > 6 + halfHeight && e.Y < Size.Height) changeDigits(0, false);
			if (e.X > x2 && e.X < x3 && e.Y > 0 && e.Y < 6 + halfHeight) changeDigits(1, true);
			if (e.X > x2 && e.X < x3 && e.Y > 6 + halfHeight && e.Y < Size.Height) changeDigits(1, false);
			if (e.X > x3 && e.X < x4 && e.Y > 0 && e.Y < 6 + halfHeight) changeDigits(2, true);
			if (e.X > x3 && e.X < x4 && e.Y > 6 + halfHeight && e.Y < Size.Height) changeDigits(2, false);
			if (e.X > x4 && e.X < x4 + blockWidth && e.Y > 0 && e.Y < 6 + halfHeight) changeDigits(3, true);
			if (e.X > x4 && e.X < x4 + blockWidth && e.Y > 6 + halfHeight && e.Y < Size.Height) changeDigits(3, false);
			
			Graphics g = this.CreateGraphics();
			DrawDigits(ref g);
			g.Dispose();
		}

		private void changeDigits(int dn, bool plus)
		{
			string oDigit = Text.Substring(dn, 1);
			string nDigit = "";

			// Steps with wraparound: 9 up gives 0 and 0 down gives 9.
			switch(oDigit)
			{
				case "0":
					if (plus) nDigit = "1";
					else      nDigit = "9";
					break;
				case "1":
					if (plus) nDigit = "2";
					else      nDigit = "0";
					break;
				case "2":
					if (plus) nDigit = "3";
					else      nDigit = "1";
					break;
				case "3":
					if (plus) nDigit = "4";
					else      nDigit = "2";
					break;
				case "4":
					if (plus) nDigit = "5";
					else      nDigit = "3";
					break;
				case "5":
					if (plus) nDigit = "6";
					else      nDigit = "4";
					break;
				case "6":
					if (plus) nDigit = "7";
					else      nDigit = "5";
					break;
				case "7":
					if (plus) nDigit = "8";
					else      nDigit = "6";
					break;
				case "8":
					if (plus) nDigit = "9";
					else      nDigit = "7";
					break;
				case "9":
					if (plus) nDigit = "0";
					else      nDigit = "8";
					break;
			}
			// Assigning through the overridden Text property stores the value and repaints.
			Text = Text.Remove(dn, 1).Insert(dn, nDigit);
		}

		private void DrawDigits(ref Graphics g1)
		{
			if (digits == null) return;

			// The buffer is kept one pixel larger than the control each way, matching the fill
			// below.
			if (drawPanel.Width != Size.Width + 1 || drawPanel.Height != Size.Height + 1)
			{
				drawPanel.Dispose();
				drawPanel = new Bitmap(Size.Width + 1, Size.Height + 1);
			}

			Graphics g = Graphics.FromImage(drawPanel);

			g.FillRectangle(bgBrush, 0, 0, Size.Width + 1, Size.Height + 1);
			g.DrawRectangle(fgPen, 2, 2, Size.Width - 5, Size.Height - 5);

			blockWidth = ((Size.Width - 8) / 4);
			x1 = 6;
			x2 = x1 + blockWidth;
			x3 = x2 + blockWidth;
			x4 = x3 + blockWidth;

			destRect.Y = 6;
			// Each tile is 4 pixels narrower than its slot, which leaves a black gap between
			// tiles.
			destRect.Width = (blockWidth - 4);
			destRect.Height = Size.Height - 12;

			srcRect.X = 0;
			srcRect.Y = 0;
			srcRect.Height = digits.Height;
			// One glyph cell is a tenth of the strip width, and its x comes from getOffset.
			srcRect.Width = digits.Width/10;

			// A white fill behind each glyph, so any transparent parts of the image show white.
			g.FillRectangle(fgBrush, x1, 6, blockWidth - 4, Size.Height - 12);
			srcRect.X = getOffset(0);
			destRect.X = x1;
			g.DrawImage(digits, destRect, srcRect, GraphicsUnit.Pixel);

			g.FillRectangle(fgBrush, x2, 6, blockWidth - 4, Size.Height - 12);
			srcRect.X = getOffset(1);
			destRect.X = x2;
			g.DrawImage(digits, destRect, srcRect, GraphicsUnit.Pixel);

			g.FillRectangle(fgBrush, x3, 6, blockWidth - 4, Size.Height - 12);
			srcRect.X = getOffset(2);
			destRect.X = x3;
			g.DrawImage(digits, destRect, srcRect, GraphicsUnit.Pixel);

			g.FillRectangle(fgBrush, x4, 6, blockWidth -4, Size.Height - 12);
			srcRect.X = getOffset(3);
			destRect.X = x4;
			g.DrawImage(digits, destRect, srcRect, GraphicsUnit.Pixel);

			// The dark line across the middle marks the split between the up and down halves that
			// OnMouseDown uses.
			g.DrawLine(fgPen1, 6, 6 + ((Size.Height - 12) / 2), Size.Width - 6, 6 + ((Size.Height - 12) / 2));

			if (currentDigit != -1)
			{
				// The frame moves one slot per position; with blockWidth 40, position 2 starts at
				// x 84.
				g.DrawRectangle(redPen, x1 - 2 + (currentDigit * blockWidth), 4, blockWidth - 1, Size.Height - 9);
			}
			g.Dispose();

			srcRect.Height = drawPanel.Height;
			srcRect.Width = drawPanel.Width;
			srcRect.X = 0;
			srcRect.Y = 0;

			destRect.Height = drawPanel.Height;
			destRect.Width = drawPanel.Width;
			destRect.X = 0;
			destRect.Y = 0;

			// One copy of the finished buffer to the target, so the screen never shows a
			// half-drawn state.
			g1.DrawImage(drawPanel, destRect, srcRect, GraphicsUnit.Pixel);
		}
	}
}
