// Stands in for DOTween's ease curves (DG.Tweening): progress 0..1 to eased progress, with the
// overshoot (Back) or amplitude (Elastic) value.
using System;

namespace DG.Tweening
{
    internal static class EaseManager
    {
        private const float HalfPi = (float)(Math.PI / 2.0);
        private const float TwoPi = (float)(Math.PI * 2.0);
        /// <summary>Period of the elastic wave, as a part of the whole duration.</summary>
        private const float ElasticPeriod = 0.3f;

        /// <summary>
        /// Takes progress already scaled to 0..1 and no custom ease or period, while DOTween's
        /// Evaluate takes elapsed time, duration and a period; the elastic period here is fixed at
        /// 0.3 of the run.
        /// </summary>
        internal static float Evaluate(Ease ease, float t, float overshootOrAmplitude)
        {
            float s = overshootOrAmplitude;
            switch (ease)
            {
                case Ease.InSine:
                    return 1f - (float)Math.Cos(t * HalfPi);
                case Ease.OutSine:
                    return (float)Math.Sin(t * HalfPi);
                case Ease.InOutSine:
                    return -0.5f * ((float)Math.Cos(Math.PI * t) - 1f);
                case Ease.InQuad:
                    return t * t;
                case Ease.OutQuad:
                    return -t * (t - 2f);
                case Ease.InOutQuad:
                    return t < 0.5f ? 2f * t * t : -2f * t * t + 4f * t - 1f;
                case Ease.InCubic:
                    return t * t * t;
                case Ease.OutCubic:
                    {
                        float u = t - 1f;
                        return u * u * u + 1f;
                    }
                case Ease.OutQuart:
                    {
                        float u = t - 1f;
                        return 1f - u * u * u * u;
                    }
                case Ease.InOutQuart:
                    {
                        if (t < 0.5f)
                        {
                            return 8f * t * t * t * t;
                        }
                        float u = t - 1f;
                        return 1f - 8f * u * u * u * u;
                    }
                case Ease.InExpo:
                    return t <= 0f ? 0f : (float)Math.Pow(2.0, 10.0 * (t - 1f));
                case Ease.OutElastic:
                    {
                        if (t <= 0f)
                        {
                            return 0f;
                        }
                        if (t >= 1f)
                        {
                            return 1f;
                        }
                        float amplitude = s;
                        float shift;
                        if (amplitude < 1f)
                        {
                            amplitude = 1f;
                            shift = ElasticPeriod / 4f;
                        }
                        else
                        {
                            shift = ElasticPeriod / TwoPi * (float)Math.Asin(1f / amplitude);
                        }
                        return amplitude * (float)Math.Pow(2.0, -10.0 * t) * (float)Math.Sin((t - shift) * TwoPi / ElasticPeriod) + 1f;
                    }
                case Ease.InBack:
                    return t * t * ((s + 1f) * t - s);
                case Ease.OutBack:
                    {
                        float u = t - 1f;
                        return u * u * ((s + 1f) * u + s) + 1f;
                    }
                case Ease.InOutBack:
                    {
                        float s2 = s * 1.525f;
                        float u = t * 2f;
                        if (u < 1f)
                        {
                            return 0.5f * (u * u * ((s2 + 1f) * u - s2));
                        }
                        u -= 2f;
                        return 0.5f * (u * u * ((s2 + 1f) * u + s2) + 2f);
                    }
                // Eases not listed here, such as InQuart, OutExpo or the Bounce and Circ eases,
                // come out linear in this stub, while DOTween gives each its own curve.
                default:
                    return t;
            }
        }
    }
}
