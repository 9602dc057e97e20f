/*
 * Loads an image file, scales it down when a side reaches the configured maximum, and re-encodes
 * it as JPEG for a Base64 string. compressImageToString runs performCompress, which loads and
 * resizes, and then passes the result to stringEncodeImage, which saves into a memory stream. The
 * maximum comes from the Image/maxSize setting, falling back to 400.
 */
using System;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using SyriRel;

namespace FennoTro
{
  public class ImageCompressor
  {

    protected static int maxImageSize = 400;


    private static ImageCodecInfo getEncoderInfo(string mimeType)
    {
      ImageCodecInfo[] encoders=ImageCodecInfo.GetImageEncoders();
      for(int i=0;i<encoders.Length;i++)
      {
        if(encoders[i].MimeType == mimeType) 
          return encoders[i];
      }
      // Returns null when no installed encoder has exactly this MIME type.
      return null;
    }


    /**
     * Resizes an image to have a w or h that is <=400 
     */
    protected static Image resizeImage(Image image)
    {
      int maxImageSize = Config.get("Image", "maxSize", ImageCompressor.maxImageSize);

      // Resizing is skipped only when both sides are under the limit, so an image exactly at the
      // limit is still copied at the same size.
      if (image.Width < maxImageSize && image.Height < maxImageSize)
        return image;

      Debug.writeLine("MaxSize of Compressed Image (w or h): " + maxImageSize, ErrorLevel.Information);

      //Resize
      double scalingFactor;
      // Dividing by the longer side keeps the aspect ratio: 800 x 600 with a limit of 400 gives a
      // factor of 2.0 and 400 x 300. The int casts truncate, so a side can lose a pixel.
      if (image.Width > image.Height)
        scalingFactor = (double)image.Width / maxImageSize;
      else
        scalingFactor = (double)image.Height / maxImageSize;

      //Compressed Size
      Size compressedSize = new Size((int)(image.Width / scalingFactor), (int)(image.Height / scalingFactor));

      Debug.writeLine("Compressed Image Dimentions: " + compressedSize.Width + " x " + compressedSize.Height, ErrorLevel.Information);

      //Resize
      return new Bitmap(image, compressedSize);

    }

    public static string compressImageToString(string filename)
    {
      return compressImageToString(new FileInfo(filename));
    }

    public static string compressImageToString(FileInfo fileInfo)
    {

      Image image = compressImageToImage(fileInfo);
      string b64EncodedImage = stringEncodeImage(image);
      // Disposed here because only the encoded string leaves this method. Callers of
      // compressImageToImage own the returned image and must dispose it.
      image.Dispose();
      return b64EncodedImage;
    }
    
    /**
     * Loads the file and resizes the image
     */
    protected static Image performCompress(FileInfo fileInfo)
    {
      
      Image image = Image.FromFile(fileInfo.FullName);

      Debug.writeLine("Start Compress Image: " + fileInfo.FullName, ErrorLevel.Information);

      Debug.writeLine("Uncompressed Image Dimentions: " + image.Width + " x " + image.Height, ErrorLevel.Information);

      Debug.writeLine("Umcompressed Image File Size: " + fileInfo.Length/1024 + "KByte", ErrorLevel.Information);
      
      Image resized = resizeImage(image);
      // resizeImage returns the same object when no resize happened, so the original is disposed
      // only when a separate bitmap replaced it.
      if (resized != image)
        image.Dispose();
      
      return resized;
    }

    /**
     * Acquires the string for encoding a compressed image
     */
    protected static string stringEncodeImage(Image image)
    {
      //Encoder parameters
      EncoderParameters encoderParams = new EncoderParameters(2);
      encoderParams.Param[0] = new EncoderParameter(System.Drawing.Imaging.Encoder.Quality, 100L);
      encoderParams.Param[1] = new EncoderParameter(System.Drawing.Imaging.Encoder.ColorDepth, 8L);

      //Save image to stream, with encoder parms and quality
      ImageCodecInfo codec = getEncoderInfo("image/jpeg");
      MemoryStream ms = new MemoryStream();
      // The stream starts empty, so the position difference after Save is the encoded size in
      // bytes.
      long startPosition = ms.Position;
      image.Save(ms, codec, encoderParams);
      long endPosition = ms.Position;
      Debug.writeLine("Compressed Image File Size: " + (endPosition-startPosition)/1024 + "KByte", ErrorLevel.Information);

      //Convert stream to string
      return Convert.ToBase64String(ms.ToArray());
    }

    public static Image compressImageToImage(FileInfo fileInfo)
    {
      return performCompress(fileInfo);
    }
  }
}
