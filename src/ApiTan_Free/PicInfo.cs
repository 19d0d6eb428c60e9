/*
 * Data holder for one picture's gType, size, file name, cType, camera number and camera name.
 */
namespace ApiTan_Free
{
    public class PicInfo
    {
        public GType gType;
        public int Width = 1;
        public int Height = 1;
        public string Filename = "";
        public CType cType = CType.BINARY;
        public int CameraNum = 1;
        public string CameraName = "";
    }
}
