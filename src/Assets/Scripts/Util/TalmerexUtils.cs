/*
 * Reads typed values from an XML node's attributes. Each reader takes a default, returned when the
 * node, its attribute collection or the named attribute is missing, or when the text does not
 * parse.
 */
using System.Globalization;
using System.Xml;

public static class TalmerexUtils
{
    static string GetAttribute(XmlNode node, string attribute)
    {
        if (node == null || node.Attributes == null || attribute == null)
        {
            return null;
        }
        XmlNode a = node.Attributes.GetNamedItem(attribute);
        if (a == null)
        {
            return null;
        }
        return a.Value;
    }

    public static string GetString(XmlNode node, string attribute, string def)
    {
        string s = GetAttribute(node, attribute);
        return s == null ? def : s;
    }

    public static int GetInt(XmlNode node, string attribute, int def)
    {
        int n;
        if (int.TryParse(GetAttribute(node, attribute), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
        {
            return n;
        }
        return def;
    }

    public static float GetFloat(XmlNode node, string attribute, float def)
    {
        float f;
        // Parsing uses the invariant culture, so numbers read the same under any system locale:
        // "1.5" gives 1.5, while "1,5" fails and returns the default.
        if (float.TryParse(GetAttribute(node, attribute), NumberStyles.Float, CultureInfo.InvariantCulture, out f))
        {
            return f;
        }
        return def;
    }

    public static bool GetBool(XmlNode node, string attribute, bool def)
    {
        string s = GetAttribute(node, attribute);
        if (s == null)
        {
            return def;
        }
        // Case and surrounding spaces are ignored, and only true/false and 1/0 are recognized, so
        // "yes" returns the default.
        s = s.Trim().ToLower();
        if (s == "true" || s == "1")
        {
            return true;
        }
        if (s == "false" || s == "0")
        {
            return false;
        }
        return def;
    }
}
