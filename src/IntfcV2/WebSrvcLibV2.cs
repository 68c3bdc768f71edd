/*
 * Turns loose JSON objects into instances of a type chosen at run time, and sends DataTable rows
 * to the web service. GetList passes each element to ToType and keeps only the results that are
 * not null. ToType creates an empty instance through GetObject, then copies each JSON property
 * onto the public property with the same name by reflection, first converting the value according
 * to its token type. UpdateList converts the table with ilLIB.DataTableToList and posts the rows
 * through WebSrvcV2.Update.
 */
using System;
using System.Collections.Generic;
using ILVSLib;
using Newtonsoft.Json.Linq;
using RestSharp;

namespace CloudServices.IntfcV2
{
  public static class WebSrvcLibV2
  {
    public static List<object> GetList(Type tp, IEnumerable<object> data)
    {
      var rslt = new List<object>();
      foreach (var i in data)
      {
        var o = ToType(i, tp);
        // Elements that are not JObjects convert to null and are dropped, so the result can be
        // shorter than the input.
        if (o != null)
          rslt.Add(o);
      }
      return rslt;
    }

    public static List<object> UpdateList(Type tp, System.Data.DataTable data, string controllerMethod)
    {
      // A null or empty method name returns null before any conversion or request happens.
      if (string.IsNullOrEmpty(controllerMethod))
        return null;
      var newItems = ilLIB.DataTableToList(tp, data, true);
      // The method name is split on '_' into controller and action. The list the server sends back
      // is discarded, and the locally converted rows are returned instead.
      new WebSrvcV2().Update<object>(newItems, controllerMethod);
      return newItems;
    }
    
    public static object GetObject<T>(T type)
    {
      // The type is resolved again from its name string, and Activator.CreateInstance needs a
      // public parameterless constructor.
      return Activator.CreateInstance(Type.GetType(type.ToString()));
    }

    public static object ToType<T>(object obj, T type)
    {
      var res = GetObject(type);

      if(obj is JObject jObj)
      {
        foreach (JToken token in jObj.Children())
        {
          if (token is JProperty prop)
          {
            var val = prop.Value;
            object v = null;
            switch (val.Type)
            {
              case JTokenType.Boolean:
                v = val.Value<bool>();
                break;
              case JTokenType.Date:
                v = val.Value<DateTime>();
                break;
              case JTokenType.Guid:
                v = val.Value<Guid>();
                break;
              case JTokenType.Integer:
                v = val.Value<int>();
                break;
              case JTokenType.Float:
                v = val.Value<double>();
                break;
              // Arrays, bytes and token types with no case here leave v null, and null is still
              // written to any matching property.
              case JTokenType.Array:
              case JTokenType.Bytes:
                break;
              case JTokenType.Object:
                v = val.Value<object>();
                break;
              case JTokenType.String:
                // Strings shaped like a Guid become Guid values; all other strings are assigned
                // unchanged.
                if( ilLIB.IsGuid(val.Value<string>()))
                  v = new Guid(val.Value<string>());
                else
                  v = val.Value<string>();
                break;
            }
            // A JSON property with no matching property on the target type is skipped.
            res.GetType().GetProperty(prop.Name)?.SetValue(res, v, null);
          }
        }
        return res;
      }
      return null;
    }
  }
}
