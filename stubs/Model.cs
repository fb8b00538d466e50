// Stand-in for the platform's metadata models, which can't be had.
using System.Collections.Generic;
using System.Xml.Serialization;

namespace VALRELIO.Runtime.Metadata.Model
{
    // Each is the root element name of its model files.
    public enum RootObjectType
    {
        Table,
        BizForm,
        DataDict
    }

    public class ModelInfo
    {
        [XmlAttribute]
        public string FullName { get; set; }

        [XmlAttribute]
        public string Caption { get; set; }
    }
}

namespace VALRELIO.Runtime.Metadata.Model.Table
{
    public interface IDataTableInfo
    {
        string TableName { get; }

        List<DataColumnInfo> Columns { get; }
    }

    [XmlRoot("Table")]
    public class DataTableInfo : ModelInfo, IDataTableInfo
    {
        [XmlAttribute]
        public string TableName { get; set; }

        [XmlElement("Column")]
        public List<DataColumnInfo> Columns { get; } = new List<DataColumnInfo>();
    }

    public enum DataType
    {
        String,
        Int,
        Long,
        Decimal,
        DateTime,
        Bool
    }

    public class DataColumnInfo
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public DataType DataType { get; set; }

        [XmlAttribute]
        public int Length { get; set; }

        [XmlAttribute]
        public bool IsPrimaryKey { get; set; }

        [XmlAttribute]
        public bool IsNullable { get; set; }
    }
}

namespace VALRELIO.Runtime.Metadata.Model.BizForm
{
    public interface IBizFormInfo
    {
        string FullName { get; }

        string Caption { get; }

        bool IsPublish();
    }

    [XmlRoot("BizForm")]
    public class BizFormInfo : ModelInfo, IBizFormInfo
    {
        [XmlAttribute]
        public bool Published { get; set; }

        public bool IsPublish()
        {
            return Published;
        }
    }
}

namespace VALRELIO.Runtime.Metadata.Model.DataDict
{
    public interface IDataDictInfo
    {
        string FullName { get; }

        string Caption { get; }

        List<DataDictItem> Items { get; }
    }

    [XmlRoot("DataDict")]
    public class DataDictInfo : ModelInfo, IDataDictInfo
    {
        [XmlElement("Item")]
        public List<DataDictItem> Items { get; } = new List<DataDictItem>();
    }

    public class DataDictItem
    {
        [XmlAttribute]
        public string Code { get; set; }

        [XmlAttribute]
        public string Name { get; set; }
    }
}
