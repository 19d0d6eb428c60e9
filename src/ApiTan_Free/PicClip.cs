/*
 * Loads an image file into a Bitmap and reads its pixels into red, green and blue byte grids
 * indexed [y, x]; ReadRGB(Bitmap) undoes the file's EXIF orientation while doing so. It then
 * copies a rectangular window of those grids, and of the luminance and near-infrared grids that
 * callers assign, into separate clipped buffers. SetClipLocation sets the window that ClipValues
 * and ClipingRGB cut, and the averaging methods cut any missing buffer on demand before summing.
 * CreateBitmap paints a full or clipped value grid through a color table, and sRGB2lRGB and
 * lRGB2sRGB convert channels to and from linear floats with a gamma of 2.2. The width and height
 * fields are shared state, rewritten by the constructor, the shrinking ReadRGB, CreateBitmap and
 * lRGB2sRGB.
 */
using System;
using System.Drawing;
using System.Linq;
using System.IO;
using System.Text;

namespace ApiTan_Free
{
    /// <summary>
    /// 描画ビットマップ切り出し処理ｸﾗｽ
    /// </summary>
    public class PicClip
    {
        // 切り出し領域指定位置
        public int cX;
        /// <summary>
        /// Together with cX, this is the top-left corner of the window in the oriented [y, x]
        /// grids. Every clip loop starts reading the full grids here, so cX + cWidth and cY +
        /// cHeight must stay within them or indexing throws.
        /// </summary>
        public int cY;
        /// Red描画指定位置(byte型の2次元検索[縦軸y, 横軸x])
        public byte[,] red;
        /// Green描画指定位置(byte型の2次元検索[縦軸y, 横軸x])
        public byte[,] green;
        /// Blue描画指定位置(byte型の2次元検索[縦軸y, 横軸x])
        public byte[,] blue;
        /// 平均輝度計算の為のbyte型2次元配列⇒輝度に変更
        public float[,] Luminance;
        /// 平均透過率計算の為のﾃｰﾌﾞﾙ
        public double[,] Log10TBL;
        /// 近赤外領域の透過率
        public float[,] NB;
        /// ビットマップ定義
        public Bitmap bitmap;

        /// Red 切り出し描画位置(byte型の2次元検索[縦軸y, 横軸x])
        private byte[,] cred;
        /// Green 描画指定位置(byte型の2次元検索[縦軸y, 横軸x])
        private byte[,] cgreen;
        /// Blue 描画指定位置(byte型の2次元検索[縦軸y, 横軸x])
        private byte[,] cblue;
        /// 切り出し 輝度
        public float[,] cLumi;
        /// 切り出し 近赤外透過率
        public float[,] cNB;

        /// ピクチャイメージ幅
        public int width = 1;
        /// ピクチャイメージ高さ
        public int height = 1;
        /// 切り出し領域幅
        public int cWidth = 1;
        /// 切り出し領域高さ
        public int cHeight = 1;
        /// ファイル名（フルパス）
        public string FileFullPath = "rgb.jpg";

        /// <summary>
        /// Exponent shared by both conversions: sRGB2lRGB raises normalized channels to it and
        /// lRGB2sRGB raises linear values to 1 / Gamma, so the pair undo each other apart from
        /// rounding.
        /// </summary>
        private double Gamma = 2.2;

        /// <summary>
        /// Set after the first release so that later Dispose calls and the finalizer do nothing
        /// more.
        /// </summary>
        private bool disposedValue;

        public PicClip()
        {
        }

        // 指定ファイルにより、ビットマップを表示する
        public PicClip(string picfilename)
        {
            // LoadBMP does not catch FileStream errors, so a missing or locked file throws out of
            // this constructor.
            bitmap = LoadBMP(picfilename);
            if (bitmap != null)
            {
                // FileFullPath is stored before BmpOrientation runs, because that method reopens
                // the file by this path to read its orientation.
                FileFullPath = picfilename;
                // Orientations 5 to 8 mean the pixels are stored turned a quarter, so the logical
                // size swaps: a file stored 4000 by 3000 with orientation 6 gives width 3000 and
                // height 4000. A file without the tag returns -1 and keeps the stored size.
                if (BmpOrientation() <= 4)
                {
                    width = bitmap.Width;
                    height = bitmap.Height;
                }
                else
                {
                    width = bitmap.Height;
                    height = bitmap.Width;
                }
            }
        }
        ~PicClip()
        {
            Dispose(false);
        }

