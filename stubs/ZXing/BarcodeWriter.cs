// Stand-in for the Unity build of ZXing.Net: its non-generic BarcodeWriter, whose Write gives Color32[]
// (black and white, rows bottom-up as Texture2D.SetPixels32 takes them), built on BarcodeWriterPixelData.
using UnityEngine;
using ZXing.Common;

namespace ZXing
{
    public class BarcodeWriter
    {
        public BarcodeFormat Format { get; set; }

        public EncodingOptions Options { get; set; }

        public Color32[] Write(string contents)
        {
            BarcodeWriterPixelData writer = new BarcodeWriterPixelData { Format = Format, Options = Options ?? new EncodingOptions() };
            ZXing.Rendering.PixelData data = writer.Write(contents);
            Color32[] result = new Color32[data.Width * data.Height];
            for (int y = 0; y < data.Height; y++)
            {
                // PixelData rows run top-down, a Unity texture's bottom-up.
                int row = (data.Height - 1 - y) * data.Width;
                for (int x = 0; x < data.Width; x++)
                {
                    // Pixels are BGRA.
                    int i = (row + x) * 4;
                    result[y * data.Width + x] = new Color32(data.Pixels[i + 2], data.Pixels[i + 1], data.Pixels[i], data.Pixels[i + 3]);
                }
            }
            return result;
        }
    }
}
