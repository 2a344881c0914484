/*
 * Calls the CustomFunctions helpers, aliased F, on fixed inputs and compares them with hand-worked
 * results: arithmetic with division-by-zero guards, time-based test inputs, calendar parts,
 * statistics and string joining. The random tests reset both RandomServer.Instance and
 * DistroRandomSource.Instance with a seed before drawing, so equal seeds must give equal
 * sequences. Draws makes its calls in a fixed order so whole sequences can be compared. Other
 * tests check the ranges and the invalid-argument results of the draws and samplers.
 */
using System;
using System.Linq;
using VE_Primitives;
using VentityGlobals;
using VentityRuntimeFunctions;
using Xunit;
using F = VentityRuntimeFunctions.CustomFunctions;

namespace VentityRuntime.Tests
{
    public class FunctionTests
    {
        [Fact]
        public void Arithmetic()
        {
            Assert.Equal(3, F.Max(1, 3));
            Assert.Equal(5, F.Max(5, 3, 4));
            Assert.Equal(9, F.Max(1, 3, 9, 4));
            Assert.Equal(7, F.Max(1, 3, 2, 4, 7));
            Assert.Equal(1, F.Min(1, 3));
            Assert.Equal(2, F.Min(5, 2, 4));
            Assert.Equal(-1, F.Min(1, 3, 9, -1));
            Assert.Equal(0, F.Min(1, 3, 0, 4, 7));
            Assert.Equal(1, F.Modulo(7, 3));
            // The result keeps the dividend's sign, as C#'s % does.
            Assert.Equal(-1, F.Modulo(-7, 3));
            // Gives 0 rather than the 1.999999 a plain % would give, because 5.999999 is within
            // tolerance of 6. A zero divisor also gives 0.
            Assert.Equal(0, F.Modulo(5.999999, 2));
            Assert.Equal(0, F.Modulo(5, 0));
            Assert.Equal(0, F.ZIDZ(4, 0));
            Assert.Equal(2, F.ZIDZ(4, 2));
            // XIDZ returns its third argument when the divisor is 0; ZIDZ returns 0 in that case.
            Assert.Equal(9, F.XIDZ(4, 0, 9));
            Assert.Equal(2, F.XIDZ(4, 2, 9));
            Assert.Equal(1, F.Bound(-3, 1, 5));
            Assert.Equal(3, F.Bound(3, 1, 5));
            Assert.Equal(5, F.Bound(8, 1, 5));
            // 2.345 rounds up to 2.35, while 2.5 rounds to the even 2.
            Assert.Equal(2.35, F.Round(2.345, 2));
            Assert.Equal(2, F.Round(2.5));
            // The default tolerance accepts a difference of 1e-8; a tolerance of 0.05 rejects 0.1.
            Assert.True(F.FPEquals(1, 1 + 1e-8));
            Assert.False(F.FPEquals(1, 1.1, 0.05));
        }

        [Fact]
        public void ValidityChecks()
        {
            Assert.True(F.IsValid(3));
            Assert.False(F.IsValid(double.NaN));
            Assert.False(F.IsValid(double.PositiveInfinity));
            Assert.Equal(3, F.ValidOrZero(3));
            Assert.Equal(0, F.ValidOrZero(double.NegativeInfinity));
            Assert.Equal(7, F.ValidOrX(double.NaN, 7));
        }

        [Fact]
        public void TestInputsOverTime()
        {
            Assert.Equal(0, F.Step(1.9, 5, 2));
            Assert.Equal(5, F.Step(2, 5, 2));
            // Slope 2 from t = 1: t = 2 gives 2 and t = 4 gives 6, and the value stays at 6
            // afterwards. Without an end time, t = 5 gives 2 × 4 = 8.
            Assert.Equal(new[] { 0.0, 0, 2, 4, 6, 6 }, new[] { 0.0, 1, 2, 3, 4, 5 }.Select(t => F.Ramp(t, 2, 1, 4)));
            Assert.Equal(8, F.Ramp(5, 2, 1));
            // Equals 1 for 2 ≤ t < 5, since the width 3 excludes t = 5.
            Assert.Equal(new[] { 0.0, 1, 1, 1, 0 }, new[] { 1.0, 2, 3, 4.9, 5 }.Select(t => F.Pulse(t, 2, 3)));
            // Ones at t = 1, 2 and 4, 5: pulses two slices wide, repeating every three, ending
            // before t = 6.
            Assert.Equal(new[] { 0.0, 1, 1, 0, 1, 1, 0, 0 },
                new[] { 0.0, 1, 2, 3, 4, 5, 6, 7 }.Select(t => F.Pulse_Train(t, 1, 1, 2, 3, 6)));
            Assert.Equal(1, F.Pulse_Train(4, 1, 1, 0, 3, 0));
        }

