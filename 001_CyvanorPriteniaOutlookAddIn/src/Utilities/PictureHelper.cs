/*
 * Turns resource names into WPF pack URIs under the assembly's Resources folder and loads them as
 * WPF BitmapImage or GDI+ Image and Bitmap objects. Each loader repeats three steps: default to
 * the calling assembly, drop one leading slash, and construct a WPF Application when the pack
 * scheme is still unknown.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Windows;
using Bitmap = System.Drawing.Bitmap;
using System.Drawing;
using System.Reflection;


namespace Cyvanor.Pritenia.Outlook.AddIn.Utilities
{
   public class PictureHelper
   {

       //http://msdn.microsoft.com/en-us/library/aa970268.aspx
       public  string GetResourceUriFromName(string name, Assembly assembly = null)
       {
           // Without an assembly argument, the assembly whose code called this method supplies the
           // name. An empty name throws when name[0] is read.
           if (assembly == null) assembly = Assembly.GetCallingAssembly();
           if (name[0] == '/') name = name.Substring(1);
           if (!UriParser.IsKnownScheme("pack")) new Application(); //"Forcing delayed registration of pack scheme...";

           var url = new Uri("pack://application:,,,/" + assembly.GetName().Name + ";component/Resources/" + name, UriKind.Absolute);

           return url.ToString();
       }

       public  BitmapImage LoadBitmapFromResource(string pathInApplication, Assembly assembly = null)
       {
           if (assembly == null) assembly = Assembly.GetCallingAssembly();
           if (pathInApplication[0] == '/') pathInApplication = pathInApplication.Substring(1);
           if (!UriParser.IsKnownScheme("pack")) new Application(); //"Forcing delayed registration of pack scheme...";




           return new BitmapImage(new Uri("pack://application:,,,/" + assembly.GetName().Name
                                          + ";component/Resources/" + pathInApplication, UriKind.Absolute));
       }

      public Image LoadImageFromResource(string pathInApplication, Assembly assembly = null)
       {
           if (assembly == null) assembly = Assembly.GetCallingAssembly();
           if (pathInApplication[0] == '/') pathInApplication = pathInApplication.Substring(1);
           if (!UriParser.IsKnownScheme("pack")) new Application(); //"Forcing delayed registration of pack scheme...";




          var img= new BitmapImage(new Uri("pack://application:,,,/" + assembly.GetName().Name
                                          + ";component/Resources/" + pathInApplication, UriKind.Absolute));


          // The BitmapImage is wrapped in a WPF Image only to read its Source back as a URI
          // string. A fresh frame is decoded from that string and PNG-encoded into memory.
          var myImage = new System.Windows.Controls.Image();
          myImage.Source = img;


          using (var memoryStream = new System.IO.MemoryStream())
          {

            

              var encoder = new System.Windows.Media.Imaging.PngBitmapEncoder();
              encoder.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(new Uri(myImage.Source.ToString(),UriKind.RelativeOrAbsolute)));
              encoder.Save(memoryStream);

              using (Image image = System.Drawing.Image.FromStream(memoryStream))
              {
                  // The GDI+ image depends on the stream it was read from, so it is copied into a
                  // new Bitmap before both are disposed.
                  return new Bitmap(image);
              }
          }

       }



     /// <summary>
     /// Encodes the BitmapImage as BMP into memory and returns a copy of the decoded Bitmap, so the
     /// result stays usable after the stream is disposed.
     /// </summary>
     public Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
   {
        using(MemoryStream outStream = new MemoryStream())
        {
            BitmapEncoder enc = new BmpBitmapEncoder();
            enc.Frames.Add(BitmapFrame.Create(bitmapImage));
            enc.Save(outStream);
            Bitmap bitmap = new System.Drawing.Bitmap(outStream);

            return new Bitmap(bitmap);
        }

            
    }
    }
}
