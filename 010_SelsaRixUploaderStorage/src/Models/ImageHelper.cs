using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace SelsaRix.UploaderStorage.Models
{
    public static class ImageHelper
    {
        /// <summary>
        /// Trims the border of the background colour (the colour of the top-left pixel) and scales
        /// what is left to fit in maxWidth x maxHeight, keeping its proportions. Returns a new image;
        /// the caller disposes it.
        /// </summary>
        public static Image TimAndResizeImage(Image image, int maxWidth, int maxHeight)
        {
            using (var bitmap = new Bitmap(image))
            {
                Rectangle bounds = GetContentBounds(bitmap);
                double scale = Math.Min((double)maxWidth / bounds.Width, (double)maxHeight / bounds.Height);
                int width = Math.Max(1, (int)Math.Round(bounds.Width * scale));
                int height = Math.Max(1, (int)Math.Round(bounds.Height * scale));

                var result = new Bitmap(width, height);
                using (Graphics graphics = Graphics.FromImage(result))
                {
                    graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
                    graphics.DrawImage(bitmap, new Rectangle(0, 0, width, height), bounds, GraphicsUnit.Pixel);
                }

                return result;
            }
        }

        private static Rectangle GetContentBounds(Bitmap bitmap)
        {
            Color background = bitmap.GetPixel(0, 0);
            int left = bitmap.Width, top = bitmap.Height, right = -1, bottom = -1;
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    if (bitmap.GetPixel(x, y).ToArgb() == background.ToArgb())
                        continue;
                    left = Math.Min(left, x);
                    right = Math.Max(right, x);
                    top = Math.Min(top, y);
                    bottom = Math.Max(bottom, y);
                }
            }

            // An image of one colour has nothing to trim.
            return right < 0
                ? new Rectangle(0, 0, bitmap.Width, bitmap.Height)
                : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
        }
    }
}
