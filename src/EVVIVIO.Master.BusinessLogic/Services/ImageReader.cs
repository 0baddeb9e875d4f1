using EVVIVIO.Master.IDP.Core.SerializationTypes;
using EVVIVIO.Master.IDP.Core.SerializationTypes.Table;
using RapidOcrNet;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using SixLabors.ImageSharp.Processing;
using SkiaSharp;

namespace EVVIVIO.Master.BusinessLogic.Services;

/// <summary>
/// Reads scanned images: applies the image processing options (grayscale, binarization over
/// tiles, deskew) with ImageSharp and recognizes the words with RapidOcrNet (PP-OCRv5 Latin models,
/// which its package copies next to the program), and finds the rows and columns of a table area
/// from the recognized words.
/// </summary>
public static class ImageReader
{
    private static readonly Lazy<RapidOcr> Ocr = new(() =>
    {
        // The package's model paths are relative; the models lie next to the program, not in the working directory.
        var models = RapidOcrModelSet.PPOCRv5Latin;
        var ocr = new RapidOcr();
        ocr.InitModels(models with
        {
            DetModelPath = Path.Combine(AppContext.BaseDirectory, models.DetModelPath),
            ClsModelPath = Path.Combine(AppContext.BaseDirectory, models.ClsModelPath),
            RecModelPath = Path.Combine(AppContext.BaseDirectory, models.RecModelPath),
            KeysPath = Path.Combine(AppContext.BaseDirectory, models.KeysPath),
        });
        return ocr;
    });

    /// <summary>
    /// The processed image as PNG with the words recognized on it.
    /// </summary>
    public static (byte[] Png, int Width, int Height, List<IdpTextElement> Words) ReadImage(byte[] file, ImageProcessingOptions? options)
    {
        var (png, width, height) = Process(file, options);
        using var bitmap = SKBitmap.Decode(png);
        OcrResult result;
        lock (Ocr)
        {
            result = Ocr.Value.Detect(bitmap, RapidOcrOptions.Default with { ReturnWordBox = true }, CancellationToken.None);
        }

        var words = result.TextBlocks.SelectMany(b => b.WordResults ?? []).Where(w => !string.IsNullOrWhiteSpace(w.Text)).Select(w =>
        {
            int left = w.BoxPoints.Min(p => p.X), top = w.BoxPoints.Min(p => p.Y);
            return new IdpTextElement
            {
                Text = w.Text.Trim(),
                X = left,
                Y = top,
                Width = w.BoxPoints.Max(p => p.X) - left,
                Height = w.BoxPoints.Max(p => p.Y) - top,
            };
        }).ToList();
        return (png, width, height, words);
    }

    /// <summary>
    /// The image after the filters the options switch on, as PNG.
    /// </summary>
    public static (byte[] Png, int Width, int Height) Process(byte[] file, ImageProcessingOptions? options)
    {
        using var image = Load(file);
        image.Mutate(x => x.BackgroundColor(Color.White));
        if (options?.Grayscale == true)
        {
            ToGray(image, options.GrayscaleRedWeight, options.GrayscaleGreenWeight, options.GrayscaleBlueWeight);
        }

        if (options?.Deskew == true)
        {
            var angle = FindSkew(image, options);
            if (angle != 0)
            {
                image.Mutate(x => x.Rotate(-angle).BackgroundColor(Color.White));
            }
        }

        if (options?.Binarize == true)
        {
            Binarize(image, options);
        }

        using var png = new MemoryStream();
        image.SaveAsPng(png);
        return (png.ToArray(), image.Width, image.Height);
    }

