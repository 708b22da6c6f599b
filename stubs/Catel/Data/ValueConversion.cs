// Stand-in for Catel (internal helper of the Catel.Data stand-in): converts stored values to a
// property's declared type, so Int32 defaults on UInt32/UInt64 properties and null defaults on
// value types read as the declared type.
using System;
using System.Globalization;

namespace Catel.Data
{
    internal static class ValueConversion
    {
        /// <summary>
        /// Converts value to targetType. Null becomes default(targetType) for a non-nullable value
        /// type. Numbers, enums and strings are converted between each other where that is exact.
        /// </summary>
        internal static bool TryConvert(object value, Type targetType, out object result)
        {
            result = value;
            if (targetType == null || targetType == typeof(object))
            {
                return true;
            }

            if (value == null)
            {
                result = (targetType.IsValueType && Nullable.GetUnderlyingType(targetType) == null)
                    ? Activator.CreateInstance(targetType)
                    : null;
                return true;
            }

            if (targetType.IsInstanceOfType(value))
            {
                return true;
            }

            Type underlying = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (underlying.IsInstanceOfType(value))
            {
                return true;
            }

            try
            {
                if (underlying.IsEnum)
                {
                    string text = value as string;
                    if (text != null)
                    {
                        result = Enum.Parse(underlying, text, true);
                        return true;
                    }
                    if (value is Enum || IsNumber(value))
                    {
                        object number = Convert.ChangeType(value is Enum ? EnumToNumber(value) : value,
                            Enum.GetUnderlyingType(underlying), CultureInfo.InvariantCulture);
                        result = Enum.ToObject(underlying, number);
                        return true;
                    }
                    return false;
                }

                if (value is Enum)
                {
                    value = EnumToNumber(value);
                }

                if (value is IConvertible && (underlying.IsPrimitive || underlying == typeof(decimal) || underlying == typeof(string)))
                {
                    result = Convert.ChangeType(value, underlying, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Converts or throws an ArgumentException naming the property.
        /// </summary>
        internal static object ConvertOrThrow(object value, Type targetType, string propertyName)
        {
            object result;
            if (!TryConvert(value, targetType, out result))
            {
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
                    "Value of type '{0}' cannot be stored in property '{1}' of type '{2}'.",
                    value.GetType().FullName, propertyName, targetType.FullName));
            }
            return result;
        }

        private static bool IsNumber(object value)
        {
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.SByte:
                case TypeCode.Byte:
                case TypeCode.Int16:
                case TypeCode.UInt16:
                case TypeCode.Int32:
                case TypeCode.UInt32:
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    return true;
                default:
                    return false;
            }
        }

        private static object EnumToNumber(object value)
        {
            return Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()), CultureInfo.InvariantCulture);
        }
    }
}
