/*
 * Turns comma- or tab-separated text into a column-by-row string grid and converts cell strings
 * into typed values. SplitCsvGrid runs each line through SplitCsvLine or SplitTabLine, and
 * LoadCSVObjectStatic reads the grid as key/value rows. It then assigns each value to the public
 * static field of the same name on T. The two ParseTypeValue overloads do the conversions: one
 * handles int fields tagged with an enum type, the other handles primitives, strings, Color and
 * enums.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using System.Globalization;

/// <summary>
/// Placed on a field to give it a second type; ParseTypeValue reads objType so that an int field
/// can take enum names from a cell.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class CSVAttribute : Attribute
{
    public Type objType;

    public CSVAttribute(Type objType)
    {
        this.objType = objType;
    }
}

public partial class CSVReader
{
    /// <summary>
    /// The text is split on '\n' only. The whole text is split twice: the first pass finds the
    /// widest row and the second pass fills the grid. Cells past the end of a shorter row stay
    /// null.
    /// </summary>
    public static string[,] SplitCsvGrid(string csvText, bool bTabToken = false)
    {
        string[] lines = csvText.Split("\n"[0]);
        // finds the max width of row
        int width = 0;
        for(int i = 0; i < lines.Length; i++)
        {
            string[] row;
            if(bTabToken)
                row = SplitTabLine(lines[i]);
            else
                row = SplitCsvLine(lines[i]);

            width = Math.Max(width, row.Length);
        }

        // Indexed [column, row], with one spare column and one spare row; GetUpperBound(1)
        // therefore equals the line count, which LoadCSVObjectStatic uses as its loop limit.
        string[,] outputGrid = new string[width + 1, lines.Length + 1];
        for (int y = 0; y < lines.Length; y++)
        {
            string[] row;
            if (bTabToken)
                row = SplitTabLine(lines[y]);
            else
                row = SplitCsvLine(lines[y]);
            for (int x = 0; x < row.Length; x++)
            {
                outputGrid[x, y] = row[x];

                // This line was to replace "" with " in my output. 
                // Include or edit it as you wish.
                outputGrid[x, y] = outputGrid[x, y].Replace("\"\"", "\"");
            }
        }

        return outputGrid;
    }

    /// <summary>
    /// Each match is one field taken from named group x, which ExplicitCapture makes group 1. It is
    /// either an empty lookahead before a separator (an empty field), a quoted run with its outer
    /// quotes removed, or an unquoted run. For example, a,"b,c",d gives a, b,c and d. Doubled
    /// quotes inside a quoted field stay doubled here.
    /// </summary>
    public static string[] SplitCsvLine(string line)
    {
        return (from System.Text.RegularExpressions.Match m in System.Text.RegularExpressions.Regex.Matches(line,
            @"(((?<x>(?=[,\r\n]+))|""(?<x>([^""]|"""")+)""|(?<x>[^,\r\n]+)),?)",
            System.Text.RegularExpressions.RegexOptions.ExplicitCapture)
                select m.Groups[1].Value).ToArray();
    }
    /// <summary>
    /// Same pattern as SplitCsvLine with tab in place of comma.
    /// </summary>
    public static string[] SplitTabLine(string line)
    {
        return (from Match m in Regex.Matches(line,
            @"(((?<x>(?=[\t\r\n]+))|""(?<x>([^""]|"""")+)""|(?<x>[^\t\r\n]+))\t?)",
            System.Text.RegularExpressions.RegexOptions.ExplicitCapture)
                select m.Groups[1].Value).ToArray();
    }

    /// <summary>
    /// Both overloads pass their list type as the second type argument to the two-parameter
    /// LoadCSVTable.
    /// </summary>
    public static void LoadCSVTable<T>(string tableText, out List<T> d, int rowOffset = 0) where T : new()
    {
        LoadCSVTable<T, List<T>>(tableText, out d, rowOffset);
    }

    public static void LoadCSVTable<T>(string tableText, out IdBasedList<T> d, int rowOffset = 0) where T : IdBased, new()
    {
        LoadCSVTable<T, IdBasedList<T>>(tableText, out d, rowOffset);
    }

    /*
    * 此处对枚举和大小写 是否敏感未处理。
    */

    // 枚举只返回了int类型值
    private static object ParseTypeValue(Type t, CSVAttribute customAttribute, string s)
    {
        // Only int targets are converted; every other field type returns null, and customAttribute
        // must be non-null for an int field.
        if (t == typeof(int) )
        {
            if(customAttribute.objType.IsEnum)
            {
                int value = 0;
                if (!String.IsNullOrEmpty(s))
                {
                    // Names separated by '|' are parsed one by one and OR-ed together, so "A|B"
                    // with A=1 and B=4 gives 5. An empty cell gives 0.
                    string[] mmm = s.Split('|');
                    if(mmm.Length == 1)
                    {
                        value = (int)Enum.Parse(customAttribute.objType, s);
                        return value;
                    }

                    foreach (string item in mmm)
                    {
                        value |= (int)Enum.Parse(customAttribute.objType, item);
                    }
                }

                return value;
            }
            return (int)int.Parse(s);
        }
        return null;
    }

    /// <summary>
    /// float and double use the invariant culture, so "1.5" parses the same on every system locale.
    /// Unknown types are logged and give null.
    /// </summary>
    private static object ParseTypeValue(Type t, string str)
    {
        if (t == typeof(int) )
            return int.Parse(str);
        else if (t == typeof(uint))
            return uint.Parse(str);
        // The literal <br> in a cell becomes a newline, so a text value can span lines without
        // breaking the row.
        if (t == typeof(string))
            return str.Replace("<br>", "\n");
        else if (t == typeof(float))
            return float.Parse(str, CultureInfo.InvariantCulture);
        else if (t == typeof(double))
            return double.Parse(str, CultureInfo.InvariantCulture);
        else if (t == typeof(bool))
            return bool.Parse(str);
        else if(t == typeof(Color))
        {
            string aaa = str;
            // The hex is read as RRGGBBAA, so "FF000080" gives red 1, green 0, blue 0 and alpha
            // 128/255≈0.5. A six-digit "FF0000" gives green 1 and alpha 0.
            uint v = uint.Parse(aaa, System.Globalization.NumberStyles.HexNumber);
            byte b1 = (byte)((v >> 24) & 0xff);
            byte b2 = (byte)((v >> 16) & 0xff);
            byte b3 = (byte)((v >> 8) & 0xff);
            byte b4 = (byte)(v & 0xff);

            return new UnityEngine.Color(b1 / 255.0f, b2 / 255.0f, b3 / 255.0f, b4 / 255.0f);
        }
        else if (t.IsEnum)
        {
            return Enum.Parse(t, str);
        }
        LogUtility.Log("Unknonw field type:" + t.Name);
        return null;
    }

    /// <summary>
    /// Column 0 holds the field name and column 1 holds the value. Rows before rowOffset and rows
    /// with an empty key are skipped. This method always splits on commas.
    /// </summary>
    public static void LoadCSVObjectStatic<T>(string tableText, int rowOffset = 0)
    {
        FieldInfo[] fileInfos = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static);
        string[,] grid = SplitCsvGrid(tableText);

        Dictionary<string, string> keyValues = new Dictionary<string, string>();
        for (int y = 0 + rowOffset; y < grid.GetUpperBound(1); y++)
        {
            String key = grid[0, y];
            // A row with no value cell gives an empty value.
            String value = grid[1, y] ?? String.Empty;

            if (String.IsNullOrEmpty(key))
                continue;
            // A key that appears twice makes Dictionary.Add throw.
            keyValues.Add(key, value);
        }

        foreach (FieldInfo field in fileInfos)
        {
            if(!keyValues.ContainsKey(field.Name))
            {
                LogUtility.Log(typeof(T).Name + ":Can't find filed:" + field.Name);
                continue;
            }

            // Fields without a matching row keep their current value and are only logged.
            field.SetValue(null, ParseTypeValue(field.FieldType, keyValues[field.Name]));
        }
    }
}
