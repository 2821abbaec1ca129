/*
 * Turns a motor PWM parameter map into speed curves for charts and lookups. UpdateCalculations, or
 * a DoCalculationEvent from the owned MotorParameters, runs one fixed pipeline. It builds eight
 * register points in percent input duty and rpm, derives a sweep-down curve from them, limits its
 * slope and adds hysteresis, then derives a sweep-up curve from it. Off/on duty, min/max caps and
 * pole mirroring follow, and finally a copy of every curve with Y turned into percent calculated
 * duty. The results sit in fields of the single shared instance, are read through copying
 * properties and GetConditionValues interpolation, and OnFinishedCalculation fires at the end of
 * each pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EvKit.Motor
{
    public class PWMDataCalc
    {
        /// <summary>
        /// Receives the parameter map once a recalculation pass has finished.
        /// </summary>
        public delegate void FinishedCalculationEventHandler(Dictionary<MotorParameter, int> parameterMap);

        /// <summary>
        /// Copy of _regPoint with Y turned from rpm into percent calculated duty, filled by
        /// CalcPoints.
        /// </summary>
        private Point[] _calcRegPoint = new Point[8];

        private Point[] _calcRegPlotPoint = new Point[8];

        /// <summary>
        /// Sweep-down curve in percent calculated duty; stays empty until the first pass reaches
        /// CalcPoints.
        /// </summary>
        private Point[] _calcSweepUp = new Point[0];

        private Point[] _calcSweepDown = new Point[0];

        /// <summary>
        /// The eight register points as (percent input duty, rpm); SetOnOffDuty and SetPoleSelect
        /// rewrite them during a pass, so afterwards they may differ from the raw register
        /// positions.
        /// </summary>
        private Point[] _regPoint = new Point[8];

        /// <summary>
        /// Same points as _regPoint but without the ascending-X clamp, so the raw register
        /// positions can be plotted.
        /// </summary>
        private Point[] _regPlotPoint = new Point[8];

        private MotorParameters _motorParameters;

        /// <summary>
        /// Working list that every pass clears and rebuilds step by step; later steps read what
        /// earlier steps left in it.
        /// </summary>
        private List<Point> _sweepDown = new List<Point>();

        /// <summary>
        /// Built from _sweepDown by SetSweepUpPoints, so it is only valid after the sweep-down
        /// steps of a pass have run.
        /// </summary>
        private List<Point> _sweepUp = new List<Point>();

        /// <summary>
        /// Width of the hysteresis window in percent input duty; steps in the sweep-up curve are
        /// moved right by this amount.
        /// </summary>
        private readonly double _hysteresis = 1.17;

        /// <summary>
        /// Largest allowed absolute slope, in percent calculated duty per percent input duty,
        /// enforced by SetSlopeLimit.
        /// </summary>
        private readonly double _slopeLimit = 7.969387755102041;

        /// <summary>
        /// Full-scale count for duty values; dividing by it and multiplying by 100 gives percent.
        /// </summary>
        private readonly double _maxInputDutyValue = 1024.0;

        /// <summary>
        /// Lazy with its default mode creates the instance only once, on first use of Instance.
        /// </summary>
        private static readonly Lazy<PWMDataCalc> lazy = new Lazy<PWMDataCalc>(() => new PWMDataCalc());

        private object lockObject = new object();

        public readonly int InputDutyChartMax = 100;

        public readonly int InputDutyChartMin = 0;

        public readonly int CalcDutyChartMax = 100;

        public readonly int CalcDutyChartMin = 0;

        public readonly int RPMChartMin = 0;

        /// <summary>
        /// Every caller shares this one object and therefore the same curves and parameter map.
        /// </summary>
        public static PWMDataCalc Instance => lazy.Value;

        public Dictionary<MotorParameter, int> ParameterMap => _motorParameters.ParameterMap;

        /// <summary>
        /// Rpm per register unit: a BASE_RPM register of 15 gives (15 + 1) × 0.0625 = 1.0, and 159
        /// gives 10.0, so a Y register of 300 then means 3000 rpm.
        /// </summary>
        public double BASE_RPM_VALUE => ((double)_motorParameters.ParameterMap[MotorParameter.BASE_RPM] + 1.0) * 0.0625;

        /// <summary>
        /// ToArray returns a fresh array of Point structs, so callers cannot alter the stored
        /// curves through these properties.
        /// </summary>
        public Point[] TRS_RegPoint => _regPoint.ToArray();

        public Point[] TRS_SweepDown => _sweepDown.ToArray();

        public Point[] TRS_SweepUp => _sweepUp.ToArray();

        /// <summary>
        /// The CD_ properties return the percent-calculated-duty versions produced by CalcPoints.
        /// </summary>
        public Point[] CD_RegPoint => _calcRegPoint.ToArray();

        public Point[] CD_CalcSweepDown => _calcSweepDown.ToArray();

        public Point[] CD_CalcSweepUp => _calcSweepUp.ToArray();

        public int SelectedMotorPole { get; set; }

        /// <summary>
        /// The rpm that maps to 100 % calculated duty; with BASE_RPM_VALUE 10.0 this is 10240.
        /// </summary>
        public double RPMChartMax => BASE_RPM_VALUE * 1024.0;

        /// <summary>
        /// Same condition under which SetPoleSelect mirrors the curves.
        /// </summary>
        public bool PoleSelectIsNegative => _motorParameters.ParameterMap[MotorParameter.PWM_POLE_SEL] == 1;

        /// <summary>
        /// Nothing is calculated here: the sweep lists stay empty and the point arrays at zero
        /// until the first pass runs.
        /// </summary>
        private PWMDataCalc()
        {
            _motorParameters = new MotorParameters();
            // Parameter changes raised by MotorParameters trigger a full recalculation through
            // this handler.
            _motorParameters.DoCalculationEvent += MotorParameters_DoCalculationEvent;
        }

        /// <summary>
        /// Builds a multi-line label for a point in (percent input duty, rpm); with BASE_RPM_VALUE
        /// 10.0, Y = 2560 rpm shows a calculated duty of 2560 / 10 / 1024 × 100 = 25 %.
        /// </summary>
        public string GetDescription(Point pt, string name)
        {
            return "\"" + name + "\"" + Environment.NewLine + $"Input Duty : {pt.X} %" + Environment.NewLine + $"Target RPM : {pt.Y} rpm" + Environment.NewLine + $"Calc. Duty : {pt.Y / BASE_RPM_VALUE / 1024.0 * 100.0} %";
        }

        /// <summary>
        /// Takes an input duty on the 0–1024 scale (512 becomes 50 %) and returns seven values:
        /// that percent, calculated duty on the up and down sweeps, rpm on both sweeps, and both
        /// rpm values divided by 30. A lookup outside a curve yields 0.
        /// </summary>
        public double[] CalculatePWMParameterValues(int inputDuty)
        {
            return new double[7]
            {
                inputDuty / 1024.0 * 100.0,
                GetConditionValues(inputDuty / 1024.0 * 100.0, _calcSweepUp.ToList()),
                GetConditionValues(inputDuty / 1024.0 * 100.0, _calcSweepDown.ToList()),
                GetConditionValues(inputDuty / 1024.0 * 100.0, _sweepUp.ToArray()),
                GetConditionValues(inputDuty / 1024.0 * 100.0, _sweepDown.ToArray()),
                GetConditionValues(inputDuty / 1024.0 * 100.0, _sweepUp.ToArray()) / 30.0,
                GetConditionValues(inputDuty / 1024.0 * 100.0, _sweepDown.ToArray()) / 30.0
            };
        }

        /// <summary>
        /// Returns four points at the same X: rpm on sweep up, rpm on sweep down, then calculated
        /// duty on sweep up and sweep down, ready to mark the current position on the charts.
        /// </summary>
        public Point[] SetCurrentUpDownPoints(int inputDuty)
        {
            double num = inputDuty / 1024.0 * 100.0;
            return new Point[4]
            {
                new Point(num, GetConditionValues(num, _sweepUp.ToArray())),
                new Point(num, GetConditionValues(num, _sweepDown.ToArray())),
                new Point(num, GetConditionValues(num, _calcSweepUp.ToList())),
                new Point(num, GetConditionValues(num, _calcSweepDown.ToList()))
            };
        }

        /// <summary>
        /// Either argument may be null to keep the current map value. points must hold at least
        /// eight entries in register units; point 7 contributes only its Y. The recalculation
        /// always runs.
        /// </summary>
        public void UpdateCalculations(int? baseRPM = null, Point[] points = null)
        {
            if (baseRPM.HasValue) _motorParameters.ParameterMap[MotorParameter.BASE_RPM] = baseRPM.Value;
            if (points != null)
            {
                // In table-select mode 1 the first two points carry X positions (read as off/on
                // duty by SetOnOffDuty); otherwise they carry their Y values at 0 % duty.
                if (_motorParameters.ParameterMap[MotorParameter.PWM_TABLE_SELECT] == 1)
                {
                    _motorParameters.ParameterMap[MotorParameter.POINT_0YA_DUTY] = (int)points[0].X;
                    _motorParameters.ParameterMap[MotorParameter.POINT_0YB_DUTY] = (int)points[1].X;
                }
                else
                {
                    _motorParameters.ParameterMap[MotorParameter.POINT_0YA_DUTY] = (int)points[0].Y;
                    _motorParameters.ParameterMap[MotorParameter.POINT_0YB_DUTY] = (int)points[1].Y;
                }
                // Casting truncates toward zero, so 12.9 is stored as 12.
                _motorParameters.ParameterMap[MotorParameter.POINT_1X_DUTY] = (int)points[2].X;
                _motorParameters.ParameterMap[MotorParameter.POINT_1Y_DUTY] = (int)points[2].Y;
                _motorParameters.ParameterMap[MotorParameter.POINT_2X_DUTY] = (int)points[3].X;
                _motorParameters.ParameterMap[MotorParameter.POINT_2Y_DUTY] = (int)points[3].Y;
                _motorParameters.ParameterMap[MotorParameter.POINT_3X_DUTY] = (int)points[4].X;
                _motorParameters.ParameterMap[MotorParameter.POINT_3Y_DUTY] = (int)points[4].Y;
                _motorParameters.ParameterMap[MotorParameter.POINT_4X_DUTY] = (int)points[5].X;
                _motorParameters.ParameterMap[MotorParameter.POINT_4Y_DUTY] = (int)points[5].Y;
                _motorParameters.ParameterMap[MotorParameter.POINT_5X_DUTY] = (int)points[6].X;
                _motorParameters.ParameterMap[MotorParameter.POINT_5Y_DUTY] = (int)points[6].Y;
                _motorParameters.ParameterMap[MotorParameter.POINT_100Y_DUTY] = (int)points[7].Y;
            }
            CalculatePWMPoints();
        }

        /// <summary>
        /// Order matters: sweep down is built from the register points, slope limit and hysteresis
        /// act on it, sweep up is derived from its final form, and on/off duty needs both sweeps
        /// before capping. Mirroring comes next, and the percent conversion runs last so the CD_
        /// arrays reflect every earlier step.
        /// </summary>
        private void CalculatePWMPoints()
        {
            SetRegisterPoints();
            SetRegisterPlotPoints();
            SetSweepDownPoints();
            SetSlopeLimit();
            SetSweepDownHysPoints();
            SetSweepUpPoints();
            SetOnOffDuty();
            SetCap(ref _sweepDown);
            SetCap(ref _sweepUp);
            SetPoleSelect();
            CalcPoints();
            NotifyCalculationFinished();
        }

        /// <summary>
        /// Passes the same fourteen entries UpdateCalculations can change (base rpm plus thirteen
        /// point values) to MotorParameters.SetRegisterValue, one by one.
        /// </summary>
        public void SetPointsRegisterValue()
        {
            _motorParameters.SetRegisterValue(MotorParameter.BASE_RPM);
            _motorParameters.SetRegisterValue(MotorParameter.POINT_0YA_DUTY);
            _motorParameters.SetRegisterValue(MotorParameter.POINT_0YB_DUTY);
            _motorParameters.SetRegisterValue(MotorParameter.POINT_1X_DUTY);
            _motorParameters.SetRegisterValue(MotorParameter.POINT_1Y_DUTY);
            _motorParameters.SetRegisterValue(MotorParameter.POINT_2X_DUTY);
            _motorParameters.SetRegisterValue(MotorParameter.POINT_2Y_DUTY);
            _motorParameters.SetRegisterValue(MotorParameter.POINT_3X_DUTY);
            _motorParameters.SetRegisterValue(MotorParameter.POINT_3Y_DUTY);
            _motorParameters.SetRegisterValue(MotorParameter.POINT_4X_DUTY);
            _motorParameters.SetRegisterValue(MotorParameter.POINT_4Y_DUTY);
            _motorParameters.SetRegisterValue(MotorParameter.POINT_5X_DUTY);
            _motorParameters.SetRegisterValue(MotorParameter.POINT_5Y_DUTY);
            _motorParameters.SetRegisterValue(MotorParameter.POINT_100Y_DUTY);
        }

        public void WriteToRegisters()
        {
            _motorParameters.WriteToRegisters();
        }

        public event FinishedCalculationEventHandler OnFinishedCalculation;

        private void NotifyCalculationFinished()
        {
            // Handlers get the parameter map as it stands after the pass; with no subscribers
            // nothing happens.
            this.OnFinishedCalculation?.Invoke(_motorParameters.ParameterMap);
        }

        private void MotorParameters_DoCalculationEvent()
        {
            CalculatePWMPoints();
        }

        /// <summary>
        /// A vertical segment returns an infinity instead of a finite slope: +∞ when Y rises or
        /// stays equal (two identical points give +∞), −∞ when it falls.
        /// </summary>
        private double GetSlope(Point p1, Point p2)
        {
            try
            {
                double num = p2.X - p1.X;
                if (num == 0.0)
                {
                    throw new DivideByZeroException();
                }
                return (p2.Y - p1.Y) / num;
            }
            catch (DivideByZeroException)
            {
                if (p2.Y - p1.Y >= 0.0) return double.PositiveInfinity;
                else return double.NegativeInfinity;
            }
        }

        /// <summary>
        /// Inverse of the line through p1 and p2. On a vertical segment the division by infinity
        /// gives 0 for a finite numerator, so the result is p1.X.
        /// </summary>
        private double NewX(Point p1, Point p2, double y)
        {
            return (y - p1.Y) / GetSlope(p1, p2) + p1.X;
        }

        /// <summary>
        /// Returns the infinity itself for vertical segments, because infinity times zero would
        /// give NaN; callers test for IsInfinity to pick a fallback Y.
        /// </summary>
        private double NewY(Point p1, Point p2, double x)
        {
            double slope = GetSlope(p1, p2);
            if (double.IsPositiveInfinity(slope))
            {
                return double.PositiveInfinity;
            }
            else if (double.IsNegativeInfinity(slope))
            {
                return double.NegativeInfinity;
            }
            else
            {
                return GetSlope(p1, p2) * (x - p1.X) + p1.Y;
            }
        }

        /// <summary>
        /// Only Y is rescaled here; X must already be in calcPts, which CalcPoints ensures with
        /// CopyTo. Both arrays must be at least as long as calcPts.
        /// </summary>
        private void GetCalcPoints(ref Point[] calcPts, Point[] rpmPts)
        {
            for (int i = 0; i < calcPts.Count(); i++)
            {
                calcPts[i].Y = rpmPts[i].Y / BASE_RPM_VALUE / 1024.0 * 100.0;
            }
        }

        /// <summary>
        /// Rebuilds each point from the rpm list, so calcPts needs only the right length, not prior
        /// contents.
        /// </summary>
        private void GetCalcPoints(ref Point[] calcPts, List<Point> rpmPts)
        {
            for (int i = 0; i < calcPts.Count(); i++)
            {
                calcPts[i] = new Point(rpmPts[i].X, rpmPts[i].Y / BASE_RPM_VALUE / 1024.0 * 100.0);
            }
        }

        /// <summary>
        /// Piecewise-linear lookup along a curve with ascending X. It returns 0 for an empty list
        /// or for an input left of the first point or right of the last. Otherwise it walks back
        /// along the segment ending at the first point beyond the input.
        /// </summary>
        private double GetConditionValues(double inputDuty, List<Point> sweepPoints)
        {
            if (sweepPoints.Count() > 0)
            {
                if (sweepPoints[0].X > inputDuty) return 0;
                for (int i = 1; i < sweepPoints.Count(); i++)
                {
                    if (sweepPoints[i].X > inputDuty)
                    {
                        // Example: points (40, 100) and (60, 300) give slope 10, so input 50
                        // yields 300 − 10 × 10 = 200. That segment's left end lies at or before
                        // the input, so it cannot be vertical here.
                        return sweepPoints[i].Y - GetSlope(sweepPoints[i - 1], sweepPoints[i]) * (sweepPoints[i].X - inputDuty);
                    }
                    else if (sweepPoints[i].X == inputDuty)
                    {
                        // On an exact X match the first point from index 1 with that X wins, so at
                        // a vertical step the value before the step is returned.
                        return sweepPoints[i].Y;
                    }
                }
            }
            return 0;
        }

        private double GetConditionValues(double inputDuty, Point[] sweepPoints)
        {
            return GetConditionValues(inputDuty, sweepPoints.ToList());
        }

        /// <summary>
        /// Points 0 and 1 are both pinned to X 0 and point 7 to X 100; points 2–6 come from the X
        /// registers, and every Y is a register value times BASE_RPM_VALUE.
        /// </summary>
        private void SetRegisterPoints()
        {
            _regPoint[0].X = 0.0;
            _regPoint[0].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_0YA_DUTY] * BASE_RPM_VALUE;
            _regPoint[1].X = 0.0;
            _regPoint[1].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_0YB_DUTY] * BASE_RPM_VALUE;
            _regPoint[2].X = (double)_motorParameters.ParameterMap[MotorParameter.POINT_1X_DUTY] / 1024.0 * 100.0;
            _regPoint[2].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_1Y_DUTY] * BASE_RPM_VALUE;
            _regPoint[3].X = (double)_motorParameters.ParameterMap[MotorParameter.POINT_2X_DUTY] / 1024.0 * 100.0;
            // Each X is clamped to be no smaller than the previous one, keeping X ascending. With
            // POINT_1X 300 (29.296875 %) and POINT_2X 200 (19.53125 %), point 3 moves to 29.296875
            // % and forms a vertical pair with point 2.
            if (_regPoint[3].X <= _regPoint[2].X) _regPoint[3].X = _regPoint[2].X;
            _regPoint[3].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_2Y_DUTY] * BASE_RPM_VALUE;
            _regPoint[4].X = (double)_motorParameters.ParameterMap[MotorParameter.POINT_3X_DUTY] / 1024.0 * 100.0;
            if (_regPoint[4].X <= _regPoint[3].X) _regPoint[4].X = _regPoint[3].X;
            _regPoint[4].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_3Y_DUTY] * BASE_RPM_VALUE;
            _regPoint[5].X = (double)_motorParameters.ParameterMap[MotorParameter.POINT_4X_DUTY] / 1024.0 * 100.0;
            if (_regPoint[5].X <= _regPoint[4].X) _regPoint[5].X = _regPoint[4].X;
            _regPoint[5].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_4Y_DUTY] * BASE_RPM_VALUE;
            _regPoint[6].X = (double)_motorParameters.ParameterMap[MotorParameter.POINT_5X_DUTY] / 1024.0 * 100.0;
            if (_regPoint[6].X <= _regPoint[5].X) _regPoint[6].X = _regPoint[5].X;
            _regPoint[6].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_5Y_DUTY] * BASE_RPM_VALUE;
            _regPoint[7].X = 100.0;
            _regPoint[7].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_100Y_DUTY] * BASE_RPM_VALUE;
        }

        private void SetRegisterPlotPoints()
        {
            _regPlotPoint[0].X = 0.0;
            _regPlotPoint[0].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_0YA_DUTY] * BASE_RPM_VALUE;
            _regPlotPoint[1].X = 0.0;
            _regPlotPoint[1].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_0YB_DUTY] * BASE_RPM_VALUE;
            _regPlotPoint[2].X = (double)_motorParameters.ParameterMap[MotorParameter.POINT_1X_DUTY] / 1024.0 * 100.0;
            _regPlotPoint[2].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_1Y_DUTY] * BASE_RPM_VALUE;
            _regPlotPoint[3].X = (double)_motorParameters.ParameterMap[MotorParameter.POINT_2X_DUTY] / 1024.0 * 100.0;
            _regPlotPoint[3].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_2Y_DUTY] * BASE_RPM_VALUE;
            _regPlotPoint[4].X = (double)_motorParameters.ParameterMap[MotorParameter.POINT_3X_DUTY] / 1024.0 * 100.0;
            _regPlotPoint[4].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_3Y_DUTY] * BASE_RPM_VALUE;
            _regPlotPoint[5].X = (double)_motorParameters.ParameterMap[MotorParameter.POINT_4X_DUTY] / 1024.0 * 100.0;
            _regPlotPoint[5].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_4Y_DUTY] * BASE_RPM_VALUE;
            _regPlotPoint[6].X = (double)_motorParameters.ParameterMap[MotorParameter.POINT_5X_DUTY] / 1024.0 * 100.0;
            _regPlotPoint[6].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_5Y_DUTY] * BASE_RPM_VALUE;
            _regPlotPoint[7].X = 100.0;
            _regPlotPoint[7].Y = (double)_motorParameters.ParameterMap[MotorParameter.POINT_100Y_DUTY] * BASE_RPM_VALUE;
        }

        /// <summary>
        /// Snapshots the rpm curves and converts each snapshot to percent calculated duty; the rpm
        /// fields themselves are left as they are.
        /// </summary>
        private void CalcPoints()
        {
            _regPoint.CopyTo(_calcRegPoint, 0);
            _regPlotPoint.CopyTo(_calcRegPlotPoint, 0);
            _calcSweepDown = _sweepDown.ToArray();
            _calcSweepUp = _sweepUp.ToArray();

            GetCalcPoints(ref _calcRegPoint, _regPoint);
            GetCalcPoints(ref _calcRegPlotPoint, _regPlotPoint);
            GetCalcPoints(ref _calcSweepDown, _sweepDown);
            GetCalcPoints(ref _calcSweepUp, _sweepUp);

        }

        /// <summary>
        /// Builds the sweep-down curve from the clamped register points. Register points that share
        /// an X become one vertical step, and any point within the hysteresis width to the right of
        /// that step is folded into it. markedPoints records points already consumed, so later
        /// iterations skip them.
        /// </summary>
        private void SetSweepDownPoints()
        {
            var tempArray = _regPoint.ToList();
            List<Point> markedPoints = new List<Point>();
            _sweepDown.Clear();
            _sweepDown.Add(tempArray[0]);
            for (int i = 1; i < _regPoint.Count(); i++)
            {
                // With hysteresis on, once point i and everything up to point 6 sit at one X above
                // 100 − 1.17, the curve is ended at X 100. The segment into point i is
                // extrapolated there, and the method returns at once, so no later point is added.
                if (_motorParameters.ParameterMap[MotorParameter.PWMIN_DUTY_HYS_SEL] == 1 && i < 6 && tempArray[6].X <= tempArray[i].X && tempArray[i].X > (100.0 - _hysteresis))
                {
                    for (int j = 0; j < tempArray.Count; j++)
                    {
                        markedPoints.Add(tempArray[j]);
                    }
                    double slope = GetSlope(tempArray[i - 1], tempArray[i]);
                    int x = 100;
                    double y = tempArray[i - 1].Y + slope * (x - tempArray[i - 1].X);
                    _sweepDown.Add(new Point(x, y));
                    return;
                }
                else
                {
                    if (!markedPoints.Contains(tempArray[i]))
                    {
                        // With non-negative X values, points 0 and 1 always pass this filter, so
                        // the branch below mostly depends on whether the next point shares X[i].
                        var currentSamePoints = tempArray.Where(x => x.X <= tempArray[i].X).ToList();
                        bool nextPointInTwice = false;
                        if (i == tempArray.Count() - 1)
                        {
                            nextPointInTwice = false;
                        }
                        else
                        {
                            nextPointInTwice = tempArray[i + 1].X > tempArray[i].X;
                        }
                        // Example: A (30, 1000), B (30, 2000) and C (30.5, 2500) at indices 2–4.
                        // At i = 2 the next point shares X, so A is added. The window 30 to 31.17
                        // then holds A, B and C, so (30, 2500) is added, and B and C are marked
                        // and skipped.
                        if (currentSamePoints.Count() > 1 && !nextPointInTwice)
                        {
                            markedPoints.AddRange(currentSamePoints);
                            var nextPoint = currentSamePoints[currentSamePoints.Count() - 1];
                            var lastIndex = tempArray.FindLastIndex(x => x == nextPoint);
                            _sweepDown.Add(tempArray[i]);
                            var nextStartIndex = lastIndex + 1;
                            if (nextStartIndex <= tempArray.Count() - 1)
                            {
                                // Points in the window [X[i], X[i] + hysteresis], except any equal
                                // to the final register point; the new point keeps the window's
                                // first X and takes its last Y.
                                var nextPoints = tempArray.Where(p => tempArray[i].X <= p.X && p.X <= tempArray[i].X + _hysteresis && p != tempArray.Last()).ToList();
                                _sweepDown.Add(new Point(nextPoints.First().X, nextPoints.Last().Y));
                                foreach (var item in nextPoints)
                                {
                                    markedPoints.Add(item);
                                }
                            }
                            else if (lastIndex == tempArray.Count() - 1)
                            {
                                _sweepDown.Add(nextPoint);
                                markedPoints.Add(nextPoint);
                            }
                        }
                        else
                        {
                            _sweepDown.Add(tempArray[i]);
                            markedPoints.Add(tempArray[i]);
                        }
                    }
                }
            }
            // Distinct relies on Point value equality and keeps the first occurrence, so order
            // along the curve is preserved.
            _sweepDown = _sweepDown.Distinct().ToList();
        }

        /// <summary>
        /// Compares each adjacent pair in percent calculated duty. A too-steep segment keeps its
        /// start, gets a point at the end X at the limited height, and the original end is still
        /// added by the next iteration, so the excess becomes a vertical step.
        /// </summary>
        private void SetSlopeLimit()
        {
            List<Point> fixedSD = new List<Point>();
            for (int i = 0; _sweepDown.Count > i; i++)
            {
                if (i + 1 != _sweepDown.Count())
                {
                    var p1 = new Point(_sweepDown[i].X, _sweepDown[i].Y * 100 / (BASE_RPM_VALUE * _maxInputDutyValue));
                    var next = _sweepDown[i + 1];
                    var p2 = new Point(next.X, next.Y * 100 / (BASE_RPM_VALUE * _maxInputDutyValue));
                    double slope = GetSlope(p1, p2);
                    // Example with BASE_RPM_VALUE 10.0: (10 %, 0 rpm) to (12 %, 4096 rpm = 40 %)
                    // has slope 20, so a point at 12 % with 2 × 7.9694 ≈ 15.94 % (about 1632 rpm)
                    // is inserted. Vertical segments and repeated points are left alone.
                    if (Math.Abs(slope) >= _slopeLimit & !double.IsInfinity(slope) & p1 != p2)
                    {
                        var newX = p2.X;
                        int inverse = (slope > 0) ? 1 : -1;
                        double newY = p1.Y + inverse * _slopeLimit * (newX - p1.X);
                        fixedSD.Add(_sweepDown[i]);
                        fixedSD.Add(new Point(newX, newY * BASE_RPM_VALUE * _maxInputDutyValue / 100));

                    }
                    else fixedSD.Add(_sweepDown[i]);

                }
                else fixedSD.Add(_sweepDown[i]);
            }
            _sweepDown = fixedSD.Distinct().ToList();
        }

        /// <summary>
        /// Only runs with hysteresis on. A vertical step that starts at an original register point
        /// is made to jump straight to the last point within the hysteresis window right of it, and
        /// the points it skips over are marked and dropped.
        /// </summary>
        private void SetSweepDownHysPoints()
        {
            if (_motorParameters.ParameterMap[MotorParameter.PWMIN_DUTY_HYS_SEL] != 1) return;
            List<Point> markedPoints = new List<Point>();
            List<Point> tempSD = new List<Point>();
            for (int i = 0; i < _sweepDown.Count() - 1; i++)
            {
                if (markedPoints.Contains(_sweepDown[i]))
                {
                    continue;
                }
                else if (_sweepDown[i].X == _sweepDown[i + 1].X && _regPoint.Any(p => p == _sweepDown[i]))
                {
                    // Last sweep point with X at most X[i] + 1.17, and its last index; the step is
                    // extended to this point's Y.
                    Point pointB4Hys = _sweepDown.FindLast(x => x.X <= _sweepDown[i].X + _hysteresis);
                    int pointB4HysIndex = _sweepDown.FindLastIndex(p => p == pointB4Hys);
                    var afterHysIndex = pointB4HysIndex + 1;
                    // If that window point is itself within the hysteresis width of 0 and at least
                    // index 2, the start is collapsed into two points at X 0: the first Y and the
                    // window point's Y.
                    if (_sweepDown[pointB4HysIndex].X <= _hysteresis && pointB4HysIndex >= 2)
                    {
                        tempSD.Add(new Point(0, _sweepDown[0].Y));
                        tempSD.Add(new Point(0, _sweepDown[pointB4HysIndex].Y));
                        markedPoints.AddRange(_sweepDown.Where(p => _sweepDown.IndexOf(p) <= pointB4HysIndex));
                    }
                    else
                    {
                        if (afterHysIndex <= _sweepDown.Count - 1)
                        {
                            markedPoints.AddRange(_sweepDown.GetRange(i, afterHysIndex - i));
                            double newX = _sweepDown[i].X;
                            double newY = 0;
                            // A step at the very first point is copied as its first three points
                            // unchanged, which needs at least three points in the list.
                            if (i == 0)
                            {
                                tempSD.Add(_sweepDown[i]);
                                tempSD.Add(_sweepDown[i + 1]);
                                tempSD.Add(_sweepDown[i + 2]);
                                markedPoints.Add(_sweepDown[i + 2]);
                            }
                            else
                            {
                                // NewY on the segment ending at point i, taken at X[i], gives Y[i]
                                // when finite. With the earlier example (20, 500), (30, 1000),
                                // (30, 2000), (30.8, 2200), (50, 3000), the result is (30, 1000)
                                // then (30, 2200), and (30, 2000) is dropped.
                                newY = NewY(_sweepDown[i - 1], _sweepDown[i], newX);
                                if (double.IsInfinity(newY)) tempSD.Add(new Point(newX, pointB4Hys.Y));
                                else tempSD.Add(new Point(newX, newY));
                                tempSD.Add(new Point(newX, pointB4Hys.Y));
                            }
                        }
                        else
                        {
                            if (pointB4HysIndex <= _sweepDown.Count - 1)
                            {
                                markedPoints.AddRange(_sweepDown.GetRange(i, pointB4HysIndex - i));
                                double newX = _sweepDown[i].X;
                                double newY = GetSlope(_sweepDown[i - 1], _sweepDown[i]) * (newX - _sweepDown[i].X) + _sweepDown[i].Y;
                                // The extrapolation is taken at X[i] itself, so a finite slope
                                // yields Y[i]. Infinities become the MAX_DUTY register value or 0,
                                // and a NaN is not added.
                                if (double.IsPositiveInfinity(newY)) newY = _motorParameters.ParameterMap[MotorParameter.MAX_DUTY];
                                else if (double.IsNegativeInfinity(newY)) newY = 0;
                                if (!double.IsNaN(newY)) tempSD.Add(new Point(newX, newY));
                                newX = _sweepDown[i].X;
                                newY = _sweepDown[i].Y;
                                tempSD.Add(new Point(newX, newY));
                            }
                        }
                    }
                }
                else tempSD.Add(_sweepDown[i]);
            }
            // The loop stops one short of the end, so the last point is appended here.
            tempSD.Add(new Point(_sweepDown[_sweepDown.Count - 1].X, _sweepDown[_sweepDown.Count - 1].Y));
            _sweepDown = tempSD.Distinct().ToList();
        }

        /// <summary>
        /// With hysteresis on, the sweep-up curve copies sweep down except at qualifying vertical
        /// steps, which are moved right by 1.17 %. Without hysteresis it is an exact copy.
        /// markedSKDPoint holds sweep-down points already consumed; markedPoints holds register
        /// indices that already received a shifted step, so one register position is not shifted
        /// twice.
        /// </summary>
        private void SetSweepUpPoints()
        {
            if (_motorParameters.ParameterMap[MotorParameter.PWMIN_DUTY_HYS_SEL] == 1)
            {
                List<Point> markedSKDPoint = new List<Point>();
                List<int> markedPoints = new List<int>();
                _sweepUp.Clear();
                for (int i = 0; i < _sweepDown.Count() - 1; i++)
                {
                    if (markedSKDPoint.Contains(_sweepDown[i]))
                    {
                        continue;
                    }
                    bool hysExisted = false;
                    if (_regPoint.Any(rp => rp.X <= _sweepDown[i].X))
                    {
                        // hysExisted is true when the last register point at or before X[i] was
                        // already given a shifted step.
                        var rpointHysi = _regPoint.ToList().IndexOf(_regPoint.Last(rp => rp.X <= _sweepDown[i].X));
                        if (markedPoints.Contains(rpointHysi)) hysExisted = true;
                    }
                    bool sweepIsPassOverReg = false;
                    // For a vertical step, and the ascending register X that SetRegisterPoints
                    // produces from point 2 on, minIndex exceeds maxIndex only when two or more
                    // register points sit at that X. A step created by SetSlopeLimit alone
                    // therefore does not qualify.
                    if (_regPoint.Any(rp => rp.X <= _sweepDown[i].X) && _regPoint.Any(rp => rp.X >= _sweepDown[i + 1].X))
                    {
                        var minIndex = _regPoint.ToList().IndexOf(_regPoint.Last(rp => rp.X <= _sweepDown[i].X));
                        var maxIndex = _regPoint.ToList().IndexOf(_regPoint.First(rp => rp.X >= _sweepDown[i + 1].X));
                        if (minIndex > maxIndex) sweepIsPassOverReg = true;
                    }

                    // The step is shifted only if it comes from such a register pair, has not been
                    // shifted yet, and the shifted X stays below 100.
                    if (_sweepDown[i].X == _sweepDown[i + 1].X && !hysExisted && sweepIsPassOverReg && _sweepDown[i].X < (100.0 - _hysteresis))
                    {
                        Point pointB4Hys = _sweepDown.FindLast(x => x.X <= _sweepDown[i].X + _hysteresis);
                        int pointB4HysIndex = _sweepDown.FindLastIndex(p => p == pointB4Hys);
                        var afterHysStartIndex = pointB4HysIndex + 1;
                        if (afterHysStartIndex <= _sweepDown.Count() - 1)
                        {
                            var pointAfterHys = _sweepDown[afterHysStartIndex];
                            markedSKDPoint.AddRange(_sweepDown.GetRange(i, afterHysStartIndex - i));
                            // Continuing the example: the step at 30 moves to 31.17. The lower
                            // segment (20, 500)–(30, 1000), extended there, gives 1058.5, and the
                            // segment (30, 2200)–(50, 3000) gives 2246.8, so sweep up reads (20,
                            // 500), (31.17, 1058.5), (31.17, 2246.8), (50, 3000).
                            double newX = _sweepDown[i].X + _hysteresis;
                            double newY = 0;
                            if (i == 0)
                            {
                                var sDPointB4Hys = _regPoint.ToList().FindLast(x => x.X <= _hysteresis);
                                var regPointIndex = _regPoint.ToList().FindLastIndex(p => p == sDPointB4Hys);
                                // For a step at the first point in table mode 0, the shifted step
                                // is used only when the last register point within the first
                                // hysteresis width has index 3 or more, or point 2 sits at X 0.
                                // Otherwise the next two sweep-down points are copied.
                                if ((regPointIndex >= 3 || _regPoint[2].X == 0) && _motorParameters.ParameterMap[MotorParameter.PWM_TABLE_SELECT] == 0)
                                {
                                    _sweepUp.Add(_sweepDown[0]);
                                    _sweepUp.Add(new Point( newX, _sweepDown[0].Y));
                                    newY = NewY(_sweepDown[1], _sweepDown[2], newX);
                                    _sweepUp.Add(new Point(newX, newY));
                                    markedPoints.Add(_regPoint.ToList().IndexOf(_regPoint.Last(rp => rp.X < newX)));
                                }
                                else
                                {
                                    _sweepUp.Add(_sweepDown[i + 1]);
                                    _sweepUp.Add(_sweepDown[i + 2]);
                                }
                                markedSKDPoint.Add(_sweepDown[i + 1]);
                            }
                            else
                            {

                                // Extends the segment entering the step to the shifted X, falling
                                // back to the step's lower Y when that segment is vertical.
                                newY = NewY(_sweepDown[i - 1], _sweepDown[i], newX);
                                if (double.IsInfinity(newY)) _sweepUp.Add(new Point( newX, _sweepDown[i].Y));
                                else _sweepUp.Add(new Point(newX, newY));

                                // Takes the upper point on the segment leaving the hysteresis
                                // window, or its far end's Y if that segment is vertical.
                                newY = NewY(pointB4Hys, pointAfterHys, newX);
                                if (double.IsInfinity(newY)) _sweepUp.Add(new Point(newX, pointAfterHys.Y));
                                else _sweepUp.Add(new Point(newX, newY));
                                markedPoints.Add(_regPoint.ToList().IndexOf(_regPoint.Last(rp => rp.X < newX)));
                            }
                        }
                        else if (pointB4HysIndex <= _sweepDown.Count - 1)
                        {
                            // No point lies beyond the window: the segment into point i is
                            // extended by the hysteresis width, with infinities replaced by the
                            // MAX_DUTY register value or 0, and then Y[i] is repeated at the
                            // shifted X.
                            markedSKDPoint.AddRange(_sweepDown.GetRange(i, pointB4HysIndex - i));
                            double newX = _sweepDown[i].X + _hysteresis;
                            double newY = GetSlope(_sweepDown[i - 1], _sweepDown[i]) * (newX - _sweepDown[i].X) + _sweepDown[i].Y;
                            if (double.IsPositiveInfinity(newY)) newY = _motorParameters.ParameterMap[MotorParameter.MAX_DUTY];
                            else if (double.IsNegativeInfinity(newY)) newY = 0;
                            _sweepUp.Add(new Point(newX, newY));
                            markedPoints.Add(_regPoint.ToList().IndexOf(_regPoint.Last(rp => rp.X < newX)));
                            newX = _sweepDown[i].X + _hysteresis;
                            newY = _sweepDown[i].Y;
                            _sweepUp.Add(new Point(newX, newY));
                            markedPoints.Add(_regPoint.ToList().IndexOf(_regPoint.Last(rp => rp.X < newX)));
                        }
                    }
                    else _sweepUp.Add(new Point(_sweepDown[i].X, _sweepDown[i].Y));
                }
                _sweepUp.Add(new Point(_sweepDown[_sweepDown.Count() - 1].X, _sweepDown[_sweepDown.Count() - 1].Y));
            }
            else
            {
                _sweepUp.Clear();
                // AddRange copies the Point structs, so later edits to either list do not affect
                // the other.
                _sweepUp.AddRange(_sweepDown);

            }
        }
        /// <summary>
        /// With PWM_POLE_SEL 1, every X is mirrored to 100 − X (30 % becomes 70 %), and each
        /// sequence is reversed so X stays ascending for GetConditionValues.
        /// </summary>
        private void SetPoleSelect()
        {
            if (_motorParameters.ParameterMap[MotorParameter.PWM_POLE_SEL] == 1)
            {
                for (int i = 0; i < _sweepDown.Count(); i++)
                {
                    _sweepDown[i] = new Point(100.0 - _sweepDown[i].X, _sweepDown[i].Y);
                }
                _sweepDown.Reverse();
                for (int i = 0; i < _sweepUp.Count(); i++)
                {
                    _sweepUp[i] = new Point(100.0 - _sweepUp[i].X, _sweepUp[i].Y);
                }
                _sweepUp.Reverse();

                for (int i = 0; i < _regPoint.Count(); i++)
                {
                    _regPoint[i] = new Point(100.0 - _regPoint[i].X, _regPoint[i].Y);
                }
                // Reverse().ToArray() creates new arrays, so the register fields point to new
                // objects after mirroring.
                _regPoint = _regPoint.Reverse().ToArray();

                for (int i = 0; i < _regPlotPoint.Count(); i++)
                {
                    _regPlotPoint[i] = new Point(100.0 - _regPlotPoint[i].X, _regPlotPoint[i].Y);
                }
                _regPlotPoint = _regPlotPoint.Reverse().ToArray();
            }
        }

        /// <summary>
        /// Clamps Y into the range MIN_DUTY × BASE_RPM_VALUE to MAX_DUTY × BASE_RPM_VALUE in two
        /// passes, top then bottom. Each pass walks adjacent pairs, adds both ends, and inserts the
        /// crossing point where a segment passes the cap; Distinct removes the ends shared by
        /// neighbouring pairs.
        /// </summary>
        private void SetCap(ref List<Point> points)
        {
            List<Point> temp = new List<Point>();
            double newX = 0.0;
            double maxCap = (double)_motorParameters.ParameterMap[MotorParameter.MAX_DUTY] * BASE_RPM_VALUE;
            double minCap = (double)_motorParameters.ParameterMap[MotorParameter.MIN_DUTY] * BASE_RPM_VALUE;
            int i = 0;
            for (i = 0; i < points.Count - 1; ++i)
            {
                // Vertical pair: only the offending end is flattened to the cap; no crossing point
                // is needed.
                if (points[i].X == points[i + 1].X && (maxCap < points[i].Y || maxCap < points[i + 1].Y))
                {
                    if (maxCap < points[i].Y) temp.Add(new Point(points[i].X, maxCap));
                    else temp.Add(points[i]);
                    if (maxCap < points[i + 1].Y) temp.Add(new Point(points[i + 1].X, maxCap));
                    else temp.Add(points[i + 1]);
                }
                else if (points[i].Y > points[i + 1].Y && maxCap < points[i].Y)
                {
                    temp.Add(new Point(points[i].X, maxCap));
                    // Falling segment starting above the cap: the crossing X is clamped to the
                    // segment's end X so the curve cannot fold back.
                    newX = NewX(points[i], points[i + 1], maxCap) > points[i + 1].X ? points[i + 1].X : NewX(points[i], points[i + 1], maxCap);
                    temp.Add(new Point(newX, maxCap));
                    if (maxCap < points[i + 1].Y) temp.Add(new Point(points[i + 1].X, maxCap));
                    else temp.Add(points[i + 1]);

                }
                else if (points[i].Y < points[i + 1].Y && maxCap < points[i + 1].Y)
                {
                    if (maxCap < points[i].Y) temp.Add(new Point(points[i].X, maxCap));
                    else temp.Add(points[i]);
                    // Example with cap 3000: (40, 2000) to (60, 4000) has slope 100, so it crosses
                    // at (3000 − 2000) / 100 + 40 = 50. The output is (40, 2000), (50, 3000), (60,
                    // 3000).
                    newX = NewX(points[i], points[i + 1], maxCap) < points[i].X ? points[i].X : NewX(points[i], points[i + 1], maxCap);
                    temp.Add(new Point(newX, maxCap));
                    temp.Add(new Point(points[i + 1].X, maxCap));
                }
                else if (points[i].Y == points[i + 1].Y && maxCap < points[i + 1].Y)
                {
                    temp.Add(new Point(points[i].X, maxCap));
                    temp.Add(new Point(points[i + 1].X, maxCap));
                }
                else
                {
                    temp.Add(points[i]);
                    temp.Add(points[i + 1]);
                }
            }
            points = temp.Distinct().ToList();
            temp.Clear();
            //bottom
            i = 0;
            // Mirror image of the top pass, raising values below the minimum cap with the
            // comparisons reversed.
            for (i = 0; i < points.Count - 1; ++i)
            {
                if (points[i].X == points[i + 1].X && (minCap > points[i].Y || minCap > points[i + 1].Y))
                {
                    if (minCap > points[i].Y) temp.Add(new Point(points[i].X, minCap));
                    else temp.Add(points[i]);
                    if (minCap > points[i + 1].Y) temp.Add(new Point(points[i + 1].X, minCap));
                    else temp.Add(points[i + 1]);
                }
                else if (points[i].Y < points[i + 1].Y && minCap > points[i].Y)
                {
                    temp.Add(new Point(points[i].X, minCap));
                    newX = NewX(points[i], points[i + 1], minCap) > points[i + 1].X ? points[i + 1].X : NewX(points[i], points[i + 1], minCap);
                    temp.Add(new Point(newX, minCap));
                    if (minCap > points[i + 1].Y) temp.Add(new Point(points[i + 1].X, minCap));
                    else temp.Add(points[i + 1]);

                }
                else if (points[i].Y > points[i + 1].Y && minCap > points[i + 1].Y)
                {
                    if (minCap > points[i].Y) temp.Add(new Point(points[i].X, minCap));
                    else temp.Add(points[i]);
                    newX = NewX(points[i], points[i + 1], minCap) < points[i].X ? points[i].X : NewX(points[i], points[i + 1], minCap);
                    temp.Add(new Point(newX, minCap));
                    temp.Add(new Point(points[i + 1].X, minCap));
                }
                else if (points[i].Y == points[i + 1].Y && minCap > points[i + 1].Y)
                {
                    temp.Add(new Point(points[i].X, minCap));
                    temp.Add(new Point(points[i + 1].X, minCap));
                }
                else
                {
                    temp.Add(points[i]);
                    temp.Add(points[i + 1]);
                }
            }
            points = temp.Distinct().ToList();
        }

        /// <summary>
        /// Only in table-select mode 1: POINT_0YA and POINT_0YB are read as off and on duty
        /// positions. Both sweeps are forced to 0 from X 0 up to that position (off for sweep down,
        /// on for sweep up) and rejoin the curve there. Example: POINT_0YA 102 gives an off duty of
        /// 102 / 1024 × 100 = 9.9609375 %.
        /// </summary>
        private void SetOnOffDuty()
        {
            if (_motorParameters.ParameterMap[MotorParameter.PWM_TABLE_SELECT] == 1)
            {
                _regPoint[0] = new Point(((double)_motorParameters.ParameterMap[MotorParameter.POINT_0YA_DUTY] / 1024.0) * 100, 0);
                double OFF_DUTY = _regPoint[0].X;
                _regPoint[1] = new Point(((double)_motorParameters.ParameterMap[MotorParameter.POINT_0YB_DUTY] / 1024.0) * 100, 0);
                double ON_DUTY = _regPoint[1].X;
                Point[] twoPoints = new Point[2];
                // With both positions at 0, the method returns after moving register points 0 and
                // 1, and leaves the sweeps as they are.
                if (_motorParameters.ParameterMap[MotorParameter.POINT_0YA_DUTY] == 0 && _motorParameters.ParameterMap[MotorParameter.POINT_0YB_DUTY] == 0) return;
                // Both helpers exclude register points 0 and 1, which now hold the off/on
                // positions at Y 0 instead of curve points.
                Func<Point, double, bool> checkPointB4Duty = (Point p, double duty) => { return p.X <= duty && p != _regPoint[0] && p != _regPoint[1]; };
                Func<Point, double,double, bool> checkPointAfterAndB4 = (Point p, double cX, double duty) => { return duty < p.X && p.X < cX && p != _regPoint[0] && p != _regPoint[1]; };
                // The first two entries become (0, 0) and (off duty, 0), so the sweep needs at
                // least two points.
                _sweepDown[0] = new Point(0, 0);
                _sweepDown[1] = new Point(OFF_DUTY, 0);
                // A three-point sweep gets an extra point at the off duty, on the line from the
                // last register point at or before it to the third sweep point.
                if (_regPoint.Any(r => checkPointB4Duty(r, OFF_DUTY)) && _sweepDown.Count() == 3)
                    _sweepDown.Insert(2, new Point(OFF_DUTY, NewY(_regPoint.Last(r => checkPointB4Duty(r, OFF_DUTY)), _sweepDown[2], OFF_DUTY)));
                _sweepUp[0] = new Point(0, 0);
                _sweepUp[1] = new Point(ON_DUTY, 0);
                if (_regPoint.Any(r => checkPointB4Duty(r, ON_DUTY)) && _sweepUp.Count() == 3)
                    _sweepUp.Insert(2, new Point(ON_DUTY, NewY(_regPoint.Last(r => checkPointB4Duty(r, ON_DUTY)), _sweepUp[2], ON_DUTY)));
                // Scans from index 2 for the first point that reaches the off duty, removes the
                // points before it, and stops after the first edit; if no case matches, the list
                // is left as it is.
                for (int i = 2; i < _sweepDown.Count() - 1; i++)
                {
                    if (_sweepDown[i].X == OFF_DUTY)
                    {
                        // At a vertical step exactly at the off duty, the lower point is removed
                        // too, so the curve continues from the step's upper point.
                        if (_sweepDown[i].X == _sweepDown[i + 1].X) _sweepDown.RemoveRange(2, i - 2 + 1);
                        else _sweepDown.RemoveRange(2, i - 2);
                        break;
                    }
                    else if (_sweepDown[i].X > OFF_DUTY)
                    {
                        _sweepDown.RemoveRange(2, i - 2);
                        var tempPoint = new Point(0, 0);
                        if (_regPoint.Any(r => checkPointB4Duty(r, OFF_DUTY))) tempPoint = _regPoint.Last(r => checkPointB4Duty(r, OFF_DUTY));
                        else if (_regPoint.Any(r => checkPointAfterAndB4(r, _sweepDown[i].X, OFF_DUTY))) tempPoint = _regPoint.Last(r => checkPointAfterAndB4(r, _sweepDown[i].X, OFF_DUTY));
                        _sweepDown.Insert(2, new Point(OFF_DUTY, NewY(tempPoint, _sweepDown[i], OFF_DUTY)));
                        break;
                    }
                    else if (_sweepDown[i].X < OFF_DUTY && _sweepDown[i + 1].X > OFF_DUTY)
                    {
                        // When a pair straddles the off duty, both the points before it and the
                        // pair's left point are replaced by the interpolated point at the off
                        // duty.
                        twoPoints[0] = _sweepDown[i];
                        twoPoints[1] = _sweepDown[i + 1];
                        _sweepDown.RemoveRange(2, i - 2 + 1);
                        _sweepDown.Insert(2, new Point(OFF_DUTY, NewY(twoPoints[0], twoPoints[1], OFF_DUTY)));
                        break;
                    }
                    else if (_sweepDown[i + 1].X == OFF_DUTY)
                    {
                        _sweepDown.RemoveRange(2, i - 2 + 1);
                        break;
                    }
                }
                // Same trimming for sweep up, using the on duty.
                for (int i = 2; i < _sweepUp.Count() - 1; i++)
                {
                    if (_sweepUp[i].X == ON_DUTY)
                    {
                        if (_sweepUp[i].X == _sweepUp[i + 1].X) _sweepUp.RemoveRange(2, i - 2 + 1);
                        else _sweepUp.RemoveRange(2, i - 2);
                        break;
                    }
                    else if (_sweepUp[i].X > ON_DUTY)
                    {
                        _sweepUp.RemoveRange(2, i - 2);
                        var tempPoint = new Point(0, 0);
                        if (_regPoint.Any(r => checkPointB4Duty(r, ON_DUTY))) tempPoint = _regPoint.Last(r => checkPointB4Duty(r, ON_DUTY));
                        else if (_regPoint.Any(r => checkPointAfterAndB4(r, _sweepUp[i].X, ON_DUTY))) tempPoint = _regPoint.Last(r => checkPointAfterAndB4(r, _sweepUp[i].X, ON_DUTY));
                        _sweepUp.Insert(2, new Point(ON_DUTY, NewY(tempPoint, _sweepUp[i], ON_DUTY)));
                        break;
                    }
                    else if (_sweepUp[i].X < ON_DUTY && _sweepUp[i + 1].X > ON_DUTY)
                    {
                        twoPoints[0] = _sweepUp[i];
                        twoPoints[1] = _sweepUp[i + 1];
                        _sweepUp.RemoveRange(2, i - 2 + 1);
                        _sweepUp.Insert(2, new Point(ON_DUTY, NewY(twoPoints[0], twoPoints[1], ON_DUTY)));
                        break;
                    }
                    else if (_sweepUp[i + 1].X == ON_DUTY)
                    {
                        _sweepUp.RemoveRange(2, i - 2 + 1);
                        break;
                    }
                }
            }
        }
    }
}
