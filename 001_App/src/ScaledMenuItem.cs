/*
 * Wraps a Windows Forms menu item whose icon is redrawn from a WPF image at a pixel size that
 * matches the given DPI. The image is converted into a GDI+ bitmap that the item then owns and
 * disposes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
namespace App
{
	internal sealed class ScaledMenuItem : ToolStripMenuItem
	{
		private readonly System.Windows.Controls.Image sourceImage;
		public ScaledMenuItem(string text, System.Windows.Controls.Image icon, EventHandler onClick)
			: base(text, null, onClick)
		{
			sourceImage = icon;
		}
		public void ScaleIcon(double dpi, bool keepIfUnchanged)
		{
			ImageSource source = sourceImage.Source;
			if (source == null)
			{
				return;
			}
			// This scales a 16-pixel icon from the 96-DPI baseline; for example, 144 DPI gives
			// round(24.0), which is 24 pixels.
			int size = (int)Math.Round(16.0 * dpi / 96.0);
			System.Drawing.Image image = this.Image;
			// When keepIfUnchanged is set, an existing image of the right width is kept and
			// nothing is redrawn.
			if (!keepIfUnchanged || image == null || image.Width != size)
			{
				DrawingVisual drawingVisual = new DrawingVisual();
				using (DrawingContext drawingContext = drawingVisual.RenderOpen())
				{
					drawingContext.DrawImage(source, new System.Windows.Rect(0.0, 0.0, size, size));
				}
				// Rendering at 96 DPI maps one unit to one pixel, and Pbgra32 has the same
				// premultiplied 32-bit layout as the Format32bppPArgb bitmap that receives the
				// pixels.
				RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap(size, size, 96.0, 96.0, PixelFormats.Pbgra32);
				renderTargetBitmap.Render(drawingVisual);
				Bitmap bitmap = new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
				try
				{
					System.Drawing.Imaging.BitmapData bitmapData = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, size, size), System.Drawing.Imaging.ImageLockMode.WriteOnly, bitmap.PixelFormat);
					try
					{
						// CopyPixels needs a buffer of Stride*size bytes; with Empty rect it copies
						// the whole size x size image straight into the locked GDI+ bitmap.
						renderTargetBitmap.CopyPixels(System.Windows.Int32Rect.Empty, bitmapData.Scan0, bitmapData.Stride * size, bitmapData.Stride);
					}
					finally
					{
						bitmap.UnlockBits(bitmapData);
					}
					this.ImageScaling = ToolStripItemImageScaling.None;
					this.Image = bitmap;
				}
				catch
				{
					bitmap.Dispose();
					throw;
				}
				// The old image is released only after the new one is in place, so a failure
				// leaves the previous icon intact.
				image?.Dispose();
			}
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				System.Drawing.Image image = this.Image;
				if (image != null)
				{
					image.Dispose();
				}
			}
			base.Dispose(disposing);
		}
	}
}
