/*
 * WebSrvcV1 runs the licensing operations of its WebSrvc base against a remote database through
 * WebServiceLibrary.DBOp, builds SQL text with string.Format from SqlText-escaped values, and
 * reads the results into DataTables. Trial and rental day counts use the database clock when
 * IsServerAvailable succeeds; otherwise they fall back to a local control-file flag that counts
 * down a 30-day grace period, and the flag is cleared on the next successful server check.
 * SnPrepareActivation checks activation quotas on SerialNumberActivations and resets the
 * SerialNumber row, while ActivateSN_V1 reuses or adds an activated row for the caller. Web
 * sessions live in alcUsersLogged and their machine keys in alcSerialMachineKeys. Serial-number
 * and installation-info IDs are cached in static fields that every instance shares.
 */
using ILStandardLIB;
using ILVSLib;
using ILVSLib.Datastores;
using System;
using System.Data;
using System.Linq;
using DevExpress.XtraEditors;
using System.Windows.Forms;
using CloudServices.Models;

namespace CloudServices.IntfcV1
{
    public class WebSrvcV1 : WebSrvc
    {
        /// <summary>
        /// Static cache of the alcAMPInstallationInfo row ID, filled by GetInfoIdFromServer while
        /// it is zero or less; once set, it is returned for any machine and installation arguments,
        /// in every instance.
        /// </summary>
        static private int m_InfoId;
        /// <summary>
        /// Static cache of the SerialNumber ID, filled by GetSnId while it is zero or less; once
        /// set, GetSnId returns it whatever serial it is given.
        /// </summary>
        static private int m_SerialNoId;

        /// <summary>
        /// Length in days of the offline grace countdown in GetDaysFromCtrlFile, and also the trial
        /// length written into new trial serials by TrialPrepareActivation.
        /// </summary>
        private const int ExtraDays = 30;
        /// <summary>
        /// Distinct machine keys allowed per licence unit: DoPrepareActivation caps them at this
        /// times the order quantity and WebUserLogin at this times concurrentUsersNo, e.g. a
        /// quantity of 2 allows 8 keys.
        /// </summary>
        private const int MaxInstallationsPerConcurrentUser = 4;
        /// <summary>
        /// Control-file flag name; its value is the grace start date written as "year.month.day".
        /// </summary>
        private const string ExtraDateSet = "ExtraDateSet";

        private WebServiceLibrary m_WebSrvcLib;

        public WebSrvcV1()
        { 
            m_WebSrvcLib = new WebServiceLibrary();
        }

        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g.
        /// O'Brien becomes O''Brien; null is returned as null.
        /// </summary>
        private static string SqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region IntfcV1

        /// <summary>
        /// Each call creates a new ActivationService and passes it the serial, machine key and
        /// database server name from the parameters.
        /// </summary>
        public override object ActivateProduct(ActivationParams activationParams)
        {   
            ActivationService activationService = new ActivationService();
            return activationService.ActivateProduct(activationParams.SerialNumber, activationParams.MachineKey, activationParams.DbServerName);
        }

        /// <summary>
        /// Setting the flag to null makes the next offline GetDaysFromCtrlFile start a fresh 30-day
        /// countdown.
        /// </summary>
        private void ClearCtrlFile()
        {
            ilStandardLIB.UpdateCtrlFileFlag(ExtraDateSet, null);
        }

        /// <summary>
        /// Returns the offline grace days left: ExtraDays minus the whole days elapsed since the
        /// date stored in the control file, starting that date on first use.
        /// </summary>
        private int GetDaysFromCtrlFile()
        {
            int daysLeft ;
            string dateSet = ilStandardLIB.GetCtrlFileFlag(ExtraDateSet);
            // First offline use: the full 30 days are returned and today is stamped as the start.
            if (string.IsNullOrEmpty(dateSet))
            {
                daysLeft = ExtraDays;
                SetDateToCtrlFile();
            }
            else
            {
                // The three parts are read in the order SetDateToCtrlFile wrote them: year, month,
                // then day.
                int yy = ilStandardLIB.s2i(ilStandardLIB.StrUpToToken(ref dateSet, "."));
                int mm = ilStandardLIB.s2i(ilStandardLIB.StrUpToToken(ref dateSet, ".")); 
                int dd = ilStandardLIB.s2i(ilStandardLIB.StrUpToToken(ref dateSet, ".")); 

                DateTime now = DateTime.Now;
                DateTime dt = new DateTime(yy, mm, dd);
                // The stored date is at midnight and now carries the time of day, so ts.Days
                // counts only full days; a start ten days ago gives 30 - 10 = 20, and after 30
                // days the result is zero or negative.
                TimeSpan ts = now - dt;
                daysLeft = ExtraDays - ts.Days;
            }
   
            return daysLeft;
        }

