using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Obvovia.Phone.FileExplorer;

namespace Obvovia.Phone.FileSystem
{
    /// <summary>
    /// A linked account shown as a directory at the root; its Id is the connection number written
    /// as text, and it is saved as XML attributes.
    /// </summary>
    public class GlobalDirectory : FileSystemDirectory, IXmlSerializable
    {
        public GlobalDirectory() { }

        internal GlobalDirectory(int connectionId, string name, IProvider provider, string connectionString)
        {
            ConnectionId = connectionId;
            Id = ConnectionId.ToString();
            Name = name;
            Provider = provider;
            ConnectionString = connectionString;
        }

        public int ConnectionId
        {
            get;
            private set;
        }

        public string ConnectionString
        {
            get;
            internal set;
        }

        public IFileSystemAsync FileSystem
        {
            get;
            private set;
        }

        public IProvider Provider
        {
            get;
            private set;
        }

        public GlobalDirectoryState State { get; internal set; }

        public long? AvailableSize { get; internal set; }

        /// <summary>
        /// Provider is rebuilt from its saved type name through a parameterless constructor. If the
        /// name is blank, the type cannot be found, or it does not implement IProvider, Provider is
        /// left null. A type without a parameterless constructor makes GetConstructor return null,
        /// which throws when Invoke is called.
        /// </summary>
        internal void Initialize(int connectionId, string name, string connectionProvider, string connectionString)
        {
            ConnectionId = connectionId;
            Id = ConnectionId.ToString();
            Name = name;
            ConnectionString = connectionString;
            IProvider provider = null;
            if (!string.IsNullOrWhiteSpace(connectionProvider))
            {
                var providerType = System.Type.GetType(connectionProvider);
                if (providerType != null)
                {
                    provider = providerType.GetConstructor(new System.Type[] { })
                        .Invoke(new object[] { }) as IProvider;
                }
            }
            Provider = provider;
        }

        /// <summary>
        /// FileSystem stays null until this is called and also when there is no provider; callers
        /// check it before sending requests to the provider.
        /// </summary>
        public void CreateFileSystem()
        {
            if (Provider != null)
            {
                FileSystem = Provider.CreateFileSystem(this);
            }
        }

        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(System.Xml.XmlReader reader)
        {
            // int.Parse throws if the id attribute is missing or is not a number.
            Initialize(
                int.Parse(reader.GetAttribute("id")),
                reader.GetAttribute("name"),
                reader.GetAttribute("provider"),
                reader.GetAttribute("connectionString")
                );
            // Moves the reader past the element so the serializer can go on to the next one.
            reader.Read();
        }

        public void WriteXml(System.Xml.XmlWriter writer)
        {
            writer.WriteAttributeString("id", ConnectionId.ToString());
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("connectionString", ConnectionString);
            // Saves the full type name, which ReadXml passes to Type.GetType; a null Provider
            // throws here.
            writer.WriteAttributeString("provider", Provider.GetType().FullName);
        }
    }

    internal class GlobalDirTemplateSelector : C1.Phone.C1DataTemplateSelector
    {
        public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
        {
            // Items that are not account view models, or that have no data, get no template.
            var model = item as GlobalDirectoryViewModel;
            if (model != null && model.Data != null)
            {
                var dir = model.Data as GlobalDirectory;
                return GlobalVisualsManager.GetTemplate(dir);
            }
            return null;
        }
    }
}
