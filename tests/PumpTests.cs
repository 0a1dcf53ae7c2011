/*
 * Tests MdtPump against an in-process pump stub loaded from pump.json, and tests
 * MultiPumpControl's profile files. ReadPump starts a fresh stub per test and writes a temporary
 * local file with one extended FORCE config, so appending and local saving can be checked.
 */
using mdthandler;
using mdthandler.dto;
using mdthandler.dto.commands;
using MdtPumpStub;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace PumpControl.Tests
{
    public class PumpTests
    {
        private static async Task<MdtPump> ReadPump()
        {
            // Port 0 lets the OS choose a free port; the returned address ends in a slash so
            // relative paths resolve under it.
            var address = PumpStub.Start("http://127.0.0.1:0", "pump.json");
            var settingsFilepath = Path.GetTempFileName();
            File.WriteAllText(settingsFilepath, "[{\"Name\":\"FORCE\",\"SourceChannel\":\"PRESSURE\",\"SigMax\":400,\"ValMax\":40}]");
            var pump = new MdtPump("MDT1", address, settingsFilepath);
            // The non-short-circuit & makes both reads run even if the first fails.
            Assert.True(await pump.ReadSettings() & await pump.ReadSamples());
            return pump;
        }

        private static async Task<bool> Put<T>(MdtPump pump, T data)
        {
            return (await pump.HttpClient.PutCommandAsync(new MdtCommand<T>(data))).Item1;
        }

        [Fact]
        public async Task ReadingPumpGivesSettingsAndLiveValues()
        {
            var pump = await ReadPump();

            // Two configs come from the pump and FORCE is appended from the local file, so
            // TEMPERATURE sits at index 1 and FORCE at index 2.
            Assert.Equal("PRESSURE TEMPERATURE FORCE", string.Join(" ", pump.Settings.AnalogSensorConfig.Select(c => c.Name)));
            Assert.True(pump.GetSensorValue("PRESSURE", out var pressure) & pump.GetSensorValues(2, out var raw, out var temperature));
            Assert.Equal((200, 5, 50), (pressure, raw, temperature));
            // Port 1 on loopback is expected to refuse connections, so the read reports false
            // instead of throwing.
            Assert.False(pump.GetSensorValue("MISSING", out _) || await new MdtPump("MDT2", "http://127.0.0.1:1/", "").ReadSettings());
        }

        [Fact]
        public async Task CommandsChangeThePumpOrGiveTheReason()
        {
            var pump = await ReadPump();
            var settings = pump.Settings;
            settings.AlarmConstraints[1].Max = 95;
            settings.VoltageFanControl.MaxTemperature = 75;
            settings.LubeSystem.Duration = 20;
            settings.PumpParameters.MaxFlow = 15;
            settings.AnalogSensorConfig[1].ValMax = 180;

            Assert.True(await Put(pump, new SetAlarmConstraint(settings.AlarmConstraints[1])) & await Put(pump, new SetFanSettings(settings.VoltageFanControl))
                & await Put(pump, new SetGreaserSettings(settings.LubeSystem)) & await Put(pump, new SetPumpParameters(settings.PumpParameters))
                & await Put(pump, new SetSensorConfig(settings.AnalogSensorConfig[1])) & await Put(pump, new SetOutputValue("LUBE_RELAY", 1)));
            // Re-reading fetches fresh objects, so the asserted values show the pump applied the
            // changes; TEMPERATURE's ValMax 180 moves its scaled value from 50 to 80 at the same
            // raw reading.
            Assert.True(await pump.ReadSettings() & await pump.ReadSamples() & pump.GetSensorValue("LUBE_RELAY", out var lubeRelay) & pump.GetSensorValue("TEMPERATURE", out var temperature));
            settings = pump.Settings;
            Assert.Equal((95, 75, 20, 15, 1, 80), (settings.AlarmConstraints[1].Max, settings.VoltageFanControl.MaxTemperature, settings.LubeSystem.Duration,
                settings.PumpParameters.MaxFlow, lubeRelay, temperature));

            // A constraint with no Name matches none stored on the pump, which answers 400, so the
            // reason phrase comes back.
            Assert.Equal((false, "Bad Request"), await pump.HttpClient.PutCommandAsync(new MdtCommand<SetAlarmConstraint>(new(new AlarmConstraint()))));
            Assert.False((await new MdtHttpClient("http://127.0.0.1:1/").PutCommandAsync(new MdtCommand<SetOutputValue>(new("LUBE_RELAY", 1)))).Item1);
        }

        [Fact]
        public async Task ZeroCalibrationIsKeptForExtendedSensor()
        {
            var pump = await ReadPump();
            var force = pump.Settings.AnalogSensorConfig[2];
            pump.GetSensorValue("PRESSURE", out var raw);
            // Zero calibration moves the shifted SigMin onto the current reading: SigMin 0 (absent
            // from the file) and raw 200 give an offset of 200, and that reading now maps to
            // ValMin.
            force.SigMinOffset = raw - force.SigMin;
            Assert.Equal(force.ValMin, force.CalculateValue(raw));
            pump.SaveSettingsToFile();

            Assert.True(await pump.ReadSettings());
            // The reread appends the file's FORCE again at index 2, and with SigMin 0 the saved
            // offset equals raw.
            Assert.Equal(raw, pump.Settings.AnalogSensorConfig[2].SigMinOffset);
        }

        [Fact]
        public void SettingsProfilesLoadTheirPumps()
        {
            var mpc = new MultiPumpControl(new string[0]);
            Assert.Equal(Path.Combine(mpc.GetDefaultSettingsFolder(), "default.json"), mpc.GetSettingsFilepath());

            // A random subfolder means the file is missing at first and SaveSettings must create
            // its folder.
            var arguments = new[] { "SETTINGS:" + Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "line1.json") };
            mpc = new MultiPumpControl(arguments);
            Assert.Empty(mpc.Pumps);
            mpc.Settings.UIPassword = "secret";
            mpc.Settings.Pumps.Add(new PumpEntry { Name = "MDT1", Address = "http://127.0.0.1:5080/" });
            mpc.SaveSettings();

            mpc = new MultiPumpControl(arguments);
            Assert.Equal((arguments[0].Substring(9), "secret", "MDT1"), (mpc.GetSettingsFilepath(), mpc.Settings.UIPassword, mpc.Pumps.Single().Name));
        }
    }
}
