/*
 * Turns serialized package text back into typed packages for the shared serializer base class:
 * each override parses the string with Newtonsoft.Json into one concrete Package subtype, and the
 * caller receives it typed only as Package.
 */
using IXVEVO.Phone.BEAM.Models;
using IXVEVO.SureAdmin.Core.Models;
using IXVEVO.SureAdmin.Core.Services;

namespace IXVEVO.Phone.BEAM.Services;

/// <inheritdoc />
public class PhoneSerializerService : SerializerService
{
    /// <inheritdoc />
    protected override Package DeserializeToCentralEnrollmentPackage(string data)
    {
        // Input holding the JSON literal null yields a null package rather than an exception.
        return Newtonsoft.Json.JsonConvert.DeserializeObject<CentralEnrollmentPackage>(data);
    }

    /// <inheritdoc />
    protected override Package DeserializeToChallengeResponsePackage(string data)
    {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<ChallengeResponsePackage>(data);
    }

    /// <inheritdoc />
    protected override Package DeserializeToOneTimeUseEnrollmentPackage(string data)
    {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<OneTimeUseEnrollmentPackage>(data);
    }

    /// <inheritdoc />
    protected override Package DeserializeToSelfEnrollmentPackage(string data)
    {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<SelfEnrollmentPackage>(data);
    }
}
