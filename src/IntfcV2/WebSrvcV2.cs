using System;
using System.Collections.Generic;
using System.Linq;
using ILVSLib;
using Newtonsoft.Json;
using RestSharp;
using CloudServices.Models;
using System.Security;

namespace CloudServices.IntfcV2
{
  public class WebSrvcV2 : WebSrvc
  {
    private static string m_BaseUrl = System.Environment.GetCommandLineArgs().Contains("WebSrvcLocal") ? "http://localhost:44336" : "https://licensing-api.example";
    private static UserToken m_UserToken = null;

    public WebSrvcV2()
    {
      System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
    }

    [SecuritySafeCritical]
    private (object, alcError) GetResponse<T>(string resource, bool isPost, object obj = null, Dictionary<string, string> prms = null, Type tp = null) where T : class
    {
      var ResClient = new RestClient(m_BaseUrl);
      var ResRequest = new RestRequest(resource);
#if LIBDEBUG
        if (ilLIB.DevMode)
          ResRequest.Timeout = 300000;
#endif
      if (obj != null)
        ResRequest.AddJsonBody(obj);
      else
      if (prms != null)
      {
        foreach (var p in prms)
          ResRequest.AddQueryParameter(p.Key, p.Value);
      }
      if (m_UserToken != null)
        ResRequest.AddHeader("Authorization", "Bearer " + m_UserToken.Token);
      var resp = isPost ? ResClient.Post(ResRequest) : ResClient.Get(ResRequest);
      switch ((int)resp.StatusCode / 100)
      {
        case 2:
          var data = JsonConvert.DeserializeObject(resp.Content, tp == null ? typeof(T) : tp);
          return (data, null);
        case 4:
          try
          {
            alcError E = JsonConvert.DeserializeObject<alcError>(resp.Content);
            if (E.IsBusinessException)
              E.Message = E.BusinessMessageCode;
            return (null, E);
          }
          catch { }
          return (null, new alcError() { StatusCode = (int)resp.StatusCode, Message = resp.StatusDescription });
        case 0:
        case 5:
          return (null, new alcError() { StatusCode = (int)resp.StatusCode, Message = resp.StatusDescription });
      }
      return (null, null);
    }

    [SecuritySafeCritical]
    public override bool IsServerAvailable()
    {
      var resp = GetResponse<ServerInfo>("api/ServerInfo/IsAlive", false);
      if (resp.Item2 == null)
        return (resp.Item1 as ServerInfo).IsAlive;
      else
      {
        ThrowErr(resp.Item2);
        return false;
      }
    }

