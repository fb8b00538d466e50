/*
 * Carries the MetadataEngine that ScriptUtils builds from the config's metadata path.
 */
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.InitScript.Common
{
    public class InitScriptContext
    {
        public MetadataEngine Engine { get; set; }
    }
}
