/*
 * An owner-drawn list control that scrolls by dragging and selects a row by clicking. Init sets
 * the row height, row count, header height and background, and marks the control ready. DrawList
 * builds each frame off screen: it raises OnDrawListItem once per visible row into a row-sized
 * bitmap, composites those rows into a bitmap covering the whole control, and copies the result to
 * the screen with Aquamarine treated as transparent. The scroll position is held in StartItem plus
 * a pixel offset, StartItemOffset; mouse drags change these. A short press and release selects a
 * row and raises OnSelectItem, and Up/Down (or W/S) keys routed through OnKeyDownExt move the
 * selection.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;

namespace ZalviMex
{
    /// <summary>
    /// Passed to OnDrawListItem: the graphics of the row bitmap, the row index, the row's pixel
    /// size and whether it is the current selection.
    /// </summary>
    public class DrawListItem : EventArgs
    {
        public Graphics g;
        public int ItemNum;
        public Size size;
        public bool selected;
    }

    /// <summary>
    /// Passed to OnDrawEmptySpace when all rows fit, for painting the strip below the last row.
    /// </summary>
    public class DrawEmptySpace : EventArgs
    {
        public Graphics g;
        public Size size;
    }

    /// <summary>
    /// Raised from OnMouseUp only when CurrentItem is zero or greater, so ItemNum is never -1.
    /// </summary>
    public class ItemSelectedArgs : EventArgs
    {
        public int ItemNum;
    }


    public class NSList : UserControl
    {
        public class GameModes
        {
            public const int EasyGame = 0;
            public const int NormalGame = 1;
            public const int HardGame = 2;
            public const int GameCount = 3;
        }

        /// <summary>
        /// bmpList receives the whole frame before a single copy to the screen, bmpItem receives
        /// one row at a time, and bmpFreeSpace holds the area below the rows.
        /// </summary>
        private Bitmap bmpList;
        private Bitmap bmpItem;
        private Bitmap bmpFreeSpace;

        /// <summary>
        /// count is the number of rows; eh is set from elementHeight in Init and used as every
        /// row's pixel height.
        /// </summary>
        private int count;
        private int eh;
        private bool drawHeader;
        private int headerHeight;
        private const int scrollBarWidth = 25;

        private ArrayList items;

        private Rectangle paintArea;
        /// <summary>
        /// CurrentItem is the selected row, or -1 for none; StartItem is the first drawn row;
        /// StartItemOffset is how many pixels of that row are hidden above the header; EndItem is
        /// the last drawn row.
        /// </summary>
        private int CurrentItem;
        private int StartItem;
        private int StartItemOffset;
        /// <summary>
        /// Total pixel height of all rows (eh * count); it is compared with the area height to
        /// decide on the scroll bar and the free-space strip.
        /// </summary>
        private int FullHeight;
        private int EndItem;
        private bool ready;
        /// <summary>
        /// These are reused by every blit and rewritten before each use.
        /// </summary>
        private Rectangle srcRect;
        private Rectangle destRect;
        /// <summary>
        /// Pixels of exactly Aquamarine in the row and free-space bitmaps are not copied, so the
        /// background shows through them.
        /// </summary>
        private ImageAttributes ia;
        private SolidBrush bg;

        /// <summary>
        /// mouseDown is true only while a drag can scroll. nodown blocks further upward drags once
        /// the end of the list has been reached, until the pointer moves down or is released.
        /// </summary>
        private bool mouseDown = false;
        private bool redraw = false;
        private bool nodown = false;

        private bool scrollBar;
        /// <summary>
        /// mouseDownY follows the pointer on each move, while mouseInitialDownY keeps the press
        /// position for click detection on release.
        /// </summary>
        private int mouseDownY;
        private int mouseDownX;
        private int mouseInitialDownY;
        private int mouseInitialDownX;
        private int initialOffset;
        private int listStartY;

        private Font workFont = new Font("", 10, FontStyle.Regular);
        private SolidBrush workBrush = new SolidBrush(Color.Black);
        private Pen workPen = new Pen(Color.Black);

        public NSList()
		{
            // The -1 values mark "no row yet"; ready stays false so OnPaint draws nothing before
            // Init.
            EndItem = StartItem = CurrentItem = -1;
            paintArea = new Rectangle();
            paintArea.X = 0;
            paintArea.Y = 0;
            paintArea.Width = 0;
            paintArea.Height = 0;
            ready = false;
            srcRect = new Rectangle();
            destRect = new Rectangle();
            ia = new ImageAttributes();
            ia.SetColorKey(Color.Aquamarine, Color.Aquamarine);
		}


        /// <summary>
        /// Example: elementHeight 40 and quantity 10 give FullHeight 400; a header of 0 turns the
        /// header off. ForceResize reads Parent.ClientSize, so the control needs a parent before
        /// Init is called.
        /// </summary>
        public void Init(int elementHeight, int quantity, int header, Color bgColor, bool scrbar, bool setFirst)
        {
            scrollBar = scrbar;
            eh = elementHeight;
            count = quantity;
            if (header == 0)
                drawHeader = false;
            else
                drawHeader = true;
            headerHeight = header;
            FullHeight = eh * count;
            items = new ArrayList(count);
            bg = new SolidBrush(bgColor);
            ready = true;
            StartItemOffset = 0;
            if(setFirst)
                CurrentItem = 0;
            else
                CurrentItem = -1;
            ForceResize();
        }

        /// <summary>
        /// Left empty so the background is not erased; DrawList fills the whole paint area itself.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if(!ready)
                return;
            Graphics gg = e.Graphics;
            DrawList(ref gg);
        }

        /// <summary>
        /// Places the control at the parent's origin and sizes it to the parent's client area. A
        /// StartItem of -1 becomes 0, and the list is redrawn at once if it is visible.
        /// </summary>
        public void ForceResize()
        {
            Location = new Point(0, 0);
            ClientSize = new System.Drawing.Size(this.Parent.ClientSize.Width, this.Parent.ClientSize.Height);
            paintArea.X = 0;
            paintArea.Y = 0;
            paintArea.Width = ClientSize.Width;
            paintArea.Height = ClientSize.Height;
            if (StartItem == -1)
            {
                StartItem = 0;
            }

            if (!Visible)
                return;
            Graphics gr = CreateGraphics();
            DrawList(ref gr);
            gr.Dispose();
        }

        public int getCurrentItem()
        {
            return CurrentItem;
        }

        public void setCurrentItem(int item)
        {
            // Out-of-range values are ignored, and no redraw happens here.
            if (!(item < 0 || item >= count))
            {
                CurrentItem = item;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (paintArea.Height == 0 || paintArea.Width == 0)
                return;

            // Maps the pointer to a row. Example: StartItem 3, offset 10, header 20, eh 40 and Y
            // 70 give 3 + (70 + 10 - 20) / 40 = 4.
            int item = StartItem + (e.Y + StartItemOffset - headerHeight) / eh;

            if (item >= count)
                return;

            // Pressing a different row clears the highlight, so nothing stays selected while a
            // drag is under way.
            if (item != CurrentItem)
                CurrentItem = -1;
            redraw = true;
            if (redraw)
            {
                Graphics gr = CreateGraphics();
                DrawList(ref gr);
                gr.Dispose();
            }
            mouseDownX = mouseInitialDownX = e.X;
            mouseDownY = mouseInitialDownY = e.Y;
            // A drag is armed only when the rows are taller than the space below the header.
            if (count * eh <= (paintArea.Height - headerHeight))
                return;
            mouseDown = true;
            initialOffset = StartItemOffset;
        }

        /// <summary>
        /// Scrolls by the vertical distance moved since the previous event. A downward move shows
        /// earlier rows and an upward move shows later ones.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (eh <= 0 || !mouseDown)
                return;
            if (paintArea.Height == 0 || paintArea.Width == 0)
                return;
            if (count * eh <= (paintArea.Height - headerHeight))
                return;
            int dif;
            int oldOffset = StartItemOffset;
            redraw = false;
            if (e.Y > mouseDownY)
            {
                if (StartItemOffset == 0 && StartItem == 0)
                    return;
                dif = e.Y - mouseDownY;
                // Example: eh 40, offset 10, moved down 25 gives -15, so StartItem drops by one
                // and the offset becomes 25.
                StartItemOffset -= dif;
                
                if (StartItemOffset < 0)
                {
                    StartItem--;
                    StartItemOffset += eh;
                    if (StartItemOffset < 0)
                        StartItemOffset = 0;
                    if (StartItem < 0)
                    {
                        StartItem = 0;
                        StartItemOffset = 0;
                    }
                }
                nodown = false;
                redraw = true;
            }
            if (e.Y < mouseDownY)
            {
                if (!nodown)
                {
                    dif = mouseDownY - e.Y;
                    StartItemOffset += dif;

                    if (StartItemOffset > eh)
                    {
                        // Whole rows are moved into StartItem. Example: offset 90 and eh 40 give
                        // StartItem + 2 and offset 10.
                        StartItem += StartItemOffset / eh;
                        StartItemOffset -= eh * (StartItemOffset / eh);
                        if (StartItemOffset < 0)
                        {
                            StartItemOffset = 0;
                        }
                    }
                    nodown = false;
                    // If the last row is reached and the drawn rows no longer fill the area, the
                    // list snaps so the last row ends at the bottom. Example: 200 px below the
                    // header, eh 40, count 10: EndItem 9, StartItem 9 - 5 = 4, offset |200 - 240|
                    // = 40.
                    EndItem = StartItem + (paintArea.Height - headerHeight) / eh;
                    if (EndItem >= count - 1 && ((EndItem - StartItem + 1) * eh - StartItemOffset) < (paintArea.Height - headerHeight))
                    {
                        if (EndItem > count - 1)
                            EndItem = count - 1;
                        StartItem = EndItem - (paintArea.Height - headerHeight) / eh;
                        StartItemOffset = Math.Abs(paintArea.Height - headerHeight - eh * (EndItem - StartItem + 1));
                        nodown = true;
                    }
                    redraw = true;
                }
            }
                    // Resetting the reference each move makes every event scroll only by its own
                    // delta.
                    mouseDownY = e.Y;
            if (redraw)
            {
                Graphics gr = CreateGraphics();
                DrawList(ref gr);
                gr.Dispose();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Drag state is cleared before the click test so the next press starts fresh.
            mouseDown = false;
            redraw = false;
            nodown = false;
            // A movement under 4 pixels counts as a click and selects the row under the pointer;
            // a click below the last row selects nothing.
            int item = StartItem + (e.Y + StartItemOffset - headerHeight) / eh;
            if (Math.Abs(mouseInitialDownY - e.Y) < 4 && item < count)
            {
                CurrentItem = item;
                redraw = true;
            }
            if (redraw)
            {
                Graphics gr = CreateGraphics();
                DrawList(ref gr);
                gr.Dispose();
                redraw = false;
                // The event follows the redraw, so handlers see the new selection already painted.
                if (CurrentItem >= 0 && OnSelectItem != null)
                {
                    ItemSelectedArgs args = new ItemSelectedArgs();
                    args.ItemNum = CurrentItem;
                    OnSelectItem(this, args);
                }
            }
        }

        /// <summary>
        /// Meant to be attached to another control's KeyDown. The key is marked handled even when
        /// the list is hidden or the key is ignored.
        /// </summary>
        public void OnKeyDownExt(object sender, KeyEventArgs e)
        {
            OnKeyDownMy(e);
            e.Handled = true;
        }

     
        /// <summary>
        /// Returns whether the list was redrawn.
        /// </summary>
        private bool OnKeyDownMy(KeyEventArgs e)
        {
            if (!Visible)
                return false;
            
            bool redraws = false;

            switch (e.KeyCode)
            {
                case Keys.Down:
                case Keys.S:
                    // With no selection, the first press picks the first fully visible row:
                    // StartItem + 1 when the offset partly hides StartItem. Past the end, it wraps
                    // to 0.
                    if (CurrentItem == -1)
                    {
                        if (StartItemOffset == 0)
                            CurrentItem = StartItem;
                        else
                            CurrentItem = StartItem + 1;
                        if (CurrentItem >= count)
                            CurrentItem = 0;
                        redraws = true;
                    }
                    else
                    {
                        if (CurrentItem < count - 1)
                        {
                            CurrentItem++;
                            redraws = true;
                        }
                    }
                    // Keeps the selection at least two rows above the bottom by sliding the
                    // same-sized window. Example: StartItem 0, EndItem 6, CurrentItem 5 give
                    // oldcount 6, EndItem 7, StartItem 1.
                    if (CurrentItem + 2 >= EndItem && FullHeight > paintArea.Height)
                    {
                        int oldcount = EndItem - StartItem;
                        if (EndItem == (count - 1))
                            EndItem = CurrentItem + 1;
                        else
                            EndItem = CurrentItem + 2;
                        if (EndItem >= count)
                            EndItem = count - 1;
                        StartItem = EndItem - oldcount;
                    }
                    nodown = false;
                    break;
                case Keys.Up:
                case Keys.W:
                    if (CurrentItem == -1)
                    {
                        if (StartItemOffset == 0)
                            CurrentItem = StartItem;
                        else
                            CurrentItem = StartItem + 1;
                        if (CurrentItem >= count)
                            CurrentItem = 0;
                        redraws = true;
                    }
                    else
                    {
                        if (CurrentItem - 1 >= 0)
                        {
                            CurrentItem--;
                            redraws = true;
                            int oldcount = EndItem - StartItem;
                            // When the selection reaches the top visible row, StartItem is placed
                            // up to two rows above it (clamped to 0) so earlier rows stay in view.
                            if (CurrentItem - 1 < StartItem)
                            {
                                if (StartItemOffset == 0 && CurrentItem == 0)
                                {
                                    StartItem = CurrentItem-1;
                                    if (StartItem < 0)
                                        StartItem = 0;
                                }
                                else
                                {
                                    StartItem = CurrentItem - 2;
                                    if (StartItem < 0)
                                    {
                                        StartItem = CurrentItem - 1;
                                        if (StartItem < 0)
                                            StartItem = 0;
                                    }
                                }
                            }
                        }
                    }
                    nodown = false;
                    break;
                case Keys.Right:
                    break;

            }


            if (redraws)
            {
                Graphics gr = CreateGraphics();
                DrawList(ref gr);
                gr.Dispose();
            }

            return redraws;
        }

        /// <summary>
        /// DrawList can call ForceResize, which calls DrawList again; this flag makes that inner
        /// call return at once.
        /// </summary>
        private bool drawing = false;
        private void DrawList(ref Graphics g)
        {
            if (!drawing)
                drawing = true;
            else
                return;
            if (!Visible)
            {
                drawing = false;
                return;
            }

            if (paintArea.Height == 0 || paintArea.Width == 0)
            {
                ForceResize();
                if (paintArea.Height == 0 || paintArea.Width == 0)
                {
                    drawing = false;
                    return;
                }
            }
            // One extra row covers a partly visible row at the bottom. Example: height 200, header
            // 20, eh 40, StartItem 2 give 2 + 4 + 1 = 7, clamped to count - 1.
            EndItem = StartItem + (paintArea.Height - headerHeight) / eh + 1;
            if(count <= EndItem)
                EndItem = count - 1;

            // The scroll bar takes 25 px on the right only when the rows are taller than the area,
            // which narrows every row.
            if (scrollBar && paintArea.Height < FullHeight)
                srcRect.Width = paintArea.Width - scrollBarWidth;
            else
                srcRect.Width = paintArea.Width;

            // The buffers are rebuilt only when the paint area or the row size changes.
            if (bmpList == null || bmpList.Height != paintArea.Height || bmpList.Width != paintArea.Width)
            {
                bmpList = new Bitmap(paintArea.Width, paintArea.Height);
            }

            if (bmpItem == null || bmpItem.Height != eh || bmpItem.Width != srcRect.Width)
            {
                bmpItem = new Bitmap(srcRect.Width, eh);
            }

            Graphics lg = Graphics.FromImage(bmpList);
            Graphics ig = Graphics.FromImage(bmpItem);

            srcRect.X = 0;
            srcRect.Y = 0;
            srcRect.Height = eh;

            destRect.X = 0;
            destRect.Y = 0;
            destRect.Width = srcRect.Width;
            destRect.Height = eh;

            lg.FillRectangle(bg, paintArea);

            // When a row is selected, the visible rows overrun the area and the selection is not
            // near the end, the offset is recomputed from the overrun. Example: eh 20, 11 rows,
            // offset 0, area 200 gives 220 - 0 - 200 = 20.
            if (!(CurrentItem == -1 || CurrentItem == EndItem || CurrentItem > count - 3) && ((eh * ((EndItem - StartItem + 1)) - StartItemOffset) > (paintArea.Height - headerHeight)))
            {
                StartItemOffset = eh * (EndItem - StartItem + 1) - StartItemOffset - (paintArea.Height - headerHeight);
            }

            // Selecting row 0 shows it fully.
            if (CurrentItem == 0)
                StartItemOffset = 0;

            // Rows start below the header, raised by the offset, so the first row is partly hidden
            // when StartItemOffset is positive.
            listStartY = headerHeight - StartItemOffset;
            for (int i = StartItem, itY = listStartY; i <= EndItem; i++, itY += eh)
            {
                bool selected;

                if(CurrentItem == i)
                    selected = true;
                else
                    selected = false;
                
                // bmpItem is reused from row to row, so any pixel the handler leaves unpainted
                // keeps the previous row's content.
                OnDrawListItemInternal(ref ig, i, srcRect.Width, eh, selected);
                destRect.Y = itY;
                lg.DrawImage(bmpItem, destRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height,
                             GraphicsUnit.Pixel, ia);
            }
            if (scrollBar && paintArea.Height < FullHeight)
            {
                // The scroll track starts below the header (listStartY + StartItemOffset) and is
                // the full area high minus one pixel.
                lg.FillRectangle(bg, paintArea.Width - scrollBarWidth, listStartY + StartItemOffset, 24, paintArea.Height - 1);
                lg.DrawRectangle(workPen, paintArea.Width - scrollBarWidth, listStartY + StartItemOffset, 24,
                                 paintArea.Height - 1);

                // The thumb is 30% of the area high and is centred on the middle drawn row, scaled
                // into the track. Example: height 300, StartItem 10, EndItem 17, count 50 give
                // sbsize 90 and (13 * 210) / 50 - 45 = 9.
                int sbsize = (int)(paintArea.Height * 0.3);
                int sbsposition = ((StartItem + ((EndItem - StartItem) / 2)) * (paintArea.Height - sbsize)) / count - (sbsize / 2);
                lg.DrawRectangle(workPen, paintArea.Width - scrollBarWidth + 1, sbsposition , 22,
                                 sbsize);
            }

            // Drawn only when all rows fit and a handler is subscribed; the strip is the area
            // height minus FullHeight tall.
            if (FullHeight < paintArea.Height && OnDrawEmptySpace != null)
            {
                if (bmpFreeSpace == null || bmpFreeSpace.Height != (paintArea.Height - FullHeight) || bmpFreeSpace.Width != paintArea.Width)
                {
                    bmpFreeSpace = new Bitmap(paintArea.Width, paintArea.Height - FullHeight);
                }
                Graphics fg = Graphics.FromImage(bmpFreeSpace);
                OnDrawListItemInternal(ref fg, bmpFreeSpace.Width, bmpFreeSpace.Height);
                fg.Dispose();
                
                destRect.X = 0;
                // Free space starts below the header and the rows; scrolling is ignored because
                // the rows fit.
                destRect.Y = headerHeight + FullHeight;
                destRect.Width = bmpFreeSpace.Width;
                destRect.Height = bmpFreeSpace.Height;

                lg.DrawImage(bmpFreeSpace, destRect, 0, 0, bmpFreeSpace.Width, bmpFreeSpace.Height, GraphicsUnit.Pixel, ia);
            }

            ig.Dispose();
            lg.Dispose();

            srcRect.X = 0;
            srcRect.Y = 0;
            srcRect.Width = paintArea.Width;
            srcRect.Height = paintArea.Height;

            destRect.X = 0;
            destRect.Y = 0;
            destRect.Width = paintArea.Width;
            destRect.Height = paintArea.Height;

            // The finished frame goes to the caller's graphics in one blit, so the screen never
            // shows a partly drawn list.
            g.DrawImage(bmpList, destRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel, ia);
            drawing = false;
        }

        public delegate void DrawListItemHandler(object sender, DrawListItem e);

        public delegate void DrawEmptySpaceHandler(object sender, DrawEmptySpace e);

        public delegate void ItemSelectedHandler(object sender, ItemSelectedArgs e);

        public event DrawListItemHandler	OnDrawListItem;
        public event DrawEmptySpaceHandler OnDrawEmptySpace;
        public event ItemSelectedHandler OnSelectItem;

        /// <summary>
        /// Virtual, so a subclass can draw rows without subscribing to the event.
        /// </summary>
        protected virtual void OnDrawListItemInternal(ref Graphics g, int num, int width, int height, bool selected) 
        {
            DrawListItem e = new DrawListItem();
            e.g = g;
            e.ItemNum = num;
            e.size = new Size(width, height);
            e.selected = selected;
            OnDrawListItem(this, e);
        }

        /// <summary>
        /// Same pattern as the row overload, but for the free-space strip below the rows.
        /// </summary>
        protected virtual void OnDrawListItemInternal(ref Graphics g, int width, int height) 
        {
            DrawEmptySpace e = new DrawEmptySpace();
            e.g = g;
            e.size = new Size(width, height);
            OnDrawEmptySpace(this, e);
        }
    }
}
