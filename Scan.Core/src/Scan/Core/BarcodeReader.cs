/*
 * Decodes a single barcode from a bitmap using one shared, preconfigured barcode-library reader.
 * The reader is set up to handle the common linear symbologies and QR codes and to stop after one
 * code per scan. Read serializes every call with a lock on that reader and returns null when
 * nothing is decoded.
 */
using System.Drawing;

namespace Scan.Core
{
    public static class BarcodeReader
    {
        private static readonly SoftekBarcodeNet.BarcodeReader Reader = new SoftekBarcodeNet.BarcodeReader
        {
            LicenseKey = "YOUR_SOFTEK_LICENSE_KEY",
            ReadCode128 = true,
            ReadCode39 = true,
            ReadCode25 = true,
            ReadEAN13 = true,
            ReadEAN8 = true,
            ReadUPCA = true,
            ReadUPCE = true,
            ReadCodabar = true,
            ReadDatabar = true,
            ReadCode93 = true,
            MinLength = 1,
            ReadShortCode128 = true,
            ReadQRCode = true,
            ReadDataMatrix = false,
            ReadMicroPDF417 = false,
            ReadPDF417 = false,
            MultipleRead = false,
            UseFastScan = true,
            DatabarOptions = 255,
            QuietZoneSize = 20
        };

        public static string Read(Bitmap bitmap)
        {
            lock (Reader)
            {
                var flag = Reader.ScanBarCodeFromBitmap(bitmap);
                // A positive scan result means a code was found, and that same value is passed
                // back as the index of the string to fetch.
                return flag > 0 ? Reader.GetBarString(flag) : null;
            }
        }
    }
}