        /// <summary>
        /// Releases the bitmap whichever path calls it, whether Dispose() or the finalizer;
        /// disposedValue makes any later call a no-op.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (bitmap != null)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// GC.SuppressFinalize is not called, so the finalizer still runs later, but it finds
        /// disposedValue already set.
        /// </summary>
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを 'Dispose(bool disposing)' メソッドに記述します
            Dispose(disposing: true);
        }


        /// 指定領域の平均値を求める
        public bool GetAveValue(out double[] aveValues)
        {
            // On a false return both entries stay 0. On success, index 0 holds the near-infrared
            // mean and index 1 the luminance mean; for a 2 by 2 window with luminance 1, 2, 3 and
            // 4, the second entry is 10 / 4 = 2.5.
            aveValues = new double[2];
            aveValues[0] = 0;
            aveValues[1] = 0;
            // When neither clipped buffer is present, both are cut in one pass, which needs both
            // full grids; otherwise only the missing one is cut.
            if (cLumi == null && cNB == null)
            {
                if (!ClipValues())
                {
                    return false;
                }
            }
            else
            {
                // A clipped buffer that already exists is reused as is, so after SetClipLocation
                // moves the window, callers must re-run ClipValues to average the new area.
                if (cLumi == null)
                {
                    if (!ClipValues(GType.LM))
                    {
                        return false;
                    }
                }
                if (cNB == null)
                {
                    if (!ClipValues(GType.BR))
                    {
                        return false;
                    }
                }
            }
            // The pixel count comes from the current cWidth and cHeight, which must still match
            // the clipped buffers' size. A window of zero pixels gives 0 / 0, which is NaN.
            double counts = cWidth * cHeight;
            double sumLumi = 0, sumNB = 0;

            for (int y = 0; y < cHeight; y++)
            {
                for (int x = 0; x < cWidth; x++)
                {
                    sumLumi += cLumi[y, x];
                    sumNB += cNB[y, x];
                }
            }
            aveValues[0] = sumNB / counts;
            aveValues[1] = sumLumi / counts;

            return true;
        }

        /// 指定領域の平均値を求める
        public bool GetAveValue(out double aveValue, GType gtype)
        {
            // Only LM and BR have buffers. Any other type leaves buff null, ClipValues then
            // returns false, and the result is false with aveValue left at 0.
            float[,] buff = null;
            aveValue = 0;
            switch (gtype)
            {
                case GType.LM:
                    buff = cLumi; break;
                case GType.BR:
                    buff = cNB; break;
            }
            if (buff == null)
            {
                if (!ClipValues(gtype))
                {
                    return false;
                }
                // ClipValues stores into the field rather than returning the array, so the field
                // is read again here.
                buff = (gtype == GType.LM) ? cLumi : cNB;
            }
            double counts = cWidth * cHeight;
            double sum = 0.0;

            for (int y = 0; y < cHeight; y++)
            {
                for (int x = 0; x < cWidth; x++)
                {
                    sum += buff[y, x];
                }
            }
            aveValue = sum / counts;

            return true;
        }

        /// <summary>
        /// Means of the clipped channels on the 0 to 255 scale; the ref arguments are left
        /// untouched when there is no bitmap. A missing clip is first cut from the current window,
        /// while an existing one is reused.
        /// </summary>
        public bool GetAveRGB(ref double avered, ref double avegreen, ref double aveblue)
        {
            if (bitmap == null)
            {
                return false;
            }
            if (cred == null)
            {
                ClipingRGB();
            }
            double counts = cWidth * cHeight;
            double sumRed = 0, sumGreen = 0, sumBlue = 0;

            for (int y = 0; y < cHeight; y++)
            {
                for (int x = 0; x < cWidth; x++)
                {
                    sumRed += cred[y, x];
                    sumGreen += cgreen[y, x];
                    sumBlue += cblue[y, x];
                }
            }
            avered = sumRed / counts;
            avegreen = sumGreen / counts;
            aveblue = sumBlue / counts;

            return true;
        }

