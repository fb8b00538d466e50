/*
 * Holds the settings that ScriptUtils deserializes from InitScript.config with XmlSerializer; each
 * property maps to a child element of the same name, and each array to nested string elements.
 */
namespace VALRELIO.InitScript.Common
{
    public class InitScriptConfig
    {
        public string MetadataPath { get; set; }

        public string ScriptFileOutputPath { get; set; }

        public bool IsInitCreateTableScript { get; set; }

        public bool IsPublishPortalMenu { get; set; }

        public long MinID { get; set; }

        public long MaxID { get; set; }

        public string[] DllMatchConditions { get; set; }

        public string[] DllFilterConditions { get; set; }
    }
}
