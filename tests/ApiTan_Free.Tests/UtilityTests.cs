/*
 * Tests the photo helpers on sample JPEGs. CalculateLRGB turns one or more exposures into linear
 * RGB planes and reports size, image and Exif errors. GetExif reads exposure settings and capture
 * dates. ProgWorker queues progress items, and PicClip reads pixels, applies the Exif orientation,
 * clips regions and averages them. ColorScale and ColorTBL look up tables and factors. photo.jpg
 * is 320 by 240, and turned8.jpg displays as 200 by 300.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using ProgressWorker;
using Utility;
using Xunit;

namespace ApiTan_Free.Tests
{
    /// <summary>
    /// JPEG と Exif からのリニア RGB、進捗キュー、画像の領域、名前で探すレコード
    /// </summary>
    public class UtilityTests
    {
        /// <summary>
        /// Both sample paths resolve against the test output folder through ProgramTests.Sample.
        /// </summary>
        private static readonly string photo = ProgramTests.Sample("photo.jpg");
        private static readonly string turned8 = ProgramTests.Sample("turned8.jpg");

        [Fact]
        public void LinearRgbFromOneAndFromTwoExposures()
        {
            var one = new CalculateLRGB();
            Assert.Equal(enmLrgbErrorMessage.Success, one.Calculate(new[] { photo }));
            Assert.Equal(320, one.Width);
            Assert.Equal(240, one.Height);
            // Planes are indexed [row, column], so the shape is 240 by 320.
            Assert.Equal(new[] { 240, 320 }, new[] { one.LRGB[1].GetLength(0), one.LRGB[1].GetLength(1) });

            var two = new CalculateLRGB();
            Assert.Equal(enmLrgbErrorMessage.Success, two.Calculate(new[] { photo, photo }));
            // Two identical exposures must give the same linear value as one, to 9 places, and
            // that value must be positive.
            Assert.Equal(one.LRGB[1][10, 10], two.LRGB[1][10, 10], 9);
            Assert.True(one.LRGB[1][10, 10] > 0);

            using (var bmp = new Bitmap(photo))
            {
                var exif = new GetExif(bmp);
                // These are the Exif values recorded in the sample photo: 1/125 s, F4 and ISO 100.
                Assert.Equal(1 / 125.0, exif.Exposure, 9);
                Assert.Equal(4, exif.F_Number);
                Assert.Equal(100, exif.Iso);

                // 日時が 0 で埋められた写真も読め、日時は既定のまま。日時は仏暦の文化でも西暦で読む
                var item = bmp.PropertyItems[0];
                // The first property item is reused as a template. It is switched to the ASCII
                // type with a NUL-terminated value, and Len is updated to the new length.
                item.Type = 2;
                item.Value = Encoding.ASCII.GetBytes("0000:00:00 00:00:00\0");
                item.Len = item.Value.Length;
                // Item 306 receives an all-zero date and item 36867 a real date. The assertions
                // expect DT_Capture to stay DateTime.MinValue and DT_Original to be read.
                item.Id = 306;
                bmp.SetPropertyItem(item);
                item.Id = 36867;
                item.Value = Encoding.ASCII.GetBytes("2010:05:01 12:00:00\0");
                bmp.SetPropertyItem(item);
                var culture = CultureInfo.CurrentCulture;
                // th-TH uses the Thai Buddhist calendar by default, so parsing through the current
                // culture would give a different year. The culture is restored in finally.
                CultureInfo.CurrentCulture = new CultureInfo("th-TH");
                try
                {
                    exif = new GetExif(bmp);
                }
                finally
                {
                    CultureInfo.CurrentCulture = culture;
                }
                Assert.Equal(DateTime.MinValue, exif.DT_Capture);
                Assert.Equal(new DateTime(2010, 5, 1, 12, 0, 0), exif.DT_Original);
                Assert.Equal(100, exif.Iso);
            }
        }

        [Fact]
        public void LinearRgbRefusesMixedSizesNoImagesAndMissingExif()
        {
            string text = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllText(text, "no image");
            try
            {
                var c = new CalculateLRGB();
                // One object is reused for every error case: mismatched sizes, a non-image file, a
                // photo with no Exif, and an empty list.
                Assert.Equal(enmLrgbErrorMessage.SizeIsDifferent, c.Calculate(new[] { photo, turned8 }));
                Assert.Equal(enmLrgbErrorMessage.NotReadPicelSize, c.Calculate(new[] { text }));
                Assert.Equal(enmLrgbErrorMessage.NonExifData, c.Calculate(new[] { ProgramTests.Sample("noexif.jpg") }));
                Assert.Equal(enmLrgbErrorMessage.NonJpegFiles, c.Calculate(new string[0]));

                int w, h;
                // 向き 8 の写真は表示の向きの大きさ
                Assert.Equal(enmLrgbErrorMessage.Success, c.getSize(new[] { turned8 }, out w, out h));
                Assert.Equal(new[] { 200, 300 }, new[] { w, h });
                // getSize reports the same size and read errors as Calculate.
                Assert.Equal(enmLrgbErrorMessage.SizeIsDifferent, c.getSize(new[] { photo, turned8 }, out w, out h));
                Assert.Equal(enmLrgbErrorMessage.NotReadPicelSize, c.getSize(new[] { text }, out w, out h));
            }
            finally
            {
                File.Delete(text);
            }
        }

        private static List<ProgWorker.Param> Items(ProgWorker pw)
        {
            // Takes a snapshot of the queued items as Param values for counting and inspection.
            return pw.PBQueue.Cast<ProgWorker.Param>().ToList();
        }

        [Fact]
        public void ProgressReportsOnlyEachStepAndEndLeavesTheHideItem()
        {
            var pw = new ProgWorker();
            pw.Init(10, 100, "start");
            Assert.Single(Items(pw));
            // Report(5) queues nothing and returns false, while Report(10) queues an item and
            // returns true.
            Assert.False(pw.Report(5));
            Assert.True(pw.Report(10));
            pw.BaseUp(15);
            // BaseUp(15) adds a third item, which is expected to carry the value 40.
            Assert.Equal(3, Items(pw).Count);
            Assert.Equal(40, Items(pw).Last().Value);

            var watch = Stopwatch.StartNew();
            pw.Finish(false, 1000);
            // Finish blocks for about the given 1000 ms. It then adds one shown and one hidden
            // item, both at 100.
            Assert.InRange(watch.ElapsedMilliseconds, 900, 5000);
            Assert.Equal(new[] { true, false }, Items(pw).Skip(3).Select(p => p.Visible));
            Assert.All(Items(pw).Skip(3), p => Assert.Equal(100, p.Value));

            pw.Publish_Start("go");
            pw.Publish(50);
            pw.Publish(50);
            // After Publish_Start, the repeated Publish(50) adds nothing, so only two items
            // remain.
            Assert.Equal(2, Items(pw).Count);
            // 文字だけの更新は進捗を変えない
            pw.Publish("half");
            Assert.Equal(50, Items(pw).Last().Value);
            pw.Publish_End();
            // Publish_End leaves a single item, and it is hidden.
            var end = Assert.Single(Items(pw));
            Assert.False(end.Visible);
        }

        [Fact]
        public void ClipIsTrimmedAtTheRightAndBottomAndAveraged()
        {
            var pc = new PicClip(photo);
            pc.SetClipLocation(300, 230, 50, 50);
            // A 50×50 clip at (300, 230) on a 320×240 image is cut to 20×10 at the right and
            // bottom edges.
            Assert.Equal(new[] { 300, 230, 20, 10 }, new[] { pc.cX, pc.cY, pc.cWidth, pc.cHeight });

            pc.Luminance = new float[240, 320];
            pc.NB = new float[240, 320];
            for (int y = 0; y < 240; y++)
                for (int x = 0; x < 320; x++)
                {
                    pc.Luminance[y, x] = x;
                    pc.NB[y, x] = 2;
                }
            pc.SetClipLocation(0, 0, 4, 2);
            double[] ave;
            Assert.True(pc.GetAveValue(out ave));
            // Luminance equals the column index and NB is a constant 2. A 4 by 2 clip at the
            // origin therefore averages to 2 and (0+1+2+3)/4 = 1.5, expected in that order.
            Assert.Equal(new[] { 2, 1.5 }, ave);
            double lm;
            Assert.True(pc.GetAveValue(out lm, GType.LM));
            Assert.Equal(1.5, lm);
            // A PicClip made without a file has no data, so averaging fails.
            Assert.False(new PicClip().GetAveValue(out lm, GType.BR));
        }

        [Fact]
        public void ReadRgbTurnsThePhotoByItsExifOrientation()
        {
            var pc = new PicClip(turned8);
            // Orientation 8 swaps the stored sides, so width and height are the displayed 200 by
            // 300.
            Assert.Equal(new[] { 200, 300 }, new[] { pc.width, pc.height });
            Assert.True(pc.ReadRGB());
            // 表示では赤が左下、青が右上
            Assert.True(pc.red[290, 5] > 200 && pc.blue[290, 5] < 60);
            Assert.True(pc.blue[5, 190] > 200 && pc.red[5, 190] < 60);

            double r = 0, g = 0, b = 0;
            pc.SetClipLocation(0, 290, 10, 10);
            // A 10×10 clip at the bottom-left corner averages to strong red.
            Assert.True(pc.GetAveRGB(ref r, ref g, ref b));
            Assert.True(r > 200 && g < 60 && b < 60);

            // 5 は転置で赤が左上、7 は逆の転置で青が左上（CalculateLRGB も同じ）
            byte[] jpeg = File.ReadAllBytes(turned8);
            // Finds the first occurrence of the bytes 0x12, 1, 3. The byte 8 positions further on
            // is the value that the loop overwrites with 5 and then 7.
            int at = Enumerable.Range(0, jpeg.Length).First(i => jpeg[i] == 0x12 && jpeg[i + 1] == 1 && jpeg[i + 2] == 3) + 8;
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            try
            {
                foreach (byte o in new byte[] { 5, 7 })
                {
                    // Each value is written to one temporary file, which is read by both PicClip
                    // and CalculateLRGB. The two must agree on whether the top-left corner is red.
                    jpeg[at] = o;
                    File.WriteAllBytes(path, jpeg);
                    var turned = new PicClip(path);
                    Assert.True(turned.ReadRGB());
                    var lrgb = new CalculateLRGB();
                    Assert.Equal(enmLrgbErrorMessage.Success, lrgb.Calculate(new[] { path }));
                    Assert.Equal(o == 5, turned.red[5, 5] > 200 && turned.blue[5, 5] < 60);
                    Assert.Equal(o == 7, turned.blue[5, 5] > 200 && turned.red[5, 5] < 60);
                    Assert.Equal(o == 5, lrgb.LRGB[0][5, 5] > lrgb.LRGB[2][5, 5]);
                }
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ReadRgbTakesTheCentredWindowOfTheScaledBitmap()
        {
            var pc = new PicClip(photo);
            using (var bmp = new Bitmap(photo))
            {
                // The window is centred on the half-size image and each step is two source pixels.
                // So window pixel [0,0] comes from source (120, 90), and [29,39] from (198, 148).
                Assert.True(pc.ReadRGB(bmp, 0.5, 40, 30));
                Assert.Equal(new[] { 40, 30 }, new[] { pc.width, pc.height });
                Assert.Equal(bmp.GetPixel(120, 90).G, pc.green[0, 0]);
                Assert.Equal(bmp.GetPixel(198, 148).G, pc.green[29, 39]);
                // A window 200 wide cannot fit the 160-pixel-wide half-size image, so the call is
                // refused.
                Assert.False(pc.ReadRGB(bmp, 0.5, 200, 30));
                // 断られた窓は大きさも画素も変えない
                Assert.Equal(new[] { 40, 30 }, new[] { pc.width, pc.height });
                Assert.Equal(bmp.GetPixel(198, 148).G, pc.green[29, 39]);
            }

            // 10 ビットと正規化の値も 1 バイトに収まる
            var quarter = new float[,] { { 0.25f } };
            pc.lRGB2sRGB(quarter, quarter, quarter, ColorBit.BIT_10);
            // 0.25 in 10-bit mode is expected to saturate at 255.
            Assert.Equal(255, pc.red[0, 0]);
            var linear = new float[,] { { (float)Math.Pow(100, 2.2) } };
            pc.lRGB2sRGB(linear, linear, linear, ColorBit.NORMALIZATION);
            // In NORMALIZATION mode, 100 raised to 2.2 is expected back as exactly 100.
            Assert.Equal(100, pc.green[0, 0]);
        }

        [Fact]
        public void TablesAndFactorsAreLookedUpFirstMatchOrNull()
        {
            ColorScale.InitColorTable();
            ColorScale.InitColorTable();
            // Init is called twice yet the count is still two tables, so repeating it adds no
            // duplicates.
            Assert.Equal(2, ColorScale.ColTables.Count);
            Assert.Equal(64, ColorTBL.SearchColorTBL(ColorScale.ColTables, "Normal").ColTable.Length);
            Assert.Equal(256, ColorTBL.SearchColorTBL(ColorScale.ColTables, "MonoTone").ColTable.Length);
            // Names match case-sensitively, so "normal" finds nothing.
            Assert.Null(ColorTBL.SearchColorTBL(ColorScale.ColTables, "normal"));

            var lm = new ColorScale.Factor { gType = GType.LM };
            var factors = new List<ColorScale.Factor> { new ColorScale.Factor { gType = GType.BR }, lm, new ColorScale.Factor { gType = GType.LM } };
            // The first match in list order is returned, not the later duplicate LM factor.
            Assert.Same(lm, ColorScale.SearchFactor(factors, GType.LM));
            Assert.Null(ColorScale.SearchFactor(factors, GType.IL));

            lm.Mems.AddRange(new[] { 10, 0.1, 1000 });
            // SetMinMax takes the smallest and largest values of Mems in any order, here 0.1 and
            // 1000. It returns false when all values are equal.
            Assert.True(lm.SetMinMax());
            Assert.Equal(new[] { 0.1, 1000 }, new[] { lm.Min, lm.Max });
            lm.Mems.Clear();
            lm.Mems.AddRange(new[] { 5.0, 5.0 });
            Assert.False(lm.SetMinMax());
        }
    }
}
