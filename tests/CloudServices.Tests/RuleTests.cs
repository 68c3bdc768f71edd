/*
 * Unit tests of rules that need no server: quantity selection on Order, the byte round trip of
 * VarBinaryAux, JSON-to-model conversion in WebSrvcLibV2 and table lookup in Controller. They only
 * construct objects and call static helpers, so they run without the ApiServer fixture.
 */
using System;
using System.Collections.Generic;
using CloudServices.IntfcV2;
using CloudServices.Models;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CloudServices.Tests
{
  public class RuleTests
  {
    [Fact]
    public void GetMaxQntPrefersModelQuantities()
    {
      // The expected values show a model quantity winning over a larger Quantity2d (7 over 9), and
      // without model quantities the largest of the rest taken (9 of 3, 9 and 4).
      Assert.Equal(7, new Order { QuantityModel02 = 7, QuantityModel03 = 5, Quantity2d = 9 }.GetMaxQnt());
      Assert.Equal(9, new Order { Quantity2d = 3, QntRebars = 9, QuantityIfc = 4 }.GetMaxQnt());
    }

    [Fact]
    public void VarBinaryAuxRoundTripsBytes()
    {
      var aux = new VarBinaryAux();
      aux.BinaryToStr(new byte[] { 0, 1, 255 });
      Assert.Equal(new byte[] { 0, 1, 255 }, aux.StrToBinary());
      // An empty array is expected to give an empty Data string and an empty, not null, array
      // back.
      aux.BinaryToStr(new byte[0]);
      Assert.Equal(string.Empty, aux.Data);
      Assert.Empty(aux.StrToBinary());
    }

    [Fact]
    public void ToTypeConvertsEachJsonKind()
    {
      var sn = Guid.NewGuid();
      var date = new DateTime(2026, 1, 2);
      var act = (SNActivation)WebSrvcLibV2.ToType(new JObject { ["Id"] = 5, ["SerialNumber"] = sn.ToString(),
        ["IsActive"] = true, ["ActivationDate"] = date, ["MachineKey"] = "M1" }, typeof(SNActivation));
      Assert.Equal((5, sn, true, date, "M1"), (act.Id, act.SerialNumber, act.IsActive, act.ActivationDate, act.MachineKey));
      var order = (Order)WebSrvcLibV2.ToType(new JObject { ["SerialNumber"] = sn, ["TotalCost"] = 2.5 }, typeof(Order));
      Assert.Equal((sn, 2.5), (order.SerialNumber, order.TotalCost));
      // A JSON array for the byte[] SourceFile is expected to be left unset rather than converted.
      var dl = (Downloadable)WebSrvcLibV2.ToType(new JObject { ["SourceFile"] = new JArray(1, 2) }, typeof(Downloadable));
      Assert.Null(dl.SourceFile);
    }

    [Fact]
    public void ToTypeRejectsOtherInput()
    {
      // Anything but a JObject gives null, a null list property does not stop the conversion, and
      // GetList is expected to drop the non-object entry.
      Assert.Null(WebSrvcLibV2.ToType("text", typeof(Order)));
      Assert.Equal(7, ((Order)WebSrvcLibV2.ToType(new JObject { ["Id"] = 7, ["OrderActivations"] = null }, typeof(Order))).Id);
      var list = WebSrvcLibV2.GetList(typeof(Order), new List<object> { new JObject { ["Id"] = 1 }, "text" });
      Assert.Equal(1, ((Order)Assert.Single(list)).Id);
      Assert.Null(WebSrvcLibV2.UpdateList(typeof(ContactUs), new System.Data.DataTable(), ""));
    }

    [Fact]
    public void ControllerLooksUpTablesByName()
    {
      Assert.Equal("ContactUs_SaveList", Controller.GetController("alcContactUs").UpdateMethod);
      Assert.Null(Controller.GetController("alcUnknown"));
      var dt = Controller.GetDataTable(new List<Query> { new Query { Id = 3, TableName = "ContactUs" } }, "alcQueries");
      Assert.Equal(("alcQueries", 3, "ContactUs"), (dt.TableName, dt.Rows[0]["Id"], dt.Rows[0]["TableName"]));
      Assert.Null(Controller.GetDataTable(new List<Query>(), "alcUnknown"));
    }
  }
}
