/*
 * Drives the PrivaVan.exe process that the class fixture starts by dropping request files into its
 * Watch folder. The tests check the XML responses, the log and the installation's Companies.xml.
 * One process serves every test in RunningProgramTests, so each test opens the session and company
 * it needs rather than relying on state left by another. Every request has a name of its own,
 * because Send waits for Processed/name and reads the response from Output/name. Parallel runs are
 * turned off for the whole assembly because RunningProgram uses fixed Watch and log paths in the
 * output folder.
 */
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrivaVan.Tests
{
    /// <summary>
    /// The requests, sent to the running program through its Watch folder.
    /// </summary>
    public class RunningProgramTests : IClassFixture<RunningProgram>
    {
        /// <summary>
        /// The tests expect access to this company to be granted. Tidewater Tools, further down, is
        /// expected to be denied.
        /// </summary>
        private const string OpenKestrel = "<opencompany><name>Kestrel Outdoor Goods</name></opencompany>";
        private readonly RunningProgram m_program;

        public RunningProgramTests(RunningProgram program)
        {
            m_program = program;
        }

        /// <summary>
        /// Opens a session and the company before the request itself, using three distinct file
        /// names, so that the result does not depend on which test ran earlier.
        /// </summary>
        private XmlDocument SendToCompany(string name, string request)
        {
            m_program.Send(name + "-session", "<opensession/>");
            m_program.Send(name + "-company", OpenKestrel);
            return m_program.Send(name, request);
        }

        /// <summary>
        /// Names of the response root's children in document order, used to assert a response's
        /// exact shape.
        /// </summary>
        private static string[] ChildNames(XmlDocument response)
        {
            return response.DocumentElement.ChildNodes.Cast<XmlNode>().Select(node => node.Name).ToArray();
        }

        [Fact]
        public void OpenSessionAnswersAnEmptyResult()
        {
            XmlDocument response = m_program.Send("session", "<opensession/>");

            // XmlDocument writes an empty result element as "<result />", so this asserts that the
            // element has no content at all.
            Assert.Equal("<result />", response.OuterXml);
        }

        [Fact]
        public void OpenCompanyConnectsOnlyToAGrantedKnownName()
        {
            m_program.Send("company-session", "<opensession/>");

            Assert.Equal("Successfully connected to Kestrel Outdoor Goods", m_program.Send("company-known", OpenKestrel).DocumentElement.InnerXml);
            // An unknown name and a request with no name both answer an empty result. Only the
            // missing name is then looked for in the log.
            Assert.Equal("<result />", m_program.Send("company-unknown", "<opencompany><name>Nobody Ltd</name></opencompany>").OuterXml);
            Assert.Equal("<result />", m_program.Send("company-none", "<opencompany/>").OuterXml);
            Assert.Contains("No company specified!", File.ReadAllText(RunningProgram.Log));
            XmlDocument denied = m_program.Send("company-denied", "<opencompany><name>Tidewater Tools</name></opencompany>");
            // A denied company answers the company name and an error whose text ends with the
            // access result.
            Assert.Equal(new[] { "companyname", "error" }, ChildNames(denied));
            Assert.EndsWith("Denied", denied.SelectSingleNode("/result/error").InnerText);
        }

        [Fact]
        public void GetSalesOrderGivesTheOrderItsCustomerAndLines()
        {
            XmlDocument response = SendToCompany("get", "<getsalesorder><orderno>10001</orderno></getsalesorder>");

            // The filter is the FilterExpression text for a range from the order number to itself,
            // so exactly the orders whose reference equals "10001" match.
            Assert.Equal("(SalesOrder.ReferenceNumber >= \"10001\") AndAlso (SalesOrder.ReferenceNumber <= \"10001\")", response.SelectSingleNode("/result/filter").InnerText);
            Assert.Equal("1", response.SelectSingleNode("/result/ordercount").InnerText);
            // The amount is each line's quantity times its unit price, plus the order's freight.
            Assert.Equal("1207.94", response.SelectSingleNode("/result/amount").InnerText);
            Assert.Equal("UPS 88X21", response.SelectSingleNode("/result/cust-Ship_Account").InnerText);
            Assert.Equal("555-0142", response.SelectSingleNode("/result/custphone").InnerText);
            Assert.Equal(3, response.SelectNodes("/result/salesorderlines/line").Count);

            XmlDocument unknown = m_program.Send("get-unknown", "<getsalesorder><orderno>99999</orderno></getsalesorder>");
            // With no matching order, the response stops after the filter and a count of 0,
            // without amount, customer or line elements.
            Assert.Equal(new[] { "filter", "ordercount" }, ChildNames(unknown));
            Assert.Equal("0", unknown.SelectSingleNode("/result/ordercount").InnerText);
        }

        [Fact]
        public void UpdateSalesOrderSavesIntoTheCompanyData()
        {
            XmlDocument response = SendToCompany("update", "<updatesalesorder><orderno>10002</orderno><shipdate>2026-12-24</shipdate>"
                + "<totchg>12.5</totchg><trackno>1Z999</trackno><customernote>Leave at dock</customernote></updatesalesorder>");

            // The update answers the bare word success, and the ship date, freight and note are
            // checked in the data file rather than in the response.
            Assert.Equal("<result>success</result>", response.OuterXml);
            // Read back after the update, the amount includes the new freight of 12.5, so the
            // lines come to 410.50 − 12.50 = 398.00.
            Assert.Equal("410.50", m_program.Send("update-read", "<getsalesorder><orderno>10002</orderno></getsalesorder>")
                .SelectSingleNode("/result/amount").InnerText);
            XDocument data = XDocument.Load(m_program.Installation.DataFile);
            XElement order = data.Descendants("salesorder").Single(element => (string)element.Attribute("reference") == "10002");
            // SetAttributeValue writes a DateTime with a time part after the date, so only the
            // start of the attribute is compared.
            Assert.StartsWith("2026-12-24", (string)order.Attribute("shipdate"));
            Assert.Equal(12.5m, (decimal)order.Attribute("freight"));
            // The note is built as "Tracking : " and the tracking number, then the customer note,
            // with a carriage return after each part.
            Assert.Equal("Tracking : 1Z999\rLeave at dock\r", (string)order.Attribute("note"));

            // The same number in another company is that company's order, not the cached one.
            XElement other = new XElement(data.Root.Element("company"));
            // The copy carries the first company's orders, including 10002, under a new name.
            other.SetAttributeValue("name", "Kestrel West");
            data.Root.Add(other);
            // Saved while the program runs. The stub reads Companies.xml on every call, so the new
            // company can be opened without a restart.
            data.Save(m_program.Installation.DataFile);
            m_program.Send("update-other-company", "<opencompany><name>Kestrel West</name></opencompany>");
            // With only a tracking number given, the copy's note gains one more "Tracking : 2Z"
            // part, and the first company's order keeps its note. Where returns the original first
            // because data.Root.Add put the copy last.
            m_program.Send("update-other", "<updatesalesorder><orderno>10002</orderno><trackno>2Z</trackno></updatesalesorder>");
            Assert.Equal(new[] { "Tracking : 1Z999\rLeave at dock\r", "Tracking : 1Z999\rLeave at dock\rTracking : 2Z\r" },
                XDocument.Load(m_program.Installation.DataFile).Descendants("salesorder")
                    .Where(element => (string)element.Attribute("reference") == "10002").Select(element => (string)element.Attribute("note")));

            // An order number that the open company lacks is answered with an error element.
            XmlDocument unknown = m_program.Send("update-unknown", "<updatesalesorder><orderno>55555</orderno><totchg>1</totchg></updatesalesorder>");
            Assert.NotNull(unknown.SelectSingleNode("/result/error"));
        }

        [Fact]
        public void BadRequestsAreAnsweredAndMoved()
        {
            // Text that is not well-formed XML and a well-formed document with an unknown root get
            // different answers.
            Assert.Equal("<result>Invalid xml</result>", m_program.Send("bad-xml", "<getsalesorder>").OuterXml);
            Assert.Equal("<result>Invalid xml document</result>", m_program.Send("bad-root", "<hello/>").OuterXml);
            // A request that fails to parse is still moved to Processed and not left in Watch.
            Assert.True(File.Exists(Path.Combine(RunningProgram.Watch, "Processed", "bad-xml.xml")));
        }
    }

    /// <summary>
    /// The start and the exit request, each on a program of its own.
    /// </summary>
    public class ProgramLifetimeTests
    {
        [Fact]
        public void StartCreatesTheLogAndFoldersAndAnswersBeforeAnyCompanyIsOpen()
        {
            // Uses a program of its own instead of the fixture, so that the Watch folder and log
            // are deleted first and no session or company is open yet.
            using (RunningProgram program = new RunningProgram())
            {
                XmlDocument response = program.Send("early", "<getsalesorder><orderno>10001</orderno></getsalesorder>");

                // A sales order request before any company is open is answered with an error
                // rather than left unanswered.
                Assert.NotNull(response.SelectSingleNode("/result/error"));
                Assert.True(File.Exists(RunningProgram.Log));
                // The request has been moved out of Watch, as it is for processed requests.
                Assert.False(File.Exists(Path.Combine(RunningProgram.Watch, "early.xml")));
            }
        }

        [Fact]
        public void ExitEndsTheProgram()
        {
            using (RunningProgram program = new RunningProgram())
            {
                // Send returns only once the exit request is in Processed and its response exists
                // in Output.
                program.Send("exit", "<exit/>");

                // Dispose would kill the process anyway, so this checks that the program ends by
                // itself within 20 seconds.
                Assert.True(program.Process.WaitForExit(20000));
            }
        }
    }
}
