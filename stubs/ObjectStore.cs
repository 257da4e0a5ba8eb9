// Stands in for the product's object store (Enterprise.ObjectStore): objects kept as files named by
// their id in one folder.
using System;
using System.IO;

namespace Enterprise.ObjectStore
{
    public interface IObjectStore
    {
        IStoreObject OpenObject(Guid id);
    }

    /// <summary>
    /// An open stored object; disposing it closes its stream.
    /// </summary>
    public interface IStoreObject : IDisposable
    {
        Guid Id { get; }
        long Size { get; }
        Stream Stream { get; }

        IStoreObjectReference GetNewReference();
    }

    public interface IStoreObjectReference : IDisposable
    {
        IStoreObject OpenForRead();
    }

    public sealed class FolderObjectStore : IObjectStore
    {
        private readonly string _folder;

        public FolderObjectStore(string folder)
        {
            _folder = folder;
            Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Stores the content as a new object and returns its id.
        /// </summary>
        public Guid AddObject(byte[] content)
        {
            var id = Guid.NewGuid();
            File.WriteAllBytes(GetPath(id), content);
            return id;
        }

        public IStoreObject OpenObject(Guid id)
        {
            return new StoreObject(this, id, File.OpenRead(GetPath(id)));
        }

        private string GetPath(Guid id)
        {
            return Path.Combine(_folder, id.ToString("N"));
        }

        private sealed class StoreObject : IStoreObject
        {
            private readonly FolderObjectStore _store;

            public StoreObject(FolderObjectStore store, Guid id, Stream stream)
            {
                _store = store;
                Id = id;
                Stream = stream;
            }

            public Guid Id { get; }
            public long Size => Stream.Length;
            public Stream Stream { get; }

            public IStoreObjectReference GetNewReference()
            {
                return new StoreObjectReference(_store, Id);
            }

            public void Dispose()
            {
                Stream.Dispose();
            }
        }

        private sealed class StoreObjectReference : IStoreObjectReference
        {
            private readonly FolderObjectStore _store;
            private readonly Guid _id;

            public StoreObjectReference(FolderObjectStore store, Guid id)
            {
                _store = store;
                _id = id;
            }

            public IStoreObject OpenForRead()
            {
                return _store.OpenObject(_id);
            }

            public void Dispose()
            {
            }
        }
    }
}
