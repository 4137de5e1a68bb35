/*
 * Sets up the eight crop handles and the move area in unit coordinates. It then hit-tests screen
 * points against a selection 200 wide and 100 high at (100, 50). The test checks which handle each
 * press picks, and that presses beyond every handle hit nothing.
 */
using System.Windows;
using System.Windows.Media;
using NGPR.Adorners;
using Xunit;

namespace NGPR.Tests
{
    public class DialogsTests
    {
        /// <summary>
        /// The crop page's handles, laid out as CropAdorner lays them out, are hit where a press
        /// lands on them, and nothing is hit outside (HandleHelper and GeometryHelper use only
        /// WindowsBase types, so this runs without PresentationCore).
        /// </summary>
        [Fact]
        public void CropHandlesAreHitWherePressed()
        {
            // With scale 1 passed to HitTest, the handles reach past the selection's edges, as the
            // hits at (92, 40) and (312, 100) show.
            const int handleSize = 15;
            var helper = new HandleHelper();
            // Points are in unit coordinates and are mapped onto the selection at hit time; each
            // vector points away from the selection's centre.
            helper.AddPointHandle(CropHandleHitResult.TopLeft, new Point(0, 0), new Vector(-1, -1), 0, handleSize);
            helper.AddPointHandle(CropHandleHitResult.TopRight, new Point(1, 0), new Vector(+1, -1), 0, handleSize);
            helper.AddPointHandle(CropHandleHitResult.BottomLeft, new Point(0, 1), new Vector(-1, +1), 0, handleSize);
            helper.AddPointHandle(CropHandleHitResult.BottomRight, new Point(1, 1), new Vector(+1, +1), 0, handleSize);
            helper.AddLineHandle(CropHandleHitResult.Top, new Point(0, 0), new Point(1, 0), new Vector(0, -1), 0, handleSize);
            helper.AddLineHandle(CropHandleHitResult.Left, new Point(0, 0), new Point(0, 1), new Vector(-1, 0), 0, handleSize);
            helper.AddLineHandle(CropHandleHitResult.Right, new Point(1, 0), new Point(1, 1), new Vector(+1, 0), 0, handleSize);
            helper.AddLineHandle(CropHandleHitResult.Bottom, new Point(0, 1), new Point(1, 1), new Vector(0, +1), 0, handleSize);
            // Covers the whole unit square, so a press inside that no handle claims selects Move.
            helper.AddAreaHandle(CropHandleHitResult.Move, new Rect(0, 0, 1, 1));

            // The selection on screen, as CropAdorner passes it.
            var rect = new Rect(100, 50, 200, 100);
            // Identity transform and scale 1: unit point (0, 0) lands on (100, 50) and (1, 1)
            // lands on (300, 150).
            object Hit(double x, double y) => helper.HitTest(new Point(x, y), rect, Matrix.Identity, 1);

            Assert.Equal(CropHandleHitResult.TopLeft, Hit(100, 50));
            // 8 left of and 10 above the corner, still within the corner handle.
            Assert.Equal(CropHandleHitResult.TopLeft, Hit(92, 40));
            Assert.Equal(CropHandleHitResult.TopRight, Hit(305, 45));
            Assert.Equal(CropHandleHitResult.BottomLeft, Hit(110, 140));
            Assert.Equal(CropHandleHitResult.BottomRight, Hit(300, 150));
            Assert.Equal(CropHandleHitResult.Top, Hit(200, 40));
            Assert.Equal(CropHandleHitResult.Left, Hit(90, 100));
            Assert.Equal(CropHandleHitResult.Right, Hit(312, 100));
            Assert.Equal(CropHandleHitResult.Bottom, Hit(180, 160));
            Assert.Equal(CropHandleHitResult.Move, Hit(200, 100));
            Assert.Equal(CropHandleHitResult.Move, Hit(130, 75));

            // Misses: 50 left of the left edge, then 30 above, 30 right, 30 below, and 20 past the
            // top-left corner on both axes.
            Assert.Null(Hit(50, 100));
            Assert.Null(Hit(200, 20));
            Assert.Null(Hit(330, 100));
            Assert.Null(Hit(200, 180));
            Assert.Null(Hit(80, 30));
        }
    }
}
