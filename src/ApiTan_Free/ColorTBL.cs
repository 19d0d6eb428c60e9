/*
 * Named color lookup table holding a Name, a Num value and a Color array, with SearchColorTBL
 * finding a table by its name.
 */
using System.Collections.Generic;
using System.Drawing;

namespace ApiTan_Free
{
    public class ColorTBL
    {
        public static int NowNameNum = 0;
        public string Name = "";
        public int Num;
        public Color[] ColTable;

        /// <summary>
        /// Returns the first table whose Name matches exactly, case-sensitive, or null if none
        /// matches.
        /// </summary>
        static public ColorTBL SearchColorTBL(List<ColorTBL> colTables,string name)
        {
            for (int i = 0; i < colTables.Count; i++)
            {
                if (colTables[i].Name == name)
                {
                    return colTables[i];
                }
            }
            return null;
        }
    }
}
