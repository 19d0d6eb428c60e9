/*
 * Main window that takes JPEG paths from a drop on the form or message box, or from the command
 * line, and converts them on the bkgMain BackgroundWorker through MainRunWorker.DoThread. The
 * worker never touches controls. It posts text through MoniMesg, and tmrDisp drains that queue
 * into tbxMessage one message per 500 ms tick. StopFlag holds the state shared between the UI and
 * the worker: MainRunWorkerComplete tracks whether a run is active, AllStop asks the worker loop
 * to stop, and Close marks that shutdown has begun. Load clones the embedded images into
 * SaveBin_Bmp, and AppliClose disposes them once the worker has finished.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace ApiTan_Free
{
    public partial class MainForm : Form
    {
        public static readonly string ErrorMessage = "エラーメッセージ";

        /// <summary>
        /// Static flags shared across threads. AllStop is volatile because the UI thread writes it
        /// while the worker thread polls it in its file loop.
        /// </summary>
        public class StopFlag
        {
            public static volatile bool AllStop = false;
            public static bool Close = false;
            public static bool ModbusServer = true;
            public static bool MainRunWorkerComplete = true;
        }

        #region Main
        public MainForm()
        {
            InitializeComponent();
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        }

        private void MainForm_Load(object sender, EventArgs e)
        {
            SetMainFormTitle("", true);

            // Clone gives SaveBin_Bmp its own bitmaps, separate from the images the hidden picture
            // boxes hold, so disposing them in AppliClose leaves the controls' images alone.
            SaveBin_Bmp.ApiTanSummary = (Bitmap)pbxSummary.Image.Clone();
            SaveBin_Bmp.ApiTanSeal = (Bitmap)pbxApitanSeal_1024.Image.Clone();
            SaveBin_Bmp.ApiTanSeal330 = (Bitmap)pbxApitanSeal_330.Image.Clone();

            // The images and color tables are set up before the command-line files below are
            // started.
            ColorScale.InitColorTable();

            string[] args = Environment.GetCommandLineArgs();
            // Files passed on the command line (after the program's own path) are converted, and
            // the form is disposed once bkgMain has finished, so no window is shown for that run.
            if (args.Length > 1)
            {
                //初期表示の画像を追加していく
                apitanChange(args.Skip(1).ToArray());
                while (bkgMain.IsBusy) Application.DoEvents();
                this.Dispose();
            }

        }

        /// <summary>
        /// Builds the title from the file version of the executing assembly. With version 2.5.7 and
        /// exportfilename "a.jpg", buildpartFlg true gives "あぴ探 無料版 Ver 2.5.7 - a.jpg" and false
        /// gives "あぴ探 無料版 Ver 2.5 - a.jpg". An empty exportfilename adds no suffix.
        /// </summary>
        private void SetMainFormTitle(string exportfilename, bool buildpartFlg)
        {
            FileVersionInfo ver = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            if (exportfilename != "")
            {
                exportfilename = " - " + exportfilename;
            }
            if (buildpartFlg)
            {
                this.Text = "あぴ探 無料版 Ver " + ver.FileMajorPart + "." + ver.FileMinorPart.ToString() + "." + ver.FileBuildPart.ToString() + exportfilename;
            }
            else
            {
                this.Text = "あぴ探 無料版 Ver " + ver.FileMajorPart + "." + ver.FileMinorPart.ToString() + exportfilename;
            }
        }


        private void MainForm_Shown(object sender, EventArgs e)
        {
        }


        private void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            AppliClose(true);
        }

        /// <summary>
        /// Once AppliClose has set StopFlag.Close, any later close request is cancelled, and
        /// disposal is left to AppliClose.
        /// </summary>
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (StopFlag.Close)
            {
                e.Cancel = true;
                return;
            }
        }

        /// <summary>
        /// Shuts down in a fixed order: post a message, set Close and AllStop, pump events until
        /// the worker reports completion, then dispose the shared bitmaps and the form. The bitmaps
        /// are disposed only after that wait, when no conversion is running. finishFlg true skips
        /// the Yes/No confirmation, and StopFlag.Close makes any repeated call return at once.
        /// </summary>
        private void AppliClose(bool finishFlg)
        {
            if (StopFlag.Close) return;
            
            if (!finishFlg)
            {
                if (MessageBox.Show("終了しますか？", "終了", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            }

            MoniMesg.SetMessage("終了の処理中です");
            display();

            StopFlag.Close = true;
            // DoThread checks AllStop only between files, so the wait below lasts until the
            // conversion of the current file ends.
            StopFlag.AllStop = true;

            while (StopFlag.MainRunWorkerComplete == false) Application.DoEvents();

            SaveBin_Bmp.ApiTanSummary.Dispose();
            SaveBin_Bmp.ApiTanSeal.Dispose();
            SaveBin_Bmp.ApiTanSeal330.Dispose();

            this.Dispose();
        }

        #endregion

        #region フォームドラッグ

        /// <summary>
        /// ファイルをドラッグしてフォーム表面でドロップしたときに発生します。
        /// </summary>
        /// <param name="sender">イベント ハンドラ。</param>
        /// <param name="e">イベント データ。</param>
        private void MainForm_DragDrop(object sender, DragEventArgs e)
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

            apitanChange(files);

        }
        /// <summary>
        /// オブジェクトがフォーム表面にドラッグされたときに発生します。
        /// </summary>
        /// <param name="sender">イベント ハンドラ。</param>
        /// <param name="e">イベント データ。</param>
        private void MainForm_DragEnter(object sender, DragEventArgs e)
        {
            //ドラッグされたデータの形式を調べる
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                //ドラッグされたデータがファイルドロップの場合は、
                //ドラッグ＆ドロップ操作を受け入れる
                e.Effect = DragDropEffects.Copy;
            }
        }

        private void tbxMessage_DragDrop(object sender, DragEventArgs e)
        {
            string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);

            apitanChange(files);
        }

        private void tbxMessage_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effect = DragDropEffects.Copy;
            }
        }


        #endregion


        /// <summary>
        /// Starts one worker run for all the given files. If a run is already in progress it is
        /// refused with a warning rather than queued, because a busy BackgroundWorker cannot be
        /// started again. The array is cloned so the parameter does not share the caller's array.
        /// The shift comes from nudShiftPixels, which the designer limits to -10000 through 10000.
        /// </summary>
        private void apitanChange(string[] files)
        {
            if (files.Length == 0) return; //ファイルなし

            if (!StopFlag.MainRunWorkerComplete)
            {
                MessageBox.Show("実行中の処理が終了してから、新規画像ファイルをドラッグしてください。", "処理警告", 
                                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            tbxMessage.TextAlign = HorizontalAlignment.Left;
            tbxMessage.Text = "";

            MainRunWorker.Param param = new MainRunWorker.Param();

            param.Filenames = (string[])files.Clone();
            param.CsvSaveFlg = chkCSVSave.Checked;
            param.ShiftSize = (int)nudShiftPixels.Value;

            bkgMain.RunWorkerAsync(param);
        }
        private void radSealTL_CheckedChanged(object sender, EventArgs e)
        {
            SaveBin_Bmp.SealPosition = SaveBin_Bmp.Seal.TOP_LEFT;
        }

        private void radSealTR_CheckedChanged(object sender, EventArgs e)
        {
            SaveBin_Bmp.SealPosition = SaveBin_Bmp.Seal.TOP_RIGHT;
        }

        private void radSealBL_CheckedChanged(object sender, EventArgs e)
        {
            SaveBin_Bmp.SealPosition = SaveBin_Bmp.Seal.BOTTOM_LEFT;
        }

        private void radSealBR_CheckedChanged(object sender, EventArgs e)
        {
            SaveBin_Bmp.SealPosition = SaveBin_Bmp.Seal.BOTTOM_RIGHT;
        }

        /// <summary>
        /// The timer is stopped during display because display calls Application.DoEvents, which
        /// could otherwise run another Tick nested inside this one.
        /// </summary>
        private void tmrDisp_Tick(object sender, EventArgs e)
        {
            tmrDisp.Enabled = false;
            display();
            tmrDisp.Enabled = true;
        }

        /// <summary>
        /// Shows at most one queued message per call and takes the MoniMesg lock around the
        /// dequeue, so it does not interleave with an enqueue on the worker thread. With ten
        /// messages pending, they appear over about five seconds at the 500 ms tick.
        /// </summary>
        private void display()
        {
            if (MoniMesg.queue.Count > 0)
            {
                MoniMesg.qlock.WaitOne();
                tbxMessage.AppendText((string)MoniMesg.queue.Dequeue() + "\r\n");
                MoniMesg.qlock.Set();
            }
            Application.DoEvents();
        }

        private void bkgMain_DoWork(object sender, DoWorkEventArgs e)
        {
            // This flag is cleared on the worker thread at the start of a run and set again in
            // RunWorkerCompleted on the UI thread. apitanChange and AppliClose read it.
            StopFlag.MainRunWorkerComplete = false;
            MainRunWorker.DoThread((BackgroundWorker)sender, (MainRunWorker.Param)e.Argument);
        }

        private void bkgMain_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {

        }

        private void bkgMain_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            StopFlag.MainRunWorkerComplete = true;
        }
    }
}
