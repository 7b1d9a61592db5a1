// Replacement for SharpConfig (not served by NuGet): sections of named settings, created when first indexed,
// saved and loaded in a binary format of its own.
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace SharpConfig
{
    public class Configuration
    {
        const string Magic = "ElrilorCfg1";
        readonly Dictionary<string, Section> sections = new Dictionary<string, Section>();

        public Section this[string name]
        {
            get
            {
                lock (sections)
                {
                    if (!sections.TryGetValue(name, out var section))
                        sections[name] = section = new Section();
                    return section;
                }
            }
        }

        public static Configuration LoadFromBinaryFile(string path)
        {
            var config = new Configuration();
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                if (reader.ReadString() != Magic)
                    throw new InvalidDataException(path + " is not a configuration file");
                for (int s = reader.ReadInt32(); s > 0; s--)
                {
                    var section = config[reader.ReadString()];
                    for (int n = reader.ReadInt32(); n > 0; n--)
                        section[reader.ReadString()].StringValue = reader.ReadString();
                }
            }
            return config;
        }

        public void SaveToBinaryFile(string path)
        {
            var buffer = new MemoryStream();
            using (var writer = new BinaryWriter(buffer))
            {
                lock (sections)
                {
                    writer.Write(Magic);
                    writer.Write(sections.Count);
                    foreach (var section in sections)
                    {
                        writer.Write(section.Key);
                        section.Value.Write(writer);
                    }
                }
            }
            File.WriteAllBytes(path, buffer.ToArray());
        }
    }

    public class Section
    {
        readonly Dictionary<string, Setting> settings = new Dictionary<string, Setting>();

        public Setting this[string name]
        {
            get
            {
                lock (settings)
                {
                    if (!settings.TryGetValue(name, out var setting))
                        settings[name] = setting = new Setting();
                    return setting;
                }
            }
        }

        public bool Contains(string name)
        {
            lock (settings)
                return settings.ContainsKey(name);
        }

        internal void Write(BinaryWriter writer)
        {
            lock (settings)
            {
                writer.Write(settings.Count);
                foreach (var setting in settings)
                {
                    writer.Write(setting.Key);
                    writer.Write(setting.Value.StringValue);
                }
            }
        }
    }

    public class Setting
    {
        public string StringValue { get; set; } = "";
        public int IntValue { get => int.Parse(StringValue, CultureInfo.InvariantCulture); set => StringValue = value.ToString(CultureInfo.InvariantCulture); }
        public float FloatValue { get => float.Parse(StringValue, CultureInfo.InvariantCulture); set => StringValue = value.ToString("R", CultureInfo.InvariantCulture); }
        public bool BoolValue { get => bool.Parse(StringValue); set => StringValue = value.ToString(); }
    }
}
