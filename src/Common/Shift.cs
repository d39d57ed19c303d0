using System;

namespace Common
{
    /// <summary>
    /// A visit's time in one day: its step type, start time and length in steps. Two shifts with
    /// the same step, start and length are equal.
    /// </summary>
    public class Shift
    {
        public Shift(StepType.Type step, TimeSpan start, uint length)
        {
            Step = step;
            StartTime = start;
            Length = length;
        }

        public StepType.Type Step { get; private set; }
        public TimeSpan StartTime { get; private set; }
        public uint Length { get; set; }

        public TimeSpan EndTime
        {
            get { return StartTime + new TimeSpan(StepType.Steps[Step].Time.Ticks * Length); }
        }

        /// <summary>
        /// The step, start and length: the same text for equal shifts.
        /// </summary>
        public string Info
        {
            get { return string.Format("{0}:{1}:{2}", (int)Step, StartTime, Length); }
        }

        public string IntervalInfo
        {
            get { return DTime.ToPM_AM_Time(StartTime) + " - " + DTime.ToPM_AM_Time(EndTime); }
        }

        public Shift Copy
        {
            get { return new Shift(Step, StartTime, Length); }
        }

        /// <summary>
        /// True when the two shifts overlap; shifts that only touch do not.
        /// </summary>
        public static bool Conflicted(Shift a, Shift b)
        {
            return a.StartTime < b.EndTime && b.StartTime < a.EndTime;
        }

        public override bool Equals(object obj)
        {
            Shift s = obj as Shift;
            return s != null && s.Info == Info;
        }

        public override int GetHashCode()
        {
            return Info.GetHashCode();
        }

        public static bool operator ==(Shift a, Shift b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(Shift a, Shift b)
        {
            return !(a == b);
        }
    }

    public interface IVisit
    {
        DateTime GetDate();
        Shift GetShift();
    }

    /// <summary>
    /// The program a PCS visit is made under.
    /// </summary>
    public enum PCSSubType
    {
        SELRABEX = 0,
        EPSS = 1,
    }
}