        [Fact]
        public void CalendarParts()
        {
            var date = new DateTime(2021, 7, 9);

            Assert.Equal(2021, F.SimulationYear(date));
            Assert.Equal(7, F.SimulationMonth(date));
            Assert.Equal(9, F.SimulationDay(date));
        }

        [Fact]
        public void Statistics()
        {
            // At the mean the CDF is 0.5, and one standard deviation (2) either side gives about
            // 0.6915 and 0.3085.
            Assert.Equal(0.5, F.NormalCDF(10, 10, 2));
            Assert.Equal(0.691462467, F.NormalCDF(11, 10, 2), 7);
            Assert.Equal(0.308537533, F.NormalCDF(9, 10, 2), 7);
            Assert.Equal(0.62930, F.NormalCDF(0.33, 0, 1), 5);
            Assert.Equal(1, F.NormalCDF(6, 0, 1));
            // A zero standard deviation gives 0 for x below the mean. Reversed truncation bounds
            // (1, -1) give NaN.
            Assert.Equal(0, F.NormalCDF(-1, 0, 0));
            Assert.Equal(0.5, F.NormalCDF(0, 0, 1, -1, 1), 7);
            Assert.Equal(double.NaN, F.NormalCDF(0, 0, 1, 1, -1));
            Assert.Equal(0.398942280, F.NormalLikelihood(0, 0, 1), 7);
            // The truncated density divides the standard density at 1 (0.24197) by the mass
            // between -1 and 1 (2 × 0.34134).
            Assert.Equal(0.241970725 / (2 * 0.341344746), F.NormalLikelihood(1, 0, 1, -1, 1), 6);
            // GammaLn(5) is ln(4!) = ln 24.
            Assert.Equal(Math.Log(24), F.GammaLn(5), 10);
        }

        [Fact]
        public void Strings()
        {
            Assert.Equal("a b", F.Combine("a", "b"));
            Assert.Equal("a b c d", F.Combine("a", "b", "c", "d"));
            Assert.Equal("a-b-c", F.CombineWithDelimiter("-", "a", "b", "c"));
            Assert.Equal("abcd", F.Concatenate("a", "b", "c", "d"));
            // Ties round to even: 2.5 gives "2" and 3.5 gives "4".
            Assert.Equal("2", F.RoundToString(2.5));
            Assert.Equal("4", F.RoundToString(3.5));
        }

        private static double[] Draws(int seed)
        {
            // Both sources are reset, so each draw below repeats for the same seed.
            RandomServer.Instance.Reset(seed);
            DistroRandomSource.Instance.Reset(seed);
            return new[]
            {
                F.Random(), F.Random_Uniform(2, 4), F.Random_Normal(10, 2), F.Random_Normal(10, 2, 9, 11),
                F.Random_Bernoulli(0.5), F.Random_Binomial(0.5, 10), F.Random_Poisson(3), F.Random_Poisson(20),
                F.Random_Poisson(3, 2, 4)
            };
        }

        [Fact]
        public void RandomDrawsRepeatForASeedAndStayInTheirRanges()
        {
            var draws = Draws(42);

            Assert.Equal(draws, Draws(42));
            Assert.NotEqual(draws, Draws(43));
            Assert.InRange(draws[0], 0, 1);
            Assert.InRange(draws[1], 2, 4);
            Assert.InRange(draws[3], 9, 11);
            Assert.Contains(draws[4], new[] { 0.0, 1 });
            Assert.InRange(draws[5], 0, 10);
            // A Poisson draw with mean 20 is a whole number.
            Assert.Equal(Math.Floor(draws[7]), draws[7]);
            Assert.InRange(draws[8], 2, 4);
        }

