/*
 * Decodes base64 page images, stacks them top to bottom on a white canvas as wide as the widest
 * and as tall as all heights together, and returns the canvas as base64 PNG.
 */
using EVVIVIO.Master.BusinessLogic.Abstractions.Services;
using EVVIVIO.Master.IDP.Core.SerializationTypes;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Stacks page images one under another on a white background (as wide as the widest), as PNG.
/// </summary>
public class ImageCreator : IImageCreator
{
    public string ConcatenateImages(List<Base64Image> images)
    {
        var loaded = images.Select(i => Image.Load<Rgba32>(Convert.FromBase64String(i.Base64 ?? ""))).ToList();
        try
        {
            // Math.Max(1, ...) keeps the canvas at least 1 by 1, so an empty list yields one white
            // pixel; pages of 800x1000 and 600x900 give 800x1900, the second drawn at y 1000 with
            // 200 white pixels on its right.
            using var result = new Image<Rgba32>(Math.Max(1, loaded.Select(i => i.Width).DefaultIfEmpty().Max()),
                Math.Max(1, loaded.Sum(i => i.Height)), Color.White);
            var y = 0;
            foreach (var image in loaded)
            {
                var top = y;
                result.Mutate(c => c.DrawImage(image, new Point(0, top), 1f));
                y += image.Height;
            }

            using var png = new MemoryStream();
            result.SaveAsPng(png);
            return Convert.ToBase64String(png.ToArray());
        }
        finally
        {
            loaded.ForEach(i => i.Dispose());
        }
    }
}
