/*
 * Integration tests that call WebSrvcV2 over HTTP against one ApiServer started in this process.
 * The class fixture starts it once and redirects WebSrvcV2's static base URL, so all tests share
 * the server's in-memory tables; they use fresh Guid serial numbers, and Contains checks where
 * rows from other tests may be present.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using CloudServices.IntfcV2;
using CloudServices.Models;
using CloudServices.ViewModel;
using LicensingApi;
using Xunit;

namespace CloudServices.Tests
{
  /// <summary>
  /// Starts the API stand-in in-process and points WebSrvcV2 at it, as the WebSrvcLocal switch does.
  /// </summary>
  public class ApiFixture
  {
    public const string Url = "http://localhost:44336";
    public ApiServer Server { get; } = new ApiServer();

    public ApiFixture()
    {
      Server.Start(Url + "/");
      SetBaseUrl(Url);
    }

    public static void SetBaseUrl(string url)
    {
      // The base URL lives in a private static field, so this redirects every WebSrvcV2, including
      // those already created.
      typeof(WebSrvcV2).GetField("m_BaseUrl", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, url);
    }
  }

  public class JobTests : IClassFixture<ApiFixture>
  {
    private readonly ApiFixture m_Api;
    private readonly WebSrvcV2 m_Srvc = (WebSrvcV2)WebSrvc.GetWebSrvc();

    public JobTests(ApiFixture api)
    {
      m_Api = api;
    }

    /// <summary>
    /// Each call must throw with exactly LicenseRefused, the code ApiServer sends with its 403 for
    /// licence routes.
    /// </summary>
    private static void AssertRefused(params Action[] calls)
    {
      foreach (var call in calls)
        Assert.Equal("LicenseRefused", Assert.ThrowsAny<Exception>(call).Message);
    }

    [Fact]
    public void ServerCheck()
    {
      Assert.True(m_Srvc.IsServerAvailable());
      Assert.True(m_Srvc.Test());
      ApiFixture.SetBaseUrl("http://localhost:1");
      try
      {
        Assert.Equal("Server error", Assert.ThrowsAny<Exception>(() => m_Srvc.IsServerAvailable()).Message);
      }
      finally
      {
        // Restored in finally because the URL is static: otherwise later tests in the class would
        // keep calling port 1.
        ApiFixture.SetBaseUrl(ApiFixture.Url);
      }
    }

    [Fact]
    public void LicenceCallsAreRefused()
    {
      var sn = Guid.NewGuid().ToString();
      var days = 0;
      AssertRefused(() => m_Srvc.ActivateProduct(new ActivationParams { SerialNumber = sn, MachineKey = "M1" }),
        () => m_Srvc.DeactivateLicense(new DeactivationParams { SerialNumber = sn, MachineKey = "M1" }),
        () => m_Srvc.GetTrialDaysLeft("Trial_" + sn), () => m_Srvc.GetRentalDaysLeft(sn, ref days));
    }

    [Fact]
    public void ConcurrentUserSeatsAreRefused()
    {
      var sn = Guid.NewGuid().ToString();
      var user = Guid.NewGuid();
      AssertRefused(() => m_Srvc.WebUserLogin(user, sn), () => m_Srvc.WebUserIsAlive(user, sn), () => m_Srvc.WebUserLogout(user, sn));
    }

    [Fact]
    public void ActivityLog()
    {
      Assert.True(m_Srvc.LogActionToServer("Start", "I1", "M1"));
    }

    [Fact]
    public void Orders()
    {
      var order = m_Srvc.SaveOrder_V2(new OrderViewModel { SerialNumber = Guid.NewGuid(), FirstName = "Ann", OrderType = OrderType.otConcurrent });
      Assert.NotEqual(0, order.Id);
      // The second activation has an unrelated serial number; Order/Load attaches only
      // SNActivation rows whose SerialNumber matches the order's, so just M1 comes back.
      m_Srvc.Update(new List<SNActivation> { new SNActivation { SerialNumber = order.SerialNumber, MachineKey = "M1" },
        new SNActivation { SerialNumber = Guid.NewGuid(), MachineKey = "M2" } }, "SNActivation_SaveList");
      var loaded = m_Srvc.LoadOrder_V2(order.Id);
      Assert.Equal(OrderType.otConcurrent, loaded.OrderType);
      Assert.Equal("M1", Assert.Single(loaded.OrderActivations).MachineKey);
      Assert.Equal(order.Id, m_Srvc.LoadOrder_V2(order.SerialNumber).Id);
      // The server answers the delete with RemoveAll's count, 1 here; loading the deleted Id then
      // gets a 404 with no body, which the client is expected to report as Not Found.
      Assert.Equal(1, m_Srvc.DeleteOrder_V2(order.Id));
      Assert.Equal("Not Found", Assert.ThrowsAny<Exception>(() => m_Srvc.LoadOrder_V2(order.Id)).Message);
    }

    [Fact]
    public void SNActivations()
    {
      Guid sn1 = Guid.NewGuid(), sn2 = Guid.NewGuid();
      m_Srvc.Update(new List<SNActivation> { new SNActivation { SerialNumber = sn1, MachineKey = "M1" },
        new SNActivation { SerialNumber = sn2, MachineKey = "M2" } }, "SNActivation_SaveList");
      // Fresh serial numbers keep rows left by other tests out of the SerialNumber filter.
      Assert.Equal("M1", Assert.Single(m_Srvc.LoadSNActivation(sn1)).MachineKey);
    }

    [Fact]
    public void WebUsers()
    {
      m_Srvc.UserSave(new User { Email = "ann@example.com", Password = "secret" });
      // Login needs a stored row with this email (compared case-insensitively) and the same
      // password; a match gets a new token, a mismatch a 401 with the message checked below.
      Assert.False(string.IsNullOrEmpty(m_Srvc.UserLogin(new User { Email = "ann@example.com", Password = "secret" }).Token));
      var refusal = Assert.ThrowsAny<Exception>(() => m_Srvc.UserLogin(new User { Email = "ann@example.com", Password = "wrong" }));
      Assert.Equal("Email or password refused", refusal.Message);
    }

    [Fact]
    public void ContactForm()
    {
      Assert.NotEqual(0, m_Srvc.ContactUsAdd(new ContactUs { Name = "Ann", Message = "Hello" }).Id);
    }

    [Fact]
    public void Downloadables()
    {
      var saved = Assert.Single(m_Srvc.DownloadablesUpdate(new List<Downloadable> { new Downloadable { Title = "Setup" } }));
      Assert.Equal("Setup", m_Srvc.LoadDownloadable(saved.Id).Title);
      // BinaryToStr fills Data, which Downloadable/SaveFile copies into SourceFile of the row with
      // the same Id; the next load is expected to report its length, 3.
      var aux = new VarBinaryAux { Id = saved.Id };
      aux.BinaryToStr(new byte[] { 1, 2, 3 });
      Assert.Equal(new byte[] { 1, 2, 3 }, m_Srvc.DownloadableSaveFile(aux).SourceFile);
      Assert.Equal(3, m_Srvc.LoadDownloadable(saved.Id).SourceFileLength);

      var path = Path.GetTempFileName();
      File.WriteAllBytes(path, new byte[] { 4, 5 });
      // ApiServer writes uploads under its own base directory, which is the test's too since it
      // runs in this process, so the file is read back from there by name.
      Assert.True(m_Srvc.UploadFile(path));
      Assert.Equal(new byte[] { 4, 5 }, File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uploads", Path.GetFileName(path))));
    }

    [Fact]
    public void Queries()
    {
      // Only this test writes FAQ rows, so the FAQ table holds exactly Q1 and Q2 in insertion
      // order, which GetData then returns for the query naming it.
      m_Srvc.Update(new List<FAQ> { new FAQ { Question = "Q1" }, new FAQ { Question = "Q2" } }, "FAQ_SaveList");
      var query = m_Srvc.Update(new List<Query> { new Query { Name = "All FAQs", TableName = "FAQ" } }, "Query_SaveList")[0];
      Assert.Contains(m_Srvc.GetQueries(), q => q.Id == query.Id && q.Name == "All FAQs");
      var rows = (DataTable)m_Srvc.GetData_V2(query.Id, typeof(DataTable));
      Assert.Equal(new[] { "Q1", "Q2" }, rows.Rows.Cast<DataRow>().Select(r => (string)r["Question"]));
    }

    [Fact]
    public void WebParts()
    {
      m_Srvc.Update(new List<WebPart> { new WebPart { Code = "home", Body = "Welcome" }, new WebPart { Code = "about", Body = "Us" } }, "WebParts_SaveList");
      Assert.Equal("Welcome", Assert.Single(m_Srvc.GetWebParts("home")).Body);
    }

    [Fact]
    public void Mail()
    {
      m_Srvc.SendMail(new MailRequest { To = "ann@example.com", Subject = "Your order", Body = "Thanks" });
      Assert.Contains(m_Api.Server.Outbox, m => (string)m["Subject"] == "Your order");
    }

    [Fact]
    public void TableSync()
    {
      // AcceptChanges marks the first row unchanged, leaving only the next row in Added state, so
      // UpdateList is expected to send just the Synced row.
      var table = Controller.GetDataTable(new List<ContactUs>(), "alcContactUs");
      table.Rows.Add(table.NewRow());
      table.AcceptChanges();
      var row = table.NewRow();
      row["Name"] = "Synced";
      table.Rows.Add(row);
      var sent = WebSrvcLibV2.UpdateList(typeof(ContactUs), table, Controller.GetController("alcContactUs").UpdateMethod);
      Assert.Equal("Synced", ((ContactUs)Assert.Single(sent)).Name);
      // A method starting with Load returns the whole ContactUs table, which may also hold the
      // ContactForm row, hence Contains.
      Assert.Contains(m_Srvc.Load(new List<ContactUs>(), "ContactUs_LoadList"), c => c.Name == "Synced");
    }
  }
}
