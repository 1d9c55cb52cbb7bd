// Stand-in for SoftekBarcodeNet (not served by any registry here): its BarcodeReader, as
// Scan.Core calls it, reading through ZXing.Net. LicenseKey is only stored; nothing checks it.
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ZXing;
using ZXing.Common;

namespace SoftekBarcodeNet
{
    public class BarcodeReader
    {
        private string[] barStrings = new string[0];

        public string LicenseKey { get; set; }

        public bool ReadCode128 { get; set; }

        public bool ReadCode39 { get; set; }

        /// <summary>
        /// Interleaved 2 of 5.
        /// </summary>
        public bool ReadCode25 { get; set; }

        public bool ReadEAN13 { get; set; }

        public bool ReadEAN8 { get; set; }

        public bool ReadUPCA { get; set; }

        public bool ReadUPCE { get; set; }

        public bool ReadCodabar { get; set; }

        /// <summary>
        /// RSS-14 and RSS expanded.
        /// </summary>
        public bool ReadDatabar { get; set; }

        public bool ReadCode93 { get; set; }

        /// <summary>
        /// Stored only: Code 128 is read at any length.
        /// </summary>
        public bool ReadShortCode128 { get; set; }

        public bool ReadQRCode { get; set; }

        public bool ReadDataMatrix { get; set; }

        /// <summary>
        /// Stored only: ZXing.Net reads no MicroPDF417.
        /// </summary>
        public bool ReadMicroPDF417 { get; set; }

        public bool ReadPDF417 { get; set; }

        /// <summary>
        /// False keeps at most one code a scan.
        /// </summary>
        public bool MultipleRead { get; set; }

        /// <summary>
        /// False lets the reader try harder.
        /// </summary>
        public bool UseFastScan { get; set; }

        /// <summary>
        /// Codes shorter than this are dropped.
        /// </summary>
        public int MinLength { get; set; }

        /// <summary>
        /// Stored only.
        /// </summary>
        public int DatabarOptions { get; set; }

        /// <summary>
        /// Stored only.
        /// </summary>
        public int QuietZoneSize { get; set; }

        /// <summary>
        /// Reads the bitmap and returns how many codes were found, 0 for none.
        /// </summary>
        public int ScanBarCodeFromBitmap(Bitmap bitmap)
        {
            var reader = new ZXing.BarcodeReader
            {
                Options = new DecodingOptions { PossibleFormats = this.Formats(), TryHarder = !this.UseFastScan }
            };
            Result[] results = this.MultipleRead ? reader.DecodeMultiple(bitmap) : new[] { reader.Decode(bitmap) };
            this.barStrings = (results ?? new Result[0]).Where(r => r != null && r.Text.Length >= this.MinLength).Select(r => r.Text).ToArray();
            return this.barStrings.Length;
        }

        /// <summary>
        /// The index-th code of the last scan, counted from 1.
        /// </summary>
        public string GetBarString(int index)
        {
            return this.barStrings[index - 1];
        }

        private List<BarcodeFormat> Formats()
        {
            var formats = new List<BarcodeFormat>();
            if (this.ReadCode128) formats.Add(BarcodeFormat.CODE_128);
            if (this.ReadCode39) formats.Add(BarcodeFormat.CODE_39);
            if (this.ReadCode25) formats.Add(BarcodeFormat.ITF);
            if (this.ReadEAN13) formats.Add(BarcodeFormat.EAN_13);
            if (this.ReadEAN8) formats.Add(BarcodeFormat.EAN_8);
            if (this.ReadUPCA) formats.Add(BarcodeFormat.UPC_A);
            if (this.ReadUPCE) formats.Add(BarcodeFormat.UPC_E);
            if (this.ReadCodabar) formats.Add(BarcodeFormat.CODABAR);
            if (this.ReadDatabar) formats.AddRange(new[] { BarcodeFormat.RSS_14, BarcodeFormat.RSS_EXPANDED });
            if (this.ReadCode93) formats.Add(BarcodeFormat.CODE_93);
            if (this.ReadQRCode) formats.Add(BarcodeFormat.QR_CODE);
            if (this.ReadDataMatrix) formats.Add(BarcodeFormat.DATA_MATRIX);
            if (this.ReadPDF417) formats.Add(BarcodeFormat.PDF_417);
            return formats;
        }
    }
}
