/*
 * Tests the file and array helpers. A zalvonor built from RGB through getXYZ is saved and read
 * back, a file without a header is refused, and reSize is checked. ReadCSV parses CSV and LM
 * grids. BmpShurinkBySingle and ArrayUtil resize, filter and work element by element. Record
 * lookups by name return the first exact match or null. Each test instance works in its own
 * temporary folder, which Dispose deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TelveNo;
using VELRIVIA;
using Xunit;

namespace ApiTan_Free.Tests
{
    /// <summary>
    /// ZALVONOR ファイル、CSV と LM、縮小とフィルタ、名前で探すレコード
    /// </summary>
    public class TelveNoTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "telveno_" + Guid.NewGuid().ToString("N"));

        public TelveNoTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string Write(string name, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        private static double[][,] Rgb(int rows, int cols)
        {
            var rgb = new double[3][,];
            for (int c = 0; c < 3; c++)
            {
                rgb[c] = new double[rows, cols];
                for (int y = 0; y < rows; y++)
                    for (int x = 0; x < cols; x++)
                        rgb[c][y, x] = (c + 1) * (y * cols + x + 1);
            }
            return rgb;
        }

        [Fact]
        public void SavedZalvonorReadsBack()
        {
            var z = new zalvonor();
            double max;
            // getXYZ returns the peak through max. It is stored in MaxLuminance so that it can be
            // compared after reading back.
            z.getXYZ(Rgb(5, 4), out max);
            z.MaxLuminance = max;
            z.enmPjType = enmProjectionType.Omni;
            Assert.True(z.AddXML("<note>x</note>"));
            string plain = Path.Combine(dir, "t.zalvonor");
            string withProgress = Path.Combine(dir, "p.zalvonor");
            Assert.True(z.Save(plain));
            // The same object is saved twice, once plainly and once with a progress parameter.
            // Both files must read back the same content.
            Assert.True(z.Save(withProgress, new ProgressWorker.ProgWorker.Param("save")));

            foreach (var file in new[] { plain, withProgress })
            {
                var r = new zalvonor();
                Assert.Equal(zalvonor.enmErrorMessage.Success, r.ReadTelveNo(file));
                Assert.Equal(4, r.Width);
                Assert.Equal(5, r.Height);
                // xUnit compares the planes element by element, so the data must survive the round
                // trip exactly.
                for (int c = 0; c < 3; c++) Assert.Equal(z.XYZdata[c], r.XYZdata[c]);
                Assert.Equal(enmProjectionType.Omni, r.enmPjType);
                Assert.Equal(enmProjectionType.Omni, r.getProjectionType());
                // The peak luminance only has to match to 4 decimal places.
                Assert.Equal(max, r.MaxLuminance, 4);
                Assert.Equal(max, r.getMaxLuminance(), 4);
                Assert.Contains("<note>x</note>", r.Xml);
            }

            // 読み取り専用で開かれているファイルも読める
            using (new FileStream(plain, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                Assert.Equal(zalvonor.enmErrorMessage.Success, new zalvonor().ReadTelveNo(plain));
            }
        }

        [Fact]
        public void FileWithoutTheHeaderIsRefused()
        {
            string bad = Path.Combine(dir, "bad.zalvonor");
            File.WriteAllBytes(bad, new byte[200]);
            var r = new zalvonor();
            // A 200-byte file of zeros must be refused with NotReadZalvonorHeader, and XYZdata
            // must be left null.
            Assert.Equal(zalvonor.enmErrorMessage.NotReadZalvonorHeader, r.ReadTelveNo(bad));
            Assert.Null(r.XYZdata);
            // AddXML returns false for text that is not well-formed, here an unclosed element.
            Assert.False(r.AddXML("<unclosed>"));
        }

        [Fact]
        public void ReSizeShrinksOnly()
        {
            var z = new zalvonor();
            double max;
            z.getXYZ(Rgb(12, 16), out max);
            // A width larger than the current 16 leaves the width unchanged but still reports
            // Success. Shrinking to 8 by 6 then resizes every plane.
            Assert.Equal(zalvonor.enmErrorMessage.Success, z.reSize(20, 6));
            Assert.Equal(16, z.Width);
            Assert.Equal(zalvonor.enmErrorMessage.Success, z.reSize(8, 6));
            // Planes are [height, width], so the result is 6 rows by 8 columns.
            Assert.Equal(new[] { 6, 8 }, new[] { z.XYZdata[1].GetLength(0), z.XYZdata[1].GetLength(1) });
            Assert.Equal(8, z.Width);
            Assert.Equal(6, z.Height);
        }

        [Fact]
        public void CsvGridTakesWidthFromFirstRowDropsBlankTailAndZeroesBadCells()
        {
            // The first row fixes the width at 3. Row 2's fourth value, 9, is dropped and its "x"
            // becomes 0. Row 3 is padded with zeros. The trailing empty and whitespace-only lines
            // do not count as rows.
            var csv = new ReadCSV(Write("a.csv", "1,2,3\r\n4,x,-6,9\r\n7\r\n\r\n \r\n"));
            double min, max;
            var f = csv.getDataBySingle(out min, out max);
            Assert.Equal(new float[,] { { 1, 2, 3 }, { 4, 0, -6 }, { 7, 0, 0 } }, f);
            // min and max are taken over the parsed cells, including the zeros from bad cells: -6
            // and 7.
            Assert.Equal(-6, min);
            Assert.Equal(7, max);
            Assert.Equal(new double[,] { { 1, 2, 3 }, { 4, 0, -6 }, { 7, 0, 0 } }, csv.getDataByDouble());

            int w, h;
            Assert.True(new ReadCSV(Write("b.csv", "1,2\n3,4\n5,6\n7,8\n9,10\n11,12\n\n")).getCSVSize(out w, out h));
            Assert.Equal(2, w);
            Assert.Equal(2, h);
        }

        [Fact]
        public void LmGridReadsItsSizeAndAngleFromTheFirstLine()
        {
            // The first line holds width, height and angle, with a trailing comma. The following
            // lines are the data rows.
            var lm = new ReadCSV(Write("a.lm", "2, 2, 45.5,\n1.5,2\n3,4.25\n"));
            int w, h;
            double angle, min, max;
            Assert.True(lm.getLMSize(out w, out h, out angle));
            Assert.Equal(new[] { 2, 2 }, new[] { w, h });
            Assert.Equal(45.5, angle);
            Assert.Equal(new double[,] { { 1.5, 2 }, { 3, 4.25 } }, lm.getLMDataByDouble());
            Assert.Equal(new float[,] { { 1.5f, 2 }, { 3, 4.25f } }, lm.getLMDataBySingle(out min, out max));
            Assert.Equal(4.25, max);

            // A first line with a single value gives no size, so the call returns false.
            Assert.False(new ReadCSV(Write("b.lm", "2\n1\n")).getLMSize(out w, out h));
        }

        [Fact]
        public void GraduallyKeepsTheExactSizeForEveryMethod()
        {
            var src = new float[7, 10];
            for (int y = 0; y < 7; y++)
                for (int x = 0; x < 10; x++)
                    src[y, x] = 5;
            // For every Method value, 10 by 7 must become exactly 4 wide by 3 high, and a constant
            // 5 must stay within 0.01.
            foreach (BmpShurinkBySingle.Method m in Enum.GetValues(typeof(BmpShurinkBySingle.Method)))
            {
                var r = BmpShurinkBySingle.Gradually(src, 4, 3, m);
                Assert.Equal(new[] { 3, 4 }, new[] { r.GetLength(0), r.GetLength(1) });
                Assert.InRange(r[1, 1], 4.99f, 5.01f);

                float[,] a = (float[,])src.Clone(), b = (float[,])src.Clone(), c = (float[,])src.Clone();
                double max = 5;
                // The ref overload assigns new planes of the requested size. Upscaling to 13 by 9
                // is checked on the second plane.
                BmpShurinkBySingle.Gradually(ref a, ref b, ref c, ref max, 13, 9, m, false);
                Assert.Equal(new[] { 9, 13 }, new[] { b.GetLength(0), b.GetLength(1) });
            }
            // 最近傍の拡大では最後の列も元の値になる
            var row = new float[,] { { 1, 2 } };
            // Stretching 2 columns to 4 repeats each value twice, so the last column keeps the
            // original last value, 2.
            Assert.Equal(new float[,] { { 1, 1, 2, 2 } }, BmpShurinkBySingle.NearestNeighbor(row, 4, 1));
            float[,] r0 = row, r1 = row, r2 = row;
            double peak = 0;
            BmpShurinkBySingle.NearestNeighbor(ref r0, ref r1, ref r2, ref peak, 4, 1);
            Assert.Equal(new float[,] { { 1, 1, 2, 2 } }, r1);

            // Asking for the same size still returns a new array, with equal values.
            var same = BmpShurinkBySingle.Gradually(src, 10, 7, BmpShurinkBySingle.Method.BiCubic);
            Assert.NotSame(src, same);
            Assert.Equal(src, same);
        }

        [Fact]
        public void ArrayUtilResizesFiltersAndWorksElementWise()
        {
            var u = new ArrayUtil();
            var data = new double[,] { { 1, 2, 3 }, { 4, 5, 6 } };
            foreach (ArrayUtil.FilterBoundary b in Enum.GetValues(typeof(ArrayUtil.FilterBoundary)))
                Assert.Equal(data, u.imfilter(data, new double[,] { { 0, 0, 0 }, { 0, 1, 0 }, { 0, 0, 0 } }, b));
            var box = u.imfilter(new double[,] { { 2, 2, 2 }, { 2, 2, 2 } }, new double[,] { { 0.25, 0.25 }, { 0.25, 0.25 } }, ArrayUtil.FilterBoundary.Replicate);
            // A 2×2 averaging kernel applied to a constant 2 stays 2 when the edges are
            // replicated.
            Assert.Equal(2, box[1, 1], 12);

            // A scale of 2.0 doubles both sides, so 2×3 becomes 4×6. The integer overload takes
            // width then height, so (2, 1) gives 1 row by 2 columns.
            var big = u.Resize(data, 2.0, ArrayUtil.Interpolation.Bilinear);
            Assert.Equal(new[] { 4, 6 }, new[] { big.GetLength(0), big.GetLength(1) });
            var small = u.Resize(data, 2, 1, ArrayUtil.Interpolation.Bicubic);
            Assert.Equal(new[] { 1, 2 }, new[] { small.GetLength(0), small.GetLength(1) });

            Assert.Equal(21, u.Sum(data));
            Assert.Equal(3.5, u.Mean(data));
            Assert.Equal(new double[,] { { 2, 4, 6 }, { 8, 10, 12 } }, u.Times(data, 2));
            // Add, Multiply and Pow change data in place, while Times returned a new array and
            // left data untouched. So data[0,0] becomes (1+1)*2 = 4, and then 4 squared = 16.
            u.Add(data, 1);
            u.Multiply(data, 2);
            u.Pow(data, 2);
            Assert.Equal(16, data[0, 0]);
        }

        [Fact]
        public void RecordsAreLookedUpByNameFirstMatchOrNull()
        {
            var d0 = new DataFiles { Filename = "a", Width = 3, Filenames = new[] { "x" } };
            // Duplicate copies the fields and gives Filenames a new array holding the same items.
            // A null Filenames stays null.
            var d1 = DataFiles.Duplicate(d0);
            Assert.Equal("a", d1.Filename);
            Assert.Equal(3, d1.Width);
            Assert.NotSame(d0.Filenames, d1.Filenames);
            Assert.Equal(d0.Filenames, d1.Filenames);
            Assert.Null(DataFiles.Duplicate(new DataFiles()).Filenames);

            var first = new StarterMenu { Name = "run" };
            var menus = new List<StarterMenu> { new StarterMenu { Name = "open" }, first, new StarterMenu { Name = "run" } };
            // The first exact, case-sensitive match wins, so the later duplicate "run" is never
            // returned and "Run" finds nothing.
            Assert.Same(first, first.foundStarterMenu(menus, "run"));
            Assert.Null(first.foundStarterMenu(menus, "Run"));

            var c65 = new Makelrgb(new double[] { 1, 2, 3 }, 8, "c6500K");
            var temps = new List<Makelrgb> { new Makelrgb(new double[3], 1, "c5000K"), c65, new Makelrgb(new double[3], 2, "c6500K") };
            // Lookup by colour-temperature name follows the same rule: the first match in list
            // order, or null when the name is absent.
            Assert.Same(c65, Makelrgb.getColorTempParam(temps, "c6500K"));
            Assert.Null(Makelrgb.getColorTempParam(temps, "c3000K"));
        }
    }
}
