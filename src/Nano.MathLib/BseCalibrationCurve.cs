/*
 * Maps measured BSE percentages to calibrated ones through a polynomial curve fitted to reference
 * points, and checks whether a set of standard measurements looks wrong. The factory validates
 * entries (measured value in 0..100, at least two points), turns them into parallel measured and
 * calibrated arrays, and builds the curve; by default the polynomial order is one less than the
 * point count. The curve converts 8-bit or 16-bit readings to percentages with DoublePercentage,
 * evaluates the polynomial, clamps the result to 0..100 and converts it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rendario.Applications.NanoMineral.BasicTypes.Models;
using Rendario.Applications.NanoMineral.BasicTypes.Models.BseCalibration;
using Nano.Utils.Common.MathHelpers;

namespace Nano.MathLib
{
    /// <summary>
    /// The constructor is internal, so outside callers obtain instances through
    /// BseCalibrationCurveFactory.
    /// </summary>
    public class BseCalibrationCurve : Nano.Math.PolynomialCurve, IBseCalibrationCurve
    {
        internal BseCalibrationCurve(double[] x, double[] y, int polynomialOrder) : base(x, y, polynomialOrder)
        {
        }

        public byte GetCalibratedBse8Bit(byte measuredBse)
        {
            var measuredBsePercent = DoublePercentage.From8Bit(measuredBse);
            var calibratedBsePercent = Evaluate(measuredBsePercent);//give a percentage between 0 and 100
            // The polynomial can overshoot between or beyond the fit points, so the result is
            // clamped to 0..100 before conversion back to a byte.
            if (calibratedBsePercent < 0)
            {
                calibratedBsePercent = 0;
            }
            else if (calibratedBsePercent > 100)
            {
                calibratedBsePercent = 100;
            }
            return DoublePercentage.To8Bit(calibratedBsePercent);
        }

        public UInt16 GetCalibratedBse16Bit(UInt16 measuredBse)
        {
            var measuredBsePercent = DoublePercentage.From16Bit(measuredBse);
            // Same clamping as the 8-bit path, applied before converting to the 16-bit range.
            var calibratedBsePercent = Evaluate(measuredBsePercent);//give a percentage between 0 and 100
            if (calibratedBsePercent < 0)
            {
                calibratedBsePercent = 0;
            }
            else if (calibratedBsePercent > 100)
            {
                calibratedBsePercent = 100;
            }
            return DoublePercentage.To16Bit(calibratedBsePercent);
        }
    }


    public static class BseCalibrationCurveFactory
    {
        public static IBseCalibrationCurve ComputeCalibrationCurve(IEnumerable<IBseCalibrationEntry> measuredValues, int polynomialOrder)
        {
            // Range is checked before count, so an empty sequence passes this check and is
            // rejected by the count check below.
            if (measuredValues.Any(n=> n.MeasuredBsePercent < 0 || n.MeasuredBsePercent > 100))
            {
                throw new ArgumentOutOfRangeException("measuredValues", "Some BSE data measured was out of range");
            }

            if (measuredValues.Count() <= 1)
            {
                throw new ArgumentException("You must supply 2 or more measured values", "measuredValues");
            }

            var list = new List<BseCalibrationMapping>();
            foreach (var measuredValue in measuredValues)
            {
                list.Add(new BseCalibrationMapping(measuredValue.MeasuredBsePercent, measuredValue.CalibratedBsePercent));
            }
            return CreateBseCalibrationCurve(list, polynomialOrder);
        }


        /// <summary>
        /// With n entries the order is n - 1, e.g. three standards give a quadratic; an empty or
        /// single-entry input throws from the overload it calls.
        /// </summary>
        public static IBseCalibrationCurve ComputeCalibrationCurve(IEnumerable<IBseCalibrationEntry> measuredValues)
        {
            var polynomialOrder = measuredValues.Count() - 1;
            return ComputeCalibrationCurve(measuredValues, polynomialOrder);
        }

        private static IBseCalibrationCurve CreateBseCalibrationCurve(IEnumerable<BseCalibrationMapping> calibrationReferences, int polynomialOrder)
        {
            // Keeps input order, so xData[i] (measured) and yData[i] (calibrated) stay paired.
            var data = calibrationReferences.Select(o => new Tuple<double, double> (o.MeasuredBsePercent, o.CalibratedBsePercent)).ToList();
            var xData = data.Select(o => o.Item1).ToArray();
            var yData = data.Select(o => o.Item2).ToArray();
            return new BseCalibrationCurve(xData, yData, polynomialOrder);
        }


        /// <summary>
        /// Runs the same range and count checks as ComputeCalibrationCurve and also uses count - 1
        /// as the order.
        /// </summary>
        public static IBseCalibrationCurve ComputeCalibrationCurveFromBseCalibrationMappings(IEnumerable<BseCalibrationMapping> bseCalibrationMappings)
        {
            if (bseCalibrationMappings.Any(n=> n.MeasuredBsePercent < 0 || n.MeasuredBsePercent > 100))
            {
                throw new ArgumentOutOfRangeException("bseCalibrationMappings", "Some BSE data measured was out of range");
            }

            if (bseCalibrationMappings.Count() <= 1)
            {
                throw new ArgumentException("You must supply 2 or more measured values", "bseCalibrationMappings");
            }

            var polynomialOrder = bseCalibrationMappings.Count() - 1;
            return CreateBseCalibrationCurve(bseCalibrationMappings, polynomialOrder);
        }

        public enum BseCalibrationValidationChecks
        {
            Success,
            MislabelledStandard,
            StandardClampedToBlack,
            StandardClampedToWhite
        }


        public static BseCalibrationValidationChecks ValidateIfUserDefinitelyMeasuredIncorrectStandard(IEnumerable<BseCalibrationEntry> entries)
        {
            // Clamping to black is tested first, so a set with readings at both 0 and 100 reports
            // StandardClampedToBlack.
            if (entries.Any(e => e.MeasuredBsePercent == 0))
            {
                return  BseCalibrationValidationChecks.StandardClampedToBlack;
            }

            if (entries.Any(e => e.MeasuredBsePercent == 100))
            {
                return BseCalibrationValidationChecks.StandardClampedToWhite;
            }

            // After sorting by reference value, measured values must strictly increase; a tie or a
            // drop means two standards are likely swapped. Example: references 10, 50, 90 measured
            // as 20, 60, 55 fail at 60 >= 55. Empty or single-entry sets return Success.
            var orderedEntries = entries.OrderBy(e => e.Reference.CalibratedBsePercent).ToArray();
            for (var i = 0; i < orderedEntries.Length - 1; i++)
            {
                if (orderedEntries[i].MeasuredBsePercent >= orderedEntries[i + 1].MeasuredBsePercent)
                {
                    return BseCalibrationValidationChecks.MislabelledStandard;
                }
            }
            return BseCalibrationValidationChecks.Success;
        }
    }
}
