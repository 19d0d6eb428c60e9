/*
 * Holds plain data shared across the program: a command with its float arrays and file details,
 * menu entries, and named colour-temperature weight sets. DataFiles.Duplicate and the Makelrgb
 * constructor clone arrays so a copy doesn't share them with its source. The lookups return the
 * first entry whose name matches exactly, or null.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace TelveNo
{
    public class AnyRun
    {
        public enum enmCommand
        {
            DataRead,
            RA_Create,
            CreatePerspectiveData,
            Seg_Create,
            SegMap_Create,
            Glare_Create,
            ExrRead,
            Glare_Meshing,
            HdrRead,
            OmniViewChange,
            PolygonMaskSR,
            PolygonMaskILL,
            PolygonMaskOFF,
            MeasureILL,
            Hdr2Omni,
            LumiComb,
            CtAtSave,
            LabE_Create,
            LabDataSave,
        }
        public enmCommand enmCommandName;
        public float[][,] Data;
        public DataFiles Datafiles = new DataFiles();
    }
    public class DataFiles
    {
        public int Width=0;
        public int Height = 0;
        public enmDataType enmdataType;
        public enmProjectionType enmPjType;
        public string AppliName = "";
        public string Directory = "";
        public string Filename = "";
        public string[] Filenames = null;
        public DateTime StartTime = DateTime.Now;
        /// <summary>
        /// Copies every field. The Filenames array is cloned, so replacing an element in one copy
        /// leaves the other unchanged, and a null array stays null.
        /// </summary>
        public static DataFiles Duplicate(DataFiles d0)
        {
            DataFiles d1 = new DataFiles();
            d1.AppliName = d0.AppliName;
            d1.Directory = d0.Directory;
            d1.Filename = d0.Filename;
            d1.Width = d0.Width;
            d1.Height = d0.Height;
            d1.enmdataType = d0.enmdataType;
            d1.enmPjType = d0.enmPjType;
            d1.StartTime = d0.StartTime;
            if (d0.Filenames != null)
            {
                d1.Filenames = (string[])d0.Filenames.Clone();
            }
            return d1;
        }
    }
    public class StarterMenu
    {
        public enum enmCtrlType
        {
            CheckBox,
            Button,
        }
        public bool Visible = false;
        public bool Checked = false;
        public enmCtrlType enmctrlType = enmCtrlType.CheckBox;
        /// <summary>
        /// Searches only the given list and never reads this instance. The first entry with an
        /// exactly equal Name wins, and null means no match.
        /// </summary>
        public StarterMenu foundStarterMenu(List<StarterMenu> sms, string name)
        {
            foreach (StarterMenu sm in sms)
            {
                if (sm.Name == name)
                {
                    return sm;
                }
            }
            return null;
        }
        public string Name = "";
        public string Text = "";
        public string Execute = "";
        public string AppliName = "";
    }
    public class Makelrgb
    {
        public Makelrgb() { }
        public Makelrgb(double[] colorTempWeights, byte nr, string colorTemperatureName)
        {
            // Cloning keeps later changes to the caller's array out of this entry; a null array
            // throws a NullReferenceException here.
            this.ColorTempWeights = (double[])colorTempWeights.Clone();
            this.nr = nr;
            this.ColorTemperatureName = colorTemperatureName;
        }
        public static Makelrgb getColorTempParam(List<Makelrgb> colorTempes, string usingColorTempeName)
        {
            foreach (Makelrgb c in colorTempes)
            {
                if (c.ColorTemperatureName == usingColorTempeName)
                {
                    return c;
                }
            }
            return null;
        }
        /// <summary>
        /// Runs the same lookup over the shared ColorTempes list using UsingColorTempeName. It
        /// returns null while the list is empty or no name matches.
        /// </summary>
        public static Makelrgb getColorTempParam()
        {
            foreach (Makelrgb c in Makelrgb.ColorTempes)
            {
                if (c.ColorTemperatureName == Makelrgb.UsingColorTempeName)
                {
                    return c;
                }
            }
            return null;
        }
        /// <summary>
        /// Static, so every caller shares one list and one current name; the list starts empty.
        /// </summary>
        public static List<Makelrgb> ColorTempes = new List<Makelrgb>();
        public double[] ColorTempWeights = new double[3];
        public byte nr = 16;
        public string ColorTemperatureName = "";
        public static string UsingColorTempeName = "c6500K";
        public static Makelrgb OneJpgFile = new Makelrgb();
    }
}