        private void SetDateToCtrlFile()
        {
            // An existing start date is never overwritten, so repeated offline calls keep counting
            // from the first one.
            if (string.IsNullOrEmpty(ilStandardLIB.GetCtrlFileFlag(ExtraDateSet)))
            {
                DateTime now = DateTime.Now;
                // Month and day are written without zero padding, which the numeric parsing in
                // GetDaysFromCtrlFile accepts.
                ilStandardLIB.UpdateCtrlFileFlag(ExtraDateSet, string.Format("{0}.{1}.{2}",now.Year, now.Month, now.Day));
            }
        }

        /// <summary>
        /// The server counts as reachable only when DBOp returns an empty status string for a
        /// request against the SerialNumber table; exceptions from DBOp are not caught here.
        /// </summary>
        public override bool IsServerAvailable()
        {
            DataTable dt = null;
            return m_WebSrvcLib.DBOp(0, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t" }, new string[] { "S" }, new string[] { "SerialNumber", ""}), ref dt) == "";
        }

        /// <summary>
        /// Online, the result is TrialDays minus whole days between ActivationDate and the server's
        /// current date, e.g. 30 trial days with activation 12 days ago gives 18, and the
        /// control-file flag is cleared; offline, GetDaysFromCtrlFile supplies the value.
        /// </summary>
        public override int GetTrialDaysLeft(string sn)
        {
            int daysLeft;
            if (IsServerAvailable())
            {
                DataTable dt = null;
                // GetDate() is selected as ServerDate so the elapsed time is measured on the
                // database clock rather than the local one.
                string q = string.Format("Select *, GetDate() as ServerDate From SerialNumber Where Serial = '{0}'", SqlText(sn));
                q = m_WebSrvcLib.DBOp(1, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t", "Spec_q" }, new string[] { "S", "S" }, new string[] { "SerialNumber", q }), ref dt);
                // A failed query or any row count other than one returns InvalidDaysLeft before
                // the control file is cleared.
                if (q != "" || dt == null || dt.Rows.Count != 1)
                    return this.InvalidDaysLeft;
                TimeSpan ts = Convert.ToDateTime(dt.Rows[0]["ServerDate"].ToString()) - Convert.ToDateTime(dt.Rows[0]["ActivationDate"].ToString());
                int trialDays = Convert.ToInt32(dt.Rows[0]["TrialDays"].ToString());
                daysLeft = trialDays - ts.Days;
                ClearCtrlFile();
            }
            else
            {
                daysLeft = GetDaysFromCtrlFile();
            }

            return daysLeft;
        }
#region GetRentalDaysLeft

        /// <summary>
        /// Returns an error message, empty on success, and reports days through daysLeft, which
        /// starts at InvalidDaysLeft. The rental period is a fixed 365 days from the order date;
        /// offline, the control-file grace countdown is used instead.
        /// </summary>
        public override string GetRentalDaysLeft(string dbServerName, string sn, int concurrentUsersNo, bool isForRent, string machineId, ref int daysLeft)
        {
            daysLeft = this.InvalidDaysLeft;
            string msg = string.Empty;
            if (IsServerAvailable())
            {
                string q = string.Format("Select Orders.Date, GetDate() as ServerDate From SerialNumber Inner Join SerialNumberActivations On SerialNumberActivations.SerialNumberID = SerialNumber.ID Inner Join Orders On (Orders.ID = SerialNumber.OrderID)Where (SerialNumber.Serial = '{0}')", SqlText(sn));
                // Without a database server, a concurrent rental serial matches any of its
                // activations, and other serials match only this machine key; with a server name,
                // rows match by DBServername.
                if (dbServerName == "")
                {
                    if (!(concurrentUsersNo > 0 & isForRent))
                        q += string.Format(" and (SerialNumberActivations.MachineKey = '{0}')", SqlText(machineId));
                }
                else
                {
                    q += string.Format(" and (SerialNumberActivations.DBServername = '{0}')", SqlText(dbServerName));
                }
                DataTable dt = null;
                q = m_WebSrvcLib.DBOp(1, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t", "Spec_q" }, new string[] { "S", "S" }, new string[] { "SerialNumberActivations", q }), ref dt);
                // The message is DBOp's own status text, or a resource string when no table came
                // back; daysLeft then stays InvalidDaysLeft.
                if (q != "" || dt == null)
                    msg = q != "" ? q : RsrcMngr.GetStrRsrc("ProblemAccessingServer");
                else if (dt.Rows.Count == 0)
                {
                    // A serial with no matching activation row is given 1 day.
                    daysLeft = 1;
                }
                else
                {
                    // An order placed 300 days before the server date gives 365 - 300 = 65 days
                    // left.
                    TimeSpan ts = Convert.ToDateTime(dt.Rows[0]["ServerDate"].ToString()) - Convert.ToDateTime(dt.Rows[0]["Date"].ToString());
                    int trialDays = 365;
                    daysLeft = trialDays - ts.Days;
                }
                // Runs whenever the server was reachable, even when the query failed, so the
                // offline countdown restarts next time.
                ClearCtrlFile();
            }
            else
            {
                daysLeft = GetDaysFromCtrlFile();
            }

            return msg;
        }
#endregion
        /// <summary>
        /// Inserts the machine/installation pair only if it is not there yet, then reads it back to
        /// get its ID, so repeated calls never add a duplicate row; the result is cached in
        /// m_InfoId.
        /// </summary>
        private int GetInfoIdFromServer(string installationId, string machineId)
        {
            if (m_InfoId <= 0)
            {
                string qry = string.Format("SELECT * FROM alcAMPInstallationInfo Where MachineId = '{0}' and InstallationId = '{1}'", SqlText(machineId), SqlText(installationId));
                string insertQry = string.Format("IF NOT EXISTS ({0}) \r\n Insert Into alcAMPInstallationInfo (MachineId,InstallationId) Values ('{1}','{2}')", qry, SqlText(machineId), SqlText(installationId));
                DataTable dt = null;
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(3, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_q" }, new string[] { "S" }, new string[] { insertQry }), ref dt));

                dt = null;
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t", "Spec_q" }, new string[] { "S", "S" }, new string[] { "alcAMPInstallationInfo", qry }), ref dt));
                // Reads the first row, relying on the preceding insert to guarantee that one
                // exists.
                m_InfoId = Convert.ToInt32(dt.Rows[0]["ID"].ToString());             
            }

            return m_InfoId;
        }

        /// <summary>
        /// Builds a detached one-row alcAMPLog table holding the base class's session ID, the
        /// installation-info ID and the action code; the column limits Code to 50 characters.
        /// </summary>
        private DataTable AddActionRowToServer(string code, string InstallationId, string MachineId)
        {
            DataSet ds = new DataSet();
            DataTable t = ds.Tables.Add("alcAMPLog");
            t.Columns.Add("SessionId", typeof(Guid));
            t.Columns.Add("InfoId", typeof(int));
            t.Columns.Add("Code", typeof(string)).MaxLength = 50;

            DataRow r = t.NewRow();
            r["SessionId"] = m_SessionId;
            r["InfoId"] = GetInfoIdFromServer(InstallationId, MachineId);
            r["Code"] = code; 

            t.Rows.Add(r);

            return t;
        }

        /// <summary>
        /// Any exception, including one from GetInfoIdFromServer, is caught and turned into a false
        /// result; the message is shown only in DevMode.
        /// </summary>
        public override bool LogActionToServer(string code, string InstallationId, string MachineId)
        {
            try
            {
                DataTable dt = AddActionRowToServer(code, InstallationId, MachineId);
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(2, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_k" }, new string[] { "S" }, new string[] { "Id" }), ref dt));    
            }
            catch (Exception ex)
            {
                if (ilLIB.DevMode)
                    ilLIB.MsgBox(ex.Message);
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Joins on order, product and rental flag so the row is the order line that produced this
        /// serial; exactly one row is expected.
        /// </summary>
        private DataRow OrderItem(string sn)
        {
            string q = string.Format("Select OrderItems.* From SerialNumber Inner Join OrderItems On ((OrderItems.OrderID = SerialNumber.OrderID) and (OrderItems.ProductID = SerialNumber.ProductID)) and (OrderItems.IsForRent = SerialNumber.IsForRent)Where Serial = '{0}'", SqlText(sn));
            DataTable dt = null;
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_q", "Spec_t" }, new string[] { "S", "S" }, new string[] { q, "OrderItem" }), ref dt));
            if (dt.Rows.Count != 1)
                ilLIB.MessageExceptionRsrc("OrderItemNotFound");
            return dt.Rows[0];
        }

        /// <summary>
        /// Looks up the serial and its activations, scoped as in GetRentalDaysLeft, then marks the
        /// first activated row, or a new row when none is activated, as activated with the server
        /// date, and writes the table back.
        /// </summary>
        public override void ActivateSN_V1(string sn, string dbServerName, string machineId)
        {
            string qry = string.Format("Select *, GetDate() as ServerDate From SerialNumber Where Serial = '{0}'", SqlText(sn));
            DataTable dt = null;
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t", "Spec_q" }, new string[] { "S", "S" }, new string[] { "SerialNumber", qry }), ref dt));
            if (dt.Rows.Count != 1)
                ilLIB.ThrowExceptionSNH(string.Format("SN not found ({0}) (200)", sn));
            int concurrentUsersNo = Convert.ToInt32(dt.Rows[0]["ConcurrentUsersNo"].ToString());
            bool isForRent = Convert.ToBoolean(dt.Rows[0]["IsForRent"].ToString());
            // Concurrent rental serials without a database server look at all their activations;
            // other serials filter by machine key or, when a server is given, by its Unicode name.
            if (dbServerName == "")
            {
                if( concurrentUsersNo > 0 & isForRent)
                    qry = string.Format("Select * From SerialNumberActivations Where (SerialNumberID = {0})", dt.Rows[0]["ID"]);
                else
                    qry = string.Format("Select * From SerialNumberActivations Where (SerialNumberID = {0}) and (MachineKey = '{1}')", dt.Rows[0]["ID"], SqlText(machineId));
            }
            else
                qry = string.Format("Select * From SerialNumberActivations Where (SerialNumberID = {0}) and (DBServername = N'{1}')", dt.Rows[0]["ID"], SqlText(dbServerName));

            DataTable activations = null;
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t", "Spec_q" }, new string[] { "S", "S" }, new string[] { "SerialNumberActivations", qry }), ref activations));
            // & binds tighter than &&, so this reads Count == 1 && no server && (concurrent &
            // rental): such a serial with exactly one activation is left unchanged.
            if (activations.Rows.Count == 1 && dbServerName == "" && concurrentUsersNo > 0 & isForRent)
                return ;
            
            DataRow drNow = null;
            foreach(DataRow r in activations.Rows)
                if (Convert.ToBoolean(r["Activated"].ToString()))
                {
                    drNow = r;
                    break;
                }

            // A new row carries the serial ID, machine key, server name and user count so it
            // matches the filters used by the other lookups.
            if (drNow == null)
            {
                drNow = activations.NewRow();
                drNow["SerialNumberID"] = dt.Rows[0]["ID"];  
                drNow["MachineKey"] = machineId;
                drNow["DBServername"] = dbServerName;
                drNow["ConcurrentUsersNo"] = concurrentUsersNo;
                activations.Rows.Add(drNow);
            }           
               
            drNow["Activated"] = true;
            // The server date stored here is what GetTrialDaysLeft later subtracts from to count
            // elapsed trial days.
            drNow["ActivationDate"] = dt.Rows[0]["ServerDate"];
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(2, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_k" }, new string[] { "S" }, new string[] { "ID" }), ref activations));
        }

        /// <summary>
        /// For a concurrent rental serial with no database server that is already activated, resets
        /// Activated to 0 and ActivationsLeft to 1 with a direct update; every other serial is left
        /// untouched.
        /// </summary>
        private void PrepareStandAloneRentActivation(string sn)
        {
            string qry = string.Format("Select  * From SerialNumber Where Serial = '{0}'", SqlText(sn));
            DataTable dt = null;
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_q", "Spec_t" }, new string[] { "S", "S" }, new string[] { qry, "SerialNumber" }), ref dt));
            if (dt.Rows.Count != 1)
                ilLIB.MessageExceptionRsrc("SerialNoNotFound");
            int concurrentUsersNo = Convert.ToInt32(dt.Rows[0]["ConcurrentUsersNo"].ToString());
            bool isForRent = Convert.ToBoolean(dt.Rows[0]["IsForRent"].ToString());
            bool activated = Convert.ToBoolean(dt.Rows[0]["Activated"].ToString());            
            // A DBNull DBServerName converts to an empty string, so a missing server name counts
            // as standalone.
            if (dt.Rows[0]["DBServerName"].ToString() == "" && concurrentUsersNo > 0 & isForRent & activated)
            {
                qry = string.Format("Update SerialNumber Set Activated = 0, ActivationsLeft = 1 Where Serial = '{0}'", SqlText(sn));
                dt = null;
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(3, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_q" }, new string[] { "S"}, new string[] { qry }), ref dt));
            }
        }

        /// <summary>
        /// Hashes the UTF-16 bytes of the password with SHA-1 and returns Base64; the 20-byte hash
        /// always gives the same 28-character string for a given password, which SaveUserInfo
        /// compares against the stored value.
        /// </summary>
        private string EncodePassword(string password)
        {
            byte[] js;
            js = System.Text.Encoding.Unicode.GetBytes(password);
            System.Security.Cryptography.HashAlgorithm sha;
            sha = System.Security.Cryptography.HashAlgorithm.Create("SHA1");
            byte[] ret = sha.ComputeHash(js);
            return Convert.ToBase64String(ret);
        }

        /// <summary>
        /// Returns the customer ID for an email: an existing customer must give the same password
        /// hash, and otherwise a new customer row is written and read back to obtain its ID.
        /// </summary>
        private int SaveUserInfo(string email, string password)
        {
            string encodedPassword = EncodePassword(password);
            DataTable dt = null;
            string q = string.Format("Select * From Customers Where Email = N'{0}'", SqlText(email));
            DataTable qdt = m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t", "Spec_q" }, new string[] { "S", "S" }, new string[] { "Customers", q });
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, qdt, ref dt));
            // Any count other than one, including duplicates, takes the insert path.
            if (dt.Rows.Count == 1)
            {
                if (encodedPassword != dt.Rows[0]["password"].ToString())
                    ilLIB.MessageExceptionRsrc("EmailExists");
            }
            else
            {
                // All four DBOp calls reuse qdt, so the final one leaves dt holding the row that
                // matches this email, whose Id is read below.
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(0, qdt, ref dt));
                DataRow dr = dt.NewRow();
                dr["email"] = email;
                dr["password"] = encodedPassword;
                dt.Rows.Add(dr);
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(2, qdt, ref dt));
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, qdt, ref dt));
            }

            return Convert.ToInt32(dt.Rows[0]["Id"].ToString());         
        }

        /// <summary>
        /// ProductId is placed in the SQL without quotes, so it must be numeric text. Any row count
        /// other than one is reported, and a product in family "1" raises msg when msg is not
        /// empty; TrialPrepareActivation uses this to refuse a second trial only for that family.
        /// </summary>
        private DataRow GetProduct(string ProductId, string msg)
        {
            string qry = string.Format("Select * From Products Where ID = {0}", ProductId);
            DataTable qdt = m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_q", "Spec_t" }, new string[] { "S", "S" }, new string[] { qry, "Products" });
            DataTable dt = null;
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, qdt, ref dt));
            if (dt.Rows.Count != 1)
                ilLIB.ThrowExceptionSNH(string.Format("Product not found ({0}) ({1})", ProductId, dt.Rows.Count));
            if (dt.Rows.Count == 1 && dt.Rows[0]["ProductFamilyID"].ToString() == "1" && msg != "")
                ilLIB.MessageException(msg);
            return dt.Rows[0];
        }

        /// <summary>
        /// Creates a trial serial for the customer with the given email, refusing a second trial of
        /// the same product on this machine or for this customer. It returns false when the server
        /// is unreachable or no customer ID results, and it restores the cursor in all cases.
        /// </summary>
        public override bool TrialPrepareActivation(string trialProductName, string machineId, string email, string password, ref string sn)
        {
            sn = string.Empty;
            Cursor cursor = Cursor.Current;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                if (!IsServerAvailable())
                    return false;
                int CustomerId = SaveUserInfo(email, password);
                if (CustomerId <= 0)
                    return false;

                DataTable dt = null;
                string q = string.Format("Select * From Products Where Name = N'{0}'", SqlText(trialProductName));
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t", "Spec_q" }, new string[] { "S", "S" }, new string[] { "Prd", q }), ref dt));
                if (dt.Rows.Count != 1)
                    ilLIB.ThrowExceptionSNH(string.Format("{0} not found", trialProductName));
                int ProductId = Convert.ToInt32(dt.Rows[0]["ID"].ToString());
                q = string.Format("Select * From SerialNumber Where (MachineKey = '{0}') and (ProductID = {1})", SqlText(machineId), ProductId);
                DataTable qdt = m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t", "Spec_q" }, new string[] { "S", "S" }, new string[] { "SerialNumber", q });
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, qdt, ref dt));
                // Only serials starting with "Trial", compared case-insensitively, count as
                // earlier trials; GetProduct then decides whether they block a new one.
                foreach (DataRow r in dt.Rows)
                    if (r["Serial"].ToString().IndexOf("Trial", StringComparison.OrdinalIgnoreCase) == 0)
                        GetProduct(r["ProductID"].ToString(), "There is already a trial version in this machine");

