/*
 * A menu entry with a title, a target URL and an icon. The icon is either passed in ready or
 * decoded from a base64 image string; a decoded icon is frozen and also written as a PNG file
 * named after the title under App.GetStorePath().
 */
using System;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Garlatix.BRARETECManagerPlus
{
    public class MenuItemViewModel : ViewModel
    {
        public string Title { get; private set; }
        public string Url { get; private set; }
        public ImageSource Icon { get; private set; }

        /// <summary>
        /// Leaves Title, Url and Icon null.
        /// </summary>
        public MenuItemViewModel()
        {
            Title = null;
        }

        public MenuItemViewModel(string title, string url, string imageBase64String)
        {
            Title = title;
            Url = url;
            if (!string.IsNullOrEmpty(imageBase64String))
            {
                // Convert.FromBase64String throws FormatException for invalid input, and the
                // exception leaves this constructor.
                var bytes = Convert.FromBase64String(imageBase64String);
                using (var stream = new MemoryStream(bytes, 0, bytes.Length))
                {
                    var image = new BitmapImage();
                    image.BeginInit();
                    // Decoded at EndInit, because the stream is closed at the end of this block.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.StreamSource = stream;
                    image.EndInit();
                    // Freezing makes the image read-only, so it can be shared across threads.
                    image.Freeze();

                    Icon = image;
                    Console.WriteLine("Create BitmapImage {0}/{1}", image.Width, image.Height);
                    // The write happens inside the constructor, so any file error surfaces at
                    // construction, and two items with the same title write the same file.
                    Save(image, string.Format(@"{0}\{1}.png", App.GetStorePath(), title));
                }
            }
        }

        public MenuItemViewModel(string title, string url, ImageSource source)
        {
            Title = title;
            Url = url;
            Icon = source;
        }

        /// <summary>
        /// Encodes the image as a single PNG frame and creates the folder if it is missing;
        /// FileMode.Create overwrites any existing file.
        /// </summary>
        private void Save(BitmapImage image, string filePath)
        {
            BitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(image));

            var directoryPath = Path.GetDirectoryName(filePath);
            if(Directory.Exists(directoryPath) == false)
            {
                Directory.CreateDirectory(directoryPath);
            }
            using(var stream = new FileStream(filePath, FileMode.Create))
            {
                encoder.Save(stream);
            }
        }
    }
}
