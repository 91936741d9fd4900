/*
 * Stand-in for the Zenvato API's lists (Sage.Zenvato.API.Collections.Generic).
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace Sage.Zenvato.API.Collections.Generic
{
    public class CompanyIdentifierList : List<CompanyIdentifier>
    {
    }

    public class SalesOrderList : List<SalesOrder>
    {
        private readonly Company m_company;

        internal SalesOrderList(Company company)
        {
            m_company = company;
        }

        /// <summary>
        /// Reads the company's orders afresh, keeping those that the filters hold for.
        /// </summary>
        public void Load(LoadModifiers modifiers)
        {
            Clear();
            foreach (XElement order in m_company.Load(DataFile.Load()).Elements("salesorder"))
            {
                SalesOrder salesOrder = new SalesOrder(m_company, order);
                if (modifiers.Filters == null || (bool)modifiers.Filters.Evaluate(salesOrder))
                    Add(salesOrder);
            }
        }
    }
}
