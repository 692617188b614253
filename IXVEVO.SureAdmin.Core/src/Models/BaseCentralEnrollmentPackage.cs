/*
 * Adds an optional, trimmed AADRevocation string to an enrollment package and fixes its key import
 * channel to email. Azure authentication counts as required only when that string is a valid
 * email, so each change to it also signals the derived flag.
 */
using Newtonsoft.Json;

namespace IXVEVO.SureAdmin.Core.Models
{
	public class BaseCentralEnrollmentPackage : EnrollmentPackage
	{
		private string aadRevocation;

		[JsonProperty(PropertyName = "AADRevocation", Required = Required.Default, DefaultValueHandling = DefaultValueHandling.IgnoreAndPopulate), JsonConverter(typeof(Common.TrimmingConverter))]
		public string AADRevocation
		{
			get
			{
				return this.aadRevocation;
			}
			set
			{
				if (string.Equals(aadRevocation, value, System.StringComparison.Ordinal))
				{
					return;
				}
				this.aadRevocation = value;
				// IsAzureAuthenticationRequired has no setter of its own, so its change is raised
				// here.
				DoPropertyChanged(PackageValueTypes.IsAzureAuthenticationRequired);
				DoPropertyChanged(PackageValueTypes.AADRevocation);
			}
		}

		[JsonIgnore]
		public override KeyImportChannel KeyImportChannel
		{
			get
			{
				return KeyImportChannel.Email;
			}
		}

		[JsonIgnore]
		public bool IsAzureAuthenticationRequired
		{
			get
			{
				return !string.IsNullOrEmpty(this.AADRevocation) && Common.IsValidEmail(this.AADRevocation, true);
			}
		}
	}
}
