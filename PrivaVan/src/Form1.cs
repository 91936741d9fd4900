/*
 * Watches a Watch folder beside the executable and answers each XML request file with an XML
 * response file. On load it creates the log and the Watch, Processed and Output folders, then
 * starts a timer. Each tick handles every *.xml file in Watch in turn, picks an action from the
 * request's root element name, saves the shared xmlOut under Output with the same file name, and
 * moves the request to Processed. The session, the company and the last loaded sales order are
 * static fields kept across files, so opensession must come before opencompany, and opencompany
 * before any sales order request. OpenCompany and LoadSalesOrder add their own elements to the
 * same xmlOut.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using System.Collections.Generic;

using Sage.Zenvato.API;
using Sage.Zenvato.API.Collections.Generic;
using Sage.Zenvato.API.Exceptions;
using MiritiaCommonFunctions;

namespace PrivaVan
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Application identifier that the opensession request passes to Session.Begin.
        /// </summary>
        private const string strAppKey = "YOUR_SAGE_APPLICATION_ID";
        /// <summary>
        /// Shared Sage session, replaced on every opensession request; it is null until the first
        /// one, so an earlier opencompany request throws on Session.CompanyList and its own catch
        /// logs the error.
        /// </summary>
        private static Sage.Zenvato.API.ZenvatoSession m_apiSession;
        public static Sage.Zenvato.API.ZenvatoSession Session
        {
            get { return m_apiSession; }
            set { m_apiSession = value; }
        }
        /// <summary>
        /// Company opened by the last opencompany request that was granted access; LoadSalesOrder
        /// lists orders through its factories and getsalesorder loads customers through it.
        /// </summary>
        private static Sage.Zenvato.API.Company m_companyContext;
        public static Company Company
        {
            get { return m_companyContext; }
            set { m_companyContext = value; }
        }
        /// <summary>
        /// Sales order last found by LoadSalesOrder; it stays set from one file to the next, so
        /// updatesalesorder reuses it without a new query when the order number matches. Opening a
        /// company or a failed update clears it.
        /// </summary>
        private static Sage.Zenvato.API.SalesOrder m_SalesOrder;
        /// <summary>
        /// Request and response for the file being handled; static so that the static helpers
        /// OpenCompany and LoadSalesOrder can append to xmlOut.
        /// </summary>
        public static XmlDocument xmlIn;
        public static XmlDocument xmlOut;
        /// <summary>
        /// Scratch node reused for every element appended to the response.
        /// </summary>
        public static XmlNode xn;
        /// <summary>
        /// Watch folder, set in Form1_Load; timer1_Tick reads it, so the timer is started only
        /// after it is assigned.
        /// </summary>
        DirectoryInfo dir;
        /// <summary>
        /// Read only by Form1_Activated.
        /// </summary>
        public bool bSilentMode = false;
        /// <summary>
        /// Shared log created in Form1_Load; the static helpers write to it, so it must exist
        /// before the first tick.
        /// </summary>
        public static Logger LOG;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // The log sits beside the executable at DEBUG level, so request bodies and full
            // exception traces written with LogDebug are kept.
            LOG = new Logger(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "MIRITIA-SageInterface.log"), Logger.Level.DEBUG, 1000000);
            LOG.LogDebug(string.Format("Arguments: {0}", string.Join(" ", Environment.GetCommandLineArgs())));
            // bHideFlag starts true, so the setup block below runs whether or not /silent is
            // given; the loop can only set it to true again.
            bool bHideFlag = true;
            try
            {
                foreach (string s in Environment.GetCommandLineArgs())
                {
                    // ToLower makes the match case-insensitive, so /SILENT also counts.
                    if (s.ToLower() == "/silent") bHideFlag = true;
                }
                if (bHideFlag)
                {
                    WindowState = FormWindowState.Minimized;
                    ShowInTaskbar = false;

                    // check for directories
                    dir = new DirectoryInfo(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "Watch"));
                    // CreateDirectory does nothing when the folder already exists, so a restart
                    // keeps earlier output and processed files.
                    Directory.CreateDirectory(dir.FullName);
                    Directory.CreateDirectory(Path.Combine(dir.FullName, "Processed"));
                    Directory.CreateDirectory(Path.Combine(dir.FullName, "Output"));

                    notifyIcon1.Text = Application.ProductName;

                    // A 100 ms interval polls the folder about ten times a second, counted from
                    // the end of the previous batch.
                    timer1.Interval = 100;
                    timer1.Start();
                }
            }
            catch (Exception ex)
            {
                // If creating a folder fails, timer1 is never started and no request is ever
                // processed.
                MessageBox.Show(ex.Message, Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // The timer stays stopped for the whole batch, so a slow Sage call cannot let a second
            // tick pick up the same files; it is restarted after the loop.
            timer1.Stop();
            // Only the top level of Watch is scanned, so files in the Output and Processed
            // subfolders are never read as requests.
            FileInfo[] files = dir.GetFiles("*.xml");
            foreach (FileInfo file in files)
            {
                LOG.LogDebug(string.Format("Input file: {0}", file));

                // remove output and processed files with same names
                try { File.Delete(Path.Combine(file.DirectoryName, "Output", file.Name)); }
                catch (Exception ex)
                {
                    // The message names the input file, not the output path that could not be
                    // deleted.
                    LOG.LogError(string.Format("Error deleting \"{0}\"", file.FullName));
                    LOG.LogDebug(ex.ToString());
                }
                // MoveTo throws when the target exists, so an earlier copy in Processed is removed
                // before the move at the end of this iteration.
                try { File.Delete(Path.Combine(file.DirectoryName, "Processed", file.Name)); }
                catch (Exception ex)
                {
                    LOG.LogError(string.Format("Error deleting \"{0}\"", file.FullName));
                    LOG.LogDebug(ex.ToString());
                }

                // attempt process input
                try
                {
                    // Fresh documents for each file keep one response from leaking into the next;
                    // the session, the company and m_SalesOrder are not reset.
                    xmlIn = new XmlDocument();
                    // With no resolver, external entities and DTDs named in the request are not
                    // fetched during Load.
                    xmlIn.XmlResolver = null;
                    xmlOut = new XmlDocument();
                    // Every response has a root result element; the handlers add child elements to
                    // it or overwrite its text.
                    xmlOut.AppendChild(xmlOut.CreateElement("result"));
                    try
                    {
                        xmlIn.Load(file.FullName);
                        LOG.LogInfo(string.Format("{0} loaded.", file.Name));
                    }
                    catch (Exception ex)
                    {
                        LOG.LogError("Invalid xml.");
                        LOG.LogDebug(ex.ToString());
                        LOG.LogDebug(File.ReadAllText(file.FullName));
                        // After a parse failure xmlIn has no DocumentElement, so the switch is
                        // skipped and the saved response holds only this text.
                        xmlOut.DocumentElement.InnerText = "Invalid xml";
                    }
                    if (xmlIn.DocumentElement != null)
                    {
                        LOG.LogInfo("Incoming request type: " + xmlIn.DocumentElement.Name);
                        // Root names are compared exactly and case-sensitively; any other name
                        // goes to the default case.
                        switch (xmlIn.DocumentElement.Name)
                        {
                            case "opensession":
                                {
                                    LOG.LogInfo("Opening session...");
                                    // OpenSession catches its own failures, so this case always
                                    // logs Success and leaves the response as an empty result
                                    // element.
                                    OpenSession(strAppKey);
                                    LOG.LogInfo("Success!");
                                }; break;
                            case "opencompany":
                                {
                                    try
                                    {
                                        // Gives an empty string when the name element is missing,
                                        // which matches no company and leads to the No company
                                        // specified branch.
                                        string strCompanyName = XmlReadXPath(xmlIn, "/opencompany/name");
                                        CompanyIdentifier companyId = null;
                                        LOG.LogInfo(string.Format("Opening company \"{0}\"...", strCompanyName));
                                        LOG.LogInfo("Retrieving company list...");
                                        CompanyIdentifierList companies = Session.CompanyList();
                                        if (companies == null)
                                        {
                                            LOG.LogError("Unable to retrieve company list.");
                                            // The message box blocks this tick until it is
                                            // dismissed, and the timer stays stopped meanwhile.
                                            System.Windows.Forms.MessageBox.Show("Unable to retrieve company list from Sage!", System.Windows.Forms.Application.ProductName, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                                        }
                                        else
                                        {
                                            LOG.LogInfo("Check company list...");
                                            foreach (CompanyIdentifier ci in companies)
                                            {
                                                LOG.LogDebug(ci.CompanyName, false);
                                                // The match is exact and case-sensitive; if several
                                                // companies share the name, the last one in the list
                                                // wins.
                                                if (ci.CompanyName == strCompanyName)
                                                    companyId = ci;
                                            }
                                        }
                                        // Reached both when the list could not be read and when no
                                        // name matched; neither case writes anything to the
                                        // response.
                                        if (companyId == null)
                                        {
                                            LOG.LogFatal("No company specified!");
                                        }
                                        else
                                        {
                                            LOG.LogInfo(string.Format("Opening company \"{0}\"...", companyId));
                                            // OpenCompany writes the company name and the outcome
                                            // into xmlOut itself.
                                            OpenCompany(companyId);
                                            LOG.LogInfo("Success!");
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LOG.LogError("Error opening company.");
                                        LOG.LogDebug(ex.ToString());
                                    }
                                }; break;
                            case "getsalesorder":
                                {
                                    // An empty or missing orderno makes LoadSalesOrder return
                                    // false without a query.
                                    string strSalesOrder = XmlReadXPath(xmlIn, "/getsalesorder/orderno");
                                    // On false the response holds only what LoadSalesOrder wrote
                                    // (filter, ordercount or error), with no order fields.
                                    if (LoadSalesOrder(strSalesOrder))
                                    {
                                        LOG.LogInfo("Reading sales order details...");
                                        // CreateNode with node type "element" and an empty
                                        // namespace gives plain, unprefixed child elements of
                                        // result.
                                        xn = xmlOut.CreateNode("element", "orderno", "");
                                        xn.InnerText = m_SalesOrder.ReferenceNumber;
                                        xmlOut.DocumentElement.AppendChild(xn);
                                        xn = xmlOut.CreateNode("element", "shiptoname", "");
                                        xn.InnerText = m_SalesOrder.ShipToAddress.Name;
                                        xmlOut.DocumentElement.AppendChild(xn);
                                        xn = xmlOut.CreateNode("element", "shiptoaddr1", "");
                                        xn.InnerText = m_SalesOrder.ShipToAddress.Address.Address1;
                                        xmlOut.DocumentElement.AppendChild(xn);
                                        xn = xmlOut.CreateNode("element", "shiptoaddr2", "");
                                        xn.InnerText = m_SalesOrder.ShipToAddress.Address.Address2;
                                        xmlOut.DocumentElement.AppendChild(xn);
                                        xn = xmlOut.CreateNode("element", "shiptocity", "");
                                        xn.InnerText = m_SalesOrder.ShipToAddress.Address.City;
                                        xmlOut.DocumentElement.AppendChild(xn);
                                        xn = xmlOut.CreateNode("element", "shiptostate", "");
                                        xn.InnerText = m_SalesOrder.ShipToAddress.Address.State;
                                        xmlOut.DocumentElement.AppendChild(xn);
                                        xn = xmlOut.CreateNode("element", "shiptozip", "");
                                        xn.InnerText = m_SalesOrder.ShipToAddress.Address.Zip;
                                        xmlOut.DocumentElement.AppendChild(xn);
                                        xn = xmlOut.CreateNode("element", "pono", "");
                                        xn.InnerText = m_SalesOrder.CustomerPurchaseOrderNumber;
                                        xmlOut.DocumentElement.AppendChild(xn);
                                        xn = xmlOut.CreateNode("element", "shipvia", "");
                                        xn.InnerText = m_SalesOrder.ShipVia;
                                        xmlOut.DocumentElement.AppendChild(xn);
                                        xn = xmlOut.CreateNode("element", "terms", "");
                                        xn.InnerText = m_SalesOrder.TermsDescription;
                                        xmlOut.DocumentElement.AppendChild(xn);
                                        xn = xmlOut.CreateNode("element", "amount", "");
                                        // Two decimals in the current culture, for example 1234.5
                                        // becomes 1234.50.
                                        xn.InnerText = m_SalesOrder.Amount.ToString("0.00");
                                        xmlOut.DocumentElement.AppendChild(xn);
                                        try
                                        {
                                            LOG.LogInfo("Checking for customer reference info...");
                                            // The customer is loaded separately: if anything here
                                            // throws, a customererror element is added, the order
                                            // fields written so far stay, and the lines are still
                                            // listed below.
                                            Customer customer = m_SalesOrder.CustomerReference.Load(m_companyContext);
                                            
                                            xn = xmlOut.CreateNode("element", "custid", "");
                                            xn.InnerText = customer.ID;
                                            xmlOut.DocumentElement.AppendChild(xn);
                                            xn = xmlOut.CreateNode("element", "custacct", "");
                                            xn.InnerText = customer.AccountNumber;
                                            xmlOut.DocumentElement.AppendChild(xn);

                                            foreach (var cfv in customer.CustomFieldValues)
                                            {
                                                // Custom field names become element names prefixed
                                                // cust- with spaces turned into underscores, for
                                                // example Ship Account becomes cust-Ship_Account; a
                                                // name with other characters that are not valid in
                                                // XML names throws and ends the customer block at
                                                // that field.
                                                xn = xmlOut.CreateNode("element", "cust-" + cfv.Key.Replace(" ", "_"), "");
                                                xn.InnerText = cfv.Value.ToString();
                                                xmlOut.DocumentElement.AppendChild(xn);
                                            }

                                            xn = xmlOut.CreateNode("element", "custemail", "");
                                            xn.InnerText = customer.Email;
                                            xmlOut.DocumentElement.AppendChild(xn);

                                            xn = xmlOut.CreateNode("element", "custname", "");
                                            xn.InnerText = customer.Name;
                                            xmlOut.DocumentElement.AppendChild(xn);

                                            // Only the first phone number is reported, and only
                                            // when the customer has one.
                                            if (customer.PhoneNumbers.Count > 0)
                                            {
                                                xn = xmlOut.CreateNode("element", "custphone", "");
                                                xn.InnerText = customer.PhoneNumbers[0].Number;
                                                xmlOut.DocumentElement.AppendChild(xn);
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LOG.LogError("Error retrieving customer info.");
                                            LOG.LogDebug(ex.ToString());
                                            xn = xmlOut.CreateNode("element", "customererror", "");
                                            xn.InnerText = ex.Message;
                                            xmlOut.DocumentElement.AppendChild(xn);
                                        }

                                        LOG.LogInfo("Read sales order lines...");
                                        // All lines are gathered under one salesorderlines
                                        // element, added to the response after the loop so it
                                        // follows the customer fields.
                                        XmlNode xnLines = xmlOut.CreateNode("element", "salesorderlines", "");
                                        foreach (SalesOrderLine line in m_SalesOrder.SalesOrderLines)
                                        {
                                            XmlNode xnLine = xmlOut.CreateNode("element", "line", "");
                                            xn = xmlOut.CreateNode("element", "desc", "");
                                            xn.InnerText = line.Description;
                                            xnLine.AppendChild(xn);
                                            xn = xmlOut.CreateNode("element", "unitprice", "");
                                            xn.InnerText = line.UnitPrice.ToString("0.00");
                                            xnLine.AppendChild(xn);
                                            xn = xmlOut.CreateNode("element", "qty", "");
                                            // The "0" format rounds quantities to whole numbers,
                                            // for example 2.4 becomes 2.
                                            xn.InnerText = line.Quantity.ToString("0");
                                            xnLine.AppendChild(xn);
                                            xn = xmlOut.CreateNode("element", "qtyshipped", "");
                                            xn.InnerText = line.QuantityShipped.ToString("0");
                                            xnLine.AppendChild(xn);
                                            xnLines.AppendChild(xnLine);
                                        }
                                        xmlOut.DocumentElement.AppendChild(xnLines);
                                    }
                                    LOG.LogInfo("GetSalesOrder complete.");
                                }; break;
                            case "updatesalesorder":
                                {
                                    // The number in the request decides which order is edited;
                                    // m_SalesOrder is only a cache of the last lookup.
                                    string strOrderNumber = XmlReadXPath(xmlIn, "/updatesalesorder/orderno");
                                    try
                                    {
                                        LOG.LogInfo(string.Format("Updating sales order {0}", strOrderNumber));
                                        // With no order cached yet, one is loaded first; if none
                                        // is found, m_SalesOrder is still null, the next line
                                        // throws and the catch below writes the message as an
                                        // error element.
                                        if (m_SalesOrder == null)
                                        {
                                            LoadSalesOrder(strOrderNumber);
                                            xn = xmlOut.CreateNode("element", "message", "");
                                            xn.InnerText = m_SalesOrder.ReferenceNumber + " loaded.";
                                            xmlOut.DocumentElement.AppendChild(xn);
                                        }
                                        // An order cached from an earlier request is replaced; if
                                        // the new number is not found, the old order stays cached
                                        // and the check below sends the request to the error
                                        // branch.
                                        if (strOrderNumber != m_SalesOrder.ReferenceNumber)
                                        {
                                            LoadSalesOrder(strOrderNumber);
                                            xn = xmlOut.CreateNode("element", "message", "");
                                            xn.InnerText = m_SalesOrder.ReferenceNumber + " loaded.";
                                            xmlOut.DocumentElement.AppendChild(xn);
                                        }
                                        // Edits happen only on an exact reference match, so a
                                        // failed lookup never changes the order left over from an
                                        // earlier request.
                                        if (strOrderNumber == m_SalesOrder.ReferenceNumber)
                                        {
                                            xn = xmlOut.CreateNode("element", "orderno", "");
                                            xn.InnerText = m_SalesOrder.ReferenceNumber;
                                            xmlOut.DocumentElement.AppendChild(xn);
                                            string strVal;
                                            strVal = XmlReadXPath(xmlIn, "/updatesalesorder/shipdate");
                                            DateTime shipDate;
                                            // DateTime.TryParse uses the current culture; a
                                            // missing or unparseable shipdate leaves the ship date
                                            // unchanged, and a parsed one is echoed as MM/dd/yyyy.
                                            if (DateTime.TryParse(strVal, out shipDate))
                                            {
                                                m_SalesOrder.ShipDate = shipDate;
                                                xn = xmlOut.CreateNode("element", "shipdate", "");
                                                xn.InnerText = shipDate.ToString("MM/dd/yyyy");
                                                xmlOut.DocumentElement.AppendChild(xn);
                                            }
                                            strVal = XmlReadXPath(xmlIn, "/updatesalesorder/totchg");
                                            decimal freightAmount;
                                            // totchg sets FreightAmount; a missing or non-numeric
                                            // value leaves freight unchanged, and a parsed one is
                                            // echoed with two decimals, for example 12.5 becomes
                                            // 12.50.
                                            if (decimal.TryParse(strVal, out freightAmount))
                                            {
                                                m_SalesOrder.FreightAmount = freightAmount;
                                                xn = xmlOut.CreateNode("element", "freightamount", "");
                                                xn.InnerText = freightAmount.ToString("0.00");
                                                xmlOut.DocumentElement.AppendChild(xn);
                                            }
                                            strVal = XmlReadXPath(xmlIn, "/updatesalesorder/trackno");
                                            if (strVal.Length > 0)
                                            {
                                                // Notes are only ever appended, each ending in a
                                                // carriage return, so the same tracking number sent
                                                // twice appears twice.
                                                m_SalesOrder.CustomerNote += "Tracking : " + strVal + "\r";
                                                xn = xmlOut.CreateNode("element", "trackno", "");
                                                xn.InnerText = strVal;
                                                xmlOut.DocumentElement.AppendChild(xn);
                                            }
                                            strVal = XmlReadXPath(xmlIn, "/updatesalesorder/customernote");
                                            if (strVal.Length > 0)
                                            {
                                                m_SalesOrder.CustomerNote += strVal + "\r";
                                                xn = xmlOut.CreateNode("element", "customernote", "");
                                                xn.InnerText = strVal;
                                                xmlOut.DocumentElement.AppendChild(xn);
                                            }
                                            // All the edits are written in one Save; if it throws,
                                            // the catch adds an error element and drops
                                            // m_SalesOrder, so the next update loads it again.
                                            m_SalesOrder.Save();
                                            // Setting InnerText on the root removes every child
                                            // added above, including the filter, ordercount and
                                            // message elements, so a saved update answers with
                                            // just result containing success.
                                            xmlOut.DocumentElement.InnerText = "success";
                                        }
                                        else
                                        {
                                            xn = xmlOut.CreateNode("element", "error", "");
                                            xn.InnerText = "Error updating sales order";
                                            xmlOut.DocumentElement.AppendChild(xn);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LOG.LogError("Error updating sales order.");
                                        LOG.LogDebug(ex.ToString());
                                        xn = xmlOut.CreateNode("element", "error", "");
                                        xn.InnerText = ex.Message;
                                        xmlOut.DocumentElement.AppendChild(xn);
                                        // Edits that were not saved are not kept for the next update.
                                        m_SalesOrder = null;
                                    }
                                }; break;
                            case "exit":
                                {
                                    LOG.LogFatal("Exiting...");
                                    // Closing the main form ends Application.Run in Program.Main.
                                    Close();
                                }; break;
                            default:
                                {
                                    LOG.LogWarn("Unhandling xml document type.");
                                    // Unknown request types still get a response and are moved to
                                    // Processed like any other file.
                                    xmlOut.DocumentElement.InnerText = "Invalid xml document";
                                }; break;
                        }
                    }
                }
                catch (Exception ex1)
                {
                    // Anything that escapes the handlers is only logged; the response saved below
                    // keeps whatever was written before the failure.
                    LOG.LogFatal(ex1.ToString());
                }
                try
                {
                    // save output and move files to processed
                    LOG.LogInfo("Moving input/output files...");
                    // If Save fails, the move is skipped and the request stays in Watch, so it is
                    // handled again on the next tick.
                    xmlOut.Save(Path.Combine(file.DirectoryName, "Output", file.Name));
                    file.MoveTo(Path.Combine(file.DirectoryName, "Processed", file.Name));
                }
                catch (Exception ex)
                {
                    LOG.LogError(string.Format("Error moving input/output files {0}", file.Name));
                    LOG.LogDebug(ex.ToString());
                }

            }
            timer1.Start();
        }

        private void exitToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Exit item of the tray icon's context menu.
            Close();
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Hides the tray icon on close so it does not stay behind in the notification area.
            notifyIcon1.Visible = false;
            CloseCompany();
        }

        /// <summary>
        /// Returns the text of the first node matching the XPath, or an empty string when none
        /// matches, because reading InnerText on null throws and is caught; callers treat the empty
        /// string as a missing field.
        /// </summary>
        private string XmlReadXPath(XmlDocument xmlDoc, string strXPath)
        {
            XmlNode myNode = xmlDoc.SelectSingleNode(strXPath);
            try { return myNode.InnerText; }
            catch { return ""; }
        }

        private void Form1_Activated(object sender, EventArgs e)
        {
            // bSilentMode is never set to true in this file, so this does nothing unless other
            // code sets it.
            if (bSilentMode) Visible = false;
        }

        /// <summary>
        /// Any existing session is ended first, so repeated opensession requests replace the
        /// session instead of adding more; failures are logged and written to the console but
        /// nothing is added to the response.
        /// </summary>
        public static void OpenSession(string appKeyID)
        {
            try
            {
                if (Session != null)
                {
                    CloseCompany();
                    CloseSession();
                }
                Session = new ZenvatoSession();
                // If Begin throws, Session still refers to this new session object that never
                // began.
                Session.Begin(appKeyID);
            }
            catch (ApplicationIdentifierExpiredException ex)
            {
                LOG.LogError("Your application identifier has expired.");
                LOG.LogDebug(ex.ToString());
                DisplayError("Your application identifier has expired.", ex);
            }
            catch (ApplicationIdentifierRejectedException ex)
            {
                LOG.LogError("Your application identifier was rejected.");
                LOG.LogDebug(ex.ToString());
                DisplayError("Your application identifier was rejected.", ex);
            }
            catch (ZenvatoException ex)
            {
                LOG.LogError("Connection error.");
                LOG.LogDebug(ex.ToString());
                DisplayError("Connection error", ex);
            }
            catch (Exception ex)
            {
                LOG.LogError("Sage connection error.");
                LOG.LogDebug(ex.ToString());
                DisplayError("Sage connection error", ex);
            }
        }

        public static void CloseSession()
        {
            try
            {
                // Only an active session is ended; Company is not closed here.
                if ((m_apiSession != null) && (Session.SessionActive))
                {
                    Session.End();
                    Console.WriteLine("Company closed.");
                }
            }
            catch (ZenvatoException ex)
            {
                LOG.LogError("There was a problem closing Sage 50 Session.");
                LOG.LogDebug(ex.ToString());
                DisplayError("There was a problem closing Sage 50 Session.", ex);
            }
        }

        /// <summary>
        /// Access is requested before opening, and only Granted opens the company. The companyname
        /// element added first survives only on failure, because on success the root's InnerText
        /// replaces it with the success message.
        /// </summary>
        private static void OpenCompany(CompanyIdentifier companyId)
        {
            XmlNode xn;
            try
            {
                xn = xmlOut.CreateNode("element", "companyname", "");
                xn.InnerText = companyId.CompanyName;
                xmlOut.DocumentElement.AppendChild(xn);
                AuthorizationResult grantedAccessLevel = Session.RequestAccess(companyId);
                if (grantedAccessLevel == AuthorizationResult.Granted)
                {
                    // create company context, closing the previous company and dropping the order
                    // cached from it
                    CloseCompany();
                    Company = Session.Open(companyId);
                    m_SalesOrder = null;

                    Console.WriteLine("Successfully connected to " + companyId.CompanyName);
                    xmlOut.DocumentElement.InnerText = "Successfully connected to " + companyId.CompanyName;
                }
                else
                {
                    DisplayError("Unable to connect to the company due to insufficient authorization.\r\n" +
                        "Your current access status is:\r\n" + grantedAccessLevel.ToString(), null);
                    // The refused access level is added to the response as an error element, and
                    // Company is left as it was.
                    xn = xmlOut.CreateNode("element", "error", "");
                    xn.InnerText = "Unable to connect to the company due to insufficient authorization. " +
                        "Your current access status is:" + grantedAccessLevel.ToString();
                    xmlOut.DocumentElement.AppendChild(xn);
                }
            }
            catch (AuthorizationException ex)
            {
                DisplayError("There was a problem with authorization.", ex);
                xn = xmlOut.CreateNode("element", "error", "");
                xn.InnerText = "There was a problem with authorization.";
                xmlOut.DocumentElement.AppendChild(xn);
            }
            catch (ZenvatoException ex)
            {
                DisplayError("There was a problem opening company.", ex);
                xn = xmlOut.CreateNode("element", "error", "");
                xn.InnerText = "There was a problem opening company.";
                xmlOut.DocumentElement.AppendChild(xn);
            }
        }

        /// <summary>
        /// Closes the open company, reporting a failure only through DisplayError.
        /// </summary>
        private static void CloseCompany()
        {
            try
            {
                if (Company != null)
                {
                    Company.Close();
                }
            }
            catch (ZenvatoException ex)
            {
                DisplayError("There was an problem closing company.", ex);
            }
        }

        /// <summary>
        /// Looks up one order by reference number with a pair of filters, at least and at most the
        /// same value, which together match only equal references. It adds filter and ordercount
        /// elements to xmlOut, or an error element if anything throws, for example when no company
        /// is open. It sets m_SalesOrder to the first result whenever one is found, but returns
        /// true only when that result's reference equals the number exactly.
        /// </summary>
        private static bool LoadSalesOrder(string strOrderNumber)

        {
            bool bResult = false;
            XmlNode xn;
            try
            {
                // An empty number skips the query, returns false and leaves m_SalesOrder as it
                // was.
                if (strOrderNumber.Length > 0)
                {


                    FilterExpression filterExpression = FilterExpression.AndAlso(
                        FilterExpression.GreaterThanOrEqual(FilterExpression.Property("SalesOrder.ReferenceNumber"), FilterExpression.Constant(strOrderNumber)),
                        FilterExpression.LessThanOrEqual(FilterExpression.Property("SalesOrder.ReferenceNumber"), FilterExpression.Constant(strOrderNumber))
                    );
                    xn = xmlOut.CreateNode("element", "filter", "");
                    xn.InnerText = filterExpression.ToString();
                    xmlOut.DocumentElement.AppendChild(xn);
                    SalesOrderList salesOrders = Form1.Company.Factories.SalesOrderFactory.List();
                    LoadModifiers modifiers = LoadModifiers.Create();
                    modifiers.Filters = filterExpression;
                    salesOrders.Load(modifiers);
                    xn = xmlOut.CreateNode("element", "ordercount", "");
                    xn.InnerText = salesOrders.Count.ToString();
                    xmlOut.DocumentElement.AppendChild(xn);
                    // With no match, m_SalesOrder keeps the order from an earlier lookup.
                    if (salesOrders.Count > 0)
                    {
                        m_SalesOrder = salesOrders[0];
                        if (m_SalesOrder.ReferenceNumber == strOrderNumber)
                            bResult = true;

                    }
                }
            }
            catch (Exception ex)
            {
                xn = xmlOut.CreateNode("element", "error", "");
                xn.InnerText = ex.Message;
                xmlOut.DocumentElement.AppendChild(xn);
            }
            return bResult;
        }

        /// <summary>
        /// Appends the exception message after a blank line, for example Connection error, two line
        /// breaks, then the message; the text goes only to the console, not to the log or the
        /// response.
        /// </summary>
        private static void DisplayError(string ErrorMessage, Exception Ex)
        {
            if (Ex != null)
            {
                ErrorMessage = string.Format("{0}{1}{1}{2}", ErrorMessage, Environment.NewLine, Ex.Message);
            }

            Console.WriteLine(ErrorMessage);
        }

        /// <summary>
        /// Builds the path of the first free numbered name: Path\Filename.Extension, then
        /// Filename(1), Filename(2) and so on. For example, with Filename report and Extension xml,
        /// if report.xml and report(1).xml exist it returns report(2).xml. When Extension is
        /// omitted it takes the text after the last dot in Filename and strips it from Filename.
        /// </summary>
        public static string GetNextFileName(string Path, string Filename, string Extension = null)
        {
            int iCounter = 0;
            string iCounterStr = "";
            //Extract the Extension from the filename first if parameter isn't supplied
            if (Extension == null)
            {
                Extension = "";
                // Requiring the dot at index 1 or later means a name that only starts with a dot,
                // such as .config, gets no extension.
                if (Filename.LastIndexOf(".") >= 1)//1 or you get an index error if the first character is the .
                {
                    Extension = Filename.Substring(Filename.LastIndexOf(".") + 1);
                    Filename = Filename.Substring(0, Filename.LastIndexOf("."));
                }
            }
            // The counter only grows until a free name is found; the check and the caller's later
            // use of the name are separate steps.
            while (File.Exists(Path + @"\" + Filename + iCounterStr + "." + Extension))
            {
                iCounter++;
                iCounterStr = "(" + iCounter.ToString() + ")";
            }
            return Path + @"\" + Filename + iCounterStr + "." + Extension;
        }
    }
}
