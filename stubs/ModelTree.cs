// Stand-in for the platform's model tree library, which can't be had.
using System;
using System.Linq;
using System.Xml.Linq;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.ModelTree.Builder;

namespace VALRELIO.Runtime.Metadata.ModelTree
{
    public interface IModelTreeNode
    {
        string FullName { get; }

        string Caption { get; }

        IModelTreeNode[] Children { get; }
    }

    public class ModelTreeNode : IModelTreeNode
    {
        public string FullName { get; set; }

        public string Caption { get; set; }

        public IModelTreeNode[] Children { get; set; }
    }

    public class ModelTreeInfo
    {
        public string Id { get; set; }

        public IModelTreeNode[] Nodes { get; set; }
    }

    public static class ModelTreeUtils
    {
        public static ModelTreeInfo FindModelTree(ModelTreeInfo[] modelTrees, string id, StringComparison comparison)
        {
            return Array.Find(modelTrees, tree => string.Equals(tree.Id, id, comparison));
        }
    }
}

namespace VALRELIO.Runtime.Metadata.ModelTree.Builder
{
    public class ModelTreeNodeBuilder
    {
        public IModelTreeNode Build(XElement element)
        {
            return new ModelTreeNode
            {
                FullName = (string)element.Attribute("FullName"),
                Caption = (string)element.Attribute("Caption"),
                Children = element.Elements("Node").Select(Build).ToArray()
            };
        }
    }
}

namespace VALRELIO.Runtime.Metadata.ModelTree.InternalTool
{
    public static class ModelTreeInternalTool
    {
        // The stand-in takes the captions from the file, not the engine.
        public static ModelTreeInfo[] CreateModelTree(string fileName, MetadataEngine engine, ModelTreeNodeBuilder builder)
        {
            builder = builder ?? new ModelTreeNodeBuilder();
            return XElement.Load(fileName).Elements("ModelTree").Select(tree => new ModelTreeInfo
            {
                Id = (string)tree.Attribute("Id"),
                Nodes = tree.Elements("Node").Select(builder.Build).ToArray()
            }).ToArray();
        }
    }
}
