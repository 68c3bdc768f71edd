/*
 * Keeps a fixed registry of the alc tables and converts object lists into DataTables by table
 * name. GetController looks up a table's entry, and GetDataTable casts the data to that table's
 * list type before handing it to ilLIB.ToDataTable.
 */
using ILVSLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace CloudServices.Models
{
  public class Controller
  {
    /// <summary>
    /// Signature for the Func property; no registry entry sets it.
    /// </summary>
    public delegate void ToDataTableFunc(List<object> objectList, string tableName);
    /// <summary>
    /// All 18 names are distinct. Six entries have no UpdateMethod, TableType or ListTableType. The
    /// other twelve name a save method and their row and list types.
    /// </summary>
    private static List<Controller> m_Controller = new List<Controller>()
    {
      new Controller() { Name = "alcActivityLog", UpdateMethod = null, TableType = null },
      new Controller() { Name = "alcContinents", UpdateMethod = null, TableType = null },
      new Controller() { Name = "alcCountries", UpdateMethod = null, TableType = null },
      new Controller() { Name = "alcInstallationInfo", UpdateMethod = null, TableType = null },
      new Controller() { Name = "alcNewsletters", UpdateMethod = null, TableType = null },
      new Controller() { Name = "alcProductVersions", UpdateMethod = null, TableType = null },
      new Controller() { Name = "alcAppUsersLogged", UpdateMethod = "AppUserLogged_SaveList", TableType = typeof(AppUserLogged), ListTableType = typeof(List<AppUserLogged>) },
      new Controller() { Name = "alcContactUs", UpdateMethod = "ContactUs_SaveList", TableType = typeof(ContactUs), ListTableType = typeof(List<ContactUs>) },
      new Controller() { Name = "alcDownloadables", UpdateMethod = "Downloadable_SaveList", TableType = typeof(Downloadable), ListTableType = typeof(List<Downloadable>) },
      new Controller() { Name = "alcFAQs", UpdateMethod = "FAQ_SaveList", TableType = typeof(FAQ), ListTableType = typeof(List<FAQ>) },
      new Controller() { Name = "alcNewsletterUsers", UpdateMethod = "Newsletter_SaveList", TableType = typeof(NewsletterUser), ListTableType = typeof(List<NewsletterUser>) },
      new Controller() { Name = "alcOrders", UpdateMethod = "Order_SaveList", TableType = typeof(Order), ListTableType = typeof(List<Order>) },
      new Controller() { Name = "alcProducts", UpdateMethod = "Product_SaveList", TableType = typeof(Product), ListTableType = typeof(List<Product>) },
      new Controller() { Name = "alcQueries", UpdateMethod = "Query_SaveList", TableType = typeof(Query), ListTableType = typeof(List<Query>) },
      new Controller() { Name = "alcSNActivations", UpdateMethod = "SNActivation_SaveList", TableType = typeof(SNActivation), ListTableType = typeof(List<SNActivation>) },
      new Controller() { Name = "alcTrials", UpdateMethod = "Trial_SaveList", TableType = typeof(Trial), ListTableType = typeof(List<Trial>) },
      new Controller() { Name = "alcUsers", UpdateMethod = "User_SaveList", TableType = typeof(User), ListTableType = typeof(List<User>) },
      new Controller() { Name = "alcVideos", UpdateMethod = "Video_SaveList", TableType = typeof(Video), ListTableType = typeof(List<Video>) },
    };
    public string Name { get; set; }
    public string UpdateMethod { get; set; }
    public Type TableType { get; set; }
    public Type ListTableType { get; set; }
    public ToDataTableFunc Func { get; set; }


    /// <summary>
    /// Matching is exact and case-sensitive. An unknown name returns null, and so would a
    /// duplicated name, since only a single match is returned.
    /// </summary>
    public static Controller GetController(string tblName)
    {
      List<Controller> lstController = m_Controller.Where(c => c.Name == tblName).ToList();
      if (lstController.Count == 1)
        return lstController[0];

      return null;
    }
    /// <summary>
    /// The cases match the twelve registry entries that have a TableType, so a new table needs an
    /// entry in both places. The six entries without a TableType, and any unknown name, return
    /// null. Data that is not the list type named for its case throws InvalidCastException at the
    /// cast.
    /// </summary>
    public static DataTable GetDataTable(object data, string name)
    {
      switch (name)
      {
        case "alcDownloadables":
          return ilLIB.ToDataTable((List<Downloadable>)data, name);
        case "alcOrders":
          return ilLIB.ToDataTable((List<Order>)data, name);
        case "alcProducts":
          return ilLIB.ToDataTable((List<Product>)data, name);
        case "alcQueries":
          return ilLIB.ToDataTable((List<Query>)data, name);
        case "alcSNActivations":
          return ilLIB.ToDataTable((List<SNActivation>)data, name);
        case "alcTrials":
          return ilLIB.ToDataTable((List<Trial>)data, name);
        case "alcUsers":
          return ilLIB.ToDataTable((List<User>)data, name);
        case "alcAppUsersLogged":
          return ilLIB.ToDataTable((List<AppUserLogged>)data, name);
        case "alcContactUs":
          return ilLIB.ToDataTable((List<ContactUs>)data, name);
        case "alcFAQs":
          return ilLIB.ToDataTable((List<FAQ>)data, name);
        case "alcVideos":
          return ilLIB.ToDataTable((List<Video>)data, name);
        case "alcNewsletterUsers":
          return ilLIB.ToDataTable((List<NewsletterUser>)data, name);
      }

      return null;
    }
  }
}
