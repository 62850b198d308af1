using System.Collections.Generic;

namespace CubicSpline
{
    /// <summary>
    /// Pool of float arrays keyed by exact length, so per-frame curve fitting allocates nothing
    /// once warm. Acquire returns an array of exactly the asked length with stale contents.
    /// </summary>
    public static class FloatArrayCache
    {
        const int k_MaxPerSize = 16;
        static readonly Dictionary<int, Stack<float[]>> m_Pool = new Dictionary<int, Stack<float[]>>();

        public static float[] Acquire(int size)
        {
            Stack<float[]> stack;
            if (m_Pool.TryGetValue(size, out stack) && stack.Count > 0)
                return stack.Pop();
            return new float[size];
        }

        public static void Release(float[] array)
        {
            if (array == null)
                return;
            Stack<float[]> stack;
            if (!m_Pool.TryGetValue(array.Length, out stack))
            {
                stack = new Stack<float[]>();
                m_Pool[array.Length] = stack;
            }
            if (stack.Count < k_MaxPerSize)
                stack.Push(array);
        }
    }

    /// <summary>
    /// Natural cubic spline through 2D points, parametrised by cumulative chord length.
    /// </summary>
    public static class CubicSpline
    {
        /// <summary>
        /// Fits x(s), y(s) through the first count points (s = distance along the polyline; points
        /// that repeat the previous one are skipped) and resamples the curve at equal steps of s,
        /// from the first point to the last, both included. speedFactor is the body's nominal
        /// length: the curve gets round(speedFactor / dt) + 1 points, so the count stays steady
        /// while the input points move and the spacing is about dt; speedFactor 0 or less uses the
        /// polyline's own length. The output arrays come from FloatArrayCache; the caller releases
        /// them.
        /// </summary>
        public static void FitParametricDt(int count, float[] x, float[] y, float dt, float speedFactor, out int num, out float[] xs, out float[] ys)
        {
            // Knots: parameter and coordinates with zero-length steps dropped.
            float[] t = FloatArrayCache.Acquire(count);
            float[] kx = FloatArrayCache.Acquire(count);
            float[] ky = FloatArrayCache.Acquire(count);
            int n = 0;
            for (int i = 0; i < count; i++)
            {
                if (n == 0)
                {
                    t[0] = 0;
                }
                else
                {
                    float dx = x[i] - kx[n - 1], dy = y[i] - ky[n - 1];
                    float d = (float)System.Math.Sqrt(dx * dx + dy * dy);
                    if (d < 1e-5f)
                        continue;
                    t[n] = t[n - 1] + d;
                }
                kx[n] = x[i];
                ky[n] = y[i];
                n++;
            }

            if (n < 2)
            {
                num = n;
                xs = FloatArrayCache.Acquire(n);
                ys = FloatArrayCache.Acquire(n);
                if (n == 1)
                {
                    xs[0] = kx[0];
                    ys[0] = ky[0];
                }
                Release(t, kx, ky);
                return;
            }

            float total = t[n - 1];
            float length = speedFactor > 0 ? speedFactor : total;
            num = 2;
            if (dt > 0)
                num = System.Math.Max(2, (int)System.Math.Round(length / dt) + 1);

            float[] mx = FloatArrayCache.Acquire(n);
            float[] my = FloatArrayCache.Acquire(n);
            SolveSecondDerivatives(n, t, kx, ky, mx, my);

            xs = FloatArrayCache.Acquire(num);
            ys = FloatArrayCache.Acquire(num);
            float step = total / (num - 1);
            int seg = 0;
            for (int k = 0; k < num; k++)
            {
                float s = k == num - 1 ? total : k * step;
                while (seg < n - 2 && s > t[seg + 1])
                    seg++;
                float h = t[seg + 1] - t[seg];
                float a = (t[seg + 1] - s) / h;
                float b = 1f - a;
                float c = (a * a * a - a) * h * h / 6f;
                float e = (b * b * b - b) * h * h / 6f;
                xs[k] = a * kx[seg] + b * kx[seg + 1] + c * mx[seg] + e * mx[seg + 1];
                ys[k] = a * ky[seg] + b * ky[seg + 1] + c * my[seg] + e * my[seg + 1];
            }
            Release(t, kx, ky);
            Release(mx, my, null);
        }

        // Second derivatives of the natural spline (zero at both ends), both coordinates at once,
        // by the tridiagonal (Thomas) elimination.
        static void SolveSecondDerivatives(int n, float[] t, float[] vx, float[] vy, float[] mx, float[] my)
        {
            float[] cp = FloatArrayCache.Acquire(n);
            mx[0] = my[0] = 0;
            mx[n - 1] = my[n - 1] = 0;
            cp[0] = 0;
            for (int i = 1; i < n - 1; i++)
            {
                float h0 = t[i] - t[i - 1], h1 = t[i + 1] - t[i];
                float rx = 6f * ((vx[i + 1] - vx[i]) / h1 - (vx[i] - vx[i - 1]) / h0);
                float ry = 6f * ((vy[i + 1] - vy[i]) / h1 - (vy[i] - vy[i - 1]) / h0);
                float m = 2f * (h0 + h1) - h0 * cp[i - 1];
                cp[i] = h1 / m;
                mx[i] = (rx - h0 * mx[i - 1]) / m;
                my[i] = (ry - h0 * my[i - 1]) / m;
            }
            for (int i = n - 2; i >= 1; i--)
            {
                mx[i] -= cp[i] * mx[i + 1];
                my[i] -= cp[i] * my[i + 1];
            }
            FloatArrayCache.Release(cp);
        }

        static void Release(float[] a, float[] b, float[] c)
        {
            FloatArrayCache.Release(a);
            FloatArrayCache.Release(b);
            FloatArrayCache.Release(c);
        }
    }
}
