/*
 * Renders the bound value's text as a QR code and gives WPF a BitmapImage by saving a
 * System.Drawing bitmap as BMP into memory.
 */
using QRCoder;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Windows.Media.Imaging;

namespace PackageAssistant.ValueConverters
{
    public class StringToQRImageConverter : BaseValueConverter<StringToQRImageConverter>
    {
        /// <summary>
        /// These are reassigned on each Convert call and disposed when it returns, so they keep no
        /// usable state between calls.
        /// </summary>
        private QRCodeGenerator qrGenerator;
        private QRCodeData qrData;
        private QRCode qrCode;

        public override object Convert(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            // A null value is encoded as an empty string; the graphic uses ECC level Q, 20 pixels
            // per module, dark blue on white and no quiet zone.
            using (qrGenerator = new QRCodeGenerator())
            using (qrData = qrGenerator.CreateQrCode(value?.ToString() ?? string.Empty, QRCodeGenerator.ECCLevel.Q))
            using (qrCode = new QRCode(qrData))
            using (MemoryStream memory = new MemoryStream())
            using (Bitmap qrCodeImage = qrCode.GetGraphic(20, Color.FromArgb(17, 83, 122), Color.White, false))
            {
                qrCodeImage.Save(memory, ImageFormat.Bmp);
                memory.Position = 0;

                BitmapImage bitmapImage = new BitmapImage();
                bitmapImage.BeginInit();
                bitmapImage.StreamSource = memory;
                // OnLoad makes EndInit read the whole stream at once, so the image stays usable
                // after the MemoryStream is disposed on return.
                bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                bitmapImage.EndInit();

                return bitmapImage;
            }
        }

        public override object ConvertBack(object value, Type targetType, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
