/*
 * Checks the backscatter (BSE) calibration code in three parts: the theoretical curve that
 * predicts a material's BSE from its chemical formula, the fitted curve that maps measured
 * percentages to calibrated 8-bit or 16-bit grey levels, and the checks that flag badly measured
 * standards. Entries builds calibration entries from flat pairs, so each case fits on one line.
 */
using System;
using System.Linq;
using Nano.MathLib;
using Rendario.Applications.NanoMineral.BasicTypes.Models;
using Rendario.Applications.NanoMineral.BasicTypes.Models.BseCalibration;
using Xunit;
using static Nano.MathLib.BseCalibrationCurveFactory;

namespace Nano.Math.Tests
{
    public class BackscatterTests
    {
        private static BseCalibrationEntry[] Entries(params double[] calibratedThenMeasured)
        {
            // Values come in (calibrated, measured) pairs, so Entries(10, 20, 50, 60) gives
            // standards 10 and 50 measured at 20 and 60. An odd trailing value is dropped by the
            // integer halving.
            return Enumerable.Range(0, calibratedThenMeasured.Length / 2)
                .Select(i => new BseCalibrationEntry(new BseCalibrationStandard(calibratedThenMeasured[2 * i]), calibratedThenMeasured[2 * i + 1]))
                .ToArray();
        }

        [Fact]
        public void TheoreticalBseCurvePredictsAMaterialFromItsFormula()
        {
            Assert.Equal(0.302417, TheoreticalBseCurveFactory.GetEstimatedBseForMaterial("Cu"), 6);
            Assert.Equal(0.125384, TheoreticalBseCurveFactory.GetEstimatedBseForMaterial("SiO2"), 6);

            // Measured values are an exact linear function of the estimate. A fitted curve must
            // therefore reproduce any further material, here Fe and CaCO3, to six places, both at
            // order 1 and at the default order.
            Func<string, double> measured = formula => 200 * TheoreticalBseCurveFactory.GetEstimatedBseForMaterial(formula) + 10;
            var materials = new[] { "SiO2", "Cu", "Fe2O3" }.Select(f => new MeasuredMaterial(f, measured(f))).ToArray();
            Assert.Equal(measured("Fe"), TheoreticalBseCurveFactory.ComputeTheoreticalBseCurve(materials, 1).GetExpectedBseValueForMaterial("Fe"), 6);
            Assert.Equal(measured("CaCO3"), TheoreticalBseCurveFactory.ComputeTheoreticalBseCurve(materials).GetExpectedBseValueForMaterial("CaCO3"), 6);

            Assert.Throws<ArgumentException>(() => TheoreticalBseCurveFactory.ComputeTheoreticalBseCurve(materials.Take(1)));
            Assert.Throws<ArgumentException>(() => TheoreticalBseCurveFactory.GetEstimatedBseForMaterial("Si(O2"));
        }

        [Fact]
        public void CalibrationCurveMapsMeasuredToCalibratedBse()
        {
            // Worked: the line through (20,10), (60,50) and (95,90) is about 1.0651x - 12.13.
            // Level 51 is 20%, which gives 9.17%, or 23 of 255. At level 0 the line is negative,
            // and the expected result is 0.
            var line = ComputeCalibrationCurve(Entries(10, 20, 50, 60, 90, 95), 1);
            Assert.Equal(23, line.GetCalibratedBse8Bit(51));
            Assert.Equal(0, line.GetCalibratedBse8Bit(0));

            // 39321 and 26214 are exactly 60% and 40% of 65535, so the standard measured at 60
            // comes back at its calibrated 40. BseCalibrationMapping takes the measured value
            // first, the reverse of Entries.
            Assert.Equal(26214, ComputeCalibrationCurve(Entries(10, 20, 40, 60, 90, 95)).GetCalibratedBse16Bit(39321));
            var mappings = new[] { new BseCalibrationMapping(20, 10), new BseCalibrationMapping(60, 40), new BseCalibrationMapping(90, 99) };
            var fromMappings = ComputeCalibrationCurveFromBseCalibrationMappings(mappings);
            Assert.Equal(26214, fromMappings.GetCalibratedBse16Bit(39321));
            Assert.Equal(65535, fromMappings.GetCalibratedBse16Bit(65535));
        }

        [Fact]
        public void CalibrationCurveRejectsMeasuredValuesOutOfRangeOrTooFew()
        {
            // Both entry points reject measured percentages outside 0 to 100 and a single
            // calibration point.
            Assert.Throws<ArgumentOutOfRangeException>(() => ComputeCalibrationCurve(Entries(10, -1, 50, 60)));
            Assert.Throws<ArgumentException>(() => ComputeCalibrationCurve(Entries(10, 20)));
            Assert.Throws<ArgumentOutOfRangeException>(() => ComputeCalibrationCurveFromBseCalibrationMappings(new[] { new BseCalibrationMapping(101, 10), new BseCalibrationMapping(60, 50) }));
            Assert.Throws<ArgumentException>(() => ComputeCalibrationCurveFromBseCalibrationMappings(new[] { new BseCalibrationMapping(20, 10) }));
        }

        [Fact]
        public void MeasuredStandardsAreValidated()
        {
            // Entry order does not matter. A standard whose measured order contradicts its
            // calibrated order is mislabelled, and a reading of exactly 0 or 100 counts as
            // clamped.
            Assert.Equal(BseCalibrationValidationChecks.Success, ValidateIfUserDefinitelyMeasuredIncorrectStandard(Entries(50, 60, 10, 20, 90, 95)));
            Assert.Equal(BseCalibrationValidationChecks.MislabelledStandard, ValidateIfUserDefinitelyMeasuredIncorrectStandard(Entries(10, 60, 50, 20, 90, 95)));
            Assert.Equal(BseCalibrationValidationChecks.StandardClampedToBlack, ValidateIfUserDefinitelyMeasuredIncorrectStandard(Entries(10, 0, 50, 60)));
            Assert.Equal(BseCalibrationValidationChecks.StandardClampedToWhite, ValidateIfUserDefinitelyMeasuredIncorrectStandard(Entries(10, 20, 90, 100)));
        }
    }
}
