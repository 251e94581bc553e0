/*
 * Holds a complex number as two public doubles. It defines the arithmetic, exact equality and
 * magnitude that Matrix uses for multiplication and elimination.
 */
using System;

namespace ImageLib.Matrix
{
    /// <summary>
    /// Complex number held by the elements of Matrix.
    /// </summary>
    public struct Complex
    {
        /// <summary>
        /// Matrix uses this as the starting value for its sums and compares pivots against it
        /// during elimination.
        /// </summary>
        public static readonly Complex Zero = new Complex(0, 0);

        public double Re;
        public double Im;

        public Complex(double re)
            : this(re, 0)
        {
        }

        public Complex(double re, double im)
        {
            Re = re;
            Im = im;
        }

        public static Complex operator +(Complex a, Complex b)
        {
            return new Complex(a.Re + b.Re, a.Im + b.Im);
        }

        public static Complex operator -(Complex a, Complex b)
        {
            return new Complex(a.Re - b.Re, a.Im - b.Im);
        }

        public static Complex operator *(Complex a, Complex b)
        {
            return new Complex(a.Re * b.Re - a.Im * b.Im, a.Re * b.Im + a.Im * b.Re);
        }

        public static Complex operator /(Complex a, Complex b)
        {
            double d = b.Re * b.Re + b.Im * b.Im;
            // Multiplies a by the conjugate of b and divides by |b|². A zero b makes d zero, so
            // double arithmetic yields NaN or infinite parts.
            return new Complex((a.Re * b.Re + a.Im * b.Im) / d, (a.Im * b.Re - a.Re * b.Im) / d);
        }

        public static bool operator ==(Complex a, Complex b)
        {
            // Compares the parts exactly, with no tolerance. A rounded result that misses zero by
            // a tiny amount is therefore not equal to Zero.
            return a.Re == b.Re && a.Im == b.Im;
        }

        public static bool operator !=(Complex a, Complex b)
        {
            return !(a == b);
        }

        internal double Abs()
        {
            // This is the magnitude, which Matrix uses to pick the largest pivot.
            return Math.Sqrt(Re * Re + Im * Im);
        }

        public override bool Equals(object obj)
        {
            return obj is Complex && this == (Complex)obj;
        }

        public override int GetHashCode()
        {
            return Re.GetHashCode() ^ Im.GetHashCode();
        }
    }
}
