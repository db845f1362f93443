/*
 * Captures the whole virtual screen into a bitmap once, in the constructor, then shows it in a
 * borderless form placed exactly over that area, so mouse coordinates in the form are pixel
 * coordinates in the bitmap. The fields startPoint, selection and selecting are shared by the
 * mouse handlers: mouse-down starts a drag, mouse-move and mouse-up recompute the rectangle
 * through GetSelection, and OnPaint draws the frozen image plus a red frame while dragging. The
 * form disposes its own bitmap; the cropped CapturedImage is a separate clone that it does not
 * dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace wxocr
{
    /// <summary>
    /// Freezes the whole screen when created and lets the user drag a rectangle over it. A drag
    /// with the left button ends the dialog with OK and CapturedImage holding that part of the
    /// picture; Esc ends it with Cancel, and a click without a drag selects nothing.
    /// </summary>
    public class ScreenshotForm : Form
    {
        private readonly Bitmap screenImage; // 冻结的全屏截图
        private Point startPoint; // 拖动起点
        private Rectangle selection; // 当前选区
        private bool selecting;

        public Bitmap CapturedImage { get; private set; }

        public ScreenshotForm()
        {
            // 截取整个虚拟屏幕
            Rectangle bounds = SystemInformation.VirtualScreen;
            screenImage = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics g = Graphics.FromImage(screenImage))
            {
                // Copying from bounds.Location, which can be negative when a monitor sits left of
                // or above the primary one, to Point.Empty makes bitmap pixel (0,0) the top-left
                // corner of the virtual screen.
                g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }

            // 无边框、置顶、全屏显示截图
            FormBorderStyle = FormBorderStyle.None;
            // Without Manual, the default start position could move the form, and the client
            // coordinates would no longer line up with the bitmap.
            StartPosition = FormStartPosition.Manual;
            Bounds = bounds;
            TopMost = true;
            ShowInTaskbar = false;
            Cursor = Cursors.Cross;
            // Every mouse move calls Invalidate, so double buffering avoids flicker while
            // redrawing the full-screen image.
            DoubleBuffered = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                selecting = true;
                startPoint = e.Location;
                // Clearing the old rectangle keeps OnPaint from drawing a stale frame before the
                // first move.
                selection = Rectangle.Empty;
            }
            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (selecting)
            {
                selection = GetSelection(e.Location);
                Invalidate();
            }
            base.OnMouseMove(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (selecting && e.Button == MouseButtons.Left)
            {
                selecting = false;
                selection = GetSelection(e.Location);
                // A click with no drag gives a zero-size rectangle, so DialogResult is left unset
                // and the form stays open for another try.
                if (selection.Width > 0 && selection.Height > 0)
                {
                    // 裁剪选区作为结果
                    CapturedImage = screenImage.Clone(selection, screenImage.PixelFormat);
                    DialogResult = DialogResult.OK;
                }
                Invalidate();
            }
            base.OnMouseUp(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                DialogResult = DialogResult.Cancel;
            }
            base.OnKeyDown(e);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(screenImage, 0, 0);
            // Since selecting is false after mouse-up, the Invalidate there repaints without the
            // frame.
            if (selecting && selection.Width > 0 && selection.Height > 0)
            {
                using (Pen pen = new Pen(Color.Red, 2))
                {
                    e.Graphics.DrawRectangle(pen, selection);
                }
            }
            base.OnPaint(e);
        }

        // 由起点和当前点得到选区，限制在截图范围内
        private Rectangle GetSelection(Point current)
        {
            // Ordering the corners allows a drag in any direction: from (300,200) to (100,50) this
            // gives left 100, top 50, right 300, bottom 200, a 200×150 rectangle.
            Rectangle rect = Rectangle.FromLTRB(Math.Min(startPoint.X, current.X), Math.Min(startPoint.Y, current.Y),
                Math.Max(startPoint.X, current.X), Math.Max(startPoint.Y, current.Y));
            // A drag that leaves the image is cut to its edges, and a rectangle with no overlap
            // becomes empty, so it is treated as no selection.
            rect.Intersect(new Rectangle(Point.Empty, screenImage.Size));
            return rect;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                screenImage.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