        /// <summary>
        /// Stores the origin as given and shortens the size at the right and bottom edges of the
        /// oriented image: with width 100, cx 90 and cwidth 20, cWidth becomes 10. The origin
        /// itself is not limited, so a cx at or beyond width yields a cWidth of zero or less.
        /// </summary>
        public void SetClipLocation(int cx, int cy, int cwidth, int cheight)
        {
            cX = cx;
            cY = cy;
            if ((cx + cwidth) > width)
            {
                cWidth = width - cx;
            }
            else
            {
                cWidth = cwidth;
            }
            if ((cy + cheight) > height)
            {
                cHeight = height - cy;
            }
            else
            {
                cHeight = cheight;
            }
        }

        /// <summary>
        /// Reads the bitmap loaded by the constructor; after the parameterless constructor it is
        /// null and this returns false.
        /// </summary>
        public bool ReadRGB()
        {
            return ReadRGB(bitmap);
        }
        /// 画像ファイルからビットマップの取得（bitmap の指定が必要）
        public bool ReadRGB(Bitmap bmp)
        {
            if (bmp == null)
                return false;

            int bmpWidth = 1;
            int bmpHeight = 1;
            // The orientation is always taken from the file at FileFullPath, not from bmp, so a
            // bitmap passed in is turned as that file says.
            int rot = BmpOrientation();
            if (rot <= 4)
            {
                bmpWidth = bmp.Width;
                bmpHeight = bmp.Height;
            }
            else
            {
                bmpWidth = bmp.Height;
                bmpHeight = bmp.Width;
            }
            // The channels are sized to the oriented image, while the width and height fields are
            // left as they are.
            red = new byte[bmpHeight, bmpWidth];
            green = new byte[bmpHeight, bmpWidth];
            blue = new byte[bmpHeight, bmpWidth];
            Color RGB;
            // 下位のBYTEから読み出し、Y要素
            for (int y = 0; y < bmpHeight; y++)
            {
                // X要素
                if (rot <= 4)
                {
                    // Example for orientation 3 on a 4 by 3 image: logical (0, 0) reads stored
                    // pixel (3, 2), undoing the 180° turn.
                    for (int x = 0; x < bmpWidth; x++)
                    {
                        // 2: 左右反転、3: 180°回転、4: 上下反転（CalculateLRGB.Calculate と同じ対応）
                        RGB = bmp.GetPixel((rot == 2 || rot == 3) ? (bmpWidth - 1 - x) : x, (rot == 3 || rot == 4) ? (bmpHeight - 1 - y) : y);
                        red[y, x] = RGB.R;
                        green[y, x] = RGB.G;
                        blue[y, x] = RGB.B;
                    }
                }
                else
                {
                    // 5～8: 90° 、左90° の回転処理（反転を含む）
                    for (int x = 0; x < bmpWidth; x++)
                    {
                        // For turned images the pixel at logical (x, y) is fetched from stored
                        // column y (bmpHeight-1-y for 7 and 8) and row x (bmpWidth-1-x for 6 and
                        // 7), as CalculateLRGB.Calculate maps them.
                        RGB = bmp.GetPixel((rot == 7 || rot == 8) ? (bmpHeight - 1 - y) : y, (rot == 6 || rot == 7) ? (bmpWidth - 1 - x) : x);
                        red[y, x] = RGB.R;
                        green[y, x] = RGB.G;
                        blue[y, x] = RGB.B;
                    }
                }
            }
            return true;
        }

        // 指定領域のビットマップを取得する
        public bool ReadRGB(Bitmap bmp, double shrink, int pixWidth, int pixHeight)
        {
            // Cuts a pixWidth by pixHeight window centered on the image as scaled by shrink. Each
            // pixel is sampled from the source pixel found by dividing by shrink and truncating;
            // EXIF orientation is not applied here.
            if (bmp == null)
                return false;
            // Example: a 1000-pixel-wide bitmap with shrink 0.5 and pixWidth 200 gives pbx = 500 /
            // 2 - 100 = 150. The far edge (150 + 200) / 0.5 = 700 is below 1000, so the window is
            // accepted and reads source columns 300 to 698.
            int pbx = (int)((bmp.Width * shrink) / 2 - pixWidth / 2d);
            int pby = (int)((bmp.Height * shrink) / 2 - pixHeight / 2d);
            // 位置座標の調整
            if (pbx < 0 || pby < 0)
                return false;
            // The window is refused unless its far edge, mapped back by dividing by shrink, stays
            // strictly inside the source, so GetPixel never leaves the bitmap. A refused window
            // leaves the size and the channels as they were.
            if (((pbx + pixWidth) / shrink) >= bmp.Width || ((pby + pixHeight) / shrink) >= bmp.Height)
                return false;

            red = new byte[pixHeight, pixWidth];
            green = new byte[pixHeight, pixWidth];
            blue = new byte[pixHeight, pixWidth];
            Color RGB;
            // 下位のBYTEから読み出し、Y要素
            for (int y = pby; y < (pby + pixHeight); y++)
            {
                // X要素
                for (int x = pbx; x < (pbx + pixWidth); x++)
                {
                    RGB = bmp.GetPixel((int)(x / shrink), (int)(y / shrink));
                    red[y - pby, x - pbx] = RGB.R;
                    green[y - pby, x - pbx] = RGB.G;
                    blue[y - pby, x - pbx] = RGB.B;
                }
            }
            // Unlike ReadRGB(Bitmap), this path resets width and height to the window size, so
            // later full-grid methods work on the window.
            width = pixWidth;
            height = pixHeight;
            return true;
        }

