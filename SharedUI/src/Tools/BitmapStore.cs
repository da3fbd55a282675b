/*
 * Caches decoded icons in three process-wide dictionaries, each guarded by its own lock. Root
 * entries go into one store keyed by the raw path, shared by both sizes. Every other element type
 * is reduced by MakeKey to a type-or-extension key and lands in the small or big store, chosen by
 * the flag. The public methods only route to the right store, and the private overloads do the
 * locked work, so a key check and its read or write always happen under one lock.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using SharedUI.Explorer;

namespace SharedUI.Tools
{
    /// <summary>
    /// Provides a thread safe container for image storage.
    /// 
    /// This is a very simple implementation.
    /// <list type="bullet">
    ///     <item>There is no inventory management, such as removing unused images.</item>
    /// </list>
    /// </summary>
    public static class BitmapStore
    {
        /// <summary>
        /// Both keyed stores hold MakeKey results, so entries stand for a kind of element rather
        /// than a single path.
        /// </summary>
        private static readonly Dictionary<string, BitmapSource> _bigStore    = new ();
        private static readonly Dictionary<string, BitmapSource> _smallStore  = new ();
        /// <summary>
        /// Keyed by the raw root path, and the small flag never selects here, so a root image added
        /// at one size is returned for both.
        /// </summary>
        private static readonly Dictionary<string, BitmapSource> _sytemStore  = new ();

        public static void Add(BitmapSource image, ElementType id, string path, bool small)
        {
            if (image != null)
            {
                // A root image with a null or empty path is neither stored nor routed elsewhere,
                // because the else-if keeps it out of the keyed stores.
                if (id == ElementType.Root && !string.IsNullOrEmpty(path))
                {
                    lock (_sytemStore)
                    {
                        if (!_sytemStore.ContainsKey(path))
                        {
                            // An existing entry is kept and the new image dropped; Update is the
                            // only way to replace one.
                            _sytemStore.Add(path, image);
                        }
                    }
                }
                else if (id != ElementType.Root)
                {
                    Add(image, MakeKey(id, path), small);
                }
            }
        }

        public static void Clear()
        {
            // Each store is locked and cleared in turn, so another thread can see one store
            // emptied while the next still holds images.
            lock (_sytemStore)     { _sytemStore.Clear(); }
            lock (_bigStore)       { _bigStore.Clear(); }
            lock (_smallStore)     { _smallStore.Clear(); }
        }

        public static BitmapSource Get(ElementType id, string path, bool small)
        {
            if (id == ElementType.Root && !string.IsNullOrEmpty(path))
            {
                lock (_sytemStore)
                {
                    if (_sytemStore.ContainsKey(path))
                    {
                        return _sytemStore[path];
                    }
                }
            }
            else if (id != ElementType.Root)
            {
                return Get(MakeKey(id, path), small);
            }
            // Reached for an unknown root path or a root with an empty path, and callers treat
            // null as a cache miss.
            return null;
        }

        public static bool Remove(ElementType id, string path, bool small)
        {
            if (id == ElementType.Root && !string.IsNullOrEmpty(path))
            {
                lock (_sytemStore)
                {
                    if (_sytemStore.ContainsKey(path))
                    {
                        return _sytemStore.Remove(path);
                    }
                }
            }
            else if (id != ElementType.Root)
            {
                return Remove(MakeKey(id, path), small);
            }
            return false;
        }

        /// <summary>
        /// Only replaces an existing entry and reports false otherwise, so it never inserts. A null
        /// image is rejected before any lookup.
        /// </summary>
        public static bool Update(ElementType id, string path, BitmapSource image, bool small)
        {
            if (image != null)
            {
                if (id == ElementType.Root && !string.IsNullOrEmpty(path))
                {
                    lock (_sytemStore)
                    {
                        if (_sytemStore.ContainsKey(path))
                        {
                            _sytemStore[path] = image;
                            return true;
                        }
                    }
                }
                else if (id != ElementType.Root)
                {
                    return Update(MakeKey(id, path), image, small);
                }
            }
            return false;
        }

        /// <summary>
        /// Files of type File or SymlinkFile share one entry per extension: "report.final.PDF" as
        /// File splits into three parts and yields "File|PDF". The extension is case-sensitive, so
        /// "pdf" gets its own entry, and a name without a dot falls back to "File". Every other
        /// type maps to its type name alone, so all Directory images share one key whatever the
        /// path.
        /// </summary>
        private static string MakeKey(ElementType id, string name)
        {
            string t = id.ToString();
            if (id == ElementType.File || id == ElementType.SymlinkFile)
            {
                if (!string.IsNullOrEmpty(name))
                {
                    string[] ext = name.Split('.');
                    
                    if (ext.Length > 1)
                    {
                        return $"{t}|{ext[ext.Length - 1]}";
                    }
                }
            }
            return t;
        }

        /// <summary>
        /// The first write wins here too; a second Add for the same key and size leaves the stored
        /// image unchanged.
        /// </summary>
        private static void Add(BitmapSource image, string k, bool small)
        {
            if (small)
            {
                lock (_smallStore)
                {
                    if (!_smallStore.ContainsKey(k))
                    {
                        _smallStore.Add(k, image);
                    }
                }
            }
            else
            {
                lock (_bigStore)
                {
                    if (!_bigStore.ContainsKey(k))
                    {
                        _bigStore.Add(k, image);
                    }
                }
            }
        }

        /// <summary>
        /// ContainsKey and the indexer run under the same lock, so no other thread can remove the
        /// key between the check and the read.
        /// </summary>
        private static BitmapSource Get(string k, bool small)
        {
            if (small)
            {
                lock (_smallStore)
                {
                    if (_smallStore.ContainsKey(k))
                    {
                        return _smallStore[k];
                    }
                }
            }
            else
            {
                lock (_bigStore)
                {
                    if (_bigStore.ContainsKey(k))
                    {
                        return _bigStore[k];
                    }
                }
            }
            return null;
        }

        private static bool Remove(string k, bool small)
        {
            if (small)
            {
                lock (_smallStore)
                {
                    if (_smallStore.ContainsKey(k))
                    {
                        return _smallStore.Remove(k);
                    }
                }
            }
            else
            {
                lock (_bigStore)
                {
                    if (_bigStore.ContainsKey(k))
                    {
                        return _bigStore.Remove(k);
                    }
                }
            }
            return false;
        }

        private static bool Update(string k, BitmapSource image, bool small)
        {
            if (small)
            {
                lock (_smallStore)
                {
                    if (_smallStore.ContainsKey(k))
                    {
                        _smallStore[k] = image;
                        return true;
                    }
                }
            }
            else
            {
                lock (_bigStore)
                {
                    if (_bigStore.ContainsKey(k))
                    {
                        _bigStore[k] = image;
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
