/*
 * Abstract base holding an enrollment package's key material and policy flags as the strings that
 * appear in JSON. Json.NET attributes set their order, which fields are required, and their
 * defaults. Each setter ignores an ordinally equal value and otherwise announces every derived
 * property that reads the field, then the field itself. KeyAlgo is parsed on demand into
 * KeyAlgoType, which drives both IsPassPhraseRequired and the algorithm checks in IsValid. IsValid
 * also needs a non-empty private key and flags of 0 or 1, on top of the base Package checks.
 * Subclasses supply the import channel and may override the three flags.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace IXVEVO.SureAdmin.Core.Models
{
    /// <summary>
    /// Common base for enrollment packages: key algorithm, private key and backup or export flags,
    /// with validity derived from them.
    /// </summary>
    public abstract class EnrollmentPackage : Package
    {
        #region Constant(s)
        /// <summary>
        /// Private key length required when the algorithm is UnencryptedPrimes; other accepted
        /// algorithms impose no length.
        /// </summary>
        private const int unEncryptedPvtKeyLength = 344;
        #endregion

        #region Member Variables
        /// <summary>
        /// Holds numeric text; KeyAlgoType parses it on every read instead of caching a value.
        /// </summary>
        private string keyAlgo;
        private string pvtKey;
        private string keyExp;
        /// <summary>
        /// The three flags are kept as strings, and IsValid parses them with int.TryParse. "1"
        /// passes, while "true" or "2" fails.
        /// </summary>
        private string keyBkupEn;
        private string canModKeyBkup;
        private string canExport;
        private bool isKeyBackedUp;
        private string passphrase;
        /// <summary>
        /// Stays null until something sets it, and a null value is left out of written JSON.
        /// </summary>
        private DateTime? lastAccessed;
        #endregion

        #region Public Properties
        /// <summary>
        /// Abstract and read-only, so each concrete package fixes its own channel.
        /// </summary>
        [JsonIgnore]
        public abstract KeyImportChannel KeyImportChannel { get; }

        /// <summary>
        /// Required.Always makes deserialization fail when KeyAlgo is missing or null.
        /// </summary>
        [JsonProperty(PropertyName = "KeyAlgo", Order = 6, Required = Required.Always)]
        public string KeyAlgo
        {
            get
            {
                return this.keyAlgo;
            }
            set
            {
                if (string.Equals(this.keyAlgo, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this.keyAlgo = value;
                // Key algorithm type, passphrase requirement and validity all derive from KeyAlgo,
                // so each is re-announced.
                DoPropertyChanged(PackageValueTypes.KeyAlgoType);
                DoPropertyChanged(PackageValueTypes.IsPassPhraseRequired);
                DoPropertyChanged(PackageValueTypes.IsValid);
                DoPropertyChanged(PackageValueTypes.KeyAlgo);
            }
        }

        /// <summary>
        /// Computed on every read rather than stored, which is why the KeyAlgo setter raises this
        /// notice itself.
        /// </summary>
        [JsonIgnore]
        public KeyAlgoType KeyAlgoType
        {
            get
            {
                // Any number parses and is cast even if it matches no named value; only
                // non-numeric text becomes Invalid.
                if (int.TryParse(KeyAlgo, out int num))
                {
                    // Example: "3" becomes (KeyAlgoType)3, while "x", an empty string or null fall
                    // through to Invalid.
                    return (KeyAlgoType)num;
                }
                return KeyAlgoType.Invalid;
            }
        }

        /// <summary>
        /// Required.Always rejects a missing or null PvtKey in JSON, but an empty string still
        /// deserializes and then fails IsValid.
        /// </summary>
        [JsonProperty(PropertyName = "PvtKey", Order = 7, Required = Required.Always)]
        public string PvtKey
        {
            get
            {
                return this.pvtKey;
            }
            set
            {
                if (string.Equals(this.pvtKey, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this.pvtKey = value;
                // IsValid checks both that PvtKey is present and, for UnencryptedPrimes, its exact
                // length, so it is announced with each change.
                DoPropertyChanged(PackageValueTypes.IsValid);
                DoPropertyChanged(PackageValueTypes.PvtKey);
            }
        }

        /// <summary>
        /// Absent from JSON, this is populated with the default 0 and omitted again when writing
        /// the default.
        /// </summary>
        [DefaultValue(0), JsonProperty(PropertyName = "KeyExp", Order = 8, Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public string KeyExp
        {
            get
            {
                return this.keyExp;
            }
            set
            {
                if (string.Equals(this.keyExp, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this.keyExp = value;
                // KeyExp feeds no derived property, so only its own notice is raised.
                DoPropertyChanged(PackageValueTypes.KeyExp);
            }
        }

        /// <summary>
        /// Virtual so a subclass can change the default. When overridden, IsValid reads the
        /// subclass value through the property, not this field.
        /// </summary>
        [DefaultValue(0), JsonProperty(PropertyName = "KeyBkupEn", Order = 12, Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public virtual string KeyBkupEn
        {
            get
            {
                return this.keyBkupEn;
            }
            set
            {
                if (string.Equals(this.keyBkupEn, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this.keyBkupEn = value;
                DoPropertyChanged(PackageValueTypes.IsValid);
                DoPropertyChanged(PackageValueTypes.KeyBkupEn);
            }
        }

        [DefaultValue(0), JsonProperty(PropertyName = "CanModKeyBkup", Order = 13, Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public virtual string CanModKeyBkup
        {
            get
            {
                return this.canModKeyBkup;
            }
            set
            {
                if (string.Equals(this.canModKeyBkup, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this.canModKeyBkup = value;
                DoPropertyChanged(PackageValueTypes.IsValid);
                DoPropertyChanged(PackageValueTypes.CanModKeyBkup);
            }
        }

        [DefaultValue(0), JsonProperty(PropertyName = "CanExport", Order = 14, Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public virtual string CanExport
        {
            get
            {
                return this.canExport;
            }
            set
            {
                if (string.Equals(this.canExport, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.canExport = value;
                DoPropertyChanged(PackageValueTypes.IsValid);
                DoPropertyChanged(PackageValueTypes.CanExport);
            }
        }

        /// <summary>
        /// False is the default, so it is left out of written JSON.
        /// </summary>
        [JsonProperty(Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public bool IsKeyBackedUp
        {
            get
            {
                return this.isKeyBackedUp;
            }
            set
            {
                // A plain bool compare suffices; an unchanged flag raises no notice.
                if (this.isKeyBackedUp == value)
                {
                    return;
                }
                this.isKeyBackedUp = value;
                DoPropertyChanged(PackageValueTypes.IsKeyBackedUp);
            }
        }

        /// <summary>
        /// IsValid does not read this value, and IsPassPhraseRequired only reports whether an
        /// algorithm needs one. The setter therefore announces just Passphrase.
        /// </summary>
        [JsonProperty(Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public string Passphrase
        {
            get
            {
                return this.passphrase;
            }
            set
            {
                if (string.Equals(this.passphrase, value, StringComparison.Ordinal))
                {
                    return;
                }
                this.passphrase = value;
                DoPropertyChanged(PackageValueTypes.Passphrase);
            }
        }

        /// <summary>
        /// Only the encrypted algorithm types require a passphrase.
        /// </summary>
        [JsonIgnore]
        public bool IsPassPhraseRequired => KeyAlgoType == KeyAlgoType.EncryptedPrimes ||
                                            KeyAlgoType == KeyAlgoType.EncryptedPrimesWithTamperProof ||
                                            KeyAlgoType == KeyAlgoType.EncryptedPrimesWithTamperProofAndHighIteration;

        [JsonProperty(Required = Required.Default, DefaultValueHandling = DefaultValueHandling.Ignore)]
        public DateTime? LastAccessed
        {
            get
            {
                return this.lastAccessed;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal and otherwise compares the dates, so
                // setting null twice raises one notice at most.
                if (Nullable.Equals(this.lastAccessed, value))
                {
                    return;
                }
                this.lastAccessed = value;
                DoPropertyChanged(PackageValueTypes.LastAccessed);
            }
        }

        /// <summary>
        /// Worked example: UnencryptedPrimes with a 344-character key and flags "0", "1", "1" is
        /// valid, but a 343-character key fails. EncryptedPrimes accepts any non-empty key of any
        /// length. Invalid, or any unnamed number, fails the algorithm check.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // The three flags must each parse as 0 or 1; null, empty or other numbers make the
                // package invalid.
                bool isValidEnrollmentPackage = base.IsValid && (KeyAlgoType is var k && (k == KeyAlgoType.UnencryptedPrimes || k == KeyAlgoType.EncryptedPrimes ||
                                                                 k == KeyAlgoType.PrimesWithTamperProof || k == KeyAlgoType.EncryptedPrimesWithTamperProof ||
                                                                 k == KeyAlgoType.PrimesWithTamperProofAndHighIteration || k == KeyAlgoType.EncryptedPrimesWithTamperProofAndHighIteration ||
                                                                 k == KeyAlgoType.PrimesWithHighIteration || k == KeyAlgoType.NotApplicable)) && !string.IsNullOrEmpty(PvtKey) &&
                                                                 int.TryParse(CanExport, out int canExport) && (canExport == 0 || canExport == 1) &&
                                                                 int.TryParse(CanModKeyBkup, out int canModKeyBkup) && (canModKeyBkup == 0 || canModKeyBkup == 1) &&
                                                                 int.TryParse(KeyBkupEn, out int keyBkupEn) && (keyBkupEn == 0 || keyBkupEn == 1);
                // UnencryptedPrimes is the only accepted type with a fixed private key length.
                var isValidPrivateKey = (KeyAlgoType == KeyAlgoType.UnencryptedPrimes && PvtKey?.Length == unEncryptedPvtKeyLength) ||
                                        (KeyAlgoType == KeyAlgoType.EncryptedPrimes ||
                                         KeyAlgoType == KeyAlgoType.PrimesWithTamperProof ||
                                         KeyAlgoType == KeyAlgoType.EncryptedPrimesWithTamperProof ||
                                         KeyAlgoType == KeyAlgoType.PrimesWithTamperProofAndHighIteration ||
                                         KeyAlgoType == KeyAlgoType.EncryptedPrimesWithTamperProofAndHighIteration ||
                                         KeyAlgoType == KeyAlgoType.PrimesWithHighIteration ||
                                         KeyAlgoType == KeyAlgoType.NotApplicable);

                // Both parts must hold. For every accepted type except UnencryptedPrimes, the
                // second part repeats the algorithm test, so only the key length can make it
                // differ from the first.
                return isValidEnrollmentPackage && isValidPrivateKey;
            }
        }

        /// <summary>
        /// True at this level; it is virtual so a subclass can return false.
        /// </summary>
        [JsonIgnore]
        public virtual bool CanSaveKeyOnDevice => true;
        #endregion
    }
}
