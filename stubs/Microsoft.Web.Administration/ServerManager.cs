/*
 * Stand-in for Microsoft.Web.Administration (IIS's ServerManager). There is no IIS here: the sites,
 * their bindings and applications, and the application pools are kept in an XML file
 * (CommonApplicationData/iis/applicationHost.xml), read when a ServerManager is made and written
 * by CommitChanges.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace Microsoft.Web.Administration
{
    public enum ManagedPipelineMode { Integrated, Classic }

    public class Binding
    {
        public string Protocol { get; set; }
        public string BindingInformation { get; set; }
    }

    public class Application
    {
        public string Path { get; set; } = "/";
        public string PhysicalPath { get; set; }
        public string ApplicationPoolName { get; set; }
    }

    public class ApplicationDefaults
    {
        public string ApplicationPoolName { get; set; }
    }

    public class Site
    {
        public string Name { get; set; }
        public List<Binding> Bindings { get; set; } = new List<Binding>();
        public List<Application> Applications { get; set; } = new List<Application>();
        public ApplicationDefaults ApplicationDefaults { get; set; } = new ApplicationDefaults();
        public override string ToString() { return Name; }
    }

    public class ApplicationPool
    {
        public string Name { get; set; }
        public string ManagedRuntimeVersion { get; set; }
        public bool Enable32BitAppOnWin64 { get; set; }
        public ManagedPipelineMode ManagedPipelineMode { get; set; }
    }

    public class SiteCollection : List<Site>
    {
        public Site this[string name] => this.FirstOrDefault(s => s.Name == name);

        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            var site = new Site { Name = name };
            site.Bindings.Add(new Binding { Protocol = bindingProtocol, BindingInformation = bindingInformation });
            site.Applications.Add(new Application { PhysicalPath = physicalPath });
            Add(site);
            return site;
        }
    }

    public class ApplicationPoolCollection : List<ApplicationPool>
    {
        public ApplicationPool this[string name] => this.FirstOrDefault(p => p.Name == name);

        public ApplicationPool Add(string name)
        {
            var pool = new ApplicationPool { Name = name };
            Add(pool);
            return pool;
        }
    }

    public class ServerManager : IDisposable
    {
        public static string ConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "iis", "applicationHost.xml");

        public class Config
        {
            public SiteCollection Sites = new SiteCollection();
            public ApplicationPoolCollection ApplicationPools = new ApplicationPoolCollection();
        }

        private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Config));
        private readonly Config config = new Config();

        public ServerManager()
        {
            if (File.Exists(ConfigPath))
                using (var stream = File.OpenRead(ConfigPath))
                    config = (Config)serializer.Deserialize(stream);
        }

        public SiteCollection Sites => config.Sites;
        public ApplicationPoolCollection ApplicationPools => config.ApplicationPools;

        /// <summary>
        /// Committing only rewrites this XML file: no site is started, bound or served, unlike IIS,
        /// which acts on changes written to applicationHost.config.
        /// </summary>
        public void CommitChanges()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigPath));
            using (var stream = File.Create(ConfigPath))
                serializer.Serialize(stream, config);
        }

        /// <summary>
        /// Dispose does nothing in this stub.
        /// </summary>
        public void Dispose() { }
    }
}
