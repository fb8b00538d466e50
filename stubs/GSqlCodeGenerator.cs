// Stand-in for the platform's table code generator, which can't be had.
using System.Linq;
using System.Text;
using VALRELIO.Runtime.Metadata.Model.Table;

namespace VALRELIO.Runtime.Metadata.CodeGen.Table
{
    public enum GenerateGSqlFlag
    {
        All
    }

    public class GSqlCodeGenerator
    {
        // In the order of DataType.
        static readonly string[] SqlTypes = { "VARCHAR", "INT", "BIGINT", "DECIMAL", "DATETIME", "BIT" };

        public string Generate(IDataTableInfo[] tables, GenerateGSqlFlag flag)
        {
            var script = new StringBuilder();
            foreach (var table in tables)
            {
                var columns = table.Columns.Select(column => column.Name + " " + SqlTypes[(int)column.DataType]
                    + (column.Length > 0 ? "(" + column.Length + ")" : "")
                    + (column.IsNullable ? "" : " NOT NULL"));
                script.AppendLine("CREATE TABLE " + table.TableName + " (" + string.Join(", ", columns) + ");");

                var keys = table.Columns.Where(column => column.IsPrimaryKey).Select(column => column.Name).ToArray();
                if (keys.Length > 0)
                {
                    script.AppendLine("ALTER TABLE " + table.TableName + " ADD CONSTRAINT PK_" + table.TableName + " PRIMARY KEY (" + string.Join(", ", keys) + ");");
                }
            }
            return script.ToString();
        }
    }
}