        /// <summary>
        /// 描画指定位置にBitmapを表示する予備計算
        /// </summary>
        public Bitmap CreateBitmap(ColorScale.Factor cf, ColorTBL colorTBL, Type type = Type.ALL)
        {
            // Type.ALL paints the full Luminance or NB grid and CLIPED paints the clipped one; a
            // missing grid, or a gType without a grid, returns null.
            float[,] buff = null;
            switch (cf.gType)
            {
                case GType.LM:
                    if (type == Type.ALL)
                    {
                        buff = Luminance;
                    }
                    else
                    {
                        buff = cLumi;
                    }
                    break;
                case GType.BR:
                    if (type == Type.ALL)
                    {
                        buff = NB;
                    }
                    else
                    {
                        buff = cNB;
                    }
                    break;
            }
            if (buff == null)
            {
                return null;
            }
            // The width and height fields are overwritten with the painted grid's size, which
            // later full-grid methods then use.
            width = buff.GetLength(1);
            height = buff.GetLength(0);
            int iWidth = width;
            int iHeight = height;
            // 表示可能クラス
            double min = 1.17549435082229e-38;
            double max = 1.17549435082229e-38;
            Bitmap bitmap;
            bitmap = new Bitmap(iWidth, iHeight);
            Graphics gpx = Graphics.FromImage(bitmap);
            // For a Log scale the limits are compared in log10 units. Any other scale type keeps
            // the initial min and max, whose difference is 0.
            switch (cf.sType)
            {
                case ColorScale.ScaleType.Liner:
                    min = cf.Min;
                    max = cf.Max;
                    break;
                case ColorScale.ScaleType.Log:
                    min = Math.Log10(cf.Min);
                    max = Math.Log10(cf.Max);
                    break;
            }
            double delta = max - min;
            // A zero or negative range becomes 1 so that the division below stays finite.
            if (delta <= 0.00000001)
            { delta = 1; }
            // Works on a copy of the table array; its last index is the top level.
            Color[] colTBL = (Color[])colorTBL.ColTable.Clone();
            SolidBrush sb = null;

            int iLevel = 0;
            int tMaxCol = colTBL.Length - 1;
            for (int y = 0; y < iHeight; y++)
            {
                for (int x = 0; x < iWidth; x++)
                {
                    iLevel = 0;
                    switch (cf.gType)
                    {
                        case GType.LM:
                            // Only positive luminance is placed, by its log10. With a Log scale
                            // from 1 to 100 (min 0, max 2) and a 256-entry table, a value of 10
                            // gives (1 - 0) / 2 * 255 = 127.5, truncated to 127. Zero or negative
                            // values keep level 0.
                            if (buff[y, x] > 0)
                            {
                                iLevel = (int)(
                                    (Math.Log10(buff[y, x]) - min) /
                                    delta * tMaxCol
                                    );
                            }
                            break;
                        case GType.IL:
                        case GType.BR:
                            // With Liner limits 0 and 1 and a 256-entry table, a value 0.5 gives
                            // level (0.5 - 0) / 1 * 255 = 127.
                            iLevel = (int)(
                                (buff[y, x] - min) /
                                delta * tMaxCol
                                );
                            break;
                    }

                    // Out-of-range values are held at the first or last color instead of indexing
                    // outside the table.
                    iLevel = (iLevel > tMaxCol) ? tMaxCol : iLevel;
                    iLevel = (iLevel < 0) ? 0 : iLevel;
                    // Each pixel is filled as a 1 by 1 rectangle with its own brush, which is
                    // disposed at once.
                    sb = new SolidBrush(colTBL[iLevel]);
                    gpx.FillRectangle(sb, x, y, 1, 1);
                    sb.Dispose();
                    sb = null;
                }
            }
            gpx.Dispose();
            return bitmap;
        }
        /// 描画バッファから出力イメージ領域を切り出す
        public Bitmap CreateClipBitmap()
        {
            // Returns null until a clip exists. cWidth and cHeight must still match the clipped
            // channels, as they do right after ClipingRGB or lRGB2sRGB with CLIPED.
            if (cred == null)
            {
                return null;
            }
            int iWidth = cWidth;
            int iHeight = cHeight;
            // 表示可能クラス
            Bitmap bitmap;
            bitmap = new Bitmap(iWidth, iHeight);
            Graphics gpx = Graphics.FromImage(bitmap);

            SolidBrush sb = null;

            for (int y = 0; y < cHeight; y++)
            {
                for (int x = 0; x < cWidth; x++)
                {
                    sb = new SolidBrush(Color.FromArgb(
                        cred[y, x], cgreen[y, x], cblue[y, x]
                        ));
                    gpx.FillRectangle(sb, x, y, 1, 1);
                    sb.Dispose();
                    sb = null;
                }
            }
            gpx.Dispose();
            return bitmap;
        }

