/*
 * Declares an empty class; it defines no members or mappings.
 */
namespace PantheonApi.Managers.Transformators
{
    public class PantheonRtTransformationExtensions
    {
    }
}
