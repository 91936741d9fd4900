/*
 * Stand-in for the Zenvato API's sales orders and customers, read from the company's element in
 * Companies.xml. Save writes the ship date, freight and customer note back into that file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Sage.Zenvato.API.Exceptions;

namespace Sage.Zenvato.API
{
    public class SalesOrder
    {
        private readonly Company m_company;

        internal SalesOrder(Company company, XElement order)
        {
            m_company = company;
            ReferenceNumber = (string)order.Attribute("reference");
            ShipToAddress = new NameAndAddress((string)order.Attribute("shiptoname"), new Address(order));
            CustomerPurchaseOrderNumber = (string)order.Attribute("pono");
            ShipVia = (string)order.Attribute("shipvia");
            TermsDescription = (string)order.Attribute("terms");
            ShipDate = (DateTime?)order.Attribute("shipdate");
            FreightAmount = (decimal?)order.Attribute("freight") ?? 0m;
            CustomerNote = (string)order.Attribute("note") ?? "";
            CustomerReference = new CustomerReference((string)order.Attribute("customer"));
            SalesOrderLines = order.Elements("line").Select(line => new SalesOrderLine(line)).ToList();
        }

        public string ReferenceNumber { get; }
        public NameAndAddress ShipToAddress { get; }
        public string CustomerPurchaseOrderNumber { get; }
        public string ShipVia { get; }
        public string TermsDescription { get; }
        public DateTime? ShipDate { get; set; }
        public decimal FreightAmount { get; set; }
        public string CustomerNote { get; set; }
        public CustomerReference CustomerReference { get; }
        public List<SalesOrderLine> SalesOrderLines { get; }

        /// <summary>
        /// Each line's quantity times its unit price, plus the freight.
        /// </summary>
        public decimal Amount
        {
            get { return SalesOrderLines.Sum(line => line.Quantity * line.UnitPrice) + FreightAmount; }
        }

        public void Save()
        {
            XDocument document = DataFile.Load();
            XElement order = m_company.Load(document).Elements("salesorder")
                .First(o => (string)o.Attribute("reference") == ReferenceNumber);
            order.SetAttributeValue("shipdate", ShipDate);
            order.SetAttributeValue("freight", FreightAmount);
            order.SetAttributeValue("note", CustomerNote);
            DataFile.Save(document);
        }
    }

    public class NameAndAddress
    {
        internal NameAndAddress(string name, Address address)
        {
            Name = name;
            Address = address;
        }

        public string Name { get; }
        public Address Address { get; }
    }

    public class Address
    {
        internal Address(XElement element)
        {
            Address1 = (string)element.Attribute("address1");
            Address2 = (string)element.Attribute("address2");
            City = (string)element.Attribute("city");
            State = (string)element.Attribute("state");
            Zip = (string)element.Attribute("zip");
        }

        public string Address1 { get; }
        public string Address2 { get; }
        public string City { get; }
        public string State { get; }
        public string Zip { get; }
    }

    public class SalesOrderLine
    {
        internal SalesOrderLine(XElement line)
        {
            Description = (string)line.Attribute("description");
            UnitPrice = (decimal)line.Attribute("unitprice");
            Quantity = (decimal)line.Attribute("quantity");
            QuantityShipped = (decimal?)line.Attribute("shipped") ?? 0m;
        }

        public string Description { get; }
        public decimal UnitPrice { get; }
        public decimal Quantity { get; }
        public decimal QuantityShipped { get; }
    }

    public class CustomerReference
    {
        private readonly string m_id;

        internal CustomerReference(string id)
        {
            m_id = id;
        }

        /// <summary>
        /// The company's customer with the order's customer id.
        /// </summary>
        public Customer Load(Company company)
        {
            XElement customer = company.Load(DataFile.Load()).Elements("customer")
                .FirstOrDefault(c => (string)c.Attribute("id") == m_id);
            if (customer == null)
                throw new ZenvatoException("The customer " + m_id + " does not exist.");
            return new Customer(customer);
        }
    }

    public class Customer
    {
        internal Customer(XElement customer)
        {
            ID = (string)customer.Attribute("id");
            AccountNumber = (string)customer.Attribute("account");
            Name = (string)customer.Attribute("name");
            Email = (string)customer.Attribute("email");
            PhoneNumbers = customer.Elements("phone").Select(phone => new PhoneNumber((string)phone)).ToList();
            CustomFieldValues = customer.Elements("field")
                .Select(field => new KeyValuePair<string, string>((string)field.Attribute("name"), (string)field)).ToList();
        }

        public string ID { get; }
        public string AccountNumber { get; }
        public string Name { get; }
        public string Email { get; }
        public List<PhoneNumber> PhoneNumbers { get; }
        public List<KeyValuePair<string, string>> CustomFieldValues { get; }
    }

    public class PhoneNumber
    {
        internal PhoneNumber(string number)
        {
            Number = number;
        }

        public string Number { get; }
    }
}
