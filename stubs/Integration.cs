// Stand-in for the platform's integration services, which can't be had.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using VALRELIO.Integration.Common;
using VALRELIO.Runtime.Metadata.Engine;
using VALRELIO.Runtime.Metadata.Model.BizForm;
using VALRELIO.Runtime.Metadata.Model.DataDict;
using VALRELIO.Runtime.Metadata.ModelTree;

namespace VALRELIO.Integration.Common
{
    // One new ID a row from MinID up, never past MaxID.
    public abstract class InitScriptService
    {
        readonly StringBuilder _script = new StringBuilder();

        readonly long _maxID;

        long _nextID;

        protected InitScriptService(long minID, long maxID)
        {
            _nextID = minID;
            _maxID = maxID;
        }

        protected string Script
        {
            get { return _script.ToString(); }
        }

        // The new ID is the row's first value.
        protected long Insert(string table, params object[] values)
        {
            if (_nextID > _maxID)
            {
                throw new InvalidOperationException("分配ID失败，超出了最大ID[" + _maxID + "]。");
            }
            var id = _nextID++;
            var literals = values.Prepend(id).Select(ToLiteral);
            _script.AppendLine("INSERT INTO " + table + " VALUES (" + string.Join(", ", literals) + ");");
            return id;
        }

        static string ToLiteral(object value)
        {
            if (value == null)
            {
                return "NULL";
            }
            if (value is string text)
            {
                return "'" + text.Replace("'", "''") + "'";
            }
            return value.ToString();
        }
    }
}

namespace VALRELIO.Integration
{
    public class ModuleTreeFacade : InitScriptService
    {
        ModuleTreeFacade(long minID, long maxID) : base(minID, maxID)
        {
        }

        public static ModuleTreeFacade GetService(long minID, long maxID)
        {
            return new ModuleTreeFacade(minID, maxID);
        }

        public string GetInitScript(IModelTreeNode[] nodes)
        {
            InsertNodes(nodes, null);
            return Script;
        }

        void InsertNodes(IModelTreeNode[] nodes, long? parentID)
        {
            for (var i = 0; i < nodes.Length; i++)
            {
                var id = Insert("SYS_MODULE (ID, PARENT_ID, FULL_NAME, CAPTION, SORT_NO)", parentID, nodes[i].FullName, nodes[i].Caption, i + 1);
                InsertNodes(nodes[i].Children, id);
            }
        }
    }

    public class AuthFacade : InitScriptService
    {
        AuthFacade(long minID, long maxID) : base(minID, maxID)
        {
        }

        public static AuthFacade GetService(long minID, long maxID)
        {
            return new AuthFacade(minID, maxID);
        }

        // The stand-in does not ask the engine.
        public string GetInitScript(IBizFormInfo[] bizForms, MetadataEngine engine)
        {
            foreach (var bizForm in bizForms)
            {
                Insert("SYS_AUTH_OBJECT (ID, FULL_NAME, CAPTION)", bizForm.FullName, bizForm.Caption);
            }
            return Script;
        }
    }

    public class PortalFacade : InitScriptService
    {
        PortalFacade(long minID, long maxID) : base(minID, maxID)
        {
        }

        public static PortalFacade GetService(long minID, long maxID)
        {
            return new PortalFacade(minID, maxID);
        }

        public string GetInitScript(IBizFormInfo[] bizForms, bool isPublishPortalMenu)
        {
            for (var i = 0; i < bizForms.Length; i++)
            {
                Insert("SYS_PORTAL_MENU (ID, FORM_NAME, CAPTION, SORT_NO, IS_PUBLISH)", bizForms[i].FullName, bizForms[i].Caption, i + 1, isPublishPortalMenu ? 1 : 0);
            }
            return Script;
        }
    }

    public class DataDictFacade : InitScriptService
    {
        public DataDictFacade(long minID, long maxID) : base(minID, maxID)
        {
        }

        public string GetInitScript(IEnumerable<IDataDictInfo> dicts)
        {
            foreach (var dict in dicts)
            {
                var dictID = Insert("SYS_DICT (ID, FULL_NAME, CAPTION)", dict.FullName, dict.Caption);
                for (var i = 0; i < dict.Items.Count; i++)
                {
                    Insert("SYS_DICT_ITEM (ID, DICT_ID, CODE, NAME, SORT_NO)", dictID, dict.Items[i].Code, dict.Items[i].Name, i + 1);
                }
            }
            return Script;
        }
    }
}
