/*
 * Exercises the application end to end. The constructor creates a temporary folder and sets the
 * images and colour table that processing reads. Each test copies sample photos into that folder,
 * and Dispose deletes it. DoThread calls the conversion worker directly and returns the messages
 * it queued. StartProgram launches the built executable under mono, to check that the window stays
 * open and that files named on the command line are converted.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using Xunit;

// MoniMesg と StopFlag はプロセスで共有なので、テストは順に実行する
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ApiTan_Free.Tests
{
    /// <summary>
    /// プログラムの仕事（起動、ドロップした写真の変換、コマンドライン、終了）
    /// </summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own GUID-named folder, so output files of different tests do
        /// not collide.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "apitan_" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(dir);
            // MainForm_Load と同じく、ピクチャボックスの画像（リソース）を SaveBin_Bmp に渡す
            SaveBin_Bmp.ApiTanSummary = Properties.Resources.ApitanFigForm;
            SaveBin_Bmp.ApiTanSeal = Properties.Resources.apitan_PNG_B__2_;
            SaveBin_Bmp.ApiTanSeal330 = Properties.Resources.apitan_PNG_330__2_;
            ColorScale.InitColorTable();
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        internal static string Sample(string name)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
        }

        private string Copy(string sample, string name)
        {
            string path = Path.Combine(dir, name);
            File.Copy(Sample(sample), path);
            // File.Copy carries over attributes such as read-only. Clearing them lets Dispose
            // delete the folder recursively.
            File.SetAttributes(path, FileAttributes.Normal);
            return path;
        }

        private static List<string> DoThread(params string[] files)
        {
            // Cleared first, so the returned list holds only the messages of this run.
            MoniMesg.queue.Clear();
            MainRunWorker.DoThread(null, new MainRunWorker.Param { Filenames = files });
            return MoniMesg.queue.Cast<string>().ToList();
        }

        private static Size SizeOf(string path)
        {
            // The bitmap is disposed at once, so the file is not held open when the folder is
            // deleted.
            using (var bmp = new Bitmap(path)) return bmp.Size;
        }

        private static Process StartProgram(string args)
        {
            // The executable path is quoted so that a base directory containing spaces still
            // reaches mono as one argument.
            var psi = new ProcessStartInfo("mono", "\"" + Sample("ApiTan_Free.exe") + "\" " + args) { UseShellExecute = false };
            return Process.Start(psi);
        }

        [Fact]
        public void StartOpensTheMainWindowAndKeepsRunning()
        {
            using (var p = StartProgram(""))
            {
                // Exiting within 4 seconds counts as failure. A program still running is killed so
                // that it does not outlive the test.
                bool exited = p.WaitForExit(4000);
                if (!exited) p.Kill();
                Assert.False(exited);
            }
        }

        [Fact]
        public void DroppedPhotoGivesTheThreeOutputsBesideIt()
        {
            string photo = Copy("photo.jpg", "p1.jpg");
            // 存在しないファイルは飛ばされる
            var messages = DoThread(Path.Combine(dir, "missing.jpg"), photo);

            // Outputs take the photo's base name with the suffixes .s1024lm.jpg, .s1024br.jpg and
            // .Summary.png. Both JPEGs are 1024 by 1024, and the summary matches the size of the
            // image set in the constructor.
            Assert.Equal(new Size(1024, 1024), SizeOf(Path.Combine(dir, "p1.s1024lm.jpg")));
            Assert.Equal(new Size(1024, 1024), SizeOf(Path.Combine(dir, "p1.s1024br.jpg")));
            Assert.Equal(Properties.Resources.ApitanFigForm.Size, SizeOf(Path.Combine(dir, "p1.Summary.png")));
            Assert.Equal("p1.jpg の処理を行います", messages[0]);
            Assert.Contains("輝度と明るさデータに変換します", messages);
            Assert.Equal("■■■ Finished ■■■", messages.Last());
        }

        [Fact]
        public void PhotoWithoutExifOrNoImageIsReportedAndTheNextIsConverted()
        {
            string noexif = Copy("noexif.jpg", "n.jpg");
            string text = Path.Combine(dir, "t.jpg");
            File.WriteAllText(text, "not a picture");
            var messages = DoThread(noexif, text, Copy("photo.jpg", "p2.jpg"));
            // The photo without Exif and the text file each give their name followed by an error
            // message, and neither produces output. The run still carries on to p2.jpg.
            Assert.Equal(new[] { "n.jpg の処理を行います", "Exifデータが見つかりませんでした", "t.jpg の処理を行います", "ファイルが読み込めませんでした", "p2.jpg の処理を行います" }, messages.Take(5));
            Assert.False(File.Exists(Path.Combine(dir, "n.s1024lm.jpg")));
            Assert.True(File.Exists(Path.Combine(dir, "p2.s1024lm.jpg")));
            Assert.Equal("■■■ Finished ■■■", messages.Last());
        }

        [Fact]
        public void AllStopConvertsNothing()
        {
            string photo = Copy("photo.jpg", "p3.jpg");
            // Reset in finally, so a throwing call cannot leave the flag set for later tests.
            MainForm.StopFlag.AllStop = true;
            try
            {
                DoThread(photo);
            }
            finally
            {
                MainForm.StopFlag.AllStop = false;
            }
            // Only the copied photo remains in the folder, which shows nothing was written.
            Assert.Single(Directory.GetFiles(dir));
        }

        [Fact]
        public void FilesNamedOnTheCommandLineAreConverted()
        {
            string a = Copy("photo.jpg", "a.jpg");
            string b = Copy("photo.jpg", "b.jpg");
            using (var p = StartProgram("\"" + a + "\" \"" + b + "\""))
            {
                // Allows up to three minutes for two conversions. The program must exit by itself
                // once the command-line files are done.
                Assert.True(p.WaitForExit(180000));
            }
            foreach (var name in new[] { "a", "b" })
            {
                Assert.True(File.Exists(Path.Combine(dir, name + ".s1024lm.jpg")));
                Assert.True(File.Exists(Path.Combine(dir, name + ".s1024br.jpg")));
                Assert.True(File.Exists(Path.Combine(dir, name + ".Summary.png")));
            }
        }
    }
}