        [Fact]
        public void RandomDrawsRejectInvalidArguments()
        {
            Draws(1);

            Assert.Equal(double.NaN, F.Random_Normal(double.NaN, 1));
            Assert.Equal(double.NaN, F.Random_Normal(0, -1));
            Assert.Equal(double.NaN, F.Random_Normal(0, -1, 0, 1));
            // Bernoulli clamps p: 2 always gives 1, -1 gives 0, and NaN gives NaN.
            Assert.Equal(1, F.Random_Bernoulli(2));
            Assert.Equal(0, F.Random_Bernoulli(-1));
            Assert.Equal(double.NaN, F.Random_Bernoulli(double.NaN));
            Assert.Equal(double.NaN, F.Random_Binomial(1.5, 10));
            Assert.Equal(double.NaN, F.Random_Binomial(0.5, 0));
            // Bounds far from the mean still yield a value inside them.
            Assert.InRange(F.Random_Normal(0, 1, 50, 51), 50, 51);
            double boundedPoisson = 0;
            // The draw runs on a background thread joined with a 10-second limit, so a call that
            // never returns fails this test instead of blocking the run.
            var draw = new System.Threading.Thread(() => boundedPoisson = F.Random_Poisson(double.NaN, 0, 10)) { IsBackground = true };
            draw.Start();
            Assert.True(draw.Join(TimeSpan.FromSeconds(10)), "RandomPoisson with bounds does not return for a NaN mean");
            Assert.Equal(double.NaN, boundedPoisson);
        }

        [Fact]
        public void SamplersPickOnlyUsableEntries()
        {
            var waiting = ProcessListStatus.Waiting;
            var available = ProcessListStatus.Available;
            RandomServer.Instance.Reset(7);

            // An empty array gives -1. Initial and Available entries can be picked; InQueue and
            // Waiting entries cannot.
            Assert.Equal(-1, F.GetRandomSample(new ProcessListStatus[0]));
            Assert.Equal(0, F.GetRandomSample(new[] { ProcessListStatus.Initial }));
            Assert.Equal(-1, F.GetRandomSample(new[] { ProcessListStatus.InQueue }));
            Assert.Equal(-1, F.GetRandomSample(new[] { waiting, waiting, waiting }));
            Assert.InRange(F.GetRandomSample(Enumerable.Repeat(available, 20).ToArray()), 0, 19);
            // Only index 2 is available and weighted, so it is the pick. With no available entry,
            // the result is -1.
            Assert.Equal(2, F.GetRandomWeightedSample(new[] { waiting, waiting, available }, new[] { 0.0, 0, 6 }, 6, 3));
            Assert.Equal(-1, F.GetRandomWeightedSample(new[] { waiting, waiting }, new[] { 1.0, 2 }, 2, 2));
        }

        [Fact]
        public void DistributionClassesSampleFromTheSharedSource()
        {
            Func<double[]> sample = () => new[]
            {
                RandomNormal.sample(0, 1), RandomBernoulli.sample(0.3), RandomBinomial.sample(0.5, 8),
                RandomNegativeBinomial.sample(0.5, 3), RandomPoisson.sample(4), RandomExponential.sample(2),
                RandomGamma.sample(2, 1), RandomTriangular.sample(1, 3, 2), RandomBeta.sample(2, 5), RandomWeibull.sample(1.5, 2)
            };
            // Every distribution class draws from DistroRandomSource, so resetting it with the
            // same seed repeats all ten samples; Triangular stays in [1, 3] and Beta in [0, 1].
            DistroRandomSource.Instance.Reset(11);
            var first = sample();
            DistroRandomSource.Instance.Reset(11);

            Assert.Equal(first, sample());
            Assert.InRange(first[7], 1, 3);
            Assert.InRange(first[8], 0, 1);
            Assert.Equal(double.NaN, RandomBernoulli.sample(double.NaN));
            Assert.Equal(Math.Log(24), RandomServer.Instance.gammln(5), 8);
        }
    }
}
