using System;
using MathNet.Numerics.Random;
using MathNet.Numerics.Distributions;

namespace VentityGlobals
{
    /// <summary>
    /// This is the access point for all random number generators within Ventity.  This class is supposed to ensure
    /// that seeds are consistently applied in expected places throughout the model.  Seeds need to be managed at the
    /// platform level and NOT by the developers.
    /// 
    /// Just to add confusion to the mix, this class actually contains two seeding mechanisms.  There is the legacy mechanism
    /// that evolved from the C# System Random class and the new standard the uses the MathNet.Numerics package.  The reason is
    /// that we have Ventity written in C# and we also have Ventity implemented in C.  This method was carried forward to V5
    /// because of the differences between the two packages.
    /// 
    /// </summary>
    public class RandomServer
    {
        /// <summary>
        /// A null seed means the generator is seeded from time, so runs differ.
        /// </summary>
        private int? m_seed = null; // null or 'reset'
        private RandomServer() { }

        /// <summary>
        /// DefaultChannel stays null until Reset is first called.
        /// </summary>
        public void Reset(int? seed)
        {
            m_seed = seed;
            DefaultChannel = !m_seed.HasValue ? new CaseInsensitiveRandomWrapper() : new CaseInsensitiveRandomWrapper(m_seed.Value);
        }

        /// <summary>
        /// A single shared instance, because the constructor is private.
        /// </summary>
        public static RandomServer Instance = new RandomServer();

        public CaseInsensitiveRandomWrapper DefaultChannel { get; private set; }

        /// <summary>
        /// Get the Gamma Rand Value using the Beta distribution.  This exists only for Vensim compatibility.
        /// </summary>
        /// <param name="xx"></param>
        /// <returns></returns>
        public double gammln(double xx)
        {
            int j;
            double ser, tmp;
            double[] cof = { 76.18009173, -86.50532033, 24.01409822,
                            -1.231739516e0, 0.120858003e-2, -0.536382e-5};

            var x = xx - 1.0;
            tmp = x + 5.5;
            tmp -= (x + 0.5) * Math.Log(tmp);
            ser = 1.0;

            for (j = 0; j < 6; ++j)
            {
                ++x;
                ser += cof[j] / x;
            }

            return (-tmp + Math.Log(2.50662827465 * ser));
        }
    }

    /// <summary>
    /// A simple wrapper around .NET's Random class that forces the model's default
    /// behavior of always ignoring case of function calls.
    /// </summary>
    public class CaseInsensitiveRandomWrapper
    {
        private readonly Random _random;

        public CaseInsensitiveRandomWrapper()
        {
            _random = new Random();
        }

        public CaseInsensitiveRandomWrapper(int seed)
        {
            _random = new Random(seed);
        }

        /// <summary>
        /// Delegates to <see cref="Random.NextDouble"/>.
        /// </summary>
        public double NextDouble()
        {
            return _random.NextDouble();
        }

        /// <summary>
        /// Delegates to <see cref="Random.Next(int, int)"/>.
        /// </summary>
        public int NextInt(int min, int max)
        {
            // max is exclusive. For example, NextInt(1, 3) returns 1 or 2.
            return _random.Next(min, max);
        }
    }


    public class DistroRandomSource
    {
        private int? m_seed = null; // null or 'reset'
        public Random StandardSource;

        public DistroRandomSource()
        {
        }

        /// <summary>
        /// When (and if - new seed value null) we reset the source, we force it to recreate
        /// If we don't reset the seed, then we automatically reuse the same source between calls.
        /// </summary>
        /// <param name="seed">New seed.  Seed can be set to null to force unique random numbers that are different on every invocation.</param>
        public void Reset(int? seed)
        {
            m_seed = seed;
            // The second argument makes the MathNet source thread-safe. StandardSource is null
            // until Reset, so every sample method here throws before the first Reset.
            StandardSource = !m_seed.HasValue ? new SystemRandomSource(true) : new SystemRandomSource(m_seed.Value, true);
        }

        public static DistroRandomSource Instance = new DistroRandomSource();
    }


    public class RandomNormal
    {
        public static double sample(double mean, double stddev)
        {
            return MathNet.Numerics.Distributions.Normal.Sample(DistroRandomSource.Instance.StandardSource, mean, stddev);
        }
    }


    public class RandomBernoulli
    {
        public static double sample(double p)
        {
            // A NaN probability passes through as NaN instead of being sent to the sampler.
            if (double.IsNaN(p)) return double.NaN;

            return MathNet.Numerics.Distributions.Bernoulli.Sample(DistroRandomSource.Instance.StandardSource, p);
        }
    }


    public class RandomBinomial
    {
        public static double sample(double p, int n)
        {
            return MathNet.Numerics.Distributions.Binomial.Sample(DistroRandomSource.Instance.StandardSource, p, n);
        }
    }


    public class RandomNegativeBinomial
    {
        public static double sample(double p, double n)
        {
            return MathNet.Numerics.Distributions.NegativeBinomial.Sample(DistroRandomSource.Instance.StandardSource, n, p);
        }
    }


    public class RandomPoisson
    {
        public static double sample(double x)
        {
            return MathNet.Numerics.Distributions.Poisson.Sample(DistroRandomSource.Instance.StandardSource, x);
        }
    }


    public class RandomExponential
    {
        public static double sample(double x)
        {
            return MathNet.Numerics.Distributions.Exponential.Sample(DistroRandomSource.Instance.StandardSource, x);
        }
    }


    public class RandomGamma
    {
        public static double sample(double shape, double rate)
        {
            return MathNet.Numerics.Distributions.Gamma.Sample(DistroRandomSource.Instance.StandardSource, shape, rate);
        }
    }


    public class RandomTriangular
    {
        public static double sample(double lower, double upper, double peak)
        {
            return MathNet.Numerics.Distributions.Triangular.Sample(DistroRandomSource.Instance.StandardSource, lower, upper, peak);
        }
    }

    public class RandomBeta
    {
        public static double sample(double a, double b)
        {
            return MathNet.Numerics.Distributions.Beta.Sample(DistroRandomSource.Instance.StandardSource, a, b);
        }
    }


    public class RandomWeibull
    {
        public static double sample(double shape, double scale)
        {
            return MathNet.Numerics.Distributions.Weibull.Sample(DistroRandomSource.Instance.StandardSource, shape, scale);
        }
    }
}
