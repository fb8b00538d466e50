/*
 * Runs the program's entry point in-process against temporary model folders and checks the script
 * files and console output it leaves. Each test snapshots InitScript.config and ModelTree.config,
 * edits them as text through Config, writes model XML through Models, then calls Run and reads one
 * numbered script through Script. Dispose restores both files and deletes the temporary folder.
 * Expected INSERT rows come from Rows, and the numbers 200 to 204 select the table, module tree,
 * auth, portal and dictionary scripts.
 */
using System;
using System.IO;
using System.Linq;
using VALRELIO.InitScript.Common;
using Xunit;

namespace VALRELIO.InitScript.Tests
{
    // One class, so that the tests that rewrite the config files beside the program never run in parallel.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// The program reads its config from the same base directory, so edits to these files
        /// change the next Run.
        /// </summary>
        static readonly string ConfigFile = AppContext.BaseDirectory + "InitScript.config";

        static readonly string TreeFile = AppContext.BaseDirectory + "ModelTree.config";

        /// <summary>
        /// xUnit makes a new instance for each test, so these initializers snapshot the files
        /// before that test's own edits, and Dispose writes the snapshot back.
        /// </summary>
        readonly string _config = File.ReadAllText(ConfigFile);

        readonly string _tree = File.ReadAllText(TreeFile);

        readonly string _folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            File.WriteAllText(ConfigFile, _config);
            File.WriteAllText(TreeFile, _tree);
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// This is plain text replacement: if oldValue does not occur in the file, nothing changes
        /// and no error is raised.
        /// </summary>
        static void Config(string oldValue, string newValue)
        {
            File.WriteAllText(ConfigFile, File.ReadAllText(ConfigFile).Replace(oldValue, newValue));
        }

        /// <summary>
        /// Only A and D have a VALRELIO name and Published true; B has no Published attribute, so
        /// it deserializes as false, and C has another prefix. A's caption holds an apostrophe,
        /// which the expected rows show doubled.
        /// </summary>
        static readonly string[] Forms =
        {
            "<BizForm FullName='VALRELIO.A' Caption=\"A's\" Published='true' />",
            "<BizForm FullName='VALRELIO.B' />",
            "<BizForm FullName='Other.C' Published='true' />",
            "<BizForm FullName='VALRELIO.D' Caption='D' Published='true' />"
        };

        /// <summary>
        /// With no arguments, this only creates an empty models folder.
        /// </summary>
        void Models(params string[] models)
        {
            Directory.CreateDirectory(_folder + "/models");
            for (var i = 0; i < models.Length; i++)
            {
                File.WriteAllText(_folder + "/models/" + i + ".xml", models[i]);
            }
        }

        string Run()
        {
            var output = new StringWriter();
            Console.SetOut(output);
            // This is reset because a failed run is expected to leave the exit code at 1, and the
            // static value would otherwise carry into the next Run.
            Environment.ExitCode = 0;
            var args = new[] { _folder + "/models", _folder + "/scripts" };
            // Passes the models and scripts folders as the entry point's single string array
            // argument, and the writer set above captures everything it prints.
            typeof(ScriptUtils).Assembly.EntryPoint.Invoke(null, new object[] { args });
            return output.ToString();
        }

        string Script(string number)
        {
            // Scripts are matched by their numeric prefix with any extension, and null means no
            // such file was written. The scripts folder itself must exist, because
            // Directory.GetFiles throws otherwise.
            var files = Directory.GetFiles(_folder + "/scripts", number + ".*");
            return files.Length == 0 ? null : File.ReadAllText(files[0]);
        }

        static string Rows(string table, params string[] values)
        {
            return string.Concat(values.Select(value => "INSERT INTO " + table + " VALUES (" + value + ");\n"));
        }

        [Fact]
        public void CreateTableScriptHoldsEveryAdmittedTable()
        {
            // The filter drops VALRELIO.Skip, and VALRELIO2.B is expected to be left out too. T_A
            // gives BIGINT NOT NULL for its Long key, whose IsNullable is absent and so false, and
            // VARCHAR(50) for the nullable CODE.
            Config("<DllFilterConditions />", "<DllFilterConditions><string>*.Skip</string></DllFilterConditions>");
            Models("<Table FullName='VALRELIO.A' TableName='T_A'><Column Name='ID' DataType='Long' IsPrimaryKey='true' /><Column Name='CODE' DataType='String' Length='50' IsNullable='true' /></Table>",
                "<Table FullName='VALRELIO2.B' TableName='T_B' />",
                "<Table FullName='VALRELIO.Skip' TableName='T_C' />");
            Run();
            Assert.Equal("CREATE TABLE T_A (ID BIGINT NOT NULL, CODE VARCHAR(50));\nALTER TABLE T_A ADD CONSTRAINT PK_T_A PRIMARY KEY (ID);\n", Script("200"));
        }

