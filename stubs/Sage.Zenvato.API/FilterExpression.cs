/*
 * Stand-in for the Zenvato API's load filters: expressions over an object's properties, evaluated
 * against each sales order and rendered readably by ToString.
 */
using System;
using System.Globalization;

namespace Sage.Zenvato.API
{
    public class LoadModifiers
    {
        private LoadModifiers()
        {
        }

        public static LoadModifiers Create()
        {
            return new LoadModifiers();
        }

        /// <summary>
        /// No filter loads everything.
        /// </summary>
        public FilterExpression Filters { get; set; }
    }

    public class FilterExpression
    {
        private readonly string m_text;
        private readonly Func<object, object> m_evaluate;

        private FilterExpression(string text, Func<object, object> evaluate)
        {
            m_text = text;
            m_evaluate = evaluate;
        }

        /// <summary>
        /// The named property of the item, for example SalesOrder.ReferenceNumber.
        /// </summary>
        public static FilterExpression Property(string name)
        {
            string propertyName = name.Substring(name.LastIndexOf('.') + 1);
            return new FilterExpression(name, item => item.GetType().GetProperty(propertyName).GetValue(item, null));
        }

        public static FilterExpression Constant(object value)
        {
            string text = value is string ? "\"" + value + "\"" : Convert.ToString(value, CultureInfo.InvariantCulture);
            return new FilterExpression(text, item => value);
        }

        public static FilterExpression GreaterThanOrEqual(FilterExpression left, FilterExpression right)
        {
            return Comparison(left, ">=", right, order => order >= 0);
        }

        public static FilterExpression LessThanOrEqual(FilterExpression left, FilterExpression right)
        {
            return Comparison(left, "<=", right, order => order <= 0);
        }

        public static FilterExpression AndAlso(FilterExpression left, FilterExpression right)
        {
            return new FilterExpression("(" + left + ") AndAlso (" + right + ")",
                item => (bool)left.Evaluate(item) && (bool)right.Evaluate(item));
        }

        /// <summary>
        /// Strings are compared ordinally, other values as IComparable.
        /// </summary>
        private static FilterExpression Comparison(FilterExpression left, string symbol, FilterExpression right, Func<int, bool> holds)
        {
            return new FilterExpression(left + " " + symbol + " " + right, item =>
            {
                object leftValue = left.Evaluate(item);
                object rightValue = right.Evaluate(item);
                return holds(leftValue is string && rightValue is string
                    ? string.CompareOrdinal((string)leftValue, (string)rightValue)
                    : ((IComparable)leftValue).CompareTo(rightValue));
            });
        }

        internal object Evaluate(object item)
        {
            return m_evaluate(item);
        }

        public override string ToString()
        {
            return m_text;
        }
    }
}
