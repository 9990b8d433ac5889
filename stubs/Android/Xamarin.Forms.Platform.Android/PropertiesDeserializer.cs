// Part of the Xamarin.Forms.Platform.Android stand-in: Application.Properties kept in the device data folder
// (PropertyStore.forms), written with a DataContractSerializer as the platform does.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class PropertiesDeserializer : IDeserializer
    {
        private const string PropertyStoreFile = "PropertyStore.forms";
        private static readonly SemaphoreSlim Lock = new SemaphoreSlim(1, 1);

        private static string FilePath => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, PropertyStoreFile);

        public async Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            await Lock.WaitAsync();
            try
            {
                if (!File.Exists(FilePath))
                    return null;
                using (var stream = File.OpenRead(FilePath))
                using (var reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
                {
                    var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                    return (IDictionary<string, object>)serializer.ReadObject(reader);
                }
            }
            finally
            {
                Lock.Release();
            }
        }

        public async Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            await Lock.WaitAsync();
            try
            {
                var temp = FilePath + ".tmp";
                using (var stream = File.Create(temp))
                using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
                {
                    var serializer = new DataContractSerializer(typeof(Dictionary<string, object>));
                    serializer.WriteObject(writer, new Dictionary<string, object>(properties));
                }
                File.Move(temp, FilePath, true);
            }
            finally
            {
                Lock.Release();
            }
        }
    }
}
