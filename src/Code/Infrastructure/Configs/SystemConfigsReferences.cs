using UnityEngine;

namespace Code.Infrastructure.Configs
{
    // ConfigGenerator adds one member per [Config] class; ConfigLocator loads this asset from
    // Resources.
    public partial class SystemConfigsReferences : ScriptableObject
    {
    }
}