        /// <summary>
        /// Luminance and NB are never filled in this class, so callers must assign both before
        /// clipping. If either is missing, this returns false and keeps the old clips.
        /// </summary>
        public bool ClipValues()
        {
            if (Luminance == null || NB == null)
            {
                return false;
            }

            // New arrays are made on each call, so clipped arrays handed out earlier are not
            // overwritten.
            cLumi = new float[cHeight, cWidth];
            cNB = new float[cHeight, cWidth];
            for (int y = cY; y < (cY + cHeight); y++)
            {
                for (int x = cX; x < (cX + cWidth); x++)
                {
                    cLumi[y - cY, x - cX] = Luminance[y, x];
                    cNB[y - cY, x - cX] = NB[y, x];
                }
            }
            return true;
        }

        /// <summary>
        /// Works like ClipValues() for a single grid; only LM and BR are handled, and any other
        /// type returns false.
        /// </summary>
        public bool ClipValues(GType gtype)
        {
            float[,] buffs = null, buffd = null;

            switch (gtype)
            {
                case GType.LM: buffs = Luminance; break;
                case GType.BR: buffs = NB; break;
            }
            if (buffs == null)
            {
                return false;
            }

            buffd = new float[cHeight, cWidth];
            for (int y = cY; y < (cY + cHeight); y++)
            {
                for (int x = cX; x < (cX + cWidth); x++)
                {
                    buffd[y - cY, x - cX] = buffs[y, x];
                }
            }
            switch (gtype)
            {
                case GType.LM: cLumi = buffd; break;
                case GType.BR: cNB = buffd; break;
            }
            return true;
        }
        /// <summary>
        /// Loads the channels from the bitmap on first use, then copies the current window into new
        /// clipped channels. It returns false only when there is no bitmap.
        /// </summary>
        public bool ClipingRGB()
        {
            if (bitmap == null)
            {
                return false;
            }
            if (red == null)
            {
                ReadRGB(bitmap);
            }
            cred = new byte[cHeight, cWidth];
            cgreen = new byte[cHeight, cWidth];
            cblue = new byte[cHeight, cWidth];
            for (int y = cY; y < (cY + cHeight); y++)
            {
                for (int x = cX; x < (cX + cWidth); x++)
                {
                    cred[y - cY, x - cX] = red[y, x];
                    cgreen[y - cY, x - cX] = green[y, x];
                    cblue[y - cY, x - cX] = blue[y, x];
                }
            }
            return true;
        }

        /// <summary>
        /// Jpegファイルの読み込み(WIC無し版)
        /// </summary>
        /// <param name="filename">ファイル名（フルパス）</param>
        private Bitmap LoadBMP(string filename)
        {
            Bitmap bitmap = null;
            using (var stream = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                // The image reads its stream for as long as it lives, so it gets a copy in memory
                // and the file itself is closed here.
                var memory = new MemoryStream();
                stream.CopyTo(memory);
                bitmap = (Bitmap)Image.FromStream(memory);
            }
            return bitmap;
        }

