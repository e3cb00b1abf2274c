/*
 * Reads Ninject bindings from an XML file and registers them when the kernel loads the module. The
 * constructor parses every bind element into a list of name, service, target and optional binding
 * name. Load later resolves the service and target type names and binds one to the other,
 * optionally under a name. IgnoreTypeErr decides whether a type name that cannot be resolved is
 * skipped or stops loading with an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Ninject.Modules;

namespace torsatra.Common.Configuration
{
    public class NinjectXmlModule : NinjectModule
    {
        private bool _ignoreTypeErr;

        public bool IgnoreTypeErr
        {
            get { return _ignoreTypeErr; }
            set { _ignoreTypeErr = value; }
        }


        #region NinjectNode

        public class NinjectNode
        {
            public string Name { get; set; }
            public string Service { get; set; }
            public string ToClass { get; set; }
            public string BindName { get; set; }
        }
        #endregion NinjectNode


        private List<NinjectNode> _bindList = new List<NinjectNode>();       
        /// <summary>
        /// LoadXml looks up a bare file name in the application directory, and uses a path that
        /// contains a folder as given.
        /// </summary>
        private string _configFilename = "NinjectModuleCfg.config";

        /// <summary>
        /// filter duplcate binding
        /// </summary>
        protected List<Type> _bindedList = new List<Type>();

        public NinjectXmlModule(string fileName)
        {
            _configFilename = fileName;
            LoadXml();

            //clear base.Bindings, and use _xmlModule.bindlist instead
            this.Bindings.Clear();
        }

        public NinjectXmlModule()
        {
            LoadXml();

            //clear base.Bindings, and use _xmlModule.bindlist instead
            this.Bindings.Clear();
        }

        private void LoadXml()
        {
            _bindList = new List<NinjectNode>();

            XmlDocument xDoc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            xDoc.XmlResolver = null;
            string path = "";


            //load bin path
            if (string.Equals(Path.GetFileName(_configFilename), _configFilename, StringComparison.OrdinalIgnoreCase))
            {
                // This branch runs only when the name has no folder part, e.g.
                // NinjectModuleCfg.config. The private bin path is preferred when the app domain
                // sets one; otherwise the base directory is used.
                if (AppDomain.CurrentDomain.SetupInformation.PrivateBinPath != null)
                {
                    path = Path.Combine(AppDomain.CurrentDomain.SetupInformation.PrivateBinPath, _configFilename);
                }
                else
                {
                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, _configFilename);
                }
            }
            else 
            {              
               path = _configFilename;
               
            }

            xDoc.Load(path);
            // Selects bind elements under a module element at any depth. The name, service and to
            // attributes are required, and a missing one makes the attribute lookup null and
            // throws. bind_name may be omitted.
            XmlNodeList nodeList = xDoc.SelectNodes("//module/bind");

            NinjectNode bindnode;
            foreach (XmlNode node in nodeList)
            {
                bindnode = new NinjectNode();
                bindnode.Name = node.Attributes["name"].Value;
                bindnode.Service = node.Attributes["service"].Value;
                bindnode.ToClass = node.Attributes["to"].Value;
                if (node.Attributes["bind_name"] != null)
                {
                    bindnode.BindName = node.Attributes["bind_name"].Value;
                }

                _bindList.Add(bindnode);
            }
        }


        public override void Load()
        {
            Type mainType;
            Type toType;

            foreach (NinjectNode node in _bindList)
            {
                // Type.GetType finds unqualified names only in the calling assembly and the core
                // library. Types anywhere else need assembly-qualified names in the file, or the
                // lookup returns null.
                mainType = Type.GetType(node.Service);
                if (mainType == null)
                {
                    // With IgnoreTypeErr set, an unresolved type skips only that binding.
                    if (IgnoreTypeErr) { continue; }

                    throw new Exception(string.Format("type not found:{0}", node.Service));
                }

                toType = Type.GetType(node.ToClass);
                if (toType == null)
                {
                    if (IgnoreTypeErr) { continue; }

                    throw new Exception(string.Format("type not found:{0}", node.ToClass));
                }

                // A bind_name creates a named binding, which NinjectContext.Get<T>(bindName)
                // selects. Without a bind_name, the binding is the service's default.
                if (!string.IsNullOrEmpty(node.BindName))
                {
                    Bind(mainType).To(toType).Named(node.BindName);
                }
                else
                {
                    Bind(mainType).To(toType);
                }

            }

        }


    }
}
