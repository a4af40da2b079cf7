using MelbeRa;
using MelbeRa.PropertyTypes;
using AlsaRo.v2;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System.Dynamic;
using Serilog.Context;
using MelbeRa.v2;
using System.Reflection.Emit;

namespace AlsaRo.IxtaRix {
    public partial class PathMetaDataTool {

    }
}