        // CSVの保存
        internal bool SaveCSV(double[,] value, int width, int height, string filename, string fdp, double aov)
        {
            // Writes a header line of width, height and the aov value, then one line per row with
            // the cells formatted by fdp. Any exception, such as a bad path or a value grid
            // smaller than width by height, returns false.
            try
            {
                string sa = "0.0";
                using (var sw = new StreamWriter(filename, false, Encoding.ASCII))
                {
                    // 指定入力がない場合のために、予備を用意する
                    if (aov != double.MinValue)
                    {
                        // double.MinValue marks a missing value, in which case the header carries
                        // 0.0. Width 3, height 2 and aov 45 give the header "3, 2, 45.0,".
                        sa = aov.ToString("F1");
                    }
                    string sb = width.ToString() + ", "
                        + height.ToString() + ", "
                        + sa + ",";
                    sw.WriteLine(sb);
                    for (int y = 0; y < height; y++)
                    {
                        // The first cell starts the line and each further cell is prefixed with a
                        // comma, so a data row has no trailing comma, unlike the header.
                        sb = value[y, 0].ToString(fdp);
                        for (int x = 1; x < width; x++)
                        {
                            sb += "," + value[y, x].ToString(fdp);
                        }
                        sw.WriteLine(sb);
                    }
                }
            }
            catch (Exception)
            { // 失敗
                return false;
            }
            return true;
        }
        // JPEGファイル上の回転情報を取得
        private int BmpOrientation()
        {
            // Opens the file again by FileFullPath. Tag 274 is the EXIF Orientation tag, whose
            // first two bytes hold a value from 1 to 8; without a property list or the tag, the
            // result is -1.
            var image = new System.Drawing.Bitmap(FileFullPath);
            int[] prop_id = null;
            try
            {
                prop_id = image.PropertyIdList;
            }
            catch
            {
                return -1; // 情報なし
            }
            if (prop_id == null)
            {
                return -1; // 情報なし
            }
            int o = -1;
            // Callers treat -1 as upright, because it is at most 4.
            int n = Array.IndexOf(prop_id, 274);
            if (n >= 0)
            {
                o = BitConverter.ToUInt16(image.PropertyItems[n].Value, 0);
            }
            image.Dispose();
            image = null;
            return o;
        }