    [SecuritySafeCritical]
    public List<T> Update<T>(List<T> items, string controllerUpdateMethod)
    {
      var ctrl = controllerUpdateMethod.Split('_');
      var resp = GetResponse<List<T>>("api/" + ctrl[0] + "/" + ctrl[1], true, items);
      if (resp.Item2 == null)
        return resp.Item1 as List<T>;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public List<T> Load<T>(List<T> items, string controllerLoadMethod)
    {
      var ctrl = controllerLoadMethod.Split('_');
      var resp = GetResponse<List<T>>("api/" + ctrl[0] + "/" + ctrl[1], true, items);
      if (resp.Item2 == null)
        return resp.Item1 as List<T>;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public List<Query> GetQueries()
    {
      var resp = GetResponse<List<Query>>("api/Query/GetQueries", false);
      if (resp.Item2 == null)
        return resp.Item1 as List<Query>;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public List<WebPart> GetWebParts(string code)
    {
      var resp = GetResponse<List<WebPart>>($"api/WebParts/GetParts?Code={code}", false);
      if (resp.Item2 == null)
        return resp.Item1 as List<WebPart>;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public override object GetData_V2(int queryId, Type tp)
    {
      var resp = GetResponse<object>($"api/Query/GetData?Id={queryId}", false, tp: tp);
      if (resp.Item2 == null)
        return resp.Item1;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public override ViewModel.OrderViewModel SaveOrder_V2(ViewModel.OrderViewModel order)
    {
      var resp = GetResponse<ViewModel.OrderViewModel>("api/Order/Save", true, order);
      if (resp.Item2 == null)
        return resp.Item1 as ViewModel.OrderViewModel;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }


    [SecuritySafeCritical]
    public override ViewModel.OrderViewModel LoadOrder_V2(int id)
    {
      var resp = GetResponse<ViewModel.OrderViewModel>($"api/Order/Load?Id={id}", false);
      if (resp.Item2 == null)
        return resp.Item1 as ViewModel.OrderViewModel;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public override Order LoadOrder_V2(Guid sn)
    {
      var resp = GetResponse<Order>($"api/Order/LoadBySN?SN={sn}", false);
      if (resp.Item2 == null)
        return resp.Item1 as Order;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public override int DeleteOrder_V2(int id)
    {
      var resp = GetResponse<IntClass>($"api/Order/Delete?Id={id}", true);
      if (resp.Item2 == null)
        return (resp.Item1 as IntClass).Value;
      else
      {
        ThrowErr(resp.Item2);
        return 0;
      }
    }

    [SecuritySafeCritical]
    public List<SNActivation> LoadSNActivation(Guid sn)
    {
      var resp = GetResponse<List<SNActivation>>($"api/SNActivation/LoadBySN?SN={sn}", false);
      if (resp.Item2 == null)
        return resp.Item1 as List<SNActivation>;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public User UserSave(User user)
    {
      var resp = GetResponse<User>("api/User/Save", true, user);
      if (resp.Item2 == null)
        return resp.Item1 as User;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public UserToken UserLogin(User user)
    {
      var resp = GetResponse<UserToken>("api/User/Login", true, user);
      if (resp.Item2 == null)
      {
        m_UserToken = resp.Item1 as UserToken;
        return m_UserToken;
      }
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public ContactUs ContactUsAdd(ContactUs contactUs)
    {
      var resp = GetResponse<ContactUs>("api/ContactUs/Add", true, contactUs);
      if (resp.Item2 == null)
        return resp.Item1 as ContactUs;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public override List<Downloadable> DownloadablesUpdate(List<Downloadable> downloadables)
    {
      var resp = GetResponse<List<Downloadable>>("api/Downloadable/Save", true, downloadables);
      if (resp.Item2 == null)
        return resp.Item1 as List<Downloadable>;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public override Downloadable DownloadableSaveFile(VarBinaryAux varBinaryAux)
    {
      var resp = GetResponse<Downloadable>("api/Downloadable/SaveFile", true, varBinaryAux);
      if (resp.Item2 == null)
        return resp.Item1 as Downloadable;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public override Downloadable LoadDownloadable(int id)
    {
      var resp = GetResponse<Downloadable>($"api/Downloadable/GetById?id={id}", false);
      if (resp.Item2 == null)
        return resp.Item1 as Downloadable;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    [SecuritySafeCritical]
    public bool Test()
    {
      var resp = GetResponse<ContactUs>("api/Test/Get", true);
      if (resp.Item2 == null)
        return true;
      else
      {
        ThrowErr(resp.Item2);
        return false;
      }
    }

    public override void ActivateSN_V1(string sn, string dbServername, string machineId)
    {
    }

    [SecuritySafeCritical]
    public override object ActivateProduct(ActivationParams activationParams)
    {
      var resp = GetResponse<ProductLicenseInfo>("api/Licensing/Activate", true, activationParams);
      if (resp.Item2 == null)
        return resp.Item1 as ProductLicenseInfo;
      else
      {
        ThrowErr(resp.Item2);
        return null;
      }
    }

    public override bool TrialPrepareActivation( string trialProductName, string machineId, string email, string password, ref string sn)
    {
      return true;
    }

    [SecuritySafeCritical]
    public override int GetTrialDaysLeft(string sn)
    {
      var snCleared = sn.Replace("Trial", "").Replace("_", "-");
      Dictionary<string,string> prms = new Dictionary<string, string>();
      prms.Add("sn", snCleared);
      var resp = GetResponse<IntClass>("api/Licensing/GetTrialDaysLeft", false, prms: prms);
      if (resp.Item2 == null)
        return (resp.Item1 as IntClass).Value;
      else
      {
        ThrowErr(resp.Item2);
        return 0;
      }
    }

    [SecuritySafeCritical]
    public override string GetRentalDaysLeft(string sn, ref int daysLeft)
    {
      var snCleared = sn.Replace("_", "-");
      Dictionary<string,string> prms = new Dictionary<string, string>();
      prms.Add("sn", snCleared);
      var resp = GetResponse<IntClass>("api/Licensing/GetRentalDaysLeft", false, prms: prms);
      if (resp.Item2 == null)
      {
        daysLeft = (resp.Item1 as IntClass).Value;
        return string.Empty;
      }
      else
      {
        ThrowErr(resp.Item2);
        return string.Empty;
      }
    }

    [SecuritySafeCritical]
    public override void WebUserLogin(Guid userId, string sn)
    {
      var resp = GetResponse<IntClass>("api/AppUserLogged/UserLogin", true, new AppUserLogged { SN = new Guid(sn), UserId = userId });
      if (resp.Item2 == null)
        return;
      ThrowErr(resp.Item2);
    }

    [SecuritySafeCritical]
    public override void WebUserLogout(Guid userId, string sn)
    {
      var resp = GetResponse<IntClass>("api/AppUserLogged/UserLogout", true, new AppUserLogged { SN = new Guid(sn), UserId = userId });
      if (resp.Item2 == null)
        return;
      ThrowErr(resp.Item2);
    }

    [SecuritySafeCritical]
    public override void WebUserIsAlive(Guid userId, string sn)
    {
      var resp = GetResponse<IntClass>("api/AppUserLogged/UserIsAlive", true, new AppUserLogged { SN = new Guid(sn), UserId = userId });
      if (resp.Item2 == null)
        return;
      ThrowErr(resp.Item2);
    }

    [SecuritySafeCritical]
    public override void DeactivateLicense(DeactivationParams deactivationParams)
    {
      var resp = GetResponse<ProductLicenseInfo>("api/Licensing/Deactivate", true, deactivationParams);
      if (resp.Item2 == null)
        return;
      ThrowErr(resp.Item2);
    }

    public override bool LogActionToServer(string code, string installationId, string machineId)
    {
      try
      {
        var resp = GetResponse<IntClass>("api/ActivityLog/Log", true, new ActivityLogParams { Code = code, InstallationId = installationId, MachineId = machineId, SessionId = WebSrvc.m_SessionId });
        if (resp.Item2 == null)
          return true;
      }
      catch { }
      return false;
    }

    public override bool SnPrepareActivation(string sn, string dbServerName, string machineId)
    {
      return true;
    }

    public override void SendMail(MailRequest mailRequest)
    {
      var resp = GetResponse<ProductLicenseInfo>("api/Mail/send", true, mailRequest);
      if (resp.Item2 == null)
        return;
      ThrowErr(resp.Item2);
    }

    [SecuritySafeCritical]
    public override bool UploadFile(string fileName)
    {
      var ResClient = new RestClient(m_BaseUrl);
      var ResRequest = new RestRequest("/api/Downloadable/UploadFile", Method.POST);
      ResRequest.RequestFormat = DataFormat.Json;
      ResRequest.AddFile("file", fileName);
      var resp = ResClient.Execute(ResRequest);
      return resp.IsSuccessful;
    }

    private void ThrowErr(alcError err)
    {
      ilLIB.ThrowException(
        string.IsNullOrEmpty(err.Message) ?
          string.IsNullOrEmpty(err.BusinessMessageCode) ? err.StatusCode == 0 ? "Server error" : err.StatusCode.ToString() : err.BusinessMessageCode
          : err.Message);
    }
  }
}
