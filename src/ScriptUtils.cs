/*
 * Reads InitScriptConfig from XML, builds a MetadataEngine from its metadata path and passes both
 * to a caller's action, while CreateScriptFile writes one generated script and prints its path.
 * Both public DoInitScriptAction overloads end in the private one; the second replaces the two
 * paths after loading, so the engine reads the replaced metadata path.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using VALRELIO.Runtime.Metadata.Engine;

namespace VALRELIO.InitScript.Common
{
    public static class ScriptUtils
    {
        public static void DoInitScriptAction(Action<InitScriptConfig, InitScriptContext> action)
        {
            DoInitScriptAction(LoadConfig(), action);
        }

        public static void DoInitScriptAction(string metadataPath, string scriptFileOutputPath, Action<InitScriptConfig, InitScriptContext> action)
        {
            // The config file is still loaded and must exist here, and only the two paths are
            // replaced.
            var config = LoadConfig();
            config.MetadataPath = metadataPath;
            config.ScriptFileOutputPath = scriptFileOutputPath;
            DoInitScriptAction(config, action);
        }

        public static void CreateScriptFile(string name, string path, string fileName, string script)
        {
            // The folder is not created here: File.WriteAllText throws if it is missing and
            // replaces any file of that name.
            var file = Path.Combine(path, fileName);
            File.WriteAllText(file, script);
            Console.WriteLine("已生成" + name + "初始化脚本：" + file);
        }

        static void DoInitScriptAction(InitScriptConfig config, Action<InitScriptConfig, InitScriptContext> action)
        {
            var context = new InitScriptContext { Engine = new MetadataEngine(config.MetadataPath) };
            action(config, context);
        }

        // InitScript.config is read from the application's base directory, as ModelTree.config is.
        static InitScriptConfig LoadConfig()
        {
            using (var stream = File.OpenRead(AppDomain.CurrentDomain.BaseDirectory + "InitScript.config"))
            {
                // With no XmlRoot, the root element must be named InitScriptConfig, and elements
                // absent from the file leave their properties at null, false or 0.
                return (InitScriptConfig)new XmlSerializer(typeof(InitScriptConfig)).Deserialize(stream);
            }
        }
    }
}
