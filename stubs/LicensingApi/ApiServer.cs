// Stand-in for the vendor's back-end web API that WebSrvcV2 calls, for running and testing
// CloudServices on this machine. It is not the vendor's server: rows are kept in memory per
// controller, the licence server's calls always refuse, sign-in hands out plain tokens and mail is
// only held in an outbox.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LicensingApi
{
  public class ApiServer
  {
    private readonly HttpListener m_Listener = new HttpListener();
    private readonly Dictionary<string, List<JObject>> m_Tables = new Dictionary<string, List<JObject>>();
    private int m_LastId = 0;

    public List<JObject> Outbox { get; } = new List<JObject>();

    public static void Main(string[] args)
    {
      new ApiServer().Start("http://localhost:44336/");
      Console.WriteLine("API stand-in listening on http://localhost:44336/ (Ctrl+C stops it)");
      Thread.Sleep(Timeout.Infinite);
    }

    public void Start(string prefix)
    {
      m_Listener.Prefixes.Add(prefix);
      m_Listener.Start();
      new Thread(() => { while (true) Serve(m_Listener.GetContext()); }) { IsBackground = true }.Start();
    }

    private void Serve(HttpListenerContext ctx)
    {
      var path = ctx.Request.Url.AbsolutePath.Trim('/').Split('/');
      (int, object) answer;
      try
      {
        answer = path.Length == 3 && path[0] == "api" ? Answer(path[1], path[2], ctx.Request) : (404, null);
      }
      catch (Exception ex)
      {
        answer = (500, new { StatusCode = 500, ex.Message });
      }
      ctx.Response.StatusCode = answer.Item1;
      if (answer.Item2 != null)
      {
        var bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(answer.Item2));
        ctx.Response.ContentType = "application/json";
        ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
      }
      ctx.Response.Close();
    }

    private (int, object) Answer(string ctrl, string method, HttpListenerRequest req)
    {
      string arg(string name) => req.QueryString[name];
      switch (ctrl + "/" + method)
      {
        case "ServerInfo/IsAlive":
          return (200, new { IsAlive = true });
        case "Test/Get":
          return (200, new JObject());
        case "Order/Save":
        case "User/Save":
        case "ContactUs/Add":
          return (200, Save(ctrl, ReadBody<JObject>(req)));
        case "Order/Load":
          var order = (JObject)Where(ctrl, "Id", arg("Id")).FirstOrDefault()?.DeepClone();
          if (order != null)
            order["OrderActivations"] = new JArray(Where("SNActivation", "SerialNumber", (string)order["SerialNumber"]));
          return Found(order);
        case "Downloadable/GetById":
          return Found(Where(ctrl, "Id", arg("Id")).FirstOrDefault());
        case "Order/LoadBySN":
          return Found(Where(ctrl, "SerialNumber", arg("SN")).FirstOrDefault());
        case "Order/Delete":
          return (200, new { Value = Table(ctrl).RemoveAll(r => Matches(r, "Id", arg("Id"))) });
        case "SNActivation/LoadBySN":
          return (200, Where(ctrl, "SerialNumber", arg("SN")));
        case "User/Login":
          var login = ReadBody<JObject>(req);
          if (Where(ctrl, "Email", (string)login["Email"]).Any(u => (string)u["Password"] == (string)login["Password"]))
            return (200, new { Token = Guid.NewGuid().ToString("N") });
          return (401, new { StatusCode = 401, Message = "Email or password refused" });
        case "Downloadable/Save":
          return (200, SaveList(ctrl, ReadBody<JArray>(req)));
        case "Downloadable/SaveFile":
          var file = ReadBody<JObject>(req);
          var downloadable = Where(ctrl, "Id", (string)file["Id"]).FirstOrDefault();
          if (downloadable != null)
            downloadable["SourceFile"] = file["Data"];
          return Found(downloadable);
        case "Downloadable/UploadFile":
          return (200, Upload(req));
        case "Query/GetQueries":
          return (200, Table(ctrl));
        case "Query/GetData":
          var query = Where(ctrl, "Id", arg("Id")).FirstOrDefault();
          return Found(query != null && m_Tables.TryGetValue((string)query["TableName"] ?? "", out var rows) ? rows : null);
        case "WebParts/GetParts":
          return (200, Where(ctrl, "Code", arg("Code")));
        case "Mail/send":
          var mail = ReadBody<JObject>(req);
          Outbox.Add(mail);
          Console.WriteLine("Mail held in the outbox: " + mail.ToString(Formatting.None));
          return (200, new JObject());
        case "ActivityLog/Log":
          return (200, new { Value = (int)Save(ctrl, ReadBody<JObject>(req))["Id"] });
        case "Licensing/Activate":
        case "Licensing/Deactivate":
        case "Licensing/GetTrialDaysLeft":
        case "Licensing/GetRentalDaysLeft":
        case "AppUserLogged/UserLogin":
        case "AppUserLogged/UserLogout":
        case "AppUserLogged/UserIsAlive":
          // The licence server: every licence is refused.
          return (403, new { StatusCode = 403, BusinessMessageCode = "LicenseRefused" });
      }
      if (method == "SaveList")
        return (200, SaveList(ctrl, ReadBody<JArray>(req)));
      if (method.StartsWith("Load"))
        return (200, Table(ctrl));
      return (404, null);
    }

    private static (int, object) Found(object item)
    {
      return item == null ? (404, null) : (200, item);
    }

    private static T ReadBody<T>(HttpListenerRequest req) where T : JToken
    {
      using (var reader = new StreamReader(req.InputStream))
        return JsonConvert.DeserializeObject<T>(reader.ReadToEnd());
    }

    private static bool Matches(JObject row, string field, string value)
    {
      return string.Equals((string)row[field], value, StringComparison.OrdinalIgnoreCase);
    }

    private List<JObject> Table(string ctrl)
    {
      if (!m_Tables.TryGetValue(ctrl, out var rows))
        m_Tables[ctrl] = rows = new List<JObject>();
      return rows;
    }

    private List<JObject> Where(string ctrl, string field, string value)
    {
      return Table(ctrl).Where(r => Matches(r, field, value)).ToList();
    }

    /// <summary>
    /// A row with Id 0 (or none) is inserted with a new Id; any other replaces the row of its Id.
    /// </summary>
    private JObject Save(string ctrl, JObject row)
    {
      var rows = Table(ctrl);
      var id = (int?)row["Id"] ?? 0;
      if (id == 0)
        row["Id"] = ++m_LastId;
      else
      {
        rows.RemoveAll(r => (int)r["Id"] == id);
        m_LastId = Math.Max(m_LastId, id);
      }
      rows.Add(row);
      return row;
    }

    private List<JObject> SaveList(string ctrl, JArray rows)
    {
      return rows.Cast<JObject>().Select(r => Save(ctrl, r)).ToList();
    }

    private static object Upload(HttpListenerRequest req)
    {
      var content = new StreamContent(req.InputStream);
      content.Headers.ContentType = MediaTypeHeaderValue.Parse(req.ContentType);
      var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uploads");
      Directory.CreateDirectory(folder);
      foreach (var part in content.ReadAsMultipartAsync().Result.Contents)
      {
        var name = Path.GetFileName(part.Headers.ContentDisposition.FileName.Trim('"'));
        File.WriteAllBytes(Path.Combine(folder, name), part.ReadAsByteArrayAsync().Result);
      }
      return new JObject();
    }
  }
}
