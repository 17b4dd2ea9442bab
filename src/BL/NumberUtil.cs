/*
 * Static double helpers: add, sub, mul and div convert both operands to decimal, compute there and
 * convert back, so 0.1 + 0.2 comes out as 0.3.
 */
using System;

namespace DorriVan.BL {
    class NumberUtil {
        /// <summary>
        /// Rounds half away from zero: scale to one extra digit, truncate, add ±5, drop that digit.
        /// round(2.5, 0): 25+5=30, gives 3; round(-2.5, 0): -30, gives -3.
        /// </summary>
        public static double round(double dblnum, int numberprecision) {
            int pn = dblnum > 0 ? 5 : -5;
            double resut = Math.Truncate(dblnum * Math.Pow(10, (numberprecision + 1))) + pn;
            resut = Math.Truncate(resut / 10) / Math.Pow(10, numberprecision);
            return resut;
        }

        public static double add(double v1, double v2) {
            // new decimal throws OverflowException for values outside decimal's range, NaN or
            // infinity.
            decimal d1 = new decimal(v1);
            decimal d2 = new decimal(v2);
            return (double)decimal.Add(d1, d2);
        }

        public static double sub(double v1, double v2) {
            decimal d1 = new decimal(v1);
            decimal d2 = new decimal(v2);
            return (double)decimal.Subtract(d1, d2);

        }

        public static double mul(double v1, double v2) {
            decimal d1 = new decimal(v1);
            decimal d2 = new decimal(v2);
            return (double)decimal.Multiply(d1, d2);
        }


        public static double div(double v1, double v2) {
            if (v2 == 0)
                throw new Exception("被除数不能为零");

            decimal d1 = new decimal(v1);
            decimal d2 = new decimal(v2);
            return (double)decimal.Divide(d1, d2);
        }
    }
}
