using System;
using QRCoder;

namespace Unibase.Core.Helpers
{
    /// <summary>Stand-in (Unibase platform): renders a text as a QR code PNG, returned as a data URL
    /// an img tag can show.</summary>
    public static class QRCodeHelper
    {
        public static string GenerateQRCode(string text)
        {
            using var generator = new QRCodeGenerator();
            using var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.Q);
            var png = new PngByteQRCode(data).GetGraphic(10);
            return "data:image/png;base64," + Convert.ToBase64String(png);
        }
    }
}
