/*
 * Tests piecewise-linear lookup tables and category tables. Table builds each numeric table from
 * raw x and y arrays. Tests query them through GetValue in plain form, with a point mode, or with
 * a mode over an x range or the whole table. Expected numbers are traced by hand from the points,
 * mostly those of the triangle that Peak returns.
 */
using System;
using System.Linq;
using VE_Primitives.Variables;
using VentityGlobals;
using Xunit;

namespace VentityRuntime.Tests
{
    public class LookupTableTests
    {
        /// <summary>
        /// Wraps the raw arrays in a ProcessedLookupTable and attaches it to a new table, so each
        /// test starts from exactly the points it lists.
        /// </summary>
        private static LookupTable Table(double[] x, double[] y)
        {
            var table = new LookupTable(null, "table");
            table.SetProcessedLookupTable(new ProcessedLookupTable(x, y));
            return table;
        }

        /// <summary>
        /// (0,0), (10,10), (20,0): a peak at 10.
        /// </summary>
        private static LookupTable Peak() { return Table(new[] { 0.0, 10, 20 }, new[] { 0.0, 10, 0 }); }

        [Fact]
        public void PlainLookupWalksBothWaysAndHoldsTheEnds()
        {
            var table = Peak();

            // Repeating 5 and then going back to 2 checks that answers do not depend on the
            // previous query. 12.5 lies between (10,10) and (20,0), giving 10 - 2.5 = 7.5.
            Assert.Equal(5, table.GetValue(5));
            Assert.Equal(5, table.GetValue(5));
            Assert.Equal(7.5, table.GetValue(12.5));
            Assert.Equal(2, table.GetValue(2));
            // Outside the x range the plain lookup holds the end y values instead of
            // extrapolating.
            Assert.Equal(0, table.GetValue(25));
            Assert.Equal(0, table.GetValue(-5));
            Assert.Equal(10, table.GetValue(10));
        }

        [Fact]
        public void VerticalStepJumpsAtItsX()
        {
            // Two points share x = 5, forming a vertical step. At exactly 5 the upper y wins.
            var table = Table(new[] { 0.0, 5, 5, 10 }, new[] { 0.0, 0, 10, 10 });

            Assert.Equal(0, table.GetValue(4.9));
            Assert.Equal(10, table.GetValue(5));
            Assert.Equal(10, table.GetValue(5.1));
        }

        [Fact]
        public void PointModes()
        {
            var line = Table(new[] { 1.0, 3 }, new[] { 2.0, 4 });
            var peak = Peak();

            // Extrapolate continues the end segments. The line through (1,2) and (3,4) has slope
            // 1, so x = 0 gives 1 and x = 5 gives 6.
            Assert.Equal(1, line.GetValue(0, TableMode.Extrapolate));
            Assert.Equal(3, line.GetValue(2, TableMode.Extrapolate));
            Assert.Equal(6, line.GetValue(5, TableMode.Extrapolate));
            // LimitCheck returns NaN outside the x range but still interpolates inside the range
            // and at its ends.
            Assert.Equal(double.NaN, peak.GetValue(25, TableMode.LimitCheck));
            Assert.Equal(double.NaN, peak.GetValue(-5, TableMode.LimitCheck));
            Assert.Equal(5, peak.GetValue(15, TableMode.LimitCheck));
            Assert.Equal(0, peak.GetValue(20, TableMode.LimitCheck));
            // Slope returns the gradient of the segment holding x: +1 on the rising side and -1 on
            // the falling side.
            Assert.Equal(1, peak.GetValue(5, TableMode.Slope));
            Assert.Equal(-1, peak.GetValue(15, TableMode.Slope));
            // Backwards takes the y of the nearest point at or below x, so 15 gives 10 and -5,
            // before the first point, gives NaN. Forwards takes the point at or above x.
            Assert.Equal(10, peak.GetValue(15, TableMode.Backwards));
            Assert.Equal(double.NaN, peak.GetValue(-5, TableMode.Backwards));
            Assert.Equal(0, peak.GetValue(15, TableMode.Forwards));
            Assert.Equal(10, peak.GetValue(10, TableMode.Forwards));
            Assert.Equal(5, peak.GetValue(5, TableMode.Area));
        }

