/*
 * Small helpers shared across the app: JSON conversion through Json.NET with its default settings,
 * matching a property name against a lambda, and date text that is formatted and parsed with the
 * en-US culture.
 */
using System;
using System.Linq.Expressions;
using Newtonsoft.Json;
using System.Globalization;


namespace Radio.App
{
    public static class Extensions
    {
        public static T ToObject<T>(this string json)
        { 
            return JsonConvert.DeserializeObject<T>(json); 
        }

        public static string ToJson(this object instance)
        { 
            return JsonConvert.SerializeObject(instance); 
        }

        public static bool Equals<T>(this string property, Expression<Func<T, object>> expression)
        {
            
            // A lambda that returns a value-type member as object wraps it in a Convert node, so
            // the member is read from the operand; any other body shape throws
            // InvalidCastException. Example: "Nome".Equals<Ouvinte>(o => o.Nome) returns true
            // under the ordinal comparison below.
            var member = expression.Body as MemberExpression ?? (MemberExpression) (((UnaryExpression) expression.Body).Operand);
            return string.Equals(property, member.Member.Name);
        }

        /// <summary>
        /// A fixed culture means text written by ParseToString parses back with TryParseToDate
        /// whatever the device culture.
        /// </summary>
        internal static CultureInfo _culture = new System.Globalization.CultureInfo("en-US");
        public static string ParseToString(this DateTime date)
        {
            return date.ToString(_culture);
        }

        public static bool TryParseToDate(this string configValue, out DateTime data)
        {
            return DateTime.TryParse(configValue, _culture, System.Globalization.DateTimeStyles.None, out data);
        }
    }
}
