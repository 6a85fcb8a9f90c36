/*
 * Persists one object of type T as indented JSON in a file whose path ApplicationDataUtils
 * resolves, and hands back a fresh T whenever nothing usable can be read.
 */
using System.IO;
using Newtonsoft.Json;
using ValtaLor.T4RDock.Services.Utils;

namespace ValtaLor.T4RDock.Repositories
{
    /// <summary>
    /// Keeps the object as JSON in a file of the user's application data
    /// </summary>
    public class FileRepository<T> : IRepository<T> where T : new()
    {
        private readonly string _fileName;

        public FileRepository(string fileName)
        {
            _fileName = fileName;
        }

        public T Load()
        {
            try
            {
                var path = ApplicationDataUtils.GetFileFullPath(_fileName, FileExistsAction.None);
                if (File.Exists(path))
                {
                    var item = JsonConvert.DeserializeObject<T>(File.ReadAllText(path));
                    // A file holding the JSON literal null deserializes to null; that case and any
                    // read or parse exception fall through to a new T.
                    if (item != null)
                        return item;
                }
            }
            catch
            {
            }
            return new T();
        }

        public void Save(T item)
        {
            // Replaces the whole file; unlike Load, a failure here propagates to the caller.
            File.WriteAllText(ApplicationDataUtils.GetFileFullPath(_fileName, FileExistsAction.None), JsonConvert.SerializeObject(item, Formatting.Indented));
        }
    }
}