                q = string.Format("Select * From SerialNumber Where (CustomerID = {0}) and (ProductID = {1})", CustomerId, ProductId);
                qdt = m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t", "Spec_q" }, new string[] { "S", "S" }, new string[] { "SerialNumber", q });
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, qdt, ref dt));
                foreach (DataRow r in dt.Rows)
                    if (r["Serial"].ToString().IndexOf("Trial", StringComparison.OrdinalIgnoreCase) == 0)
                        GetProduct(r["ProductID"].ToString(), "There is already a trial version for this customer");

                int trialDays = ExtraDays;
                // "Trial" followed by a 36-character GUID with its hyphens replaced by underscores
                // gives a 41-character serial.
                sn = "Trial" + Guid.NewGuid().ToString().Replace('-', '_');
                // q still holds the customer query from the earlier duplicate check; the new row
                // is added to the dt filled here.
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(0, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t" }, new string[] { "S" }, new string[] { "SerialNumber", q }), ref dt));
                DataRow drNew = dt.NewRow();
                drNew["serial"] = sn;
                drNew["ProductID"] = ProductId;
                drNew["trialdays"] = trialDays;
                drNew["CustomerId"] = CustomerId;
                drNew["ActivationsLeft"] = 1;
                drNew["IsForRent"] = false;

                dt.Rows.Add(drNew);
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(2, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_k" }, new string[] { "S" }, new string[] { "Serial", q }), ref dt));
            }   finally
            {
                Cursor.Current = cursor;
            }

            return true;
        }

        /// <summary>
        /// Only when exactly one activated row matches the serial and machine key is it marked
        /// deactivated with the server date; zero or several matches change nothing.
        /// </summary>
        public override void DeactivateLicense(DeactivationParams deactivationParams)
        {
            string qry = string.Format("Select *, GetDate() as ServerDate From SerialNumber Where Serial = '{0}'", SqlText(deactivationParams.SerialNumber));
            DataTable dt = null;
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t", "Spec_q" }, new string[] { "S", "S" }, new string[] { "SerialNumber", qry }), ref dt));
            if (dt.Rows.Count != 1)
                ilLIB.ThrowExceptionSNH(string.Format("SN not found ({0}) (200)", deactivationParams.SerialNumber));

            qry = string.Format("Select * From SerialNumberActivations Where (SerialNumberID = {0}) and (MachineKey = '{1}') and (Activated = 1)", dt.Rows[0]["ID"], SqlText(deactivationParams.MachineKey));
            DataTable activations = null;
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t", "Spec_q" }, new string[] { "S", "S" }, new string[] { "SerialNumberActivations", qry }), ref activations));
            if (activations.Rows.Count == 1)
            { 
                activations.Rows[0]["Activated"] = false;
                activations.Rows[0]["DeactivationDate"] = dt.Rows[0]["ServerDate"];
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(2, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_k" }, new string[] { "S" }, new string[] { "ID" }), ref activations));
            }
        }

        /// <summary>
        /// Checks whether a serial may be activated for this machine or database server, then
        /// resets its SerialNumber row. It returns false only when the user declines after an
        /// invalid-server warning.
        /// </summary>
        private bool DoPrepareActivation(string sn, string dbServerName, string machineId)
        {
            // An unreachable server name is not fatal: answering Yes continues the activation.
            if (dbServerName != "" && !SQLServerDatastore.IsValidServer(dbServerName))
                if (XtraMessageBox.Show(RsrcMngr.GetStrRsrc("SQLServerNotValid"), "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                    return false;
            string qry = string.Format("Select  * From SerialNumber Where Serial = '{0}'", SqlText(sn));
            DataTable dt = null;
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_q", "Spec_t" }, new string[] { "S", "S" }, new string[] { qry, "SerialNumber" }), ref dt));
            if (dt.Rows.Count != 1)
                ilLIB.MessageExceptionRsrc("SerialNoNotFound");

            int concurrentUsersNo = Convert.ToInt32(dt.Rows[0]["ConcurrentUsersNo"].ToString());
            bool isForRent = Convert.ToBoolean(dt.Rows[0]["IsForRent"].ToString());
            int quantity = Convert.ToInt32(this.OrderItem(sn)["Quantity"]);
            // Concurrent rental serials look at all of their activations; other serials look only
            // at rows still marked Activated.
            if( concurrentUsersNo > 0 & isForRent)
                qry = string.Format("Select * From SerialNumberActivations Where (SerialNumberID = {0})", dt.Rows[0]["ID"]);
            else
                qry = string.Format("Select SerialNumberActivations.* From SerialNumber Inner Join SerialNumberActivations On SerialNumberActivations.SerialNumberID = SerialNumber.ID Where (SerialNumberActivations.Activated = 1) and (Serial = '{0}')", SqlText(sn));

            DataTable activations = null;
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_q", "Spec_t" }, new string[] { "S", "S" }, new string[] { qry, "SNActivations" }), ref activations));
            if( activations.Rows.Count == 1 && concurrentUsersNo > 0 & isForRent)
                return true;

            // Counting: with a server, a row on the same server must have this machine key or
            // SerialNoHasAlreadyBeenActivated is raised. Without a server, server rows add their
            // ConcurrentUsersNo and machine rows add 1 each, stopping at this machine's row. With
            // quantity 3, one server row of 2 users plus one other machine gives 3 ≥ 3, so it is
            // refused.
            int concurrentUsedNo = 0;
            bool machineKeyFound = false; 
            if (activations.Rows.Count > 0)
            {
                foreach (DataRow r in activations.Rows)
                {
                    if (dbServerName != "")
                    {
                        if (r["DBServerName"] != System.DBNull.Value && ilLIB.IsEqual(r["DBServerName"].ToString(), dbServerName))
                        {
                            if (r["MachineKey"] != System.DBNull.Value && ilLIB.IsEqual(r["MachineKey"].ToString(), machineId))
                            {
                                machineKeyFound = true;
                                break;
                            }
                            ilLIB.MessageExceptionRsrc("SerialNoHasAlreadyBeenActivated");
                        }
                    }
                    else
                    {
                        if (r["DBServerName"] != System.DBNull.Value && r["DBServerName"].ToString() != "")
                            concurrentUsedNo += (int)ilLIB.s2d(r["ConcurrentUsersNo"].ToString());
                        else
                        {
                            if (r["MachineKey"] != System.DBNull.Value && ilLIB.IsEqual(r["MachineKey"].ToString(), machineId))
                            {
                                machineKeyFound = true;
                                break;
                            }
                            ++concurrentUsedNo;
                        }
                    }
                }
            }
            if (!machineKeyFound && concurrentUsedNo >= quantity)
                ilLIB.MessageExceptionRsrc("SerialNoHasAlreadyBeenActivated");

            // Groups every activation row of the serial, activated or not, by machine key to count
            // distinct machines. Above 4 × quantity the request is refused; at exactly that number
            // it passes only if this machine, compared case-insensitively, is already among them.
            qry = string.Format("Select MachineKey From SerialNumberActivations Where (SerialNumberID = {0}) Group By MachineKey", dt.Rows[0]["ID"]);
            DataTable activationsInfo = null;
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(1, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_t", "Spec_q" }, new string[] { "S", "S" }, new string[] { "SerialNumberActivations", qry }), ref activationsInfo));
            int maxMachineKeysNo = MaxInstallationsPerConcurrentUser;
            bool maxMachinesReached = activationsInfo.Rows.Count > maxMachineKeysNo * quantity;
            if (!maxMachinesReached && activationsInfo.Rows.Count == maxMachineKeysNo * quantity)
            {
                maxMachinesReached = true;
                foreach (DataRow r in activationsInfo.Rows)
                    if (string.Compare(r["MachineKey"].ToString(), machineId, true) == 0)
                    {
                        maxMachinesReached = false;
                        break;
                    }
            }
            if ( maxMachinesReached)
                ilLIB.MessageExceptionRsrc("MachineKeysPerLicenseUnitExceeded");

            // The serial is reset to not activated with one activation left, and the row is
            // written back to the database.
            dt.Rows[0]["Activated"] = false;
            dt.Rows[0]["ActivationsLeft"] = 1;
            dt.Rows[0]["ConcurrentUsersNo"] = concurrentUsersNo;
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(2, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_k" }, new string[] { "S" }, new string[] { "Serial" }), ref dt));
            return true; 
        }

        /// <summary>
        /// Runs the quota checks first; the rental reset runs only when they return true.
        /// </summary>
        public override bool SnPrepareActivation(string sn, string dbServerName, string machineId)
        {
            if (!DoPrepareActivation(sn, dbServerName, machineId))
                return false;

            PrepareStandAloneRentActivation(sn);
            return true;
        }

        /// <summary>
        /// Looks up the serial's ID once and caches it in m_SerialNoId; it requires exactly one
        /// matching row.
        /// </summary>
        private int GetSnId(string sn)
        {
            if (m_SerialNoId <= 0)
            { 
                DataTable dt = m_WebSrvcLib.LoadFromServer(string.Format("Select ID From SerialNumber Where Serial = '{0}'", SqlText(sn)), "temp");
                if (dt.Rows.Count != 1)
                    ilLIB.ThrowExceptionSNH("Serial number not found");
                m_SerialNoId = Convert.ToInt32(dt.Rows[0]["ID"].ToString());
            }

            return m_SerialNoId;        
        }

        /// <summary>
        /// Purges stale sessions, registers this machine key when it is new (the install cap is
        /// skipped in DevMode), then inserts the user's session and counts the serial's sessions.
        /// With concurrentUsersNo 2, a third live login gives a count of 3, so that user is logged
        /// out again and the error propagates.
        /// </summary>
        public override void WebUserLogin(Guid userId, string sn, int concurrentUsersNo, string machineId)
        {
            WebDeleteInactiveUsers(sn);
            DataTable dt = m_WebSrvcLib.LoadFromServer(string.Format("Select MachineKey From alcSerialMachineKeys Where (SerialNoId = {0})", GetSnId(sn)), "temp");
            // DataTable.Select uses its own expression syntax, where doubling single quotes also
            // escapes them.
            DataRow[] dr = dt.Select(string.Format("MachineKey = '{0}'", SqlText(machineId)));
            if (dr.Length == 0)
            {
                if (!ilLIB.DevMode && !(dt.Rows.Count < MaxInstallationsPerConcurrentUser * concurrentUsersNo))
                    ilLIB.ThrowException("Maximum number of installations exceeded");
                string q = string.Format("Insert Into alcSerialMachineKeys (SerialNoId, MachineKey) Values ({0}, '{1}')", GetSnId(sn), SqlText(machineId));
                dt = null;
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(3, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_q" }, new string[] { "S" }, new string[] { q }), ref dt));
            }

            string qry = string.Format("Insert Into alcUsersLogged (SerialNoId, UserId, LastAccess) Values ({0}, '{1}', GETDATE())", GetSnId(sn), userId);
            dt = null;
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(3, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_q" }, new string[] { "S" }, new string[] { qry }), ref dt));
            dt = m_WebSrvcLib.LoadFromServer(string.Format("Select Count(*) From alcUsersLogged Where (SerialNoId = {0})", GetSnId(sn)), "temp");
            if (Convert.ToInt32(dt.Rows[0][0]) > concurrentUsersNo)
            {
                // If MaxUsersNoReached is raised, the session row just inserted is deleted before
                // the same exception is rethrown, so a refused login does not hold a seat.
                try
                {
                    ilLIB.MessageExceptionRsrc("MaxUsersNoReached");
                }
                catch
                {
                    WebUserLogout(userId, sn);
                    throw;
                }
            }
        }
        /// <summary>
        /// Deletes sessions whose LastAccess is more than 2 minutes from the server time in either
        /// direction; a null LastAccess becomes the base date and is always removed, so
        /// WebUserIsAlive must refresh a session within 2 minutes.
        /// </summary>
        private void WebDeleteInactiveUsers (string sn)
        {
            string q = string.Format("Delete From alcUsersLogged Where (SerialNoId = {0}) and (Abs(Datediff(MINUTE,IsNull(LastAccess,0),GETDATE())) > 2)", GetSnId(sn));
            DataTable dt = null;
            ilLIB.ThrowException(m_WebSrvcLib.DBOp(3, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_q" }, new string[] { "S" }, new string[] { q }), ref dt));            
        }

        /// <summary>
        /// The DBOp status is not checked, so a failed delete is silent.
        /// </summary>
        public override void WebUserLogout(Guid userId, string sn)
        {
            string q = string.Format("Delete From alcUsersLogged Where (SerialNoId = {0}) and (UserId = '{1}')", GetSnId(sn), userId);
            DataTable dt = null;
            m_WebSrvcLib.DBOp(3, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_q" }, new string[] { "S" }, new string[] { q }), ref dt);
        }

        /// <summary>
        /// A success resets the failure counter; each failure shows the error with 5 minus the
        /// failures so far. The fifth consecutive failure leaves 0 tries and exits the application.
        /// </summary>
        public override void WebUserIsAlive(Guid userId, string sn)
        {
            string q = string.Format("Update alcUsersLogged Set LastAccess = GETDATE() Where (SerialNoId = {0}) and (UserId = '{1}')", GetSnId(sn), userId);
            DataTable dt = null;
            try
            {
                ilLIB.ThrowException(m_WebSrvcLib.DBOp(3, m_WebSrvcLib.BuildParameterTable(new string[] { "Spec_q" }, new string[] { "S" }, new string[] { q }), ref dt));
                m_UserIsAliveFailedTries = 0;
            }
            catch ( Exception ex)
            {
                ++m_UserIsAliveFailedTries;
                int triesLeft = 5 - m_UserIsAliveFailedTries;
                XtraMessageBox.Show(ex.Message + "\n\r" + string.Format("{0} tries left", triesLeft));
                if (triesLeft <= 0)
                    Application.Exit();
            }
        }
        #endregion IntfcV1
    }
}
