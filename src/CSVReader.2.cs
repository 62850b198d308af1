using System;
using System.Collections.Generic;
using System.Reflection;

public partial class CSVReader
{
    /// <summary>
    /// Row 0 names the columns after T's public fields (unknown names are ignored); rowOffset rows
    /// after it are skipped, so data starts at row 1 + rowOffset. Rows with an empty first cell
    /// are skipped and an empty cell keeps the field's default. Array cells hold values separated
    /// by '|', an empty cell giving an empty array.
    /// </summary>
    public static void LoadCSVTable<T, TList>(string tableText, out TList d, int rowOffset = 0) where T : new() where TList : ICollection<T>, new()
    {
        d = new TList();
        string[,] grid = SplitCsvGrid(tableText);
        int width = grid.GetUpperBound(0);
        int height = grid.GetUpperBound(1);

        FieldInfo[] columns = new FieldInfo[width];
        for (int x = 0; x < width; x++)
        {
            string name = grid[x, 0];
            if (!string.IsNullOrEmpty(name))
                columns[x] = typeof(T).GetField(name.Trim().TrimStart('\uFEFF'), BindingFlags.Public | BindingFlags.Instance);
        }

        for (int y = 1 + rowOffset; y < height; y++)
        {
            if (string.IsNullOrEmpty(grid[0, y]))
                continue;

            // Boxed once so struct rows keep the values set through reflection.
            object row = new T();
            for (int x = 0; x < width; x++)
            {
                FieldInfo field = columns[x];
                string cell = grid[x, y];
                if (field == null)
                    continue;
                try
                {
                    object value = ParseCell(field, cell);
                    if (value != null)
                        field.SetValue(row, value);
                }
                catch (Exception e)
                {
                    throw new FormatException(string.Format("{0}: row {1}, column {2}: \"{3}\"", typeof(T).Name, y, field.Name, cell), e);
                }
            }
            d.Add((T)row);
        }
    }

    // Null means the field keeps its default.
    static object ParseCell(FieldInfo field, string cell)
    {
        Type t = field.FieldType;
        if (t.IsArray)
        {
            Type elem = t.GetElementType();
            string[] parts = string.IsNullOrEmpty(cell) ? new string[0] : cell.Split('|');
            Array arr = Array.CreateInstance(elem, parts.Length);
            for (int i = 0; i < parts.Length; i++)
                arr.SetValue(ParseTypeValue(elem, parts[i]), i);
            return arr;
        }

        if (string.IsNullOrEmpty(cell))
            return null;

        CSVAttribute attr = (CSVAttribute)Attribute.GetCustomAttribute(field, typeof(CSVAttribute));
        if (attr != null && t == typeof(int))
            return ParseTypeValue(t, attr, cell);
        return ParseTypeValue(t, cell);
    }
}
