using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GDF
{
    /// <summary>
    /// Named values kept in one JSON file per name, Data/{name}.json. A Get of a key that was never
    /// set throws, so callers set defaults first.
    /// </summary>
    public class DataBase
    {
        Dictionary<string, object> values = new Dictionary<string, object>();
        string file;

        /// <summary>
        /// A store for the given name; nothing is read until Load.
        /// </summary>
        public DataBase(string name)
        {
            file = "Data/" + name + ".json";
        }

        /// <summary>
        /// Whether the file of this name exists.
        /// </summary>
        public bool ExistsOnHD()
        {
            return File.Exists(file);
        }

        /// <summary>
        /// Reads the values from the file, replacing those in memory.
        /// </summary>
        public void Load()
        {
            values = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file));
        }

        /// <summary>
        /// Writes the values to the file.
        /// </summary>
        public void Save()
        {
            File.WriteAllText(file, JsonConvert.SerializeObject(values));
        }

        /// <summary>
        /// Sets a bool value.
        /// </summary>
        public void SetBool(string key, bool value) { values[key] = value; }

        /// <summary>
        /// Sets an int value.
        /// </summary>
        public void SetInt(string key, int value) { values[key] = value; }

        /// <summary>
        /// Sets a string value.
        /// </summary>
        public void SetString(string key, string value) { values[key] = value; }

        /// <summary>
        /// Gets a bool value.
        /// </summary>
        public bool GetBool(string key) { return Convert.ToBoolean(values[key]); }

        /// <summary>
        /// Gets an int value.
        /// </summary>
        public int GetInt(string key) { return Convert.ToInt32(values[key]); }

        /// <summary>
        /// Gets a string value.
        /// </summary>
        public string GetString(string key) { return Convert.ToString(values[key]); }
    }
}
