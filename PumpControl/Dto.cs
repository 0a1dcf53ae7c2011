/*
 * Data shapes exchanged with the pump as JSON: Settings groups sensor scaling, alarm limits, two
 * fan controls, lubrication timing and pump limits, and Sample is one reading with its raw and
 * scaled value. MdtPump writes only SensorConfigExtended entries to a pump's local file and reads
 * them back from it; plain SensorConfig entries come from the pump.
 */
using System.Collections.Generic;

namespace mdthandler.dto
{
    public class Settings
    {
        public List<SensorConfig> AnalogSensorConfig { get; set; }
        public List<AlarmConstraint> AlarmConstraints { get; set; }
        public FanControl PwmFanControl { get; set; }
        public FanControl VoltageFanControl { get; set; }
        public LubeSystem LubeSystem { get; set; }
        public PumpParameters PumpParameters { get; set; }
    }

    public class SensorConfig
    {
        public int IpcId { get; set; }
        public string Name { get; set; }
        public double SigMin { get; set; }
        public double SigMax { get; set; }
        public double SigMinOffset { get; set; }
        public double SigMaxOffset { get; set; }
        public double ValMin { get; set; }
        public double ValMax { get; set; }

        /// <summary>
        /// Shifts both ends of the signal range by their offsets, then interpolates linearly; e.g.
        /// SigMin 0, SigMax 400, ValMin 0, ValMax 40 and raw 200 give 20. Equal shifted ends make
        /// the double division yield Infinity or NaN instead of throwing.
        /// </summary>
        public double CalculateValue(double raw)
        {
            var sigMin = SigMin + SigMinOffset;
            var sigMax = SigMax + SigMaxOffset;
            return ValMin + (raw - sigMin) * (ValMax - ValMin) / (sigMax - sigMin);
        }
    }

    public class SensorConfigExtended : SensorConfig
    {
        public string SourceChannel { get; set; }
    }

    public class AlarmConstraint
    {
        public string Name { get; set; }
        public double Min { get; set; }
        public double Max { get; set; }
    }

    public class FanControl
    {
        public string Name { get; set; }
        public double MinTemperature { get; set; }
        public double MaxTemperature { get; set; }
    }

    public class LubeSystem
    {
        public int Interval { get; set; }
        public int Duration { get; set; }
    }

    public class PumpParameters
    {
        public double MaxPressure { get; set; }
        public double MaxFlow { get; set; }
    }

    public class Sample
    {
        public string Sensor { get; set; }
        public int IpcId { get; set; }
        public double Raw { get; set; }
        public double Value { get; set; }
    }
}
