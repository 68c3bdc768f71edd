/*
 * Base web-service client whose virtual methods declare licensing, order, user-session, mail and
 * file operations. GetWebSrvc always returns a WebSrvcV2, which overrides the operations it
 * supports over REST. Most base bodies pass a label to ilLIB.ThrowExceptionNIY and return a
 * default value. A method that the subclass does not override therefore ends in that call, or, for
 * the downloadable methods, in a plain null.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Windows.Forms;
using CloudServices.IntfcV2;
using CloudServices.Models;
using ILVSLib;

namespace CloudServices
{
  public class WebSrvc
  {
    protected const int InvalidDaysLeft = -999;
    protected const int UserIsAliveFailedTriesMax = 5;
    /// <summary>
    /// This counter is per instance, not static, so each object from GetWebSrvc starts at zero
    /// against the maximum of 5.
    /// </summary>
    protected int m_UserIsAliveFailedTries = 0;

    public enum WebSrvcVersion
    {
      wsvV1 = 0,
      wsvV2 = 1
    }

    /// <summary>
    /// GetWebSrvc does not read this value; it returns a WebSrvcV2 either way.
    /// </summary>
    public static WebSrvcVersion CurrentWebSrvcVersion = WebSrvcVersion.wsvV2;
    /// <summary>
    /// Static, so one Guid is created per process and shared by every instance; LogActionToServer
    /// sends it as SessionId.
    /// </summary>
    protected static Guid m_SessionId = Guid.NewGuid();

    /// <summary>
    /// A new instance is returned on each call. The bearer token stored by UserLogin is static,
    /// though, so a login made through one instance authorizes the requests of all later instances.
    /// </summary>
    public static WebSrvc GetWebSrvc()
    {
      return new WebSrvcV2();
    }

    /// <summary>
    /// Several labels differ from the method name, for example "GetTrialDays" for GetTrialDaysLeft,
    /// so search by label when tracing these calls.
    /// </summary>
    public virtual object ActivateProduct(ActivationParams activationParams) { ilLIB.ThrowExceptionNIY("ActivateProduct"); return null; }
    public virtual bool IsServerAvailable() { ilLIB.ThrowExceptionNIY("IsServerAvailable"); return false; }
    public virtual int GetTrialDaysLeft(string sn) { ilLIB.ThrowExceptionNIY("GetTrialDays"); return 0; }
    /// <summary>
    /// WebSrvcV2 does not override this six-parameter overload or the four-parameter WebUserLogin,
    /// so calls to them through GetWebSrvc always reach ThrowExceptionNIY.
    /// </summary>
    public virtual string GetRentalDaysLeft(string dbServerName, string sn, int concurrentUsersNo, bool isForRent, string machineId, ref int daysLeft) { ilLIB.ThrowExceptionNIY("RentalDaysLeft"); return null; }
    public virtual string GetRentalDaysLeft(string sn, ref int daysLeft) { ilLIB.ThrowExceptionNIY("RentalDaysLeftV2"); return null; }
    public virtual bool LogActionToServer(string code, string InstallationId, string MachineId) { ilLIB.ThrowExceptionNIY("LogActionToServer"); return false; }
    public virtual void ActivateSN_V1(string sn, string dbServername, string machineId) { ilLIB.ThrowExceptionNIY("ActivateSN"); }
    public virtual bool TrialPrepareActivation(string trialProductName, string machineId, string email, string password, ref string sn) { ilLIB.ThrowExceptionNIY("ActivateTrial"); return false; }
    public virtual void DeactivateLicense(DeactivationParams deactivationParams) { ilLIB.ThrowExceptionNIY("DeactivateActivation"); }
    public virtual bool SnPrepareActivation(string sn, string dbServerName, string machineId) { ilLIB.ThrowExceptionNIY("PrepareActivation"); return false; }
    public virtual void WebUserLogin(Guid userId, string sn) { ilLIB.ThrowExceptionNIY("WebUserLoginV2"); }
    public virtual void WebUserLogin(Guid userId, string sn, int concurrentUsersNo, string machineId) { ilLIB.ThrowExceptionNIY("WebUserLoginV1"); }
    public virtual void WebUserLogout(Guid userId, string sn) { ilLIB.ThrowExceptionNIY("WebUserLogout"); }
    public virtual void WebUserIsAlive(Guid userId, string sn) { ilLIB.ThrowExceptionNIY("WebUserIsAlive"); }
    public virtual Order LoadOrder_V2(Guid sn) { ilLIB.ThrowExceptionNIY("LoadOrder_V2"); return null; }
    public virtual ViewModel.OrderViewModel LoadOrder_V2(int id) { ilLIB.ThrowExceptionNIY("LoadOrder_V2"); return null; }
    public virtual object GetData_V2(int queryId, Type tp) { ilLIB.ThrowExceptionNIY("GetData_V2"); return null; }
    public virtual ViewModel.OrderViewModel SaveOrder_V2(ViewModel.OrderViewModel order) { ilLIB.ThrowExceptionNIY("SaveOrder"); return null; }
    public virtual int DeleteOrder_V2(int id) { ilLIB.ThrowExceptionNIY("DeleteOrder"); return 0; }
    /// <summary>
    /// These three return null without calling ThrowExceptionNIY; WebSrvcV2 overrides all three.
    /// </summary>
    public virtual List<Downloadable> DownloadablesUpdate(List<Downloadable> downloadables) { return null; }
    public virtual Downloadable LoadDownloadable(int id) { return null; }
    public virtual Downloadable DownloadableSaveFile(VarBinaryAux varBinaryAux) { return null; }
    public virtual bool UploadFile(string FileName) { ilLIB.ThrowExceptionNIY("UploadFile"); return false; }
    public virtual void SendMail(MailRequest mailRequest) { ilLIB.ThrowExceptionNIY("SendMail"); }
  }
}
