/*
 * Declares loading and saving settings for each profile name, with values passed as a read-only
 * string dictionary.
 */
using System.Collections.Generic;

namespace DradeRen.Core.Settings;

public interface ISettingsStore
{
    SettingsLoadResult Load(string profileName);

    SettingsSaveResult Save(string profileName, IReadOnlyDictionary<string, string> values);
}
