/*
 * Exposes the live settings object, plus reading it from a file, writing it to a file and updating
 * it from a copy.
 */
namespace EvneLia.Helpers
{
    public interface IAppSettingsHandler
    {
        public IAppSettings SettingsData { get; set; }

        public void WriteSettingsToFile();

        public void ReadSettingsFromFile();

        public bool UpdateSettings(IAppSettings appSettingsCopy);
    }
}
