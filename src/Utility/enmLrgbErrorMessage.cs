/*
 * Error codes numbered from zero to four, with Success set apart at 99.
 */
namespace Utility
{
    public enum enmLrgbErrorMessage
    {
        NonJpegFiles = 0,
        NotReadPicelSize = 1,
        SizeIsDifferent = 2,
        TooSmall = 3,
        NonExifData = 4,
        Success = 99
    }
}
