/*
 * Keeps the save game as a map from key to a value tagged with its BinaryTypes kind. The map is
 * loaded lazily from one file the first time anything goes through Values, and Save writes the
 * whole map back. Every getter, setter and delete goes through Values, so whichever member runs
 * first triggers the load. Backup calls Save and then copies the file. The file holds a count,
 * then for each entry the key, a type byte and the value in that type's BinaryWriter form; byte
 * arrays carry a length prefix, where -1 marks null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

namespace JALVIVIK
{
    /// <summary>
    /// The type each stored value was last written with.
    /// </summary>
    public enum BinaryTypes
    {
        /// <summary>
        /// Each member's number is the byte written to the file, so reordering or inserting members
        /// changes how existing save files are read.
        /// </summary>
        Int,
        Float,
        Double,
        String,
        ByteArray
    }

    /// <summary>
    /// Typed key/value store of the save game. Values live in memory; Save writes them all to one
    /// binary file under Application.persistentDataPath, and Backup copies that file aside.
    /// </summary>
    public class SaveManager
    {
        private const string FileName = "savegame.dat";

        /// <summary>
        /// disableLoad only has an effect before the first access through Values. disableSave makes
        /// Save write nothing, although Backup still copies a file that already exists.
        /// </summary>
        public bool disableLoad;
        public bool disableSave;

        /// <summary>
        /// Each entry pairs the tag the value was set with and the boxed value; the tag, not the
        /// value's runtime type, chooses how the value is encoded in the file.
        /// </summary>
        private readonly Dictionary<string, KeyValuePair<BinaryTypes, object>> values = new Dictionary<string, KeyValuePair<BinaryTypes, object>>();
        private bool loaded;

        private static string FilePath
        {
            get { return Path.Combine(Application.persistentDataPath, FileName); }
        }

        /// <summary>
        /// The file is read on first use, so a later disableLoad set by the owner is honoured.
        /// </summary>
        private Dictionary<string, KeyValuePair<BinaryTypes, object>> Values
        {
            get
            {
                if (!loaded)
                {
                    // loaded is set before Load runs, so a Load that throws is never retried, and
                    // the store carries on with whatever entries were read before the failure.
                    loaded = true;
                    if (!disableLoad)
                    {
                        Load();
                    }
                }
                return values;
            }
        }

        private void Load()
        {
            values.Clear();
            if (!File.Exists(FilePath))
            {
                return;
            }
            using (var reader = new BinaryReader(File.OpenRead(FilePath), Encoding.UTF8))
            {
                // The count and the entries follow the layout Save writes; a file that ends early
                // makes the reader throw, and nothing here catches it.
                int count = reader.ReadInt32();
                for (int i = 0; i < count; i++)
                {
                    string key = reader.ReadString();
                    var type = (BinaryTypes)reader.ReadByte();
                    object value;
                    switch (type)
                    {
                        case BinaryTypes.Int: value = reader.ReadInt32(); break;
                        case BinaryTypes.Float: value = reader.ReadSingle(); break;
                        case BinaryTypes.Double: value = reader.ReadDouble(); break;
                        case BinaryTypes.String: value = reader.ReadString(); break;
                        // Every tag not listed above, including ByteArray and any unknown byte,
                        // reads a length first; -1, which Save writes for null, gives a null
                        // array.
                        default:
                            int length = reader.ReadInt32();
                            value = length < 0 ? null : reader.ReadBytes(length);
                            break;
                    }
                    values[key] = new KeyValuePair<BinaryTypes, object>(type, value);
                }
            }
        }

        public void Save()
        {
            if (disableSave)
            {
                return;
            }
            // CreateDirectory does nothing when the folder already exists, and File.Create
            // overwrites an existing file.
            Directory.CreateDirectory(Application.persistentDataPath);
            using (var writer = new BinaryWriter(File.Create(FilePath), Encoding.UTF8))
            {
                // Reading Values here loads the file first if nothing has touched the store yet,
                // so a store that was never read is written back unchanged rather than emptied,
                // unless disableLoad is set.
                writer.Write(Values.Count);
                foreach (var item in Values)
                {
                    writer.Write(item.Key);
                    writer.Write((byte)item.Value.Key);
                    switch (item.Value.Key)
                    {
                        // These casts rely on each value having the type its tag names; Set is
                        // private, and only the typed setters call it, which keeps that true.
                        case BinaryTypes.Int: writer.Write((int)item.Value.Value); break;
                        case BinaryTypes.Float: writer.Write((float)item.Value.Value); break;
                        case BinaryTypes.Double: writer.Write((double)item.Value.Value); break;
                        // SetString stores "" in place of null, so this write never receives a
                        // null string.
                        case BinaryTypes.String: writer.Write((string)item.Value.Value); break;
                        default:
                            var bytes = (byte[])item.Value.Value;
                            // Example: a 3-byte array is written as the int 3 followed by its
                            // three bytes; a null array is written as the int -1 and nothing more.
                            writer.Write(bytes == null ? -1 : bytes.Length);
                            if (bytes != null)
                            {
                                writer.Write(bytes);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Saves the store as it is now, then copies the file to one named with the suffix (for
        /// example savegame.dat.v9), so the data of that version can be restored by hand.
        /// </summary>
        public void Backup(string suffix, int version)
        {
            // Saving first makes the copy hold the current in-memory values; the third argument to
            // File.Copy overwrites an earlier backup with the same suffix.
            Save();
            if (File.Exists(FilePath))
            {
                File.Copy(FilePath, FilePath + suffix, true);
                Debug.Log(string.Format("Save backed up before upgrading from version {0}", version));
            }
        }

        public bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        public BinaryTypes GetTypeOfKey(string key)
        {
            // A missing key makes the dictionary indexer throw KeyNotFoundException; check HasKey
            // first.
            return Values[key].Key;
        }

        public void DeleteKey(string key)
        {
            Values.Remove(key);
        }

        public void DeleteAll()
        {
            // This clears memory only; the file changes on the next Save.
            Values.Clear();
        }

        public void DeleteAllWithPrefix(string prefix)
        {
            // Matching keys are collected first and removed after the loop, so the dictionary is
            // not changed while it is being enumerated.
            var keys = new List<string>();
            foreach (string key in Values.Keys)
            {
                // Ordinal comparison matches characters exactly and case-sensitively, whatever the
                // culture; an empty prefix matches every key.
                if (key.StartsWith(prefix, StringComparison.Ordinal))
                {
                    keys.Add(key);
                }
            }
            foreach (string key in keys)
            {
                Values.Remove(key);
            }
        }

        private T Get<T>(string key, T defaultValue)
        {
            KeyValuePair<BinaryTypes, object> item;
            // A key stored under another type gives defaultValue instead of throwing. For example,
            // GetFloat on a key set with SetInt returns the default, because a boxed int is not a
            // float. A null byte array also fails the is test and gives the default.
            if (Values.TryGetValue(key, out item) && item.Value is T)
            {
                return (T)item.Value;
            }
            return defaultValue;
        }

        private void Set(string key, BinaryTypes type, object value)
        {
            // Setting an existing key replaces both the value and its tag, so a key can change
            // type between saves.
            Values[key] = new KeyValuePair<BinaryTypes, object>(type, value);
        }

        public int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
        public double GetDouble(string key, double defaultValue = 0.0) { return Get(key, defaultValue); }
        public string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public byte[] GetByteArray(string key, byte[] defaultValue = null) { return Get(key, defaultValue); }

        public void SetInt(string key, int value) { Set(key, BinaryTypes.Int, value); }
        public void SetFloat(string key, float value) { Set(key, BinaryTypes.Float, value); }
        public void SetDouble(string key, double value) { Set(key, BinaryTypes.Double, value); }
        public void SetString(string key, string value) { Set(key, BinaryTypes.String, value ?? ""); }
        public void SetByteArray(string key, byte[] value) { Set(key, BinaryTypes.ByteArray, value); }
    }
}
