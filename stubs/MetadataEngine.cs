// Stand-in for the platform's metadata engine, which can't be had: one model a *.xml file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BizForm;
using VALRELIO.Runtime.Metadata.Model.DataDict;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace VALRELIO.Runtime.Metadata.Engine
{
    public class MetadataEngine
    {
        // In the order of RootObjectType.
        static readonly XmlSerializer[] Serializers =
        {
            new XmlSerializer(typeof(DataTableInfo)), new XmlSerializer(typeof(BizFormInfo)), new XmlSerializer(typeof(DataDictInfo))
        };

        readonly List<(RootObjectType Type, string FullName)> _fullNames = new();

        readonly Dictionary<string, ModelInfo> _models = new();

        // A full name that two files hold is listed twice, and both give the first file's model.
        public MetadataEngine(string metadataPath)
        {
            var files = Directory.GetFiles(metadataPath, "*.xml", SearchOption.AllDirectories).OrderBy(file => file, StringComparer.Ordinal);
            foreach (var file in files)
            {
                var root = XElement.Load(file);
                var type = Enum.Parse<RootObjectType>(root.Name.LocalName);
                var model = (ModelInfo)Serializers[(int)type].Deserialize(root.CreateReader());
                _fullNames.Add((type, model.FullName));
                _models.TryAdd(model.FullName, model);
            }
        }

        public string[] GetFullNames(RootObjectType type)
        {
            return _fullNames.Where(name => name.Type == type).Select(name => name.FullName).ToArray();
        }

        public object GetObject(string fullName)
        {
            return _models[fullName];
        }

        public T GetObject<T>(string fullName)
        {
            return (T)GetObject(fullName);
        }
    }
}
