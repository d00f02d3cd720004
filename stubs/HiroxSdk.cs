// Stand-in for the Hirox microscope and its SDK, a device: it connects, takes an image to a file
// (a blank picture) and disconnects.
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace HiroxSdk
{
    public class HiroxDevice
    {
        private bool connected;

        public bool Connect(IntPtr hwnd)
        {
            return connected = true;
        }

        public bool Send(string imagePath)
        {
            if (!connected)
            {
                return false;
            }
            try
            {
                using (var image = new Bitmap(640, 480))
                {
                    using (var graphics = Graphics.FromImage(image))
                    {
                        graphics.Clear(Color.White);
                    }
                    image.Save(imagePath, ImageFormat.Png);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Disconnect(bool closeApplication)
        {
            connected = false;
        }
    }
}
