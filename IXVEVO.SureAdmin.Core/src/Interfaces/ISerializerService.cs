/*
 * Contract turning text into a Package model.
 */
using IXVEVO.SureAdmin.Core.Models;

namespace IXVEVO.SureAdmin.Core.Interfaces
{
    public interface ISerializerService
    {
        Package Deserialize(string text);
    }
}
