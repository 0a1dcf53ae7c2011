// Stand-in for the MDT pump controller (a device): its HTTP interface on loopback, the pump's state kept in memory.
using mdthandler.dto;
using mdthandler.dto.commands;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;

namespace MdtPumpStub
{
    public class PumpStub
    {
        private Settings settings;
        private List<Sample> samples;

        public static void Main(string[] args)
        {
            Start(args[0], args[1]);
            Thread.Sleep(Timeout.Infinite);
        }

        public static string Start(string url, string stateFilepath)
        {
            var state = JsonNode.Parse(File.ReadAllText(stateFilepath));
            var stub = new PumpStub { settings = state["Settings"].Deserialize<Settings>(), samples = state["Samples"].Deserialize<List<Sample>>() };
            var app = WebApplication.Create();
            app.MapGet("/settings", () => stub.settings);
            app.MapGet("/samples", () => stub.samples.Select(s => { s.Value = stub.settings.AnalogSensorConfig.Find(c => c.IpcId == s.IpcId)?.CalculateValue(s.Raw) ?? s.Raw; return s; }));
            app.MapPut("/command", (JsonNode command) => stub.Apply(command) ? Results.Ok("OK") : Results.BadRequest());
            app.Urls.Add(url);
            app.StartAsync().Wait();
            return app.Urls.First() + "/";
        }

        private bool Apply(JsonNode command)
        {
            T Data<T>() => command["data"].Deserialize<T>(JsonSerializerOptions.Web);
            switch ((string)command["command"])
            {
                case nameof(SetOutputValue):
                    var output = Data<SetOutputValue>();
                    var sample = samples.Find(s => s.Sensor == output.Name);
                    if (sample != null) sample.Raw = output.Value;
                    return sample != null;
                case nameof(SetAlarmConstraint):
                    return Replace(settings.AlarmConstraints, Data<SetAlarmConstraint>().AlarmConstraint, a => a.Name);
                case nameof(SetSensorConfig):
                    return Replace(settings.AnalogSensorConfig, Data<SetSensorConfig>().SensorConfig, c => c.IpcId);
                case nameof(SetFanSettings):
                    var fan = Data<SetFanSettings>().FanControl;
                    if (fan.Name == settings.PwmFanControl.Name) settings.PwmFanControl = fan;
                    else if (fan.Name == settings.VoltageFanControl.Name) settings.VoltageFanControl = fan;
                    else return false;
                    return true;
                case nameof(SetGreaserSettings):
                    settings.LubeSystem = Data<SetGreaserSettings>().LubeSystem;
                    return true;
                case nameof(SetPumpParameters):
                    settings.PumpParameters = Data<SetPumpParameters>().PumpParameters;
                    return true;
            }
            return false;
        }

        private static bool Replace<T>(List<T> items, T item, Func<T, object> key)
        {
            var index = items.FindIndex(i => key(i).Equals(key(item)));
            if (index >= 0) items[index] = item;
            return index >= 0;
        }
    }
}
