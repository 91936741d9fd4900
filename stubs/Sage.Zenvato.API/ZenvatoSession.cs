/*
 * Stand-in for the Zenvato accounting program's API (Sage.Zenvato.API), which is not to be had
 * here. A session lists the companies of Companies.xml, the data file beside this dll, and opens
 * those whose recorded access is Granted.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Sage.Zenvato.API.Collections.Generic;
using Sage.Zenvato.API.Exceptions;

namespace Sage.Zenvato.API
{
    public enum AuthorizationResult { Granted, Denied }

    public class ZenvatoSession
    {
        public bool SessionActive { get; private set; }

        /// <summary>
        /// The identifier is the program's credential towards the host; only an empty one is
        /// refused.
        /// </summary>
        public void Begin(string applicationIdentifier)
        {
            if (string.IsNullOrEmpty(applicationIdentifier))
                throw new ApplicationIdentifierRejectedException("The application identifier is empty.");
            SessionActive = true;
        }

        public void End()
        {
            SessionActive = false;
        }

        public CompanyIdentifierList CompanyList()
        {
            if (!SessionActive)
                throw new ZenvatoException("The session has not begun.");
            CompanyIdentifierList companies = new CompanyIdentifierList();
            foreach (XElement company in DataFile.Load().Root.Elements("company"))
            {
                companies.Add(new CompanyIdentifier((string)company.Attribute("name"),
                    (AuthorizationResult)Enum.Parse(typeof(AuthorizationResult), (string)company.Attribute("access"))));
            }
            return companies;
        }

        public AuthorizationResult RequestAccess(CompanyIdentifier companyId)
        {
            return companyId.Access;
        }

        public Company Open(CompanyIdentifier companyId)
        {
            if (RequestAccess(companyId) != AuthorizationResult.Granted)
                throw new AuthorizationException("Access to " + companyId.CompanyName + " is " + companyId.Access + ".");
            return new Company(companyId.CompanyName);
        }
    }

    public class CompanyIdentifier
    {
        internal CompanyIdentifier(string companyName, AuthorizationResult access)
        {
            CompanyName = companyName;
            Access = access;
        }

        public string CompanyName { get; }

        internal AuthorizationResult Access { get; }

        public override string ToString()
        {
            return CompanyName;
        }
    }

    public class Company
    {
        internal Company(string name)
        {
            Name = name;
            Factories = new CompanyFactories(this);
        }

        internal string Name { get; }

        public CompanyFactories Factories { get; }

        /// <summary>
        /// Nothing is held open: the data file is read on every call.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// This company's element in a freshly read data file.
        /// </summary>
        internal XElement Load(XDocument document)
        {
            XElement company = document.Root.Elements("company").FirstOrDefault(c => (string)c.Attribute("name") == Name);
            if (company == null)
                throw new ZenvatoException("The company " + Name + " no longer exists.");
            return company;
        }
    }

    public class CompanyFactories
    {
        internal CompanyFactories(Company company)
        {
            SalesOrderFactory = new SalesOrderFactory(company);
        }

        public SalesOrderFactory SalesOrderFactory { get; }
    }

    public class SalesOrderFactory
    {
        private readonly Company m_company;

        internal SalesOrderFactory(Company company)
        {
            m_company = company;
        }

        public SalesOrderList List()
        {
            return new SalesOrderList(m_company);
        }
    }

    /// <summary>
    /// Companies.xml beside this dll: companies with their customers and sales orders.
    /// </summary>
    internal static class DataFile
    {
        private static string FileName
        {
            get { return Path.Combine(Path.GetDirectoryName(typeof(DataFile).Assembly.Location), "Companies.xml"); }
        }

        internal static XDocument Load()
        {
            return XDocument.Load(FileName);
        }

        internal static void Save(XDocument document)
        {
            document.Save(FileName);
        }
    }
}
