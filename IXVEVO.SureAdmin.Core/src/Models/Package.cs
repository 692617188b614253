/*
 * Abstract, bindable package model that Json.NET reads and writes. Each setter stores a value only
 * when it differs ordinally, then raises PropertyChanged for its own name and for any derived
 * property it feeds, so bound views of IsValid and ImportDateString stay current. IsValid parses
 * Type, Ver and DPin as integers and checks them, and the length of KeyId, against the constants.
 * Subclasses may override it and raise notifications by enum name through DoPropertyChanged.
 */
using System;
using System.Linq;
using System.Text;
using System.ComponentModel;
using Newtonsoft.Json;
using static IXVEVO.SureAdmin.Core.Common;

namespace IXVEVO.SureAdmin.Core.Models
{
    public abstract class Package : INotifyPropertyChanged
    {
        /// <summary>
        /// Inclusive bounds used by IsValid. Ver, Type and DPin are stored as strings and are only
        /// compared after parsing.
        /// </summary>
        public const int VerMinRange = 0;
        public const int VerMaxRange = 255;
        public const int TypeMinRange = 0;
        public const int TypeMaxRange = 8;
        public const int DPinMaxRange = 8;
        public const int DPinMinRange = 4;
        /// <summary>
        /// KeyId must have exactly this many characters, and no other format check is made on it.
        /// </summary>
        public const int KeyIdLength = 44;

        private string _ver;
        private string _type;
        private string _keyId;
        private string _dPIN;
        private string _keyName;
        private long _importDate;
        private string _payload;

        /// <summary>
        /// Required.Always makes Json.NET reject input that lacks Ver, and Type and KeyId are
        /// marked the same way.
        /// </summary>
        [JsonProperty(PropertyName = "Ver", Order = 1, Required = Required.Always)]
        public string Ver
        {
            get
            {
                return _ver;
            }
            set
            {
                if (!string.Equals(_ver, value, StringComparison.Ordinal))
                {
                    _ver = value;
                    NotifyPropertyChanged(nameof(IsValid));
                    NotifyPropertyChanged(nameof(Ver));
                }
            }
        }

        [JsonProperty(PropertyName = "Type", Order = 2, Required = Required.Always)]
        public string Type
        {
            get
            {
                return _type;
            }
            set
            {
                if (!string.Equals(_type, value, StringComparison.Ordinal))
                {
                    _type = value;
                    NotifyPropertyChanged(nameof(IsValid));
                    NotifyPropertyChanged(nameof(Type));
                }
            }
        }

        [JsonProperty(PropertyName = "KeyId", Order = 3, Required = Required.Always)]
        public string KeyId
        {
            get
            {
                return _keyId;
            }
            set
            {
                if (!string.Equals(_keyId, value, StringComparison.Ordinal))
                {
                    _keyId = value;
                    NotifyPropertyChanged(nameof(IsValid));
                    NotifyPropertyChanged(nameof(KeyId));
                }
            }
        }

        /// <summary>
        /// IgnoreAndPopulate tells Json.NET to use the DefaultValue attribute's value when dPIN is
        /// absent from the input, and to omit dPIN from output when it equals that default.
        /// </summary>
        [DefaultValue(6)]
        [JsonProperty(PropertyName = "dPIN", Order = 5, Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string DPin
        {
            get
            {
                return _dPIN;
            }
            set
            {
                if (!string.Equals(_dPIN, value, StringComparison.Ordinal))
                {
                    _dPIN = value;
                    NotifyPropertyChanged(nameof(IsValid));
                    NotifyPropertyChanged(nameof(DPin));
                }
            }
        }

        [JsonProperty(PropertyName = "KeyName", Order = 11, Required = Required.Default)]
        [JsonConverter(typeof(TrimmingConverter))]
        public string KeyName
        {
            get
            {
                return _keyName;
            }
            set
            {
                // KeyName takes no part in IsValid, so only its own name is raised.
                if (!string.Equals(_keyName, value, StringComparison.Ordinal))
                {
                    _keyName = value;
                    NotifyPropertyChanged(nameof(KeyName));
                }
            }
        }

        /// <summary>
        /// With DefaultValueHandling.Ignore, an ImportDate of zero is left out of the serialized
        /// JSON.
        /// </summary>
        [JsonProperty(Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public long ImportDate
        {
            get
            {
                return _importDate;
            }
            set
            {
                if (_importDate != value)
                {
                    _importDate = value;
                    NotifyPropertyChanged(nameof(ImportDateString));
                    NotifyPropertyChanged(nameof(ImportDate));
                }
            }
        }

        [JsonIgnore]
        public string ImportDateString
        {
            get
            {
                // ImportDate holds Unix seconds. FromUnixTimeSeconds gives a zero offset, and
                // ToLocalTime treats the resulting unspecified DateTime as UTC, so a value of 0
                // shows the epoch in local time and in the current culture's format.
                var dateTimeOffSet = DateTimeOffset.FromUnixTimeSeconds(ImportDate);
                var dateTime = dateTimeOffSet.DateTime;
                dateTime = dateTime.ToLocalTime();

                return dateTime.ToString();
            }
        }

        [JsonIgnore]
        public virtual bool IsValid
        {
            get
            {
                // A null or non-numeric string makes TryParse return false, which makes the
                // package invalid. For example, a DPin of "6" passes, while "3" or "9" falls
                // outside 4 to 8 and fails.
                bool typeParsed = Int32.TryParse(Type, out int type);
                bool verParsed = Int32.TryParse(Ver, out int ver);
                bool dpinParsed = Int32.TryParse(DPin, out int dpin);
                // For a null KeyId, KeyId?.Length is null, and null never equals 44, so a missing
                // KeyId also fails.
                return ((typeParsed && type >= TypeMinRange && type <= TypeMaxRange) &&
                        (verParsed && ver >= VerMinRange && ver <= VerMaxRange) &&
                        (dpinParsed && dpin >= DPinMinRange && dpin <= DPinMaxRange) &&
                        (KeyId?.Length == KeyIdLength));
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            // Reflects over the public properties of the runtime type, including computed ones
            // such as IsValid and ImportDateString, and appends each entry with no separator
            // between them.
            foreach (var prop in this.GetType().GetProperties())
            {
                sb.Append(String.Format("Name: {0} | Value: {1}", prop.Name, prop.GetValue(this, null)));
            }
            return sb.ToString();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [DefaultValue(null)]
        [JsonProperty(Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string Payload
        {
            get
            {
                return _payload;
            }

            set
            {
                if (!string.Equals(_payload, value, StringComparison.Ordinal))
                {
                    _payload = value;
                    NotifyPropertyChanged(nameof(Payload));
                }
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            // The null-conditional invoke makes raising the event a no-op when there are no
            // subscribers.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises the change of the property that the value names.
        /// </summary>
        protected void DoPropertyChanged(PackageValueTypes valueType)
        {
            // The enum member's name is used as the property name, so it must match a property
            // exactly for bindings to update.
            NotifyPropertyChanged(valueType.ToString());
        }
    }
}
