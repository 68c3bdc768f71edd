/*
 * Runs remote queries through the SOAP client's DBOp call. LoadFromServer builds a one-row
 * parameter table with BuildParameterTable, which stores string values encrypted by Encrypt, then
 * calls DBOp with code 1. An empty result string means success, and any other string is an error
 * message.
 */
using ILStandardLIB;
using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace CloudServices.IntfcV1
{
  public class WebServiceLibrary
  {
    /// <summary>
    /// A new client is created for each call. If the call throws, dt keeps the value it came in
    /// with.
    /// </summary>
    public string DBOp(int codeId, DataTable parameters, ref DataTable dt)
    {
      ActivationService actSrvc = new ActivationService();

      string r = "";
      try
      {
        r = actSrvc.DBOp(codeId, parameters, ref dt);
      }
      catch (Exception ex)
      {
        // Exceptions are turned into a message so that callers only ever check the returned
        // string.
        r = "Problem in server operation (" + ex.Message + ")";
      }

      return r;
    }

    private string Encrypt(string PlainText)
    {
      string Key = "<ENCRYPTION_KEY>";
      try
      {
        // Initialize the crypto provider.
        TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider();
        MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

        UTF8Encoding utf8encoder = new UTF8Encoding();
        // The MD5 hash gives a 16-byte key, which TripleDES accepts as a two-part key.
        tdes.Key = md5.ComputeHash(utf8encoder.GetBytes(Key));
        tdes.Mode = CipherMode.ECB;

        byte[] InputByteArray = utf8encoder.GetBytes(PlainText);
        string s = System.Convert.ToBase64String(tdes.CreateEncryptor().TransformFinalBlock(InputByteArray, 0, InputByteArray.Length));
        // The '/' characters of the Base64 output are replaced with '$'.
        return s.Replace('/', '$');
      }
      catch
      {
        // Any failure, such as a null PlainText, yields null.
        return null;
      }
    }

    /// <summary>
    /// The three arrays are read in parallel by index, so pType and pVal must be at least as long
    /// as Name. Only "S" and "I" types are accepted.
    /// </summary>
    public DataTable BuildParameterTable(string[] Name, string[] pType, string[] pVal)
    {
      DataTable dtPrms = new DataTable("prms");
      for (int i = 0; i < Name.Length; i++)
      {
        DataColumn col1 = dtPrms.Columns.Add(Name[i]);

        if (pType[i] == "S")
        {
          col1.DataType = typeof(string);
          if (pVal[i] == null)
            col1.MaxLength = 255;
          else
            col1.MaxLength = Encrypt(pVal[i]).Length;
        }
        else
          if (pType[i] == "I")
          col1.DataType = typeof(int);
        else
          throw new Exception("type not defined");
      }

      DataRow dr = dtPrms.NewRow();

      for (int i = 0; i < Name.Length; i++)
        dr[i] = pType[i] == "I" ? (object)pVal[i] : Encrypt(pVal[i]);

      dtPrms.Rows.Add(dr);

      return dtPrms;
    }

    public DataTable LoadFromServer(string qryText, string name)
    {
      DataTable dt = null;

      try
      {
        Cursor.Current = Cursors.WaitCursor;

        DataTable prms = BuildParameterTable(new string[] { "Spec_q", "Spec_t" }, new string[] { "S", "S" }, new string[] { qryText, name });

        // On an error message the wait cursor is still reset by the finally block.
        string cd = DBOp(1, prms, ref dt); // code #1 returns a DataTable

        if (cd != "")
        {
          MessageBox.Show(cd);
          return null;
        }
      }
      finally
      {
        Cursor.Current = Cursors.Default;
      }

      return dt;
    }
  }
}
