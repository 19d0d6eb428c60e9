/*
 * Turns one photo into a square crop, then writes two 1024×1024 JPEGs (a luminance map and an NB
 * brightness map) and one PNG summary. The summary holds 330×330 tiles of the photo, luminance and
 * NB drawn onto a copy of ApiTanSummary. The static fields are shared settings read by
 * ChangeImage, so the three bitmaps must be assigned before it is called, or the first Clone or
 * Width access throws. Pixel data goes from the LRGB calculation through XYZ and the wavelet
 * brightness step into a PicClip, which crops, rescales and colors each map. A faded copy of a
 * seal image is stamped over each 1024 image and each summary tile.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
namespace ApiTan_Free
{
    public class SaveBin_Bmp
    {
        /// <summary>
        /// Template the summary is cloned from; it must be large enough for tiles placed at
        /// (65,65), (64,602) and (502,602), each 330 pixels square.
        /// </summary>
        public static System.Drawing.Bitmap ApiTanSummary = null;
        /// <summary>
        /// Seal stamped on the 1024×1024 images; its size sets the offsets chosen by the
        /// SealPosition switch.
        /// </summary>
        public static System.Drawing.Bitmap ApiTanSeal = null;
        /// <summary>
        /// Seal stamped on each 330×330 summary tile, centered in the tile.
        /// </summary>
        public static System.Drawing.Bitmap ApiTanSeal330 = null;
        public enum Seal { TOP_LEFT, TOP_RIGHT, BOTTOM_LEFT, BOTTOM_RIGHT, CENTOR }
        public static Seal SealPosition = Seal.CENTOR;
        /// <summary>
        /// Alpha ceiling for the seal per output: index 0 for luminance, 1 for NB, 2 for the photo.
        /// A seal pixel with alpha A is drawn with alpha max(0, A - (255 - value)), so 48 turns an
        /// opaque pixel (255) into alpha 48, and any pixel with A ≤ 207 vanishes.
        /// </summary>
        public static int[] DarknessWaterMark = { 48, 80, 48 };
        /// <summary>
        /// Edge length in pixels of each drawn seal pixel; the seal start is moved back by half its
        /// size times (Bsiz - 1) so the enlarged seal keeps its center.
        /// </summary>
        public static int Bsiz = 1;
        /// <summary>
        /// Returns false when the photo is 2 pixels or less in either dimension or the LRGB
        /// calculation fails. Returns true on completion and also when MainForm.StopFlag.AllStop is
        /// seen between stages; files saved before the stop stay on disk.
        /// </summary>
        public static bool ChangeImage(string jpegfilename, double ss, double iso, double fnum, int shiftPixel, bool blnCsvSave)
        {
            string DirName = Path.GetDirectoryName(jpegfilename);
            string fname = Path.GetFileNameWithoutExtension(jpegfilename);
            PicClip pc = new PicClip(jpegfilename);
            // Works on a clone so the shared template stays blank for the next photo.
            System.Drawing.Bitmap bmp = (Bitmap)ApiTanSummary.Clone();
            Graphics g = Graphics.FromImage(bmp);

            System.Drawing.SolidBrush obj = null;
            Graphics gr = null;

            // Offsets assume a 1024×1024 target; for a 400-pixel-wide seal the center case gives
            // SealX = (1024 - 400) / 2 = 312.
            int SealX = 1024 - ApiTanSeal.Width;
            int SealY = 1024 - ApiTanSeal.Height;
            // SealPosition is set to CENTOR here, so the center case is the one the switch takes.
            SealPosition = Seal.CENTOR;
            switch (SealPosition)
            {
                case Seal.TOP_LEFT:
                    SealX = 0; SealY = 0;
                    break;
                case Seal.TOP_RIGHT:
                    SealX = 1024 - ApiTanSeal.Width; SealY = 0;
                    break;
                case Seal.BOTTOM_LEFT:
                    SealX = 0; SealY = 1024 - ApiTanSeal.Height;
                    break;
                case Seal.BOTTOM_RIGHT:
                    SealX = 1024 - ApiTanSeal.Width; SealY = 1024 - ApiTanSeal.Height;
                    break;
                case Seal.CENTOR:
                    SealX = (1024 - ApiTanSeal.Width) / 2; SealY = (1024 - ApiTanSeal.Height) / 2;
                    break;
                default:
                    SealX = 1024 - ApiTanSeal.Width; SealY = 1024 - ApiTanSeal.Height;
                    break;
            }

            if (pc.width <= 2 || pc.height <= 2)
            {
                return false;
            }

            List<string> fnames = new List<string>();
            fnames.Add(jpegfilename);
            TelveNo.zalvonor xyz = new TelveNo.zalvonor();
            Utility.CalculateLRGB lrgbObj = new Utility.CalculateLRGB();
            lrgbObj.CompParam.Gamma = 2.2;
            lrgbObj.CompParam.NoiseReduction = 16;
            lrgbObj.CompParam.RGB_ReciprocalWeights[0] = 1.16;
            lrgbObj.CompParam.RGB_ReciprocalWeights[1] = 0.768;
            lrgbObj.CompParam.RGB_ReciprocalWeights[2] = 0.586;

            // The parameters set above on CompParam are passed back into Calculate with a list
            // holding just this one file.
            Utility.enmLrgbErrorMessage flg = lrgbObj.Calculate(lrgbObj.CompParam.Gamma, fnames, lrgbObj.CompParam.RGB_ReciprocalWeights, lrgbObj.CompParam.NoiseReduction);
            float[,] NBArray = null;
            if (flg == Utility.enmLrgbErrorMessage.Success)
            {
                // getXYZ fills xyz.XYZdata; index 1 is what later becomes pc.Luminance and feeds
                // the brightness step.
                xyz.getXYZ(lrgbObj.LRGB, out xyz.MaxLuminance);
                Wavelet.DiscreteWavelet.Mode WlMode = Wavelet.DiscreteWavelet.Mode.SYMMETRIC;
                // The brightness transform uses an order-6 SYM wavelet in SYMMETRIC mode; its
                // double result is turned into floats to match the PicClip arrays.
                VELRIVIA.Realaps realaps = new VELRIVIA.Realaps(new Wavelet.DiscreteWavelet.DiscreteWaveletTransform(new Wavelet.DiscreteWavelet.DiscreteWavelet(Wavelet.DiscreteWavelet.WaveletName.SYM, 6), WlMode, Wavelet.DiscreteWavelet.DiscreteTransformType.DWT_TRANSFORM));
                xyz.getXYZ(lrgbObj.LRGB, out xyz.MaxLuminance);
                NBArray = TelveNo.BmpShurinkBySingle.Double2SingleArray(realaps.Brightness(xyz.XYZdata[1]));
            }
            else
            {
                return false;
            }
            if (MainForm.StopFlag.AllStop) return true;
            MoniMesg.SetMessage("元写真画像を正方形に成形します");
            // The square side is the shorter dimension and the window slides along the longer one.
            // For 4000×3000 with shiftPixel 100, cX = 500 + 100 = 600; a shift of 800 gives 1300,
            // clamped to the maximum 4000 - 3000 = 1000.
            if (pc.width < pc.height)
            {
                pc.cWidth = pc.width;
                pc.cHeight = pc.width;
                pc.cX = 0;
                pc.cY = (pc.height - pc.width) / 2 + shiftPixel;
                pc.cY = pc.cY < 0 ? 0 : pc.cY;
                pc.cY = pc.cY > (pc.height - pc.width) ? (pc.height - pc.width) : pc.cY;
            }
            else
            {
                pc.cWidth = pc.height;
                pc.cHeight = pc.height;
                pc.cX = (pc.width - pc.height) / 2 + shiftPixel;
                pc.cX = pc.cX < 0 ? 0 : pc.cX;
                pc.cX = pc.cX > (pc.width - pc.height) ? (pc.width - pc.height) : pc.cX;
                pc.cY = 0;
            }
            // Both maps are copied at full frame size, indexed [row, column], so NBArray and
            // XYZdata[1] must be height×width.
            pc.Luminance = new float[pc.height, pc.width];
            pc.NB = new float[pc.height, pc.width];
            for (int i = 0; i < pc.height; i++)
            {
                for (int j = 0; j < pc.width; j++)
                {
                    pc.Luminance[i, j] = xyz.XYZdata[1][i, j];
                    pc.NB[i, j] = NBArray[i, j];
                }
            }
            // Runs only after the crop window and both full-size arrays are set; the cLumi and cNB
            // arrays rescaled below are read only after this call.
            pc.ClipValues();
            if (MainForm.StopFlag.AllStop) return true;

            //輝度画像
            ColorScale.Factor factor = new ColorScale.Factor();
            factor.gType = GType.LM;
            // Luminance is mapped on a log scale from 1 to 10000 cd/m^2 through the MonoTone
            // table.
            factor.Max = 10000.0;
            factor.Min = 1.0;
            factor.sType = ColorScale.ScaleType.Log;
            factor.Tani = "cd/m^2";
            ColorTBL ctbl = ColorTBL.SearchColorTBL(ColorScale.ColTables, "MonoTone");
            if (MainForm.StopFlag.AllStop) return true;
            // Overwrites cLumi with the 1024 version, so the 330 version below is shrunk from this
            // result, not from the crop.
            pc.cLumi = TelveNo.BmpShurinkBySingle.Gradually(pc.cLumi, 1024, 1024, TelveNo.BmpShurinkBySingle.Method.BiCubic, TelveNo.BmpShurinkBySingle.enmColorSpaceType.LRGB, 3);
            Bitmap bmpLmi = pc.CreateBitmap(factor, ctbl, PicClip.Type.CLIPED);
            if (MainForm.StopFlag.AllStop) return true;
            MoniMesg.SetMessage("1024X1024サイズのあぴ探シール付きの輝度画像を保存します");

            gr = Graphics.FromImage(bmpLmi);
            int c = 0;
            // With Bsiz 1 the factor (Bsiz - 1) is zero and sx equals SealX; with Bsiz 2 and a
            // 400-pixel seal at 312, sx = 312 - 200 = 112, so the 800-pixel stamp spans 112 to 912
            // around center 512.
            int sx = SealX - (ApiTanSeal.Width / 2) * (Bsiz - 1);
            int sy = SealY - (ApiTanSeal.Height / 2) * (Bsiz - 1);
            // x walks rows and y walks columns, so GetPixel(y, x) reads column y of row x; each
            // seal pixel becomes a Bsiz-square fill with reduced alpha.
            for (int x = 0; x < ApiTanSeal.Height; x++)
            {
                for (int y = 0; y < ApiTanSeal.Width; y++)
                {
                    Color col = ApiTanSeal.GetPixel(y, x);
                    c = col.A - (255 - DarknessWaterMark[0]); //Red
                    c = c < 0 ? 0 : c;
                    col = Color.FromArgb(c, col);
                    obj = new SolidBrush(col);
                    gr.FillRectangle(obj, sx + y * Bsiz, sy + x * Bsiz, Bsiz, Bsiz);
                    obj.Dispose();
                    obj = null;
                }
            }
            bmpLmi.Save(Path.Combine(DirName, fname + ".s1024lm.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
            gr.Dispose();
            bmpLmi.Dispose();
            if (MainForm.StopFlag.AllStop) return true;

            MoniMesg.SetMessage("一覧用の330X330サイズの輝度画像を一覧画像に描きます");
            pc.cLumi = TelveNo.BmpShurinkBySingle.Gradually(pc.cLumi, 330, 330, TelveNo.BmpShurinkBySingle.Method.BiCubic, TelveNo.BmpShurinkBySingle.enmColorSpaceType.LRGB, 3);
            Bitmap SumbmpLmi = pc.CreateBitmap(factor, ctbl, PicClip.Type.CLIPED);
            // Copies the tile one pixel at a time with 1×1 fills, placing the luminance tile at
            // (64, 602) in the summary.
            for (int x = 0; x < 330; x++)
            {
                for (int y = 0; y < 330; y++)
                {
                    obj = new SolidBrush(SumbmpLmi.GetPixel(y, x));
                    g.FillRectangle(obj, 64 + y, 602 + x, 1, 1);
                    obj.Dispose();
                    obj = null;
                }
            }
            SumbmpLmi.Dispose();
            if (MainForm.StopFlag.AllStop) return true;
            //明るさ画像
            factor = new ColorScale.Factor();
            factor.gType = GType.BR;
            // NB is mapped linearly from 1 to 13 through the Normal table.
            factor.Max = 13.0;
            factor.Min = 1.0;
            factor.sType = ColorScale.ScaleType.Liner;
            factor.Tani = "NB";
            ctbl = ColorTBL.SearchColorTBL(ColorScale.ColTables, "Normal");
            if (MainForm.StopFlag.AllStop) return true;
            pc.cNB = TelveNo.BmpShurinkBySingle.Gradually(pc.cNB, 1024, 1024, TelveNo.BmpShurinkBySingle.Method.BiCubic, TelveNo.BmpShurinkBySingle.enmColorSpaceType.LRGB, 3);

            Bitmap bmpNB = pc.CreateBitmap(factor, ctbl, PicClip.Type.CLIPED);
            if (MainForm.StopFlag.AllStop) return true;

            MoniMesg.SetMessage("1024X1024サイズのあぴ探シール付きの明るさ画像を保存します");
            gr = Graphics.FromImage(bmpNB);
            for (int x = 0; x < ApiTanSeal.Height; x++)
            {
                for (int y = 0; y < ApiTanSeal.Width; y++)
                {
                    Color col = ApiTanSeal.GetPixel(y, x);
                    c = col.A - (255 - DarknessWaterMark[1]); //Green
                    c = c < 0 ? 0 : c;
                    col = Color.FromArgb(c, col);
                    obj = new SolidBrush(col);
                    gr.FillRectangle(obj, sx + y * Bsiz, sy + x * Bsiz, Bsiz, Bsiz);
                    obj.Dispose();
                    obj = null;
                }
            }
            bmpNB.Save(Path.Combine(DirName, fname + ".s1024br.jpg"), System.Drawing.Imaging.ImageFormat.Jpeg);
            gr.Dispose();
            bmpNB.Dispose();
            if (MainForm.StopFlag.AllStop) return true;

            MoniMesg.SetMessage("一覧用の330X330サイズの明るさ画像を一覧画像に描きます");
            pc.cNB = TelveNo.BmpShurinkBySingle.Gradually(pc.cNB, 330, 330, TelveNo.BmpShurinkBySingle.Method.BiCubic, TelveNo.BmpShurinkBySingle.enmColorSpaceType.LRGB, 3);
            Bitmap SumbmpNB = pc.CreateBitmap(factor, ctbl, PicClip.Type.CLIPED);
            for (int x = 0; x < 330; x++)
            {
                for (int y = 0; y < 330; y++)
                {
                    obj = new SolidBrush(SumbmpNB.GetPixel(y, x));
                    // The NB tile goes at (502, 602), beside the luminance tile.
                    g.FillRectangle(obj, 502 + y, 602 + x, 1, 1);
                    obj.Dispose();
                    obj = null;
                }
            }
            SumbmpNB.Dispose();
            //元写真
            if (MainForm.StopFlag.AllStop)
            {
                return true;
            }

            pc.ClipingRGB();
            float[,] sRcp, sRbp, sRrp;
            // Splits the cropped photo into three planes converted to linear RGB, so the rescaling
            // works on linear values.
            pc.sRGB2lRGB(out sRcp, out sRbp, out sRrp, ColorBit.BIT_8, PicClip.Type.CLIPED);
            if (MainForm.StopFlag.AllStop) return true;

            TelveNo.BmpShurinkBySingle.Gradually(sRcp, 1024, 1024, TelveNo.BmpShurinkBySingle.Method.BiCubic, TelveNo.BmpShurinkBySingle.enmColorSpaceType.LRGB, 3);
            float[,] lRcp = TelveNo.BmpShurinkBySingle.Gradually(sRcp, 1024, 1024, TelveNo.BmpShurinkBySingle.Method.BiCubic, TelveNo.BmpShurinkBySingle.enmColorSpaceType.LRGB, 3);
            float[,] lRbp = TelveNo.BmpShurinkBySingle.Gradually(sRbp, 1024, 1024, TelveNo.BmpShurinkBySingle.Method.BiCubic, TelveNo.BmpShurinkBySingle.enmColorSpaceType.LRGB, 3);
            float[,] lRrp = TelveNo.BmpShurinkBySingle.Gradually(sRrp, 1024, 1024, TelveNo.BmpShurinkBySingle.Method.BiCubic, TelveNo.BmpShurinkBySingle.enmColorSpaceType.LRGB, 3);
            // Writes the rescaled planes back into pc, converted to 8-bit sRGB, which
            // CreateClipBitmap then draws from.
            pc.lRGB2sRGB(lRcp, lRbp, lRrp, ColorBit.BIT_8, PicClip.Type.CLIPED);
            Bitmap bmpRGB = pc.CreateClipBitmap();
            if (MainForm.StopFlag.AllStop) return true;

            MoniMesg.SetMessage("1024X1024サイズのあぴ探シール付きの元写真画像を保存します");

            gr = Graphics.FromImage(bmpRGB);
            for (int x = 0; x < ApiTanSeal.Height; x++)
            {
                for (int y = 0; y < ApiTanSeal.Width; y++)
                {
                    Color col = ApiTanSeal.GetPixel(y, x);
                    c = col.A - (255 - DarknessWaterMark[2]); //Blue
                    c = c < 0 ? 0 : c;
                    col = Color.FromArgb(c, col);
                    obj = new SolidBrush(col);
                    gr.FillRectangle(obj, sx + y * Bsiz, sy + x * Bsiz, Bsiz, Bsiz);
                    obj.Dispose();
                    obj = null;
                }
            }
            gr.Dispose();
            bmpRGB.Dispose();
            if (MainForm.StopFlag.AllStop) return true;

            MoniMesg.SetMessage("一覧用の330X330サイズの元写真画像を一覧画像に描きます");
            // The 330 planes are shrunk from the unscaled linear planes, not from the 1024 ones.
            sRcp = TelveNo.BmpShurinkBySingle.Gradually(sRcp, 330, 330, TelveNo.BmpShurinkBySingle.Method.BiCubic, TelveNo.BmpShurinkBySingle.enmColorSpaceType.LRGB, 3);
            sRbp = TelveNo.BmpShurinkBySingle.Gradually(sRbp, 330, 330, TelveNo.BmpShurinkBySingle.Method.BiCubic, TelveNo.BmpShurinkBySingle.enmColorSpaceType.LRGB, 3);
            sRrp = TelveNo.BmpShurinkBySingle.Gradually(sRrp, 330, 330, TelveNo.BmpShurinkBySingle.Method.BiCubic, TelveNo.BmpShurinkBySingle.enmColorSpaceType.LRGB, 3);
            pc.lRGB2sRGB(sRcp, sRbp, sRrp, ColorBit.BIT_8, PicClip.Type.CLIPED);
            Bitmap SumbmpRGB = pc.CreateClipBitmap();
            for (int x = 0; x < 330; x++)
            {
                for (int y = 0; y < 330; y++)
                {
                    obj = new SolidBrush(SumbmpRGB.GetPixel(y, x));
                    // The photo tile goes at (65, 65), the top of the summary.
                    g.FillRectangle(obj, 65 + y, 65 + x, 1, 1);
                    obj.Dispose();
                    obj = null;
                }
            }
            SumbmpRGB.Dispose();
            //ここから貼り付けシール
            int SealX_1 = (330 - ApiTanSeal330.Width) / 2;
            int SealY_1 = (330 - ApiTanSeal330.Height) / 2;
            sx = SealX_1 - (ApiTanSeal330.Width / 2) * (Bsiz - 1);
            sy = SealY_1 - (ApiTanSeal330.Height / 2) * (Bsiz - 1);
            for (int x = 0; x < ApiTanSeal330.Height; x++)
            {
                for (int y = 0; y < ApiTanSeal330.Width; y++)
                {
                    // One seal pixel yields three alphas: the photo-tile seal uses index 2,
                    // luminance index 0, NB index 1, matching the 1024 stamps.
                    Color col = ApiTanSeal330.GetPixel(y, x);
                    c = col.A - (255 - DarknessWaterMark[2]); //Blue
                    c = c < 0 ? 0 : c;
                    Color MCr = Color.FromArgb(c, col);

                    c = col.A - (255 - DarknessWaterMark[0]); //Red
                    c = c < 0 ? 0 : c;
                    Color Red = Color.FromArgb(c, col);
                    c = col.A - (255 - DarknessWaterMark[1]); //Green
                    c = c < 0 ? 0 : c;
                    Color Green = Color.FromArgb(c, col);

                    obj = new SolidBrush(MCr);
                    g.FillRectangle(obj, 65 + sx + y * Bsiz, 65 + sy + x * Bsiz, Bsiz, Bsiz);
                    obj.Dispose();
                    obj = null;
                    obj = new SolidBrush(Red);
                    g.FillRectangle(obj, 64 + sx + y * Bsiz, 602 + sy + x * Bsiz, Bsiz, Bsiz);
                    obj.Dispose();
                    obj = null;
                    obj = new SolidBrush(Green);
                    g.FillRectangle(obj, 502 + sx + y * Bsiz, 602 + sy + x * Bsiz, Bsiz, Bsiz);
                    obj.Dispose();
                    obj = null;
                }
            }
            if (MainForm.StopFlag.AllStop) return true;

            MoniMesg.SetMessage("一覧画像を保存します");

            // The summary is the only PNG; the two 1024 images above are saved as JPEG with
            // .s1024lm and .s1024br suffixes.
            bmp.Save(Path.Combine(DirName, fname + ".Summary.png"), System.Drawing.Imaging.ImageFormat.Png);
            bmp.Dispose();
            g.Dispose();
            pc.Dispose();
            return true;
        }
    }
}
