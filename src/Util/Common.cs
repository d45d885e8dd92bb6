using System;
using System.Linq;
using System.Drawing;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Drawing.Imaging;
using System.IO;
using WinFormControl = System.Windows.Forms.Control;
using System.Security.Cryptography;
using System.Security.Principal;

namespace Fingerprint.Util
{
	/// <summary>
	/// Conversions between GDI+ Bitmap, WPF BitmapImage/ImageBrush and byte arrays.
	/// </summary>
	public class Common
	{
		[System.Runtime.InteropServices.DllImport("gdi32.dll")]
		private static extern bool DeleteObject(IntPtr hObject);

		#region   Bitmap和ImageBrush相互转化
		/// <summary>  
		/// Convert Bitmap to ImageBrush  
		/// </summary>  
		public static ImageBrush BitmapToImageBrush(Bitmap bitmap)
		{
			// GetHbitmap makes a GDI copy, so the WPF source no longer depends on the managed
			// Bitmap. The GDI handle is freed once the pixels are copied.
			IntPtr hBitmap = bitmap.GetHbitmap();
			BitmapSource b = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
				hBitmap,
				IntPtr.Zero,
				Int32Rect.Empty,
				BitmapSizeOptions.FromEmptyOptions());
			DeleteObject(hBitmap);

			// The caller's bitmap is disposed here and must not be used after this call.
			bitmap.Dispose();
			ImageBrush ib = new ImageBrush(b);
			return ib;
		}
		public static ImageBrush GetImageBrush(string path)
		{
			BitmapImage bitmapImage = GetImageSource(path);
			Bitmap bitmap = BitmapImageToBitmap(bitmapImage);
			ImageBrush ib = BitmapToImageBrush(bitmap);
			return ib;
		}

		/// <summary>
		/// 获取图片
		/// </summary>
		/// <param name="path"></param>
		/// <returns></returns>
		public static BitmapImage GetImageSource(string path)
		{
			BitmapImage bitmap = new BitmapImage();
			bitmap.BeginInit();
			bitmap.UriSource = new Uri(path, UriKind.Relative);
			bitmap.EndInit();
			return bitmap;
		}
		/// <summary>
		/// 将Bitmap转换为BitmapImage
		/// </summary>
		/// <param name="bitmap"></param>
		/// <returns></returns>
		public static BitmapImage BitmapToBitmapImage(Bitmap bitmap)
		{
			BitmapImage bitmapImage = new BitmapImage();
			using (MemoryStream ms = new MemoryStream())
			{
				// OnLoad decodes everything during EndInit, so the stream can be disposed by the
				// using block. Freeze then lets the image cross threads.
				bitmap.Save(ms, bitmap.RawFormat);
				ms.Position = 0;
				bitmapImage.BeginInit();
				bitmapImage.StreamSource = ms;
				bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
				bitmapImage.EndInit();
				bitmapImage.Freeze();
			}
			return bitmapImage;
		}
		#endregion

		#region   Byte[]和Bitmap相互转化
		/// <summary>
		/// Convert Bitmap to  Bytes
		/// </summary>
		/// <param name="bmp"></param>
		/// <returns></returns>
		public static byte[] BitmapToBytes(Bitmap bmp)
		{
			MemoryStream stream = new MemoryStream();
			bmp.Save(stream, ImageFormat.Bmp);
			// MemoryStream.ToArray still returns the data after Close.
			stream.Close();
			return stream.ToArray();
		}
		/// <summary>
		/// Convert Bytes to Bitmap
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		public static Bitmap BytesToBitmap(byte[] bytes)
		{
			// GDI+ reads the stream for the bitmap's whole life, so it is left open.
			MemoryStream stream = new MemoryStream(bytes);
			Bitmap bmp = new Bitmap(stream);
			return bmp;
		}
		/// <summary>
		/// Convert BitmapImage to Bytes
		/// </summary>
		/// <param name="bmp"></param>
		/// <returns></returns>
		public static byte[] BitmapImageToBytes(BitmapImage bmp)
		{
			byte[] bytes = null;
			// A BitmapImage built from a stream, such as one from BytesToBitmapImage, is read from
			// that stream; one loaded from a URI, as GetImageSource gives, from the application's
			// resources. The stream is rewound because decoding may have left it at the end.
			Stream stream = bmp.StreamSource ?? Application.GetResourceStream(bmp.UriSource).Stream;
			stream.Position = 0;
			// Disposing the reader closes the image's StreamSource, so the image cannot be read
			// this way a second time.
			using (BinaryReader br = new BinaryReader(stream))
			{
				bytes = br.ReadBytes((int)stream.Length);
			}
			return bytes;
		}
		/// <summary>
		/// Convert Bytes to BitmapImage
		/// </summary>
		/// <param name="bytes"></param>
		/// <returns></returns>
		public static BitmapImage BytesToBitmapImage(byte[] bytes)
		{
			BitmapImage bmp = new BitmapImage();
			bmp.BeginInit();
			// The default cache option keeps this stream as the image's source, which is what
			// BitmapImageToBytes reads back.
			bmp.StreamSource = new MemoryStream(bytes);
			bmp.EndInit();
			return bmp;
		}

		/// <summary>
		/// 转化Bitmap
		/// </summary>
		/// <param name="bitmapImage"></param>
		/// <returns></returns>
		public static Bitmap BitmapImageToBitmap(BitmapImage bitmapImage)
		{
			return BytesToBitmap(BitmapImageToBytes(bitmapImage));
		}
		#endregion

		/// <summary>
		/// 将字符串转成int
		/// </summary>
		/// <param name="str"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		public static int Parse(string str, int defaultValue = 0)
		{
			// Null, non-numeric or out-of-range input gives defaultValue, e.g. "12a" or
			// "99999999999" gives 0 by default.
			int returnValue = 0;
			bool hasParse = int.TryParse(str, out returnValue);
			return hasParse ? returnValue : defaultValue;
		}
	}
}
