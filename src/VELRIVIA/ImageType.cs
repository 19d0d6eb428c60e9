/*
 * Lists twenty image kinds with consecutive values from zero to nineteen, starting with LM and
 * ending with LabE.
 */
namespace VELRIVIA
{
    public enum ImageType
    {
        LM = 0,
        IL = 1,
        BR = 2,
        BE = 3,
        UGR = 4,
        RGB = 5,
        XYZ = 6,
        LXY = 7,
        RA = 8,
        ST = 9,
        CDAT = 10,
        LC = 11,
        LA = 12,
        CT = 13,
        AT = 14,
        Lstar = 15,
        astar = 16,
        bstar = 17,
        Eeqv = 18,
        LabE = 19
    }
}
