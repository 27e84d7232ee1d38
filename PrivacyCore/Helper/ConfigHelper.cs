using PrivacyCore.Models.Constants;
using System;
using System.Collections.Generic;
using System.Data.SQLite;

namespace PrivacyCore.Helper
{
    /// <summary>
    /// Key/value settings in the Config table of the product's database.
    /// </summary>
    public class ConfigHelper
    {
        /// <summary>
        /// Null when the key is missing or the database cannot be read.
        /// </summary>
        public string GetValue(string key)
        {
            GetValues(new[] { key }).TryGetValue(key, out string value);
            return value;
        }

        /// <summary>
        /// Every key asked for is in the result, null where it has no value.
        /// </summary>
        public Dictionary<string, string> GetValues(string[] keys)
        {
            var values = new Dictionary<string, string>();
            foreach (var key in keys)
                values[key] = null;
            try
            {
                using (var connection = DBHelper.Open())
                using (var command = new SQLiteCommand("SELECT Value FROM Config WHERE Key = @key", connection))
                {
                    var parameter = command.Parameters.Add("@key", System.Data.DbType.String);
                    foreach (var key in keys)
                    {
                        parameter.Value = key;
                        values[key] = command.ExecuteScalar() as string;
                    }
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
            return values;
        }

        public void UpdateValueByKey(string key, string value)
        {
            try
            {
                using (var connection = DBHelper.Open())
                using (var command = new SQLiteCommand("INSERT OR REPLACE INTO Config (Key, Value) VALUES (@key, @value)", connection))
                {
                    command.Parameters.AddWithValue("@key", key);
                    command.Parameters.AddWithValue("@value", value);
                    command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                PrivacyCore.Instance.LogHelper.Logger.Error(ex);
            }
        }

        /// <summary>
        /// Copies the epochs of the licence events from the registry into the config table.
        /// </summary>
        public void UpdateEpochData()
        {
            foreach (var key in new[] { IPMConfig.epochAtInstall, IPMConfig.epochAtLicenseActivate, IPMConfig.epochAtLicenseDisabled, IPMConfig.epochAtPreAuthActivate })
            {
                var value = PrivacyCore.Instance.RegistryHelper.GetHKCUKeyValue(key);
                if (value != null)
                    UpdateValueByKey(key, value.String());
            }
        }
    }
}
