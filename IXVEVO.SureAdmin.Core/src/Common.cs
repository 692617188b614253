using System;
using System.Net.Mail;
using Newtonsoft.Json;

namespace IXVEVO.SureAdmin.Core
{
    /// <summary>
    /// E-mail checks and JSON helpers shared by the packages and the apps.
    /// </summary>
    public static class Common
    {
        /// <summary>
        /// True when the text is one plain e-mail address (name@domain.tld, no display name).
        /// With trim, surrounding white space is ignored, as an entry field may leave it.
        /// </summary>
        public static bool IsValidEmail(this string email, bool trim)
        {
            string value = trim ? email?.Trim() : email;
            if (string.IsNullOrEmpty(value) || !MailAddress.TryCreate(value, out MailAddress address))
            {
                return false;
            }

            return address.Address == value && address.Host.Contains('.');
        }

        /// <summary>
        /// True when both addresses name the same domain, compared without case; an address
        /// without a domain never matches.
        /// </summary>
        public static bool AreEmailDomainsEqual(string firstEmail, string secondEmail)
        {
            string firstDomain = GetDomain(firstEmail);
            return firstDomain != null && string.Equals(firstDomain, GetDomain(secondEmail), StringComparison.OrdinalIgnoreCase);
        }

        private static string GetDomain(string email)
        {
            int at = email?.LastIndexOf('@') ?? -1;
            return at < 0 ? null : email.Substring(at + 1).Trim();
        }

        /// <summary>
        /// Reads and writes strings trimmed of surrounding white space; null stays null.
        /// </summary>
        public class TrimmingConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => objectType == typeof(string);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                return (reader.Value as string)?.Trim();
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteValue((value as string)?.Trim());
            }
        }
    }
}