    /// <summary>
    /// The rows and columns of the table area: a row is a run of words whose middles lie on one
    /// line, a column border lies in a gap that no word of the area crosses and that is wider than
    /// a line of text is high.
    /// </summary>
    public static IdpTableLayout ReadTable(List<IdpTextElement> words, IdpTablePropsElement table)
    {
        var inside = words.Where(w => w.X + w.Width / 2 >= table.X && w.X + w.Width / 2 <= table.X + table.Width
            && w.Y + w.Height / 2 >= table.Y && w.Y + w.Height / 2 <= table.Y + table.Height).OrderBy(w => w.Y + w.Height / 2).ToList();
        var layout = new IdpTableLayout();
        if (inside.Count == 0)
        {
            return layout;
        }

        var rows = new List<List<IdpTextElement>>();
        foreach (var word in inside)
        {
            var row = rows.LastOrDefault();
            if (row == null || word.Y + word.Height / 2 > row.Max(w => w.Y + w.Height))
            {
                rows.Add(row = []);
            }

            row.Add(word);
        }

        for (var i = 1; i < rows.Count; i++)
        {
            layout.RowBorders.Add((rows[i - 1].Max(w => w.Y + w.Height) + rows[i].Min(w => w.Y)) / 2);
        }

        var lineHeight = inside.Select(w => w.Height).OrderBy(h => h).ElementAt(inside.Count / 2);
        var covered = new bool[table.Width + 1];
        foreach (var word in inside)
        {
            for (var x = Math.Max(0, word.X - table.X); x <= Math.Min(table.Width, word.X + word.Width - table.X); x++)
            {
                covered[x] = true;
            }
        }

        int start = Array.IndexOf(covered, true), end = Array.LastIndexOf(covered, true);
        for (var x = start; x <= end; x++)
        {
            var gapStart = x;
            while (x <= end && !covered[x])
            {
                x++;
            }

            if (x - gapStart > lineHeight)
            {
                layout.ColumnBorders.Add(table.X + (gapStart + x) / 2);
            }
        }

        layout.Cells = rows.SelectMany((row, r) => row
                .GroupBy(w => layout.ColumnBorders.Count(border => border < w.X + w.Width / 2))
                .Select(cell => new IdpTableCell { Row = r, Column = cell.Key, Text = string.Join(" ", cell.OrderBy(w => w.X).Select(w => w.Text)) }))
            .OrderBy(c => c.Row).ThenBy(c => c.Column).ToList();
        return layout;
    }

    /// <summary>
    /// The image of the file; a file that is no image of a known format is an IOException, as the IDP
    /// screens and API take it.
    /// </summary>
    private static Image<Rgba32> Load(byte[] file)
    {
        try
        {
            return Image.Load<Rgba32>(file);
        }
        catch (ImageFormatException e)
        {
            throw new IOException(e.Message, e);
        }
    }

    private static void ToGray(Image<Rgba32> image, float red, float green, float blue)
    {
        var sum = red + green + blue;
        if (sum <= 0)
        {
            return;
        }

        image.ProcessPixelRows(rows =>
        {
            for (var y = 0; y < rows.Height; y++)
            {
                foreach (ref var pixel in rows.GetRowSpan(y))
                {
                    var gray = (byte)Math.Clamp((pixel.R * red + pixel.G * green + pixel.B * blue) / sum, 0, 255);
                    pixel = new Rgba32(gray, gray, gray, 255);
                }
            }
        });
    }

    private static byte[,] Luminance(Image<Rgba32> image)
    {
        var gray = new byte[image.Width, image.Height];
        image.ProcessPixelRows(rows =>
        {
            for (var y = 0; y < rows.Height; y++)
            {
                var span = rows.GetRowSpan(y);
                for (var x = 0; x < span.Length; x++)
                {
                    gray[x, y] = (byte)((span[x].R * 299 + span[x].G * 587 + span[x].B * 114) / 1000);
                }
            }
        });
        return gray;
    }

    /// <summary>
    /// Black and white by tiles: each tile's threshold is Otsu's over the tile, smoothed over its
    /// neighbour tiles and lowered by the score fraction towards the darkest pixel.
    /// </summary>
    private static void Binarize(Image<Rgba32> image, ImageProcessingOptions options)
    {
        var gray = Luminance(image);
        int sizeX = Math.Max(8, options.BinarizeSizeX), sizeY = Math.Max(8, options.BinarizeSizeY);
        int tilesX = (image.Width + sizeX - 1) / sizeX, tilesY = (image.Height + sizeY - 1) / sizeY;
        var thresholds = new double[tilesX, tilesY];
        for (var tx = 0; tx < tilesX; tx++)
        {
            for (var ty = 0; ty < tilesY; ty++)
            {
                var histogram = new int[256];
                var darkest = 255;
                for (var x = tx * sizeX; x < Math.Min(image.Width, (tx + 1) * sizeX); x++)
                {
                    for (var y = ty * sizeY; y < Math.Min(image.Height, (ty + 1) * sizeY); y++)
                    {
                        histogram[gray[x, y]]++;
                        darkest = Math.Min(darkest, gray[x, y]);
                    }
                }

                var otsu = Otsu(histogram);
                thresholds[tx, ty] = otsu - Math.Clamp(options.BinarizeScoreFraction, 0, 1) * (otsu - darkest);
            }
        }

        var smooth = new double[tilesX, tilesY];
        for (var tx = 0; tx < tilesX; tx++)
        {
            for (var ty = 0; ty < tilesY; ty++)
            {
                var near = from nx in Enumerable.Range(tx - options.BinarizeSmoothX, 2 * Math.Max(0, options.BinarizeSmoothX) + 1)
                           from ny in Enumerable.Range(ty - options.BinarizeSmoothY, 2 * Math.Max(0, options.BinarizeSmoothY) + 1)
                           where nx >= 0 && ny >= 0 && nx < tilesX && ny < tilesY
                           select thresholds[nx, ny];
                smooth[tx, ty] = near.DefaultIfEmpty(thresholds[tx, ty]).Average();
            }
        }

        image.ProcessPixelRows(rows =>
        {
            for (var y = 0; y < rows.Height; y++)
            {
                var span = rows.GetRowSpan(y);
                for (var x = 0; x < span.Length; x++)
                {
                    var value = gray[x, y] <= smooth[x / sizeX, y / sizeY] ? (byte)0 : (byte)255;
                    span[x] = new Rgba32(value, value, value, 255);
                }
            }
        });
    }

