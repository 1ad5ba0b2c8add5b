/*
 * Shows a borderless, rounded splash window that redraws itself about every 16 ms from a timer.
 * Each frame animates a pulsing glow, an icon sweep and a sliding progress segment from the
 * seconds elapsed since construction. Other threads report progress through SetStatus and end the
 * splash with Finish; once the handle exists, both hand their work to the UI thread. Finish starts
 * a 0.3-second fade, after which the timer closes the form. PaintFrame takes time and status as
 * arguments, so a frame can also be drawn onto any Graphics, such as an offscreen bitmap.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

internal sealed class Splash : Form
{
    /// <summary>
    /// Set only by the delegate that Finish posts to the UI thread; while it is true, each tick
    /// lowers the opacity.
    /// </summary>
    private bool closing;
    private DateTime closingAt;
    private readonly Timer timer = new Timer { Interval = 16 };
    private readonly DateTime born = DateTime.Now;
    private string status = "Запуск…";

    public Splash()
    {
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        ClientSize = new Size(420, 320);
        BackColor = Color.FromArgb(10, 16, 24);
        Text = "ORTHO / ROOM";
        ShowInTaskbar = true;
        DoubleBuffered = true;
        try { Icon = Icon.ExtractAssociatedIcon(Application.ExecutablePath); } catch { }
        // Clips the window to a rounded rectangle of the client size with an 18-pixel corner
        // radius, so the corners outside the curve are not drawn.
        using (GraphicsPath round = IconArt.Rounded(new RectangleF(0, 0, 420, 320), 18)) Region = new Region(round);
        timer.Tick += delegate
        {
            if (closing)
            {
                // Fraction of the 0.3-second fade already done; for example, 0.15 s after Finish
                // this is 0.5, so opacity becomes 0.5. At 1 or more the timer stops before Close,
                // so no later tick runs on a closing form.
                double faded = (DateTime.Now - closingAt).TotalSeconds / 0.3;
                if (faded >= 1) { timer.Stop(); Close(); }
                else Opacity = 1 - faded;
            }
            Invalidate();
        };
        timer.Start();
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        timer.Dispose();
        base.OnFormClosed(e);
    }

    public void SetStatus(string text)
    {
        // BeginInvoke needs a window handle, so before the handle exists the field is written
        // directly; afterwards the write is posted to the UI thread.
        if (IsHandleCreated) BeginInvoke((Action)delegate { status = text; });
        else status = text;
    }

    public void Finish()
    {
        // Without a handle nothing is posted, so a Finish that comes before the form has a handle
        // is dropped.
        if (IsHandleCreated) BeginInvoke((Action)delegate { closing = true; closingAt = DateTime.Now; });
    }

    private static void Centered(Graphics g, string text, Font font, Brush brush, float y, float width)
    {
        SizeF size = g.MeasureString(text, font);
        g.DrawString(text, font, brush, (width - size.Width) / 2, y);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        PaintFrame(e.Graphics, (float)(DateTime.Now - born).TotalSeconds, status);
    }

    public void PaintFrame(Graphics g, float elapsed, string status)
    {
        g.SmoothingMode = SmoothingMode.AntiAlias;
        g.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;
        Rectangle bounds = new Rectangle(0, 0, 420, 320);
        using (LinearGradientBrush back = new LinearGradientBrush(bounds, Color.FromArgb(18, 28, 40), Color.FromArgb(7, 12, 19), 90f)) g.FillRectangle(back, bounds);
        // Goes from 0 to 1 once every 1.8 s and is handed to the icon drawing.
        float sweep = (elapsed / 1.8f) % 1f;
        using (GraphicsPath clip = new GraphicsPath())
        {
            clip.AddEllipse(100, 6, 220, 220);
            // The centre alpha swings between 25 and 115 (70 ± 45) at 2.6 rad/s and fades to fully
            // transparent at the edge of the ellipse.
            using (PathGradientBrush glow = new PathGradientBrush(clip)
            {
                CenterColor = Color.FromArgb((int)(70 + 45 * Math.Sin(elapsed * 2.6)), 25, 179, 154),
                SurroundColors = new Color[] { Color.FromArgb(0, 25, 179, 154) }
            }) g.FillPath(glow, clip);
        }
        IconArt.Draw(g, 146f, 52f, 128f, sweep);
        using (Font title = new Font("Segoe UI Semibold", 15f)) using (SolidBrush white = new SolidBrush(Color.FromArgb(222, 232, 240))) Centered(g, "ORTHO / ROOM", title, white, 196, 420);
        using (Font small = new Font("Segoe UI", 9.5f)) using (SolidBrush grey = new SolidBrush(Color.FromArgb(147, 170, 187))) Centered(g, status, small, grey, 232, 420);
        RectangleF track = new RectangleF(110, 278, 200, 4);
        using (GraphicsPath trackPath = IconArt.Rounded(track, 2)) using (SolidBrush dim = new SolidBrush(Color.FromArgb(31, 44, 59))) g.FillPath(dim, trackPath);
        // Worked example with elapsed 0.75 s: movement is 0.525, so segmentX = 110 − 70 + 0.525 ×
        // 270 = 211.75, and the clipped segment spans 211.75 to 281.75.
        float movement = (elapsed * 0.7f) % 1f;
        // The 70-wide segment starts fully left of the track (x = 40) and ends at its right edge
        // (x = 310), one pass every 1/0.7 ≈ 1.43 s.
        float segmentX = track.X - 70 + movement * (track.Width + 70);
        RectangleF segment = RectangleF.Intersect(new RectangleF(segmentX, track.Y, 70, track.Height), track);
        // Skips the fill when the intersection is empty or only a sliver, as at movement 0, where
        // the segment ends exactly at the track's start.
        if (segment.Width > 1)
        {
            using (GraphicsPath segmentPath = IconArt.Rounded(segment, 2)) using (LinearGradientBrush line = new LinearGradientBrush(new RectangleF(segment.X - 1, segment.Y, segment.Width + 2, segment.Height), Color.FromArgb(26, 174, 152), Color.FromArgb(82, 133, 242), 0f)) g.FillPath(line, segmentPath);
        }
    }
}
