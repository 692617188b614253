/*
 * Holds the fields of a challenge-response package and derives further values from its key
 * enrollment data. Each setter ignores an equal value and otherwise raises the change through
 * DoPropertyChanged. Setting KeyEnrollmentData then calls SetKeyEnrollmentData, which resets and
 * refills ADGroup, Version, IsKeyStoredInKms, KmsApiUrl and Scopes, and records whether the data
 * parsed. IsValid combines the base result with the ePIN length, a non-empty serial number and
 * that parse result, so the EPin and SerNum setters also signal IsValid.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.Text;

namespace IXVEVO.SureAdmin.Core.Models
{
	public class BaseChallengeResponsePackage : Package
	{
        /// <summary>
        /// Exact length the ePIN must have for IsValid to hold; a null ePIN or any other length
        /// fails.
        /// </summary>
        private const int ePinLength = 344;
        private string keyEnrollmentData;
        private string ePin;
        private string serNum;
        private string usage = string.Empty;
        private string uuid = string.Empty;
        private string aDGroup;
        private string version;
        private bool isKeyStoredInKms;
        private string kmsUrl;
        /// <summary>
        /// Starts true so that a package with no enrollment data set is not rejected; only
        /// SetKeyEnrollmentData changes it.
        /// </summary>
        private bool isKeyEnrollmentDataValid = true;
        private string[] scopes;

        [JsonProperty(PropertyName = "ePIN", Order = 4, Required = Required.Always)]
        public string EPin
        {
            get
            {
                return this.ePin;
            }
            set
            {
                if (string.Equals(ePin, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.ePin = value;
                // The EPin length feeds IsValid, so that change is raised as well.
                DoPropertyChanged(PackageValueTypes.IsValid);
                DoPropertyChanged(PackageValueTypes.EPin);
            }
        }

        /// <summary>
        /// Base64 encoded key enrollment data whose parts are separated by '?'. The first part is the version.
        /// For version 1 the third part is the Active Directory group; for version 2 the second part is a JSON object
        /// with the "ADG" group and an optional "KMS" object holding the API "URL" and "Scopes".
        /// </summary>
        [DefaultValue(null), JsonProperty(PropertyName = "KeyEnrollmentData", Order = 25, Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public virtual string KeyEnrollmentData
        {
            get
            {
                return this.keyEnrollmentData;
            }
            set
            {
                if (string.Equals(this.keyEnrollmentData, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this.keyEnrollmentData = value;
                DoPropertyChanged(PackageValueTypes.KeyEnrollmentData);
                // Parsing runs after the change is raised, so listeners of KeyEnrollmentData run
                // before the derived properties are updated and raise their own changes.
                this.SetKeyEnrollmentData();
            }
        }

        [JsonProperty(PropertyName = "SerNum", Order = 10, Required = Required.Always)]
        public string SerNum
        {
            get
            {
                return this.serNum;
            }
            set
            {
                if (string.Equals(this.serNum, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this.serNum = value;
                DoPropertyChanged(PackageValueTypes.IsValid);
                DoPropertyChanged(PackageValueTypes.SerNum);
            }
        }

        [JsonProperty(PropertyName = "Usage", NullValueHandling = NullValueHandling.Ignore)]
        public string Usage
        {
            get
            {
                return this.usage;
            }
            set
            {
                if (string.Equals(this.usage, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this.usage = value;
                DoPropertyChanged(PackageValueTypes.Usage);
            }
        }

        [JsonProperty(PropertyName = "UUID", NullValueHandling = NullValueHandling.Ignore)]
        public string Uuid
        {
            get
            {
                return this.uuid;
            }
            set
            {
                if (string.Equals(this.uuid, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this.uuid = value;
                DoPropertyChanged(PackageValueTypes.Uuid);
            }
        }

        /// <summary>
        /// Filled only by SetKeyEnrollmentData: the third part for version 1 data, the ADG value
        /// for version 2 data, otherwise null.
        /// </summary>
        [JsonIgnore]
        public string ADGroup
        {
            get
            {
                return this.aDGroup;
            }
            private set
            {
                if (string.Equals(this.aDGroup, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this.aDGroup = value;
                DoPropertyChanged(PackageValueTypes.ADGroup);
            }
        }

        [JsonIgnore]
        public string Version
        {
            get
            {
                return this.version;
            }
            private set
            {
                if (string.Equals(this.version, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this.version = value;
                DoPropertyChanged(PackageValueTypes.Version);
            }
        }

        /// <summary>
        /// True only for version 2 data whose KMS object has a non-empty URL.
        /// </summary>
        [JsonIgnore]
        public bool IsKeyStoredInKms
        {
            get
            {
                return this.isKeyStoredInKms;
            }
            private set
            {
                if (isKeyStoredInKms == value)
                {
                    return;
                }
                this.isKeyStoredInKms = value;
                DoPropertyChanged(PackageValueTypes.IsKeyStoredInKms);
            }
        }

        [JsonIgnore]
        public string KmsApiUrl
        {
            get
            {
                return this.kmsUrl;
            }
            private set
            {
                if (string.Equals(this.kmsUrl, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.kmsUrl = value;
                DoPropertyChanged(PackageValueTypes.KmsApiUrl);
            }
        }

        [JsonIgnore]
        public bool IsVersionOneAndAbove { get => Ver?.Equals("000") == false; }

        [JsonIgnore]
        public string[] Scopes
        {
            get => this.scopes;
            set
            {
                // object.Equals compares array references, so a different array with the same
                // contents still counts as a change.
                if (object.Equals(this.scopes, value))
                {
                    return;
                }
                scopes = value;
                DoPropertyChanged(PackageValueTypes.Scopes);
            }
        }

        /// <summary>
        /// Uses &amp; rather than &amp;&amp;, so every operand is evaluated; a null EPin makes the
        /// length comparison false and fails the check.
        /// </summary>
        public override bool IsValid => base.IsValid & EPin?.Length == ePinLength & !string.IsNullOrEmpty(this.serNum) & this.isKeyEnrollmentDataValid;

        /// <summary>
        /// Target of the JSON in the second part of version 2 data; the [JsonConstructor] lets
        /// Newtonsoft fill the private-set properties by matching the adg and kms parameters to the
        /// JSON keys.
        /// </summary>
        private sealed class EnrollmentData
		{
			public string ADG { get; private set; }

			public Kms KMS { get; private set; }

			[JsonConstructor]
			public EnrollmentData(string adg, Kms kms)
			{
				this.ADG = adg;
				this.KMS = kms;
			}
		}

		/// <summary>
		/// Nested KMS object; when it is absent, KmsApiUrl and Scopes stay null.
		/// </summary>
		private sealed class Kms
		{
			public string URL { get; private set; }

            public string[] Scopes { get; private set; }

			[JsonConstructor]
			public Kms(string url, string[] scopes)
			{
				this.URL = url;
				this.Scopes = scopes;
			}
		}

        private void SetKeyEnrollmentData()
        {
            // Clears every derived value first so nothing from earlier data survives a failed or
            // shorter parse.
            this.ADGroup = null;
            this.IsKeyStoredInKms = false;
            this.KmsApiUrl = null;
            this.Scopes = null;
            this.Version = null;
            this.isKeyEnrollmentDataValid = true;
            // Null or empty data counts as valid, with nothing derived.
            if (string.IsNullOrEmpty(this.KeyEnrollmentData))
            {
                return;
            }
            byte[] bytes = null;
            try
            {
                bytes = Convert.FromBase64String(this.KeyEnrollmentData);
            }
            catch (FormatException)
            {
                // Text that is not Base64 marks the data invalid and leaves all derived values
                // cleared.
                this.isKeyEnrollmentDataValid = false;
                return;
            }
            string keyEnrollmentData = Encoding.UTF8.GetString(bytes);
            if (string.IsNullOrEmpty(keyEnrollmentData))
            {
                this.isKeyEnrollmentDataValid = false;
                return;
            }
            string[] enrollmentDataComponents = keyEnrollmentData.Split('?');
            // Version is set before it is checked, so even data judged invalid exposes its first
            // part, e.g. "abc" for "abc?x".
            this.Version = enrollmentDataComponents[0];
            // A non-numeric version, or version 1 data with fewer than three parts, marks the data
            // invalid like the other parse failures.
            if (!int.TryParse(this.Version, out int versionNumber) || versionNumber == 1 && enrollmentDataComponents.Length < 3)
            {
                this.isKeyEnrollmentDataValid = false;
                return;
            }
            // Example: decoded text "1?x?Sales" splits into three parts and sets ADGroup to
            // "Sales".
            if (versionNumber == 1)
            {
                this.ADGroup = enrollmentDataComponents[2];
                return;
            }
            // Numeric versions other than 1 and 2, such as 3, stay valid with only Version set.
            if (versionNumber != 2)
            {
                return;
            }
            try
            {
                // A missing second part throws IndexOutOfRangeException here, and JSON that
                // deserializes to null causes a NullReferenceException on the next line; both land
                // in the catch below.
                EnrollmentData enrollmentData = JsonConvert.DeserializeObject<EnrollmentData>(enrollmentDataComponents[1]);
                this.ADGroup = enrollmentData.ADG;
                this.KmsApiUrl = enrollmentData.KMS?.URL;
                this.Scopes = enrollmentData.KMS?.Scopes;
                // Example: {"ADG":"G","KMS":{"URL":"u","Scopes":["s"]}} gives ADGroup "G",
                // KmsApiUrl "u", Scopes ["s"] and IsKeyStoredInKms true; without KMS only ADGroup
                // is set.
                this.IsKeyStoredInKms = !string.IsNullOrEmpty(this.KmsApiUrl);
            }
            catch (Exception)
            {
                // Any exception from the parse or the assignments marks the data invalid.
                this.isKeyEnrollmentDataValid = false;
            }
        }
	}
}
