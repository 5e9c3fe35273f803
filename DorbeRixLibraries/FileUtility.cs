/*
 * Converts a GDI bitmap handle into a frozen WPF BitmapSource, releasing the handle through
 * DeleteObject in the finally block whether the conversion succeeds or throws.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace DorbeRixLibraries
{
    public static class FileUtility
    {
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Turns a GDI bitmap handle (Bitmap.GetHbitmap()) into a WPF image and frees the handle.
        /// </summary>
        public static BitmapSource GetImage(IntPtr hBitmap)
        {
            try
            {
                var image = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
                // Freezing makes the image read-only, so it can be used from threads other than
                // the one that created it.
                image.Freeze();
                return image;
            }
            finally
            {
                DeleteObject(hBitmap);
            }
        }
    }
}
