// Stand-in for the Windows Runtime's Windows.ApplicationModel namespaces: data transfer (what a drag
// and drop carries) and resources (ResourceLoader reads the real Strings/en-US/<name>.resw beside the
// program).
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using Windows.Foundation;
using Windows.Storage;

namespace Windows.ApplicationModel.DataTransfer
{
    public enum DataPackageOperation
    {
        Copy = 1,
    }

    public static class StandardDataFormats
    {
        public static string StorageItems => "StorageItems";
    }

    public sealed class DataPackage
    {
        private IReadOnlyList<IStorageItem> storageItems;

        public void SetStorageItems(IEnumerable<IStorageItem> value)
        {
            storageItems = new List<IStorageItem>(value);
        }

        public DataPackageView GetView()
        {
            return new DataPackageView(storageItems);
        }
    }

    public sealed class DataPackageView
    {
        private readonly IReadOnlyList<IStorageItem> storageItems;

        internal DataPackageView(IReadOnlyList<IStorageItem> storageItems)
        {
            this.storageItems = storageItems;
        }

        public bool Contains(string formatId)
        {
            return formatId == StandardDataFormats.StorageItems && storageItems != null;
        }

        public IAsyncOperation<IReadOnlyList<IStorageItem>> GetStorageItemsAsync()
        {
            return Task.FromResult(storageItems).AsAsyncOperation();
        }
    }
}

namespace Windows.ApplicationModel.Resources
{
    public sealed class ResourceLoader
    {
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        private ResourceLoader(string path)
        {
            XmlDocument document = new XmlDocument();
            document.Load(path);
            foreach (XmlElement data in document.SelectNodes("/root/data"))
            {
                strings[data.GetAttribute("name")] = data["value"].InnerText;
            }
        }

        /// <summary>
        /// name is "Library/File"; its strings are read from Strings/en-US/File.resw in the program's folder.
        /// </summary>
        public static ResourceLoader GetForCurrentView(string name)
        {
            return new ResourceLoader(Path.Combine(AppContext.BaseDirectory, "Strings", "en-US", name.Substring(name.LastIndexOf('/') + 1) + ".resw"));
        }

        public string GetString(string resource)
        {
            // A name that is not in the file throws KeyNotFoundException in this stub, unlike the
            // Windows Runtime, whose GetString gives an empty string for a missing resource.
            return strings[resource];
        }
    }
}
