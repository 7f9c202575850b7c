using System.Windows;
using EPPlus.Util;
using Xunit;

namespace EPPlus.Tests
{
    public class CanvasTests
    {
        [Fact]
        public void Math2D_LineEndsFromCentreAndAngle_MatchTheLineDirection()
        {
            // ShapeEditView finds the ends of an unrotated line at 270° (left) and 90° (right)
            // from its centre, and reads the angle back from the two ends.
            var center = new Point(100, 50);
            Point left = Math2D.GetIntersectionPointOfCircleAndLine(center, 40, 270);
            Point right = Math2D.GetIntersectionPointOfCircleAndLine(center, 40, 90);

            Assert.Equal(60, left.X, 6);
            Assert.Equal(50, left.Y, 6);
            Assert.Equal(140, right.X, 6);
            Assert.Equal(0, Math2D.R2D(Math2D.GetRadian(left, right)), 6);
            // A line turned 90° clockwise points down the screen.
            Assert.Equal(90, Math2D.R2D(Math2D.GetRadian(center, new Point(100, 80))), 6);
        }

        [Fact]
        public void Math2D_SegmentTests_TellCrossingFromMissingAndInside()
        {
            var center = new Point(0, 0);

            Assert.True(Math2D.IsCircleLineIntersection(center, 10, new Point(-20, 0), new Point(20, 0)));
            Assert.False(Math2D.IsCircleLineIntersection(center, 10, new Point(-20, 15), new Point(20, 15)));
            // A segment wholly inside the disc does not cross its edge.
            Assert.False(Math2D.IsCircleLineIntersection(center, 10, new Point(-2, 0), new Point(2, 0)));

            Point? crossing = Math2D.IntersectionPoint(new Point(0, 0), new Point(10, 10), new Point(0, 10), new Point(10, 0));
            Assert.True(crossing.HasValue);
            Assert.Equal(5, crossing.Value.X, 6);
            Assert.Equal(5, crossing.Value.Y, 6);
            Assert.Null(Math2D.IntersectionPoint(new Point(0, 0), new Point(10, 0), new Point(0, 5), new Point(10, 5)));
            Assert.Null(Math2D.IntersectionPoint(new Point(0, 0), new Point(1, 1), new Point(0, 10), new Point(10, 0)));
        }
    }
}
