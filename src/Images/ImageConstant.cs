/*
 * Holds one constant: a fixed directory path on a drive, ending in a backslash.
 */
namespace AlleRel.Images
{
    // 定义在Images命名空间下
    public class ImageConstant
    {
        public const string IMAGE_FOR_VIDEO_PATH = "F:\\ImageForVideo\\";

    }
}
