/*
 * Builds initialization script files from metadata that an engine loads. Main passes
 * GenerateScript to ScriptUtils.DoInitScriptAction, and GenerateScript stores the given config and
 * context in static fields that every other method reads, so it must run before any generator. It
 * writes the table-creation script only when the config enables it, then writes the module tree,
 * auth, portal and data dictionary scripts, each to its own fixed file name. Metadata names are
 * first narrowed by wildcard include and exclude patterns from the config, and facade services
 * turn the kept objects into script text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using VALRELIO.InitScript.Common;
using VALRELIO.Integration;
using VALRELIO.Integration.Common;
using VALRELIO.Runtime.Metadata.CodeGen.Table;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model;
using VALRELIO.Runtime.Metadata.Model.BizForm;
using VALRELIO.Runtime.Metadata.Model.DataDict;
using VALRELIO.Runtime.Metadata.Model.Table;
using VALRELIO.Runtime.Metadata.ModelTree;
using VALRELIO.Runtime.Metadata.ModelTree.Builder;
using VALRELIO.Runtime.Metadata.ModelTree.InternalTool;

namespace VALRELIO.InitScript
{
    class Program
    {
        /// <summary>
        /// Each generator writes exactly one of these five fixed file names into the configured
        /// output directory.
        /// </summary>
        const string CreateTableScriptFileName = "200.VALRELIO.CreateTable.init_data.gsql";
        
        const string ModelTreeScriptFileName = "201.VALRELIO.ModuleTree.init_data.gsql";
        
        const string AuthScriptFileName = "202.VALRELIO.Auth.init_data.gsql";

        const string PortalScriptFileName = "203.VALRELIO.Portal.init_data.gsql";
        
        const string DictScriptFileName = "204.VALRELIO.Services.Dictionary.init_data.gsql";

        /// <summary>
        /// Both fields stay null until GenerateScript assigns them, and every generator and filter
        /// below reads them.
        /// </summary>
        static InitScriptConfig _config;

        static InitScriptContext _context;
        
        static void Main(string[] args)
        {
            try
            {
                // Only an argument count of exactly two is forwarded; any other count, such as one
                // or three, falls back to the overload that takes no arguments.
                if (args != null && args.Length == 2)
                {
                    ScriptUtils.DoInitScriptAction(args[0], args[1], GenerateScript);
                }
                else
                {
                    ScriptUtils.DoInitScriptAction(GenerateScript);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("生成初始化脚本失败： " + ex);
                // A non-zero exit code signals failure to the calling process; an exception in any
                // generator skips all the generators after it.
                Environment.ExitCode = 1;
            }
        }

        static void GenerateScript(InitScriptConfig config, InitScriptContext context)
        {
            _config = config;
            _context = context;

            // The directory is created up front so that every later file write has a target;
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(_config.ScriptFileOutputPath))
            {
                Directory.CreateDirectory(_config.ScriptFileOutputPath);
            }

            // Only table creation is optional. The other four generators always run, but each
            // returns without writing a file when its input is empty.
            if (_config.IsInitCreateTableScript)
            {
                GenerateCreateTableInitScript();
            }
            GenerateModelTreeInitScript();
            GenerateAuthInitScript();
            GeneratePortalInitScript();
            GenerateDataDictInitScript();
            
            Console.WriteLine("生成初始化脚本完成");
        }

        static void GenerateCreateTableInitScript()
        {
            Console.WriteLine("正在生成建库初始化脚本...");
            // Tables pass the same include and exclude filtering as every other metadata type, and
            // a duplicate table throws instead of being skipped.
            var tables = SelectAndFilterTable();

            if (tables == null || tables.Length == 0)
            {
                Console.WriteLine("表模型数据为空");
                return;
            }

            var generator = new GSqlCodeGenerator();
            var script = generator.Generate(tables, GenerateGSqlFlag.All);

            ScriptUtils.CreateScriptFile("建库", _config.ScriptFileOutputPath, CreateTableScriptFileName, script);
        }
        
        static void GenerateModelTreeInitScript()
        {
            Console.WriteLine("正在生成模块树初始化脚本...");
            
            // The config file is resolved against the application base directory, not the current
            // working directory.
            string fileName = AppDomain.CurrentDomain.BaseDirectory + @"ModelTree.config";
            var modelTrees = ModelTreeInternalTool.CreateModelTree(fileName, _context.Engine, null);
            // Only the tree found under this identifier, compared case-insensitively, is turned
            // into script; an absent or node-less tree ends this step.
            var modelTree = ModelTreeUtils.FindModelTree(modelTrees, "moduletreeid", StringComparison.OrdinalIgnoreCase);
            if (modelTree == null || modelTree.Nodes == null || modelTree.Nodes.Length == 0)
            {
                Console.WriteLine("模块树数据为空");
                return;
            }
             
            // The auth, portal and module tree services and the dictionary facade all receive the
            // same MinID and MaxID from the config.
            var service = ModuleTreeFacade.GetService(_config.MinID, _config.MaxID);
            var script = service.GetInitScript(FilterModelTree(modelTree.Nodes));
            
            ScriptUtils.CreateScriptFile("模块树", _config.ScriptFileOutputPath, ModelTreeScriptFileName, script);
        }
        
        static void GenerateAuthInitScript()
        {
            Console.WriteLine("正在生成权限初始化脚本...");
            
            var bizForms = SelectAndFilterBizForm();
            
            if (bizForms == null || bizForms.Length == 0)
            {
                Console.WriteLine("权限初始化数据为空");
                return;
            }
             
            var service = AuthFacade.GetService(_config.MinID, _config.MaxID);
            var script = service.GetInitScript(bizForms, _context.Engine);
            
            ScriptUtils.CreateScriptFile("权限", _config.ScriptFileOutputPath, AuthScriptFileName, script);
        }

        static void GenerateDataDictInitScript()
        {
            Console.WriteLine("正在生成数据字典初始化脚本...");

            // Dictionaries are filtered by name only; unlike forms there is no publish check, and
            // unlike tables there is no duplicate check.
            var dictNames = _context.Engine.GetFullNames(RootObjectType.DataDict);

            if (dictNames == null || dictNames.Length == 0)
            {
                Console.WriteLine("数据字典初始化数据为空");
                return;
            }

            var list = new List<IDataDictInfo>();

            foreach (string name in dictNames)
            {
                if (IsMatchDll(name) && !IsFilterDll(name))
                {
                    var dict = _context.Engine.GetObject<IDataDictInfo>(name);
                    list.Add(dict);
                }
            }
             
            var service = new DataDictFacade(_config.MinID, _config.MaxID);
            var script = service.GetInitScript(list);

            ScriptUtils.CreateScriptFile("数据字典", _config.ScriptFileOutputPath, DictScriptFileName, script);
        }
        
        static void GeneratePortalInitScript()
        {
            Console.WriteLine("正在生成门户初始化脚本...");
            
            // The forms are selected again here rather than reused from the auth step, so the
            // engine is queried a second time.
            var bizForms = SelectAndFilterBizForm();
            
            if (bizForms == null || bizForms.Length == 0)
            {
                Console.WriteLine("门户初始化数据为空");
                return;
            }
             
            var service = PortalFacade.GetService(_config.MinID, _config.MaxID);
            var script = service.GetInitScript(bizForms, _config.IsPublishPortalMenu);
            
            ScriptUtils.CreateScriptFile("门户", _config.ScriptFileOutputPath, PortalScriptFileName, script);
        }
        
        /// <summary>
        /// Only the given root nodes are tested against the name patterns. An empty or null input
        /// yields an empty array, and Contains drops a node already added, using the node type's
        /// equality.
        /// </summary>
        static IModelTreeNode[] FilterModelTree(IEnumerable<IModelTreeNode> rootNodes)
        {
            if (rootNodes == null || rootNodes.Count() == 0)
            {
                return new IModelTreeNode[] { };
            }

            var treeNodeList = new List<IModelTreeNode>();

            foreach (var node in rootNodes)
            {
                if (IsMatchDll(node.FullName) && !IsFilterDll(node.FullName))
                {
                    if (treeNodeList.Contains(node) == false)
                    {
                        treeNodeList.Add(node);
                    }
                }
            }
            return treeNodeList.ToArray();
        }
        
        /// <summary>
        /// Exclusion test: with no exclude patterns, nothing is excluded.
        /// </summary>
        static bool IsFilterDll(string metaName)
        {
            if (_config.DllFilterConditions == null || _config.DllFilterConditions.Length == 0)
            {
                return false;
            }

            return DoMatchDll(_config.DllFilterConditions, metaName);
        }
        
        /// <summary>
        /// Inclusion test: with no include patterns, every name is included. Callers keep a name
        /// only when it is included and not excluded, so exclusion wins. For example, include
        /// "VALRELIO.*" with exclude "VALRELIO.Test.*" drops "VALRELIO.Test.A".
        /// </summary>
        static bool IsMatchDll(string metaName)
        {
            if (_config.DllMatchConditions == null || _config.DllMatchConditions.Length == 0)
            {
                return true;
            }

            return DoMatchDll(_config.DllMatchConditions, metaName);
        }
        
        static bool DoMatchDll(string[] conditions, string metaName)
        {
       
            if (conditions == null || conditions.Length == 0)
            {
                return false;
            }

            // The first matching pattern returns true. Matching is case-sensitive, and a new Regex
            // is built for every pattern on every call.
            foreach (var condition in conditions)
            {
                // Each condition must match the whole name, since the pattern is anchored and each
                // "*" stands for any run of characters. For example, "VALRELIO.*" becomes
                // "^VALRELIO\.(.*)$", which matches "VALRELIO.Sales.Order".
                var pattern = "^" + Regex.Escape(condition).Replace("\\*", "(.*)") + "$";
                var reg = new Regex(pattern);
                if (reg.IsMatch(metaName))
                {
                    return true;
                }
            }

            return false;
        }
        
        static IBizFormInfo[] SelectAndFilterBizForm()
        {
            // Only forms that pass the name filter and report IsPublish as true are returned, and
            // they stay in the engine's name order.
            var bizFormNames = _context.Engine.GetFullNames(RootObjectType.BizForm);

            if (bizFormNames == null || bizFormNames.Length == 0)
            {
                return new IBizFormInfo[] { };
            }
            var bizFormList = new List<IBizFormInfo>();
            for (var i = 0; i < bizFormNames.Length; i++)
            {
                if (IsMatchDll(bizFormNames[i]) && !IsFilterDll(bizFormNames[i]))
                {
                    var metaObject = _context.Engine.GetObject(bizFormNames[i]) as IBizFormInfo;
                    if (metaObject.IsPublish())
                    {
                        bizFormList.Add(metaObject);
                    }
                }
            }
            
            return bizFormList.ToArray();
        }

        static IDataTableInfo[] SelectAndFilterTable()
        {
            var tableNames = _context.Engine.GetFullNames(RootObjectType.Table);
            if (tableNames == null || tableNames.Length == 0)
            {
                return new IDataTableInfo[] { };
            }
            var tableList = new List<IDataTableInfo>();
            for (var i = 0; i < tableNames.Length; i++)
            {
                if (IsMatchDll(tableNames[i]) && !IsFilterDll(tableNames[i]))
                {
                    var metaObject = _context.Engine.GetObject<IDataTableInfo>(tableNames[i]);
                    // A repeated table object aborts the whole run; Main catches the exception and
                    // sets the exit code to 1.
                    if (tableList.Contains(metaObject))
                    {
                        throw new Exception(string.Format("查找表模型失败，加载了相同的表模型名称[{0}]。", tableNames[i]));
                    }
                    tableList.Add(metaObject);
                }
            }
            
            return tableList.ToArray();
        }
    }
}
