/*
 * Saves an NX part's stored preview image as a PNG file named after the given source id.
 * CreateFileInternaly reads the preview as a flat array of pixels and copies it one pixel at a
 * time into a 32-bit ARGB bitmap, which it saves to the requested path. It returns null and logs a
 * message when the part has no preview pixels or any step fails.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

using NXOpen;
using SelsaRix.Serializer.Model;

namespace ZalroFen.Exporters
{
    internal class NXThumbnailExporter : CADFileReference
    {
        private readonly Part _part;

        public NXThumbnailExporter(Part part, string sourceId)
            : base(string.Format("{0}.png", sourceId), CADReferenceDataType.Image, true)
        {
            _part = part;
        }

        protected override string CreateFileInternaly(string filePath)
        {
            try
            {
                int width, height;
                int[] pixels;
                _part.GetPreviewImage(out width, out height, out pixels);
                // A missing or empty array means the part has no preview to write.
                if (pixels == null || pixels.Length == 0)
                {
                    SelsaRix.InternalLogger.Log.Warn("NXThumbnailExporter.NXThumbnailExporter(). Failed to get pixels array '{0}'", _part.Name);
                    return null;
                }

                Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                for (int x = 0; x < width; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        // Pixels are stored row by row, e.g. with width 4 the pixel at x=1, y=2 is
                        // at index 2*4+1 = 9.
                        int index = y * width + x;
                        // Each int is read as a packed ARGB value.
                        Color color = Color.FromArgb(pixels[index]);
                        bitmap.SetPixel(x, y, color);
                    }
                }
                bitmap.Save(filePath, ImageFormat.Png);
                bitmap.Dispose();
                return filePath;
            }
            catch (Exception e)
            {
                SelsaRix.InternalLogger.Log.Warn("NXThumbnailExporter.NXThumbnailExporter(). Failed to generate thumbnail for part '{0}'" +
                    ", message '{1}'", _part.Name, e.Message);
            }
            return null;
        }
    }
}
