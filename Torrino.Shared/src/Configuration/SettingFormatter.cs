/*
 * Wraps a value in a tag named by the setting's lower-cased text, so Volume with 5 gives
 * <volume>5</volume>.
 */
namespace Torrino.Shared.Configuration
{
    public class SettingFormatter
    {
        public static string FormatSettings(ConfigurationAttribute setting, string value)
        {
            return "<" + setting.ToString().ToLower() + ">" + value + "</" + setting.ToString().ToLower() + ">";
        }
    }
}