        [Fact]
        public void FailedRunEndsWithExitCodeOne()
        {
            // No models folder exists yet, so this first run is expected to fail.
            Assert.Contains("生成初始化脚本失败", Run());
            Assert.Equal(1, Environment.ExitCode);

            // Two tables share one full name, which is expected to stop the run before any table
            // script is written.
            Models("<Table FullName='VALRELIO.A' TableName='T_A' />",
                "<Table FullName='VALRELIO.A' TableName='T_A' />");
            Assert.Contains("查找表模型失败", Run());
            Assert.Equal(1, Environment.ExitCode);
            Assert.Null(Script("200"));

            // Without the table script the duplicate table is not met; five nodes pass MaxID.
            Config("<IsInitCreateTableScript>true", "<IsInitCreateTableScript>false");
            // IDs start at 100000, so the range 100000 to 100003 holds four IDs and the fifth
            // module row fails.
            Config("<MaxID>199999", "<MaxID>100003");
            var output = Run();
            // The table step is skipped, so its message is expected not to appear.
            Assert.DoesNotContain("建库", output);
            Assert.Contains("生成初始化脚本失败", output);
            Assert.Equal(1, Environment.ExitCode);
            Assert.Null(Script("201"));
        }

        [Fact]
        public void EmptyDataWritesNoScript()
        {
            // An empty tree and a single unpublished form, with no tables or dictionaries, leave
            // every script empty; each is expected to be reported instead of written.
            File.WriteAllText(TreeFile, "<ModelTrees />");
            Models("<BizForm FullName='VALRELIO.B' />");
            var output = Run();
            foreach (var message in new[] { "表模型数据为空", "模块树数据为空", "权限初始化数据为空", "门户初始化数据为空", "数据字典初始化数据为空" })
            {
                Assert.Contains(message, output);
            }
            Assert.Empty(Directory.GetFiles(_folder + "/scripts"));
        }

        [Fact]
        public void ModuleTreeScriptHoldsEveryAdmittedNodeDepthFirst()
        {
            Config("<DllFilterConditions />", "<DllFilterConditions><string>VALRELIO.Base</string></DllFilterConditions>");
            // MaxID allows exactly three IDs, 100000 to 100002, so the run only succeeds if the
            // filter keeps the module script to the three rows below. Each child takes its
            // parent's ID as PARENT_ID, and SORT_NO counts from 1 among siblings.
            Config("<MaxID>199999", "<MaxID>100002");
            Models();
            Run();
            Assert.Equal(Rows("SYS_MODULE (ID, PARENT_ID, FULL_NAME, CAPTION, SORT_NO)",
                "100000, NULL, 'VALRELIO.Sales', '销售管理', 1",
                "100001, 100000, 'VALRELIO.Sales.Order', '销售订单', 1",
                "100002, 100000, 'VALRELIO.Sales.Customer', '客户', 2"), Script("201"));
        }

        [Fact]
        public void AuthScriptHoldsEveryAdmittedPublishedForm()
        {
            Models(Forms);
            Run();
            Assert.Equal(Rows("SYS_AUTH_OBJECT (ID, FULL_NAME, CAPTION)", "100000, 'VALRELIO.A', 'A''s'", "100001, 'VALRELIO.D', 'D'"), Script("202"));
        }

        [Fact]
        public void PortalScriptHoldsEveryAdmittedPublishedForm()
        {
            Config("<IsPublishPortalMenu>true", "<IsPublishPortalMenu>false");
            Models(Forms);
            Run();
            // IS_PUBLISH is 0 because the flag was switched off, and SORT_NO counts admitted forms
            // only, so D gets 2 though it is the fourth form.
            Assert.Equal(Rows("SYS_PORTAL_MENU (ID, FORM_NAME, CAPTION, SORT_NO, IS_PUBLISH)", "100000, 'VALRELIO.A', 'A''s', 1, 0", "100001, 'VALRELIO.D', 'D', 2, 0"), Script("203"));
        }

        [Fact]
        public void DictionaryScriptHoldsEveryAdmittedDictionaryWithItsItems()
        {
            Models("<DataDict FullName='VALRELIO.A' Caption='A'><Item Code='1' Name='X' /><Item Code='2' Name='Y' /></DataDict>",
                "<DataDict FullName='Other.B' />",
                "<DataDict FullName='VALRELIO.C' Caption='C'><Item Code='1' Name='Z' /></DataDict>");
            Run();
            var items = "SYS_DICT_ITEM (ID, DICT_ID, CODE, NAME, SORT_NO)";
            // IDs run across dictionaries and items alike: C takes 100003 after A and its two
            // items, Other.B takes none, and each dictionary's SORT_NO restarts at 1.
            Assert.Equal(Rows("SYS_DICT (ID, FULL_NAME, CAPTION)", "100000, 'VALRELIO.A', 'A'") + Rows(items, "100001, 100000, '1', 'X', 1", "100002, 100000, '2', 'Y', 2")
                + Rows("SYS_DICT (ID, FULL_NAME, CAPTION)", "100003, 'VALRELIO.C', 'C'") + Rows(items, "100004, 100003, '1', 'Z', 1"), Script("204"));
        }
    }
}
