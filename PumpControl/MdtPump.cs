/*
 * Holds one pump's state: Settings fetched from the pump plus extended sensor configs from a local
 * file, and the latest samples that the lookups search. Settings is null until ReadSettings
 * succeeds, so SaveSettingsToFile needs a successful read first; it writes only the extended
 * configs, which the next ReadSettings appends again.
 */
using mdthandler.dto;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace mdthandler
{
    public class MdtPump
    {
        private string settingsFilepath;
        private List<Sample> samples = new List<Sample>();

        public MdtPump(string name, string address, string settingsFilepath)
        {
            Name = name;
            HttpClient = new MdtHttpClient(address);
            this.settingsFilepath = settingsFilepath;
        }

        public string Name { get; }
        public MdtHttpClient HttpClient { get; }
        public Settings Settings { get; private set; }

        public async Task<bool> ReadSettings()
        {
            var settings = await HttpClient.GetAsync<Settings>("settings");
            if (settings == null) return false;
            // On a failed fetch the previous Settings stay and the file is not read; file entries
            // are appended after the pump's own configs rather than matched to them.
            if (File.Exists(settingsFilepath))
                settings.AnalogSensorConfig.AddRange(JsonSerializer.Deserialize<List<SensorConfigExtended>>(File.ReadAllText(settingsFilepath)));
            Settings = settings;
            return true;
        }

        public async Task<bool> ReadSamples()
        {
            var snapshot = await HttpClient.GetAsync<List<Sample>>("samples");
            // A failed fetch clears the list, so lookups miss until the next good read, while the
            // result still reports the failure.
            samples = snapshot ?? new List<Sample>();
            return snapshot != null;
        }

        public List<Sample> GetSamplesSnapshot()
        {
            return samples;
        }

        public bool GetSensorValue(string sensor, out double value)
        {
            var sample = samples.Find(s => s.Sensor == sensor);
            value = sample?.Value ?? 0;
            return sample != null;
        }

        public bool GetSensorValues(int ipcId, out double raw, out double value)
        {
            var sample = samples.Find(s => s.IpcId == ipcId);
            raw = sample?.Raw ?? 0;
            value = sample?.Value ?? 0;
            return sample != null;
        }

        public void SaveSettingsToFile()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(settingsFilepath));
            File.WriteAllText(settingsFilepath, JsonSerializer.Serialize(Settings.AnalogSensorConfig.OfType<SensorConfigExtended>()));
        }
    }
}
