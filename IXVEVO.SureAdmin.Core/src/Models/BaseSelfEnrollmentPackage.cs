/*
 * Models an enrollment package whose key comes in through a QR read. It adds required model and
 * serial number fields and overrides the three backup and export flags with its own backing
 * fields. Each setter ignores a value that is ordinally equal to the stored one. Otherwise it
 * stores the value and announces IsValid before its own name, because IsValid reads every one of
 * these fields. IsValid adds length caps on Model and SerNum to the base checks on algorithm,
 * private key and 0-or-1 flags.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace IXVEVO.SureAdmin.Core.Models
{
    /// <summary>
    /// Enrollment package read from a QR code, with model and serial number limits checked by
    /// IsValid.
    /// </summary>
    public class BaseSelfEnrollmentPackage : EnrollmentPackage
    {
        #region Constants

        /// <summary>
        /// Maximum allowed serial number length; longer values make IsValid false.
        /// </summary>
        public const int SerNumLength = 33;

        /// <summary>
        /// Maximum allowed model length; longer values make IsValid false.
        /// </summary>
        public const int ModelLength = 41;

        #endregion

        #region Member Variables

        private string model;
        private string serNum;
        /// <summary>
        /// These hide the base class's private fields of the same names. The base flag properties
        /// are virtual and overridden here, so the base IsValid parses the values held in these
        /// fields.
        /// </summary>
        private string keyBkupEn;
        private string canModKeyBkup;
        private string canExport;

        #endregion

        #region Public Properties

        /// <summary>
        /// Required.Always makes Json.NET reject input where Model is missing or null. A null Model
        /// can therefore only come from code that sets the property directly.
        /// </summary>
        [JsonProperty(PropertyName = "Model", Order = 9, Required = Required.Always)]
        public string Model
        {
            get
            {
                return this.model;
            }
            set
            {
                if (string.Equals(this.model, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this.model = value;
                // IsValid is announced first because the ModelLength cap depends on this value.
                DoPropertyChanged(PackageValueTypes.IsValid);
                DoPropertyChanged(PackageValueTypes.Model);
            }
        }

        /// <summary>
        /// A SerNum of exactly 33 characters passes IsValid; one of 34 characters makes it false.
        /// </summary>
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

        /// <summary>
        /// Overrides the base default of 0 so a missing field is populated with 1 here.
        /// </summary>
        [DefaultValue(1), JsonProperty(PropertyName = "KeyBkupEn", Order = 12, Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public override string KeyBkupEn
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

        /// <summary>
        /// Like KeyBkupEn, this replaces the base default of 0 with 1, so a QR package that omits
        /// the flag gets 1, which IsValid accepts.
        /// </summary>
        [DefaultValue(1), JsonProperty(PropertyName = "CanModKeyBkup", Order = 13, Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public override string CanModKeyBkup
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

        /// <summary>
        /// The base IsValid requires this flag to parse as 0 or 1, whether it was read from JSON or
        /// populated with the default.
        /// </summary>
        [DefaultValue(1), JsonProperty(PropertyName = "CanExport", Order = 14, Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate)]
        public override string CanExport
        {
            get
            {
                return this.canExport;
            }
            set
            {
                if (string.Equals(this.canExport, value, System.StringComparison.Ordinal))
                {
                    return;
                }
                this.canExport = value;
                DoPropertyChanged(PackageValueTypes.IsValid);
                DoPropertyChanged(PackageValueTypes.CanExport);
            }
        }

        /// <summary>
        /// Expression-bodied with no setter, so the channel cannot change after construction.
        /// </summary>
        [JsonIgnore]
        public override KeyImportChannel KeyImportChannel => KeyImportChannel.QRRead;

        /// <summary>
        /// A null Model or SerNum makes the lifted comparison false, so both are required; empty
        /// strings pass.
        /// </summary>
        public override bool IsValid => base.IsValid && this.Model?.Length <= ModelLength && this.SerNum?.Length <= SerNumLength;

        #endregion
    }
}
