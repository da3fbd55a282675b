using System.Diagnostics.CodeAnalysis;

namespace AndroidCtrl.Tools
{
    /// <summary>
    ///     Provides additional extension methods.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        ///     Returns the description of the <typeparamref name="T" /> value.
        /// </summary>
        /// <typeparam name="T">The enum instance upon which this method was called.</typeparam>
        /// <returns>
        ///     The value of the <see cref="System.ComponentModel.DescriptionAttribute" /> applied to the enum's fields,
        ///     if any. Otherwise the <see cref="object" />-name will be used instead.
        /// </returns>
        public static string GetDescription<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicFields)] T>(this T source)
            where T : struct, Enum
        {
            if (source.GetType().GetField(source.ToString())?.GetCustomAttributes(
                typeof(System.ComponentModel.DescriptionAttribute), false) is System.ComponentModel.DescriptionAttribute[] attributes
                && attributes.Length > 0)
                return attributes[0].Description;
            return source.GetName();
        }

        /// <summary>
        ///     Returns the name of the <typeparamref name="T" /> value.
        /// </summary>
        /// <typeparam name="T">The enum instance upon which this method was called.</typeparam>
        /// <returns>The name of the <typeparamref name="T" /> value.</returns>
        public static string GetName<T>(this T source)
            where T : struct, Enum
        {
            return Enum.GetName(source) ?? source.ToString();
        }
    }
}