        public bool sRGB2lRGB(out float[,] reds, out float[,] greens, out float[,] blues, ColorBit bit = ColorBit.BIT_8, Type type = Type.ALL)
        {
            // The full channels are read on first use. The CLIPED path instead needs clipped
            // channels already made by ClipingRGB or lRGB2sRGB.
            if (red == null)
            {
                ReadRGB(bitmap);
            }

            // 8bit or 10bitで割る定数
            double divpix = 1;
            // BIT_8 divides by 256 and BIT_10 by 1024, while NORMALIZATION leaves channels
            // unscaled before the power. Example for BIT_8: 128 / 256 = 0.5, and 0.5 raised to 2.2
            // is about 0.218; 255 gives about 0.991, not 1.
            switch (bit)
            {
                case ColorBit.BIT_8:
                    divpix = Math.Pow(2, 8);
                    break;
                case ColorBit.BIT_10:
                    divpix = Math.Pow(2, 10);
                    break;
                case ColorBit.NORMALIZATION:
                    divpix = 1;
                    break;
            }

            // 2.2乗
            if (type == Type.CLIPED)
            {
                reds = new float[cHeight, cWidth];
                greens = new float[cHeight, cWidth];
                blues = new float[cHeight, cWidth];
                for (int y = 0; y < cHeight; y++)
                {
                    for (int x = 0; x < cWidth; x++)
                    {
                        reds[y, x] = (float)Math.Pow(cred[y, x] / divpix, Gamma);
                        greens[y, x] = (float)Math.Pow(cgreen[y, x] / divpix, Gamma);
                        blues[y, x] = (float)Math.Pow(cblue[y, x] / divpix, Gamma);
                    }
                }
            }
            else
            {
                // Sized by the width and height fields, which must match the red grid;
                // CreateBitmap or the shrinking ReadRGB may have changed them.
                reds = new float[height, width];
                greens = new float[height, width];
                blues = new float[height, width];

                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        reds[y, x] = (float)Math.Pow(red[y, x] / divpix, Gamma);
                        greens[y, x] = (float)Math.Pow(green[y, x] / divpix, Gamma);
                        blues[y, x] = (float)Math.Pow(blue[y, x] / divpix, Gamma);
                    }
                }
            }
            return true;
        }

        /// lRGB  0 ～1.0 の小数  を sRGB値(0 ～255)に変換する処理※
        /// Filterの費用計算の為に、sRGBで保有する
        public bool lRGB2sRGB(float[,] reds, float[,] greens, float[,] blues, ColorBit bit = ColorBit.BIT_8, Type type = Type.ALL)
        {
            // Uses the inverse of the scaling in sRGB2lRGB; results are rounded half up and held
            // to 0 to 255. Example for BIT_8: 0.218 to the power 1 / 2.2 is about 0.5, and times
            // 256 plus 0.5 gives 128.5, stored as 128. A value of 1.0 gives 256.5, which is held
            // at 255.
            int rounds = 1;

            switch (bit)
            {  // 0 indexなので、整数値から 1　減らす。
                case ColorBit.BIT_8:
                    rounds = (int)Math.Pow(2, 8);
                    break;
                case ColorBit.BIT_10:
                    rounds = (int)Math.Pow(2, 10);
                    break;
                case ColorBit.NORMALIZATION:
                    rounds = 1;
                    break;
            }

            // 2.2乗
            int buff;
            if (type == Type.CLIPED)
            { // cHeight, cWidth は計算済みで、バッファ片の割り付けだけ
                // The clipped size is taken from the input arrays and overwrites cWidth and
                // cHeight, so reds, greens and blues must all share one size.
                cWidth = reds.GetLength(1);
                cHeight = reds.GetLength(0);
                cred = new byte[cHeight, cWidth];
                cgreen = new byte[cHeight, cWidth];
                cblue = new byte[cHeight, cWidth];
                // メモ： 計算済みなので、クリップしない。
                for (int y = 0; y < cHeight; y++)
                {
                    for (int x = 0; x < cWidth; x++)
                    {
                        buff = (int)(Math.Pow(reds[y, x], 1 / Gamma) * rounds + 0.5);
                        buff = (buff < 0) ? 0 : buff;
                        // Values above 255 are held at 255 so they fit the byte channel, for BIT_10
                        // and NORMALIZATION as for BIT_8.
                        buff = (buff > byte.MaxValue) ? byte.MaxValue : buff;
                        cred[y, x] = (byte)buff;
                        buff = (int)(Math.Pow(greens[y, x], 1 / Gamma) * rounds + 0.5);
                        buff = (buff < 0) ? 0 : buff;
                        buff = (buff > byte.MaxValue) ? byte.MaxValue : buff;
                        cgreen[y, x] = (byte)buff;
                        buff = (int)(Math.Pow(blues[y, x], 1 / Gamma) * rounds + 0.5);
                        buff = (buff < 0) ? 0 : buff;
                        buff = (buff > byte.MaxValue) ? byte.MaxValue : buff;
                        cblue[y, x] = (byte)buff;
                    }
                }
            }
            else
            { // width, heightも計算済みで、バッファ片の割り付けだけ
                // Likewise, the full grids and the width and height fields take the input size.
                width = reds.GetLength(1);
                height = reds.GetLength(0);
                red = new byte[height, width];
                green = new byte[height, width];
                blue = new byte[height, width];
                // メモ： 計算済みなので、クリップしない。
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        buff = (int)(Math.Pow(reds[y, x], 1 / Gamma) * rounds + 0.5);
                        buff = (buff < 0) ? 0 : buff;
                        buff = (buff > byte.MaxValue) ? byte.MaxValue : buff;
                        red[y, x] = (byte)buff;
                        buff = (int)(Math.Pow(greens[y, x], 1 / Gamma) * rounds + 0.5);
                        buff = (buff < 0) ? 0 : buff;
                        buff = (buff > byte.MaxValue) ? byte.MaxValue : buff;
                        green[y, x] = (byte)buff;
                        buff = (int)(Math.Pow(blues[y, x], 1 / Gamma) * rounds + 0.5);
                        buff = (buff < 0) ? 0 : buff;
                        buff = (buff > byte.MaxValue) ? byte.MaxValue : buff;
                        blue[y, x] = (byte)buff;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Chooses whether methods work on the full grids (ALL) or on the clipped window buffers
        /// (CLIPED).
        /// </summary>
        public enum Type
        {
            ALL,
            CLIPED
        }
    }
}
