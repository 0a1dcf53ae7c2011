/*
 * Wraps a payload record for the pump's command endpoint: Command is set to the payload's simple
 * type name, such as SetFanSettings, and Data holds the record; each record below is one payload.
 */
using mdthandler.dto;

namespace mdthandler.dto.commands
{
    public class MdtCommand<T>
    {
        public MdtCommand(T data)
        {
            Data = data;
        }

        public string Command { get; } = typeof(T).Name;
        public T Data { get; }
    }

    public record SetOutputValue(string Name, int Value);
    public record SetAlarmConstraint(AlarmConstraint AlarmConstraint);
    public record SetFanSettings(FanControl FanControl);
    public record SetGreaserSettings(LubeSystem LubeSystem);
    public record SetPumpParameters(PumpParameters PumpParameters);
    public record SetSensorConfig(SensorConfig SensorConfig);
}
