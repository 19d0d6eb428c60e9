/*
 * Holds process-wide color-scale state in static fields: scale limits, the registered color
 * tables, the current color type and a list of Factor scale records. InitColorTable rebuilds
 * ColTables from scratch with two tables, a 64-entry one named "Normal" and a 256-entry grayscale
 * one named "MonoTone", and MainForm_Load calls it once at startup. Factor keeps a list of values
 * and derives its Min and Max from them, and SearchFactor finds a Factor in a list by its GType.
 * Because all of this is static, every caller shares the same tables and settings.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ApiTan_Free
{
    public class ColorScale
    {
        public static double ScaleMax = 80000;                //一番上の画素数
        public static double ScaleMin = 0.1;                //一番下の画素数
        public static bool AutoScaleColor = true;                //カラーマップの自動変換

        public enum ScaleType    //グラフのタイプ
        {
            Liner,
            Log
        }

        /// <summary>
        /// Scale record matched by gType; Min, Max and Step start at 0, 1 and 1, and SetMinMax
        /// overwrites Min and Max from Mems.
        /// </summary>
        public class Factor //目盛り情報
        {
            public int num;
            public double Min = 0;
            public double Max = 1;
            public double Step = 1;
            public List<double> Mems = new List<double>();
            public GType gType;
            public ScaleType sType;
            public string Tani = "";
            /// <summary>
            /// Scans Mems once, keeping the smallest and largest value, and reports whether they
            /// span a nonzero range. For Mems {3, 1, 4} it sets Min 1 and Max 4 and returns true.
            /// For {5, 5} both bounds become 5 and it returns false. Mems must hold at least one
            /// value, because Mems[0] is read before the loop and an empty list throws.
            /// </summary>
            public bool SetMinMax()
            {
                Min = Mems[0];
                Max = Mems[0];
                for (int i = 0; i < Mems.Count; i++)
                {
                    if (Max < Mems[i]) Max = Mems[i];
                    if (Min > Mems[i]) Min = Mems[i];
                }

                // Equal bounds mean a zero-width range, but Min and Max are still stored before
                // false is returned.
                if (Max == Min) return false;
                return true;
            }
        }

        /// <summary>
        /// Rebuilt by InitColorTable and kept in insertion order, with Normal first and MonoTone
        /// second.
        /// </summary>
        public static List<ColorTBL> ColTables = new List<ColorTBL>();  //登録したカラーテーブル群
        static public Colortype Cstype = Colortype.Luminance;
        public static List<Factor> Factors = new List<Factor>();

        public enum Colortype
        {
            Notype = 99,
            Luminance = 0,                                    //アルゴリズム対象　Cstypeと数値を合わせて変更するときに注意
            Contras = 1,                                      //アルゴリズム対象
            Average = 2,                                      //アルゴリズム対象
            QuaupixLite = 3,                                  //アルゴリズム対象
        }

        /// <summary>
        /// Clears ColTables first, so calling it again replaces the tables instead of appending
        /// duplicates. Each table is built in a fresh ColorTBL, filled and then added. temp is
        /// given a new object rather than reused, so the table already added stays intact.
        /// </summary>
        public static void InitColorTable()
        {
            ColTables.Clear();
            ColorTBL temp = new ColorTBL();
            temp.Name = "Normal";
            temp.Num = 0; //マップの数だけ用意したら、次のカラーテーブルのNoを設定する
            // Normal has 64 entries, indexes 0 to 63, and each one is set explicitly below.
            temp.ColTable = new Color[64];
            temp.ColTable[0] = Color.FromArgb(0, 0, 143);
            temp.ColTable[1] = Color.FromArgb(0, 0, 159);
            temp.ColTable[2] = Color.FromArgb(0, 0, 175);
            temp.ColTable[3] = Color.FromArgb(0, 0, 191);
            temp.ColTable[4] = Color.FromArgb(0, 0, 207);
            temp.ColTable[5] = Color.FromArgb(0, 0, 223);
            temp.ColTable[6] = Color.FromArgb(0, 0, 239);
            temp.ColTable[7] = Color.FromArgb(0, 0, 255);
            temp.ColTable[8] = Color.FromArgb(0, 15, 255);
            temp.ColTable[9] = Color.FromArgb(0, 31, 255);
            temp.ColTable[10] = Color.FromArgb(0, 47, 255);
            temp.ColTable[11] = Color.FromArgb(0, 63, 255);
            temp.ColTable[12] = Color.FromArgb(0, 79, 255);
            temp.ColTable[13] = Color.FromArgb(0, 95, 255);
            temp.ColTable[14] = Color.FromArgb(0, 111, 255);
            temp.ColTable[15] = Color.FromArgb(0, 127, 255);
            temp.ColTable[16] = Color.FromArgb(0, 143, 255);
            temp.ColTable[17] = Color.FromArgb(0, 159, 255);
            temp.ColTable[18] = Color.FromArgb(0, 175, 255);
            temp.ColTable[19] = Color.FromArgb(0, 191, 255);
            temp.ColTable[20] = Color.FromArgb(0, 207, 255);
            temp.ColTable[21] = Color.FromArgb(0, 223, 255);
            temp.ColTable[22] = Color.FromArgb(0, 239, 255);
            temp.ColTable[23] = Color.FromArgb(0, 255, 255);
            temp.ColTable[24] = Color.FromArgb(15, 255, 239);
            temp.ColTable[25] = Color.FromArgb(31, 255, 223);
            temp.ColTable[26] = Color.FromArgb(47, 255, 207);
            temp.ColTable[27] = Color.FromArgb(63, 255, 191);
            temp.ColTable[28] = Color.FromArgb(79, 255, 175);
            temp.ColTable[29] = Color.FromArgb(95, 255, 159);
            temp.ColTable[30] = Color.FromArgb(111, 255, 143);
            temp.ColTable[31] = Color.FromArgb(127, 255, 127);
            temp.ColTable[32] = Color.FromArgb(143, 255, 111);
            temp.ColTable[33] = Color.FromArgb(159, 255, 95);
            temp.ColTable[34] = Color.FromArgb(175, 255, 79);
            temp.ColTable[35] = Color.FromArgb(191, 255, 63);
            temp.ColTable[36] = Color.FromArgb(207, 255, 47);
            temp.ColTable[37] = Color.FromArgb(223, 255, 31);
            temp.ColTable[38] = Color.FromArgb(239, 255, 15);
            temp.ColTable[39] = Color.FromArgb(255, 255, 0);
            temp.ColTable[40] = Color.FromArgb(255, 239, 0);
            temp.ColTable[41] = Color.FromArgb(255, 223, 0);
            temp.ColTable[42] = Color.FromArgb(255, 207, 0);
            temp.ColTable[43] = Color.FromArgb(255, 191, 0);
            temp.ColTable[44] = Color.FromArgb(255, 175, 0);
            temp.ColTable[45] = Color.FromArgb(255, 159, 0);
            temp.ColTable[46] = Color.FromArgb(255, 143, 0);
            temp.ColTable[47] = Color.FromArgb(255, 127, 0);
            temp.ColTable[48] = Color.FromArgb(255, 111, 0);
            temp.ColTable[49] = Color.FromArgb(255, 95, 0);
            temp.ColTable[50] = Color.FromArgb(255, 79, 0);
            temp.ColTable[51] = Color.FromArgb(255, 63, 0);
            temp.ColTable[52] = Color.FromArgb(255, 47, 0);
            temp.ColTable[53] = Color.FromArgb(255, 31, 0);
            temp.ColTable[54] = Color.FromArgb(255, 15, 0);
            temp.ColTable[55] = Color.FromArgb(255, 0, 0);
            temp.ColTable[56] = Color.FromArgb(239, 0, 0);
            temp.ColTable[57] = Color.FromArgb(223, 0, 0);
            temp.ColTable[58] = Color.FromArgb(207, 0, 0);
            temp.ColTable[59] = Color.FromArgb(191, 0, 0);
            temp.ColTable[60] = Color.FromArgb(175, 0, 0);
            temp.ColTable[61] = Color.FromArgb(159, 0, 0);
            temp.ColTable[62] = Color.FromArgb(143, 0, 0);
            temp.ColTable[63] = Color.FromArgb(127, 0, 0);
            ColTables.Add(temp);

            //テーブル追加
            temp = new ColorTBL();
            temp.Name = "MonoTone";
            temp.Num = 3;  //マップの数 + 1 だけ用意したら、次のカラーテーブルのNoを設定する
            // Entry i is Color.FromArgb(i, i, i), so index 0 is black and 255 is white. The table
            // stops at 256 entries because FromArgb accepts channel values only from 0 to 255.
            temp.ColTable = new Color[256];
            for (int i = 0; i < 256; i++)   //グレースケール
            {
                temp.ColTable[i] = Color.FromArgb(i, i, i);
            }
            ColTables.Add(temp);
        }

        /// <summary>
        /// Linear search that returns the first Factor whose gType equals gtype, or null when none
        /// matches. If there are duplicates, the later entries are never returned. A null list
        /// throws on factors.Count.
        /// </summary>
        public static Factor SearchFactor(List<Factor> factors, GType gtype)
        {
            for (int i = 0; i < factors.Count; i++)
            {
                if (factors[i].gType == gtype) return factors[i];
            }
            return null;
        }
    }
}
