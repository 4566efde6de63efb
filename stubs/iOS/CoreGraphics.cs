// Stand-in for the CoreGraphics namespace of the iOS host: CGRect, as UIKit frames use it.
namespace CoreGraphics
{
    public struct CGRect
    {
        public CGRect(double x, double y, double width, double height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public double X { get; set; }
        public double Y { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }
}
