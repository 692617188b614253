/*
 * Enrollment package with no key import channel: the channel is None, its string form is empty and
 * saving the key on the device is refused.
 */
using Newtonsoft.Json;

namespace IXVEVO.SureAdmin.Core.Models
{
	public class BaseOneTimeUseEnrollmentPackage : EnrollmentPackage
	{
		[JsonIgnore]
		public override KeyImportChannel KeyImportChannel
		{
			get
			{
				return KeyImportChannel.None;
			}
		}

		[JsonIgnore]
		public string KeyImportChannelString
		{
			get
			{
				return string.Empty;
			}
		}

		[JsonIgnore]
		public override bool CanSaveKeyOnDevice
		{
			get
			{
				return false;
			}
		}
	}
}
