/*
 * Loads a profile of pumps from JSON, from default.json in the user's application data folder
 * unless a SETTINGS: argument names another file, and builds one MdtPump per entry. Each pump's
 * local sensor file is <name>.pump in the default folder whatever profile is used, so profiles
 * that share a pump name share that file.
 */
using mdthandler;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace PumpControl
{
    public class PumpEntry
    {
        public string Name { get; set; }
        public string Address { get; set; }
    }

    public class MultiPumpControlSettings
    {
        public string UIPassword { get; set; }
        public List<PumpEntry> Pumps { get; set; } = new List<PumpEntry>();
    }

    public class MultiPumpControl
    {
        public MultiPumpControl(string[] args)
        {
            // With several SETTINGS: arguments, the last one wins.
            foreach (var arg in args.Where(a => a.StartsWith("SETTINGS:")))
                AlternativeSettingsFilepath = arg.Substring("SETTINGS:".Length);
            // A missing file keeps the empty default, which gives no pumps.
            if (File.Exists(GetSettingsFilepath()))
                Settings = JsonSerializer.Deserialize<MultiPumpControlSettings>(File.ReadAllText(GetSettingsFilepath()));
            // Built once from the loaded entries; pumps added to Settings later appear only in a
            // new instance.
            Pumps = Settings.Pumps.Select(p => new MdtPump(p.Name, p.Address, Path.Combine(GetDefaultSettingsFolder(), p.Name + ".pump"))).ToList();
        }

        public string AlternativeSettingsFilepath { get; set; }
        public MultiPumpControlSettings Settings { get; } = new MultiPumpControlSettings();
        public List<MdtPump> Pumps { get; }

        public string GetDefaultSettingsFolder()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MultiPumpControl");
        }

        public string GetSettingsFilepath()
        {
            return AlternativeSettingsFilepath ?? Path.Combine(GetDefaultSettingsFolder(), "default.json");
        }

        public void SaveSettings()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(GetSettingsFilepath()));
            File.WriteAllText(GetSettingsFilepath(), JsonSerializer.Serialize(Settings));
        }
    }
}
