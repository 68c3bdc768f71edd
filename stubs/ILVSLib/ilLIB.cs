// Stand-in for the maker's ILVSLib library, which has no package: only the members that
// CloudServices calls, written from their callers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ILVSLib
{
  public static class ilLIB
  {
    public static void ThrowExceptionNIY(string name)
    {
      throw new NotImplementedException(name + " is not implemented");
    }

    public static void ThrowException(string message)
    {
      if (!string.IsNullOrEmpty(message))
        throw new Exception(message);
    }

    public static bool IsGuid(string s)
    {
      return Guid.TryParse(s, out _);
    }

    /// <summary>
    /// One new tp per row, each public settable property taken from the column of the same name;
    /// with changedOnly, only the added and modified rows.
    /// </summary>
    public static List<object> DataTableToList(Type tp, DataTable data, bool changedOnly)
    {
      var rslt = new List<object>();
      foreach (DataRow row in data.Rows)
      {
        if (changedOnly && row.RowState != DataRowState.Added && row.RowState != DataRowState.Modified)
          continue;
        var o = Activator.CreateInstance(tp);
        foreach (var p in tp.GetProperties().Where(p => p.CanWrite && data.Columns.Contains(p.Name)))
        {
          if (row[p.Name] != DBNull.Value)
            p.SetValue(o, row[p.Name], null);
        }
        rslt.Add(o);
      }
      return rslt;
    }

    public static DataTable ToDataTable<T>(List<T> list, string tableName)
    {
      var dt = new DataTable(tableName);
      var props = typeof(T).GetProperties();
      foreach (var p in props)
        dt.Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
      foreach (var item in list)
        dt.Rows.Add(props.Select(p => p.GetValue(item, null) ?? DBNull.Value).ToArray());
      return dt;
    }
  }
}
