/*
 * Caches resource dictionaries for the whole process, keyed by URI. The first instance to set a
 * given Source loads it and registers itself in the static map; later instances with the same URI
 * merge the cached dictionary instead of loading the file again.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace ZalroRel.Utils
{
    public class SharedResourceDictionary : ResourceDictionary
    {
        public static Dictionary<Uri, ResourceDictionary> _sharedDictionaries = new Dictionary<Uri, ResourceDictionary>();
        private Uri _sourceUri;

        public new Uri Source
        {
            get
            {
                return _sourceUri;
            }
            set
            {
                _sourceUri = value;
                // A null Source makes ContainsKey throw before anything is loaded.
                if (!_sharedDictionaries.ContainsKey(value))
                {
                    base.Source = value;
                    _sharedDictionaries.Add(value, this);
                }
                else
                {
                    this.MergedDictionaries.Add(_sharedDictionaries[value]);
                }
            }
        }
    }
}
