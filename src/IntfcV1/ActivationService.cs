namespace CloudServices.IntfcV1
{
  using System;
  using System.Web.Services;
  using System.Diagnostics;
  using System.Web.Services.Protocols;
  using System.ComponentModel;
  using System.Data;

  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.0.30319.1")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Web.Services.WebServiceBindingAttribute(Name = "ActivationServiceSoap", Namespace = "http://tempuri.org/")]
  public class ActivationService : System.Web.Services.Protocols.SoapHttpClientProtocol
  {

    private System.Threading.SendOrPostCallback ActivateProductOperationCompleted;

    private System.Threading.SendOrPostCallback DBOpOperationCompleted;

    /// <remarks/>
    public ActivationService()
    {
      this.Url = "http://activation.vendor.example/ActivationService.asmx";
    }

    /// <remarks/>
    public event ActivateProductCompletedEventHandler ActivateProductCompleted;

    /// <remarks/>
    public event DBOpCompletedEventHandler DBOpCompleted;

    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ActivateProduct", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public CloudServices.Models.ProductLicenseInfo ActivateProduct(string productKey, string machineHash, string dbServerName)
    {
      object[] results = this.Invoke("ActivateProduct", new object[] {
                        productKey,
                        machineHash,
                        dbServerName});
      return ((CloudServices.Models.ProductLicenseInfo)(results[0]));
    }

    /// <remarks/>
    public System.IAsyncResult BeginActivateProduct(string productKey, string machineHash, string dbServerName, System.AsyncCallback callback, object asyncState)
    {
      return this.BeginInvoke("ActivateProduct", new object[] {
                        productKey,
                        machineHash,
                        dbServerName}, callback, asyncState);
    }

    /// <remarks/>
    public object EndActivateProduct(System.IAsyncResult asyncResult)
    {
      object[] results = this.EndInvoke(asyncResult);
      return ((object)(results[0]));
    }

    /// <remarks/>
    public void ActivateProductAsync(string productKey, string machineHash, string dbServerName)
    {
      this.ActivateProductAsync(productKey, machineHash, dbServerName, null);
    }

    /// <remarks/>
    public void ActivateProductAsync(string productKey, string machineHash, string dbServerName, object userState)
    {
      if ((this.ActivateProductOperationCompleted == null))
      {
        this.ActivateProductOperationCompleted = new System.Threading.SendOrPostCallback(this.OnActivateProductOperationCompleted);
      }
      this.InvokeAsync("ActivateProduct", new object[] {
                        productKey,
                        machineHash,
                        dbServerName}, this.ActivateProductOperationCompleted, userState);
    }

    private void OnActivateProductOperationCompleted(object arg)
    {
      if ((this.ActivateProductCompleted != null))
      {
        System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
        this.ActivateProductCompleted(this, new ActivateProductCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }

    /// <remarks/>
    [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/DBOp", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
    public string DBOp(int codeId, System.Data.DataTable parameters, ref System.Data.DataTable dt)
    {
      object[] results = this.Invoke("DBOp", new object[] {
                        codeId,
                        parameters,
                        dt});
      dt = ((System.Data.DataTable)(results[1]));
      return ((string)(results[0]));
    }

    /// <remarks/>
    public System.IAsyncResult BeginDBOp(int codeId, System.Data.DataTable parameters, System.Data.DataTable dt, System.AsyncCallback callback, object asyncState)
    {
      return this.BeginInvoke("DBOp", new object[] {
                        codeId,
                        parameters,
                        dt}, callback, asyncState);
    }

    /// <remarks/>
    public string EndDBOp(System.IAsyncResult asyncResult, out System.Data.DataTable dt)
    {
      object[] results = this.EndInvoke(asyncResult);
      dt = ((System.Data.DataTable)(results[1]));
      return ((string)(results[0]));
    }

    /// <remarks/>
    public void DBOpAsync(int codeId, System.Data.DataTable parameters, System.Data.DataTable dt)
    {
      this.DBOpAsync(codeId, parameters, dt, null);
    }

    /// <remarks/>
    public void DBOpAsync(int codeId, System.Data.DataTable parameters, System.Data.DataTable dt, object userState)
    {
      if ((this.DBOpOperationCompleted == null))
      {
        this.DBOpOperationCompleted = new System.Threading.SendOrPostCallback(this.OnDBOpOperationCompleted);
      }
      this.InvokeAsync("DBOp", new object[] {
                        codeId,
                        parameters,
                        dt}, this.DBOpOperationCompleted, userState);
    }

    private void OnDBOpOperationCompleted(object arg)
    {
      if ((this.DBOpCompleted != null))
      {
        System.Web.Services.Protocols.InvokeCompletedEventArgs invokeArgs = ((System.Web.Services.Protocols.InvokeCompletedEventArgs)(arg));
        this.DBOpCompleted(this, new DBOpCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
      }
    }

    /// <remarks/>
    public new void CancelAsync(object userState)
    {
      base.CancelAsync(userState);
    }
  }

}
