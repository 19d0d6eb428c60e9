/*
 * Runs on the bkgMain worker thread and converts each file in Param.Filenames in turn. For each
 * existing file it opens the bitmap only to read the Exif values and the displayed size, then
 * disposes it. When exposure, F number and ISO are all present, it hands the path and those values
 * to SaveBin_Bmp.ChangeImage along with the shift size and CSV flag. Progress and errors go to
 * MoniMesg rather than to controls.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Drawing;


namespace ApiTan_Free
{
    class MainRunWorker
    {
        /// <summary>
        /// Snapshot of the form's settings taken on the UI thread, so the worker reads no controls.
        /// </summary>
        public class Param
        {
            public string[] Filenames;
            public int ShiftSize = 0;
            public bool CsvSaveFlg = false;
        }

        internal static void DoThread(BackgroundWorker sender, Param param)
        {
            // Missing files are skipped without a message. A load or Exif failure is reported, and
            // the next file in the list is processed.
            for (int nf = 0; nf < param.Filenames.Length; nf++)
            {
                // This is the only AllStop check, so a stop request takes effect before the next
                // file, not during a conversion.
                if (MainForm.StopFlag.AllStop) break;

                if (File.Exists(param.Filenames[nf]))
                {
                    MoniMesg.SetMessage(Path.GetFileName(param.Filenames[nf]) + " の処理を行います");
                    //ファイル処理
                    Bitmap BaseBmp = null;
                    try
                    {
                        BaseBmp = new Bitmap(param.Filenames[nf]);
                    }
                    catch (Exception)
                    {
                        MoniMesg.SetMessage("ファイルが読み込めませんでした");
                        continue;
                    }

                    Utility.GetExif exif = new Utility.GetExif(BaseBmp);
                    //ファイルのExifを調べる
                    if (exif.Orientation <= 4)
                    {
                        exif.BitmapWidth = BaseBmp.Width;
                        exif.BitmapHeight = BaseBmp.Height;
                    }
                    else
                    {
                        exif.BitmapWidth = BaseBmp.Height;
                        exif.BitmapHeight = BaseBmp.Width;
                    }
                    BaseBmp.Dispose();
                    BaseBmp = null;

                    // If any of the three values equals double.MinValue, it is treated as missing
                    // and the file is skipped.
                    if (exif.Exposure == double.MinValue || exif.F_Number == double.MinValue || exif.Iso == double.MinValue)
                    {
                        MoniMesg.SetMessage("Exifデータが見つかりませんでした");
                        continue;
                    }

                    //画像サイズ
                    MoniMesg.SetMessage("Size    : " + exif.BitmapWidth + " X " + exif.BitmapHeight + "\r\n");

                    MoniMesg.SetMessage("輝度と明るさデータに変換します");

                    if (!SaveBin_Bmp.ChangeImage(param.Filenames[nf], exif.Exposure, exif.Iso, exif.F_Number, param.ShiftSize, param.CsvSaveFlg))
                    {
                        //変換失敗
                        MoniMesg.SetMessage("輝度と明るさデータの変換に失敗しました");
                    }

                    MoniMesg.SetMessage("----------------------------------------------------");
                }
            }
            // Posted after the loop, whether the loop ran to the end or broke on AllStop.
            MoniMesg.SetMessage("■■■ Finished ■■■");
        }
    }
}
