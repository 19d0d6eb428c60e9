/*
 * Enumerations of content kinds, image kinds and colour bit depths; each ColorBit value equals its
 * bit count, with zero for normalization.
 */
using System.Windows.Forms;

namespace ApiTan_Free
{
    public enum CType
    {
        TEXT = 0,
        BINARY = 1,
        CSV = 2,
        JSON = 3,
        XML = 4,
        JPG = 5,
        PNG = 6
    }
    public enum GType
    {
        LM = 0,
        IL = 1,
        RGB = 2,
        BR = 3,
        Non = 4,
        DAT = 5,
        CDAT = 6
    }


    public enum ColorBit
    {
        BIT_8 = 8,
        BIT_10 = 10,
        NORMALIZATION = 0
    }
}
