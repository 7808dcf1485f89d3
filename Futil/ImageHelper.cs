/*
 * Turns an Image into bytes, encoded in its own image format.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Futil
{
    /// <summary>
    /// 图片处理
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// 图片转为字节数组，保持原格式
        /// </summary>
        public static byte[] ImageToBytes(Image image)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // An in-memory bitmap has no file encoding to reuse, so PNG is written instead.
                // Other images keep their RawFormat.
                ImageFormat format = image.RawFormat.Guid == ImageFormat.MemoryBmp.Guid ? ImageFormat.Png : image.RawFormat;
                image.Save(ms, format);
                return ms.ToArray();
            }
        }
    }
}