        [Fact]
        public void InvertedReadsXForY()
        {
            var rising = Table(new[] { 0.0, 10 }, new[] { 0.0, 10 });
            var falling = Table(new[] { 0.0, 10 }, new[] { 10.0, 0 });

            Assert.Equal(4, rising.GetValue(4, TableMode.Inverted), 10);
            Assert.Equal(2, falling.GetValue(8, TableMode.Inverted), 10);
            // A y outside the table's range, or a table of one point, has no inverse and gives
            // NaN.
            Assert.Equal(double.NaN, rising.GetValue(20, TableMode.Inverted));
            Assert.Equal(double.NaN, Table(new[] { 1.0 }, new[] { 1.0 }).GetValue(1, TableMode.Inverted));
        }

        [Fact]
        public void RangeAndWholeTableModes()
        {
            var peak = Peak();

            // Area integrates between the two x values. From 5 to 15 that is 37.5 under the rising
            // side plus 37.5 under the falling side, 75. The limit-checked form over 0..5 gives
            // 12.5, and an empty range gives 0.
            Assert.Equal(75, peak.GetValue(TableMode.Area, 5, 15));
            Assert.Equal(12.5, peak.GetValue(TableMode.AreaLimitCheck, 0, 5));
            Assert.Equal(0, peak.GetValue(TableMode.Area, 5, 5));
            // Worst is the largest y over the range, including interior points such as the peak 10
            // between 5 and 15. Best is the smallest, 5 at both ends.
            Assert.Equal(10, peak.GetValue(TableMode.Worst, 5, 15));
            Assert.Equal(7.5, peak.GetValue(TableMode.WorstLimitCheck, 12.5, 15));
            Assert.Equal(5, peak.GetValue(TableMode.Best, 5, 15));
            Assert.Equal(0, peak.GetValue(TableMode.BestLimitCheck, 0, 20));
            // Inverted over a range and Slope over the whole table give NaN.
            Assert.Equal(double.NaN, peak.GetValue(TableMode.Inverted, 0, 20));
            // Without bounds the range is the whole table, so the triangle's area is 20 * 10 / 2 =
            // 100.
            Assert.Equal(100, peak.GetValue(TableMode.Area));
            Assert.Equal(10, peak.GetValue(TableMode.Worst));
            Assert.Equal(0, peak.GetValue(TableMode.Best));
            Assert.Equal(double.NaN, peak.GetValue(TableMode.Slope));
        }

        [Fact]
        public void TablesOfZeroAndOnePoint()
        {
            var empty = Table(new double[0], new double[0]);
            var single = Table(new[] { 2.0 }, new[] { 7.0 });

            // An empty table has no value anywhere. A single point acts as a constant, and its
            // Area is reported as its y, 7.
            Assert.Equal(double.NaN, empty.GetValue(3));
            Assert.Equal(7, single.GetValue(-100));
            Assert.Equal(7, single.GetValue(100));
            Assert.Equal(7, single.GetValue(TableMode.Area));
        }

        [Fact]
        public void CategoriesTakeTheBoundAtOrBelowTheValue()
        {
            // Entries go in unordered and with a repeated bound, and EndInit runs before any
            // lookup. Lookups return string-manager indexes, which are turned back into names
            // here.
            var model = CellModel.New();
            var categories = new VE_CategoryLookupTable(model);
            var empty = new VE_CategoryLookupTable(model);
            categories.AddEntry(10, "mid");
            categories.AddEntry(0, "low");
            categories.AddEntry(20, "high");
            categories.AddEntry(10, "other");
            categories.EndInit();
            empty.EndInit();
            Func<double, string> category = v => model.MyStringManager.GetUserName(categories.CategoryIndexValue(v));

            // Each value maps to the entry whose bound is at or below it, and a value below the
            // lowest bound still maps to low. Of the two entries at 10, mid, the first added, is
            // used.
            Assert.Equal(new[] { "low", "low", "low", "mid", "mid", "high", "high" },
                new[] { -5.0, 0, 5, 10, 15, 20, 25 }.Select(category));
            // An empty table returns index 0.
            Assert.Equal(0, empty.CategoryIndexValue(3));
        }
    }
}
