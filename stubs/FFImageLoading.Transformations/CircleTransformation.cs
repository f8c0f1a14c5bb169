// Stand-in for FFImageLoading.Transformations (not served by NuGet here): the circle crop is a
// marker on the image; nothing draws on the stand-in device.
namespace FFImageLoading.Transformations
{
    public class CircleTransformation : FFImageLoading.Work.ITransformation
    {
        public string Key => "CircleTransformation";
    }
}
