/*
 * Paints a panel as a translucent white fill framed by three nested one-pixel borders, with
 * corners cut from a bitmap resource. The constructor loads the corner bitmap once, and each
 * background paint clears and redraws the whole frame.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

internal class BeveledPanel : Panel
{
  private Bitmap cornerImage;

  public BeveledPanel()
  {
    this.BackColor = Color.FromArgb(128, (int) byte.MaxValue, (int) byte.MaxValue, (int) byte.MaxValue);
    this.cornerImage = ImageResources.hjm;
  }

  protected override void OnPaintBackground(PaintEventArgs a)
  {
    Graphics graphics = a.Graphics;
    // SourceCopy makes the clear and the borders replace pixels, alpha included, instead of
    // blending over what was there.
    graphics.CompositingMode = CompositingMode.SourceCopy;
    graphics.Clear(Color.FromArgb(191, (int) byte.MaxValue, (int) byte.MaxValue, (int) byte.MaxValue));
    int width = this.Width;
    int height = this.Height;
    // Below 8 pixels in either direction, the opposite 4-pixel corners would meet, so only the
    // fill is drawn.
    if (width < 8 || height < 8)
      return;
    Pen pen1 = new Pen(Color.FromArgb(223, (int) byte.MaxValue, (int) byte.MaxValue, (int) byte.MaxValue));
    Pen pen2 = new Pen(Color.FromArgb(191, 0, 0, 0));
    Pen pen3 = new Pen(Color.FromArgb(128, (int) byte.MaxValue, (int) byte.MaxValue, (int) byte.MaxValue));
    graphics.DrawRectangle(pen3, 0, 0, width - 1, height - 1);
    graphics.DrawRectangle(pen2, 1, 1, width - 3, height - 3);
    graphics.DrawRectangle(pen1, 2, 2, width - 5, height - 5);
    // Each 4x4 quadrant of the corner bitmap goes to the matching panel corner; for example, the
    // source square at (4,0) becomes the top-right corner.
    graphics.DrawImage((Image) this.cornerImage, new Rectangle(0, 0, 4, 4), new Rectangle(0, 0, 4, 4), GraphicsUnit.Pixel);
    graphics.DrawImage((Image) this.cornerImage, new Rectangle(this.Width - 4, 0, 4, 4), new Rectangle(4, 0, 4, 4), GraphicsUnit.Pixel);
    graphics.DrawImage((Image) this.cornerImage, new Rectangle(0, this.Height - 4, 4, 4), new Rectangle(0, 4, 4, 4), GraphicsUnit.Pixel);
    graphics.DrawImage((Image) this.cornerImage, new Rectangle(this.Width - 4, this.Height - 4, 4, 4), new Rectangle(4, 4, 4, 4), GraphicsUnit.Pixel);
  }
}
