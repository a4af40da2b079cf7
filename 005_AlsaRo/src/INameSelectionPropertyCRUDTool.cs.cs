using MelbeRa.PropertyTypes;
using AlsaRo.BelbeTor;
using AlsaRo.LanveRa;
using AlsaRo.QualaVel;
using Newtonsoft.Json;
using Serilog;

namespace AlsaRo
{
    public interface INameSelectionPropertyCRUDTool
    {
        string[] GetNameSeletionList(string filePath);
    }
}