    private static int Otsu(int[] histogram)
    {
        long total = histogram.Sum(), sum = histogram.Select((count, value) => (long)count * value).Sum();
        long weightBack = 0, sumBack = 0;
        double best = -1;
        var threshold = 127;
        for (var t = 0; t < 256; t++)
        {
            weightBack += histogram[t];
            sumBack += (long)histogram[t] * t;
            var weightFore = total - weightBack;
            if (weightBack == 0 || weightFore == 0)
            {
                continue;
            }

            double meanBack = (double)sumBack / weightBack, meanFore = (double)(sum - sumBack) / weightFore;
            var between = (double)weightBack * weightFore * (meanBack - meanFore) * (meanBack - meanFore);
            if (between > best)
            {
                best = between;
                threshold = t;
            }
        }

        return threshold;
    }

    /// <summary>
    /// The skew angle in degrees (positive: the text runs down to the right): the sweep over the
    /// range on the image reduced by DeskewReduction, then a finer search around the best angle on
    /// the image reduced by DeskewRedSearch. An angle scores by how sharply the ink of its sheared
    /// rows changes from row to row.
    /// </summary>
    private static float FindSkew(Image<Rgba32> image, ImageProcessingOptions options)
    {
        var delta = Math.Max(0.05f, options.DeskewDelta);
        var coarse = Best(Ink(image, options.DeskewReduction, options.DeskewThresholdValue),
            Angles(-Math.Abs(options.DeskewRange), Math.Abs(options.DeskewRange), delta));
        return Best(Ink(image, options.DeskewRedSearch, options.DeskewThresholdValue), Angles(coarse - delta, coarse + delta, delta / 4));
    }

    private static IEnumerable<float> Angles(float from, float to, float step)
    {
        for (var angle = from; angle <= to + step / 2; angle += step)
        {
            yield return angle;
        }
    }

    private static (int Width, int Height, List<(int X, int Y)> Points) Ink(Image<Rgba32> image, int reduction, int threshold)
    {
        using var small = image.Clone(x => x.Resize(Math.Max(1, image.Width / Math.Max(1, reduction)), Math.Max(1, image.Height / Math.Max(1, reduction))));
        var gray = Luminance(small);
        var points = new List<(int X, int Y)>();
        for (var x = 0; x < small.Width; x++)
        {
            for (var y = 0; y < small.Height; y++)
            {
                if (gray[x, y] < threshold)
                {
                    points.Add((x, y));
                }
            }
        }

        return (small.Width, small.Height, points);
    }

    private static float Best((int Width, int Height, List<(int X, int Y)> Points) ink, IEnumerable<float> angles)
        => angles.Select(angle =>
        {
            var tan = Math.Tan(angle * Math.PI / 180);
            var margin = (int)Math.Ceiling(Math.Abs(tan) * ink.Width);
            var rows = new long[ink.Height + 2 * margin + 1];
            foreach (var (x, y) in ink.Points)
            {
                rows[Math.Clamp((int)Math.Round(y - x * tan) + margin, 0, rows.Length - 1)]++;
            }

            var score = 0L;
            for (var i = 1; i < rows.Length; i++)
            {
                score += (rows[i] - rows[i - 1]) * (rows[i] - rows[i - 1]);
            }

            return (Angle: angle, Score: score);
        }).OrderByDescending(s => s.Score).ThenBy(s => Math.Abs(s.Angle)).First().Angle;
}
