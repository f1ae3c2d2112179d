// Stand-in for Photon PUN (classic 1.x): how custom properties are merged and compared (room and player
// properties are keyed by strings; a null value removes the key).
using System.Collections.Generic;
using ExitGames.Client.Photon;

internal static class PhotonProperties
{
    /// <summary>Copies the string-keyed entries of source into target (null removes) and returns what changed.</summary>
    public static Hashtable MergeStringKeys(Hashtable target, Hashtable source)
    {
        Hashtable changed = new Hashtable();
        if (source == null)
        {
            return changed;
        }
        List<KeyValuePair<object, object>> entries = new List<KeyValuePair<object, object>>(source);
        for (int i = 0; i < entries.Count; i++)
        {
            string key = entries[i].Key as string;
            if (key == null)
            {
                continue;
            }
            object value = entries[i].Value;
            if (value == null)
            {
                if (target.Remove(key))
                {
                    changed[key] = null;
                }
                continue;
            }
            object old;
            bool had = target.TryGetValue(key, out old);
            target[key] = value;
            if (!had || !Equals(old, value) || ReferenceEquals(target, source))
            {
                changed[key] = value;
            }
        }
        return changed;
    }

    /// <summary>True when every expected key has an equal value in current (a null expectation means absent).</summary>
    public static bool Matches(Hashtable current, Hashtable expected)
    {
        foreach (KeyValuePair<object, object> pair in expected)
        {
            object value = current[pair.Key];
            if (pair.Value == null)
            {
                if (value != null)
                {
                    return false;
                }
                continue;
            }
            if (!ValuesEqual(value, pair.Value))
            {
                return false;
            }
        }
        return true;
    }

    public static bool ValuesEqual(object a, object b)
    {
        if (Equals(a, b))
        {
            return true;
        }
        double da, db;
        return TryNumber(a, out da) && TryNumber(b, out db) && da == db;
    }

    public static bool TryNumber(object value, out double number)
    {
        number = 0;
        if (value == null || value is string || value is bool)
        {
            return false;
        }
        if (value is System.Enum)
        {
            number = System.Convert.ToDouble(System.Convert.ChangeType(value, System.Enum.GetUnderlyingType(value.GetType())));
            return true;
        }
        if (value is byte || value is sbyte || value is short || value is ushort || value is int || value is uint ||
            value is long || value is ulong || value is float || value is double || value is decimal)
        {
            number = System.Convert.ToDouble(value);
            return true;
        }
        return false;
    }
}
