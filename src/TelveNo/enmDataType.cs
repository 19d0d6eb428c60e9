/*
 * Numbers five data kinds from zero to four and sets Unknown apart at 99.
 */
using System.Windows.Forms;

namespace TelveNo
{
    public enum enmDataType
    {
        ZALVONOR = 0,
        LM = 1,
        CSVLM = 2,
        MKLRGB = 3,
        HDR = 4,
        Unknown = 99
    }
}
