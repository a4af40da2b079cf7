/*
 * Declares a lookup that returns an array of names for a file path.
 */
using MelbeRa.PropertyTypes;
using Newtonsoft.Json;
using Serilog;

namespace AlsaRo
{
    public interface INameSelectionPropertyCRUDTool
    {
        string[] GetNameSeletionList(string filePath);
    }
}
