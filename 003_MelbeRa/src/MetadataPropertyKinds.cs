/*
 * Declares two marker interfaces that have no members.
 */
namespace MelbeRa
{
    public interface INameSeletionMetadataProperty
    {
    }

    public interface IAdHocMetadataProperty
    {
    }
}
