/*
 * Exposes one fixed Windows directory path as a compile-time string constant.
 */
namespace AlleRel.Images
{
    public class ImageConstant
    {
        public ImageConstant()
        {
        }

        public const string IMAGE_FOR_VIDEO_PATH = "F:\\ImageForVideo\\";
    }
}
