using System.Windows;
using System.Windows.Media;

namespace Garlatix
{
    public static class VisualExtensions
    {
        /// <summary>
        /// The point's position on the screen, in WPF's device-independent units.
        /// </summary>
        public static Point PointToDpiScreen(this Visual visual, Point point)
        {
            var screen = visual.PointToScreen(point);
            var source = PresentationSource.FromVisual(visual);
            return source?.CompositionTarget.TransformFromDevice.Transform(screen) ?? screen;
        }
    }
}
