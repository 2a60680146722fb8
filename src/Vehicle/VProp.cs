/*
 * Stores named values of six kinds in a dictionary and keeps a separate list of the keys in the
 * order they were first set. Serialize turns the values into bytes and Deserialize reads them
 * back; ToString gives text lines instead. Every setter goes through Set, which appends a key to
 * order only the first time it appears, so a later write changes a value but not its position.
 * Serialize and ToString both walk order, so their output follows first-insertion order.
 * GetColorFromString reads back the colour text that ToString writes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using UnityEngine;

namespace JALVIVIK.Vehicle
{
    /// <summary>
    /// Typed key/value properties of a part, a parking place or a result. Serialize gives the
    /// bytes that are saved; ToString gives the older "key=value" text lines.
    /// </summary>
    public class VProp
    {
        /// <summary>
        /// The numbers of these members are written into the serialized bytes, so their order must
        /// stay as it is for saved data to read back.
        /// </summary>
        private enum PropType : byte
        {
            Int,
            Float,
            Double,
            Bool,
            String,
            Color
        }

        private readonly Dictionary<string, object> props = new Dictionary<string, object>();
        /// <summary>
        /// order and props always hold the same keys: Set adds to both, Deserialize clears both,
        /// and no key is ever removed from only one of them.
        /// </summary>
        private readonly List<string> order = new List<string>();

        private void Set(string key, object value)
        {
            if (!props.ContainsKey(key))
            {
                order.Add(key);
            }
            props[key] = value;
        }

        private T Get<T>(string key, T defaultValue)
        {
            object value;
            // A missing key, or a value of another type, gives defaultValue. For example, GetFloat
            // on a key set with SetInt returns the default, because a boxed int is not a float.
            if (props.TryGetValue(key, out value) && value is T)
            {
                return (T)value;
            }
            return defaultValue;
        }

        public void SetInt(string key, int value) { Set(key, value); }
        public void SetFloat(string key, float value) { Set(key, value); }
        public void SetDouble(string key, double value) { Set(key, value); }
        public void SetBool(string key, bool value) { Set(key, value); }
        /// <summary>
        /// null is stored as "", so every stored value is non-null.
        /// </summary>
        public void SetString(string key, string value) { Set(key, value ?? ""); }
        public void SetColor(string key, Color value) { Set(key, value); }

        public int GetInt(string key, int defaultValue) { return Get(key, defaultValue); }
        public float GetFloat(string key, float defaultValue) { return Get(key, defaultValue); }
        public double GetDouble(string key, double defaultValue) { return Get(key, defaultValue); }
        public bool GetBool(string key, bool defaultValue) { return Get(key, defaultValue); }
        public string GetString(string key, string defaultValue) { return Get(key, defaultValue); }
        public Color GetColor(string key, Color defaultValue) { return Get(key, defaultValue); }

        public byte[] Serialize()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                // Layout: an int count, then for each key the key string, a PropType byte and the
                // value; a Color is written as four floats in the order r, g, b, a.
                writer.Write(order.Count);
                foreach (string key in order)
                {
                    object value = props[key];
                    writer.Write(key);
                    // The type checks run in this order, and anything unmatched is written as a
                    // string; because the setters store only these six kinds, that value is always
                    // a string.
                    if (value is int)
                    {
                        writer.Write((byte)PropType.Int);
                        writer.Write((int)value);
                    }
                    else if (value is float)
                    {
                        writer.Write((byte)PropType.Float);
                        writer.Write((float)value);
                    }
                    else if (value is double)
                    {
                        writer.Write((byte)PropType.Double);
                        writer.Write((double)value);
                    }
                    else if (value is bool)
                    {
                        writer.Write((byte)PropType.Bool);
                        writer.Write((bool)value);
                    }
                    else if (value is Color)
                    {
                        var color = (Color)value;
                        writer.Write((byte)PropType.Color);
                        writer.Write(color.r);
                        writer.Write(color.g);
                        writer.Write(color.b);
                        writer.Write(color.a);
                    }
                    else
                    {
                        writer.Write((byte)PropType.String);
                        writer.Write((string)value);
                    }
                }
                // Flush pushes any buffered bytes into the stream before ToArray copies it.
                writer.Flush();
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Replaces the properties with those in data; false when there is no data.
        /// </summary>
        public bool Deserialize(byte[] data)
        {
            // Clearing first means that even a false return leaves the object empty rather than
            // holding its old values.
            props.Clear();
            order.Clear();
            if (data == null || data.Length == 0)
            {
                return false;
            }
            using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
            {
                int count = reader.ReadInt32();
                // Calling Set while reading rebuilds order in the stored sequence, so
                // deserializing Serialize output restores the same key order. A key that appears
                // twice keeps its first position and its last value.
                for (int i = 0; i < count; i++)
                {
                    string key = reader.ReadString();
                    switch ((PropType)reader.ReadByte())
                    {
                        case PropType.Int: Set(key, reader.ReadInt32()); break;
                        case PropType.Float: Set(key, reader.ReadSingle()); break;
                        case PropType.Double: Set(key, reader.ReadDouble()); break;
                        case PropType.Bool: Set(key, reader.ReadBoolean()); break;
                        case PropType.Color: Set(key, new Color(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle())); break;
                        case PropType.String: Set(key, reader.ReadString()); break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads a colour written as "RGBA(r, g, b, a)", the text form of a Color.
        /// </summary>
        public static Color GetColorFromString(string text)
        {
            // Example: "RGBA(0.100, 0.200, 0.300, 1.000)" loses "RGBA(" and ")" and splits into
            // four numbers, giving Color(0.1, 0.2, 0.3, 1). With fewer parts, the missing channels
            // stay 0 and alpha stays 1; parts beyond four are ignored; text that is not a number
            // makes float.Parse throw.
            string[] parts = text.Trim().Replace("RGBA(", "").Replace(")", "").Split(',');
            var values = new float[] { 0f, 0f, 0f, 1f };
            for (int i = 0; i < parts.Length && i < 4; i++)
            {
                // The invariant culture reads '.' as the decimal separator whatever the device
                // locale.
                values[i] = float.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
            }
            return new Color(values[0], values[1], values[2], values[3]);
        }

        public override string ToString()
        {
            var text = new StringBuilder();
            foreach (string key in order)
            {
                object value = props[key];
                string valueText;
                if (value is Color)
                {
                    var color = (Color)value;
                    // Three decimals in the invariant culture give text such as "RGBA(1.000,
                    // 0.500, 0.000, 1.000)", which GetColorFromString parses back to three-decimal
                    // precision.
                    valueText = string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", color.r, color.g, color.b, color.a);
                }
                else if (value is bool)
                {
                    // Booleans are written as "1" and "0", not "True" and "False".
                    valueText = (bool)value ? "1" : "0";
                }
                else
                {
                    // Numbers use the invariant culture, so 1.5f gives "1.5" on every locale.
                    valueText = Convert.ToString(value, CultureInfo.InvariantCulture);
                }
                // Each entry becomes one "key=value" line ending in '\n', such as "available=1";
                // keys and string values are written without escaping.
                text.Append(key).Append('=').Append(valueText).Append('\n');
            }
            return text.ToString();
        }
    }
}
