/*
 * Reads a comma-separated numeric file named by CSVFilename, as UTF-8, either as a whole grid of
 * float or double values or just as its dimensions. Each method opens and reads the file again on
 * its own. The grid and size methods store the dimensions they find in Width and Height, so those
 * fields reflect whichever call ran last. The LM variants skip the first line by calling the
 * general grid readers with startLow of one. getLMSize reads only that first line, as width,
 * height and an optional third number.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace TelveNo
{
    public class ReadCSV
    {
        public ReadCSV(string csvfile)
        {
            CSVFilename = csvfile;
        }

        /// <summary>
        /// Path opened by every read method; set by the constructor.
        /// </summary>
        public string CSVFilename = "";
        /// <summary>
        /// Width and Height hold the dimensions from the most recent grid or size read; a getLMSize
        /// call that returns false leaves them unchanged.
        /// </summary>
        public int Width;
        public int Height;

        /// <summary>
        /// データ部分を浮動小数点数で取得
        /// </summary>
        public float[,] getDataBySingle(out double min, out double max, int startLow = 0)
        {
            System.Text.Encoding enc = new System.Text.UTF8Encoding(false);
            System.Text.Encoding enc1 = System.Text.Encoding.GetEncoding("shift_jis");

            min = double.MaxValue;
            // max starts at double.MinValue and min at double.MaxValue, and both stay there if no
            // cell is read.
            max = double.MinValue;

            string str = "";
            using (StreamReader reader = new StreamReader(CSVFilename, enc))
            {
                str = reader.ReadToEnd();
            }

            // CRLF is normalised to LF so one Split gives one entry per line; a trailing newline
            // leaves an empty last entry.
            string[] strArray_2 = str.Replace("\r\n", "\n").Split('\n');
            int maxCol = strArray_2.Length;
            // Walks back from the end to the last non-blank line, leaving maxCol as the number of
            // lines up to and including it. Example: "1,2","3,4","" has length 3; jj=0 sets maxCol
            // to 3 and index 2 is blank, jj=1 sets maxCol to 2 and index 1 is non-blank, so maxCol
            // is 2. If every line is blank, maxCol ends at 1.
            for (int jj = 0; jj < strArray_2.Length; jj++)
            {
                maxCol = strArray_2.Length - jj;
                if (strArray_2[maxCol - 1].Trim() != "")
                    break;
            }
            if (maxCol < 0)
                return null;
            // The column count comes from the row at startLow alone; extra cells in later rows are
            // ignored and missing cells stay zero.
            string[] strArray = strArray_2[startLow].Split(',');
            Width = strArray.Length;
            // Height counts rows from startLow through the last non-blank line, so a blank line
            // inside that range becomes a row of zeros.
            Height = maxCol - startLow;
            float[,] values = new float[Height, Width];
            float ss = 0;
            for (int i = startLow; i < Height + startLow; i++)
            {
                strArray = strArray_2[i].Split(',');
                for (int j = 0; j < Width; j++)
                {
                    // Resetting ss makes each cell start from zero; TryParse also writes zero when
                    // parsing fails, so unreadable cells store 0.
                    ss = 0;
                    if (j < strArray.Length)
                    {
                        // Invariant culture fixes the decimal separator as a period whatever the
                        // system locale.
                        float.TryParse(strArray[j], NumberStyles.Float, CultureInfo.InvariantCulture, out ss);
                        values[i - startLow, j] = ss;
                        // min and max include zeros from unparsable cells and from blank rows, but
                        // not cells missing from short rows, which are skipped.
                        min = Math.Min(min, ss);
                        max = Math.Max(max, ss);
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// データ部分を倍精度浮動小数点数で取得
        /// </summary>
        public double[,] getDataByDouble(int startLow = 0)
        {
            System.Text.Encoding enc = new System.Text.UTF8Encoding(false);
            System.Text.Encoding enc1 = System.Text.Encoding.GetEncoding("shift_jis");

            string str = "";
            using (StreamReader reader = new StreamReader(CSVFilename, enc))
            {
                str = reader.ReadToEnd();
            }
            string[] strArray_2 = str.Replace("\r\n", "\n").Split('\n');
            int maxCol = strArray_2.Length;
            for (int jj = 0; jj < strArray_2.Length; jj++)
            {
                maxCol = strArray_2.Length - jj;
                if (strArray_2[maxCol - 1].Trim() != "")
                    break;
            }
            if (maxCol < 0)
                return null;
            // Same layout as getDataBySingle: width from the startLow row, height up to the last
            // non-blank line.
            string[] strArray = strArray_2[startLow].Split(',');
            Width = strArray.Length;
            Height = maxCol - startLow;
            double[,] values = new double[Height, Width];
            double ss = 0;
            for (int i = startLow; i < Height + startLow; i++)
            {
                strArray = strArray_2[i].Split(',');
                for (int j = 0; j < Width; j++)
                {
                    ss = 0;
                    if (j < strArray.Length)
                    {
                        // Unparsable cells store 0, and cells beyond a short row's length keep the
                        // array default of 0; no min or max is tracked here.
                        double.TryParse(strArray[j], NumberStyles.Float, CultureInfo.InvariantCulture, out ss);
                        values[i - startLow, j] = ss;
                    }
                }
            }
            return values;
        }

        /// <summary>
        /// ファイルサイズを取得します。３つ以上の入力配列を認める
        /// </summary>
        /// <param name="width">幅</param>
        /// <param name="height">高さ</param>
        /// <param name="blockCnt">入力配列の数</param>
        public bool getCSVSize(out int width, out int height, int blockCnt = 3, int startLow = 0)
        {
            // -1 remains as the width if no non-blank line is found once startLow non-blank lines
            // have been counted.
            width = -1;
            height = -1;
            System.Text.Encoding enc = new System.Text.UTF8Encoding(false);
            System.Text.Encoding enc1 = System.Text.Encoding.GetEncoding("shift_jis");
            string[] strArray = null;
            string str = "";
            int lineCnt = 0;
            using (StreamReader reader = new StreamReader(CSVFilename, enc))
            {
                while (!reader.EndOfStream)
                {
                    str = reader.ReadLine();
                    str = str.Replace("\r", "").Replace("\n", "");
                    // The width is taken from the first non-blank line read when startLow non-blank
                    // lines have been counted. Blank lines do not advance lineCnt.
                    if (lineCnt == startLow && strArray == null && str != "")
                    {
                        strArray = str.Split(',');
                        width = strArray.Length;
                    }

                    if (str != "")
                        lineCnt++;
                }
                // Integer division treats the data after startLow as blockCnt stacked arrays of
                // equal height, dropping any remainder. Example: 31 non-blank lines, startLow 1,
                // blockCnt 3 gives (31 - 1) / 3 = 10.
                height = (lineCnt - startLow) / blockCnt;
            }
            Width = width;
            Height = height;
            // Returns true whenever no exception is thrown, even if width stayed -1.
            return true;
        }

        /// <summary>
        /// LMファイルのデータ部分を倍精度浮動小数点数で取得
        /// </summary>
        public double[,] getLMDataByDouble()
        {
            System.Text.Encoding enc = new System.Text.UTF8Encoding(false);
            System.Text.Encoding enc1 = System.Text.Encoding.GetEncoding("shift_jis");
            string str = "";
            using (StreamReader reader = new StreamReader(CSVFilename, enc))
            {
                str = reader.ReadToEnd();
            }
            string[] strArray_2 = str.Replace("\r\n", "\n").Split('\n');
            int maxCol = strArray_2.Length;
            for (int jj = 0; jj < strArray_2.Length; jj++)
            {
                maxCol = strArray_2.Length - jj;
                if (strArray_2[maxCol - 1].Trim() != "")
                    break;
            }
            if (maxCol < 0)
                return null;
            // Starting at row one skips the first line, the one getLMSize parses as width and
            // height; getDataByDouble reads the file again.
            return getDataByDouble(1);
        }

        /// <summary>
        /// LMファイルのデータ部分を単精度浮動小数点数で取得
        /// </summary>
        public float[,] getLMDataBySingle(out double min, out double max)
        {
            System.Text.Encoding enc = new System.Text.UTF8Encoding(false);
            System.Text.Encoding enc1 = System.Text.Encoding.GetEncoding("shift_jis");

            min = double.MaxValue;
            max = 0;

            string str = "";
            using (StreamReader reader = new StreamReader(CSVFilename, enc))
            {
                str = reader.ReadToEnd();
            }

            string[] strArray_2 = str.Replace("\r\n", "\n").Split('\n');
            int maxCol = strArray_2.Length;
            for (int jj = 0; jj < strArray_2.Length; jj++)
            {
                maxCol = strArray_2.Length - jj;
                if (strArray_2[maxCol - 1].Trim() != "")
                    break;
            }
            if (maxCol < 0)
                return null;
            // getDataBySingle resets min and max itself, so the starting values assigned above are
            // replaced by its results.
            return getDataBySingle(out min, out max, 1);
        }

        /// <summary>
        /// LMファイルに記載された幅を取得。
        /// </summary>
        public bool getLMSize(out int width, out int height)
        {
            width = -1;
            height = -1;

            System.Text.Encoding enc = new System.Text.UTF8Encoding(false);
            System.Text.Encoding enc1 = System.Text.Encoding.GetEncoding("shift_jis");

            string str = "";
            using (StreamReader reader = new StreamReader(CSVFilename, enc))
            {
                // Only the first line is read; an empty file gives an empty string, which splits
                // to one field and leads to a false return.
                str = reader.ReadLine() ?? "";
            }
            string[] strArray_2 = str.Replace("\r\n", "\n").Split('\n');
            int maxCol = strArray_2.Length;
            for (int jj = 0; jj < strArray_2.Length; jj++)
            {
                maxCol = strArray_2.Length - jj;
                if (strArray_2[maxCol - 1].Trim() != "")
                    break;
            }
            if (maxCol < 0)
                return false;

            string[] strArray = str.Replace("\r", "").Replace("\n", "").Split(',');
            // The first two fields are width and height. A field that fails to parse yields 0, not
            // the -1 set above, because TryParse writes zero on failure. Any further fields are
            // ignored here.
            if (strArray.Length >= 2)
            {
                int.TryParse(strArray[0], out width);
                int.TryParse(strArray[1], out height);
            }
            else
                return false;
            // Width and Height are updated only when at least two fields were present.
            Width = width;
            Height = height;


            return true;
        }

        /// <summary>
        /// LMファイルに記載された幅を取得。
        /// </summary>
        public bool getLMSize(out int width, out int height, out double HorizontalViewAngle)
        {
            width = -1;
            height = -1;
            HorizontalViewAngle = 0;
            System.Text.Encoding enc = new System.Text.UTF8Encoding(false);
            System.Text.Encoding enc1 = System.Text.Encoding.GetEncoding("shift_jis");

            string str = "";
            using (StreamReader reader = new StreamReader(CSVFilename, enc))
            {
                str = reader.ReadLine() ?? "";
            }
            string[] strArray_2 = str.Replace("\r\n", "\n").Split('\n');
            int maxCol = strArray_2.Length;
            for (int jj = 0; jj < strArray_2.Length; jj++)
            {
                maxCol = strArray_2.Length - jj;
                if (strArray_2[maxCol - 1].Trim() != "")
                    break;
            }
            if (maxCol < 0)
                return false;
            string[] strArray = str.Replace("\r", "").Replace("\n", "").Split(',');
            // A third field is read as the horizontal view angle in invariant culture; with only
            // two fields it stays 0. Example: "640,480,90.5" gives 640, 480 and 90.5.
            if (strArray.Length >= 3)
            {
                int.TryParse(strArray[0], out width);
                int.TryParse(strArray[1], out height);
                double.TryParse(strArray[2], NumberStyles.Float, CultureInfo.InvariantCulture, out HorizontalViewAngle);
            }
            else if (strArray.Length >= 2)
            {
                int.TryParse(strArray[0], out width);
                int.TryParse(strArray[1], out height);
            }
            else
                return false;
            Width = width;
            Height = height;

            return true;
        }

    }
}
